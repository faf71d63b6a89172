/*
 * Exchanges assessment plans with the server. SyncPlanDown posts a user ID and plan range to a
 * search endpoint and rebuilds the reply as Plan objects. SyncPlanUp builds an upload from a local
 * plan plus locally stored form data and tasks. SyncPlanFeedbackDown posts the same range to a URL
 * the caller gives and pairs the feedback with the response's links. Each request goes through the
 * shared API service with a private success and error callback. Results reach callers only through
 * the public events those callbacks raise, so handlers must be attached before a sync starts.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Meldaro.Api.Requests;
using Meldaro.Api.Responses;
using Meldaro.Api.Services;
using Meldaro.Configuration.Enums;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Newtonsoft.Json;

namespace Meldaro.Services.Api
{
    public class PlanApiService : IPlanApiService
    {
        /// <summary>
        /// These are set only by the five-argument constructor; the two data services are used only
        /// when SyncPlanUp builds an upload.
        /// </summary>
        private readonly IApiService _apiService;
        private readonly IAppStateHolder _appStateHolder;
        private readonly IUtilService _utilService;
        private readonly ICustomFormDataDataService _customFormDataDataService;
        private readonly IPlanTaskDataService _planTaskDataService;

        /// <summary>
        /// These are read on every access, so a request uses the server and session that the app
        /// state holds when the request is built, not at construction.
        /// </summary>
        private ServerType Server => _appStateHolder.SelectedServer;
        private string SessionID => _appStateHolder.SessionID;

        /// <summary>
        /// The events come in success/error pairs, and each sync method delivers its results only
        /// through its own pair, raised from the private callbacks below.
        /// </summary>
        public event EventHandler<JsonResponseObject> OnSyncPlanUpSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncPlanUpError;
        public event EventHandler<List<Plan>> OnSyncPlanSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncPlanError;
        public event EventHandler<FeedbackLink> OnSyncPlanFeedbackSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncPlanFeedbackError;
        public event EventHandler<bool> OnSyncPlanCheckTemplateEvidenceSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncPlanCheckTemplateEvidenceError;

        /// <summary>
        /// This constructor leaves every dependency field null; only the five-argument constructor
        /// below wires the services.
        /// </summary>
        public PlanApiService()
        {

        }

        public PlanApiService(IAppStateHolder appStateHolder, IApiService apiService, IUtilService utilService, ICustomFormDataDataService customFormDataDataService, IPlanTaskDataService planTaskDataService)
        {
            _appStateHolder = appStateHolder;
            _apiService = apiService;
            _utilService = utilService;
            _customFormDataDataService = customFormDataDataService;
            _planTaskDataService = planTaskDataService;
        }

        /// <summary>
        /// A range value of 0 in app state means unset and is replaced by the matching default
        /// constant; for example, PlanFromRange 0 and PlanToRange 30 give rangeStart =
        /// DefaultPlanRangeFrom and rangeEnd = 30. Nothing is returned: the reply goes to
        /// OnSyncSuccessCallback or OnSyncErrorCallback.
        /// </summary>
        public void SyncPlanDown(int userId)
        {
            var rangeStart = _appStateHolder.PlanFromRange == 0 ? Constants.Constants.DefaultPlanRangeFrom : _appStateHolder.PlanFromRange;
            var rangeEnd = _appStateHolder.PlanToRange == 0 ? Constants.Constants.DefaultPlanRangeTo : _appStateHolder.PlanToRange;

            System.Console.WriteLine($"SyncPlanDown: userId: {userId}, rangeStart: {rangeStart}, rangeEnd: {rangeEnd}");

            var requestBody = new PlanRange
            {
                RangeStart = rangeStart,
                RangeEnd = rangeEnd,
                UserID = userId
            };

            // The search is a POST that carries the user and range in the body.
            var request = EportfolioApiRequest.ForPost("AssessmentPlan/Search", SessionID, Server);
            _apiService.Request<PlanRange>(request, requestBody, OnSyncSuccessCallback, OnSyncErrorCallback);
        }

        /// <summary>
        /// Apart from the 500 case, 204 No Content raises the success event with null rather than
        /// an empty list, and any other status deserialises the body into plans. Malformed JSON is
        /// caught as JsonException and reported through OnSyncPlanError.
        /// </summary>
        private void OnSyncSuccessCallback(JsonResponseObject response)
        {
            try
            {
                // A 500 raises the error event and returns without deserialising the body.
                if (response.StatusCode == HttpStatusCode.InternalServerError)
                {
                    OnSyncPlanError?.Invoke(this, new ErrorEventArgs(response));
                    return;
                }

                if (response.StatusCode != HttpStatusCode.NoContent)
                {
                    var plans = response.Deserialize<List<Plan>>();
                    // The whole deserialised list is written to the console before null entries
                    // are filtered out.
                    _utilService.OutputObjectToConsole(plans);
                    var syncPlans = new List<Plan>();

                    // A null list from Deserialize is treated as an empty list, so no plans are
                    // added.
                    foreach (var plan in plans ?? new List<Plan>())
                    {
                        if (plan != null)
                        {
                            // Each plan is rebuilt field by field rather than passed on.
                            // SyncOnDate is stamped with the device's local time of this sync, and
                            // fields not listed here, such as MobileID, keep whatever a new Plan
                            // starts with.
                            var syncPlan = new Plan
                            {
                                ID = plan.ID,
                                Status = plan.Status,
                                PlanOn = plan.PlanOn,
                                NextAssessmentPlanOn = plan.NextAssessmentPlanOn,
                                AssessorID = plan.AssessorID,
                                AssessorName = plan.AssessorName,
                                AssessorSignature = plan.AssessorSignature,
                                AssessorSignedOn = plan.AssessorSignedOn,
                                LearnerID = plan.LearnerID,
                                LearnerName = plan.LearnerName,
                                LearnerSignature = plan.LearnerSignature,
                                LearnerSignedOn = plan.LearnerSignedOn,
                                LearnerStatusID = plan.LearnerStatusID,
                                SyncReady = plan.SyncReady,
                                IsTrashed = plan.IsTrashed,
                                DeletedOn = plan.DeletedOn,
                                Messages = plan.Messages,
                                Tasks = plan.Tasks,
                                Attachments = plan.Attachments,
                                AssessmentType = plan.AssessmentType,
                                TemplateID = plan.TemplateID,
                                OutcomeID = plan.OutcomeID,
                                Issues = plan.Issues,
                                Forms = plan.Forms,
                                CustomFormData = plan.CustomFormData,
                                Criteria = plan.Criteria,
                                ModeID = plan.ModeID,
                                Title = plan.Title,
                                Version = plan.Version,
                                SyncOnDate = DateTime.Now,
                                VisitType = plan.VisitType,
                                Visit = plan.Visit,
                                VisitMobileID = plan.VisitMobileID,
                                VisitID = plan.VisitID
                            };

                            syncPlans.Add(syncPlan);
                        }
                        else
                        {
                            // The error event fires once for each null entry, but the loop goes on
                            // and the success event still fires afterwards with the non-null
                            // plans; for example, [A, null, B] raises one error and then success
                            // with [A, B].
                            OnSyncPlanError?.Invoke(this, new ErrorEventArgs(response));
                        }
                    }

                    OnSyncPlanSuccess?.Invoke(this, syncPlans);
                }
                else
                {
                    OnSyncPlanSuccess?.Invoke(this, null);
                }
            }
            catch (JsonException e)
            {
                OnSyncPlanError?.Invoke(this, new ErrorEventArgs(e));
            }
        }

        /// <summary>
        /// Failures reported by the API service are logged, then forwarded unchanged to
        /// OnSyncPlanError.
        /// </summary>
        private void OnSyncErrorCallback(ErrorEventArgs obj)
        {
            _utilService.OutputObjectToConsole(obj);
            OnSyncPlanError?.Invoke(this, obj);
        }

        /// <summary>
        /// The upload mixes fields of the given plan with data looked up locally: custom form data
        /// comes from the form data service for this plan, and tasks come from the task data
        /// service by the plan's MobileID. Feedbacks go out as Messages and Visit goes out as
        /// AssociatedVisit. Any exception while building or sending, including one from a null
        /// plan, is routed to OnSyncUpErrorCallback, so callers see the same error event as for a
        /// failed request.
        /// </summary>
        public void SyncPlanUp(Plan plan)
        {
            var url = "AssessmentPlan";
            try
            {
                var newPlan = new PlanUpload
                {
                    MobileID = plan.MobileID,
                    ID = plan.ID,
                    Title = plan.Title,
                    PlanOn = plan.PlanOn,
                    NextAssessmentPlanOn = plan.NextAssessmentPlanOn,
                    AssessorID = plan.AssessorID,
                    AssessorName = plan.AssessorName,
                    AssessorSignature = plan.AssessorSignature,
                    AssessorSignedOn = plan.AssessorSignedOn,
                    LearnerID = plan.LearnerID,
                    LearnerName = plan.LearnerName,
                    LearnerSignature = plan.LearnerSignature,
                    LearnerSignedOn = plan.LearnerSignedOn,
                    CustomFormData = _customFormDataDataService.GetAllCustomFormDataForPlanUpload(plan),
                    ModeID = plan.ModeID,
                    VisitMobileID = plan.VisitMobileID,
                    AssociatedVisit = plan.Visit,
                    Issues = plan.Issues,
                    Messages = plan.Feedbacks,
                    VisitType = plan.VisitType,
                    LearnerStatusID = plan.LearnerStatusID,
                    TemplateID = plan.TemplateID,
                    OutcomeID = plan.OutcomeID,
                    Status = plan.Status,
                    SyncReady = plan.SyncReady,
                    Version = plan.Version,
                    Tasks = _planTaskDataService.GetAllPlanTaskUploadsByPlanMobileID(plan.MobileID),
                    AssessmentType = plan.AssessmentType
                };

                Console.WriteLine($"UPLOAD PLAN: MobileID: {plan.MobileID}, ID:{plan.ID}");
                _utilService.OutputObjectToConsole(newPlan);

                // A plan with a server ID posts to AssessmentPlan/{ID}, while one with ID 0 or
                // below posts to AssessmentPlan; for example, ID 42 gives AssessmentPlan/42.
                if (plan.ID > 0)
                    url += "/" + plan.ID;

                var request = EportfolioApiRequest.ForPost(url, SessionID, Server);

                _apiService.Request<PlanUpload>(request, newPlan, OnSyncUpSuccessCallback, OnSyncUpErrorCallback);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                OnSyncUpErrorCallback(new ErrorEventArgs(ex));
            }
        }

        /// <summary>
        /// The response is passed on as it is, with no status check or parsing. The try block can
        /// only catch a JsonException thrown by an OnSyncPlanUpSuccess subscriber, which is then
        /// raised as OnSyncPlanUpError.
        /// </summary>
        private void OnSyncUpSuccessCallback(JsonResponseObject response)
        {
            _utilService.OutputObjectToConsole(response);
            try
            {

                OnSyncPlanUpSuccess?.Invoke(this, response);
            }
            catch (JsonException e)
            {
                OnSyncPlanUpError?.Invoke(this, new ErrorEventArgs(e));
            }
        }

        /// <summary>
        /// Failures are logged before subscribers are told, the same as for the download callback.
        /// </summary>
        private void OnSyncUpErrorCallback(ErrorEventArgs obj)
        {
            _utilService.OutputObjectToConsole(obj);
            OnSyncPlanUpError?.Invoke(this, obj);
        }

        /// <summary>
        /// This uses the same zero-means-default range rule as SyncPlanDown, but the request is
        /// posted to the URL the caller supplies.
        /// </summary>
        public void SyncPlanFeedbackDown(string url, int userId)
        {
            var rangeStart = _appStateHolder.PlanFromRange == 0 ? Constants.Constants.DefaultPlanRangeFrom : _appStateHolder.PlanFromRange;
            var rangeEnd = _appStateHolder.PlanToRange == 0 ? Constants.Constants.DefaultPlanRangeTo : _appStateHolder.PlanToRange;

            var requestBody = new PlanRange
            {
                RangeStart = rangeStart,
                RangeEnd = rangeEnd,
                UserID = userId
            };

            var request = EportfolioApiRequest.ForPost(url, SessionID, Server);
            _apiService.Request(request, requestBody, OnSyncPlanFeedbackDownSuccessCallback,
                OnSyncPlanFeedbackDownErrorCallback);
        }

        /// <summary>
        /// 204 No Content gives the success event with null. Any other status sends the feedback
        /// list and the response's Links to the caller, wrapped together in a FeedbackLink. This
        /// callback catches every exception type, not only JsonException, and reports it through
        /// OnSyncPlanFeedbackError.
        /// </summary>
        private void OnSyncPlanFeedbackDownSuccessCallback(JsonResponseObject response)
        {
            try
            {
                if (response.StatusCode != HttpStatusCode.NoContent)
                {
                    _utilService.OutputObjectToConsole(response.Body);

                    var feedback = response.Deserialize<List<Feedback>>();

                    var feedbackLink = new FeedbackLink
                    {
                        Feedback = feedback,
                        LinkHeader = response.Links
                    };

                    OnSyncPlanFeedbackSuccess?.Invoke(this, feedbackLink);
                }
                else
                {
                    OnSyncPlanFeedbackSuccess?.Invoke(this, null);
                }
            }
            catch (Exception e)
            {
                OnSyncPlanFeedbackError?.Invoke(this, new ErrorEventArgs(e));
            }
        }

        /// <summary>
        /// The error is forwarded unchanged and, unlike the other error callbacks here, is not
        /// logged.
        /// </summary>
        private void OnSyncPlanFeedbackDownErrorCallback(ErrorEventArgs obj)
        {
            OnSyncPlanFeedbackError?.Invoke(this, obj);
        }


    }

}
