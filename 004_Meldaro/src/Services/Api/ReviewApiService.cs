/*
 * Exchanges reviews, review feedback and review types with the eportfolio server through the
 * shared API service, and reports every outcome through success and error events rather than
 * return values. Each public Sync method builds a request body and posts it using the current
 * session and selected server from the app state holder. It passes a pair of private callbacks,
 * which deserialize the reply and raise the matching event. Downloaded reviews are rebuilt as new
 * Review objects stamped with the sync time. Uploads gather the linked visit, custom form data and
 * review units from local data services.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using Meldaro.Api.Enums;
using Meldaro.Api.Requests;
using Meldaro.Api.Responses;
using Meldaro.Api.Services;
using Meldaro.Configuration.Enums;
using Meldaro.Models.Models;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Models.Database;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;

namespace Meldaro.Services.Api
{
    /// <summary>
    /// No Sync method returns anything, so callers must subscribe to the matching events before
    /// starting a request.
    /// </summary>
    public class ReviewApiService : IReviewApiService
    {
        private readonly IApiService _apiService;
        private readonly Models.Models.Interfaces.IAppStateHolder _appStateHolder;
        private readonly IUtilService _utilService;
        private readonly IVisitDataService _visitDataService;
        private readonly ICustomFormDataDataService _customFormDataDataService;
        private readonly IEvidenceDataService _evidenceDataService;
        private readonly IReviewUnitDataService _reviewUnitDataService;
        private readonly IErrorUtilService _errorUtilService;

        /// <summary>
        /// Set by SyncReviewDown and SyncReviewFeedbackDown and read only when a feedback download
        /// comes back empty, so the logged user is whichever was passed to the latest of those two
        /// calls.
        /// </summary>
        private int UserID;

        /// <summary>
        /// Read on every access, so each request uses the server and session current when it is
        /// built, not when the service was constructed.
        /// </summary>
        private ServerType Server => _appStateHolder.SelectedServer;
        private string SessionID => _appStateHolder.SessionID;

        public event EventHandler<JsonResponseObject> OnSyncReviewUpSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncReviewUpError;
        public event EventHandler<List<Review>> OnSyncReviewSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncReviewError;
        public event EventHandler<FeedbackLink> OnSyncReviewFeedbackSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncReviewFeedbackError;
        public event EventHandler<List<ReviewType>> OnSyncReviewTypeSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncReviewTypeError;

        /// <summary>
        /// Leaves every dependency unset, so the Sync methods rely on the other constructor having
        /// been used.
        /// </summary>
        public ReviewApiService() { }

        public ReviewApiService(
            IAppStateHolder appStateHolder,
            IApiService apiService,
            IUtilService utilService,
            IVisitDataService visitDataService,
            ICustomFormDataDataService customFormDataDataService,
            IEvidenceDataService evidenceDataService,
            IReviewUnitDataService reviewUnitDataService,
            IErrorUtilService errorUtilService)
        {
            _appStateHolder = appStateHolder;
            _apiService = apiService;
            _utilService = utilService;
            _visitDataService = visitDataService;
            _customFormDataDataService = customFormDataDataService;
            _evidenceDataService = evidenceDataService;
            _reviewUnitDataService = reviewUnitDataService;
            _errorUtilService = errorUtilService;
        }

        /// <summary>
        /// Posts the user's range to review/search, with fromRange and toRange sent as RangeStart
        /// and RangeEnd, and asks for review types too; the reply comes back through
        /// OnSyncReviewSuccess or OnSyncReviewError.
        /// </summary>
        public void SyncReviewDown(int userId, int fromRange, int toRange)
        {
            UserID = userId;

            ReviewRange reviewRange = new ReviewRange()
            {
                RangeStart = fromRange,
                RangeEnd = toRange,
                UserID = userId,
                WithReviewTypes = true
            };

            var request = EportfolioApiRequest.ForPost("review/search", SessionID, Server);

            _apiService.Request(request, reviewRange, OnSyncSuccessCallback, OnSyncErrorCallback);
        }

        /// <summary>
        /// Only JsonException is caught, whether it is thrown while deserializing or by a
        /// subscriber, and it is raised as OnSyncReviewError.
        /// </summary>
        private void OnSyncSuccessCallback(JsonResponseObject response)
        {
            try
            {
                // A 204 No Content reply skips deserializing and raises success with null rather
                // than an empty list, so subscribers must handle both.
                if(response.StatusCode != HttpStatusCode.NoContent)
                {
                    // A null list from Deserialize is treated as an empty list, so no reviews are
                    // added.
                    var downloadedReviews = response.Deserialize<List<Review>>();

                    List<Review> reviews = new List<Review>();
                    // iterate and rebuild

                    foreach (var review in downloadedReviews ?? new List<Review>())
                    {
                        // Null entries are dropped, so an array such as [r1, null, r2] yields two
                        // reviews.
                        if(review != null)
                        {
                            // Fields are copied one by one, except for two that are set locally:
                            // Started is true exactly when StartedOn has a value, and SyncOnDate
                            // is the device's local time of this download.
                            Review syncReview = new Review
                            {
                                MobileID = review.MobileID,
                                ID = review.ID,
                                Status = review.Status,
                                CreatedOn = review.CreatedOn,
                                ScheduledFor = review.ScheduledFor,
                                StartedOn = review.StartedOn,
                                AssessorID = review.AssessorID,
                                AssessorName = review.AssessorName,
                                AssessorFeedback = review.AssessorFeedback,
                                AssessorSignature = review.AssessorSignature,
                                AssessorSignedOn = review.AssessorSignedOn,
                                LearnerID = review.LearnerID,
                                LearnerName = review.LearnerName,
                                LearnerFeedback = review.LearnerFeedback,
                                LearnerSignature = review.LearnerSignature,
                                LearnerSignedOn = review.LearnerSignedOn,
                                LearnerStatusID = review.LearnerStatusID,
                                EmployerID = review.EmployerID,
                                EmployerName = review.EmployerName,
                                EmployerFeedback = review.EmployerFeedback,
                                EmployerSignature = review.EmployerSignature,
                                EmployerSignedOn = review.EmployerSignedOn,
                                VisitID = review.VisitID,
                                Progress = review.Progress,
                                Comments = review.Comments,
                                Actions = review.Actions,
                                LSF = review.LSF,
                                SyncReady = review.SyncReady,
                                IsTrashed = review.IsTrashed,
                                DeletedOn = review.DeletedOn,
                                Started = review.StartedOn.HasValue,
                                Attachments = review.Attachments,
                                CompletedAssessments = review.CompletedAssessments,
                                UnitsComment = review.UnitsComment,
                                Messages = review.Messages,
                                Version = review.Version,
                                SyncOnDate = DateTime.Now,
                                Forms = review.Forms,
                                FormData = review.FormData,
                                ReviewUnits = review.ReviewUnits,
                                ReviewTypeID = review.ReviewTypeID,
                                ReviewTypeDescription = review.ReviewTypeDescription,
                                ReviewCompletedUnits = review.ReviewCompletedUnits,
                                Feedbacks = review.Feedbacks,
                                Visit = review.Visit,
                                VisitMobileID = review.VisitMobileID,
                            };

                            reviews.Add(syncReview);

                        }
                    }

                    // The list is empty when the server sent no entries or only nulls, which is
                    // different from the null sent for a 204.
                    OnSyncReviewSuccess?.Invoke(this, reviews);
                    
                }
                else
                {
                    OnSyncReviewSuccess?.Invoke(this, null);
                }
            }
            catch (JsonException ex)
            {
                OnSyncReviewError?.Invoke(this, new ErrorEventArgs(ex));
            }

        }

        /// <summary>
        /// Logs the error to the console, then forwards the same args unchanged.
        /// </summary>
        private void OnSyncErrorCallback(ErrorEventArgs obj)
        {
            _utilService.OutputObjectToConsole(obj);

            OnSyncReviewError?.Invoke(this, obj);
        }

        /// <summary>
        /// Builds the upload body from the review plus three local lookups: the visit found by
        /// VisitMobileID, the review's custom form data and the review units stored under its
        /// MobileID. The upload's Messages field is filled from review.Feedbacks.
        /// </summary>
        public void SyncReviewUp(Review review)
        {
            string url = "review";

            ReviewUpload reviewUpload = new ReviewUpload()
            {
                MobileID = review.MobileID,
                ID = review.ID,
                CreatedOn = review.CreatedOn,
                ScheduledFor = review.ScheduledFor,
                Started = review.Started,
                StartedOn = review.StartedOn,
                Actions = review.Actions,
                AssessorID = review.AssessorID,
                AssessorName = review.AssessorName,
                AssessorSignature = review.AssessorSignature,
                AssessorSignedOn = review.AssessorSignedOn,
                AssessorFeedback = review.AssessorFeedback,
                LearnerID = review.LearnerID,
                LearnerName = review.LearnerName,
                LearnerSignature = review.LearnerSignature,
                LearnerSignedOn = review.LearnerSignedOn,
                LearnerFeedback = review.LearnerFeedback,
                EmployerID = review.EmployerID,
                EmployerName = review.EmployerName,
                EmployerSignature = review.EmployerSignature,
                EmployerSignedOn = review.EmployerSignedOn,
                EmployerFeedback = review.EmployerFeedback,
                AssociatedVisit = _visitDataService.GetVisitByMobileID(review.VisitMobileID),
                Comments = review.Comments,
                Messages = review.Feedbacks,
                Status = review.Status,
                LSF = review.LSF,
                Progress = review.Progress,
                LearnerStatusID = review.LearnerStatusID,
                CustomFormData = _customFormDataDataService.GetAllCustomFormDataForReviewUpload(review),
                Attachments = review.Attachments,
                ReviewUnits = _reviewUnitDataService.GetReviewUnitsByReviewMobileID(review.MobileID),
                VisitID = review.VisitID,
                VisitMobileID = review.VisitMobileID,
                UnitsComment = review.UnitsComment,
                CompletedAssessments = review.CompletedAssessments,
                ReviewCompletedUnits = review.ReviewCompletedUnits,
                ReviewTypeID = review.ReviewTypeID,
                ReviewTypeDescription = review.ReviewTypeDescription
            };

            _utilService.OutputObjectToConsole(reviewUpload);

            // A review that already has a server ID goes to its own path, so ID 42 gives
            // review/42; an ID of 0 or below posts to review.
            if (review.ID > 0)
            {
                url = "review/" + review.ID.ToString();
            }
            else
            {
                url = "review";
            }

            // Creating and updating both use POST; only the path differs between them.
            var request = EportfolioApiRequest.ForPost(url, SessionID, Server);

            _apiService.Request(request, reviewUpload, OnSyncUpSuccessCallback, OnSyncUpErrorCallback);
        }

        /// <summary>
        /// Hands the raw response to subscribers without deserializing it; a JsonException thrown
        /// by a subscriber is reported through OnSyncReviewUpError instead.
        /// </summary>
        private void OnSyncUpSuccessCallback(JsonResponseObject response)
        {
            _utilService.OutputObjectToConsole(response);

            try
            {
                OnSyncReviewUpSuccess?.Invoke(this, response);
            }
            catch (JsonException ex)
            {
                OnSyncReviewUpError?.Invoke(this, new ErrorEventArgs(ex));
            }
        }

        /// <summary>
        /// Wraps the error's body, HTTP status and message in an ErrorMessageBody, then
        /// deserializes it to read the server's own result code.
        /// </summary>
        private void OnSyncUpErrorCallback(ErrorEventArgs obj)
        {

            var errorBody = new ErrorMessageBody { Body = obj.Body, Code = obj.HttpStatusCode.Value, Message = obj.Message };
            var errorMessage = errorBody.Deserialize<ErrorMessageBody>();

            if(errorMessage != null)
            {
                _utilService.OutputObjectToConsole(errorMessage);
                // a review placed in or already in conflict counts as uploaded
                if(errorMessage.Code == (int)WebApiResults.ReviewPlacedInConflict || errorMessage.Code == (int)WebApiResults.ReviewAlreadyInConflict)
                {
                    // Success is raised with a null response here, so upload subscribers must
                    // accept null.
                    OnSyncReviewUpSuccess?.Invoke(this, null);
                    return;
                }
            }

            // Any other code, or a body that gives no ErrorMessageBody, reaches subscribers as the
            // original error args.
            OnSyncReviewUpError?.Invoke(this, obj);
        }

        /// <summary>
        /// Unlike SyncReviewDown, the caller supplies the endpoint path, and WithReviewTypes is not
        /// set, so it stays at its default.
        /// </summary>
        public void SyncReviewFeedbackDown(string url, int userId, int fromRange, int toRange)
        {
            UserID = userId;

            ReviewRange reviewRange = new ReviewRange()
            {
                RangeStart = fromRange,
                RangeEnd = toRange,
                UserID = userId
            };

            EportfolioApiRequest request = EportfolioApiRequest.ForPost(url, SessionID, Server);
            _apiService.Request(request, reviewRange, OnSyncReviewFeedbackDownSuccessCallback, OnSyncReviewFeedbackDownErrorCallback);
        }

        private void OnSyncReviewFeedbackDownSuccessCallback(JsonResponseObject response)
        {
            try
            {
                if (response.StatusCode != HttpStatusCode.NoContent)
                {
                    _utilService.OutputObjectToConsole(response.Links);
                    _utilService.OutputObjectToConsole(response.Body);

                    var newFeedbackList = response.Deserialize<List<Feedback>>();
                    // The feedback list is paired with the response's Links value so that
                    // subscribers receive both together.
                    FeedbackLink feedbackLink = new FeedbackLink()
                    {
                        Feedback = newFeedbackList,
                        LinkHeader = response.Links
                    };
                    OnSyncReviewFeedbackSuccess?.Invoke(this, feedbackLink);
                }
                else
                {
                    // An empty reply is logged to the database against the user of the latest
                    // download call, then success is raised with null.
                    _errorUtilService.AddMessageToDb(this, UserID, "Review Feedback download - no content");
                    OnSyncReviewFeedbackSuccess?.Invoke(this, null);
                }


            }
            catch (JsonException ex)
            {
                OnSyncReviewFeedbackError?.Invoke(this, new ErrorEventArgs(ex));
            }
        }

        private void OnSyncReviewFeedbackDownErrorCallback(ErrorEventArgs obj)
        {
            OnSyncReviewFeedbackError?.Invoke(this, obj);
        }

        /// <summary>
        /// Requests the review types for the organisation held in the app state, passing Archive
        /// straight through as the request's Archive flag.
        /// </summary>
        public void SyncReviewTypesDown(bool Archive)
        {
            ReviewTypeRequest reviewTypeRequest = new ReviewTypeRequest()
            {
                OrganisationID = _appStateHolder.OrganisationID,
                Archive = Archive
            };

            var request = EportfolioApiRequest.ForPost("review/types", SessionID, Server);

            _apiService.Request(request, reviewTypeRequest, OnSyncReviewTypeSuccessCallback, OnSyncReviewTypeErrorCallback);
        }

        private void OnSyncReviewTypeSuccessCallback(JsonResponseObject response)
        {
            try
            {
                // As with reviews, a 204 reply gives subscribers null instead of a list.
                if (response.StatusCode != HttpStatusCode.NoContent)
                {
                    // this must be a list
                    var reviewTypeList = response.Deserialize<List<ReviewType>>();

                    OnSyncReviewTypeSuccess?.Invoke(this, reviewTypeList);
                }
                else
                {
                    OnSyncReviewTypeSuccess?.Invoke(this, null);
                }
            }
            catch (JsonException ex)
            {
                OnSyncReviewTypeError?.Invoke(this, new ErrorEventArgs(ex));
            }
        }

        /// <summary>
        /// Logs the error to the console, then forwards the same args unchanged.
        /// </summary>
        private void OnSyncReviewTypeErrorCallback(ErrorEventArgs obj)
        {
            _utilService.OutputObjectToConsole(obj);

            OnSyncReviewTypeError?.Invoke(this, obj);
        }

    }

    
}
