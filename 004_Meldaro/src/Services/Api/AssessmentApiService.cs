/*
 * Sends assessment and feedback sync requests to the e-portfolio API and turns the asynchronous
 * replies into public events. Each public Sync method builds a POST request from the session ID
 * and selected server held in the shared app state. It then hands the request to IApiService along
 * with a private pair of success and error callbacks. The download callbacks check for 204 No
 * Content, deserialize the body, map it into models and raise the matching success event, while
 * the upload callback passes the raw response through. JSON failures and API errors both surface
 * through the matching error event.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Meldaro.Api.Requests;
using Meldaro.Api.Responses;
using Meldaro.Api.Services;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Util.Interfaces;

namespace Meldaro.Services.Api
{
    public class AssessmentApiService : IAssessmentApiService
    {
        private readonly IApiService _apiService;
        private readonly IAppStateHolder _appStateHolder;
        private readonly IUtilService _utilService;
        private readonly IErrorUtilService _errorUtilService;

        public event EventHandler<JsonResponseObject> OnSyncAssessmentUpSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncAssessmentUpError;
        public event EventHandler<List<Assessment>> OnSyncAssessmentSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncAssessmentError;

        public event EventHandler<FeedbackLink> OnSyncFeedbackSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncFeedbackError;

        public AssessmentApiService(IAppStateHolder appStateHolder, IApiService apiService, 
            IUtilService utilService, IErrorUtilService errorUtilService)
        {
            _appStateHolder = appStateHolder;
            _apiService = apiService;
            _utilService = utilService;
            _errorUtilService = errorUtilService;
        }

        /// <summary>
        /// Holds the user ID from the most recent SyncAssessmentFeedbackDown call. The success
        /// callback reads it only to tag the no-content log entry, so it reflects whichever
        /// feedback request was started last.
        /// </summary>
        private int UserID;

        /// <summary>
        /// Posts a user ID and RangeEnd pair to the URL the caller supplies. The result arrives
        /// later through OnSyncFeedbackSuccess or OnSyncFeedbackError, not as a return value.
        /// </summary>
        public void SyncAssessmentFeedbackDown(string url, int userId, int rangeEnd)
        {
            UserID = userId;
            AssessmentRange assessmentRange = new AssessmentRange()
            {
                RangeEnd = rangeEnd,
                UserID = userId
            };
            
            EportfolioApiRequest request = EportfolioApiRequest.ForPost(url, SessionID, Server);
            _apiService.Request(request, assessmentRange, OnSyncAssessmentFeedbackDownSuccessCallback, OnSyncAssessmentFeedbackDownErrorCallback);
        }
        
        private void OnSyncAssessmentFeedbackDownSuccessCallback(JsonResponseObject response)
        {
            try
            {
                // A 204 reply has no body to deserialize, so it is logged to the database and
                // reported as success with a null FeedbackLink; subscribers must treat null as
                // nothing downloaded.
                if (response.StatusCode != HttpStatusCode.NoContent)
                {
                    _utilService.OutputObjectToConsole(response.Links);
                    _utilService.OutputObjectToConsole(response.Body);
                    // The feedback list is paired with the response's Links so a subscriber
                    // receives the link header together with the items. A JSON error here skips
                    // the success event and goes to the catch below.
                    List<Feedback> list = response.Deserialize<List<Feedback>>();
                    var feedbackResponse = new FeedbackLink()
                    {
                        Feedback = list,
                        LinkHeader = response.Links
                    };
                    OnSyncFeedbackSuccess?.Invoke(this, feedbackResponse);
                }
                else
                {
                    _errorUtilService.AddMessageToDb(this, UserID,"Assessment Feedback download - no content");
                    OnSyncFeedbackSuccess?.Invoke(this, null);
                }
            }
            catch (Newtonsoft.Json.JsonException ex)
            {
                // Only JSON failures are converted into the error event; an exception of any other
                // type, from deserializing or from a subscriber, propagates out of this callback.
                OnSyncFeedbackError?.Invoke(this, new ErrorEventArgs(ex));
            }
        }
        
        private void OnSyncAssessmentFeedbackDownErrorCallback(ErrorEventArgs obj)
        {
            OnSyncFeedbackError?.Invoke(this, obj);
        }
        
        /// <summary>
        /// Posts the same user and range shape as the feedback download, but to the fixed
        /// assessment/search path, and the reply is handled by OnSyncSuccessCallback.
        /// </summary>
        public void SyncAssessmentDown(int userId, int rangeEnd)
        {
            AssessmentRange assessmentRange = new AssessmentRange()
            {
                RangeEnd = rangeEnd,
                UserID = userId
            };
            
            EportfolioApiRequest request = EportfolioApiRequest.ForPost("assessment/search", SessionID, Server);
            _apiService.Request(request, assessmentRange, OnSyncSuccessCallback, OnSyncErrorCallback);
        }

        private void OnSyncSuccessCallback(JsonResponseObject response)
        {
            try
            {
                
                // A 204 reply raises the success event with null. A body that deserializes to null
                // falls through to the empty-list fallback below, so success is raised with an
                // empty list instead.
                if (response.StatusCode != HttpStatusCode.NoContent)
                {
                    List<AssessmentDownload> assessments = response.Deserialize<List<AssessmentDownload>>();
                    List<Assessment> downloadedAssessments= new List<Assessment>();

                    foreach (var item in assessments ?? new List<AssessmentDownload>())
                    {
                        // Each downloaded item is copied into a database Assessment. The server's
                        // Messages become FeedbackIDs, and SyncOnDate is stamped with the local
                        // time of this callback rather than taken from the server.
                        Assessment a = new Assessment
                        {
                            MobileID = item.MobileID,
                            ID = item.ID,
                            LearnerID = item.LearnerID,
                            AssessorID = item.AssessorID,
                            EmployerID = item.EmployerID,
                            TraineeID = item.TraineeID,
                            AssessmentPlanTaskID = item.AssessmentPlanTaskID,
                            Ref = item.Ref,
                            Title = item.Title,
                            Started = item.Started,
                            CreatedOn = item.CreatedOn,
                            MethodID = item.MethodID,
                            Status = item.Status,
                            LearnerSignedOn = item.LearnerSignedOn,
                            AssessorSignedOn = item.AssessorSignedOn,
                            EmployerSignedOn = item.EmployerSignedOn,
                            Deadline = item.Deadline,
                            TravelTime = item.TravelTime,
                            AssessorTime = item.AssessorTime,
                            LearnerTime = item.LearnerTime,
                            AssessmentType = item.AssessmentType,
                            UseHtmlEditor = item.UseHtmlEditor,
                            VisitID = item.VisitID,
                            SyncReady = item.SyncReady,
                            ReportAssessorID = item.ReportAssessorID,
                            StartOn = item.StartOn,
                            FormID = item.FormID,
                            AuthorID = item.AuthorID,
                            LearnerSignature = item.LearnerSignature,
                            AssessorSignature = item.AssessorSignature,
                            EmployerSignature = item.EmployerSignature,
                            TaskDescription = item.TaskDescription,
                            TemplateID = item.TemplateID,
                            VisitType = item.VisitType,
                            Version = item.Version,
                            SyncOnDate = DateTime.Now,
                            Attachments = item.Attachments,
                            WrittenQuestions = item.WrittenQuestions,
                            WrittenQuestionAnswers = item.WrittenQuestionAnswers,
                            Criteria = item.Criteria,
                            DocumentVersions = item.DocumentVersions,
                            FeedbackIDs = item.Messages,
                            SecondaryMethods = item.SecondaryMethods,
                            SupportMethods = item.SupportMethods,
                            IsOffTheJob = item.IsOffTheJob
                        };
                        downloadedAssessments.Add(a);
                    }
                    OnSyncAssessmentSuccess?.Invoke(this, downloadedAssessments);
                }
                else
                {
                    OnSyncAssessmentSuccess?.Invoke(this, null);  
                }
            }
            catch (Newtonsoft.Json.JsonException ex)
            {
                OnSyncAssessmentError?.Invoke(this, new ErrorEventArgs(ex));
            }
        }

        /// <summary>
        /// API errors are written to the console before being forwarded unchanged to
        /// OnSyncAssessmentError.
        /// </summary>
        private void OnSyncErrorCallback(ErrorEventArgs obj)
        {
            _utilService.OutputObjectToConsole(obj);
            OnSyncAssessmentError?.Invoke(this, obj);
        }

        /// <summary>
        /// Posts the whole assessment as the request body to the assessment path; the object itself
        /// is not modified here.
        /// </summary>
        public void SyncAssessmentUp( Assessment assessment)
        {
            EportfolioApiRequest request = EportfolioApiRequest.ForPost("assessment", SessionID, Server);
            _apiService.Request(request, assessment, OnSyncUpSuccessCallback, OnSyncUpErrorCallback);
        }
        
        /// <summary>
        /// The raw response is passed on without deserializing, so the try only turns a
        /// JsonException thrown by a subscriber of OnSyncAssessmentUpSuccess into the error event.
        /// </summary>
        private void OnSyncUpSuccessCallback(JsonResponseObject response)
        {
            try
            {
                OnSyncAssessmentUpSuccess?.Invoke(this, response);
            }
            catch (Newtonsoft.Json.JsonException ex)
            {
                OnSyncAssessmentUpError?.Invoke(this, new ErrorEventArgs(ex));
            }
        }
        
        private void OnSyncUpErrorCallback(ErrorEventArgs obj)
        {
            _utilService.OutputObjectToConsole(obj);
            OnSyncAssessmentUpError?.Invoke(this, obj);
        }

        /// <summary>
        /// Read from the app state on every request rather than cached, so a session or server
        /// change applies to the next Sync call.
        /// </summary>
        private string SessionID
        {
            get
            {
                return this._appStateHolder.SessionID;
            }
        }
        private Meldaro.Configuration.Enums.ServerType Server
        {
            get
            {
                return this._appStateHolder.SelectedServer;
            }
        }
    }
}
