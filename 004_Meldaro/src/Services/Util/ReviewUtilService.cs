/*
 * Moves reviews between the local store and the server, and manages the local review draft and its
 * signing hand-offs. The download path first pages through feedback and upserts it, then fetches
 * reviews and stores only those not already held locally, with their names, visit, feedback,
 * signatures and child rows. The upload path is a chain of steps: review data, learner status,
 * review evidence, then custom form evidence, then a finish step. Each step subscribes to another
 * service's events and unsubscribes in both its success and error handler before moving on, so one
 * failed step does not stop the chain. The review in flight, the upload queue and the
 * single-or-multiple mode are instance fields shared by every step, so only one upload chain
 * should run on an instance at a time. The rest of the class edits reviews through the app state
 * holder's draft and pass-around flags and works out whose turn it is to edit or sign.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Meldaro.Api.Responses;
using Meldaro.Api.Services;
using Meldaro.Configuration.Models.Interfaces;
using Meldaro.Configuration.Utils;
using Meldaro.Enums;
using Meldaro.Extensions;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;

namespace Meldaro.Services.Util
{

    public class ReviewUtilService : IReviewUtilService
    {
        /// <summary>
        /// Feedback store: feedback pages are upserted on download and feedback rows get their
        /// server IDs after an upload.
        /// </summary>
        private readonly IFeedbackDataService _feedbackDataService;
        private readonly IReviewDataService _reviewDataService;
        private readonly IEvidenceUtilService _evidenceUtilService;
        private readonly IReviewApiService _reviewApiService;
        private readonly IAppStateHolder _appStateHolder;
        private readonly IUserDataService _userDataService;
        private readonly IUtilService _utilService;
        private readonly IErrorUtilService _errorUtilService;
        private readonly ICustomFormDataDataService _customFormDataDataService;
        private readonly ICustomFormDataService _customFormDataService;
        private readonly IReviewUnitDataService _reviewUnitDataService;
        private readonly IVisitDataService _visitDataService;
        private readonly IOrganisationUtilService _organisationUtilService;
        private readonly ICustomFormDataUtilService _customFormDataUtilService;
        private readonly ILearningAimDataService _learningAimDataService;
        private readonly IEvidenceDataService _evidenceDataService;
        private readonly ILearnerStatusUtilService _learnerStatusUtilService;

        /// <summary>
        /// User whose reviews are downloaded. SyncReviewsDown(int) sets it and the parameterless
        /// SyncReviewsDown reads it, so calling the parameterless overload alone uses the value
        /// from the last full download.
        /// </summary>
        private int UserId;

        /// <summary>
        /// Copied from the app state holder when a full download starts and passed with every
        /// feedback page request, so all pages use the same range.
        /// </summary>
        private int FromRange;
        private int ToRange;

        /// <summary>
        /// The review the upload chain is working on. Every step after the review upload reads it
        /// instead of taking a parameter, and the success handler replaces it with a fresh copy
        /// from the store.
        /// </summary>
        private Review ReviewUpload;
        /// <summary>
        /// Queue for a multi-review upload. The head is the review in flight and is removed once
        /// that review finishes. It is the caller's own list, so the caller sees it emptied as the
        /// batch runs.
        /// </summary>
        private List<Review> ReviewUploads;
        private bool IsConflict;
        /// <summary>
        /// Tells FinishSync whether to raise the single-review events or advance the queue and
        /// raise the multi-review events.
        /// </summary>
        private bool UploadingMultiple;

        /// <summary>
        /// Raised when the review step of a download ends, whether the feedback step before it
        /// succeeded or failed.
        /// </summary>
        public event EventHandler<EventArgs> OnUtilSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUtilSyncError;

        /// <summary>
        /// The single-review and multi-review progress events are both raised by UpdateProgress in
        /// either mode, so a listener on one set also sees progress from the other kind of upload.
        /// </summary>
        public event EventHandler<EventArgs> OnUtilSyncReviewUpSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUtilSyncReviewUpError;
        public event EventHandler<int> OnUtilSyncReviewUpProgress;
        public event EventHandler<string> OnUtilSyncReviewUpProgressString;

        public event EventHandler<EventArgs> OnUtilSyncReviewsUpSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUtilSyncReviewsUpError;
        public event EventHandler<int> OnUtilSyncReviewsUpProgress;
        public event EventHandler<string> OnUtilSyncReviewsUpProgressString;

        /// <summary>
        /// Raised only while custom form evidence uploads, with the raw percentage as a number and
        /// as a string.
        /// </summary>
        public event EventHandler<int> OnUtilSyncReviewEvidenceProgress;
        public event EventHandler<string> OnUtilSyncReviewEvidenceProgressString;

        /// <summary>
        /// Raised by the review type download, which runs separately from the review download.
        /// </summary>
        public event EventHandler<EventArgs> OnUtilSyncReviewTypesSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUtilSyncReviewTypesError;

        /// <summary>
        /// Only stores the services. No handlers are attached here; each sync method attaches its
        /// own handlers when it starts.
        /// </summary>
        public ReviewUtilService(IReviewDataService reviewDataService,
            IReviewApiService reviewApiService,
            IFeedbackDataService feedbackDataService,
            IAppStateHolder appStateHolder,
            IUserDataService userDataService,
            IEvidenceUtilService evidenceUtilService,
            IEvidenceDataService evidenceDataService,
            ICustomFormDataDataService customFormDataDataService,
            IOrganisationUtilService organisationUtilService,
            IUtilService utilService,
            IReviewUnitDataService reviewUnitDataService,
            IVisitDataService visitDataService,
            IErrorUtilService errorUtilService,
            ICustomFormDataUtilService customFormDataUtilService,
            ILearningAimDataService learningAimDataService,
            ILearnerStatusUtilService learnerStatusUtilService,
            ICustomFormDataService customFormDataService)
        {
            _reviewApiService = reviewApiService;
            _reviewDataService = reviewDataService;
            _appStateHolder = appStateHolder;
            _evidenceUtilService = evidenceUtilService;
            _evidenceDataService = evidenceDataService;
            _customFormDataDataService = customFormDataDataService;
            _userDataService = userDataService;
            _feedbackDataService = feedbackDataService;
            _organisationUtilService = organisationUtilService;
            _utilService = utilService;
            _reviewUnitDataService = reviewUnitDataService;
            _visitDataService = visitDataService;
            _errorUtilService = errorUtilService;
            _customFormDataUtilService = customFormDataUtilService;
            _learningAimDataService = learningAimDataService;
            _learnerStatusUtilService = learnerStatusUtilService;
            _customFormDataService = customFormDataService;
        } // End - Constructor

        #region Sync Down Feedback
        /// <summary>
        /// Starts a full download. Feedback is fetched page by page first, and the review download
        /// starts only after paging ends or fails. Callers should therefore wait for
        /// OnUtilSyncSuccess or OnUtilSyncError, not for any feedback event.
        /// </summary>
        public void SyncReviewsDown(int userID)
        {
            UserId = userID;
            FromRange = _appStateHolder.ReviewFromRange;
            ToRange = _appStateHolder.ReviewToRange;

            _reviewApiService.OnSyncReviewFeedbackSuccess += SyncReviewFeedbackDownSuccessFuncCallback;
            _reviewApiService.OnSyncReviewFeedbackError += SyncReviewFeedbackDownErrorFuncCallback;

            // Relative path of the first feedback page. Later pages use the path taken from the
            // server's link header.
            string url = "review/search/Feedback/1/10";
            SyncReviewFeedbackDown(url, UserId, FromRange, ToRange);
        }

        /// <summary>
        /// Used for the first page and for every later page, so each page request has the same user
        /// and range.
        /// </summary>
        private void SyncReviewFeedbackDown(string url, int UserId, int fromRrange, int toRange)
        {
            _reviewApiService.SyncReviewFeedbackDown(url, UserId, fromRrange, toRange);
        }

        /// <summary>
        /// Handles one feedback page. It upserts each item, then either asks for the next page
        /// while staying subscribed, or unsubscribes and moves on to reviews. A null response
        /// counts as the last page. linkHeader is read only when the response itself is not null.
        /// </summary>
        private void SyncReviewFeedbackDownSuccessFuncCallback(object sender, FeedbackLink feedbackLink)
        {
            if (feedbackLink != null)
            {
                List<Feedback> feedbacks = feedbackLink.Feedback;
                LinkHeader linkHeader = feedbackLink.LinkHeader;

                if (feedbacks != null && feedbacks.Count > 0)
                {
                    foreach (var fb in feedbacks)
                    {
                        _feedbackDataService.InsertUpdateFeedback(fb);
                    }
                }

                // An empty or missing NextLink means the last page was reached.
                if (!string.IsNullOrEmpty(linkHeader.NextLink))
                {
                    IServer server = ServerUtil.GetServer(_appStateHolder.SelectedServer);
                    string urlBase = server.BaseUrl + server.Mobile;

                    // Need to strip out the front part of the url so only the bit required for the api is included - we need a better way of doing this.
                    string nextLink = linkHeader.NextLink.Replace(urlBase, "", StringComparison.CurrentCultureIgnoreCase);

                    SyncReviewFeedbackDown(nextLink, UserId, FromRange, ToRange);
                    // Returns while still subscribed, so the response to the next page comes back
                    // to this same handler.
                    return;
                }
            }

            _reviewApiService.OnSyncReviewFeedbackSuccess -= SyncReviewFeedbackDownSuccessFuncCallback;
            _reviewApiService.OnSyncReviewFeedbackError -= SyncReviewFeedbackDownErrorFuncCallback;

            // Feedback is stored before reviews because the review step looks up each review's
            // messages in the feedback store.
            SyncReviewsDown();
        }

        /// <summary>
        /// A feedback failure is logged but does not end the download; the review step still runs.
        /// </summary>
        private void SyncReviewFeedbackDownErrorFuncCallback(object sender, ErrorEventArgs e)
        {
            _errorUtilService.AddErrorMessage(sender, e, "ErrorSyncReviewFeedbackDownFailed");
            _reviewApiService.OnSyncReviewFeedbackSuccess -= SyncReviewFeedbackDownSuccessFuncCallback;
            _reviewApiService.OnSyncReviewFeedbackError -= SyncReviewFeedbackDownErrorFuncCallback;

            SyncReviewsDown();
        }
        #endregion

        #region Sync Down Review
        /// <summary>
        /// Reads the range from the app state again instead of using FromRange and ToRange, so a
        /// range changed after the feedback step takes effect here.
        /// </summary>
        public void SyncReviewsDown()
        {
            int fromRange = _appStateHolder.ReviewFromRange;
            int toRange = _appStateHolder.ReviewToRange;

            _reviewApiService.OnSyncReviewSuccess += SyncReviewDownSuccessFuncCallback;
            _reviewApiService.OnSyncReviewError += SyncReviewDownErrorFuncCallback;

            _reviewApiService.SyncReviewDown(UserId, fromRange, toRange);
        }

        /// <summary>
        /// Stores each new review with its related rows. Reviews that already exist locally are
        /// skipped entirely and are not updated from the server copy. Each review has its own try
        /// block, so one bad review marks the download as failed while the rest are still stored.
        /// </summary>
        private void SyncReviewDownSuccessFuncCallback(object sender, List<Review> reviews)
        {
            bool syncFailed = false;
            if (reviews != null)
            {

                foreach (var review in reviews)
                {
                    if (review != null)
                    {
                        _utilService.OutputObjectToConsole(review);
                        bool reviewExists = _reviewDataService.CheckReviewExists(review);
                        if(!reviewExists)
                        {

                            // We want to update the assessor name in case its changed - we only have an assessor ID from the server.
                            try
                            {
                                // A positive assessor ID takes its name from the local user table.
                                // With no assessor ID, the review is given to the logged-in
                                // assessor, if there is one.
                                if (review.AssessorID > 0)
                                {
                                    User u = _userDataService.GetUserById(review.AssessorID);
                                    if (u != null)
                                    {
                                        review.AssessorID = u.ID;
                                        review.AssessorName = u.FullName;
                                    }
                                }
                                else if (_appStateHolder.IsAssessorLoggedIn())
                                {
                                    review.AssessorID = _appStateHolder.LoggedInUser.ID;
                                    User u = _userDataService.GetUserById(review.AssessorID);
                                    if (u != null)
                                    {
                                        review.AssessorID = u.ID;
                                        review.AssessorName = u.FullName;
                                    }
                                }

                                // Finding the learner also replaces EmployerID with the learner's
                                // default employer. If the learner is not found, the server's
                                // EmployerID is kept and is used for the employer name lookup.
                                if (review.LearnerID > 0)
                                {
                                    var u = _userDataService.GetUserById(review.LearnerID);
                                    if (u != null)
                                    {
                                        review.LearnerID = u.ID;
                                        review.LearnerName = u.FullName;
                                        review.EmployerID = u.DefaultEmployerID;
                                    }
                                    u = _userDataService.GetUserById(review.EmployerID);
                                    if (u != null)
                                    {
                                        review.EmployerName = u.FullName;
                                    }
                                }

                                // Get the Visit
                                UpdateVisit(review);

                                // We need to get the Feedback for this review...
                                if (review.Messages != null && review.Messages.Count > 0)
                                {
                                    // Rebuilds Feedbacks from the message IDs, in the same order,
                                    // using the feedback stored by the paging step.
                                    review.Feedbacks = new List<Feedback>();
                                    if (review.Messages != null && review.Messages.Count > 0)
                                    {
                                        foreach (var messageId in review.Messages)
                                        {
                                            Feedback feedback = _feedbackDataService.GetFeedbackByID(messageId);
                                            review.Feedbacks.Add(feedback);
                                        }
                                    }
                                }

                                if (review.AssessorSignature != null)
                                {
                                    // Strips the data-URI prefix so only the base64 payload is
                                    // stored. For example, "data:image/png;base64,AAAA" becomes
                                    // "AAAA". The same is done for the learner and employer
                                    // signatures.
                                    review.AssessorSignature = review.AssessorSignature.Replace("data:image/png;base64,", "");
                                }

                                if (review.LearnerSignature != null)
                                {
                                    review.LearnerSignature = review.LearnerSignature.Replace("data:image/png;base64,", "");
                                }

                                if (review.EmployerSignature != null)
                                {
                                    review.EmployerSignature = review.EmployerSignature.Replace("data:image/png;base64,", "");
                                }

                                // The form, unit, assessment and completed-unit rows below are all
                                // written with review.MobileID, so they run after the review row
                                // is written.
                                _reviewDataService.InsertUpdateReview(review);
                                
                                if (review.Forms != null && review.Forms.Count > 0)
                                {
                                    _customFormDataDataService.InsertReviewCustomFormIDs(review.MobileID, review.Forms);
                                }

                                if (review.FormData != null && review.FormData.Count > 0)
                                {
                                    _customFormDataDataService.ParseFormDataForReview(review.MobileID, review.FormData);
                                }

                                if (review.ReviewUnits != null && review.ReviewUnits.Count > 0)
                                {
                                    _reviewUnitDataService.InsertReviewUnit(review.MobileID, review);
                                }

                                if (review.CompletedAssessments != null && review.CompletedAssessments.Count > 0)
                                {
                                    _reviewDataService.InsertReviewAssessmentCompleted(review.MobileID, review.CompletedAssessments);
                                }

                                if (review.ReviewCompletedUnits != null && review.ReviewCompletedUnits.Count > 0)
                                {
                                    _reviewDataService.InsertReviewCompletedUnit(review.MobileID, review.ReviewCompletedUnits);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Only marks the failure here; the error event is raised once,
                                // after every review has been tried.
                                syncFailed = true;
                                _errorUtilService.AddErrorMessage("ErrorSyncReviewsDown", "Review MobileID: " + review.MobileID + " - " + ex.Message);
                            }
                        }
                    }
                }
            }

            // This is raised even when the server returned a null list. A review that fails to
            // store raises the error event instead.
            if (syncFailed)
            {
                // The error event carries null arguments on this path, while a server-side failure
                // passes the service's error arguments.
                OnUtilSyncError?.Invoke(this, null);
            }
            else
            {
                OnUtilSyncSuccess?.Invoke(this, null);
            }
            // Handlers are detached after the outcome event has been raised.
            _reviewApiService.OnSyncReviewSuccess -= SyncReviewDownSuccessFuncCallback;
            _reviewApiService.OnSyncReviewError -= SyncReviewDownErrorFuncCallback;
        }

        /// <summary>
        /// A failed request stores nothing and raises the error event with the service's arguments.
        /// </summary>
        private void SyncReviewDownErrorFuncCallback(object sender, ErrorEventArgs e)
        {
            _errorUtilService.AddReviewErrorMessage(sender, e, "ErrorSyncReviewsDown");
            OnUtilSyncError?.Invoke(this, e);
            _reviewApiService.OnSyncReviewSuccess -= SyncReviewDownSuccessFuncCallback;
            _reviewApiService.OnSyncReviewError -= SyncReviewDownErrorFuncCallback;
        }
        #endregion
        #region SingleOrMultipleReviewUpload
        /// <summary>
        /// Sends the same message to the single-review and multi-review progress events. The
        /// numeric progress is always 0; percentages appear only in the message text.
        /// </summary>
        private void UpdateProgress(string message)
        {
            OnUtilSyncReviewUpProgress?.Invoke(this, 0);
            OnUtilSyncReviewUpProgressString?.Invoke(this, message);

            OnUtilSyncReviewsUpProgress?.Invoke(this, 0);
            OnUtilSyncReviewsUpProgressString?.Invoke(this, message);
        }
        #endregion
        #region SingleReviewUpload
        /// <summary>
        /// Runs the upload on a new thread and returns at once, so results come only through
        /// events, raised on that thread or on whatever thread the services call back on. Clearing
        /// the error list first means the final check sees only errors from this run.
        /// </summary>
        public void SyncReviewUp(Review review)
        {
            new Thread(() =>
            {
                _errorUtilService.ClearErrorMessages();
                UploadingMultiple = false;
                SyncSingleReviewUp(review);
            }).Start();

        }
        #endregion SingleReivewUpload
        #region MultipleReviewUpload
        /// <summary>
        /// Clears errors once for the whole batch, so errors from earlier reviews are still present
        /// when the batch decides its final event.
        /// </summary>
        public void SyncReviewsUp(List<Review> reviews)
        {
            new Thread(() =>
            {
                _errorUtilService.ClearErrorMessages();
                ReviewUploads = reviews;
                UploadingMultiple = true;
                SyncReviewsLoop();
            }).Start();
        }

        /// <summary>
        /// Uploads the review at the head of the queue. An empty queue or a null head goes straight
        /// to FinishSync, so the batch still ends with an event.
        /// </summary>
        private void SyncReviewsLoop()
        {
            if (ReviewUploads.Count > 0)
            {
                Review review = null;
                review = ReviewUploads[0];
                if (review != null)
                {
                    SyncSingleReviewUp(review);
                    return;
                } 
                else
                {
                    FinishSync();
                }
            }
            else
            {
                FinishSync();
            }
        }
        #endregion MultipleReviewUpload
        /// <summary>
        /// Clears the review errors at the start of each review, so FinishSync judges only this
        /// review. The batch-wide list cleared in SyncReviewsUp is left alone. A null review skips
        /// straight to FinishSync.
        /// </summary>
        private void SyncSingleReviewUp(Review review)
        {
            _errorUtilService.ClearReviewErrorMessages();
            IsConflict = false;

            ReviewUpload = review;

            if (ReviewUpload != null)
            {
                _reviewApiService.OnSyncReviewUpSuccess += SyncReviewUpSuccessFuncCallback;
                _reviewApiService.OnSyncReviewUpError += SyncReviewUpErrorFuncCallback;

                UpdateProgress("Review data uploading");

                _reviewApiService.SyncReviewUp(review);
            }
            else
            {
                FinishSync();
            }
        }

        /// <summary>
        /// Maps server IDs onto the local rows and then reloads ReviewUpload from the store. This
        /// matters because the evidence steps send review.ID, which must be the server ID. A null
        /// response skips the mapping, but the chain still continues.
        /// </summary>
        private void SyncReviewUpSuccessFuncCallback(object sender, JsonResponseObject responseObj)
        {
            if (responseObj != null)
            {
                var ReviewUploadResponse = responseObj.Deserialize<ReviewUploadResponse>();

                UpdateReviewUploaded(ReviewUploadResponse);

                ReviewUpload = GetReviewByMobileID(ReviewUpload.MobileID);

                _utilService.OutputObjectToConsole(ReviewUpload);
            }
         
            _reviewApiService.OnSyncReviewUpSuccess -= SyncReviewUpSuccessFuncCallback;
            _reviewApiService.OnSyncReviewUpError -= SyncReviewUpErrorFuncCallback;

            SyncLearnerStatus();
        }

        /// <summary>
        /// An upload failure is recorded, but the chain still runs learner status and evidence. The
        /// outcome is decided later in FinishSync from the recorded review errors.
        /// </summary>
        private void SyncReviewUpErrorFuncCallback(object sender, ErrorEventArgs e)
        {
            _reviewApiService.OnSyncReviewUpSuccess -= SyncReviewUpSuccessFuncCallback;
            _reviewApiService.OnSyncReviewUpError -= SyncReviewUpErrorFuncCallback;
            _errorUtilService.AddReviewErrorMessage(sender, e, "Review MobileID: " + ReviewUpload.MobileID + " - " + "ErrorSyncReviewUpFailed");
            SyncLearnerStatus();
        }

        /// <summary>
        /// When a learner is logged in, the learner status step is skipped and the chain goes
        /// straight to evidence. Otherwise it sends the review's learner ID and status ID.
        /// </summary>
        private void SyncLearnerStatus()
        {
            if (_appStateHolder.LoggedInUser.Role == RoleType.Learner)
            {
                SyncReviewEvidence(ReviewUpload);
                return;
            }

            UpdateProgress("Learner status uploading");
            _learnerStatusUtilService.OnUpdateLearnerStatusSuccess += SyncLearnerStatusSuccessCallback;
            _learnerStatusUtilService.OnUpdateLearnerStatusError += SyncLearnerStatusErrorCallback;
            _learnerStatusUtilService.UpdateLearnerStatus(ReviewUpload.LearnerID, ReviewUpload.LearnerStatusID);
        }

        /// <summary>
        /// Success and failure of the status update both continue to review evidence; a failure is
        /// only recorded.
        /// </summary>
        private void SyncLearnerStatusSuccessCallback(object sender, EventArgs eventArgs)
        {
            _learnerStatusUtilService.OnUpdateLearnerStatusSuccess -= SyncLearnerStatusSuccessCallback;
            _learnerStatusUtilService.OnUpdateLearnerStatusError -= SyncLearnerStatusErrorCallback;
            SyncReviewEvidence(ReviewUpload);
        }

        private void SyncLearnerStatusErrorCallback(object sender, ErrorEventArgs e)
        {
            _errorUtilService.AddReviewErrorMessage(sender, e, "ErrorSyncLearnerStatusUpFailed");
            _learnerStatusUtilService.OnUpdateLearnerStatusSuccess -= SyncLearnerStatusSuccessCallback;
            _learnerStatusUtilService.OnUpdateLearnerStatusError -= SyncLearnerStatusErrorCallback;
            SyncReviewEvidence(ReviewUpload);
        }

        /// <summary>
        /// Uploads attachments against review.ID, which is the server ID after a successful review
        /// upload. With no attachments, it moves straight on to the custom form evidence step.
        /// </summary>
        private void SyncReviewEvidence(Review review)
        {
            if (review.Attachments != null && review.Attachments.Count > 0)
            {
                _evidenceUtilService.OnUtilReviewEvidenceSyncSuccess += SyncReviewEvidenceSuccessCallback;
                _evidenceUtilService.OnUtilReviewEvidenceSyncError += SyncReviewEvidenceErrorCallback;
                _evidenceUtilService.OnUtilReviewEvidenceSyncProgress += SyncReviewEvidenceProgressCallback;

                UpdateProgress("Uploading Plan Evidence");

                _evidenceUtilService.UploadReviewEvidences(review.Attachments, review.ID);
            }
            else
            {
                SyncReviewEvidenceFinished();
            }
        }

        /// <summary>
        /// Negative values are ignored. For example, a progress of 40 is reported as "Review
        /// evidence uploading 40%".
        /// </summary>
        private void SyncReviewEvidenceProgressCallback(object sender, int progress)
        {
            if (progress >= 0)
            {
                UpdateProgress(string.Format("Review evidence uploading {0}%", progress));
            }
        }

        private void SyncReviewEvidenceSuccessCallback(object sender, EventArgs e)
        {
            _evidenceUtilService.OnUtilReviewEvidenceSyncSuccess -= SyncReviewEvidenceSuccessCallback;
            _evidenceUtilService.OnUtilReviewEvidenceSyncError -= SyncReviewEvidenceErrorCallback;
            _evidenceUtilService.OnUtilReviewEvidenceSyncProgress -= SyncReviewEvidenceProgressCallback;

            SyncReviewEvidenceFinished();
        }

        private void SyncReviewEvidenceErrorCallback(object sender, ErrorEventArgs e)
        {
            _evidenceUtilService.OnUtilReviewEvidenceSyncSuccess -= SyncReviewEvidenceSuccessCallback;
            _evidenceUtilService.OnUtilReviewEvidenceSyncError -= SyncReviewEvidenceErrorCallback;
            _evidenceUtilService.OnUtilReviewEvidenceSyncProgress -= SyncReviewEvidenceProgressCallback;

            _errorUtilService.AddReviewErrorMessage(sender, e, "Review MobileID: " + ReviewUpload.MobileID + " - " + "ErrorSyncReviewUpEvidenceFailed");
            SyncReviewEvidenceFinished();
        }

        /// <summary>
        /// Uses ReviewUpload, not the review passed to SyncReviewEvidence; the two are the same
        /// object in this chain.
        /// </summary>
        private void SyncReviewEvidenceFinished()
        {
            SyncReviewCDFEvidence(ReviewUpload);
        }

        /// <summary>
        /// Collects the custom form evidence linked to this review from the local store. Nothing is
        /// uploaded when the list is null or empty.
        /// </summary>
        private void SyncReviewCDFEvidence(Review review)
        {
            UpdateProgress("Review cdf evidence uploading");
            var uploadCDFEvidences = _customFormDataDataService.GetAllCustomFormDataEvidenceForReviewUpload(review);
            if (uploadCDFEvidences != null && uploadCDFEvidences.Count > 0)
            {
                _evidenceUtilService.OnUtilReviewCDFEvidenceSyncSuccess += SyncReviewCDFEvidenceSuccessCallback;
                _evidenceUtilService.OnUtilReviewCDFEvidenceSyncError += SyncReviewCDFEvidenceErrorCallback;
                _evidenceUtilService.OnUtilReviewCDFEvidenceSyncProgress += SyncReviewCDFEvidenceProgressCallback;

                _evidenceUtilService.UploadReviewCDFEvidences(uploadCDFEvidences, review.ID);
            }
            else
            {
                SyncReviewCDFEvidenceFinished();
            }
        }

        /// <summary>
        /// Unlike the review evidence step, this sends the raw number to the dedicated evidence
        /// progress events. For example, 75 is sent as 75 and as "75".
        /// </summary>
        private void SyncReviewCDFEvidenceProgressCallback(object sender, int progress)
        {
            if (progress >= 0)
            {
                OnUtilSyncReviewEvidenceProgress?.Invoke(this, progress);
                OnUtilSyncReviewEvidenceProgressString?.Invoke(this, progress.ToString());
            }
        }

        private void SyncReviewCDFEvidenceSuccessCallback(object sender, EventArgs e)
        {
            _evidenceUtilService.OnUtilReviewCDFEvidenceSyncSuccess -= SyncReviewCDFEvidenceSuccessCallback;
            _evidenceUtilService.OnUtilReviewCDFEvidenceSyncError -= SyncReviewCDFEvidenceErrorCallback;
            _evidenceUtilService.OnUtilReviewCDFEvidenceSyncProgress -= SyncReviewCDFEvidenceProgressCallback;

            SyncReviewCDFEvidenceFinished();
        }

        private void SyncReviewCDFEvidenceErrorCallback(object sender, ErrorEventArgs e)
        {
            _evidenceUtilService.OnUtilReviewCDFEvidenceSyncSuccess -= SyncReviewCDFEvidenceSuccessCallback;
            _evidenceUtilService.OnUtilReviewCDFEvidenceSyncError -= SyncReviewCDFEvidenceErrorCallback;
            _evidenceUtilService.OnUtilReviewCDFEvidenceSyncProgress -= SyncReviewCDFEvidenceProgressCallback;

            _errorUtilService.AddReviewErrorMessage(sender, e, "Review MobileID: " + ReviewUpload.MobileID + " - " + "ErrorSyncReviewUpCDFEvidenceFailed");
            SyncReviewCDFEvidenceFinished();
        }

        private void SyncReviewCDFEvidenceFinished()
        {
            FinishSync();
        }

        /// <summary>
        /// Ends one review. If no review error was recorded, the local review is trashed and
        /// success is reported, or the queue moves on. If an error was recorded, the local review
        /// is left in place so it can be uploaded again. The progress message shows the MobileID,
        /// or "Review uploaded ()" when ReviewUpload is null.
        /// </summary>
        private void FinishSync()
        {
            UpdateProgress("Review uploaded (" + ReviewUpload?.MobileID +")");

            if (UploadingMultiple)
            {
                if (_errorUtilService.ReviewDidError())
                {
                    SyncReviewsUpErrorCallback();
                }
                else
                {
                    if (ReviewUpload != null)
                    {
                        TrashReview(ReviewUpload);
                    }
                    SyncReviewsUpSuccessCallback();
                }
            }
            else
            {
                if (_errorUtilService.ReviewDidError())
                {
                    OnUtilSyncReviewUpError?.Invoke(this, null);
                }
                else
                {
                    if (ReviewUpload != null)
                    {
                        TrashReview(ReviewUpload);
                    }
                    OnUtilSyncReviewUpSuccess?.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// Drops the finished review from the queue and continues with the next one. When the queue
        /// is empty, the batch reports an error if any error was recorded since SyncReviewsUp
        /// started, even if the last review succeeded.
        /// </summary>
        private bool SyncReviewsUpSuccessCallback()
        {
            if (ReviewUploads.Count > 0)
            {
                ReviewUploads.RemoveAt(0);
            }
            if (ReviewUploads.Count > 0)
            {
                SyncReviewsLoop();
            } else if (_errorUtilService.DidError())
            {
                OnUtilSyncReviewsUpError?.Invoke(this, null);
            } else
            {
                OnUtilSyncReviewsUpSuccess?.Invoke(this, null);
            }

            return true;
        }

        /// <summary>
        /// A failed review is also removed from the queue, so it is not retried in this batch. The
        /// remaining reviews still run, and the batch always ends with the error event.
        /// </summary>
        private bool SyncReviewsUpErrorCallback()
        {
            if (ReviewUploads.Count > 0)
            {
                ReviewUploads.RemoveAt(0);
            }
            if (ReviewUploads.Count > 0)
            {
                SyncReviewsLoop();
            }
            else
            {
                OnUtilSyncReviewsUpError?.Invoke(this, null);
            }

            return false;
        }

        /// <summary>
        /// Reloads each review from the store by MobileID, keeping the order. Each LoadReview call
        /// replaces the app draft, so afterwards the draft holds the last review in the list. A
        /// review with MobileID 0 reloads the current draft instead.
        /// </summary>
        public List<Review> LoadAllReviews(List<Review> reviews)
        {
            List<Review> results = new List<Review>();
            foreach (Review review in reviews)
            {
                results.Add(LoadReview(review.MobileID));
            }
            return results;
        }

        /// <summary>
        /// The visit's MobileID takes priority over its server ID. The found visit's IDs are then
        /// copied back onto the review so both match. For example, with VisitMobileID 0 and VisitID
        /// 12, the visit is fetched by server ID and VisitMobileID is filled from it. When neither
        /// ID is positive, an already attached Visit is kept and its IDs are copied.
        /// </summary>
        public Review UpdateVisit(Review review)
        {
            if (review != null)
            {
                if (review.VisitMobileID > 0)
                {
                    review.Visit = _visitDataService.GetVisitByMobileID(review.VisitMobileID);
                }
                else if (review.VisitID > 0)
                {
                    review.Visit = _visitDataService.GetVisitByID(review.VisitID);
                }
                if (review.Visit != null)
                {
                    review.VisitID = review.Visit.ID;
                    review.VisitMobileID = review.Visit.MobileID;
                }
            }

            return review;
        }

        /// <summary>
        /// A positive mobileId loads that review. With 0, the current draft's review is reloaded
        /// from the store. In every case the draft is replaced with the result, marked not dirty
        /// and not read-only, even when the result is null.
        /// </summary>
        public Review LoadReview(int mobileId = 0)
        {
            Console.WriteLine("LoadReview");
            Review review = null;

            if (mobileId > 0)
            {
                review = GetReviewByMobileID(mobileId);
                review = UpdateVisit(review);

            }
            else
            {
                if (_appStateHolder.ReviewDraft != null)
                {
                    if (_appStateHolder.ReviewDraft.Review != null)
                    {
                        review = GetReviewByMobileID(_appStateHolder.ReviewDraft.Review.MobileID);
                        review = UpdateVisit(review);
                    }
                }
            }

            if (review != null)
            {
                // Completed assessments and units are loaded here; GetReviewByMobileID does not
                // load them.
                review.CompletedAssessments = _reviewDataService.GetReviewCompletedAssessmentsByReviewMobileID(review.MobileID);
                review.ReviewCompletedUnits = _reviewDataService.GetReviewCompletedUnitsByReviewMobileID(review.MobileID);
            }
           
            _appStateHolder.ReviewDraft = new ReviewDraft()
            {
                Review = review,
                Dirty = false,
                ReadOnly = false,
            };

            return review;
        }

        public List<Review> GetAllReviews(User forUser, User currentUser)
        {
            return _reviewDataService.GetAllReviews(forUser, currentUser);
        }

        public List<Review> GetAllScheduledReviews(User forUser, User currentUser)
        {
            return _reviewDataService.GetAllScheduledReviews(forUser, currentUser);
        }

        public List<Review> GetAllStartedReviews(User forUser, User currentUser)
        {
            return _reviewDataService.GetAllStartedReviews(forUser, currentUser);
        }

        public List<Review> GetAllSyncReadyReviews(User forUser, User currentUser)
        {
            return _reviewDataService.GetAllSyncReadyReviews(forUser, currentUser);
        }

        /// <summary>
        /// Keeps the date and hour and drops minutes and seconds. The caller adds the hour offset,
        /// so a creation time of 10:37 gives a visit from 11:00 to 12:00.
        /// </summary>
        private DateTime RoundToHour(DateTime dateTime)
        {
            dateTime.AddHours(1);
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, 0, 0);
        }

        /// <summary>
        /// Builds and stores a new review for the current context. An assessor gets the learner
        /// chosen from the picker or from the current selection. A learner becomes their own
        /// learner, with an assessor built only from their default assessor ID. A remote visit is
        /// saved before the review so that the review can carry the visit's IDs.
        /// </summary>
        public Review CreateReview()
        {
            Console.WriteLine("CreateReview");
            User learner = null;
            User assessor = null;

            if (_appStateHolder.IsAssessorLoggedIn())
            {
                assessor = _appStateHolder.LoggedInUser;
                if (_appStateHolder.FromAssessorDashboard)
                {
                    learner = _appStateHolder.SelectedLearnerFromPicker;
                }
                else
                {
                    learner = _appStateHolder.SelectedLearner;
                }
            }
            if (_appStateHolder.LoggedInUser.Role == RoleType.Learner)
            {
                learner = _appStateHolder.LoggedInUser;
                assessor = new User()
                {
                    ID = learner.DefaultAssessorID,
                    Role = RoleType.Assessor,
                };
            }

            // Uses the stored learner record when one exists, and the in-memory user otherwise.
            learner = learner != null ? (_userDataService.GetUserById(learner.ID) ?? learner) : null;

            DateTime createdOn = DateTime.UtcNow;

            // A new review is scheduled for the moment it is created.
            DateTime? scheduledFor = createdOn;

            var review = new Review()
            {
                CreatedOn = createdOn,
                LearnerID = learner?.ID ?? 0,
                AssessorID= assessor.ID,
                Status = ReviewStatus.Created,
                Started = false,
                StartedOn = null,
                LearnerSignature = null,
                LearnerSignedOn = null,
                LearnerStatusID = learner?.LearnerStatusID ?? 0,
                AssessorSignature = null,
                AssessorSignedOn = null,
                EmployerSignature = null,
                EmployerSignedOn = null,
                Attachments = null,
                ScheduledFor = scheduledFor,
            };

            // Takes the employer from the learner's default when none is set; the name lookups
            // below then fill any blank names.
            if (learner != null && learner.ID > 0 && review.EmployerID == 0)
            {
                review.EmployerID = learner.DefaultEmployerID;
            }
            if (review.EmployerID > 0)
            {
                if (string.IsNullOrEmpty(review.EmployerName) || string.IsNullOrWhiteSpace(review.EmployerName))
                {
                    review.EmployerName = _userDataService.GetFullName(review.EmployerID);
                }
            }
            if (string.IsNullOrEmpty(review.LearnerName) || string.IsNullOrWhiteSpace(review.LearnerName))
            {
                review.LearnerName = _userDataService.GetFullName(review.LearnerID);
            }
            if (string.IsNullOrEmpty(review.AssessorName) || string.IsNullOrWhiteSpace(review.AssessorName))
            {
                review.AssessorName = _userDataService.GetFullName(review.AssessorID);
            }

            Visit visit = new Visit()
            {
                ID = 0,
                DateFrom = RoundToHour(createdOn.AddHours(1)),
                DateTo = RoundToHour(createdOn.AddHours(2)),
                LearnerID = review.LearnerID,
                AssessorID = review.AssessorID,
                EmployerID = review.EmployerID,
                OrganisationID = _appStateHolder.OrganisationID,
                SMSReminder = false,
                VisitTypeID = VisitType.REMOTE,
            };

            // Saved before the review so that UpdateVisit can copy the visit's IDs onto the
            // review.
            _visitDataService.InsertUpdateVisit(visit);

            review.Visit = visit;
            review = UpdateVisit(review);

            _reviewDataService.InsertUpdateReview(review);

            // Makes the new review the current draft, marked dirty because it has not been through
            // SaveReview yet.
            _appStateHolder.ReviewMobileID = review.MobileID;
            _appStateHolder.ReviewDraft = new ReviewDraft()
            {
                Review = review,
                Dirty = true,
                ReadOnly = false
            };

            _utilService.OutputObjectToConsole(review);
            _utilService.OutputObjectToConsole(review.Visit);

            return review;
        }

        /// <summary>
        /// True when the learner has at least one learning aim with a standard. Null or empty
        /// results give false.
        /// </summary>
        public bool CanStartReview(Review review)
        {
            var learningAimStandards = _learningAimDataService.GetLearningAimWithStandardByUserID(review.LearnerID);
            if (learningAimStandards != null && learningAimStandards.Count > 0)
            {
                return true;
            }
            return false;
        } 

        /// <summary>
        /// Replaces ReviewUnits with one new unit per unit of every learning aim the learner has.
        /// For example, two aims with 3 and 2 units give 5 review units. Progress is copied from
        /// the unit, with no grade and a previous grade of "0". The units are only attached to the
        /// review object here.
        /// </summary>
        public Review CreateReviewUnits(Review review)
        {
            Console.WriteLine("CreateReviewUnits");
            // Get a list of the LearningAims (which have Units) of the Learner into the Review.
            review.ReviewUnits = new List<ReviewUnit>();

            List<LearningAimStandard> results = _learningAimDataService.GetLearningAimWithStandardByUserID(review.LearnerID);
            if (results != null)
            {
                foreach (LearningAimStandard item in results)
                {
                    if (item != null)
                    {
                        LearningAim la = item.LearningAim;
                        if (la != null)
                        {
                            if (la.Units != null && la.Units.Count > 0)
                            {
                                foreach (var unit in la.Units)
                                {
                                    if (unit != null)
                                    {
                                        var ru = new ReviewUnit()
                                        {
                                            ID = 0,
                                            ReviewMobileID = review.MobileID,
                                            UnitID = unit.UnitID,
                                            Comment = "",
                                            Progress = unit.Progress,
                                            Grade = null,
                                            PreviousGrade = "0",
                                            IsBTEC = false
                                        };

                                        review.ReviewUnits.Add(ru);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return review;
        }

        /// <summary>
        /// Marks the review started and takes the learner's current status, using 0 when the status
        /// is null. Because the status is now Started, SaveReview builds the review units if there
        /// are none yet.
        /// </summary>
        public Review StartReview(Review review)
        {
            Console.WriteLine("StartReview");

            User user = _userDataService.GetUserById(review.LearnerID);

            review.Started = true;
            review.StartedOn = DateTime.UtcNow;
            review.Status = ReviewStatus.Started;
            if (user != null)
            {
                review.LearnerStatusID = user.LearnerStatusID ?? 0;
            }

            SaveReview(review);

            return review;
        }

        /// <summary>
        /// Moves the review back to scheduled, not started, and sets its schedule time to now.
        /// </summary>
        public Review ScheduleReview(Review review)
        {
            review.Started = false;
            review.ScheduledFor = DateTime.UtcNow;
            review.Status = ReviewStatus.Scheduled;
            SaveReview(review);

            return review;
        }

        /// <summary>
        /// Writes a review and its visit and makes it the dirty draft. A started review with no
        /// units gets them built first. A missing unit list or visit is only logged, and the review
        /// is still saved. A null review skips all of this, but the draft is still replaced with a
        /// null review.
        /// </summary>
        public Review SaveReview(Review review)
        {
            Console.WriteLine("SaveReview");
            if (review != null)
            {
                if (review.Status == ReviewStatus.Started)
                {
                    if (review.ReviewUnits == null || (review.ReviewUnits != null && review.ReviewUnits.Count == 0))
                    {
                        CreateReviewUnits(review);
                    }
                }
                if (review.ReviewUnits == null)
                {
                    _errorUtilService.AddErrorMessage("Review Units Missing", "No Review Units for Review on saving review: " + review.MobileID);
                }
                if (review.Visit == null)
                {
                    _errorUtilService.AddErrorMessage("Review No Visit", "No Visit for Review on saving review: " + review.MobileID);
                }
                else
                {
                    _visitDataService.InsertUpdateVisit(review.Visit);
                }

                if (!review.CreatedOn.HasValue)
                {
                    review.CreatedOn = DateTime.UtcNow;
                }
                User learner = _userDataService.GetUserById(review.LearnerID);
                if (learner != null && learner.ID > 0 && review.EmployerID == 0)
                {
                    review.EmployerID = learner.DefaultEmployerID;
                }
                if (review.EmployerID > 0)
                {
                    if (string.IsNullOrEmpty(review.EmployerName) || string.IsNullOrWhiteSpace(review.EmployerName))
                    {
                        review.EmployerName = _userDataService.GetFullName(review.EmployerID);
                    }
                }
                if (string.IsNullOrEmpty(review.LearnerName) || string.IsNullOrWhiteSpace(review.LearnerName))
                {
                    review.LearnerName = _userDataService.GetFullName(review.LearnerID);
                }
                if (string.IsNullOrEmpty(review.AssessorName) || string.IsNullOrWhiteSpace(review.AssessorName))
                {
                    review.AssessorName = _userDataService.GetFullName(review.AssessorID);
                }

                // Run after the visit is saved, so the review carries the visit's stored IDs.
                review = UpdateVisit(review);

                _reviewDataService.InsertUpdateReview(review);

                _appStateHolder.ReviewMobileID = review.MobileID;
            }
            _appStateHolder.ReviewDraft = new ReviewDraft()
            {
                Review = review,
                Dirty = true,
                ReadOnly = false,
            };
            return review;
        }
        /// <summary>
        /// Empties the draft. ReadOnly keeps the default of a new ReviewDraft.
        /// </summary>
        public void ClearReviewDraft()
        {
            _appStateHolder.ReviewDraft = new ReviewDraft()
            {
                Review = null,
                Dirty = false,
            };
        }

        public Review GetReviewDraft()
        {
            return _appStateHolder.ReviewDraft.Review;
        }

        /// <summary>
        /// True only when an assessor is logged in, the review is with an assessor or trainee
        /// assessor, the publish option is ReviewAssessor, the review is not sync-ready and the
        /// assessor has not signed. A null review is replaced by the reloaded draft review, which
        /// also resets the draft's Dirty flag.
        /// </summary>
        public bool CanEditReviewCDF(Review review)
        {
            bool result = false;

            if (review == null)
            {
                review = LoadReview();
            }

            if (_appStateHolder.IsAssessorLoggedIn())
            {
                if (ReviewWithAssessor(review))
                {
                    if (_appStateHolder.SelectedPublishOption == PublishOption.ReviewAssessor)
                    {
                        if (review.SyncReady)
                        {
                            result = false;
                        }
                        else
                        {
                            result = review.AssessorSignature == null;
                        }
                    }
                } else
                {
                    result = false;
                }
            }
            else if(_appStateHolder.IsLearnerLoggedIn())
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Only an assessor session can edit, and only until the assessor signature is set. A null
        /// review gives false.
        /// </summary>
        public bool CanEditReview(Review review)
        {
            if (review != null)
            {
                bool assessorSigned = (review.AssessorSignature != null);
                if (_appStateHolder.IsAssessorLoggedIn() && !assessorSigned)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Combines the turn check from WhosReviewWith with CanEditReview.
        /// </summary>
        public bool WithAssessorCanEdit(Review review)
        {
            User currentUser = WhosReviewWith(review);
            return (currentUser.Role == RoleType.Assessor || currentUser.Role == RoleType.TraineeAssessor) && CanEditReview(review);
        }

        public bool ReviewWithAssessor(Review review)
        {
            User currentUser = WhosReviewWith(review);
            return (currentUser.Role == RoleType.Assessor || currentUser.Role == RoleType.TraineeAssessor);
        }

        public bool ReviewWithLearner(Review review)
        {
            User currentUser = WhosReviewWith(review);
            return (currentUser.Role == RoleType.Learner);
        }

        public bool CDFValidateForReview(Review review)
        {
            User user = WhosReviewWith(review);
            return _customFormDataUtilService.ValidateForUser(review, user);
        }

        /// <summary>
        /// Needs a unit list, which may be empty, plus a passing custom form validation for that
        /// user.
        /// </summary>
        public bool CanSignReview(User user, Review review)
        {
            return user != null && review != null && review.ReviewUnits != null
                && _customFormDataUtilService.ValidateForUser(review, user);
        }

        /// <summary>
        /// Decides custom form editing from whose turn it is. In an assessor session, each holder's
        /// own publish option must be selected. The assessor may edit until signing, provided the
        /// review is not sync-ready. The learner or employer may edit until they sign, or, once the
        /// review is sync-ready, only while the matching passed-to flag is set. In a learner
        /// session, only the ReviewLearner option and a missing learner signature count.
        /// </summary>
        public bool CanEditReviewCDF(User user, Review review)
        {
            bool result = false;

            // Only the Assessor or Learner can edit the CDFs...
            if (review == null)
            {
                review = LoadReview();
            }

            if (_appStateHolder.IsAssessorLoggedIn())
            {
                if (WhosReviewWith(review).Role == RoleType.Assessor || WhosReviewWith(review).Role == RoleType.TraineeAssessor)
                {
                    if (_appStateHolder.SelectedPublishOption == PublishOption.ReviewAssessor)
                    {
                        if (review.SyncReady)
                        {
                            result = false;
                        }
                        else
                        {
                            result = review.AssessorSignature == null;
                        }
                    }
                } else if (WhosReviewWith(review).Role == RoleType.Learner)
                {
                    if (_appStateHolder.SelectedPublishOption == PublishOption.ReviewLearner)
                    {
                        if (review.SyncReady)
                        {
                            result = _appStateHolder.PassedToLearner;
                        }
                        else
                        {
                            result = review.LearnerSignature == null;
                        }
                    }
                } else if(WhosReviewWith(review).Role == RoleType.Employer)
                {
                    if (_appStateHolder.SelectedPublishOption == PublishOption.ReviewEmployer)
                    {
                        if (review.SyncReady)
                        {
                            result = _appStateHolder.PassedToEmployer;
                        }
                        else
                        {
                            result = review.EmployerSignature == null;
                        }
                    }
                }
            }
            else if (_appStateHolder.LoggedInUser.Role == RoleType.Learner)
            {
                if (_appStateHolder.SelectedPublishOption == PublishOption.ReviewLearner)
                {
                    result = review.LearnerSignature == null;
                }
            }

            return result;
        }

        /// <summary>
        /// Soft-deletes a stored review and its attachments by setting the trash flags and stamping
        /// deletion time in UTC. An unknown review is left untouched. FinishSync calls this after a
        /// successful upload.
        /// </summary>
        public void TrashReview(Review review)
        {
            // When the review exists, trash it (so that it will not come up on lists and cannot be
            // amended anymore).
            if (_reviewDataService.CheckReviewExists(review))
            {   
                // Records the trashing as a message in the error service's feedback list.
                _errorUtilService.AddFeedbackErrorMessage("Trashed review", "Review: " + review.MobileID);
                review.IsTrashed = true;
                _reviewDataService.UpdateReview(review);
                var evidences = review.Attachments;
                if (evidences != null && evidences.Count > 0)
                {
                    foreach (var ev in evidences)
                    {
                        ev.IsTrashed = true;
                        ev.DeletedOn = DateTime.UtcNow;
                        _evidenceDataService.InsertUpdateEvidence(ev);
                    }
                }
            }
        }

        /// <summary>
        /// Always deletes the current draft's review, whatever review is passed in, and then
        /// empties the draft.
        /// </summary>
        public void DeleteReview(Review review)
        {
            review = _appStateHolder.ReviewDraft.Review;
            _errorUtilService.AddFeedbackErrorMessage("Review Deleted", "Review: " + review.MobileID);
            _reviewDataService.DeleteReview(review);
            ClearReviewDraft();
        }
        /// <summary>
        /// Resets every custom form selection in the app state to 0 or null.
        /// </summary>
        public void ClearCDF()
        {
            _appStateHolder.CDF_ControlSelectedMobileID = 0;
            _appStateHolder.CDF_DataTableRowObjectSelected = null;
            _appStateHolder.CDF_DataTableSelectedControlMobileID = 0;
            _appStateHolder.CDF_FormSelectedID = 0;
            _appStateHolder.CDF_RowSelected = 0;
            _appStateHolder.CDF_SectionSelectedControlMobileID = 0;
            _appStateHolder.CDF_AttachmentSelectedControl = null;
        }
        /// <summary>
        /// Resets the pass-around flags used by WhosReviewWith, PerformPassTo and CanEditReviewCDF.
        /// </summary>
        public void ClearPassAround()
        {
            _appStateHolder.ReviewCanPassAround = false;
            _appStateHolder.PassedBackToAssessor = false;
            _appStateHolder.PassedToLearner = false;
            _appStateHolder.PassedToEmployer = false;
        }
        /// <summary>
        /// In an assessor session, clears the three passed flags, then sets ReviewCanPassAround to
        /// true once the assessor has signed. Before that, the flag keeps its previous value. A
        /// learner session clears every flag and disables passing back. Returns the resulting flag.
        /// </summary>
        public bool CheckSetPassAround(Review review)
        {
            bool assessorSigned = (review.AssessorSignature != null);
            bool learnerSigned = (review.LearnerSignature != null);
            bool employerSigned = (review.EmployerSignature != null);
            bool employerExists = (review.EmployerID > 0);

            if (_appStateHolder.IsAssessorLoggedIn())
            {
                _appStateHolder.PassedToLearner = false;
                _appStateHolder.PassedToEmployer = false;
                _appStateHolder.PassedBackToAssessor = false;
                if (assessorSigned) { _appStateHolder.ReviewCanPassAround = assessorSigned; }
                else if (assessorSigned && _appStateHolder.PassedToLearner && learnerSigned) { _appStateHolder.ReviewCanPassAround = true; }
                else if (assessorSigned && learnerSigned && _appStateHolder.PassedBackToAssessor) { _appStateHolder.ReviewCanPassAround = true; }
                else if (assessorSigned && learnerSigned && employerExists) { _appStateHolder.ReviewCanPassAround = true; }
                else if (assessorSigned && learnerSigned && _appStateHolder.PassedToEmployer && employerSigned) { _appStateHolder.ReviewCanPassAround = false; }
            }
            if (_appStateHolder.LoggedInUser.Role == RoleType.Learner)
            {
                // Learner cannot pass back...
                _appStateHolder.PassedBackDisabled = true;
                _appStateHolder.ReviewCanPassAround = false;
                _appStateHolder.PassedToLearner = false;
                _appStateHolder.PassedBackToAssessor= false;
                _appStateHolder.PassedToEmployer = false;
            }

            return _appStateHolder.ReviewCanPassAround;
        }

        /// <summary>
        /// Needs a review and the flag set by CheckSetPassAround or cleared by ClearPassAround.
        /// </summary>
        public bool CanPassAround(Review review)
        {
            return review != null && _appStateHolder.ReviewCanPassAround;
        }

        /// <summary>
        /// Works out whose turn it is. Outside an assessor session the answer is always the
        /// learner, and a null review gives the logged-in user. In an assessor session, an unsigned
        /// assessor holds it. After the assessor signs, the learner holds it only while
        /// PassedToLearner is set. Once both have signed and an employer ID exists, it goes to the
        /// employer when passed to them; otherwise to the learner if the employer has not signed,
        /// or to the assessor if they have. For example, with both signed, EmployerID 7, no
        /// employer signature and no pass, the result is the learner.
        /// </summary>
        public User WhosReviewWith(Review review)
        {
            if (review != null)
            {
                bool assessorSigned = (review.AssessorSignature != null);
                bool learnerSigned = (review.LearnerSignature != null);
                bool employerSigned = (review.EmployerSignature != null);
                bool employerExists = (review.EmployerID > 0);

                if (_appStateHolder.IsAssessorLoggedIn())
                {
                    if (!assessorSigned)
                    {
                        return _userDataService.GetUserById(review.AssessorID);
                    }
                    else if (!learnerSigned)
                    {
                        if (_appStateHolder.PassedToLearner)
                        {
                            return _userDataService.GetUserById(review.LearnerID);
                        }
                        else
                        {
                            return _userDataService.GetUserById(review.AssessorID);
                        }
                    }
                    else if (employerExists)
                    {
                        // Employer exists...
                        if (!employerSigned)
                        {
                            if (_appStateHolder.PassedToEmployer)
                            {
                                return _userDataService.GetUserById(review.EmployerID);
                            }
                            else
                            {
                                return _userDataService.GetUserById(review.LearnerID);
                            }
                        }
                        else
                        {
                            if (_appStateHolder.PassedToEmployer)
                            {
                                return _userDataService.GetUserById(review.EmployerID);
                            }
                            else
                            {
                                return _userDataService.GetUserById(review.AssessorID);
                            }
                        }
                    }
                    // Employer does not exist...
                    else
                    {
                        if (_appStateHolder.PassedToLearner)
                        {
                            return _userDataService.GetUserById(review.LearnerID);
                        }
                        else
                        {
                            return _userDataService.GetUserById(review.AssessorID);
                        }
                    }
                }
                else
                {
                    return _userDataService.GetUserById(review.LearnerID);
                }
            }

            return _appStateHolder.LoggedInUser;
        }

        /// <summary>
        /// Both the organisation setting and a positive employer ID are needed.
        /// </summary>
        public bool CanShowEmployer(Review review)
        {
            return _organisationUtilService.GetOrganisationSettingFlag("EmployerSignsReviews") && review.EmployerID > 0;
        }

        /// <summary>
        /// Sets the passed flags for the next holder in an assessor session. Assessor signed and
        /// learner not: pass to the learner. Both signed: pass to the employer while the employer
        /// is shown and has not signed, otherwise back to the assessor. An unsigned assessor
        /// changes nothing. Unlike WhosReviewWith, this checks the organisation's employer setting.
        /// </summary>
        public void PerformPassTo(Review review)
        {
            bool assessorSigned = (review.AssessorSignature != null);
            bool learnerSigned = (review.LearnerSignature != null);
            bool employerSigned = (review.EmployerSignature != null);

            if (_appStateHolder.IsAssessorLoggedIn())
            {
                // Check for Assessor Logged In
                if (assessorSigned && !learnerSigned)
                {
                    _appStateHolder.PassedBackToAssessor = false;
                    _appStateHolder.PassedToLearner = true;
                    _appStateHolder.PassedToEmployer = false;
                    return;
                }
                else if (assessorSigned && learnerSigned)
                {
                    if (CanShowEmployer(review))
                    {
                        // Employer exists so signs Review...
                        if (employerSigned)
                        {
                            _appStateHolder.PassedBackToAssessor = true;
                            _appStateHolder.PassedToLearner = false;
                            _appStateHolder.PassedToEmployer = false;
                            return;
                        }
                        else
                        {
                            _appStateHolder.PassedBackToAssessor = false;
                            _appStateHolder.PassedToLearner = false;
                            _appStateHolder.PassedToEmployer = true;
                            return;
                        }
                    }
                    else
                    {
                        _appStateHolder.PassedBackToAssessor = true;
                        _appStateHolder.PassedToLearner = false;
                        _appStateHolder.PassedToEmployer = false;
                        return;
                    }
                }
                else if (assessorSigned && learnerSigned && employerSigned)
                {
                    _appStateHolder.PassedBackToAssessor = true;
                    _appStateHolder.PassedToLearner = false;
                    _appStateHolder.PassedToEmployer = false;
                    return;
                }
            } else
            {
                // Learner Logged In...
                if (learnerSigned)
                {
                    _appStateHolder.ReviewCanPassAround = false;
                    _appStateHolder.PassedBackDisabled = true;
                }
                _appStateHolder.PassedBackToAssessor = false;
                _appStateHolder.PassedToEmployer = false;
                _appStateHolder.PassedToLearner = false;
            }
        }

        /// <summary>
        /// Returns whether to show the button and its label. In an assessor session with no
        /// pass-around: a sync-ready review the assessor has not signed gives "EDIT", and an
        /// assessor signature gives "UNLOCK". In other sessions, a learner signature gives
        /// "UNLOCK". A null review reloads the draft but still returns (false, ""), and so does a
        /// missing app state or draft.
        /// </summary>
        public Tuple<bool, string> CanShowUnlockOrEdit(Review review)
        {
            // Returns a bool if we can show the
            //    Unlock or Edit button and a string
            //    of what the button should say
            var result = "";
            bool showIt = false;

            if (_appStateHolder != null)
            {
                if (_appStateHolder.ReviewDraft != null)
                {
                    if (review == null)
                    {
                        LoadReview();
                    }

                    if (review != null)
                    {
                        if (_appStateHolder.IsAssessorLoggedIn())
                        {
                            // we need to test if we can edit or unlock...
                            // if we are passing around or we have completed it we need to be able to Unlock...
                            if (!CanPassAround(review))
                            {
                                // Re-work the Edit / Unlock... if syncReady and no assessor sig..
                                // We should be able to Edit the review...
                                if (review.SyncReady && review.AssessorSignature == null)
                                {
                                    result = "EDIT";
                                    showIt = true;
                                }
                                else if (review.AssessorSignature != null)
                                {
                                    result = "UNLOCK";
                                    showIt = true;
                                }
                            }
                        }
                        else if (review.LearnerSignature != null)
                        {
                            result = "UNLOCK";
                            showIt = true;
                        }
                    }
                }
            }

            return new Tuple<bool, string>(showIt, result);
        }

        /// <summary>
        /// Clears SyncReady so the review can be edited again, then saves it and refreshes the
        /// draft.
        /// </summary>
        public Review MakeEditableAndSaveReview(Review review)
        {
            review.SyncReady = false;

            SaveReview(review);

            return review;
        }

        /// <summary>
        /// Sets SyncReady, saves and refreshes the draft. The review is uploaded later through
        /// SyncReviewUp or SyncReviewsUp.
        /// </summary>
        public Review MakeSyncReadySaveReview(Review review)
        {
            review.SyncReady = true;

            SaveReview(review);

            return review;
        }

        /// <summary>
        /// In an assessor session, every signature, sign date, feedback field and the feedback list
        /// are cleared, so signing starts again from the assessor. Otherwise, only the logged-in
        /// user's feedback entries and the learner's signature and feedback are removed. SyncReady
        /// is cleared and the pass flags are reset in both cases.
        /// </summary>
        public Review UnlockAndSaveReview(Review review)
        {
            if (review != null)
            {
                _errorUtilService.AddErrorMessage("Review Unlocked", "Review: " + review.MobileID);
                ClearPassAround();

                if (_appStateHolder.IsAssessorLoggedIn())
                {

                    review.AssessorSignature = null;
                    review.AssessorSignedOn = null;
                    review.LearnerSignature = null;
                    review.LearnerSignedOn = null;
                    review.EmployerSignature = null;
                    review.EmployerSignedOn = null;

                    review.AssessorFeedback = null;
                    review.LearnerFeedback = null;
                    review.EmployerFeedback = null;

                    review.Feedbacks = null;
                }
                else
                {

                    // Only delete the Learner Feedback and unlock the learner specific fields...
                    review.Feedbacks.RemoveAll(f => f.FromUserID == _appStateHolder.LoggedInUser.ID);

                    review.LearnerSignature = null;
                    review.LearnerSignedOn = null;

                    review.LearnerFeedback = null;
                }

                review.SyncReady = false;
                SaveReview(review);
            }

            return review;
        }

        /// <summary>
        /// Find all Evidence from the Review, and save it in a new list of evidence, then remove the list from the Review
        /// and save it, so that Review is the owner of all Evidence...
        /// ( this is to fix the issue with creating a new review rom scrath, and then with the new Review Created, you try
        /// to attach evidence then find the new review, and all previously taken evidence has been removed due to a bug here.
        /// </summary>
        /// <param name="review"></param>
        /// <param name="evidences"></param>
        public void MoveEvidenceToReview(Review review, List<Evidence> evidences)
        {
            // Removes any existing review link for each evidence item and then links it to this
            // review, so each item ends up linked to this review only. An empty list does nothing.
            foreach (var evidence in evidences)
            {
                _reviewDataService.DeleteReviewEvidenceLink(evidence.MobileID);
                _reviewDataService.InsertReviewEvidence(evidence.MobileID, review.MobileID);
            }
        }

        /// <summary>
        /// This maps each MobileID to its ServerID for feedback, form field data, field items and
        /// the visit, and then for the review. A feedback MobileID with no local row is skipped;
        /// every other MobileID in the response is expected to exist locally.
        /// </summary>
        public bool UpdateReviewUploaded(ReviewUploadResponse response)
        {
            // must do non-core table updates first...
            if (response.Messages != null && response.Messages.Count > 0)
            {
                // Gives each uploaded feedback item its server ID and upserts it.
                foreach (FeedbackResponse fb in response.Messages)
                {
                    Feedback eFB = _feedbackDataService.GetFeedbackByMobileID(fb.MobileID);
                    if (eFB == null)
                    {
                        continue;
                    }

                    eFB.ID = fb.ServerID;
                    _feedbackDataService.InsertUpdateFeedback(eFB);

                }
            }

            CustomFormDataResponse customFormResponse = response.CustomForm;
            // CustomForms are only managed in API.

            //Form Data
            if (response.CustomForm != null && response.CustomForm.FieldData != null && response.CustomForm.FieldData.Count > 0)
            {
                foreach (FieldDataResponse fd in customFormResponse.FieldData)
                {
                    // Sets the server ID of each form field value and field item by its MobileID.
                    _customFormDataDataService.UpdateFieldDataId(fd.MobileID, fd.ServerID);
                }
            }

            //Field items
            if (response.CustomForm != null && response.CustomForm.FieldItems != null && response.CustomForm.FieldItems.Count > 0)
            {
                foreach (FieldItemResponse id in customFormResponse.FieldItems)
                {
                    _customFormDataDataService.UpdateFieldItemId(id.MobileID, id.ServerID);
                }
            }

            if (response.Visit != null)
            {
                Visit eVisit = _visitDataService.GetVisitByMobileID(response.Visit.MobileID);

                // Writes the visit's server ID back so later saves of the visit match the server
                // record.
                eVisit.ID = response.Visit.ServerID;
                _visitDataService.InsertUpdateVisit(eVisit);
            }

            // now update core table of Review
            _reviewDataService.UpdateReviewID(response.MobileID, response.ServerID);

            return true;
        }

        /// <summary>
        /// Requests every review type and replaces the stored types for the current organisation
        /// when the list arrives.
        /// </summary>
        public void SyncReviewTypesDown()
        {
            int fromRange = _appStateHolder.ReviewFromRange;
            int toRange = _appStateHolder.ReviewToRange;

            _reviewApiService.OnSyncReviewTypeSuccess += SyncReviewTypesDownSuccessFuncCallback;
            _reviewApiService.OnSyncReviewTypeError += SyncReviewTypesDownErrorFuncCallback;

            _reviewApiService.SyncReviewTypesDown(true);
        }

        /// <summary>
        /// Deletes the organisation's stored types before inserting the new list, so types the
        /// server no longer returns are dropped. A null list keeps the stored types and still
        /// reports success. Null entries are skipped.
        /// </summary>
        private void SyncReviewTypesDownSuccessFuncCallback(object sender, List<ReviewType> reviewTypes)
        {
            if (reviewTypes != null)
            {
                int organisationId = _appStateHolder.OrganisationID;
                _reviewDataService.DeleteReviewTypesByOrganisationID(organisationId);
                foreach (var reviewType in reviewTypes)
                {
                    if (reviewType != null)
                    {
                        _reviewDataService.InsertUpdateReviewType(reviewType, organisationId);
                    }
                }
            }

            OnUtilSyncReviewTypesSuccess?.Invoke(this, null);
            _reviewApiService.OnSyncReviewTypeSuccess -= SyncReviewTypesDownSuccessFuncCallback;
            _reviewApiService.OnSyncReviewTypeError -= SyncReviewTypesDownErrorFuncCallback;
        }

        /// <summary>
        /// A failed request keeps the stored types, logs the error and passes the service's
        /// arguments to the error event.
        /// </summary>
        private void SyncReviewTypesDownErrorFuncCallback(object sender, ErrorEventArgs e)
        {
            _errorUtilService.AddReviewErrorMessage(sender, e, "ErrorSyncReviewsDown");
            OnUtilSyncReviewTypesError?.Invoke(this, e);
            _reviewApiService.OnSyncReviewTypeSuccess -= SyncReviewTypesDownSuccessFuncCallback;
            _reviewApiService.OnSyncReviewTypeError -= SyncReviewTypesDownErrorFuncCallback;
        }

        /// <summary>
        /// Creates a blank feedback item and links it to the review by the review's MobileID.
        /// </summary>
        public Feedback CreateBlankFeedback(int reviewMobileId, int fromUser, int toUser, string subject, string message)
        {
            Feedback result = _feedbackDataService.CreateBlankFeedback(fromUser, toUser, subject, message);

            _reviewDataService.InsertReviewFeedback(reviewMobileId, result);

            return result;
        }

        /// <summary>
        /// Returns the first feedback item in the review sent by that user, or null when there is
        /// none or the review is null.
        /// </summary>
        public Feedback FindFeedbackForUser(Review review, int userId)
        {
            if (review != null)
            {
                if (review.Feedbacks != null && review.Feedbacks.Count > 0)
                {
                    foreach (var feedback in review.Feedbacks)
                    {
                        if (feedback.FromUserID == userId)
                        {
                            return feedback;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Loads a stored review with its related data: attachments, feedback with linked evidence,
        /// message IDs and review units. Returns null when no review has that MobileID.
        /// </summary>
        public Review GetReviewByMobileID(int mobileId)
        {
            Review result = _reviewDataService.GetReviewByMobileID(mobileId);
            if (result != null)
            {
                result.Attachments = _evidenceDataService.GetEvidenceForReview(result.MobileID);
                if (result.LearnerID > 0)
                {
                    var learner = _userDataService.GetUserById(result.LearnerID);
                    // When there is a learner, EmployerID is always replaced by the learner's
                    // current default employer.
                    result.EmployerID = learner.DefaultEmployerID;
                }

                // Now that we have the Review - find all ReviewUnits...
                // Also, compile a list of all messages

                List<ReviewFeedback> reviewLinks = _reviewDataService.GetFeedbackLinksForReview(result.MobileID);
                // Feedbacks and Messages are rebuilt from the review's feedback links. Messages
                // holds feedback MobileIDs in link order. Links whose feedback is missing are
                // skipped.
                result.Feedbacks = new List<Feedback>();
                result.Messages = new List<int>();
                
                foreach (ReviewFeedback rfl in reviewLinks)
                {
                    Feedback feedback = _feedbackDataService.GetFeedbackByMobileID(rfl.FeedbackMobileID);
                    if (feedback != null)
                    {
                        feedback.FeedbackEvidence = _reviewDataService.GetFeedbackEvidenceLinkForReview(feedback.MobileID);
                        if (feedback.FeedbackEvidence != null)
                        {
                            // Trashed evidence is excluded, and then the evidence link itself is
                            // dropped, so the feedback does not point at evidence that cannot be
                            // shown.
                            feedback.Evidence = _evidenceDataService.GetEvidenceByMobileIDExcludeTrashed(feedback.FeedbackEvidence.EvidenceMobileID);
                            if (feedback.Evidence == null)
                            {
                                feedback.FeedbackEvidence = null;
                            }
                        }
                        result.Feedbacks.Add(feedback);
                        result.Messages.Add(feedback.MobileID);
                    }
                }

                var units = _reviewUnitDataService.GetReviewUnitsByReviewMobileID(result.MobileID);
                result.ReviewUnits = units;

                var forms = _customFormDataService.GetCustomFormsForReviews(result);
                
                // We should not have any form data in the review class, as it is has been saved to the DB on review sync down
                // therefore, if we do, then dont save it again - if we are loading in reviews for display...
                foreach (var form in forms)
                {
                    var fdmID = _customFormDataService.GetFormDataMobileIdByCustomFormIDForReview(result.MobileID, form.ID);

                    var cdf = _customFormDataService.GetCustomFormsForReviews(result);
                }

                // FormData is always null on a review returned from here, whatever the form loop
                // above found.
                result.FormData = null;
            }
            return result;
        }
    }
}
