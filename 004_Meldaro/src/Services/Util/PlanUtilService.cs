/*
 * Keeps plans in step between local storage, the server and the app's shared state: it downloads
 * feedback and plans, uploads one or many plans with their evidence, and builds, saves, signs and
 * unlocks plans on the device. A download is a chain of event callbacks. Feedback pages are
 * fetched one after another by following each response's next link, then plans are fetched and
 * saved, and OnUtilSyncSuccess or OnUtilSyncError ends the chain. An upload runs on a new thread
 * through fixed stages: plan data, learner status, plan evidence, each task's evidence, then
 * custom form evidence. Each stage subscribes to a service event and detaches in both its success
 * and error handlers, and errors are only collected for FinishSync to judge. The remaining methods
 * read and write the plan draft and pass-around flags held in the app state holder to decide who
 * holds a plan and what may be edited.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Meldaro.Api.Responses;
using Meldaro.Api.Services;
using Meldaro.Configuration.Models.Interfaces;
using Meldaro.Configuration.Utils;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;

namespace Meldaro.Services.Util
{
    /// <summary>
    /// Every dependency comes in through the constructor. The upload and download chains keep their
    /// progress in the instance fields below instead of passing it between callbacks, so each stage
    /// reads the current plan and queues from these fields.
    /// </summary>
    public class PlanUtilService : IPlanUtilService
    {
        private readonly IFeedbackDataService _feedbackDataService;
        private readonly IPlanDataService _planDataService;
        private readonly IEvidenceDataService _evidenceDataService;
        private readonly IEvidenceUtilService _evidenceUtilService;
        private readonly IEvidenceApiService _evidenceApiService;
        private readonly IPlanApiService _planApiService;
        private readonly IAppStateHolder _appStateHolder;
        private readonly IUserDataService _userDataService;
        private readonly IUtilService _utilService;
        private readonly IErrorUtilService _errorUtilService;
        private readonly ICustomFormDataDataService _customFormDataDataService;
        private readonly IPlanTaskDataService _planTaskDataService;
        private readonly IVisitDataService _visitDataService;
        private readonly ICustomFormDataUtilService _customFormDataUtilService;
        private readonly ILearningAimDataService _learningAimDataService;
        private readonly IOrganisationUtilService _organisationUtilService;
        private readonly ILearnerStatusUtilService _learnerStatusUtilService;
        /// <summary>
        /// Set by SyncPlansDown and reused by every feedback page request and by the plan download
        /// that follows, since the callbacks receive no user ID of their own.
        /// </summary>
        private int UserId;
        /// <summary>
        /// The plan currently being uploaded. SyncSinglePlanUp sets it, a successful upload
        /// replaces it with the reloaded local copy, and every later stage reads it, as does
        /// FinishSync when it trashes the plan.
        /// </summary>
        private Plan PlanUpload;
        /// <summary>
        /// Queue for a multi-plan upload. The head item is the plan in progress, and
        /// SyncPlansUpSuccessCallback or SyncPlansUpErrorCallback removes it before the next plan
        /// starts.
        /// </summary>
        private List<Plan> PlansUpload;
        /// <summary>
        /// Queue of tasks whose evidence is still to be uploaded for PlanUpload. Entries are
        /// removed from the front of this list as each task finishes.
        /// </summary>
        private List<PlanTask> PlanTasksUpload;
        /// <summary>
        /// Decides in FinishSync whether the single-plan events are raised or the PlansUpload queue
        /// is advanced. The two public upload entry points each set it before starting.
        /// </summary>
        private bool UploadingMultiple;

        /// <summary>
        /// Raised once at the end of a download, after the downloaded plans are saved. A feedback
        /// failure alone does not prevent it.
        /// </summary>
        public event EventHandler<EventArgs> OnUtilSyncSuccess;
        /// <summary>
        /// Raised only when the plan fetch fails. A feedback page failure is recorded but does not
        /// end the download.
        /// </summary>
        public event ErrorHandler<ErrorEventArgs> OnUtilSyncError;

        /// <summary>
        /// Outcome of a single-plan upload, raised from FinishSync when UploadingMultiple is false.
        /// Both events pass null arguments.
        /// </summary>
        public event EventHandler<EventArgs> OnUtilSyncPlanUpSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUtilSyncPlanUpError;
        /// <summary>
        /// Only ever raised with 0. The stage being worked on is carried by the matching string
        /// event instead.
        /// </summary>
        public event EventHandler<int> OnUtilSyncPlanUpProgress;
        public event EventHandler<string> OnUtilSyncPlanUpProgressString;
        /// <summary>
        /// Outcome of a multi-plan upload, raised only once the queue is empty, from
        /// SyncPlansUpSuccessCallback or SyncPlansUpErrorCallback.
        /// </summary>
        public event EventHandler<EventArgs> OnUtilSyncPlansUpSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUtilSyncPlansUpError;
        public event EventHandler<int> OnUtilSyncPlansUpProgress;
        public event EventHandler<string> OnUtilSyncPlansUpProgressString;

        /// <summary>
        /// Raised with the custom form evidence upload percentage from
        /// SyncPlanCDFEvidenceProgressCallback. Negative values are dropped before it is raised.
        /// </summary>
        public event EventHandler<int> OnUtilSyncPlanEvidenceProgress;
        public event EventHandler<string> OnUtilSyncPlanEvidenceProgressString;
        /// <summary>
        /// Raised with each task evidence upload percentage from
        /// SyncPlanTaskEvidenceProgressCallback. Negative values are dropped before it is raised.
        /// </summary>
        public event EventHandler<int> OnUtilSyncPlanTaskEvidenceProgress;
        public event EventHandler<string> OnUtilSyncPlanTaskEvidenceProgressString;

        /// <summary>
        /// Only stores each service. No sync or plan work happens until one of the public methods
        /// is called.
        /// </summary>
        public PlanUtilService(
            IPlanDataService planDataService,
            IPlanApiService planApiService,
            IEvidenceDataService evidenceDataService,
            IFeedbackDataService feedbackDataService,
            IAppStateHolder appStateHolder,
            IUserDataService userDataService,
            IEvidenceUtilService evidenceUtilService,
            IEvidenceApiService evidenceApiService,
            ICustomFormDataDataService customFormDataDataService,
            IUtilService utilService,
            IPlanTaskDataService planTaskDataService,
            IVisitDataService visitDataService,
            IErrorUtilService errorUtilService,
            ICustomFormDataUtilService customFormDataUtilService,
            ILearningAimDataService learningAimDataService,
            IOrganisationUtilService organisationUtilService,
            ILearnerStatusUtilService learnerStatusUtilService
        )
        {
            _planApiService = planApiService;
            _planDataService = planDataService;
            _evidenceDataService = evidenceDataService;
            _appStateHolder = appStateHolder;
            _evidenceUtilService = evidenceUtilService;
            _evidenceApiService = evidenceApiService;
            _customFormDataDataService = customFormDataDataService;
            _userDataService = userDataService;
            _feedbackDataService = feedbackDataService;
            _utilService = utilService;
            _visitDataService = visitDataService;
            _errorUtilService = errorUtilService;
            _customFormDataUtilService = customFormDataUtilService;
            _learningAimDataService = learningAimDataService;
            _planTaskDataService = planTaskDataService;
            _organisationUtilService = organisationUtilService;
            _learnerStatusUtilService = learnerStatusUtilService;
        }

        /// <summary>
        /// Starts the download chain: it subscribes the feedback handlers, then requests the first
        /// feedback page. The handlers stay attached across pages and are removed before plans are
        /// fetched. Because += adds a further copy of a handler, a second call made before the
        /// first chain ends makes each page's callback run twice.
        /// </summary>
        public void SyncPlansDown(int userId)
        {
            UserId = userId;
            this._planApiService.OnSyncPlanFeedbackSuccess += SyncPlanFeedbackDownSuccessFuncCallback;
            this._planApiService.OnSyncPlanFeedbackError += SyncPlanFeedbackDownErrorFuncCallback;

            // Only the first page is requested here. Every later page path comes from the server's
            // next link in SyncPlanFeedbackDownSuccessFuncCallback.
            String url = "AssessmentPlan/Search/Feedback/1/10";
            this.SyncPlanFeedbackDown(url, UserId);
        }

        private void SyncPlanFeedbackDown(String url, int userId)
        {
            this._planApiService.SyncPlanFeedbackDown(url, userId);
        }
        /// <summary>
        /// Handles one feedback page. It stores every feedback with the organisation's HTML editor
        /// flag, then either requests the next page and returns with the handlers still attached,
        /// or detaches them and moves on to the plan download. A null page goes straight to plans.
        /// </summary>
        private void SyncPlanFeedbackDownSuccessFuncCallback(object sender, FeedbackLink feedbackLink)
        {
            // Read once per page and stamped onto every feedback in that page.
            bool useHtmlEditor = _organisationUtilService.GetOrganisationSettingFlag("UseHtmlEditor");
            if (feedbackLink != null)
            {
                List<Feedback> feedbacks = feedbackLink.Feedback;
                LinkHeader linkHeader = feedbackLink.LinkHeader;

                if (feedbacks != null && feedbacks.Count > 0)
                {
                    foreach (Feedback Feedback in feedbacks)
                    {
                        // Overwrites whatever IsHTML value arrived with the feedback, using the
                        // local organisation setting instead.
                        Feedback.IsHTML = useHtmlEditor;
                        _feedbackDataService.InsertUpdateFeedback(Feedback);
                    }
                }

                // A non-empty next link means more pages. The chain continues through the API
                // callback instead of a loop, so each page is a separate round trip.
                if (!String.IsNullOrEmpty(linkHeader.NextLink))
                {
                    // The next link is absolute, while SyncPlanFeedbackDown expects a path
                    // relative to the server. Stripping the selected server's BaseUrl followed by
                    // Mobile, ignoring case, turns a link made of that prefix plus a path Q into
                    // just Q.
                    IServer server = ServerUtil.GetServer(_appStateHolder.SelectedServer);
                    String serverUrl = server.BaseUrl + server.Mobile;
                    String nextPageLink = linkHeader.NextLink.Replace(serverUrl, "", StringComparison.CurrentCultureIgnoreCase);

                    SyncPlanFeedbackDown(nextPageLink, UserId);
                    // Returning here keeps both feedback handlers attached for the next page. They
                    // are only removed once no next link remains.
                    return;
                }
            }

            // No extra Feedback - continue with the rest of the Plan v2 Sync.
            this._planApiService.OnSyncPlanFeedbackSuccess -= SyncPlanFeedbackDownSuccessFuncCallback;
            this._planApiService.OnSyncPlanFeedbackError -= SyncPlanFeedbackDownErrorFuncCallback;

            SyncPlansDown();
        }

        /// <summary>
        /// A feedback failure is recorded but does not stop the chain. The handlers are detached
        /// and the plan download still runs, so OnUtilSyncSuccess can still fire after a feedback
        /// error.
        /// </summary>
        private void SyncPlanFeedbackDownErrorFuncCallback(object sender, ErrorEventArgs e)
        {
            this._errorUtilService.AddErrorMessage(sender, e, "ErrorPlanSyncFeeedbackDownFailed");
            this._planApiService.OnSyncPlanFeedbackSuccess -= SyncPlanFeedbackDownSuccessFuncCallback;
            this._planApiService.OnSyncPlanFeedbackError -= SyncPlanFeedbackDownErrorFuncCallback;

            SyncPlansDown();
        }

        /// <summary>
        /// Second phase of the download: attach the plan handlers before asking for every plan
        /// belonging to UserId, so the response is not missed.
        /// </summary>
        private void SyncPlansDown()
        {
            this._planApiService.OnSyncPlanSuccess += SyncPlanDownSuccessFuncCallback;
            this._planApiService.OnSyncPlanError += SyncPlanDownErrorFuncCallback;
            _planApiService.SyncPlanDown(UserId);
        }

        /// <summary>
        /// Saves each downloaded plan through InsertUpdatePlan, which also stores its evidence,
        /// feedback links, tasks and form data. It then reports success and detaches. A null list
        /// still counts as success.
        /// </summary>
        private void SyncPlanDownSuccessFuncCallback(object sender, List<Plan> Plans)
        {
            if (Plans != null)
            {
                foreach (Plan Plan in Plans)
                {
                    InsertUpdatePlan(Plan);
                }
            }

            OnUtilSyncSuccess?.Invoke(this, null);

            this._planApiService.OnSyncPlanSuccess -= SyncPlanDownSuccessFuncCallback;
            this._planApiService.OnSyncPlanError -= SyncPlanDownErrorFuncCallback;
        }

        /// <summary>
        /// Records the error in the plan error list, reports it to listeners, and detaches both
        /// handlers so that a later download attaches a single fresh set.
        /// </summary>
        private void SyncPlanDownErrorFuncCallback(object sender, ErrorEventArgs e)
        {
            this._errorUtilService.AddPlanErrorMessage(sender, e, "ErrorSyncPlansDown");
            OnUtilSyncError?.Invoke(this, e);
            this._planApiService.OnSyncPlanSuccess -= SyncPlanDownSuccessFuncCallback;
            this._planApiService.OnSyncPlanError -= SyncPlanDownErrorFuncCallback;
        }

        /// <summary>
        /// Sends one stage message to both single and multi upload listeners, each with a progress
        /// of 0. The same helper therefore serves both modes without checking UploadingMultiple.
        /// </summary>
        private void UpdateProgress(string message)
        {
            OnUtilSyncPlanUpProgress?.Invoke(this, 0);
            OnUtilSyncPlanUpProgressString?.Invoke(this, message);
            OnUtilSyncPlansUpProgress?.Invoke(this, 0);
            OnUtilSyncPlansUpProgressString?.Invoke(this, message);
        }

        /// <summary>
        /// Runs the whole upload chain on a new thread and returns at once. Results arrive only
        /// through the OnUtilSyncPlanUp events, never from this call.
        /// </summary>
        public void SyncPlanUp(Plan plan)
        {
            var thread = new Thread(() =>
            {
                // Starts the run with an empty general error list. Plan errors are cleared per
                // plan in SyncSinglePlanUp.
                _errorUtilService.ClearErrorMessages();
                UploadingMultiple = false;
                SyncSinglePlanUp(plan);
            });
            thread.Start();
        }

        /// <summary>
        /// Works like SyncPlanUp but walks a queue of plans. The list passed in is consumed: each
        /// finished plan is removed from its front.
        /// </summary>
        public void SyncPlansUp(List<Plan> plans)
        {
            var thread = new Thread(() =>
            {
                _errorUtilService.ClearErrorMessages();
                // The list reference is kept rather than copied, so the caller's list shrinks as
                // plans finish.
                PlansUpload = plans;
                UploadingMultiple = true;
                SyncPlansLoop();
            });
            thread.Start();
        }

        /// <summary>
        /// Starts the plan at the head of the queue. A null head or an empty queue goes to
        /// FinishSync, which in multi mode removes the head and then either continues or raises the
        /// final event.
        /// </summary>
        private void SyncPlansLoop()
        {
            if (PlansUpload.Count > 0)
            {
                Plan plan = PlansUpload[0];
                if (plan != null)
                {
                    SyncSinglePlanUp(plan);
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

        /// <summary>
        /// Sync Plan Modules
        /// </summary>
        /// <param name="plan"></param>
        private void SyncSinglePlanUp(Plan plan)
        {
            // Plan errors are cleared for each plan, so FinishSync judges every plan on its own
            // failures.
            _errorUtilService.ClearPlanErrorMessages();

            PlanUpload = plan;
            if (PlanUpload != null)
            {
                // Handlers are attached before the request so a fast response is not missed. Both
                // callbacks detach them.
                this._planApiService.OnSyncPlanUpSuccess += SyncPlanUpSuccessFuncCallback;
                this._planApiService.OnSyncPlanUpError += SyncPlanUpErrorFuncCallback;

                UpdateProgress("Plan data uploading");
                this._planApiService.SyncPlanUp(PlanUpload);
            }
            else
            {
                // A null plan skips every stage and goes straight to FinishSync.
                FinishSync();
            }
        }

        /// <summary>
        /// Applies the server's IDs to the local rows, then reloads the plan by MobileID so later
        /// stages work from the stored copy with its new server ID and task list. A null response
        /// skips both steps and keeps the in-memory copy, but the chain still continues.
        /// </summary>
        private void SyncPlanUpSuccessFuncCallback(object sender, JsonResponseObject responseObj)
        {
            if (responseObj != null)
            {
                _utilService.OutputObjectToConsole(responseObj.Body);
                // The body is deserialized into the MobileID and ServerID pairs that
                // UpdatePlanUploaded writes into the local rows.
                PlanUploadResponse response = responseObj.Deserialize<PlanUploadResponse>();
                UpdatePlanUploaded(response);
				// The reloaded copy picks up the ID written by UpdatePlanID just before.
				// SyncPlanEvidence and SyncPlanCDFEvidence then send that ID as the upload target.
				PlanUpload = GetPlanByMobileID(PlanUpload.MobileID);
                _utilService.OutputObjectToConsole(PlanUpload);
            }

            this._planApiService.OnSyncPlanUpSuccess -= SyncPlanUpSuccessFuncCallback;
            this._planApiService.OnSyncPlanUpError -= SyncPlanUpErrorFuncCallback;

            // Moves on to learner status whether or not the response was usable.
            SyncLearnerStatus();
        }

        /// <summary>
        /// A failed plan upload is recorded but does not stop the chain. Learner status and every
        /// evidence stage still run with PlanUpload as the copy that was sent, and FinishSync then
        /// reports the failure through PlanDidError.
        /// </summary>
        private void SyncPlanUpErrorFuncCallback(object sender, ErrorEventArgs e)
        {
            this._planApiService.OnSyncPlanUpSuccess -= SyncPlanUpSuccessFuncCallback;
            this._planApiService.OnSyncPlanUpError -= SyncPlanUpErrorFuncCallback;
            this._errorUtilService.AddPlanErrorMessage(sender, e, "ErrorSyncPlanUpFailed");

            SyncLearnerStatus();
        }

        /// <summary>
        /// Learners skip the status update. For every other role, the plan's LearnerStatusID is
        /// sent for its learner before the evidence stages start.
        /// </summary>
        private void SyncLearnerStatus()
        {
            if (_appStateHolder.LoggedInUser.Role == RoleType.Learner)
            {
                SyncPlanEvidence(PlanUpload);
            }
            else
            {
                UpdateProgress("Learner status uploading");
                _learnerStatusUtilService.OnUpdateLearnerStatusSuccess += SyncLearnerStatusSuccessCallback;
                _learnerStatusUtilService.OnUpdateLearnerStatusError += SyncLearnerStatusErrorCallback;
                _learnerStatusUtilService.UpdateLearnerStatus(PlanUpload.LearnerID, PlanUpload.LearnerStatusID);
            }
        }

        /// <summary>
        /// Detaches both handlers, then continues to plan evidence.
        /// </summary>
        private void SyncLearnerStatusSuccessCallback(object sender, EventArgs eventArgs)
        {
            _learnerStatusUtilService.OnUpdateLearnerStatusSuccess -= SyncLearnerStatusSuccessCallback;
            _learnerStatusUtilService.OnUpdateLearnerStatusError -= SyncLearnerStatusErrorCallback;

            SyncPlanEvidence(PlanUpload);
        }

        /// <summary>
        /// A status failure is only recorded. The handlers are detached and plan evidence still
        /// uploads.
        /// </summary>
        private void SyncLearnerStatusErrorCallback(object sender, ErrorEventArgs e)
        {
            this._errorUtilService.AddPlanErrorMessage(sender, e, "ErrorSyncLearnerStatusUpFailed");
            _learnerStatusUtilService.OnUpdateLearnerStatusSuccess -= SyncLearnerStatusSuccessCallback;
            _learnerStatusUtilService.OnUpdateLearnerStatusError -= SyncLearnerStatusErrorCallback;

            SyncPlanEvidence(PlanUpload);
        }

        /// <summary>
        /// Uploads the plan's own attachments against the plan's ID. Without attachments it goes
        /// straight on to the task evidence stage.
        /// </summary>
        private void SyncPlanEvidence(Plan plan)
        {
            if (plan.Attachments != null && plan.Attachments.Count > 0)
            {
                _evidenceUtilService.OnUtilPlanEvidenceSyncSuccess += SyncPlanEvidenceSuccessCallback;
                _evidenceUtilService.OnUtilPlanEvidenceSyncError += SyncPlanEvidenceErrorCallback;
                _evidenceUtilService.OnUtilPlanEvidenceSyncProgress += SyncPlanEvidenceProgressCallback;
                UpdateProgress("Uploading Plan Evidence");
                _evidenceUtilService.UploadPlanEvidences(plan.Attachments, (int)plan.ID);
            }
            else
            {
                SyncPlanEvidenceFinished();
            }
        }

        /// <summary>
        /// Negative values are ignored. Any other value becomes text, so 40 sends "Plan evidence
        /// uploading 40%" through UpdateProgress with a numeric progress of 0.
        /// </summary>
        private void SyncPlanEvidenceProgressCallback(object sender, int progress)
        {
            if (progress >= 0)
            {
                UpdateProgress(String.Format("Plan evidence uploading {0}%", progress));
            }
        }

        /// <summary>
        /// Detaches all three evidence handlers before continuing. Otherwise a later plan in the
        /// same run would subscribe them a second time and each callback would fire twice.
        /// </summary>
        private void SyncPlanEvidenceSuccessCallback(object sender, EventArgs e)
        {
            _evidenceUtilService.OnUtilPlanEvidenceSyncSuccess -= SyncPlanEvidenceSuccessCallback;
            _evidenceUtilService.OnUtilPlanEvidenceSyncError -= SyncPlanEvidenceErrorCallback;
            _evidenceUtilService.OnUtilPlanEvidenceSyncProgress -= SyncPlanEvidenceProgressCallback;

            SyncPlanEvidenceFinished();
        }

        /// <summary>
        /// Detaches all three handlers, records the failure and continues to task evidence, just as
        /// on success.
        /// </summary>
        private void SyncPlanEvidenceErrorCallback(object sender, ErrorEventArgs e)
        {
            _evidenceUtilService.OnUtilPlanEvidenceSyncSuccess -= SyncPlanEvidenceSuccessCallback;
            _evidenceUtilService.OnUtilPlanEvidenceSyncError -= SyncPlanEvidenceErrorCallback;
            _evidenceUtilService.OnUtilPlanEvidenceSyncProgress -= SyncPlanEvidenceProgressCallback;
            this._errorUtilService.AddPlanErrorMessage(sender, e, "ErrorSyncPlanUpEvidenceFailed");

            SyncPlanEvidenceFinished();
        }

        /// <summary>
        /// Joins the success, error and no-attachment paths before the per-task stage starts.
        /// </summary>
        private void SyncPlanEvidenceFinished()
        {
            UploadPlanTaskEvidence(PlanUpload);
        }

        /// <summary>
        /// Starts the per-task evidence stage. A null or empty task list goes straight to
        /// SyncPlanTaskEvidenceFinished, which finds nothing to remove and moves on to custom form
        /// evidence.
        /// </summary>
        private void UploadPlanTaskEvidence(Plan plan)
        {
            PlanTasksUpload = plan.PlanTasks;
            if (PlanTasksUpload != null && PlanTasksUpload.Count > 0)
            {
                UploadPlanTaskEvidenceLoop();
            }
            else
            {
                SyncPlanTaskEvidenceFinished();
            }
        }

        /// <summary>
        /// Processes only the head of the queue. When that task completes,
        /// SyncPlanTaskEvidenceFinished removes it and calls back here, so tasks go one at a time
        /// in list order.
        /// </summary>
        private void UploadPlanTaskEvidenceLoop()
        {
            if (PlanTasksUpload != null && PlanTasksUpload.Count > 0)
            {
                Console.WriteLine(String.Format("PlanUtilService : UploadPlanTaskEvidenceLoop: PlanTasksUpload.Count: {0} , PlanTasksUpload[0] : {1}, {2}", PlanTasksUpload.Count, PlanTasksUpload[0].MobileID, PlanTasksUpload[0].ID));
                UploadPlanTaskEvidence(PlanTasksUpload[0]);
            }
            else
            {
                SyncPlanTaskEvidenceFinished();
            }
        }

        /// <summary>
        /// Null entries and tasks without attachments finish at once, so the loop advances without
        /// a server call.
        /// </summary>
        private void UploadPlanTaskEvidence(PlanTask planTask)
        {
            Console.WriteLine(String.Format("PlanUtilService : UploadPlanTaskEvidence: planTask.MobileId: {0}, planTask.ID: {1}", planTask?.MobileID, planTask?.ID));
            if (planTask != null && planTask.TaskAttachments != null && planTask.TaskAttachments.Count > 0)
            {
                UpdateProgress("Uploading Plan Task Evidence");
                _evidenceUtilService.OnUtilPlanTaskEvidenceSyncSuccess += SyncPlanTaskEvidenceSuccessCallback;
                _evidenceUtilService.OnUtilPlanTaskEvidenceSyncError += SyncPlanTaskEvidenceErrorCallback;
                _evidenceUtilService.OnUtilPlanTaskEvidenceSyncProgress += SyncPlanTaskEvidenceProgressCallback;
                _evidenceUtilService.UploadPlanTaskEvidences(planTask.TaskAttachments, (int)planTask.ID);
            }
            else
            {
                SyncPlanTaskEvidenceFinished();
            }
        }

        /// <summary>
        /// Forwards raw percentages through OnUtilSyncPlanTaskEvidenceProgress only, not through
        /// UpdateProgress, so string listeners see just the stage name.
        /// </summary>
        private void SyncPlanTaskEvidenceProgressCallback(object sender, int progress)
        {
            if (progress >= 0)
            {
                OnUtilSyncPlanTaskEvidenceProgress?.Invoke(this, progress);
            }
        }

        /// <summary>
        /// All three handlers are detached because the next task subscribes them again. A leftover
        /// subscription would make each callback fire twice.
        /// </summary>
        private void SyncPlanTaskEvidenceSuccessCallback(object sender, EventArgs e)
        {
            Console.WriteLine("PlanUtilService : SyncPlanTaskEvidenceSuccessCallback");
            _evidenceUtilService.OnUtilPlanTaskEvidenceSyncSuccess -= SyncPlanTaskEvidenceSuccessCallback;
            _evidenceUtilService.OnUtilPlanTaskEvidenceSyncError -= SyncPlanTaskEvidenceErrorCallback;
            _evidenceUtilService.OnUtilPlanTaskEvidenceSyncProgress -= SyncPlanTaskEvidenceProgressCallback;

            SyncPlanTaskEvidenceFinished();
        }

        /// <summary>
        /// Same detaching as on success. The failure is recorded and the loop moves on to the next
        /// task, so one failing task does not stop the others.
        /// </summary>
        private void SyncPlanTaskEvidenceErrorCallback(object sender, ErrorEventArgs e)
        {
            Console.WriteLine("PlanUtilService : SyncPlanTaskEvidenceErrorCallback");
            _evidenceUtilService.OnUtilPlanTaskEvidenceSyncSuccess -= SyncPlanTaskEvidenceSuccessCallback;
            _evidenceUtilService.OnUtilPlanTaskEvidenceSyncError -= SyncPlanTaskEvidenceErrorCallback;
            _evidenceUtilService.OnUtilPlanTaskEvidenceSyncProgress -= SyncPlanTaskEvidenceProgressCallback;

            this._errorUtilService.AddPlanErrorMessage(sender, e, "ErrorSyncPlanTaskUpEvidenceFailed");

            SyncPlanTaskEvidenceFinished();
        }

        /// <summary>
        /// Removes the finished head task and either starts the next or, once none remain, moves on
        /// to custom form evidence. With three tasks there are three removals, and then
        /// SyncPlanCDFEvidence runs.
        /// </summary>
        private void SyncPlanTaskEvidenceFinished()
        {
            Console.WriteLine("PlanUtilService : SyncPlanTaskEvidenceFinished");
            // The guard lets this method also serve as the exit for a null or empty list, where
            // there is nothing to remove.
            if (PlanTasksUpload != null && PlanTasksUpload.Count > 0) PlanTasksUpload.RemoveAt(0);
            if (PlanTasksUpload != null && PlanTasksUpload.Count > 0)
            {
                UploadPlanTaskEvidenceLoop();
            }
            else
            {
                SyncPlanCDFEvidence(PlanUpload);
            }
        }

        /// <summary>
        /// Asks the form data service for the custom form evidence to send for this plan and
        /// uploads it against the plan's ID. When there is none, the plan ends.
        /// </summary>
        private void SyncPlanCDFEvidence(Plan Plan)
        {
            Console.WriteLine("SyncPlanCDFEvidence");
            var customFormEvidence = _customFormDataDataService.GetAllCustomFormDataEvidenceForPlanUpload(Plan);
            Console.WriteLine(String.Format("SyncPlanCDFEvidence: {0}", customFormEvidence?.Count));
            if (customFormEvidence != null && customFormEvidence.Count > 0)
            {
                // These are the same four notifications UpdateProgress sends, written out inline
                // with the custom form stage message.
                OnUtilSyncPlanUpProgress?.Invoke(this, 0);
                OnUtilSyncPlanUpProgressString?.Invoke(this, "Uploading Plan CDF Evidence");
                OnUtilSyncPlansUpProgress?.Invoke(this, 0);
                OnUtilSyncPlansUpProgressString?.Invoke(this, "Uploading Plan CDF Evidence");

                _evidenceUtilService.OnUtilPlanCDFEvidenceSyncSuccess += SyncPlanCDFEvidenceSuccessCallback;
                _evidenceUtilService.OnUtilPlanCDFEvidenceSyncError += SyncPlanCDFEvidenceErrorCallback;
                _evidenceUtilService.OnUtilPlanCDFEvidenceSyncProgress += SyncPlanCDFEvidenceProgressCallback;
                _evidenceUtilService.UploadPlanCDFEvidences(customFormEvidence, (int)Plan.ID);
            }
            else
            {
                SyncPlanCDFEvidenceFinished();
            }
        }


        /// <summary>
        /// Negative percentages are dropped. Other values go out through
        /// OnUtilSyncPlanEvidenceProgress.
        /// </summary>
        private void SyncPlanCDFEvidenceProgressCallback(object sender, int progress)
        {
            if (progress >= 0)
            {
                OnUtilSyncPlanEvidenceProgress?.Invoke(this, progress);
            }
        }

        /// <summary>
        /// Detaches all three custom form handlers, then ends the plan.
        /// </summary>
        private void SyncPlanCDFEvidenceSuccessCallback(object sender, EventArgs e)
        {
            _evidenceUtilService.OnUtilPlanCDFEvidenceSyncSuccess -= SyncPlanCDFEvidenceSuccessCallback;
            _evidenceUtilService.OnUtilPlanCDFEvidenceSyncError -= SyncPlanCDFEvidenceErrorCallback;
            _evidenceUtilService.OnUtilPlanCDFEvidenceSyncProgress -= SyncPlanCDFEvidenceProgressCallback;

            SyncPlanCDFEvidenceFinished();
        }

        /// <summary>
        /// Detaches all three handlers and records the failure. The plan still ends normally, and
        /// FinishSync sees the error.
        /// </summary>
        private void SyncPlanCDFEvidenceErrorCallback(object sender, ErrorEventArgs e)
        {
            _evidenceUtilService.OnUtilPlanCDFEvidenceSyncSuccess -= SyncPlanCDFEvidenceSuccessCallback;
            _evidenceUtilService.OnUtilPlanCDFEvidenceSyncError -= SyncPlanCDFEvidenceErrorCallback;
            _evidenceUtilService.OnUtilPlanCDFEvidenceSyncProgress -= SyncPlanCDFEvidenceProgressCallback;
            this._errorUtilService.AddPlanErrorMessage(sender, e, "ErrorSyncPlanCDFUpEvidenceFailed");

            SyncPlanCDFEvidenceFinished();
        }

        /// <summary>
        /// Last stage for one plan: it hands over to FinishSync.
        /// </summary>
        private void SyncPlanCDFEvidenceFinished()
        {
            FinishSync();
        }

        /// <summary>
        /// Ends one plan. A plan that recorded no plan errors is passed to TrashPlan, while one
        /// with errors is left as it is. In single mode the matching OnUtilSyncPlanUp event is
        /// raised. In multi mode the queue is advanced through one of the two callbacks below.
        /// </summary>
        private void FinishSync()
        {
            // Sent only to the single-plan string listeners, even in multi mode. Example text:
            // "Plan finished (12)" for MobileID 12.
            OnUtilSyncPlanUpProgressString?.Invoke(this, String.Format("Plan finished ({0})", PlanUpload?.MobileID));

            if (UploadingMultiple)
            {
                if (_errorUtilService.PlanDidError())
                {
                    SyncPlansUpErrorCallback();
                }
                else
                {
                    if (PlanUpload != null) _planDataService.TrashPlan(PlanUpload);
                    SyncPlansUpSuccessCallback();
                }
            }
            else
            {
                // Handle Single Plan
                if (_errorUtilService.PlanDidError())
                {
                    OnUtilSyncPlanUpError?.Invoke(this, null);
                }
                else
                {
                    if (PlanUpload != null) _planDataService.TrashPlan(PlanUpload);
                    OnUtilSyncPlanUpSuccess?.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// Drops the finished plan from the queue and starts the next one. When the queue is empty,
        /// the error service's DidError decides between the two final events. The return value is
        /// not used by FinishSync.
        /// </summary>
        private bool SyncPlansUpSuccessCallback()
        {
            if (PlansUpload.Count > 0)
            {
                PlansUpload.RemoveAt(0);
            }

            if (PlansUpload.Count > 0)
            {
                SyncPlansLoop();
            }
            else if (_errorUtilService.DidError())
            {
                OnUtilSyncPlansUpError?.Invoke(this, null);
            }
            else
            {
                OnUtilSyncPlansUpSuccess?.Invoke(this, null);
            }

            return true;
        }

        /// <summary>
        /// Advances the queue the same way as the success path, but the plan is not trashed. Once
        /// the queue empties, the run always ends with OnUtilSyncPlansUpError.
        /// </summary>
        private bool SyncPlansUpErrorCallback()
        {
            if (PlansUpload.Count > 0)
            {
                PlansUpload.RemoveAt(0);
            }

            if (PlansUpload.Count > 0)
            {
                SyncPlansLoop();
            }
            else
            {
                OnUtilSyncPlansUpError?.Invoke(this, null);
            }

            return false;
        }

        /// <summary>
        /// Reloads each plan by MobileID through LoadPlan, in the same order. Because LoadPlan
        /// replaces the app's draft each time, the draft afterwards holds the last plan. A plan
        /// with MobileID 0 loads the current draft's plan, and an unknown MobileID gives a null
        /// entry.
        /// </summary>
        public List<Plan> LoadAllPlans(List<Plan> Plans)
        {
            List<Plan> newPlans = new List<Plan>();
            foreach (var Plan in Plans)
            {
                newPlans.Add(LoadPlan(Plan.MobileID));
            }

            return newPlans;
        }

        /// <summary>
        /// Resolves the plan's visit by priority: server VisitID first, then VisitMobileID, then
        /// the MobileID of an attached Visit object. When a visit is found, both IDs are copied
        /// back from it. Example: VisitID 0 and VisitMobileID 7 load visit 7, and VisitID becomes
        /// that visit's ID. If a lookup finds nothing, Visit becomes null.
        /// </summary>
        public Plan UpdateVisit(Plan Plan)
        {
            if (Plan != null)
            {
                if (Plan.VisitID > 0)
                {
                    Plan.Visit = this._visitDataService.GetVisitByID((int)Plan.VisitID);
                }
                else if (Plan.VisitMobileID > 0)
                {
                    Plan.Visit = this._visitDataService.GetVisitByMobileID((int)Plan.VisitMobileID);
                }
                else if (Plan.Visit != null && Plan.Visit.MobileID > 0)
                {
                    Plan.Visit = _visitDataService.GetVisitByMobileID(Plan.Visit.MobileID);
                }

                if (Plan.Visit != null)
                {
                    Plan.VisitMobileID = Plan.Visit.MobileID;
                    Plan.VisitID = Plan.Visit.ID;
                }
            }
            return Plan;
        }

        /// <summary>
        /// Loads a plan by MobileID, or with 0 reloads the current draft's plan. In every case the
        /// draft is replaced with a clean, editable one holding the result. With 0 and no draft
        /// plan, the draft ends up holding null.
        /// </summary>
        public Plan LoadPlan(int mobileId = 0)
        {
            Plan Plan = null;
            if (mobileId > 0)
            {
                Console.WriteLine(String.Format("LoadPlan: {0}", mobileId));
                Plan = GetPlanByMobileID(mobileId);
                Plan = UpdateVisit(Plan);
            }
            else if (_appStateHolder.PlanDraft != null && _appStateHolder.PlanDraft.Plan != null)
            {
                Console.WriteLine(String.Format("LoadPlan: {0} - plandraft", mobileId));
                Plan = GetPlanByMobileID(_appStateHolder.PlanDraft.Plan.MobileID);
                Plan = UpdateVisit(Plan);
            }

            _appStateHolder.PlanDraft = new PlanDraft()
            {
                Plan = Plan,
                Dirty = false,
                ReadOnly = false
            };

            return Plan;
        }

        /// <summary>
        /// Attaches each plan's stored tasks and sets HasVisit from VisitMobileID, so callers get
        /// list entries ready to display. The two methods below do the same for pending and
        /// sync-ready plans.
        /// </summary>
        public List<Plan> GetAllPlans(User forUser, User currentUser)
        {
            List<Plan> Plans = this._planDataService.GetAllPlans(forUser, currentUser);
            foreach (var Plan in Plans)
            {
                Plan.PlanTasks = _planTaskDataService.GetAllPlanTasksByPlanMobileID(Plan.MobileID);
                Plan.HasVisit = Plan.VisitMobileID > 0;
            }

            return Plans;
        }

        public List<Plan> GetAllPendingPlans(User forUser, User currentUser)
        {
            List<Plan> Plans = this._planDataService.GetAllPendingPlans(forUser, currentUser);
            foreach (var Plan in Plans)
            {
                Plan.PlanTasks = _planTaskDataService.GetAllPlanTasksByPlanMobileID(Plan.MobileID);
                Plan.HasVisit = Plan.VisitMobileID > 0;
            }

            return Plans;
        }

        public List<Plan> GetAllSyncReadyPlans(User forUser, User currentUser)
        {
            List<Plan> Plans = this._planDataService.GetAllSyncReadyPlans(forUser, currentUser);
            foreach (var Plan in Plans)
            {
                Plan.PlanTasks = _planTaskDataService.GetAllPlanTasksByPlanMobileID(Plan.MobileID);
                Plan.HasVisit = Plan.VisitMobileID > 0;
            }

            return Plans;
        }

        /// <summary>
        /// Adds an hour and drops minutes and seconds, so 10:20 gives 11:00 and 10:00 also gives
        /// 11:00. The new DateTime has Kind Unspecified.
        /// </summary>
        private DateTime RoundToNextHour(DateTime dateTime)
        {
            dateTime = dateTime.AddHours(1);
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, 0, 0);
        }

        /// <summary>
        /// Adds an hour before taking the date, so a time from 23:00 onward moves to 09:00 of the
        /// next day. 22:59 becomes 23:59 and stays on the same date, while 23:30 becomes 09:00 the
        /// day after. The result has Kind Unspecified.
        /// </summary>
        private DateTime SetTo9am(DateTime dateTime)
        {
            dateTime = dateTime.AddHours(1);
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 9, 0, 0);
        }

        /// <summary>
        /// Builds, saves and drafts a new plan for the learner and assessor taken from app state.
        /// Assessors use the learner picked on the dashboard or in their flow. A logged-in learner
        /// overrides both with themselves and an assessor object built from their
        /// DefaultAssessorID.
        /// </summary>
        public Plan CreatePlan()
        {
            // Could be Assessor creating or trainee
            // Determine who the plan is with
            User learner = null;
            User assessor = null;
            if (_appStateHolder.IsAssessorLoggedIn())
            {
                // Assessor Doing
                assessor = _appStateHolder.LoggedInUser;
                if (_appStateHolder.FromAssessorDashboard)
                {
                    // From Assessor Dashboard 
                    learner = _appStateHolder.SelectedLearnerFromPicker;
                }
                else
                {
                    // From Assessor flow
                    learner = _appStateHolder.SelectedLearner;
                }
            }

            // Override for Learner
            if (_appStateHolder.LoggedInUser.Role == RoleType.Learner)
            {
                // Learner Doing
                learner = _appStateHolder.LoggedInUser;
                // Only ID and Role are set on this user. The assessor's name is looked up from the
                // database further down.
                assessor = new User { ID = learner.DefaultAssessorID, Role = RoleType.Assessor };
            }

            // PlanOn is UTC, while the visit dates built in CreateTempNewPlanVisit use local time.
            DateTime now = DateTime.UtcNow;

            // Requires one of the two branches above to have set both learner and assessor,
            // because their IDs are read here.
            Plan Plan = new Plan()
            {
                PlanOn = now,
                NextAssessmentPlanOn = null,
                LearnerID = learner.ID,
                AssessorID = assessor.ID,
                Status = PlanStatus.Assessor,
                LearnerSignature = null,
                LearnerSignedOn = null,
                LearnerStatusID = learner.LearnerStatusID ?? 0,
                AssessorSignature = null,
                AssessorSignedOn = null,
                Attachments = null,
                ModeID = PlanMode.New,
                VisitType = VisitType.FACE_TO_FACE,
                Visit = null,
                VisitMobileID = 0,
                VisitID = 0,
                NextVisitType = NextPlanVisitType.New
            };

            // Names are not part of the initializer, so they are looked up from the user service
            // by ID.
            if (String.IsNullOrEmpty(Plan.LearnerName) || String.IsNullOrWhiteSpace(Plan.LearnerName))
            {
                Plan.LearnerName = _userDataService.GetFullName(Plan.LearnerID);
            }

            if (String.IsNullOrEmpty(Plan.AssessorName) || String.IsNullOrWhiteSpace(Plan.AssessorName))
            {
                Plan.AssessorName = _userDataService.GetFullName(Plan.AssessorID);
            }

            // The temp visit is stored and kept in app state as NewVisitForPlan, but it is not
            // attached to this plan, whose Visit stays null and whose visit IDs stay 0.
            CreateTempNewPlanVisit(Plan);

            // Saved before PlanMobileID is read from it.
            InsertUpdatePlan(Plan);

            _appStateHolder.PlanMobileID = Plan.MobileID;

            // Unlike LoadPlan, which sets Dirty to false, a newly created plan starts as a dirty
            // draft.
            _appStateHolder.PlanDraft = new PlanDraft()
            {
                Plan = Plan,
                Dirty = true,
                ReadOnly = false
            };

            _utilService.OutputObjectToConsole(Plan);
            _utilService.OutputObjectToConsole(Plan.Visit);

            return Plan;
        }

        /// <summary>
        /// Creates and stores a remote one-hour visit at 09:00, fourteen days ahead of local time,
        /// and publishes it as NewVisitForPlan without attaching it to the plan. Because SetTo9am
        /// adds an hour first, calling this at 23:00 or later lands the visit fifteen days ahead.
        /// </summary>
        public void CreateTempNewPlanVisit(Plan plan)
        {
            // Remote visit as nothing is set on creating a New Plan
            // Therefore this is the temp required visit for the sign off process
            DateTime now = DateTime.Now.AddDays(14);

            Console.WriteLine("CreateTempNewPlanVisit *********************************************");
            // DateTime.Now is local time, unlike CreatePlan's PlanOn, which is UTC.
            DateTime dateFrom = SetTo9am(now);
            // The visit runs from 09:00 to 10:00.
            DateTime dateTo = dateFrom.AddHours(1);

            Visit visit = new Visit
            {
                ID = 0,
                DateFrom = dateFrom,
                DateTo = dateTo,
                LearnerID = plan.LearnerID,
                AssessorID = plan.AssessorID,
                EmployerID = 0,
                OrganisationID = this._appStateHolder.OrganisationID,
                SMSReminder = false,
                VisitTypeID = VisitType.REMOTE,
                Location = null
            };

            Console.WriteLine(String.Format("CreateTempNewPlanVisit - Visit Doesn't Exist on creating new visit {0}", visit.MobileID));
            // Stored with ID 0 through InsertUpdateVisit, the same method SavePlan uses for visits
            // already attached to a plan.
            _visitDataService.InsertUpdateVisit(visit);

            _appStateHolder.NewVisitForPlan = visit;
        }

        /// <summary>
        /// Builds the same remote 09:00 visit as CreateTempNewPlanVisit but attaches it: the plan
        /// gets the visit, its MobileID, and a NextAssessmentPlanOn equal to the visit start. The
        /// plan itself is not saved here.
        /// </summary>
        public Plan CreatePlanVisit(Plan plan)
        {
            // Remote visit as nothing is set on creating a New Plan
            // Therefore this is the temp required visit for the sign off process
            DateTime now = DateTime.Now.AddDays(14);

            Console.WriteLine("CreatePlanVisit *********************************************");
            DateTime dateFrom = SetTo9am(now);

            Console.WriteLine(String.Format("CreatePlanVisit - DateTime - today: {0}", now));
            DateTime dateTo = dateFrom.AddHours(1);

            Console.WriteLine("");
            Console.WriteLine(String.Format("CreatePlanVisit - DateTime - dateFrom: {0}, dateTo: {1}", dateFrom, dateTo));

            Visit visit = new Visit
            {
                ID = 0,
                DateFrom = dateFrom,
                DateTo = dateTo,
                LearnerID = plan.LearnerID,
                AssessorID = plan.AssessorID,
                EmployerID = 0,
                OrganisationID = this._appStateHolder.OrganisationID,
                SMSReminder = false,
                VisitTypeID = VisitType.REMOTE,
                Location = null
            };

            Console.WriteLine(String.Format("Visit Doesn't Exist on creating new visit {0}", visit.MobileID));
            _visitDataService.InsertUpdateVisit(visit);

            _appStateHolder.NewVisitForPlan = visit;

            Console.WriteLine(String.Format("CreatePlanVisit - MobileID: {0}, visit: {1}", visit?.MobileID, visit));

            plan.Visit = visit;
            plan.VisitMobileID = visit.MobileID;
            // Example: called at 14:00 on some day, this sets the next assessment to 09:00
            // fourteen days later.
            plan.NextAssessmentPlanOn = visit.DateFrom;

            return plan;
        }

        /// <summary>
        /// Ensures the plan has a visit. With VisitMobileID 0 it creates one first, then it always
        /// reloads the visit by MobileID, so the returned Visit is the stored copy rather than the
        /// object built in CreatePlanVisit.
        /// </summary>
        public Plan FetchPlanVisit(Plan plan)
        {
            if (plan.VisitMobileID == 0)
            {
                plan = CreatePlanVisit(plan);
            }

            int VisitMobileId = plan.VisitMobileID;

            Visit visit = this._visitDataService.GetVisitByMobileID(VisitMobileId);
            plan.Visit = visit;
            plan.VisitMobileID = visit.MobileID;

            return plan;
        }

        /// <summary>
        /// Resets the start time to now and the status to Assessor, refreshes LearnerStatusID from
        /// the stored learner, and rebuilds PlanTaskUnits with one entry for each non-null unit of
        /// each of the learner's learning aims. It then saves through SavePlan. Two aims with 3 and
        /// 4 units give 7 entries.
        /// </summary>
        public Plan StartPlan(Plan plan)
        {
            plan.PlanOn = DateTime.UtcNow;
            plan.Status = PlanStatus.Assessor;

            User learner = _userDataService.GetUserById(plan.LearnerID);
            if (learner != null)
            {
                // When the learner has no status ID this falls back to 0, as CreatePlan does in
                // the same case.
                plan.LearnerStatusID = learner.LearnerStatusID ?? 0;
            }

            // PlanTaskUnits is replaced, not appended to, so calling StartPlan twice does not
            // double the entries.
            plan.PlanTaskUnits = new List<PlanTaskUnits>();

            List<LearningAimStandard> learningAimStandards = _learningAimDataService.GetLearningAimWithStandardByUserID(plan.LearnerID);

            if (learningAimStandards != null)
            {
                foreach (LearningAimStandard learningAimStandard in learningAimStandards)
                {
                    if (learningAimStandard != null)
                    {
                        LearningAim learningAim = learningAimStandard.LearningAim;
                        if (learningAim != null && learningAim.Units != null && learningAim.Units.Count > 0)
                        {
                            foreach (LearningAimUnit Unit in learningAim.Units)
                            {
                                if (Unit != null)
                                {
                                    int.TryParse(Unit.Progress, out int Progress);
                                    PlanTaskUnits planTaskUnit = new PlanTaskUnits
                                    {
                                        PlanTaskMobileID = 0
                                    };
                                    plan.PlanTaskUnits.Add(planTaskUnit);
                                }
                            }
                        }
                    }
                }
            }

            SavePlan(plan);

            return plan;
        }

        /// <summary>
        /// Only resets the status to Assessor before the normal SavePlan path.
        /// </summary>
        public Plan SchedulePlan(Plan plan)
        {
            plan.Status = PlanStatus.Assessor;
            SavePlan(plan);

            return plan;
        }

        /// <summary>
        /// The normal save path. It marks the plan New, saves its visit, fills a missing start time
        /// and names, resolves the visit IDs through UpdateVisit, then saves through
        /// InsertUpdatePlan and makes the plan the app's current dirty draft. A null plan skips the
        /// save but still resets the draft to a dirty draft holding null.
        /// </summary>
        public Plan SavePlan(Plan plan)
        {
            Console.WriteLine(String.Format("SavePlan Plan MobileID: {0}, Tasks:{1}", plan?.MobileID, plan?.PlanTasks?.Count));

            if (plan != null)
            {
                // Every save puts ModeID back to New, whatever mode the plan had before.
                plan.ModeID = PlanMode.New;

                // The visit is saved before UpdateVisit below replaces plan.Visit with a copy
                // looked up from storage, so that copy carries the edits made in memory.
                if (plan.Visit != null)
                {
                    this._visitDataService.InsertUpdateVisit(plan.Visit);
                }

                // A plan without a start time gets the current UTC time.
                if (!plan.PlanOn.HasValue)
                {
                    plan.PlanOn = DateTime.UtcNow;
                }

                // Blank or whitespace-only names are replaced from the user service.
                // InsertUpdatePlan makes the same check again with the user's FullName.
                if (String.IsNullOrEmpty(plan.LearnerName) || String.IsNullOrWhiteSpace(plan.LearnerName))
                {
                    plan.LearnerName = _userDataService.GetFullName(plan.LearnerID);
                }

                if (String.IsNullOrEmpty(plan.AssessorName) || String.IsNullOrWhiteSpace(plan.AssessorName))
                {
                    plan.AssessorName = _userDataService.GetFullName(plan.AssessorID);
                }

                plan = UpdateVisit(plan);

                this.InsertUpdatePlan(plan);
                // Recorded only for a non-null plan, so a null save leaves the previous
                // PlanMobileID in place.
                this._appStateHolder.PlanMobileID = plan.MobileID;
            }

            _appStateHolder.PlanDraft = new PlanDraft
            {
                Plan = plan,
                Dirty = true,
                ReadOnly = false
            };

            return plan;
        }

        /// <summary>
        /// Resets the draft to an empty, clean one. ReadOnly is left at its default value.
        /// </summary>
        public void ClearPlanDraft()
        {
            _appStateHolder.PlanDraft = new PlanDraft()
            {
                Plan = null,
                Dirty = false
            };
            return;
        }

        /// <summary>
        /// Returns the draft's plan without reloading it. PlanDraft must already be set, as
        /// LoadPlan, SavePlan, CreatePlan and ClearPlanDraft do.
        /// </summary>
        public Plan GetPlanDraft()
        {
            return this._appStateHolder.PlanDraft.Plan;
        }

        /// <summary>
        /// Custom form validation only applies while the plan is with an assessor or trainee
        /// assessor. Otherwise the plan passes.
        /// </summary>
        public bool CDFValidateForPlan(Plan plan)
        {
            if (this.PlanWithAssessor(plan))
            {
                User u = this.WhosPlanWith(plan);
                return _customFormDataUtilService.ValidateForUser(plan, u);
            }

            return true;
        }

        /// <summary>
        /// Clears earlier errors, then, while the plan is with an assessor, requires both the
        /// custom form check and ValidatePlanForUpload to pass. A plan held by the learner can
        /// always be signed, while a null plan never can.
        /// </summary>
        public bool CanSignPlan(Plan plan)
        {
            if (plan != null)
            {
                bool isValid = true;

                _errorUtilService.ClearErrorMessages();
                _errorUtilService.ClearCDFErrorMessages();

                if (this.PlanWithAssessor(plan))
                {
                    User u = this.WhosPlanWith(plan);
                    isValid = _customFormDataUtilService.ValidateForUser(plan, u);
                    // ValidatePlanForUpload runs even after a failed form check, because &= does
                    // not short-circuit. The error list therefore collects both sets of problems,
                    // and a form failure still keeps isValid false.
                    isValid &= ValidatePlanForUpload(plan);
                }

                return isValid;
            }

            return false;
        }

        /// <summary>
        /// Returns true only when all of these hold: the user is an assessor, the plan is with an
        /// assessor, the publish option is PlanAssessor, and the plan is neither sync-ready nor
        /// signed by the assessor. A null plan falls back to LoadPlan(), which also resets the
        /// draft to a clean one.
        /// </summary>
        public bool CanEditPlanCDF(Plan plan)
        {
            bool showEditPlanCDF = false;

            if (plan == null)
            {
                plan = LoadPlan();
            }

            if (_appStateHolder.IsAssessorLoggedIn())
            {
                if (this.PlanWithAssessor(plan))
                {
                    if (_appStateHolder.SelectedPublishOption == PublishOption.PlanAssessor)
                    {
                        if (plan.SyncReady)
                        {
                            showEditPlanCDF = false;
                        }
                        else
                        {
                            showEditPlanCDF = plan.AssessorSignature == null;
                        }
                    }
                }
                else
                {
                    showEditPlanCDF = false;
                }
            }
            else if (_appStateHolder.IsLearnerLoggedIn())
            {
                showEditPlanCDF = false;
            }

            return showEditPlanCDF;
        }

        /// <summary>
        /// The argument is replaced by the draft's plan, so that plan is what gets deleted, and
        /// then the draft is cleared. Callers must have the target plan in the draft first.
        /// </summary>
        public void DeletePlan(Plan Plan)
        {
            Plan = _appStateHolder.PlanDraft.Plan;
            _planDataService.DeletePlan(Plan);
            ClearPlanDraft();
        }

        /// <summary>
        /// Resets every custom form selection held in app state, the IDs to 0 and the objects to
        /// null.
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
        /// Turns off pass-around and clears all three passed flags. PassedBackDisabled is left
        /// unchanged.
        /// </summary>
        public void ClearPassAround()
        {
            _appStateHolder.PlanCanPassAround = false;
            _appStateHolder.PassedBackToAssessor = false;
            _appStateHolder.PassedToLearner = false;
            _appStateHolder.PassedToEmployer = false;
        }

        /// <summary>
        /// For an assessor, it resets the three passed flags, then sets PlanCanPassAround to true
        /// once the assessor has signed. If the assessor has not signed, PlanCanPassAround keeps
        /// its previous value. For a learner, every pass-around flag is cleared and passing back is
        /// disabled. Returns the resulting PlanCanPassAround.
        /// </summary>
        public bool CheckSetPassAround(Plan Plan)
        {
            bool AssessorSigned = Plan.AssessorSignature != null;
            bool LearnerSigned = Plan.LearnerSignature != null;

            if (_appStateHolder.IsAssessorLoggedIn())
            {
                _appStateHolder.PassedToLearner = false;
                _appStateHolder.PassedToEmployer = false;
                _appStateHolder.PassedBackToAssessor = false;

                // Will now request by default the learner to sign whilst the assessor sits with the Plan
                if (AssessorSigned)
                {
                    _appStateHolder.PlanCanPassAround = AssessorSigned;
                }
                else if (AssessorSigned && _appStateHolder.PassedToLearner && LearnerSigned)
                {
                    _appStateHolder.PlanCanPassAround = true;
                }
                else if (AssessorSigned && LearnerSigned && _appStateHolder.PassedBackToAssessor)
                {
                    _appStateHolder.PlanCanPassAround = true;
                }
            }

            // Checked after the assessor block and using the Role directly, so for a learner these
            // values are the ones that remain.
            if (_appStateHolder.LoggedInUser.Role == RoleType.Learner)
            {
                _appStateHolder.PassedBackDisabled = true;
                _appStateHolder.PlanCanPassAround = false;
                _appStateHolder.PassedToLearner = false;
                _appStateHolder.PassedBackToAssessor = false;
                _appStateHolder.PassedToEmployer = false;
            }

            return _appStateHolder.PlanCanPassAround;
        }

        /// <summary>
        /// Reads the flag that CheckSetPassAround or PerformPassTo last set. The plan is only
        /// tested for null.
        /// </summary>
        public bool CanPassAround(Plan Plan)
        {
            if (Plan != null)
            {
                return _appStateHolder.PlanCanPassAround;
            }
            return false;
        }

        /// <summary>
        /// Decides who holds the plan from its two signatures. On an assessor's login, an unsigned
        /// plan stays with the assessor. Once the assessor has signed but the learner has not, it
        /// goes to the learner only when PassedToLearner is set. With both signed, the learner
        /// holds it. For any other login the learner holds it, and a null plan yields the logged-in
        /// user.
        /// </summary>
        public User WhosPlanWith(Plan Plan)
        {
            if (Plan != null)
            {
                bool AssessorSigned = Plan.AssessorSignature != null;
                bool LearnerSigned = Plan.LearnerSignature != null;

                if (_appStateHolder.IsAssessorLoggedIn())
                {
                    if (!AssessorSigned)
                    {
                        return _userDataService.GetUserById(Plan.AssessorID);
                    }
                    else if (!LearnerSigned)
                    {
                        if (_appStateHolder.PassedToLearner)
                        {
                            return _userDataService.GetUserById(Plan.LearnerID);
                        }
                        else
                        {
                            return _userDataService.GetUserById(Plan.AssessorID);
                        }
                    }
                    else
                    {
                        return _userDataService.GetUserById(Plan.LearnerID);
                    }
                }
                else
                {
                    return _userDataService.GetUserById(Plan.LearnerID);
                }
            }
            return _appStateHolder.LoggedInUser;
        }

        /// <summary>
        /// Only an assessor can edit, and only while the assessor has not signed the plan. Learners
        /// and null plans get false.
        /// </summary>
        public bool CanEditPlan(Plan Plan)
        {
            if (Plan != null)
            {
                bool AssessorSigned = Plan.AssessorSignature != null;

                if (_appStateHolder.IsAssessorLoggedIn() && !AssessorSigned)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Combines the holder check with CanEditPlan. A trainee assessor counts as an assessor
        /// here.
        /// </summary>
        public bool WithAssessorCanEdit(Plan plan)
        {
            var user = this.WhosPlanWith(plan);
            return (user.Role == RoleType.Assessor || user.Role == RoleType.TraineeAssessor) && CanEditPlan(plan);
        }

        public bool CanShowEmployer(Plan Plan)
        {
            return false;
        }

        /// <summary>
        /// True when WhosPlanWith returns an assessor or a trainee assessor.
        /// </summary>
        public bool PlanWithAssessor(Plan plan)
        {
            var u = WhosPlanWith(plan);
            return u.Role == RoleType.Assessor || u.Role == RoleType.TraineeAssessor;
        }

        /// <summary>
        /// True only when the holder's role is Learner.
        /// </summary>
        public bool PlanWithLearner(Plan plan)
        {
            var u = WhosPlanWith(plan);
            return u.Role == RoleType.Learner;
        }

        /// <summary>
        /// Moves the pass-around flags one step. On an assessor's login: assessor signed only means
        /// passed to the learner, both signed means passed back to the assessor, and no assessor
        /// signature changes nothing. For any other login, all passed flags are cleared, and once
        /// the learner has signed, pass-around is switched off and passing back is disabled.
        /// </summary>
        public void PerformPassTo(Plan Plan)
        {
            bool AssessorSigned = Plan.AssessorSignature != null;
            bool LearnerSigned = Plan.LearnerSignature != null;
            bool ShowEmployer = false;

            if (_appStateHolder.IsAssessorLoggedIn())
            {
                if (AssessorSigned && !LearnerSigned)
                {
                    _appStateHolder.PassedBackToAssessor = false;
                    _appStateHolder.PassedToLearner = true;
                    _appStateHolder.PassedToEmployer = false;
                }
                else if (AssessorSigned && LearnerSigned)
                {
                    if (CanShowEmployer(Plan))
                    {
                        if (ShowEmployer)
                        {
                            _appStateHolder.PassedBackToAssessor = true;
                            _appStateHolder.PassedToLearner = false;
                            _appStateHolder.PassedToEmployer = false;
                        }
                        else
                        {
                            _appStateHolder.PassedBackToAssessor = false;
                            _appStateHolder.PassedToLearner = false;
                            _appStateHolder.PassedToEmployer = true;
                        }
                    }
                    else
                    {
                        _appStateHolder.PassedBackToAssessor = true;
                        _appStateHolder.PassedToLearner = false;
                        _appStateHolder.PassedToEmployer = false;
                    }
                }
                else if (AssessorSigned && LearnerSigned && ShowEmployer)
                {
                    _appStateHolder.PassedBackToAssessor = true;
                    _appStateHolder.PassedToLearner = false;
                    _appStateHolder.PassedToEmployer = false;
                }
            }
            else
            {
                if (LearnerSigned)
                {
                    _appStateHolder.PlanCanPassAround = false;
                    _appStateHolder.PassedBackDisabled = true;
                }

                _appStateHolder.PassedBackToAssessor = false;
                _appStateHolder.PassedToEmployer = false;
                _appStateHolder.PassedToLearner = false;
            }
        }


        /// <summary>
        /// Returns a pair of show flag and action. For an assessor with pass-around off, the action
        /// is EDIT when the plan is sync-ready but unsigned by the assessor, and UNLOCK once the
        /// assessor has signed. For others, it is UNLOCK once the learner has signed. Example: an
        /// assessor with a signed plan that is not being passed round gets (true, "UNLOCK"). Any
        /// other case gives (false, "").
        /// </summary>
        public Tuple<bool, string> CanShowUnlockOrEdit(Plan Plan)
        {
            string action = "";
            bool showUnlockOrEdit = false;

            // Without a draft in app state the result is always (false, "").
            if (_appStateHolder != null && _appStateHolder.PlanDraft != null)
            {
                if (Plan == null)
                {
                    LoadPlan();
                }

                if (Plan != null)
                {
                    if (_appStateHolder.IsAssessorLoggedIn())
                    {
                        if (!CanPassAround(Plan))
                        {

                            // While the plan is being passed round, no action is offered to the
                            // assessor.
                            if (Plan.SyncReady && Plan.AssessorSignature == null)
                            {
                                action = "EDIT";
                                showUnlockOrEdit = true;
                            }
                            else if (Plan.AssessorSignature != null)
                            {
                                action = "UNLOCK";
                                showUnlockOrEdit = true;
                            }
                        }
                    }
                    else
                    {
                        if (Plan.LearnerSignature != null)
                        {
                            action = "UNLOCK";
                            showUnlockOrEdit = true;
                        }
                    }
                }
            }

            return new Tuple<bool, string>(showUnlockOrEdit, action);
        }

        /// <summary>
        /// Clearing SyncReady before SavePlan stores the plan as editable again.
        /// </summary>
        public Plan MakeEditableAndSavePlan(Plan Plan)
        {
            Plan.SyncReady = false;
            SavePlan(Plan);

            return Plan;
        }

        /// <summary>
        /// Sets SyncReady before SavePlan, which is what GetAllSyncReadyPlans and CanEditPlanCDF
        /// read.
        /// </summary>
        public Plan MakeSyncReadySavePlan(Plan Plan)
        {
            Plan.SyncReady = true;
            SavePlan(Plan);

            return Plan;
        }

        /// <summary>
        /// Records the unlock through the error service, clears the pass-around state, then removes
        /// signatures. An assessor wipes both signatures and all feedback, while any other user
        /// removes only their own feedback and the learner signature. The plan is then made
        /// editable and saved.
        /// </summary>
        public Plan UnlockAndSavePlan(Plan Plan)
        {
            if (Plan != null)
            {
                _errorUtilService.AddFeedbackErrorMessage("Unlock Plan", String.Format("Plan: {0}", Plan.MobileID));

                this.ClearPassAround();

                if (_appStateHolder.IsAssessorLoggedIn())
                {
                    // Clear out the Signatures and Messages etc
                    Plan.AssessorSignature = null;
                    Plan.AssessorSignedOn = null;
                    Plan.LearnerSignature = null;
                    Plan.LearnerSignedOn = null;
                    // With Feedbacks null, InsertUpdatePlan removes the plan's feedback links and
                    // re-links feedback only from plan.Messages, if any.
                    Plan.Feedbacks = null;
                }
                else
                {
                    // Clear out learners signature
                    // and feedback from the learner
                    Plan.Feedbacks.RemoveAll(
                        (Feedback f) =>
                        {
                            // Only feedback from the logged-in user is removed. On this path
                            // Feedbacks must be non-null, because RemoveAll is called on it
                            // directly.
                            return f.FromUserID == _appStateHolder.LoggedInUser.ID;
                        }
                    );
                    Plan.LearnerSignature = null;
                    Plan.LearnerSignedOn = null;
                }

                Plan.SyncReady = false;
                SavePlan(Plan);
            }

            return Plan;
        }

        /// <summary>
        /// For each evidence item, DeletePlanEvidenceLink is called with the evidence MobileID,
        /// then a link from that evidence to this plan is inserted.
        /// </summary>
        public void MoveEvidenceToPlan(Plan Plan, List<Evidence> evidences)
        {
            foreach (var evidence in evidences)
            {
                _planDataService.DeletePlanEvidenceLink(evidence.MobileID);
                _planDataService.InsertPlanEvidenceLink(evidence.MobileID, Plan.MobileID);
            }
        }

        /// <summary>
        /// The server returns a MobileID and ServerID pair for each uploaded child record, and each
        /// local row gets its server ID this way. A feedback MobileID with no local row is skipped;
        /// a visit MobileID with no local row fails on the null object. The plan's own ID is
        /// updated last.
        /// </summary>
        public bool UpdatePlanUploaded(PlanUploadResponse response)
        {
            if (response.Messages != null && response.Messages.Count > 0)
            {
                foreach (var messageResponse in response.Messages)
                {
                    Feedback msg = _feedbackDataService.GetFeedbackByMobileID(messageResponse.MobileID);
                    if (msg == null)
                    {
                        continue;
                    }
                    msg.ID = messageResponse.ServerID;
                    _feedbackDataService.InsertUpdateFeedback(msg);
                }
            }

            if (response.Tasks != null && response.Tasks.Count > 0)
            {
                foreach (var taskResponse in response.Tasks)
                {
                    // Each task pair is passed whole to UpdatePlanTask, which applies it.
                    _planTaskDataService.UpdatePlanTask(taskResponse);
                }
            }

            var customFormResponseData = response.CustomForm;

            if (response.CustomForm != null && response.CustomForm.FieldData != null && response.CustomForm.FieldData.Count > 0)
            {
                foreach (var fieldDataResponse in customFormResponseData.FieldData)
                {
                    // Form field data and field items are updated by MobileID to their server IDs,
                    // one call per pair.
                    _customFormDataDataService.UpdateFieldDataId(fieldDataResponse.MobileID, fieldDataResponse.ServerID);
                }
            }

            if (response.CustomForm != null && response.CustomForm.FieldItems != null && response.CustomForm.FieldItems.Count > 0)
            {
                foreach (var fieldItemResponse in customFormResponseData.FieldItems)
                {
                    _customFormDataDataService.UpdateFieldItemId(fieldItemResponse.MobileID, fieldItemResponse.ServerID);
                }
            }

            if (response.Visit != null)
            {
                Visit visit = _visitDataService.GetVisitByMobileID(response.Visit.MobileID);
                visit.ID = response.Visit.ServerID;
                _visitDataService.InsertUpdateVisit(visit);
            }

            _planDataService.UpdatePlanID(response.MobileID, response.ServerID);

            return true;
        }

        /// <summary>
        /// Adds one error message for each problem it finds and returns false when the error
        /// service then reports any error. It does not clear earlier errors itself, which is why
        /// CanSignPlan clears them first. The checks cover the visit dates against the local clock,
        /// the face-to-face location, and every stored task of the plan.
        /// </summary>
        public bool ValidatePlanForUpload(Plan plan)
        {
            // Compared with local DateTime.Now, the same clock CreatePlanVisit used to build the
            // visit dates.
            if (plan.Visit != null && plan.Visit.DateTo != null && plan.Visit.DateTo < System.DateTime.Now)
            {
                _errorUtilService.AddErrorMessage("End date in the past", "");
            }

            if (plan.Visit != null && plan.Visit.DateFrom != null && plan.Visit.DateFrom < System.DateTime.Now)
            {
                _errorUtilService.AddErrorMessage("Start date in the past", "");
            }

            // A start later than the end is an error, while equal start and end pass.
            if (plan.Visit != null && plan.Visit.DateTo != null && plan.Visit.DateFrom != null && plan.Visit.DateFrom > plan.Visit.DateTo)
            {
                _errorUtilService.AddErrorMessage("Start date after end date on next planned visit", "");
            }

            if (plan.Visit != null && plan.Visit.VisitTypeID == VisitType.FACE_TO_FACE)
            {
                if (String.IsNullOrEmpty(plan.Visit.Location) || String.IsNullOrEmpty(plan.Visit.Location))
                {
                    _errorUtilService.AddErrorMessage("Face to face location empty on next planned visit", "");
                }
            }

            // When this organisation setting is on, every assessment task must link at least one
            // criterion, unit, unit object, element or element object.
            var assessmentCriteriaRequired = _organisationUtilService.GetOrganisationSettingFlag("AssessmentCriteriaRequired");

            // Tasks are read from storage by plan MobileID, not from the plan object, so unsaved
            // task edits are not checked.
            var tasks = _planTaskDataService.GetAllPlanTasksByPlanMobileID(plan.MobileID);
            foreach (var task in tasks)
            {
                if (task == null)
                {
                    continue;
                }

                // Only a start after the due date is flagged. Equal dates pass, and a task missing
                // either date is not checked.
                if (task.StartOn != null && task.DueOn != null && task.StartOn > task.DueOn)
                {
                    _errorUtilService.AddErrorMessage("Start date after due date on task", "");
                }

                // Both assessment task types go through the same checks. Every other task type
                // only needs a description.
                if (task.Type == PlanTaskType.OldAssessment || task.Type == PlanTaskType.NewAssessment)
                {
                    // A written-question assessment needs a form ID other than 0.
                    if (task.AssessmentType == AssessmentType.WrittenQuestion && task.WrittenQuestionFormID == 0)
                    {
                        _errorUtilService.AddErrorMessage("Invalid written question form for assessment type on task", "");
                    }

                    if (String.IsNullOrEmpty(task.Description) || String.IsNullOrWhiteSpace(task.Description))
                    {
                        _errorUtilService.AddErrorMessage("Learner instructions required on task", "");
                    }

                    if (task.AssessmentType == AssessmentType.NONE)
                    {
                        _errorUtilService.AddErrorMessage("Missing assessment type", "");
                    }

                    if (task.MethodID == 0)
                    {
                        _errorUtilService.AddErrorMessage("No Method on assessment task", "");
                    }

                    if (assessmentCriteriaRequired)
                    {
                        // Example: 2 criteria and 1 unit give 3, which passes. All five lists null
                        // or empty give 0, which adds an error.
                        int objectQty = 0;
                        if (task.Criteria != null && task.Criteria.Count > 0) objectQty += task.Criteria.Count;
                        if (task.Units != null && task.Units.Count > 0) objectQty += task.Units.Count;
                        if (task.UnitObjects != null && task.UnitObjects.Count > 0) objectQty += task.UnitObjects.Count;
                        if (task.Elements != null && task.Elements.Count > 0) objectQty += task.Elements.Count;
                        if (task.ElementObjects != null && task.ElementObjects.Count > 0) objectQty += task.ElementObjects.Count;

                        if (objectQty == 0)
                        {
                            _errorUtilService.AddErrorMessage("No outcome/criteria on assessment task", "");
                        }
                    }

                }
                else if (String.IsNullOrEmpty(task.Description) || String.IsNullOrWhiteSpace(task.Description))
                {
                    _errorUtilService.AddErrorMessage("Missing details of planned activity on task", "");
                }
            }

            // Returns false when the error service reports any error, including errors recorded
            // before this call.
            return !_errorUtilService.DidError();
        }

        /// <summary>
        /// Main Save Method - will insert new or update existing based on ID's
        /// </summary>
        /// <param name="plan"></param>
        /// <returns></returns>
        public Plan InsertUpdatePlan(Plan plan)
        {
            Console.WriteLine(String.Format("InsertUpdatePlan -- START -- Plan: {0}, Tasks: {1}", plan?.MobileID, plan?.PlanTasks?.Count));
            // Exceptions inside are caught and written to the console, and the plan is returned
            // either way, so callers get no signal that a step failed.
            try
            {
                // Firstly, save the Plan in the database
                _planDataService.InsertUpdatePlan(plan);

                Console.WriteLine(String.Format("InsertUpdatePlan: {0}", plan.MobileID));

                // Get Learner and Assessor Name and Save
                if (plan.AssessorID > 0)
                {
                    User assessor = _userDataService.GetUserById(plan.AssessorID);
                    if (assessor != null && (String.IsNullOrEmpty(plan.AssessorName) || String.IsNullOrWhiteSpace(plan.AssessorName)))
                    {
                        plan.AssessorName = assessor.FullName;
                    }
                }

                if (plan.LearnerID > 0)
                {
                    User learner = _userDataService.GetUserById(plan.LearnerID);
                    if (learner != null && (String.IsNullOrEmpty(plan.LearnerName) || String.IsNullOrWhiteSpace(plan.LearnerName)))
                    {
                        plan.LearnerName = learner.FullName;
                    }
                }

                 // Evidences
                _planDataService.DeletePlanEvidenceLink(plan.MobileID);

                // Evidence links are rebuilt from scratch: the plan's evidence links were removed
                // just above. An attachment dropped from the list loses its link, and a null list
                // leaves the plan with none.
                List<Evidence> evidences = plan.Attachments;
                if (evidences != null && evidences.Count > 0)
                {
                    foreach (Evidence evidence in evidences)
                    {
                        // Evidence with no owner and no file path is given the plan's learner as
                        // its owner before it is saved.
                        if (evidence.UserID == 0 && evidence.FullPath == null)
                        {
                            evidence.UserID = plan.LearnerID;
                        }
                        _evidenceDataService.InsertUpdateEvidence(evidence);
                        _planDataService.InsertPlanEvidenceLink(evidence.MobileID, plan.MobileID);
                    }
                }

                // Save the Feedback directly to the db
                _planDataService.DeletePlanFeedbackLink(plan.MobileID);
                // Feedback objects take priority. The Messages ID list is only used when Feedbacks
                // is null or empty, and in both cases the old feedback links were removed first.
                if (plan.Feedbacks != null && plan.Feedbacks.Count > 0)
                {
                    Console.WriteLine(String.Format("plan.Feedbacks: {0}", plan.Feedbacks.Count));
                    if (plan.Feedbacks != null && plan.Feedbacks.Count > 0)
                    {
                        foreach (Feedback feedback in plan.Feedbacks)
                        {
                            _planDataService.InsertPlanFeedback(plan.MobileID, feedback);
                        }
                    }
                }
                else if (plan.Messages != null && plan.Messages.Count > 0)
                {
                    Console.WriteLine(String.Format("plan.Messages: {0}", plan.Messages.Count));
                    foreach (int msgId in plan.Messages)
                    {
                        Feedback feedback = _feedbackDataService.GetFeedbackByID(msgId);
                        if (feedback != null)
                        {
                            _planDataService.InsertPlanFeedback(plan.MobileID, feedback);
                        }
                    }
                }

                // Tasks holds task IDs looked up one by one, while PlanTasks below holds whole
                // task objects. Both kinds are re-pointed at this plan and saved, a plan can carry
                // both, and IDs that find no task are skipped.
                if (plan.Tasks != null && plan.Tasks.Count > 0)
                {
                    Console.WriteLine(String.Format("InsertUpdatePlan: Tasks: {0}", plan?.Tasks?.Count));
                    // This is the PlanTask Mobile ID's
                    foreach (int taskMobileID in plan.Tasks)
                    {
                        PlanTask task = this._planTaskDataService.GetPlanTaskByID(taskMobileID);
                        Console.WriteLine(String.Format("TaskId: {0}, {1} - {2}", taskMobileID, task?.MobileID, task?.MobileID));

                        if (task != null)
                        {
                            task.PlanMobileID = plan.MobileID;
                            this._planTaskDataService.InsertUpdatePlanTask(task);
                        }
                    }
                }

                if (plan.PlanTasks != null && plan.PlanTasks.Count > 0)
                {
                    Console.WriteLine("Save PlanTask Objects");
                    // This is an Entire PlanTask Object
                    foreach (PlanTask task in plan.PlanTasks)
                    {
                        Console.WriteLine(String.Format("TaskMobileId: {0}, PlanMobileId: {1}", task?.MobileID, task?.PlanMobileID));

                        if (task != null)
                        {
                            task.PlanMobileID = plan.MobileID;
                            this._planTaskDataService.InsertUpdatePlanTask(task);
                        }
                    }
                }

                // Form IDs and form data are saved only when present. Nothing in this method
                // removes form data that was saved earlier.
                if (plan.Forms != null && plan.Forms.Count > 0)
                {
                    _customFormDataDataService.InsertPlanCustomFormIDs(plan.MobileID, plan.Forms);
                }

                if (plan.CustomFormData != null && plan.CustomFormData.Count > 0)
                {
                    _customFormDataDataService.ParseFormDataForPlan(plan.MobileID, plan.CustomFormData);
                }

                Console.WriteLine(String.Format("InsertUpdatePlan - END - Plan: {0}", plan?.MobileID));


            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            return plan;
        }

        /// <summary>
        /// Creates feedback through the feedback service and links it to the plan by MobileID
        /// straight away. No loaded Plan object is changed, so its Feedbacks list will not show it
        /// until the plan is reloaded.
        /// </summary>
        public Feedback CreateBlankFeedback(int planMobileId, int fromUser, int toUser, string subject, string message)
        {
            Feedback feedback = _feedbackDataService.CreateBlankFeedback(fromUser, toUser, subject, message);
            _planDataService.InsertPlanFeedback(planMobileId, feedback);
            return feedback;
        }

        /// <summary>
        /// Returns the first feedback in the plan whose sender matches userId, or null when there
        /// is none or the plan has no feedback.
        /// </summary>
        public Feedback FindFeedbackForUser(Plan plan, int userId)
        {
            if (plan != null && plan.Feedbacks != null && plan.Feedbacks.Count > 0)
            {
                foreach (var feedback in plan.Feedbacks)
                {
                    if (feedback.FromUserID == userId)
                    {
                        return feedback;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Loads the plan row and rebuilds its children from storage. Tasks is cleared in favour of
        /// PlanTasks, evidence is attached, and Feedbacks and Messages are rebuilt together from
        /// the feedback links, so Messages lists the MobileID of each feedback kept. Returns null
        /// when no row matches.
        /// </summary>
        public Plan GetPlanByMobileID(int mobileId)
        {
            Plan Plan = this._planDataService.GetPlanByMobileID(mobileId);

            if (Plan != null)
            {
                // With Tasks null, a later InsertUpdatePlan skips the task ID list and saves only
                // the PlanTasks objects loaded on the next line.
                Plan.Tasks = null;
                Plan.PlanTasks = _planTaskDataService.GetAllPlanTasksByPlanMobileID(Plan.MobileID);
                Console.WriteLine(String.Format("GetPlanByMobileID: {0}, {1}", Plan.MobileID, Plan.PlanTasks.Count));

                Plan.Attachments = _evidenceDataService.GetEvidenceForPlan(Plan.MobileID);

                List<PlanFeedback> linkFeedback = this._planDataService.GetFeedbackLinksForPlan(Plan.MobileID);
                Plan.Feedbacks = new List<Feedback>();
                Plan.Messages = new List<int>();
                foreach (PlanFeedback link in linkFeedback)
                {
                    Feedback feedback = this._feedbackDataService.GetFeedbackByMobileID(link.FeedbackMobileID);
                    if (feedback != null)
                    {
                        feedback.FeedbackEvidence = _planDataService.GetFeedbackLinkForPlan(feedback.MobileID);
                        if (feedback.FeedbackEvidence != null)
                        {
                            feedback.Evidence = _evidenceDataService.GetEvidenceByMobileIDExcludeTrashed(feedback.FeedbackEvidence.EvidenceMobileID);
                            // When the linked evidence is missing or trashed, the whole evidence
                            // link is dropped from the feedback, not only its Evidence object.
                            if (feedback.Evidence == null)
                            {
                                feedback.FeedbackEvidence = null;
                            }
                        }
                        Plan.Feedbacks.Add(feedback);
                        // Messages is filled with feedback MobileIDs in the same order as
                        // Feedbacks, and only for feedback that was found.
                        Plan.Messages.Add(feedback.MobileID);
                    }
                }
            }
            return Plan;
        }
    }
}
