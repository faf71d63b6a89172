/*
 * Uploads queued evidence records to the server one at a time and saves the server-assigned IDs to
 * the local store, keeping a separate queue for each kind of owner (user, assessment, criteria,
 * feedback, ReviewId, ReviewId CDF, plan, plan CDF and plan task). Each public Upload method
 * stores the caller's list and any owner IDs in properties, then starts that queue's loop on the
 * head item. The loop attaches handlers to the shared evidence API events and sends one request.
 * The handler that fires detaches them, removes the head and either sends the next item or raises
 * that queue's Success or Error event, so progress is driven by callbacks rather than by a loop.
 */
using System;
using System.Collections.Generic;
using Meldaro.Models.Database;
using Meldaro.Api.Responses;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Meldaro.Models.Models;

namespace Meldaro.Services.Util
{
    /// <summary>
    /// Each upload holds only one head item and one set of IDs per queue in properties. Starting a
    /// queue again before it finishes overwrites them, and the handlers then act on the new list.
    /// </summary>
    public class EvidenceUtilService : IEvidenceUtilService
    {
        private readonly IEvidenceDataService _evidenceDataService;
        /// <summary>
        /// Every queue attaches its handlers to this single instance's OnSyncSuccess, OnSyncError
        /// and OnSyncProgress events. While one queue's handlers are attached, any success or error
        /// this instance raises reaches them, whichever request it came from.
        /// </summary>
        private readonly IEvidenceApiService _evidenceApiService;
        /// <summary>
        /// Failures are recorded here under a per-queue message key, and the queue moves on to the
        /// next item.
        /// </summary>
        private readonly IErrorUtilService _errorUtilService;
        /// <summary>
        /// Used only to read GetMaxUploadMB for the size check made before each upload.
        /// </summary>
        private readonly IOrganisationUtilService _organisationUtilService;

        #region delegates & events
        /// <summary>
        /// Each queue has three events. Success is raised with null args when the last item is done
        /// or skipped. Error is raised with null args only when the last item failed. Progress
        /// forwards non-negative values from the API service, and on some queues it also carries
        /// the ID of an item that was skipped.
        /// </summary>
        public event EventHandler<EventArgs> OnUtilUserSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUtilUserSyncError;
        public event EventHandler<int> OnUtilUserSyncProgress;

        public event EventHandler<EventArgs> OnUtilReviewEvidenceSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUtilReviewEvidenceSyncError;
        public event EventHandler<int> OnUtilReviewEvidenceSyncProgress;

        public event EventHandler<EventArgs> OnUtilReviewCDFEvidenceSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUtilReviewCDFEvidenceSyncError;
        public event EventHandler<int> OnUtilReviewCDFEvidenceSyncProgress;

        public event EventHandler<EventArgs> OnUtilAssessmentEvidenceSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUtilAssessmentEvidenceSyncError;
        public event EventHandler<int> OnUtilAssessmentEvidenceSyncProgress;

        public event EventHandler<EventArgs> OnUtilCriteriaSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUtilCriteriaSyncError;
        public event EventHandler<int> OnUtilCriteriaSyncProgress;

        public event EventHandler<EventArgs> OnUtilFeedbackSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUtilFeedbackSyncError;
        public event EventHandler<int> OnUtilFeedbackSyncProgress;

        public event EventHandler<EventArgs> OnUtilPlanEvidenceSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUtilPlanEvidenceSyncError;
        public event EventHandler<int> OnUtilPlanEvidenceSyncProgress;

        public event EventHandler<EventArgs> OnUtilPlanCDFEvidenceSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUtilPlanCDFEvidenceSyncError;
        public event EventHandler<int> OnUtilPlanCDFEvidenceSyncProgress;

        public event EventHandler<EventArgs> OnUtilPlanTaskEvidenceSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUtilPlanTaskEvidenceSyncError;
        public event EventHandler<int> OnUtilPlanTaskEvidenceSyncProgress;
        #endregion

        #region user evidences
        /// <summary>
        /// Holds the caller's own list by reference. Items are removed from its head as they
        /// finish, so the caller's list is empty once the queue ends.
        /// </summary>
        private List<Evidence> UserEvidences { get; set; }
        #endregion

        #region assessment evidences
        private List<Evidence> AssessmentEvidences { get; set; }
        #endregion

        #region criteria evidences
        private List<Evidence> CriteriaEvidences { get; set; }
        #endregion

        #region feedback evidences
        private List<Evidence> FeedbackEvidences { get; set; }
        #endregion

        #region single evidences
        /// <summary>
        /// The item currently in flight for each queue. Success handlers write the server ID back
        /// onto this object before saving it, so it must still refer to the head of the list when
        /// the callback arrives.
        /// </summary>
        private Evidence UserEvidence { get; set; }
        private Evidence AssessmentEvidence { get; set; }
        private Evidence CriteriaEvidence { get; set; }
        private Evidence FeedbackEvidence { get; set; }
        #endregion

        /// <summary>
        /// These are copied from the entry method arguments and read when the request is built. The
        /// assessment, criteria and feedback queues share AssessmentId, so the most recent call
        /// sets it for all three.
        /// </summary>
        private int AssessmentId { get; set; }
        private int RuleId { get; set; }
        private int FeedbackId { get; set; }

        #region review evidences
        /// <summary>
        /// Set by both UploadReviewEvidences and UploadReviewCDFEvidences, so the later call
        /// replaces the value.
        /// </summary>
        private int ReviewId { get; set; }
        private List<Evidence> ReviewEvidences { get;set; }
        private Evidence ReviewEvidence { get; set; }
        private List<UploadCDFEvidence> ReviewCDFEvidences { get; set; }
        private UploadCDFEvidence ReviewCDFEvidence { get; set; }
        #endregion

        #region plan evidences
        /// <summary>
        /// Set by both UploadPlanEvidences and UploadPlanCDFEvidences.
        /// </summary>
        private int PlanId { get; set; }
        private int RowPosition { get; set; }
        private int ControlId { get; set; }
        private List<Evidence> PlanEvidences { get; set; }
        private Evidence PlanEvidence { get; set; }
        private List<UploadCDFEvidence> PlanCDFEvidences { get; set; }
        private UploadCDFEvidence PlanCDFEvidence { get; set; }
        #endregion

        #region plan task evidences
        /// <summary>
        /// Checked to be non-zero by UploadPlanTaskEvidences before it is stored. It is passed with
        /// every plan task request.
        /// </summary>
        private int TaskId { get; set; }
        private List<Evidence> PlanTaskEvidences { get; set; }
        private Evidence PlanTaskEvidence { get; set; }
        #endregion

        #region constructors and internal variables
        /// <summary>
        /// Only stores the four services. No events are attached here; subscriptions are made per
        /// item in each loop.
        /// </summary>
        public EvidenceUtilService
        (
            IEvidenceDataService evidenceDataService,
            IEvidenceApiService evidenceApiService,
            IErrorUtilService errorUtilService,
            IOrganisationUtilService organisationUtilService
        )
        {
            _evidenceDataService = evidenceDataService;
            _evidenceApiService = evidenceApiService;
            _errorUtilService = errorUtilService;
            _organisationUtilService = organisationUtilService;
        }
        #endregion

        #region user evidence
        /// <summary>
        /// A null or empty list raises the Success event at once without calling the API. Otherwise
        /// the list is stored and the first upload starts. Unlike the other queues, this one checks
        /// its input before indexing it.
        /// </summary>
        public void UploadUserEvidences(List<Evidence> evidences)
        {
            if (evidences != null && evidences.Count > 0)
            {
                UserEvidences = evidences;
                SyncUserEvidence();
                return;
            }
            OnUtilUserSyncSuccess?.Invoke(this, null);
        }

        /// <summary>
        /// Every user item is sent, even one whose ID is already set. This queue has none of the ID
        /// &gt; 0 skip used by the other queues. Handlers are attached before the awaited call, so
        /// a callback raised during that call is still caught.
        /// </summary>
        private async void SyncUserEvidence()
        {
            // The head is only read here. It is removed in the success or failure handler, so each
            // callback always refers to index 0.
            UserEvidence = UserEvidences[0];
            Console.WriteLine(string.Format("SyncUserEvidence: {0}", UserEvidence.MobileID));
            _evidenceApiService.OnSyncSuccess += OnUploadUserSuccess;
            _evidenceApiService.OnSyncError += OnUploadUserFailed;
            _evidenceApiService.OnSyncProgress += OnUploadUserProgress;
            await _evidenceApiService.SyncUserEvidence(UserEvidence);
        }

        /// <summary>
        /// Runs once per successful upload. It copies the server ID onto the local item, saves it,
        /// and removes the head before sending the next item.
        /// </summary>
        private void OnUploadUserSuccess(object sender, Evidence evidence)
        {
            UserEvidence.ID = evidence.ID;
            Console.WriteLine(String.Format("OnUploadUserSuccess: {0}, {1}", evidence.MobileID, evidence.ID));
            // Detaching must happen before SyncUserEvidence attaches again. Otherwise the handler
            // would be attached twice, one success would run it twice, and two items would be
            // removed for one upload.
            _evidenceApiService.OnSyncSuccess -= OnUploadUserSuccess;
            _evidenceApiService.OnSyncError -= OnUploadUserFailed;
            _evidenceApiService.OnSyncProgress -= OnUploadUserProgress;
            // The item is saved with its new server ID. In the other queues, an ID above zero
            // marks an item that is already uploaded.
            _evidenceDataService.InsertUpdateEvidence(UserEvidence);
            UserEvidences.RemoveAt(0);
            if (UserEvidences.Count > 0)
            {
                SyncUserEvidence();
                return;
            }
            // This is reached only when the item that just succeeded was the last one, regardless
            // of earlier failures.
            OnUtilUserSyncSuccess?.Invoke(this, null);
        }

        /// <summary>
        /// A failed item is logged and dropped, not retried, and the queue moves on to the next
        /// item. The error event is raised only when the queue ends on a failed item.
        /// </summary>
        private void OnUploadUserFailed(object sender, ErrorEventArgs e)
        {
            Console.WriteLine("OnUploadUserFailed: "+ e.Body + ", " + e.Message);
            _evidenceApiService.OnSyncSuccess -= OnUploadUserSuccess;
            _evidenceApiService.OnSyncError -= OnUploadUserFailed;
            _evidenceApiService.OnSyncProgress -= OnUploadUserProgress;
            // The item that failed is dropped next, so it is not retried in this run.
            _errorUtilService.AddErrorMessage(sender, e, "ErrorSyncUserEvidenceUpFailed");
            UserEvidences.RemoveAt(0);

            if (UserEvidences.Count > 0)
            {
                SyncUserEvidence();
                return;
            }
            OnUtilUserSyncError?.Invoke(this, null);
        }

        /// <summary>
        /// Negative progress values are dropped, so listeners only see values of zero or above.
        /// </summary>
        private void OnUploadUserProgress(object sender, int progress)
        {
            if (progress >= 0)
            {
                OnUtilUserSyncProgress?.Invoke(this, progress);
            }
        }
        #endregion

        #region assessment evidence
        /// <summary>
        /// The list must hold at least one item, because the loop reads index 0 straight away, and
        /// indexing an empty List throws ArgumentOutOfRangeException. The list is consumed in
        /// place.
        /// </summary>
        public void UploadAssessmentEvidences(List<Evidence> evidences, int assessmentId)
        {
            AssessmentId = assessmentId;
            AssessmentEvidences = evidences;
            SyncAssessmentEvidenceLoop();
        }

        /// <summary>
        /// An item with ID &gt; 0 already has a server ID and is removed without a request.
        /// Example: for [A(ID 0), B(ID 12), C(ID 0)], A is sent, its success removes it, B is
        /// skipped here, then C is sent.
        /// </summary>
        private void SyncAssessmentEvidenceLoop()
        {
            AssessmentEvidence = AssessmentEvidences[0];
            if (AssessmentEvidence.ID > 0)
            {
                // Skipped items recurse straight into the next step on the same call stack. A long
                // run of already-synced items therefore nests one call per item.
                AssessmentEvidences.RemoveAt(0);
                if (AssessmentEvidences.Count > 0)
                {
                    SyncAssessmentEvidenceLoop();
                }
                else
                {
                    OnUtilAssessmentEvidenceSyncSuccess?.Invoke(this, null);
                }
            }
            else if (AssessmentEvidence != null)
            {
                // Handlers are attached only for the item being sent. All three are detached in
                // whichever handler fires first.
                _evidenceApiService.OnSyncSuccess += OnUploadAssessmentEvidenceSuccess;
                _evidenceApiService.OnSyncError += OnUploadAssessmentEvidenceError;
                _evidenceApiService.OnSyncProgress += OnUploadAssessmentEvidenceProgress;
                // The call is not awaited. The queue continues only when the API service raises
                // one of the attached events.
                _evidenceApiService.SyncAssessmentEvidence(AssessmentEvidence, AssessmentId);
            }
        }

        /// <summary>
        /// Detaches first, then stores the server ID and saves the item, so the next loop step
        /// attaches a single fresh set of handlers.
        /// </summary>
        private void OnUploadAssessmentEvidenceSuccess(object sender, Evidence evidence)
        {
            _evidenceApiService.OnSyncSuccess -= OnUploadAssessmentEvidenceSuccess;
            _evidenceApiService.OnSyncError -= OnUploadAssessmentEvidenceError;
            _evidenceApiService.OnSyncProgress -= OnUploadAssessmentEvidenceProgress;
            AssessmentEvidence.ID = evidence.ID;
            _evidenceDataService.InsertUpdateEvidence(AssessmentEvidence);
            AssessmentEvidences.RemoveAt(0);
            if (AssessmentEvidences.Count > 0)
            {
                SyncAssessmentEvidenceLoop();
            }
            else
            {
                OnUtilAssessmentEvidenceSyncSuccess?.Invoke(this, null);
            }
        }

        /// <summary>
        /// The failed item is recorded and dropped, then the queue continues.
        /// </summary>
        private void OnUploadAssessmentEvidenceError(object sender, ErrorEventArgs e)
        {
            _evidenceApiService.OnSyncSuccess -= OnUploadAssessmentEvidenceSuccess;
            _evidenceApiService.OnSyncError -= OnUploadAssessmentEvidenceError;
            _evidenceApiService.OnSyncProgress -= OnUploadAssessmentEvidenceProgress;
            _errorUtilService.AddErrorMessage(sender, e, "ErrorSyncAssessmentEvidenceUpFailed");
            AssessmentEvidences.RemoveAt(0);
            if (AssessmentEvidences.Count > 0)
            {
                SyncAssessmentEvidenceLoop();
            }
            else
            {
                // The error event depends only on the last item. For [A, B], if A fails and B
                // succeeds, Success is raised. If A succeeds and B fails, Error is raised.
                OnUtilAssessmentEvidenceSyncError?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Forwards only non-negative progress to the assessment progress event.
        /// </summary>
        private void OnUploadAssessmentEvidenceProgress(object sender, int progress)
        {
            if (progress >= 0)
            {
                OnUtilAssessmentEvidenceSyncProgress?.Invoke(this, progress);
            }
        }
        #endregion

        #region assessment criteria
        /// <summary>
        /// Sets AssessmentId and RuleId for the criteria requests, then starts at index 0. The list
        /// must not be empty.
        /// </summary>
        public void UploadAssessmentCriteriaEvidences(List<Evidence> evidences, int assessmentId, int ruleId)
        {   
            AssessmentId = assessmentId;
            RuleId = ruleId;
            CriteriaEvidences = evidences;
            SyncAssessmentCriteriaEvidenceLoop();
        }

        /// <summary>
        /// This queue has the same skip-or-send rule as the assessment queue, but it has no null
        /// check on the head before sending.
        /// </summary>
        private void SyncAssessmentCriteriaEvidenceLoop()
        {
            CriteriaEvidence = CriteriaEvidences[0];
            if (CriteriaEvidence.ID > 0)
            {
                CriteriaEvidences.RemoveAt(0);
                if (CriteriaEvidences.Count > 0)
                {
                    SyncAssessmentCriteriaEvidenceLoop();
                }
                else
                {
                    OnUtilCriteriaSyncSuccess?.Invoke(this, null);
                }
            }
            else
            {
                _evidenceApiService.OnSyncSuccess += OnUploadAssessmentCriteriaEvidenceSuccess;
                _evidenceApiService.OnSyncError += OnUploadAssessmentCriteriaEvidenceError;
                _evidenceApiService.OnSyncProgress += OnUploadAssessmentCriteriaEvidenceProgress;
                // Each criteria request carries the current AssessmentId and RuleId. Both were
                // fixed when the queue started.
                _evidenceApiService.SyncAssessmentCriteriaEvidence(CriteriaEvidence, AssessmentId, RuleId);
            }
        }

        /// <summary>
        /// Saves the returned ID on the head item, removes it, and continues or raises criteria
        /// Success.
        /// </summary>
        private void OnUploadAssessmentCriteriaEvidenceSuccess(object sender, Evidence evidence)
        {
            _evidenceApiService.OnSyncSuccess -= OnUploadAssessmentCriteriaEvidenceSuccess;
            _evidenceApiService.OnSyncError -= OnUploadAssessmentCriteriaEvidenceError;
            _evidenceApiService.OnSyncProgress -= OnUploadAssessmentCriteriaEvidenceProgress;
            CriteriaEvidence.ID = evidence.ID;
            _evidenceDataService.InsertUpdateEvidence(CriteriaEvidence);
            CriteriaEvidences.RemoveAt(0);
            if (CriteriaEvidences.Count > 0)
            {
                SyncAssessmentCriteriaEvidenceLoop();
            }
            else
            {
                OnUtilCriteriaSyncSuccess?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Records the failure under the criteria key and drops the item. Error is raised only if
        /// this was the last item.
        /// </summary>
        private void OnUploadAssessmentCriteriaEvidenceError(object sender, ErrorEventArgs e)
        {
            _evidenceApiService.OnSyncSuccess -= OnUploadAssessmentCriteriaEvidenceSuccess;
            _evidenceApiService.OnSyncError -= OnUploadAssessmentCriteriaEvidenceError;
            _evidenceApiService.OnSyncProgress -= OnUploadAssessmentCriteriaEvidenceProgress;
            _errorUtilService.AddErrorMessage(sender, e, "ErrorSyncAssessmentCriteriaEvidenceUpFailed");
            CriteriaEvidences.RemoveAt(0);
            if (CriteriaEvidences.Count > 0)
            {
                SyncAssessmentCriteriaEvidenceLoop();
            }
            else
            {
                OnUtilCriteriaSyncError?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Forwards only non-negative progress to the criteria progress event.
        /// </summary>
        private void OnUploadAssessmentCriteriaEvidenceProgress(object sender, int progress)
        {
            if (progress >= 0)
            {
                OnUtilCriteriaSyncProgress?.Invoke(this, progress);
            }
        }
        #endregion

        #region assessment feedback
        /// <summary>
        /// Stores AssessmentId and FeedbackId, then starts at index 0. The list must not be empty.
        /// </summary>
        public void UploadAssessmentFeedbackEvidences(List<Evidence> evidences, int assessmentId, int feedbackId)
        {
            AssessmentId = assessmentId;
            FeedbackId = feedbackId;
            FeedbackEvidences = evidences;
            SyncAssessmentFeedbackEvidenceLoop();
        }

        /// <summary>
        /// Items with ID &gt; 0 are skipped without a request. The other items are sent one at a
        /// time through the shared API events.
        /// </summary>
        private void SyncAssessmentFeedbackEvidenceLoop()
        {
            FeedbackEvidence = FeedbackEvidences[0];
            if (FeedbackEvidence.ID > 0)
            {
                FeedbackEvidences.RemoveAt(0);
                if (FeedbackEvidences.Count > 0)
                {
                    SyncAssessmentFeedbackEvidenceLoop();
                }
                else
                {
                    OnUtilFeedbackSyncSuccess?.Invoke(this, null);
                }
            }
            else
            {
                _evidenceApiService.OnSyncSuccess += OnUploadAssessmentFeedbackEvidenceSuccess;
                _evidenceApiService.OnSyncError += OnUploadAssessmentFeedbackEvidenceError;
                _evidenceApiService.OnSyncProgress += OnUploadAssessmentFeedbackEvidenceProgress;
                // The feedback request is built from FeedbackId and the item alone.
                _evidenceApiService.SyncAssessmentFeedbackEvidence(FeedbackEvidence, FeedbackId);
            }
        }

        /// <summary>
        /// Saves the returned ID on the head item, removes it, and continues or raises feedback
        /// Success.
        /// </summary>
        private void OnUploadAssessmentFeedbackEvidenceSuccess(object sender, Evidence evidence)
        {
            _evidenceApiService.OnSyncSuccess -= OnUploadAssessmentFeedbackEvidenceSuccess;
            _evidenceApiService.OnSyncError -= OnUploadAssessmentFeedbackEvidenceError;
            _evidenceApiService.OnSyncProgress -= OnUploadAssessmentFeedbackEvidenceProgress;
            FeedbackEvidence.ID = evidence.ID;
            _evidenceDataService.InsertUpdateEvidence(FeedbackEvidence);
            FeedbackEvidences.RemoveAt(0);
            if (FeedbackEvidences.Count > 0)
            {
                SyncAssessmentFeedbackEvidenceLoop();
            }
            else
            {
                OnUtilFeedbackSyncSuccess?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Records the failure under the feedback key and drops the item. Error is raised only if
        /// this was the last item.
        /// </summary>
        private void OnUploadAssessmentFeedbackEvidenceError(object sender, ErrorEventArgs e)
        {
            _evidenceApiService.OnSyncSuccess -= OnUploadAssessmentFeedbackEvidenceSuccess;
            _evidenceApiService.OnSyncError -= OnUploadAssessmentFeedbackEvidenceError;
            _evidenceApiService.OnSyncProgress -= OnUploadAssessmentFeedbackEvidenceProgress;
            _errorUtilService.AddErrorMessage(sender, e, "ErrorSyncAssessmentFeedbackUpFailed");
            FeedbackEvidences.RemoveAt(0);
            if (FeedbackEvidences.Count > 0)
            {
                SyncAssessmentFeedbackEvidenceLoop();
            }
            else
            {
                OnUtilFeedbackSyncError?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Forwards only non-negative progress to the feedback progress event.
        /// </summary>
        private void OnUploadAssessmentFeedbackEvidenceProgress(object sender, int progress)
        {
            if (progress >= 0)
            {
                OnUtilFeedbackSyncProgress?.Invoke(this, progress);
            }
        }
        #endregion

        #region review evidence
        /// <summary>
        /// Stores ReviewId and the list, then starts at index 0. The list must not be empty.
        /// </summary>
        public void UploadReviewEvidences(List<Evidence> evidences, int reviewId)
        {
            ReviewId = reviewId;
            ReviewEvidences = evidences;
            SyncReviewEvidenceLoop();
        }

        private void SyncReviewEvidenceLoop()
        {
            ReviewEvidence = ReviewEvidences[0];

            // Size is compared directly with the value from GetMaxUploadMB. An item over that
            // value only adds a feedback message, and the checks below still run for it, so it is
            // skipped or sent as usual.
            if (ReviewEvidence != null && ReviewEvidence.Size > _organisationUtilService.GetMaxUploadMB())
            {
                _errorUtilService.AddFeedbackErrorMessage(
                    "Evidence over Limit",
                    string.Format(
                        "Review Evidence over Limit, MobileID: {0} {1}",
                        ReviewEvidence.MobileID,
                        ReviewEvidence.FileName
                    )
                );
            }


            if (ReviewEvidence.ID > 0)
            {
                // For an already-synced item, the progress event carries the item's ID rather than
                // a progress value. Listeners of OnUtilReviewEvidenceSyncProgress receive both
                // kinds of number.
                OnUtilReviewEvidenceSyncProgress?.Invoke(this, ReviewEvidence.ID);

                ReviewEvidences.RemoveAt(0);
                if (ReviewEvidences.Count > 0)
                {
                    SyncReviewEvidenceLoop();
                }
                else
                {
                    OnUtilReviewEvidenceSyncSuccess?.Invoke(this, null);
                }
            }
            else if (ReviewEvidence != null)
            {
                // Attaches this queue's handlers, then sends the head with ReviewId.
                _evidenceApiService.OnSyncSuccess += OnUploadReviewEvidenceSuccess;
                _evidenceApiService.OnSyncError += OnUploadReviewEvidenceError;
                _evidenceApiService.OnSyncProgress += OnUploadReviewEvidenceProgress;
                _evidenceApiService.SyncReviewEvidence(ReviewEvidence, ReviewId);
            }
        }

        /// <summary>
        /// Saves the returned ID on the head item, removes it, and continues or raises Success.
        /// </summary>
        private void OnUploadReviewEvidenceSuccess(object sender, Evidence evidence)
        {
            _evidenceApiService.OnSyncSuccess -= OnUploadReviewEvidenceSuccess;
            _evidenceApiService.OnSyncError -= OnUploadReviewEvidenceError;
            _evidenceApiService.OnSyncProgress -= OnUploadReviewEvidenceProgress;
            ReviewEvidence.ID = evidence.ID;
            _evidenceDataService.InsertUpdateEvidence(ReviewEvidence);
            ReviewEvidences.RemoveAt(0);
            if (ReviewEvidences.Count > 0)
            {
                SyncReviewEvidenceLoop();
            }
            else
            {
                OnUtilReviewEvidenceSyncSuccess?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Records the failure under its own key and drops the item. Error is raised only if this
        /// was the last item.
        /// </summary>
        private void OnUploadReviewEvidenceError(object sender, ErrorEventArgs e)
        {
            _evidenceApiService.OnSyncSuccess -= OnUploadReviewEvidenceSuccess;
            _evidenceApiService.OnSyncError -= OnUploadReviewEvidenceError;
            _evidenceApiService.OnSyncProgress -= OnUploadReviewEvidenceProgress;
            _errorUtilService.AddErrorMessage(sender, e, "ErrorSyncReviewEvidenceUpFailed");
            ReviewEvidences.RemoveAt(0);
            if (ReviewEvidences.Count > 0)
            {
                SyncReviewEvidenceLoop();
            }
            else
            {
                OnUtilReviewEvidenceSyncError?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Forwards only non-negative upload progress. This is separate from the skipped-item IDs
        /// raised in the loop.
        /// </summary>
        private void OnUploadReviewEvidenceProgress(object sender, int progress)
        {
            if (progress >= 0)
            {
                OnUtilReviewEvidenceSyncProgress?.Invoke(this, progress);
            }
        }
        #endregion

        #region review CDF evidence
        /// <summary>
        /// Stores ReviewId and the list of CDF wrappers, then starts at index 0. The list must not
        /// be empty.
        /// </summary>
        public void UploadReviewCDFEvidences(List<UploadCDFEvidence> uploadCDFEvidences, int reviewId)
        {
            ReviewId = reviewId;
            ReviewCDFEvidences = uploadCDFEvidences;
            SyncReviewCDFEvidenceLoop();
        }

        /// <summary>
        /// Each wrapper's Evidence is the record that is uploaded and saved. The wrapper itself is
        /// only removed from the list.
        /// </summary>
        private void SyncReviewCDFEvidenceLoop()
        {
            ReviewCDFEvidence = ReviewCDFEvidences[0];

            // This applies the same size check as the plain queue, read from the wrapped Evidence.
            // It only records a feedback message.
            if (ReviewCDFEvidence != null && ReviewCDFEvidence.Evidence.Size > _organisationUtilService.GetMaxUploadMB())
            {
                _errorUtilService.AddFeedbackErrorMessage(
                    "Evidence over Limit",
                    string.Format(
                        "Review CDF Evidence over Limit, MobileID: {0} {1}",
                        ReviewCDFEvidence.Evidence.MobileID,
                        ReviewCDFEvidence.Evidence.FileName
                    )
                );
            }


            // The skip and send branches both run only when the wrapper holds an Evidence.
            if (ReviewCDFEvidence.Evidence != null)
            {
                if (ReviewCDFEvidence.Evidence.ID > 0)
                {
                    // For an already-synced Evidence, the progress event carries its ID instead of
                    // a progress value.
                    OnUtilReviewCDFEvidenceSyncProgress?.Invoke(this, ReviewCDFEvidence.Evidence.ID);

                    ReviewCDFEvidences.RemoveAt(0);
                    if (ReviewCDFEvidences.Count > 0)
                    {
                        SyncReviewCDFEvidenceLoop();
                    }
                    else
                    {
                        OnUtilReviewCDFEvidenceSyncSuccess?.Invoke(this, null);
                    }
                }
                else
                {
                    _evidenceApiService.OnSyncSuccess += OnUploadReviewCDFEvidenceSuccess;
                    _evidenceApiService.OnSyncError += OnUploadReviewCDFEvidenceError;
                    _evidenceApiService.OnSyncProgress += OnUploadReviewCDFEvidenceProgress;
                    // The request uses the wrapper's own ReviewID, RowPosition and ControlID, not
                    // the ReviewId property set on entry.
                    _evidenceApiService.SyncReviewCDFEvidence(ReviewCDFEvidence.Evidence, ReviewCDFEvidence.ReviewID, ReviewCDFEvidence.RowPosition, ReviewCDFEvidence.ControlID);
                }
            }
        }

        /// <summary>
        /// Writes the server ID onto the wrapped Evidence and saves that Evidence. It then removes
        /// the wrapper and continues.
        /// </summary>
        private void OnUploadReviewCDFEvidenceSuccess(object sender, Evidence evidence)
        {
            _evidenceApiService.OnSyncSuccess -= OnUploadReviewCDFEvidenceSuccess;
            _evidenceApiService.OnSyncError -= OnUploadReviewCDFEvidenceError;
            _evidenceApiService.OnSyncProgress -= OnUploadReviewCDFEvidenceProgress;
            Console.WriteLine("OnUploadReviewCDFEvidenceSuccess");
            Console.WriteLine(evidence);
            ReviewCDFEvidence.Evidence.ID = evidence.ID;
            _evidenceDataService.InsertUpdateEvidence(ReviewCDFEvidence.Evidence);
            ReviewCDFEvidences.RemoveAt(0);
            if (ReviewCDFEvidences.Count > 0)
            {
                SyncReviewCDFEvidenceLoop();
            }
            else
            {
                OnUtilReviewCDFEvidenceSyncSuccess?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Records the failure under the CDF key and drops the wrapper. Error is raised only if
        /// this was the last one.
        /// </summary>
        private void OnUploadReviewCDFEvidenceError(object sender, ErrorEventArgs e)
        {
            _evidenceApiService.OnSyncSuccess -= OnUploadReviewCDFEvidenceSuccess;
            _evidenceApiService.OnSyncError -= OnUploadReviewCDFEvidenceError;
            _evidenceApiService.OnSyncProgress -= OnUploadReviewCDFEvidenceProgress;
            Console.WriteLine("OnUploadReviewCDFEvidenceError");
            Console.WriteLine(e);
            _errorUtilService.AddErrorMessage(sender, e, "ErrorSyncReviewCDFEvidenceUpFailed");
            ReviewCDFEvidences.RemoveAt(0);
            if (ReviewCDFEvidences.Count > 0)
            {
                SyncReviewCDFEvidenceLoop();
            }
            else
            {
                OnUtilReviewCDFEvidenceSyncError?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Forwards only non-negative progress to the CDF progress event.
        /// </summary>
        private void OnUploadReviewCDFEvidenceProgress(object sender, int progress)
        {
            if (progress >= 0)
            {
                OnUtilReviewCDFEvidenceSyncProgress?.Invoke(this, progress);
            }
        }
        #endregion

        #region plan evidence
        /// <summary>
        /// Stores PlanId and the list, then starts at index 0. The list must not be empty.
        /// </summary>
        public void UploadPlanEvidences(List<Evidence> evidences, int planId)
        {
            PlanId = planId;
            PlanEvidences = evidences;
            SyncPlanEvidenceLoop();
        }

        /// <summary>
        /// Items with ID &gt; 0 are skipped and reported with their ID on the progress event. Other
        /// items are sent one at a time.
        /// </summary>
        private void SyncPlanEvidenceLoop()
        {
            PlanEvidence = PlanEvidences[0];

            // Over-size items only add a feedback message. They are still skipped or sent below.
            if (PlanEvidence != null && PlanEvidence.Size > _organisationUtilService.GetMaxUploadMB())
            {
                _errorUtilService.AddFeedbackErrorMessage(
                    "Evidence over Limit",
                    string.Format(
                        "Plan Evidence over Limit, MobileID: {0} {1}",
                        PlanEvidence.MobileID,
                        PlanEvidence.FileName
                    )
                );
            }


            if (PlanEvidence.ID > 0)
            {
                // On this path, listeners receive an evidence ID through the progress event rather
                // than a progress value.
                OnUtilPlanEvidenceSyncProgress?.Invoke(this, PlanEvidence.ID);
                PlanEvidences.RemoveAt(0);
                if (PlanEvidences.Count > 0)
                {
                    SyncPlanEvidenceLoop();
                }
                else
                {
                    OnUtilPlanEvidenceSyncSuccess?.Invoke(this, null);
                }
            }
            else if (PlanEvidence != null)
            {
                _evidenceApiService.OnSyncSuccess += OnUploadPlanEvidenceSuccess;
                _evidenceApiService.OnSyncError += OnUploadPlanEvidenceError;
                _evidenceApiService.OnSyncProgress += OnUploadPlanEvidenceProgress;
                // Logs the plan ID and the item to the console just before the request.
                Console.WriteLine(string.Format("EvidenceUtilService - SyncPlanEvidenceLoop - PlanId: {0}, PlanEvidence:{1}", PlanId, PlanEvidence));
                _evidenceApiService.SyncPlanEvidence(PlanEvidence, PlanId);
            }
        }

        /// <summary>
        /// Saves the returned ID on the head item, removes it, and continues or raises plan
        /// Success.
        /// </summary>
        private void OnUploadPlanEvidenceSuccess(object sender, Evidence evidence)
        {
            _evidenceApiService.OnSyncSuccess -= OnUploadPlanEvidenceSuccess;
            _evidenceApiService.OnSyncError -= OnUploadPlanEvidenceError;
            _evidenceApiService.OnSyncProgress -= OnUploadPlanEvidenceProgress;
            PlanEvidence.ID = evidence.ID;
            _evidenceDataService.InsertUpdateEvidence(PlanEvidence);
            PlanEvidences.RemoveAt(0);
            if (PlanEvidences.Count > 0)
            {
                SyncPlanEvidenceLoop();
            }
            else
            {
                OnUtilPlanEvidenceSyncSuccess?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Records the failure under the plan key and drops the item. Error is raised only if this
        /// was the last item.
        /// </summary>
        private void OnUploadPlanEvidenceError(object sender, ErrorEventArgs e)
        {
            _evidenceApiService.OnSyncSuccess -= OnUploadPlanEvidenceSuccess;
            _evidenceApiService.OnSyncError -= OnUploadPlanEvidenceError;
            _evidenceApiService.OnSyncProgress -= OnUploadPlanEvidenceProgress;
            _errorUtilService.AddErrorMessage(sender, e, "ErrorSyncPlanEvidenceUpFailed");
            PlanEvidences.RemoveAt(0);
            if (PlanEvidences.Count > 0)
            {
                SyncPlanEvidenceLoop();
            }
            else
            {
                OnUtilPlanEvidenceSyncError?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Forwards only non-negative progress to the plan progress event.
        /// </summary>
        private void OnUploadPlanEvidenceProgress(object sender, int progress)
        {
            if (progress >= 0)
            {
                OnUtilPlanEvidenceSyncProgress?.Invoke(this, progress);
            }
        }
        #endregion

        #region plan cdf evidence
        /// <summary>
        /// Stores PlanId and the CDF wrappers, then starts at index 0. The list must not be empty.
        /// </summary>
        public void UploadPlanCDFEvidences(List<UploadCDFEvidence> uploadCDFEvidences, int planId)
        {
            PlanId = planId;
            PlanCDFEvidences = uploadCDFEvidences;
            SyncPlanCDFEvidenceLoop();
        }

        /// <summary>
        /// Each step takes the head wrapper and uploads its Evidence, with an over-size note when
        /// the size check fails.
        /// </summary>
        private void SyncPlanCDFEvidenceLoop()
        {
            PlanCDFEvidence = PlanCDFEvidences[0];

            if (PlanCDFEvidence != null && PlanCDFEvidence.Evidence.Size > _organisationUtilService.GetMaxUploadMB())
            {
                _errorUtilService.AddFeedbackErrorMessage(
                    "Evidence over Limit",
                    string.Format(
                        "Plan CDF Evidence over Limit, MobileID: {0} {1}",
                        PlanCDFEvidence.Evidence.MobileID,
                        PlanCDFEvidence.Evidence.FileName
                    )
                );
            }


            // A wrapper is skipped only when its Evidence is present and already has an ID. Every
            // other wrapper goes to the send branch.
            if (PlanCDFEvidence.Evidence != null && PlanCDFEvidence.Evidence.ID > 0)
            {
                OnUtilPlanCDFEvidenceSyncProgress?.Invoke(this, PlanCDFEvidence.Evidence.ID);
                PlanCDFEvidences.RemoveAt(0);
                if (PlanCDFEvidences.Count > 0)
                {
                    SyncPlanCDFEvidenceLoop();
                }
                else
                {
                    OnUtilPlanCDFEvidenceSyncSuccess?.Invoke(this, null);
                }
            }
            else
            {
                _evidenceApiService.OnSyncSuccess += OnUploadPlanCDFEvidenceSuccess;
                _evidenceApiService.OnSyncError += OnUploadPlanCDFEvidenceError;
                _evidenceApiService.OnSyncProgress += OnUploadPlanCDFEvidenceProgress;
                // The request uses the wrapper's own PlanID, RowPosition and ControlID, not the
                // PlanId property.
                _evidenceApiService.SyncPlanCDFEvidence(PlanCDFEvidence.Evidence, PlanCDFEvidence.PlanID, PlanCDFEvidence.RowPosition, PlanCDFEvidence.ControlID);
            }
        }

        /// <summary>
        /// Writes the server ID onto the wrapped Evidence, saves it, removes the wrapper, and
        /// continues or raises Success.
        /// </summary>
        private void OnUploadPlanCDFEvidenceSuccess(object sender, Evidence evidence)
        {
            _evidenceApiService.OnSyncSuccess -= OnUploadPlanCDFEvidenceSuccess;
            _evidenceApiService.OnSyncError -= OnUploadPlanCDFEvidenceError;
            _evidenceApiService.OnSyncProgress -= OnUploadPlanCDFEvidenceProgress;
            PlanCDFEvidence.Evidence.ID = evidence.ID;
            _evidenceDataService.InsertUpdateEvidence(PlanCDFEvidence.Evidence);
            PlanCDFEvidences.RemoveAt(0);
            if (PlanCDFEvidences.Count > 0)
            {
                SyncPlanCDFEvidenceLoop();
            }
            else
            {
                OnUtilPlanCDFEvidenceSyncSuccess?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Records the failure under the plan CDF key and drops the wrapper. Error is raised only
        /// if this was the last one.
        /// </summary>
        private void OnUploadPlanCDFEvidenceError(object sender, ErrorEventArgs e)
        {
            _evidenceApiService.OnSyncSuccess -= OnUploadPlanCDFEvidenceSuccess;
            _evidenceApiService.OnSyncError -= OnUploadPlanCDFEvidenceError;
            _evidenceApiService.OnSyncProgress -= OnUploadPlanCDFEvidenceProgress;
            _errorUtilService.AddErrorMessage(sender, e, "ErrorSyncPlanCDFEvidenceUpFailed");
            PlanCDFEvidences.RemoveAt(0);
            if (PlanCDFEvidences.Count > 0)
            {
                SyncPlanCDFEvidenceLoop();
            }
            else
            {
                OnUtilPlanCDFEvidenceSyncError?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Forwards only non-negative progress to the plan CDF progress event.
        /// </summary>
        private void OnUploadPlanCDFEvidenceProgress(object sender, int progress)
        {
            if (progress >= 0)
            {
                OnUtilPlanCDFEvidenceSyncProgress?.Invoke(this, progress);
            }
        }
        #endregion

        #region plan task evidence
        /// <summary>
        /// A taskId of 0 records an error and raises the Error event at once, leaving the stored
        /// queue state unchanged. Otherwise the list is stored and the loop starts at index 0.
        /// </summary>
        public void UploadPlanTaskEvidences(List<Evidence> evidences, int taskId)
        {
            Console.WriteLine(string.Format("EvidenceUtilService - UploadPlanTaskEvidences: taskId: {0}, evidence: {1}", taskId, evidences.Count));
            if (taskId == 0)
            {
                _errorUtilService.AddErrorMessage(
                    "Invalid Task ID",
                    "Invalid Task ID during plan task evidence upload"
                );
                OnUtilPlanTaskEvidenceSyncError?.Invoke(this, null);

                return;
            }

            // TaskId is stored only after the zero check, so every request in this queue carries a
            // non-zero task ID.
            TaskId = taskId;
            PlanTaskEvidences = evidences;
            SyncPlanTaskEvidenceLoop();
        }

        /// <summary>
        /// Unlike the other queues, this one sends a request for every item. Items with an ID use a
        /// check-attached call, and new items use an upload call. Both paths continue through the
        /// same success and error handlers.
        /// </summary>
        private void SyncPlanTaskEvidenceLoop()
        {
            PlanTaskEvidence = PlanTaskEvidences[0];

            Console.WriteLine(string.Format("EvidenceUtilService - SyncPlanTaskEvidenceLoop: PlanTaskEvidence: {0}, evidence: {1} : {2}", PlanTaskEvidence.MobileID, PlanTaskEvidence.ID, PlanTaskEvidences.Count));

            if (PlanTaskEvidence != null && PlanTaskEvidence.Size > _organisationUtilService.GetMaxUploadMB())
            {
                _errorUtilService.AddFeedbackErrorMessage(
                    "Evidence over Limit",
                    string.Format(
                        "Plan Task Evidence over Limit, MobileID: {0} {1}",
                        PlanTaskEvidence.MobileID,
                        PlanTaskEvidence.FileName
                    )
                );
            }


            // Both pairs of events are attached for every item whichever call is made below. The
            // handler that fires first detaches all five, so none are left attached for the next
            // item.
            _evidenceApiService.OnSyncPlanCheckAttachedEvidenceSuccess += OnUploadPlanTaskEvidenceSuccess;
            _evidenceApiService.OnSyncPlanCheckAttachedEvidenceError += OnUploadPlanTaskEvidenceError;

            _evidenceApiService.OnSyncSuccess += OnUploadPlanTaskEvidenceSuccess;
            _evidenceApiService.OnSyncError += OnUploadPlanTaskEvidenceError;
            _evidenceApiService.OnSyncProgress += OnUploadPlanTaskEvidenceProgress;

            // An item with ID > 0 already exists on the server, so only its attachment to TaskId
            // is sent. An item with ID 0 is uploaded in full.
            if (PlanTaskEvidence.ID > 0)
            {
                Console.WriteLine(string.Format("EvidenceUtilService - SyncPlanTaskEvidenceLoop: SyncCheckPlanTaskAttachedEvidence - PlanTaskEvidence.ID: {0}, TaskId: {1}", PlanTaskEvidence.ID, TaskId));
                _evidenceApiService.SyncCheckPlanTaskAttachedEvidence(PlanTaskEvidence, TaskId);
            } else
            {
                Console.WriteLine(string.Format("EvidenceUtilService - SyncPlanTaskEvidenceLoop: SyncCheckPlanTaskAttachedEvidence - PlanTaskEvidence.ID: {0}, TaskId: {1}", PlanTaskEvidence.ID, TaskId));
                _evidenceApiService.SyncUploadPlanTaskEvidence(PlanTaskEvidence, TaskId);
            }
        }

        /// <summary>
        /// This overload takes a bool, so it is the one that fits the check-attached success event.
        /// Nothing is saved on this path because the item already has its ID. It is only removed
        /// before the next step.
        /// </summary>
        private void OnUploadPlanTaskEvidenceSuccess(object sender, bool flag)
        {
            _evidenceApiService.OnSyncPlanCheckAttachedEvidenceSuccess -= OnUploadPlanTaskEvidenceSuccess;
            _evidenceApiService.OnSyncPlanCheckAttachedEvidenceError -= OnUploadPlanTaskEvidenceError;
            _evidenceApiService.OnSyncSuccess -= OnUploadPlanTaskEvidenceSuccess;
            _evidenceApiService.OnSyncError -= OnUploadPlanTaskEvidenceError;
            _evidenceApiService.OnSyncProgress -= OnUploadPlanTaskEvidenceProgress;
            Console.WriteLine(string.Format("EvidenceUtilService - OnUploadPlanTaskEvidenceSuccess: evidence: {0} - flag: {1}", PlanTaskEvidence.ID, flag));
            PlanTaskEvidences.RemoveAt(0);
            if (PlanTaskEvidences.Count > 0)
            {
                SyncPlanTaskEvidenceLoop();
            }
            else
            {
                OnUtilPlanTaskEvidenceSyncSuccess?.Invoke(this, null);
            }
        }

        /// <summary>
        /// This overload handles a full upload. It copies the server ID onto the head item and
        /// saves it before removing it, so a later run takes the check-attached path for this item.
        /// </summary>
        private void OnUploadPlanTaskEvidenceSuccess(object sender, Evidence evidence)
        {
            _evidenceApiService.OnSyncPlanCheckAttachedEvidenceSuccess -= OnUploadPlanTaskEvidenceSuccess;
            _evidenceApiService.OnSyncPlanCheckAttachedEvidenceError -= OnUploadPlanTaskEvidenceError;
            _evidenceApiService.OnSyncSuccess -= OnUploadPlanTaskEvidenceSuccess;
            _evidenceApiService.OnSyncError -= OnUploadPlanTaskEvidenceError;
            _evidenceApiService.OnSyncProgress -= OnUploadPlanTaskEvidenceProgress;
            // Written before saving, so the saved record holds the server ID.
            PlanTaskEvidence.ID = evidence.ID;
            Console.WriteLine(string.Format("EvidenceUtilService - OnUploadPlanTaskEvidenceSuccess: evidence: {0}", PlanTaskEvidence.ID));
            _evidenceDataService.InsertUpdateEvidence(PlanTaskEvidence);
            PlanTaskEvidences.RemoveAt(0);
            if (PlanTaskEvidences.Count > 0)
            {
                SyncPlanTaskEvidenceLoop();
            }
            else
            {
                OnUtilPlanTaskEvidenceSyncSuccess?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Serves failures from both calls. It detaches all five handlers, records the error, and
        /// drops the item. Error is raised only if this was the last item.
        /// </summary>
        private void OnUploadPlanTaskEvidenceError(object sender, ErrorEventArgs e)
        {
            _evidenceApiService.OnSyncPlanCheckAttachedEvidenceSuccess -= OnUploadPlanTaskEvidenceSuccess;
            _evidenceApiService.OnSyncPlanCheckAttachedEvidenceError -= OnUploadPlanTaskEvidenceError;
            _evidenceApiService.OnSyncSuccess -= OnUploadPlanTaskEvidenceSuccess;
            _evidenceApiService.OnSyncError -= OnUploadPlanTaskEvidenceError;
            _evidenceApiService.OnSyncProgress -= OnUploadPlanTaskEvidenceProgress;
            Console.WriteLine(string.Format("EvidenceUtilService - OnUploadPlanTaskEvidenceError : {0}", PlanTaskEvidences.Count));
            _errorUtilService.AddErrorMessage(sender, e, "ErrorSyncPlanTaskEvidenceUpFailed");
            PlanTaskEvidences.RemoveAt(0);
            if (PlanTaskEvidences.Count > 0)
            {
                SyncPlanTaskEvidenceLoop();
            }
            else
            {
                OnUtilPlanTaskEvidenceSyncError?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Forwards only non-negative progress to the plan task progress event.
        /// </summary>
        private void OnUploadPlanTaskEvidenceProgress(object sender, int progress)
        {
            if (progress >= 0)
            {
                OnUtilPlanTaskEvidenceSyncProgress?.Invoke(this, progress);
            }
        }
        #endregion
    }
}
