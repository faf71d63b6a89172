/*
 * Keeps assessments on the device and moves them to and from the server, with the open draft held
 * in the shared app-state holder. Local work (create, load, save, unlock, sign checks, evidence
 * links) goes through the data services, and each save replaces the app-state draft. Downloading
 * is a callback chain: feedback pages are fetched and stored by following each page's next link,
 * and then assessments are fetched and joined to the stored feedback. Uploading runs on a new
 * thread as a chain of event callbacks: the assessment record, then criteria evidence, assessment
 * evidence and feedback evidence, then FinishSync, which reports the result or moves a batch on to
 * its next assessment. The chain keeps its progress in instance fields, so two uploads at once on
 * one instance would share that state.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Meldaro.Api.Responses;
using Meldaro.Api.Services;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;

namespace Meldaro.Services.Util
{
    /// <summary>
    /// Every callback chain in this class subscribes its handlers just before the API call and
    /// unsubscribes them in both the success and error callbacks. Without that, handlers would pile
    /// up and each later run would fire once for every earlier subscription.
    /// </summary>
    public class AssessmentUtilService : IAssessmentUtilService
    {
        private readonly IFeedbackDataService _feedbackDataService;

        private readonly IAssessmentDataService _assessmentDataService;

        private readonly IAssessmentTemplateDataService _assessmentTemplateDataService;

        private readonly IEvidenceDataService _evidenceDataService;

        private readonly IEvidenceUtilService _evidenceUtilService;

        private readonly IAssessmentApiService _assessmentApiService;

        private readonly IAppStateHolder _appStateHolder;

        private readonly IUserDataService _userDataService;

        private readonly IMethodDataService _methodDataService;

        private readonly IUtilService _utilService;

        private readonly IErrorUtilService _errorUtilService;

        private readonly ISettingDataService _settingDataService;

        private readonly IOrganisationUtilService _organisationUtilService;

        /// <summary>
        /// User whose feedback and assessments are downloaded. SyncAssessmentsDown(int) sets it,
        /// and the parameterless SyncAssessmentsDown reads it.
        /// </summary>
        private int UserId;
        /// <summary>
        /// Range value copied from app state when a download starts and passed again with every
        /// feedback page request.
        /// </summary>
        private int RangeEnd;
        /// <summary>
        /// Assessment being uploaded now. Every upload stage after the record itself reads its
        /// MobileID and server ID from here.
        /// </summary>
        private Assessment Assessment;
        /// <summary>
        /// Batch queue. The head is the assessment being uploaded, and it is removed when that
        /// assessment finishes, whether it succeeded or failed.
        /// </summary>
        private List<Assessment> Assessments;
        /// <summary>
        /// Size of the batch when it started, used as the divisor for the batch progress
        /// percentage.
        /// </summary>
        private int AssessmentsCount;
        /// <summary>
        /// Queues of evidence groups for the current assessment. The head is the group being
        /// uploaded, and it is removed when its callback arrives.
        /// </summary>
        private List<AssessmentFeedbackEvidence> AssessmentFeedbackEvidences;
        private List<AssessmentCriteriaEvidence> AssessmentCriteriaEvidences;
        /// <summary>
        /// Head of the matching queue, kept so its evidence list and its feedback ID or rule ID can
        /// be read when the upload call is made.
        /// </summary>
        private AssessmentFeedbackEvidence AssessmentFeedbackEvidence;
        private AssessmentCriteriaEvidence AssessmentCriteriaEvidence;
        /// <summary>
        /// Chooses how FinishSync reports: true sends the result into the batch queue callbacks,
        /// false raises the single-assessment events.
        /// </summary>
        private bool UploadingMultiple;

        /// <summary>
        /// Events the UI listens to. The success and error events for uploads are raised with null
        /// arguments, and the details stay in the error service.
        /// </summary>
        public event EventHandler<EventArgs> OnUtilSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUtilSyncError;
        public event EventHandler<EventArgs> OnUtilSyncAssessmentUpSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUtilSyncAssessmentUpError;
        public event EventHandler<int> OnUtilSyncAssessmentUpProgress;
        public event EventHandler<string> OnUtilSyncAssessmentUpProgressString;
        public event EventHandler<EventArgs> OnUtilSyncAssessmentsUpSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUtilSyncAssessmentsUpError;
        public event EventHandler<int> OnUtilSyncAssessmentsUpProgress;
        public event EventHandler<string> OnUtilSyncAssessmentsUpProgressString;
        public event EventHandler<int> OnUtilSyncAssessmentEvidenceProgress;
        public event EventHandler<int> OnUtilSyncAssessmentCriteriaEvidenceProgress;
        public event EventHandler<int> OnUtilSyncAssessmentFeedbackEvidenceProgress;
        public event EventHandler<string> OnUtilSyncAssessmentEvidenceProgressString;
        public event EventHandler<string> OnUtilSyncAssessmentCriteriaEvidenceProgressString;
        public event EventHandler<string> OnUtilSyncAssessmentFeedbackEvidenceProgressString;

        /// <summary>
        /// All dependencies come in through the constructor. Constructing the service also resets
        /// the shared app-state draft, so an open draft in the holder is dropped.
        /// </summary>
        public AssessmentUtilService(IAssessmentDataService assessmentDataService,
            IAssessmentTemplateDataService assessmentTemplateDataService, IAssessmentApiService assessmentApiService,
            IEvidenceDataService evidenceDataService, IFeedbackDataService feedbackDataService,
            IAppStateHolder appStateHolder, IUserDataService userDataService, IMethodDataService methodDataService,
            IEvidenceUtilService evidenceUtilService, IUtilService utilService, IErrorUtilService errorUtilService, ISettingDataService settingDataService, IOrganisationUtilService organisationUtilService)
        {
            _feedbackDataService = feedbackDataService;
            _assessmentApiService = assessmentApiService;
            _assessmentDataService = assessmentDataService;
            _assessmentTemplateDataService = assessmentTemplateDataService;
            _evidenceDataService = evidenceDataService;
            _userDataService = userDataService;
            _appStateHolder = appStateHolder;
            _methodDataService = methodDataService;
            _evidenceUtilService = evidenceUtilService;
            _utilService = utilService;
            _errorUtilService = errorUtilService;
            _settingDataService = settingDataService;
            _organisationUtilService = organisationUtilService;

            // Replaces the app-state draft with an empty one, so GetAssessmentDraft returns null
            // until something is loaded or created.
            ClearAssessmentDraft();
        }

        #region Sync Assessments Down

        /// <summary>
        /// Starts a download for one user. Feedback is downloaded first so that the assessments
        /// fetched afterwards can be joined to feedback already in the local store.
        /// </summary>
        public void SyncAssessmentsDown(int userID)
        {
            UserId = userID;
            RangeEnd = _appStateHolder.AssessmentRange;
            
            // Unsubscribed again on the last page and on error, so paging can run through many
            // calls on one subscription without the handlers being added twice.
            _assessmentApiService.OnSyncFeedbackSuccess += SyncAssessmentFeedbackDownSuccessFuncCallback;
            _assessmentApiService.OnSyncFeedbackError += SyncAssessmentFeedbackDownErrorFuncCallback;
            // Relative URL of the first feedback page. Later pages use the relative form of the
            // server's next link.
            var url = "assessment/search/Feedback/1/10";
            SyncAssessmentFeedbackDown(url, UserId, RangeEnd);
        }

        private void SyncAssessmentFeedbackDown(string url, int userId, int rangeEnd){
            _assessmentApiService.SyncAssessmentFeedbackDown(url, userId, rangeEnd);
        }

        /// <summary>
        /// Handles one page of feedback. It stores the page, then requests the next page or, when
        /// there are no pages left, hands over to the assessment download. A null result is treated
        /// as the end of the feedback.
        /// </summary>
        private void SyncAssessmentFeedbackDownSuccessFuncCallback(object sender, FeedbackLink feedbackLink){
            if (feedbackLink != null)
            {
                List<Feedback> feedbacks = feedbackLink.Feedback;
                LinkHeader linkHeader = feedbackLink.LinkHeader;
                if ((feedbacks != null) && (feedbacks.Count > 0))
                {
                    foreach (var feedback in feedbacks)
                    {
                        // Each feedback item is inserted or updated by itself, so a page fetched a
                        // second time updates the rows instead of adding copies.
                        _feedbackDataService.InsertUpdateFeedback(feedback);
                    }

                }

                // A non-empty next link means another page exists. An empty one ends the feedback
                // stage.
                if (!string.IsNullOrEmpty(linkHeader.NextLink))
                {
                    var server = Configuration.Utils.ServerUtil.GetServer(_appStateHolder.SelectedServer);
                    var serverUrl = server.BaseUrl + server.Mobile;
                    // Removes the base-plus-mobile prefix of the selected server without regard to
                    // case, so the API service gets a relative path like the first URL. For
                    // example, if the prefix is P and the next link is P +
                    // "assessment/search/Feedback/2/10", the request uses
                    // "assessment/search/Feedback/2/10".
                    string url = linkHeader.NextLink.Replace(serverUrl, "", System.StringComparison.CurrentCultureIgnoreCase);
                    SyncAssessmentFeedbackDown(url, UserId, RangeEnd);
                }
                else
                {
                    // Unsubscribed before SyncAssessmentsDown, so a later download subscribes only
                    // once.
                    _assessmentApiService.OnSyncFeedbackSuccess -= SyncAssessmentFeedbackDownSuccessFuncCallback;
                    _assessmentApiService.OnSyncFeedbackError -= SyncAssessmentFeedbackDownErrorFuncCallback;

                    SyncAssessmentsDown();
                }
            }
            else
            {
                // A null page follows the same ending path as the last page. Any feedback stored
                // so far is kept.
                _assessmentApiService.OnSyncFeedbackSuccess -= SyncAssessmentFeedbackDownSuccessFuncCallback;
                _assessmentApiService.OnSyncFeedbackError -= SyncAssessmentFeedbackDownErrorFuncCallback;

                SyncAssessmentsDown();
            }
        }

        /// <summary>
        /// A feedback failure is recorded and then the assessment download still runs, so the
        /// assessments arrive even without fresh feedback.
        /// </summary>
        private void SyncAssessmentFeedbackDownErrorFuncCallback(object sender, ErrorEventArgs e)
        {
            System.Console.WriteLine(e.Message);
            _errorUtilService.AddErrorMessage(sender, e, "ErrorSyncAssessmentFeedbackDownFailed");
            _assessmentApiService.OnSyncFeedbackSuccess -= SyncAssessmentFeedbackDownSuccessFuncCallback;
            _assessmentApiService.OnSyncFeedbackError -= SyncAssessmentFeedbackDownErrorFuncCallback;
           SyncAssessmentsDown();
        }

        /// <summary>
        /// Downloads the assessments for the UserId field. When called directly and not through
        /// SyncAssessmentsDown(int), it uses whichever user was stored last, which is 0 on a new
        /// instance.
        /// </summary>
        public void SyncAssessmentsDown()
        {
            int rangeEnd = _appStateHolder.AssessmentRange;
            _assessmentApiService.OnSyncAssessmentSuccess += SyncAssessmentDownSuccessFuncCallback;
            _assessmentApiService.OnSyncAssessmentError += SyncAssessmentDownErrorFuncCallback;
            _assessmentApiService.SyncAssessmentDown(UserId, rangeEnd);
        }

        /// <summary>
        /// Stores the downloaded assessments and raises OnUtilSyncSuccess. That event is raised
        /// even when the list is null.
        /// </summary>
        private void SyncAssessmentDownSuccessFuncCallback(object sender, List<Assessment> assessments)
        {
            if (assessments != null)
            {
                foreach (var assessment in assessments)
                {
                    // The server sends only feedback IDs. Each ID is looked up in the local store
                    // filled by the feedback stage, and the found objects are attached before the
                    // assessment is saved.
                    if (assessment.FeedbackIDs != null)
                    {
                        assessment.Feedbacks = new List<Feedback>();
                        foreach (var feedbackID in assessment.FeedbackIDs)
                        {
                            var feedback = _feedbackDataService.GetFeedbackByID(feedbackID);
                            assessment.Feedbacks.Add(feedback);
                        }
                    }

                    // Insert or update, so an assessment that is already on the device is
                    // overwritten by the server copy.
                    _assessmentDataService.InsertUpdateAssessment(assessment);
                }
            }

            // Raised before the handlers are removed. A listener that starts another download from
            // this event adds new subscriptions before these are removed.
            OnUtilSyncSuccess?.Invoke(this, null);

            _assessmentApiService.OnSyncAssessmentSuccess -= SyncAssessmentDownSuccessFuncCallback;
            _assessmentApiService.OnSyncAssessmentError -= SyncAssessmentDownErrorFuncCallback;
        }

        /// <summary>
        /// Records the failure under an assessment-download key, raises OnUtilSyncError with the
        /// original arguments, and ends the chain.
        /// </summary>
        private void SyncAssessmentDownErrorFuncCallback(object sender, ErrorEventArgs e)
        {
            _errorUtilService.AddAssessmentErrorMessage(sender, e, "ErrorSyncAssessmentsDown");

            OnUtilSyncError?.Invoke(this, e);
            
            _assessmentApiService.OnSyncAssessmentSuccess -= SyncAssessmentDownSuccessFuncCallback;
            _assessmentApiService.OnSyncAssessmentError -= SyncAssessmentDownErrorFuncCallback;
        }
        #endregion

        /// <summary>
        /// These four are direct pass-throughs to the data service. Filtering by the target user
        /// and the viewing user happens there.
        /// </summary>
        public List<Assessment> GetAllAssessments(User forUser, User currentUser) { return _assessmentDataService.GetAllAssessments(forUser, currentUser); }
        public List<Assessment> GetAllPendingAssessments(User forUser, User currentUser) { return _assessmentDataService.GetAllPendingAssessments(forUser, currentUser); }
        public List<Assessment> GetAllUpcomingAssessments(User forUser, User currentUser) { return _assessmentDataService.GetAllUpcomingAssessments(forUser, currentUser); }
        public List<Assessment> GetAllSyncReadyAssessments(User forUser, User currentUser) { return _assessmentDataService.GetAllSyncReadyAssessments(forUser, currentUser); }

        /// <summary>
        /// Builds a new assessment for the logged-in user's context, saves it, and makes it the
        /// dirty app-state draft. When a template is selected, its title, method, type, criteria
        /// and feedback are applied and the assessment is saved again.
        /// </summary>
        public Assessment CreateAssessment()
        {

            AssessmentTemplate assessmentTemplate = null;

            // A template ID of 0 or less means no template, and the assessment keeps the default
            // values below.
            int assessmentTemplateId = _appStateHolder.AssessmentTemplateID;
            if (assessmentTemplateId > 0)
            {
                assessmentTemplate = _assessmentTemplateDataService.GetAssessmentTemplateById(assessmentTemplateId);
            }

            var forUser = (User)null;
            var currentUser = (User)null;
            int status = 0, author = 0;

            // An assessor or trainee creates the assessment for a learner: the learner chosen on
            // the dashboard picker, or else the selected learner. The status and author are taken
            // from the assessor.
            if (_appStateHolder.IsAssessorLoggedIn())
            {
                currentUser = _appStateHolder.LoggedInUser;
                if (_appStateHolder.FromAssessorDashboard)
                {
                    forUser = _appStateHolder.SelectedLearnerFromPicker;
                }
                else
                {
                    forUser = _appStateHolder.SelectedLearner;
                }

                status = (int)currentUser.Role;
                author = currentUser.ID;
            }

            // A learner creates the assessment for themselves. The assessor becomes an in-memory
            // user built from the learner's default assessor ID, and the status and author are
            // taken from the learner.
            if (_appStateHolder.LoggedInUser.Role == Meldaro.Enums.RoleType.Learner)
            {
                forUser = _appStateHolder.LoggedInUser;
                // This user is never loaded or saved. Only its ID is used, as AssessorID and
                // ReportAssessorID.
                currentUser = new User { ID = forUser.DefaultAssessorID, Role = Meldaro.Enums.RoleType.Assessor };
                status = (int)forUser.Role;
                author = forUser.ID;
            }

            var createdOn = DateTime.UtcNow;
            var deadline = DateTime.UtcNow.AddDays(7);
            // Default title made from the current UTC time. The template title or the blank-title
            // setting can replace it.
            var title = "Draft assessment (" + DateTime.UtcNow.ToString() + ")";
            var assessmentType = Meldaro.Enums.AssessmentType.Holistic;

            // Two organisation flags are read here: one for a blank title and one for HTML
            // editing, which is copied onto the assessment.
            var useTitleBlank = _organisationUtilService.GetOrganisationSettingFlag("AssessmentTitleBlankOnCreate");
            
            var useHtmlEditor = _organisationUtilService.GetOrganisationSettingFlag("UseHtmlEditor");

            if (useTitleBlank)
            {
                title = "";
            }

            if (!_organisationUtilService.GetOrganisationSettingFlag("AssessmentEvidencePerCriteria"))
            {
                assessmentType = Meldaro.Enums.AssessmentType.Holistic;
            }
            
            var primaryMethodSetting = _settingDataService.GetSetting("SupportMethod");

            // Method 0, no criteria and visit type 1 are starting values. A template can set the
            // method and criteria, and the assessment is saved again afterwards.
            var assessment = new Assessment()
            {
                Title = title,
                CreatedOn = createdOn,
                LearnerID = forUser.ID,
                AssessorID = currentUser.ID,
                ReportAssessorID = currentUser.ID,
                AuthorID = author,
                MethodID = 0,
                Status = status,
                Deadline = deadline,
                AssessmentType = assessmentType,
                SecondaryMethods = null,
                SupportMethods = null,
                Attachments = null,
                Criteria = null,
                FormID = null,
                VisitType = 1,
                TemplateID = null,
                UseHtmlEditor = useHtmlEditor,
                IsOffTheJob = false
            };

            // Fills in the employer from the learner's default when the new assessment has none.
            // This needs a learner with an ID above 0.
            if ((assessment.EmployerID == 0) && (forUser != null) && (forUser.ID > 0))
            {
                assessment.EmployerID = forUser.DefaultEmployerID;
            }

            // First save. The template criteria below copy assessment.MobileID, and they read it
            // after this save.
            _assessmentDataService.InsertUpdateAssessment(assessment);


            // Template values replace the defaults on the same object. They reach the database
            // only through the second save.
            if (assessmentTemplate != null)
            {
                #region Set Template Items

                //Set title
                assessment.Title = assessmentTemplate.AssessmentTitle;
                //Set method
                assessment.MethodID = assessmentTemplate.MethodID;
                //Set assessment type
                assessment.AssessmentType = (Meldaro.Enums.AssessmentType)assessmentTemplate.EvidenceType;
                //Set criterias and evidence - if template has criteria
                if (assessmentTemplate.Criteria != null && assessmentTemplate.Criteria.Count > 0)
                {
                    // One criteria entry is made for each template criteria entry, linked to the
                    // assessment by MobileID and carrying the rule ID and evidence.
                    assessment.Criteria = new List<AssessmentCriteria>();
                    foreach (AssessmentTemplateCriteria item in assessmentTemplate.Criteria)
                    {
                        var criteria = new AssessmentCriteria
                        {
                            AssessmentMobileID = assessment.MobileID,
                            RuleID = item.RuleID,
                            Evidence = item.Evidence
                        };
                        assessment.Criteria.Add(criteria);
                    }
                }

                //Set feedback
                var feedback = new Feedback
                {
                    FromUserID = assessment.AssessorID,
                    ToUserID = assessment.LearnerID,
                    Text = assessmentTemplate.Feedback,
                    Subject = assessmentTemplate.Feedback,
                    SentOn = createdOn,
                };
                // Replaces any feedback list with a single entry from the assessor to the learner,
                // using the template's feedback text as both text and subject.
                assessment.Feedbacks = new List<Feedback>();
                assessment.Feedbacks.Add(feedback);

                #endregion
            }

            // Second save, which stores the template values. Without a template it saves the same
            // values again.
            _assessmentDataService.InsertUpdateAssessment(assessment);

            // Update current app state
            _appStateHolder.AssessmentDraft = new AssessmentDraft { Assessment = assessment, Dirty = true, ReadOnly = false };
            return assessment;
        }

        /// <summary>
        /// Starting an assessment only saves it. This also makes it the dirty app-state draft.
        /// </summary>
        public Assessment StartAssessment(Assessment assessment)
        {
            SaveAssessment(assessment);
            return assessment;
        }

        /// <summary>
        /// Reverses signing: it clears the pass-around flags, all three signatures and sign dates,
        /// all feedback, and sync readiness, then saves. Null is returned unchanged and nothing is
        /// saved.
        /// </summary>
        public Assessment UnlockAndSaveAssessment(Assessment assessment)
        {
            if (assessment != null)
            {
                // Pass-around flags depend on the signatures, so they are reset together with
                // them.
                ClearPassAround();
                assessment.AssessorSignature = null;
                assessment.AssessorSignedOn = null;
                assessment.LearnerSignature = null;
                assessment.LearnerSignedOn = null;
                assessment.EmployerSignature = null;
                assessment.EmployerSignedOn = null;
                assessment.AssessorFeedback = null;
                assessment.LearnerFeedback = null;
                assessment.EmployerFeedback = null;
                assessment.Feedbacks = null;
                // An unlocked assessment goes back to the editable, not-ready state before it is
                // saved.
                assessment.SyncReady = false;
                SaveAssessment(assessment);
            }

            return assessment;
        }

        /// <summary>
        /// Reloads each assessment from the database by MobileID and returns the fresh copies in
        /// the same order. Each load replaces the app-state draft, so the last one loaded becomes
        /// the draft.
        /// </summary>
        public List<Assessment> LoadAllAssessments(List<Assessment> assessments)
        {
            var assessmentList = new List<Assessment>();
            foreach (var improvement in assessments)
            {
                assessmentList.Add(LoadAssessment(improvement.MobileID));
            }

            return assessmentList;
        }

        /// <summary>
        /// Loads an assessment and makes it the clean, not dirty, app-state draft. A positive
        /// mobileId loads that record. 0 reloads the current draft's record. With neither, the
        /// draft becomes null.
        /// </summary>
        public Assessment LoadAssessment(int mobileId = 0)
        {
            Assessment assessment = null;

            // Fetch assessment from database
            if (mobileId > 0)
            {
                // For example, LoadAssessment(12) reads the record with MobileID 12 whatever draft
                // is open.
                assessment = _assessmentDataService.GetAssessmentByMobileID(mobileId);
            }
            else if (_appStateHolder.AssessmentDraft != null && _appStateHolder.AssessmentDraft.Assessment != null)
            {
                // Reading the record again throws away unsaved changes on the in-memory draft
                // object.
                assessment = _assessmentDataService.GetAssessmentByMobileID(_appStateHolder.AssessmentDraft.Assessment.MobileID);
            }

            // Update current app state
            _appStateHolder.AssessmentDraft = new AssessmentDraft { Assessment = assessment, Dirty = false, ReadOnly = false };

            return assessment;
        }

        /// <summary>
        /// Saves the assessment and makes it the dirty, editable app-state draft. A null argument
        /// skips the save but still sets the draft's Assessment to null.
        /// </summary>
        public Assessment SaveAssessment(Assessment assessment = null)
        {
            if (assessment != null)
            {
                //Set primary method
                _appStateHolder.PrimaryMethod = _methodDataService.GetPrimaryMethodByID(assessment.MethodID);


                // An assessment with no employer gets its learner's default employer. This runs
                // only when a learner ID above 0 is set, and the learner is loaded by that ID.
                if (assessment.EmployerID == 0)
                {
                    if (assessment.LearnerID > 0)
                    {
                        var learner = _userDataService.GetUserById(assessment.LearnerID);
                        assessment.EmployerID = learner.DefaultEmployerID;
                    }
                }

                // The employer is filled before the write, so the stored record includes it.
                _assessmentDataService.InsertUpdateAssessment(assessment);
            }

            // Update current app state with saved data
            _appStateHolder.AssessmentDraft = new AssessmentDraft { Assessment = assessment, Dirty = true, ReadOnly = false };

            return assessment;
        }

        /// <summary>
        /// Deletes the assessment held in the app-state draft from the database, then resets the
        /// draft to empty.
        /// </summary>
        public void DeleteDraftAssessment(Assessment assessment)
        {
            assessment = _appStateHolder.AssessmentDraft.Assessment;
            _assessmentDataService.DeleteAssessment(assessment);
            ClearAssessmentDraft();
        }

        /// <summary>
        /// The draft object is replaced and not set to null, so code reading
        /// AssessmentDraft.Assessment gets null instead of an exception.
        /// </summary>
        public void ClearAssessmentDraft()
        {
            _appStateHolder.AssessmentDraft = new AssessmentDraft { Assessment = null, Dirty = false };
        }

        /// <summary>
        /// Returns the in-memory draft assessment without reading the database again.
        /// </summary>
        public Assessment GetAssessmentDraft()
        {
            return _appStateHolder.AssessmentDraft.Assessment;
        }

        /// <summary>
        /// Decides whether a user may sign. Criteria rules come first, then the role: assessors,
        /// trainee assessors and employers may sign, learners may sign when the learner-time rule
        /// holds, and a null user or any other role may not.
        /// </summary>
        public bool CanSignAssessment(User user, Assessment assessment)
        {
            if (user != null)
            {
                //Some methods don't need criteria
                if (_methodDataService.GetPrimaryMethodByID(assessment.MethodID).MethodCategory != Enums.MethodCategory.WrittenQuestions)
                {
                    // For methods other than written questions, the AssessmentCriteriaRequired
                    // flag blocks signing when the criteria list exists but is empty. A null
                    // criteria list does not block signing.
                    if ((_organisationUtilService.GetOrganisationSettingFlag("AssessmentCriteriaRequired")) && assessment.Criteria != null && (assessment.Criteria.Count <= 0))
                    {
                        return false;
                    }
                }

                // Assessors and trainee assessors pass once the criteria check has passed.
                if (user.Role == Enums.RoleType.Assessor || user.Role == Enums.RoleType.TraineeAssessor)
                {
                    return true;
                }

                if (user.Role == Enums.RoleType.Learner)
                {
                    // With the LearnerAssessmentTime flag set, a learner whose LearnerTime is 0 or
                    // less cannot sign. For example, LearnerTime 0 gives false and LearnerTime 30
                    // gives true.
                    if ((_organisationUtilService.GetOrganisationSettingFlag("LearnerAssessmentTime")) && assessment.LearnerTime <= 0)
                    {
                        return false;
                    }
                    return true;
                }
                if (user.Role == Enums.RoleType.Employer)
                {
                    return true;
                }
            }
            // Reached for a null user and for roles not listed above.
            return false;
        }

        /// <summary>
        /// An assessment is editable until the logged-in side has signed it: the assessor's
        /// signature for assessors, the learner's signature for learners. Any other role gets
        /// false.
        /// </summary>
        public bool CanEditAssessment(Assessment assessment)
        {
            var result = false;
            if (assessment == null)
            {
                // A null argument means the current draft, reloaded from the database. That also
                // resets the draft to clean.
                assessment = LoadAssessment();
            }

            if (_appStateHolder.IsAssessorLoggedIn())
            {
                result = (assessment.AssessorSignature == null);
            }
            else if (_appStateHolder.LoggedInUser.Role == Enums.RoleType.Learner)
            {
                result = (assessment.LearnerSignature == null);
            }

            return result;
        }

        /// <summary>
        /// Uploads one assessment on a new thread. Events are raised from that thread or from the
        /// API callbacks, not from the caller's thread.
        /// </summary>
        public void SyncAssessmentUp(Assessment assessment)
        {
            new Thread(() =>
            {
                _errorUtilService.ClearErrorMessages();
                // Set before the chain starts so FinishSync raises the single-assessment events
                // and does not touch the batch queue.
                UploadingMultiple = false;
                SyncSingleAssessmentup(assessment);
            }).Start();
        }

        /// <summary>
        /// Uploads a list one assessment at a time on a new thread. The list itself becomes the
        /// queue, so the caller's list is emptied as assessments finish.
        /// </summary>
        public void SyncAssessmentsUp(List<Assessment> assessments)
        {
            new Thread(() =>
            {
                _errorUtilService.ClearErrorMessages();
                // Keeps the list so the finish callbacks can remove the head and start the next
                // assessment.
                Assessments = assessments;
                // Original size, kept for the percentage. For example, 4 means each finished
                // assessment adds 25 to the progress.
                AssessmentsCount = assessments.Count;
                UploadingMultiple = true;
                SyncAssessmentsLoop();
            }).Start();
        }
        /// <summary>
        /// Starts the upload of the assessment at the head of the queue.
        /// </summary>
        private void SyncAssessmentsLoop()
        {
            // Reads the head without removing it. Removal happens in the finish callbacks. For
            // example, with AssessmentsCount 4 and 3 assessments still queued, the progress sent
            // is (4 - 3) * 100 / 4 = 25.
            var thisAssessment = Assessments[0];
            if (thisAssessment != null)
            {
                // The batch's progress is the share of its assessments already done, in percent.
                OnUtilSyncAssessmentsUpProgress?.Invoke(this, (AssessmentsCount - Assessments.Count) * 100 / AssessmentsCount);
                OnUtilSyncAssessmentsUpProgressString?.Invoke(this, thisAssessment.MobileID.ToString());
            }
            SyncSingleAssessmentup(thisAssessment);
        }
        /// <summary>
        /// Called when an assessment finished without a recorded assessment error. It drops that
        /// assessment from the queue, starts the next one, or ends the batch.
        /// </summary>
        private bool SyncAssessmentsUpSuccessCallback()
        {
            if (Assessments.Count > 0)
            {
                Assessments.RemoveAt(0);
            }

            if (Assessments.Count > 0)
            {
                SyncAssessmentsLoop();
            }
            else
            {
                // At the end of the batch, the error service decides the event:
                // OnUtilSyncAssessmentsUpError if it reports an error from the run, otherwise
                // OnUtilSyncAssessmentsUpSuccess.
                if (_errorUtilService.DidError())
                {
                    OnUtilSyncAssessmentsUpError?.Invoke(this, null);
                }
                else
                {
                    OnUtilSyncAssessmentsUpSuccess?.Invoke(this, null);
                }
            }
            return true;
        }
        /// <summary>
        /// Called when an assessment finished with an error. It drops that assessment and goes on
        /// with the rest, so one failure does not stop the batch. If it was the last one, the batch
        /// error event is raised.
        /// </summary>
        private bool SyncAssessmentsUpErrorCallback()
        {
            if (Assessments.Count > 0)
            {
                Assessments.RemoveAt(0);
            }

            if (Assessments.Count > 0)
            {
                SyncAssessmentsLoop();
            }
            else
            {
                OnUtilSyncAssessmentsUpError?.Invoke(this, null);
            }

            return false;
        }

        /// <summary>
        /// Starts the stage chain for one assessment: the record, then criteria evidence,
        /// assessment evidence, feedback evidence, then FinishSync. A null assessment goes straight
        /// to FinishSync.
        /// </summary>
        private void SyncSingleAssessmentup(Assessment assessment)
        {
            // Only the per-assessment errors are cleared here, so AssessmentDidError in FinishSync
            // covers this assessment alone. The batch-wide errors keep building up.
            _errorUtilService.ClearAssessmentErrorMessages();

            Assessment = assessment;
            // Stored in the field because the later stages run in callbacks that get no assessment
            // argument.
            if (Assessment != null)
            {
                _assessmentApiService.OnSyncAssessmentUpSuccess += SyncAssessmentUpSuccessFuncCallback;
                _assessmentApiService.OnSyncAssessmentUpError += SyncAssessmentUpErrorFuncCallback;


                // Resets the single-assessment progress to 0 and shows the title before the upload
                // request is sent.
                OnUtilSyncAssessmentUpProgress?.Invoke(this, 0);
                OnUtilSyncAssessmentUpProgressString?.Invoke(this, Assessment.Title);
                _assessmentApiService.SyncAssessmentUp(assessment);
            }
            else
            {
                // Going to FinishSync keeps the batch moving when a queue entry is null.
                FinishSync();
            }
        }
        /// <summary>
        /// Handles the server reply for the assessment record. It stores the server ID and any
        /// remapped feedback IDs locally, then starts the evidence stages. A null reply skips the
        /// updates, but the evidence stages still run.
        /// </summary>
        private void SyncAssessmentUpSuccessFuncCallback(object sender, JsonResponseObject responseObj)
        {
            if (responseObj != null)
            {
                _utilService.OutputObjectToConsole(responseObj);
                var updatedAssessment = responseObj.Deserialize<AssessmentResponse>();
                // The server ID is copied to the assessment here, and the evidence stages send it
                // with their uploads.
                Assessment.ID = updatedAssessment.ServerID;
                if ((updatedAssessment.Feedback != null) && (updatedAssessment.Feedback.Count > 0))
                {
                    // The reply's feedback entries are passed to the feedback service to update
                    // the stored IDs, and the assessment's feedback list is then read again from
                    // the database so the in-memory list has the updated values.
                    _feedbackDataService.UpdateFeedbackIDs(updatedAssessment.Feedback);
                    Assessment.Feedbacks = _assessmentDataService.FetchFeedback(Assessment.MobileID);
                }

                // Saves the server ID locally. This also makes the assessment the dirty app-state
                // draft.
                SaveAssessment(Assessment);

                _utilService.OutputObjectToConsole(Assessment);
            }

            // The API handlers are removed in SyncAssessmentUpFinished before the next stage
            // starts.
            SyncAssessmentUpFinished();
        }
        /// <summary>
        /// If the record upload fails, the evidence stages are skipped. The failure is recorded and
        /// FinishSync reports it as an error.
        /// </summary>
        private void SyncAssessmentUpErrorFuncCallback(object sender, ErrorEventArgs e)
        {
            _assessmentApiService.OnSyncAssessmentUpSuccess -= SyncAssessmentUpSuccessFuncCallback;
            _assessmentApiService.OnSyncAssessmentUpError -= SyncAssessmentUpErrorFuncCallback;
            _errorUtilService.AddAssessmentErrorMessage(sender, e, "ErrorSyncAssessmentUpFailed");
            FinishSync();
        }
        /// <summary>
        /// Ends the record stage by removing its handlers and starting the criteria evidence stage.
        /// </summary>
        private void SyncAssessmentUpFinished()
        {
            _assessmentApiService.OnSyncAssessmentUpSuccess -= SyncAssessmentUpSuccessFuncCallback;
            _assessmentApiService.OnSyncAssessmentUpError -= SyncAssessmentUpErrorFuncCallback;

            SyncAssessmentCriteriaEvidence();

        }

        /// <summary>
        /// Loads the criteria evidence groups for the current assessment into the queue. With no
        /// groups, the chain goes on to the assessment evidence stage.
        /// </summary>
        private void SyncAssessmentCriteriaEvidence()
        {
            AssessmentCriteriaEvidences = _assessmentDataService.GetAssessmentCriteriaEvidenceByAssessmentMobileID(Assessment.MobileID);
            if (AssessmentCriteriaEvidences != null && AssessmentCriteriaEvidences.Count > 0)
            {
                SyncAssessmentCriteriaEvidenceLoop();
            }
            else
            {
                SyncAssessmentCriteriaEvidenceFinished();
            }
        }
        /// <summary>
        /// Uploads the evidence of the group at the head of the queue. The callbacks remove the
        /// head and either call this method again or move on.
        /// </summary>
        private void SyncAssessmentCriteriaEvidenceLoop()
        {
            // A missing server ID is sent as 0.
            int assessmentID = Assessment.ID ?? 0;
            AssessmentCriteriaEvidence = AssessmentCriteriaEvidences[0];
            if (AssessmentCriteriaEvidence != null)
            {
                OnUtilSyncAssessmentCriteriaEvidenceProgress?.Invoke(this, 0);
                OnUtilSyncAssessmentCriteriaEvidenceProgressString?.Invoke(this, null);
            }
            //Sync Criteria Evidence if there is evidence to sync for this criteria
            //otherwise move to the next criteria
            if (AssessmentCriteriaEvidence.Evidences.Count > 0)
            {
                // Subscribed separately for each group and removed in both callbacks, so each
                // group gets exactly one set of handlers.
                _evidenceUtilService.OnUtilCriteriaSyncSuccess += SyncAssessmentCriteriaEvidenceSuccessCallback;
                _evidenceUtilService.OnUtilCriteriaSyncError += SyncAssessmentCriteriaEvidenceErrorCallback;
                _evidenceUtilService.OnUtilCriteriaSyncProgress += SyncAssessmentCriteriaEvidenceProgressCallback;

                OnUtilSyncAssessmentUpProgressString?.Invoke(this, string.Format("Criteria evidence ({0}, left:{1})", assessmentID, AssessmentCriteriaEvidence.Evidences.Count));
                // The group's rule ID tells the evidence service which criteria the files belong
                // to.
                _evidenceUtilService.UploadAssessmentCriteriaEvidences(AssessmentCriteriaEvidence.Evidences, assessmentID, AssessmentCriteriaEvidence.RuleId);
            }
            else
            {
                SyncAssessmentCriteriaEvidenceFinished();
            }
        }
        /// <summary>
        /// Progress values below 0 are dropped and not passed on to listeners.
        /// </summary>
        private void SyncAssessmentCriteriaEvidenceProgressCallback(object sender, int progress)
        {
            if (progress > -1)
            {
                OnUtilSyncAssessmentCriteriaEvidenceProgress?.Invoke(this, progress);
            }
        }
        /// <summary>
        /// Removes the finished group and goes on to the next one, or to the assessment evidence
        /// stage when the queue is empty.
        /// </summary>
        private void SyncAssessmentCriteriaEvidenceSuccessCallback(object sender, EventArgs e)
        {
            _evidenceUtilService.OnUtilCriteriaSyncSuccess -= SyncAssessmentCriteriaEvidenceSuccessCallback;
            _evidenceUtilService.OnUtilCriteriaSyncError -= SyncAssessmentCriteriaEvidenceErrorCallback;
            _evidenceUtilService.OnUtilCriteriaSyncProgress -= SyncAssessmentCriteriaEvidenceProgressCallback;
            
            if (AssessmentCriteriaEvidences.Count > 0)
            {
                AssessmentCriteriaEvidences.RemoveAt(0);
            }

            if (AssessmentCriteriaEvidences.Count > 0)
            {
                SyncAssessmentCriteriaEvidenceLoop();
            }
            else
            {
                SyncAssessmentCriteriaEvidenceFinished();
            }
        }
        /// <summary>
        /// Records the failure and drops the group. The remaining groups still upload.
        /// </summary>
        private void SyncAssessmentCriteriaEvidenceErrorCallback(object sender, ErrorEventArgs e)
        {
            _evidenceUtilService.OnUtilCriteriaSyncSuccess -= SyncAssessmentCriteriaEvidenceSuccessCallback;
            _evidenceUtilService.OnUtilCriteriaSyncError -= SyncAssessmentCriteriaEvidenceErrorCallback;
            _evidenceUtilService.OnUtilCriteriaSyncProgress -= SyncAssessmentCriteriaEvidenceProgressCallback;
            
            _errorUtilService.AddAssessmentErrorMessage(sender, e, "ErrorSyncAssessmentUpCriteriaEvidenceFailed");
            if (AssessmentCriteriaEvidences.Count > 0)
            {
                AssessmentCriteriaEvidences.RemoveAt(0);
            }

            // A failure on the last criterion ends the chain at FinishSync, which reports the
            // recorded error as the single assessment's or the batch's error event. The later
            // evidence stages do not run.
            if (AssessmentCriteriaEvidences.Count > 0)
            {
                SyncAssessmentCriteriaEvidenceLoop();
            }
            else
            {
                FinishSync();
            }
        }
        /// <summary>
        /// Moves from the criteria evidence stage to the assessment evidence stage.
        /// </summary>
        private void SyncAssessmentCriteriaEvidenceFinished()
        {
            SyncAssessmentEvidence();
        }




        /// <summary>
        /// Uploads the evidence attached to the assessment itself in one call.
        /// </summary>
        private void SyncAssessmentEvidence()
        {
            int assessmentID = Assessment.ID ?? 0;
            var evidences = _assessmentDataService.GetAssessmentEvidence(Assessment.MobileID);
            // Runs only when evidence exists and the assessment has a server ID above 0. Otherwise
            // the stage is skipped and the chain goes on to feedback evidence.
            if (evidences != null && evidences.Count > 0 && assessmentID > 0)
            {
                _evidenceUtilService.OnUtilAssessmentEvidenceSyncSuccess += SyncAssessmentEvidenceSuccessCallback;
                _evidenceUtilService.OnUtilAssessmentEvidenceSyncError += SyncAssessmentEvidenceErrorCallback;
                _evidenceUtilService.OnUtilAssessmentEvidenceSyncProgress += SyncAssessmentEvidenceProgressCallback;

                OnUtilSyncAssessmentUpProgressString?.Invoke(this, string.Format("Syncing assessment evidence ({0})", assessmentID));
                _evidenceUtilService.UploadAssessmentEvidences(evidences, assessmentID);
            }
            else
            {
                SyncAssessmentEvidenceFinished();
            }
        }
        /// <summary>
        /// Passes on progress values of 0 or more, both as a number and as text.
        /// </summary>
        private void SyncAssessmentEvidenceProgressCallback(object sender, int progress)
        {
            if (progress > -1)
            {
                OnUtilSyncAssessmentEvidenceProgress?.Invoke(this, progress);
                OnUtilSyncAssessmentEvidenceProgressString?.Invoke(this, progress.ToString());
            }
        }
        /// <summary>
        /// Removes the handlers and goes on to the feedback evidence stage.
        /// </summary>
        private void SyncAssessmentEvidenceSuccessCallback(object sender, EventArgs e)
        {
            _evidenceUtilService.OnUtilAssessmentEvidenceSyncSuccess -= SyncAssessmentEvidenceSuccessCallback;
            _evidenceUtilService.OnUtilAssessmentEvidenceSyncError -= SyncAssessmentEvidenceErrorCallback;
            _evidenceUtilService.OnUtilAssessmentEvidenceSyncProgress -= SyncAssessmentEvidenceProgressCallback;

            SyncAssessmentEvidenceFinished();
        }
        /// <summary>
        /// An assessment evidence failure is recorded, but the chain still goes on to feedback
        /// evidence. FinishSync then reports the error.
        /// </summary>
        private void SyncAssessmentEvidenceErrorCallback(object sender, ErrorEventArgs e)
        {
            _evidenceUtilService.OnUtilAssessmentEvidenceSyncSuccess -= SyncAssessmentEvidenceSuccessCallback;
            _evidenceUtilService.OnUtilAssessmentEvidenceSyncError -= SyncAssessmentEvidenceErrorCallback;
            _evidenceUtilService.OnUtilAssessmentEvidenceSyncProgress -= SyncAssessmentEvidenceProgressCallback;

            _errorUtilService.AddAssessmentErrorMessage(sender, e, "ErrorSyncAssessmentUpEvidenceFailed");
            SyncAssessmentEvidenceFinished();
        }

        private void SyncAssessmentEvidenceFinished()
        {
            SyncAssessmentFeedbackEvidence();
        }


        /// <summary>
        /// Loads the feedback evidence groups for the current assessment into the queue. With no
        /// groups, the chain goes straight to FinishSync.
        /// </summary>
        private void SyncAssessmentFeedbackEvidence()
        {
            // Each group pairs a feedback entry with its evidence list.
            AssessmentFeedbackEvidences = _assessmentDataService.GetAssessmentFeedbackEvidence(Assessment.MobileID);
            if (AssessmentFeedbackEvidences != null && AssessmentFeedbackEvidences.Count > 0)
            {
                SyncAssessmentFeedbackEvidenceLoop();
            }
            else
            {
                SyncAssessmentFeedbackEvidenceFinished();
            }
        }
        /// <summary>
        /// Uploads the evidence of the feedback group at the head of the queue. It works the same
        /// way as the criteria evidence loop.
        /// </summary>
        private void SyncAssessmentFeedbackEvidenceLoop()
        {
            int assessmentID = Assessment.ID ?? 0;
            AssessmentFeedbackEvidence = AssessmentFeedbackEvidences[0];
            if (AssessmentFeedbackEvidence != null)
            {
                OnUtilSyncAssessmentFeedbackEvidenceProgress?.Invoke(this, 0);
                OnUtilSyncAssessmentFeedbackEvidenceProgressString?.Invoke(this, null);
            }
            //Sync Feedback Evidence if there is evidence to sync for this feedback
            //otherwise move to the next feedback
            if (AssessmentFeedbackEvidence.Evidence.Count > 0)
            {
                _evidenceUtilService.OnUtilFeedbackSyncSuccess += SyncAssessmentFeedbackEvidenceSuccessCallback;
                _evidenceUtilService.OnUtilFeedbackSyncError += SyncAssessmentFeedbackEvidenceErrorCallback;
                _evidenceUtilService.OnUtilFeedbackSyncProgress += SyncAssessmentFeedbackEvidenceProgressCallback;

                OnUtilSyncAssessmentUpProgressString?.Invoke(this, string.Format("Feedback evidence ({0}, left:{1})", assessmentID, AssessmentFeedbackEvidence.Evidence.Count));
                // The feedback's own ID is sent with the files so the server can attach them to
                // that feedback.
                _evidenceUtilService.UploadAssessmentFeedbackEvidences(AssessmentFeedbackEvidence.Evidence, assessmentID, AssessmentFeedbackEvidence.Feedback.ID);
            }
            else
            {
                SyncAssessmentFeedbackEvidenceFinished();
            }
        }
        /// <summary>
        /// Progress values below 0 are dropped and not passed on to listeners.
        /// </summary>
        private void SyncAssessmentFeedbackEvidenceProgressCallback(object sender, int progress)
        {
            if (progress > -1)
            {
                OnUtilSyncAssessmentFeedbackEvidenceProgress?.Invoke(this, progress);
            }
        }
        /// <summary>
        /// Removes the finished group and goes on to the next one, or to FinishSync when the queue
        /// is empty.
        /// </summary>
        private void SyncAssessmentFeedbackEvidenceSuccessCallback(object sender, EventArgs e)
        {
            _evidenceUtilService.OnUtilFeedbackSyncSuccess -= SyncAssessmentFeedbackEvidenceSuccessCallback;
            _evidenceUtilService.OnUtilFeedbackSyncError -= SyncAssessmentFeedbackEvidenceErrorCallback;
            _evidenceUtilService.OnUtilFeedbackSyncProgress -= SyncAssessmentFeedbackEvidenceProgressCallback;

            if (AssessmentFeedbackEvidences.Count > 0)
            {
                AssessmentFeedbackEvidences.RemoveAt(0);
            }

            if (AssessmentFeedbackEvidences.Count > 0)
            {
                SyncAssessmentFeedbackEvidenceLoop();
            }
            else
            {
                SyncAssessmentFeedbackEvidenceFinished();
            }
        }
        /// <summary>
        /// Records the failure and drops the group. The remaining feedback groups still upload.
        /// </summary>
        private void SyncAssessmentFeedbackEvidenceErrorCallback(object sender, ErrorEventArgs e)
        {
            _evidenceUtilService.OnUtilFeedbackSyncSuccess -= SyncAssessmentFeedbackEvidenceSuccessCallback;
            _evidenceUtilService.OnUtilFeedbackSyncError -= SyncAssessmentFeedbackEvidenceErrorCallback;
            _evidenceUtilService.OnUtilFeedbackSyncProgress -= SyncAssessmentFeedbackEvidenceProgressCallback;

            _errorUtilService.AddAssessmentErrorMessage(sender, e, "ErrorSyncAssessmentUpFeedbackEvidenceFailed");
            if (AssessmentFeedbackEvidences.Count > 0)
            {
                AssessmentFeedbackEvidences.RemoveAt(0);
            }

            if (AssessmentFeedbackEvidences.Count > 0)
            {
                SyncAssessmentFeedbackEvidenceLoop();
            }
            else
            {
                // Even after a failure on the last group, the chain ends at FinishSync, and the
                // recorded error makes it report failure.
                SyncAssessmentFeedbackEvidenceFinished();
            }
        }
        private void SyncAssessmentFeedbackEvidenceFinished()
        {
            FinishSync();
        }





        /// <summary>
        /// Ends the upload of one assessment. If no per-assessment error was recorded, it moves the
        /// local record to the trash and reports success. Otherwise it reports failure and keeps
        /// the record. Either result goes to the batch queue or to the single-assessment events.
        /// </summary>
        private void FinishSync()
        {
            OnUtilSyncAssessmentUpProgressString?.Invoke(this, string.Format("Assessment finished ({0})", Assessment?.ID));
            // The flag was set by whichever of SyncAssessmentUp or SyncAssessmentsUp started the
            // thread.
            if (UploadingMultiple)
            {
                // Checks only this assessment's errors, since they were cleared when this
                // assessment started.
                if (_errorUtilService.AssessmentDidError())
                {
                    SyncAssessmentsUpErrorCallback();
                }
                else
                {
                    if(Assessment != null)
                    {
                        // Only assessments uploaded without errors are trashed, so a failed one
                        // stays on the device and can be uploaded again.
                        _assessmentDataService.TrashAssessment(Assessment);
                    }
                    SyncAssessmentsUpSuccessCallback();
                }
                
            }
            else
            {
                // In single mode, OnUtilSyncAssessmentUpError is raised with null arguments, and
                // the details stay in the error service.
                if (_errorUtilService.AssessmentDidError())
                {
                    OnUtilSyncAssessmentUpError?.Invoke(this, null);
                }
                else
                {
                    if (Assessment != null)
                    {
                        _assessmentDataService.TrashAssessment(Assessment);
                    }
                    OnUtilSyncAssessmentUpSuccess?.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// Decides which action button to show. It returns (true, "UNLOCK") when the logged-in side
        /// has signed, (true, "EDIT") when the assessment is sync-ready and unsigned, and (false,
        /// "NOTSET") otherwise, including when there is no draft.
        /// </summary>
        public Tuple<bool, string> CanShowUnlockOrEdit(Assessment assessment)
        {
            var type = "NOTSET";
            var show = false;

            if ((_appStateHolder != null) && (_appStateHolder.AssessmentDraft != null))
            {

                // A null argument means the current draft, reloaded from the database. That also
                // resets the draft to clean.
                if (assessment == null)
                {
                    assessment = LoadAssessment();
                }

                if (assessment != null)
                {
                    // Assessors check their own signature. Every other role takes the learner's
                    // branch below and checks the learner's signature.
                    if (_appStateHolder.IsAssessorLoggedIn())
                    {
                        if (assessment.AssessorSignature != null)
                        {
                            type = "UNLOCK";
                            show = true;
                        }
                        else if (assessment.SyncReady)
                        {
                            type = "EDIT";
                            show = true;
                        }
                    }
                    else
                    {
                        if (assessment.LearnerSignature != null)
                        {
                            type = "UNLOCK";
                            show = true;
                        }
                        else if (assessment.SyncReady)
                        {
                            type = "EDIT";
                            show = true;
                        }
                    }
                }
            }

            // For example, an assessor viewing an assessment with an assessor signature gets
            // (true, "UNLOCK") even if it is also sync-ready, because the signature is checked
            // first.
            var tuple = new Tuple<bool, string>(show, type);
            return tuple;
        }

        /// <summary>
        /// Clears sync readiness and saves, so the assessment is left out of the sync-ready list
        /// until it is marked again.
        /// </summary>
        public Assessment MakeEditableAndSaveAssessment(Assessment assessment)
        {
            assessment.SyncReady = false;
            SaveAssessment(assessment);
            return assessment;
        }

        /// <summary>
        /// Marks the assessment ready for upload and saves it, which also makes it the dirty draft.
        /// </summary>
        public Assessment MakeSyncReadySaveAssessment(Assessment assessment)
        {
            assessment.SyncReady = true;
            SaveAssessment(assessment);
            return assessment;
        }

        /// <summary>
        /// Links each evidence item to this assessment. Its existing assessment links are removed
        /// first, by the evidence's MobileID, and then the new link is inserted.
        /// </summary>
        public void MoveEvidenceToAssessment(Assessment assessment, List<Evidence> evidences)
        {
            foreach (var evidence in evidences)
            {
                _assessmentDataService.RemoveAssessmentEvidenceLinks(evidence.MobileID);
                _assessmentDataService.InsertAssessmentEvidence(evidence.MobileID, assessment.MobileID);
            }
        }

        /// <summary>
        /// The same as MoveEvidenceToAssessment but for criteria: the old criteria links are
        /// removed, then a link to this criteria entry's MobileID is inserted.
        /// </summary>
        public void MoveEvidenceToAssessmentCriteria(AssessmentCriteria criteria, List<Evidence> evidences)
        {
            foreach (var evidence in evidences)
            {
                _assessmentDataService.RemoveAssessmentCriteriaEvidenceLinks(evidence.MobileID);
                _assessmentDataService.InsertAssessmentCriteriaEvidence(evidence.MobileID, criteria.MobileID);
            }
        }

        /// <summary>
        /// Both kinds of link are removed before the evidence row itself is deleted.
        /// </summary>
        public void DeleteEvidenceAndLinks(int evidenceMobileId)
        {
            _assessmentDataService.RemoveAssessmentCriteriaEvidenceLinks(evidenceMobileId);
            _assessmentDataService.RemoveAssessmentEvidenceLinks(evidenceMobileId);
            _evidenceDataService.DeleteByMobileId(evidenceMobileId);
        }

        public List<Evidence> GetEvidenceForAssessmentAttachments(int assessmentMobileId)
        {
            var result = new List<Evidence>();
            return result;
        }

        public List<Evidence> GetEvidenceForAssessmentCriteriaEvidence(int assessmentMobileId)
        {
            var result = new List<Evidence>();
            return result;
        }

        /// <summary>
        /// Resets all four pass-around flags in app state. UnlockAndSaveAssessment calls this with
        /// the signature reset.
        /// </summary>
        public void ClearPassAround()
        {
            _appStateHolder.PassedBackDisabled = false;
            _appStateHolder.PassedBackToAssessor = false;
            _appStateHolder.PassedToLearner = false;
            _appStateHolder.PassedToEmployer = false;
        }
        /// <summary>
        /// Sets and returns the pass-back lock from the logged-in side's signature. When the lock
        /// is off, the pass flags are also cleared, so a new session starts with the assessment
        /// held by no one.
        /// </summary>
        public bool CheckSetPassAround(Assessment assessment)
        {
            var assessorSigned = (assessment.AssessorSignature != null);
            var learnerSigned = (assessment.LearnerSignature != null);
            var employerSigned = (assessment.EmployerSignature != null);


            // Assessors and trainee assessors are locked once they have signed. Every other role
            // is locked once the learner has signed.
            if ((_appStateHolder.LoggedInUser.Role == Enums.RoleType.Assessor) || (_appStateHolder.LoggedInUser.Role == Enums.RoleType.TraineeAssessor))
            {
                _appStateHolder.PassedBackDisabled = assessorSigned;
            }
            else
            {
                _appStateHolder.PassedBackDisabled = learnerSigned;
            }


            // With the lock off, any leftover pass state is cleared.
            if (!_appStateHolder.PassedBackDisabled)
            {
                _appStateHolder.PassedBackToAssessor = false;
                _appStateHolder.PassedToLearner = false;
                _appStateHolder.PassedToEmployer = false;
                _appStateHolder.PassedBackToAssessor = false;
            }

            return _appStateHolder.PassedBackDisabled;
        }
        /// <summary>
        /// The opposite of the PassedBackDisabled lock set by CheckSetPassAround or PerformPassTo.
        /// </summary>
        public bool CanPassAround(Assessment assessment)
        {
            if (_appStateHolder.PassedBackDisabled)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Returns the user who currently holds the assessment, worked out from the three
        /// signatures, the method's employer setting and the pass flags. The non-assessor path also
        /// changes app state.
        /// </summary>
        public User WhosAssessmentWith(Assessment assessment)
        {
            var assessorSigned = (assessment.AssessorSignature != null);
            var learnerSigned = (assessment.LearnerSignature != null);
            var employerSigned = (assessment.EmployerSignature != null);
            // True when the primary method is set up to take an employer step.
            var employerWorksForMethod = _methodDataService.GetPrimaryMethodSettings(assessment.MethodID, Enums.MethodSetting.EmployerMethod);
            var employerHasBeenSet = (assessment.EmployerID > 0);

            // An assessor holds it until they sign. After signing it is with the learner only
            // while PassedToLearner is set. After both have signed it is with the employer only
            // when the method uses one, the employer ID is above 0, the employer has not signed
            // and PassedToEmployer is set. In every other case it is with the assessor.
            if (_appStateHolder.IsAssessorLoggedIn())
            {
                if (!assessorSigned)
                {
                    return _userDataService.GetUserById(assessment.AssessorID);
                }
                else if (assessorSigned && !learnerSigned)
                {
                    // For example, assessor signed, learner unsigned and PassedToLearner false
                    // gives the assessor. The same with PassedToLearner true gives the learner.
                    if (_appStateHolder.PassedToLearner)
                    {
                        return _userDataService.GetUserById(assessment.LearnerID);
                    }
                    else
                    {
                        return _userDataService.GetUserById(assessment.AssessorID);
                    }
                }
                else if (assessorSigned && learnerSigned && employerWorksForMethod && employerHasBeenSet && !employerSigned && _appStateHolder.PassedToEmployer)
                {
                    return _userDataService.GetUserById(assessment.EmployerID);
                }
                else
                {
                    return _userDataService.GetUserById(assessment.AssessorID);
                }
            }
            else
            {
                // On a non-assessor device the assessment is with the learner, and the flag is set
                // so later checks on the assessor side see it as passed.
                _appStateHolder.PassedToLearner = true;
                return _userDataService.GetUserById(assessment.LearnerID);
            }
        }

        /// <summary>
        /// Moves the pass-around state one step. After the assessor signs, it goes to the learner.
        /// Once the learner has signed, it comes back to the assessor, then goes to the employer
        /// when the method uses one. The same happens after the employer signs. On the learner
        /// side, every pass flag is cleared, and pass-back is locked once the learner has signed.
        /// </summary>
        public void PerformPassTo(Assessment assessment)
        {
            var assessorSigned = (assessment.AssessorSignature != null);
            var learnerSigned = (assessment.LearnerSignature != null);
            var employerSigned = (assessment.EmployerSignature != null);
            var employerWorksForMethod = _methodDataService.GetPrimaryMethodSettings(assessment.MethodID, Enums.MethodSetting.EmployerMethod);
            var employerHasBeenSet = (assessment.EmployerID > 0);

            if (_appStateHolder.IsAssessorLoggedIn())
            {
                // First step: the assessor has signed and the learner has not, so it is passed to
                // the learner.
                if (assessorSigned && !learnerSigned)
                {
                    _appStateHolder.PassedToLearner = true;
                }
                else if (assessorSigned && _appStateHolder.PassedToLearner)
                {
                    if (learnerSigned)
                    {
                        _appStateHolder.PassedBackToAssessor = true;
                        _appStateHolder.PassedToLearner = false;
                        _appStateHolder.PassedToEmployer = false;
                    }
                    // Returns early so that passing back to the assessor and passing on to the
                    // employer happen in separate calls. The next call then reaches the employer
                    // branch, because PassedToLearner is now false.
                    return;
                }
                else if (assessorSigned && learnerSigned && employerWorksForMethod && employerHasBeenSet)
                {
                    // If the employer has already signed, it comes back to the assessor. Otherwise
                    // it goes to the employer.
                    if (employerSigned)
                    {
                        _appStateHolder.PassedBackToAssessor = true;
                        _appStateHolder.PassedToLearner = false;
                        _appStateHolder.PassedToEmployer = false;
                        return;
                    }
                    _appStateHolder.PassedToEmployer = true;
                }
            }
            else
            {
                // On the learner side, the learner's signature locks pass-back, and all pass flags
                // are cleared whether or not the learner has signed.
                if (learnerSigned)
                {
                    _appStateHolder.PassedBackDisabled = true;
                }

                _appStateHolder.PassedBackToAssessor = false;
                _appStateHolder.PassedToEmployer = false;
                _appStateHolder.PassedToLearner = false;
            }
        }

        /// <summary>
        /// Returns the label for the pass button for the assessor side, or null to hide it. On a
        /// non-assessor device it always returns null.
        /// </summary>
        public string SetPassToText(Assessment assessment)
        {
            var assessorSigned = (assessment.AssessorSignature != null);
            var learnerSigned = (assessment.LearnerSignature != null);
            var employerSigned = (assessment.EmployerSignature != null);
            var employerWorksForMethod = _methodDataService.GetPrimaryMethodSettings(assessment.MethodID, Enums.MethodSetting.EmployerMethod);
            var employerHasBeenSet = (assessment.EmployerID > 0);

            if (_appStateHolder.IsAssessorLoggedIn())
            {
                // For example, assessor signed, learner unsigned and not yet passed gives "Pass to
                // learner". Once passed, the next branch returns null while the learner signs.
                if (assessorSigned && !learnerSigned && !_appStateHolder.PassedToLearner)
                {
                    return "Pass to learner";
                }
                else if (assessorSigned && learnerSigned && _appStateHolder.PassedToLearner)
                {
                    return "Pass back to assessor";
                }
                else if (assessorSigned && !learnerSigned && _appStateHolder.PassedToLearner)
                {
                    // The learner holds it and has not signed yet, so the assessor has nothing to
                    // pass.
                    return null;
                }
                else if (assessorSigned && learnerSigned)
                {
                    // After both have signed and the method uses an employer who is set, the label
                    // is "Pass to employer" until the employer has signed while holding it. When
                    // both signed and no employer applies, it falls through to null.
                    if (employerWorksForMethod && employerHasBeenSet)
                    {
                        if (employerSigned && _appStateHolder.PassedToEmployer)
                        {
                            return "Pass back to assessor";
                        }
                        else
                        {
                            return "Pass to employer";
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Creates the feedback through the feedback service and links the returned object to the
        /// assessment by MobileID. The returned feedback is the one that was linked.
        /// </summary>
        public Feedback CreateBlankFeedback(int assessmentMobileId, int fromUser, int toUser, string subject, string message)
        {
            var result = _feedbackDataService.CreateBlankFeedback(fromUser, toUser, subject, message);
            _assessmentDataService.InsertAssessmentFeedback(assessmentMobileId, result);
            return result;
        }

        /// <summary>
        /// Returns the first feedback sent by the given user, matched on FromUserID. It returns
        /// null for a null assessment, for no feedback, or for no match.
        /// </summary>
        public Feedback FindFeedbackForUser(Assessment assessment, int userId)
        {
            if (assessment != null && assessment.Feedbacks != null && assessment.Feedbacks.Count > 0)
            {
                foreach (var feedback in assessment.Feedbacks)
                {
                    if (feedback.FromUserID == userId)
                    {
                        return feedback;
                    }
                }
            }

            return null;
        }
    }
}
