/*
 * Downloads plan templates from the server into local storage and builds new plans from a stored
 * template. Sync subscribes to the plan template API service's events and starts the download. On
 * success, the templates are written first, then each template's tasks, form IDs and form data,
 * before OnUtilSyncSuccess is raised; both callbacks detach the handlers, so each Sync call reacts
 * to one result. GetPlanTemplateByID rebuilds a template from the local stores with its tasks,
 * attachments and linked feedback. CreatePlanWithTemplate picks the learner and assessor from app
 * state and copies the template and its tasks into a new Plan. It saves that plan to get a
 * MobileID, hangs feedback, form links and form data off that ID, and makes the plan the current
 * draft in app state.
 */
using Meldaro.Api.Responses;
using Meldaro.Enums;
using Meldaro.Extensions;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using System;
using System.Collections.Generic;
using Rule = Meldaro.Models.Database.Rule;

namespace Meldaro.Services.Util
{
    /// <summary>
    /// Works only through the injected data, API and util services; the only state it holds itself
    /// is the services and the two sync events.
    /// </summary>
    public class PlanTemplateUtilService : IPlanTemplateUtilService
    {

        private readonly IAssessmentTemplateDataService _assessmentTemplateDataService;
        private readonly IPlanTemplateDataService _planTemplateDataService;
        private readonly IPlanTemplateTaskDataService _planTemplateTaskDataService;
        private readonly IPlanTemplateApiService _planTemplateApiService;
        private readonly IErrorUtilService _errorUtilService;
        private readonly ICustomFormDataDataService _customFormDataDataService;
        private readonly IFeedbackDataService _feedbackDataService;
        private readonly IPlanDataService _planDataService;
        private readonly IEvidenceDataService _evidenceDataService;
        private readonly IEvidenceUtilService _evidenceUtilService;
        private readonly IPlanApiService _planApiService;
        private readonly IAppStateHolder _appStateHolder;
        private readonly IUserDataService _userDataService;
        private readonly IUtilService _utilService;
        private readonly IPlanTaskUnitDataService _planTaskUnitDataService;
        private readonly IPlanTaskDataService _planTaskDataService;
        private readonly IVisitDataService _visitDataService;
        private readonly ICustomFormDataUtilService _customFormDataUtilService;
        private readonly ILearningAimDataService _learningAimDataService;
        private readonly IOrganisationUtilService _organisationUtilService;
        private readonly IPlanUtilService _planUtilService;
        private readonly IRuleDataService _ruleDataService;

        /// <summary>
        /// Raised after a successful download has been written locally, with null passed as the
        /// event args.
        /// </summary>
        public event EventHandler<EventArgs> OnUtilSyncSuccess;
        /// <summary>
        /// Raised with the same ErrorEventArgs the API service reported when the download fails.
        /// </summary>
        public event ErrorHandler<ErrorEventArgs> OnUtilSyncError;

        /// <summary>
        /// Keeps every injected service as given for the life of the instance; no argument is
        /// checked for null here.
        /// </summary>
        public PlanTemplateUtilService(
            IPlanTemplateDataService planTemplateDataService, 
            IPlanTemplateApiService planTemplateApiService,
            IErrorUtilService errorUtilService, 
            ICustomFormDataDataService customFormDataDataService,
            IPlanTemplateTaskDataService planTemplateTaskDataService,
            IPlanDataService planDataService,
            IPlanApiService planApiService,
            IEvidenceDataService evidenceDataService,
            IFeedbackDataService feedbackDataService,
            IAppStateHolder appStateHolder,
            IUserDataService userDataService,
            IEvidenceUtilService evidenceUtilService,
            IUtilService utilService,
            IPlanTaskUnitDataService planTaskUnitDataService,
            IPlanTaskDataService planTaskDataService,
            IVisitDataService visitDataService,
            ICustomFormDataUtilService customFormDataUtilService,
            ILearningAimDataService learningAimDataService,
            IOrganisationUtilService organisationUtilService,
            IPlanUtilService planUtilService,
            IAssessmentTemplateDataService assessmentTemplateDataService,
            IRuleDataService ruleDataService 
            )
        {
            _planTemplateApiService = planTemplateApiService;
            _planTemplateDataService = planTemplateDataService;
            _errorUtilService = errorUtilService;
            _customFormDataDataService = customFormDataDataService;
            _planTemplateTaskDataService = planTemplateTaskDataService;
            _planApiService = planApiService;
            _planDataService = planDataService;
            _evidenceDataService = evidenceDataService;
            _appStateHolder = appStateHolder;
            _evidenceUtilService = evidenceUtilService;
            _userDataService = userDataService;
            _feedbackDataService = feedbackDataService;
            _utilService = utilService;
            _planTaskUnitDataService = planTaskUnitDataService;
            _visitDataService = visitDataService;
            _customFormDataUtilService = customFormDataUtilService;
            _learningAimDataService = learningAimDataService;
            _planTaskDataService = planTaskDataService;
            _organisationUtilService = organisationUtilService;
            _planUtilService = planUtilService;
            _ruleDataService = ruleDataService;
            _assessmentTemplateDataService = assessmentTemplateDataService;
    }

        public void Sync()
        {
            // Handlers are attached before the API Sync call so that a result raised during that
            // call is still caught; whichever callback runs removes both of them again.
            this._planTemplateApiService.OnSyncSuccess += SyncPlanTemplateSuccessCallback;
            this._planTemplateApiService.OnSyncError += SyncPlanTemplateErrorCallback;
            this._planTemplateApiService.Sync();

        }

        private void SyncPlanTemplateSuccessCallback(object sender, List<PlanTemplate> planTemplates)
        {
            // Storage is written before the success event fires, so listeners that read the local
            // stores see the new templates.
            this.InsertUpdatePlanTemplates(planTemplates);
            this._utilService.OutputObjectToConsole(planTemplates);

            this.OnUtilSyncSuccess?.Invoke(this, null);

            // Both handlers are removed, not just this one, so the error callback cannot run later
            // for this same Sync request.
            this._planTemplateApiService.OnSyncSuccess -= SyncPlanTemplateSuccessCallback;
            this._planTemplateApiService.OnSyncError -= SyncPlanTemplateErrorCallback;

        }


        /// <summary>
        /// Records the failure through the error util service, passes the error on to this class's
        /// listeners, and then detaches both API handlers so a later Sync starts with a fresh
        /// subscription.
        /// </summary>
        private void SyncPlanTemplateErrorCallback(object sender, ErrorEventArgs e)
        {
            this._errorUtilService.AddAssessmentErrorMessage(sender, e, "ErrorSyncPlanTemplateDownFailed");
            // The reported error args are forwarded unchanged, but the sender is replaced with
            // this service.
            this.OnUtilSyncError?.Invoke(this, e);

            this._errorUtilService.AddPlanErrorMessage(this, e, "");
            this._planTemplateApiService.OnSyncSuccess -= SyncPlanTemplateSuccessCallback;
            this._planTemplateApiService.OnSyncError -= SyncPlanTemplateErrorCallback;
        }

        /// <summary>
        /// Saves the whole list in one call, then writes each template's child records keyed by the
        /// template's ID. Null templates are skipped, and so is any child collection that is null
        /// or empty; in those cases this method leaves that template's existing child rows
        /// untouched.
        /// </summary>
        private void InsertUpdatePlanTemplates(List<PlanTemplate> planTemplates)
        {
            _utilService.OutputObjectToConsole(planTemplates);
            _planTemplateDataService.InsertUpdatePlanTemplates(planTemplates);
            /*
             *So UPDATE on planTemplateTask, PlanTemplateForm and PlanTemplateLearningAim because they
               are inserted by plan template so that they can be associated with plan.tas
            */
            foreach (PlanTemplate planTemplate in planTemplates)
            {
                if (planTemplate != null)
                {
                    if (planTemplate.Tasks != null && planTemplate.Tasks.Count > 0)
                    {
                        // Tasks are stored against the template ID so that CreatePlanWithTemplate
                        // can later read them back by that ID.
                        _planTemplateTaskDataService.InsertUpdatePlanTemplateTasks(planTemplate.ID, planTemplate.Tasks);
                    }
   
                    if (planTemplate.Forms != null && planTemplate.Forms.Count > 0)
                    {
                        // Only the form IDs are linked to the template here; the form contents
                        // follow in the next step.
                        _customFormDataDataService.InsertPlanTemplateCustomFormIDs(planTemplate.ID, planTemplate.Forms);
                    }
                    if (planTemplate.FormData != null && planTemplate.FormData.Count > 0)
                    {
                        // Form data is parsed and stored separately from the form ID links above,
                        // and only when the template came down with form data.
                        _customFormDataDataService.ParseFormDataForPlanTemplate(planTemplate.ID, planTemplate.FormData);
                    }
                }
            }
        }



        /// <summary>
        /// Returns null when no template with this ID is stored. Otherwise, the template is filled
        /// from the local stores rather than from downloaded data.
        /// </summary>
        public PlanTemplate GetPlanTemplateByID(int id)
        {
            PlanTemplate planTemplate = _planTemplateDataService.GetPlanTemplateByID(id);
            if (planTemplate != null)
            {
                planTemplate.PlanTasks = this._planTemplateTaskDataService.GetAllPlanTemplateTasksByPlanTemplateID(planTemplate.ID);
                // Tasks is cleared, so callers see only the stored tasks in PlanTasks and not any
                // nested task data on the template object.
                planTemplate.Tasks = null;

                planTemplate.Attachments = this._planTemplateDataService.GetPlanTemplateEvidenceByTemplateID(planTemplate.ID);

                // Feedback links are read through the plan data service using the template's ID.
                // Each link is resolved to a Feedback by its mobile ID, and links whose feedback
                // is not found are dropped.
                List<PlanFeedback> feedbackLinks = this._planDataService.GetFeedbackLinksForPlan(planTemplate.ID);
                planTemplate.Feedbacks = new List<Feedback>();
                planTemplate.Messages = new List<int>();
                foreach (PlanFeedback planFeedback in feedbackLinks)
                {
                    Feedback feedback = _feedbackDataService.GetFeedbackByMobileID(planFeedback.FeedbackMobileID);
                    if (feedback != null)
                    {
                        // Each feedback's evidence link is loaded. If the evidence it points to is
                        // trashed or missing, the link is cleared, so the feedback never carries a
                        // link without its evidence.
                        feedback.FeedbackEvidence = _planDataService.GetFeedbackLinkForPlan(feedback.MobileID);
                        if (feedback.FeedbackEvidence != null)
                        {
                            feedback.Evidence = _evidenceDataService.GetEvidenceByMobileIDExcludeTrashed(feedback.FeedbackEvidence.EvidenceMobileID);
                            if (feedback.Evidence == null)
                            {
                                feedback.FeedbackEvidence = null;
                            }
                        }

                        planTemplate.Feedbacks.Add(feedback);
                        // Messages keeps the mobile IDs in the same order as Feedbacks. For
                        // example, links that resolve to feedback 7 and 9 give two Feedbacks and a
                        // Messages list of [7, 9].
                        planTemplate.Messages.Add(feedback.MobileID);
                    }
                }
            }
            return planTemplate;
        }

        /// <summary>
        /// Returns null and changes nothing when the template is not stored. Otherwise, it writes a
        /// new plan, its feedback and its form records, and replaces the plan draft and
        /// PlanMobileID in app state.
        /// </summary>
        public Plan CreatePlanWithTemplate(int templateId)
        {
            Console.WriteLine($"CreatePlanWithTemplate: {templateId}");
            Plan plan = null;
            PlanTemplate planTemplate = _planTemplateDataService.GetPlanTemplateByID(templateId);
            if (planTemplate != null)
            {
                planTemplate.Attachments = _planTemplateDataService.GetPlanTemplateEvidenceByTemplateID(templateId);
                // The template's own learner and assessor are only defaults; the logged-in role
                // can override either one below.
                User learner = _userDataService.GetUserById(planTemplate.LearnerID);
                User assessor = _userDataService.GetUserById(planTemplate.AssessorID);

                // When an assessor is logged in, that assessor owns the plan. The learner comes
                // from the picker when the flow started on the assessor dashboard, and from the
                // selected learner otherwise.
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
                // This check does not depend on the one above. When a learner is logged in, the
                // assessor becomes a stub User holding only the learner's DefaultAssessorID and
                // the Assessor role, which is enough for AssessorID on the plan.
                if (_appStateHolder.IsLearnerLoggedIn())
                {
                    learner = _appStateHolder.LoggedInUser;
                    assessor = new User()
                    {
                        ID = learner.DefaultAssessorID,
                        Role = RoleType.Assessor
                    };
                }
                planTemplate.FormData = null; //ignore web data, will set after plan is create
                // Reloads the chosen learner from the user store. If no stored user matches, the
                // in-memory object is kept.
                learner = _userDataService.GetUserById(learner.ID) ?? learner;
                DateTime currentDateTimeUtc = DateTime.UtcNow;
                // The organisation setting is a number of days. With 14, NextAssessmentPlanOn is
                // set 14 days after the current UTC time.
                int orgCoreDefaultTaskCompletionDays = _organisationUtilService.GetOrganisationSettingValue("DefaultTaskCompletionDays");
                DateTime orgCoreTaskCompletionDate = currentDateTimeUtc.AddDays(orgCoreDefaultTaskCompletionDays);
                // The plan is built with no server ID, no signatures, learner status 0 and a
                // face-to-face visit type, so it starts as a fresh, unsigned plan.
                plan = new Plan()
                {
                    ID = null,
                    TemplateID = planTemplate.ID,
                    PlanOn = currentDateTimeUtc,
                    NextAssessmentPlanOn = orgCoreTaskCompletionDate,
                    Title = planTemplate.Title,
                    Issues = planTemplate.PlannedComments,
                    Attachments = planTemplate.Attachments,
                    ModeID = (PlanMode)planTemplate.Mode,
                    LearnerID = learner.ID,
                    AssessorID = assessor.ID,
                    LearnerFeedback = planTemplate.LearnerFeedback,
                    AssessorFeedback = planTemplate.AssessorFeedback,
                    Status = PlanStatus.Assessor, //We start on Assessor before learner
                    LearnerSignature = null,
                    LearnerSignedOn = null,
                    LearnerStatusID = 0,
                    AssessorSignature = null,
                    AssessorSignedOn = null,         
                    VisitType = VisitType.FACE_TO_FACE,
                    Visit = planTemplate.Visit,
                    VisitMobileID = planTemplate.Visit == null ? 0 : planTemplate.Visit.MobileID,
                    CustomFormData = null,//Set PlanMobileID AFTER form data is copied.  At this point the CustomFormData object is still for template.
                    PlanTasks = null
                };

                //Start a new assessment, then get template and itterate through peristed models, no ID's persistant value required
                List <PlanTemplateTask> planTemplateTasks = _planTemplateTaskDataService.GetAllPlanTemplateTasksByPlanTemplateID(templateId);
                Console.WriteLine($"CreatePlanWithTemplate: planTemplateTasks: {planTemplateTasks.Count}");
                if (planTemplateTasks != null)
                {
                    List<PlanTask> planTasks = new List<PlanTask>();
                    DateTime currentDateTime = DateTime.Now;
                    DateTime tasksCompletionDate = currentDateTime.AddDays(orgCoreDefaultTaskCompletionDays);
                    foreach (PlanTemplateTask planTemplateTask in planTemplateTasks)
                    {
                        if (planTemplateTask != null)
                        {
                            //Go get all rule That is relevant to the plan task and embed new data structure
                            List<Rule> criterias = new List<Rule>();
                            // An AssessmentTemplateID above zero marks a task linked to an
                            // assessment template. Each of its criteria is resolved to a learning
                            // aim rule, and null criteria and unknown rule IDs are skipped, so the
                            // list can be shorter than the template's criteria or empty.
                            if (planTemplateTask.AssessmentTemplateID > 0)
                            {
                                AssessmentTemplate assessmentTemplate = _assessmentTemplateDataService.GetAssessmentTemplateById(planTemplateTask.AssessmentTemplateID);
                                if(assessmentTemplate != null)
                                {
                                    foreach (AssessmentTemplateCriteria aCriteria in assessmentTemplate.Criteria)
                                    {
                                        if(aCriteria != null)
                                        {
                                            Rule rule = _ruleDataService.GetLearningAimRuleByRuleID(aCriteria.RuleID);
                                            if(rule != null)
                                            {
                                                criterias.Add(rule);
                                            }
                                            

                                        }

                                    }
                                }

                            }




                            // MobileID and ID are 0, so each task is treated as new rather than as
                            // a copy of the template task. A missing StartOn becomes the local
                            // time now, and a missing DueOn becomes now plus the setting's days;
                            // for example, 14 days puts the due date two weeks after creation.
                            // Dates already set on the template task are kept as given.
                            PlanTask planTask = new PlanTask()
                            {
                                MobileID = 0,
                                ID = 0,
                                AssessmentTemplateID = planTemplateTask.AssessmentTemplateID,
                                PlanMobileID = plan.MobileID,
                                AssessmentType = planTemplateTask.AssessmentType,
                                TaskAttachments = planTemplateTask.TaskAttachments,
                                TemplateLearningAimID = planTemplateTask.TemplateLearningAimID,
                                StartOn = !planTemplateTask.StartOn.HasValue ? currentDateTime : planTemplateTask.StartOn,
                                DueOn = !planTemplateTask.DueOn.HasValue ? tasksCompletionDate : planTemplateTask.DueOn,
                                DateString = planTemplateTask.DateString,
                                Description = planTemplateTask.Description,
                                EvidenceType = (EvidenceType)planTemplateTask.EvidenceType,
                                MethodID = planTemplateTask.MethodID,
                                MethodString = planTemplateTask.MethodString,
                                StartedBy = (PlanTaskStartBy)planTemplateTask.StartedBy,
                                StartedByString = planTemplateTask.StartedByString,
                                TypeString = planTemplateTask.TypeString,
                                Type = (PlanTaskType)planTemplateTask.Type,
                                WrittenQuestionFormID = planTemplateTask.WrittenQuestionFormID,
                                Criteria = criterias,
                                Elements = planTemplateTask.Elements,
                                Units = planTemplateTask.Units,
                                UnitOutcomes = planTemplateTask.UnitOutcomes,
                                ElementObjects = null,
                                UnitObjects = null
                            };
                            // Only non-null template tasks produce plan tasks, so the plan can
                            // hold fewer tasks than the template list.
                            planTasks.Add(planTask);
                        }
                    }
                    this._utilService.OutputObjectToConsole(plan.PlanTasks);
                    // The built list replaces PlanTasks only when the template task list is not
                    // null; otherwise PlanTasks stays null as set in the initialiser.
                    plan.PlanTasks = planTasks;
                }
                if (string.IsNullOrEmpty(plan.LearnerName) || string.IsNullOrWhiteSpace(plan.LearnerName))
                {
                    // Blank names are filled with the full name looked up from the stored user for
                    // the chosen ID.
                    plan.LearnerName = _userDataService.GetFullName(plan.LearnerID);
                }
                if (string.IsNullOrEmpty(plan.AssessorName) || string.IsNullOrWhiteSpace(plan.AssessorName))
                {
                    plan.AssessorName = _userDataService.GetFullName(plan.AssessorID);
                }


                // This must run before the feedback and form steps below, because they need
                // plan.MobileID.
                _planUtilService.InsertUpdatePlan(plan);//add Plan to db, so can link FK


                //Copy Plan Tempate Comment to fist plan comment
                String feedbackWTitle = planTemplate.Name + " for " + learner.FullName + " [Assessment Plan]";
                // The first feedback is tied to the now-saved plan's MobileID. Its title reads
                // "<template name> for <learner full name> [Assessment Plan]", and its text is the
                // template's Message.
                Feedback feedback = _planUtilService.CreateBlankFeedback(
                    plan.MobileID, plan.AssessorID, plan.LearnerID,
                    feedbackWTitle, planTemplate.Message);
                plan.AssessorFeedback = feedback;
                plan.Feedbacks = new List<Feedback> { feedback };
                // Saves again, now with the feedback attached as both AssessorFeedback and the
                // only item in Feedbacks.
                _planUtilService.SavePlan(plan);





                //Copy Template CDF LINKS to new plan CustomFormDataLiteLinks
                //CustomFormData   must have audit points and responses set
                planTemplate.Forms = _planTemplateDataService.GetTemplateFormsByTemplateId(planTemplate.ID);
                // The template's form IDs are re-read from storage and linked to the new plan's
                // MobileID, but only when the template has at least one form.
                if (planTemplate.Forms != null && planTemplate.Forms.Count > 0)
                {
                    _customFormDataDataService.InsertPlanCustomFormIDs(plan.MobileID, planTemplate.Forms);
                }

                //Copy Template CDF DATA  to new plan CustomFormDate
                //Create CustomFormData Data  set PdfAssessmentModel object
                _customFormDataDataService.CreateNewFormDataForPlanFromTemplate(plan, planTemplate);              

                // Makes the new plan the current draft in app state, marked dirty and editable, so
                // the following screens open it as unsaved work.
                _appStateHolder.PlanMobileID = plan.MobileID;
                _appStateHolder.PlanDraft = new PlanDraft()
                {
                    Plan = plan,
                    Dirty = true,
                    ReadOnly = false
                };
                Console.WriteLine($"PlanTemplateUtilService - CreatePlanWithTemplate");
                this._utilService.OutputObjectToConsole(plan);
                this._utilService.OutputObjectToConsole(plan.Visit);

            }
            return plan;
        }

        private List<CustomFormData> RemoveIdentifiersForFormData(List<CustomFormData> planTemplateCDF)
        {
            return planTemplateCDF;
        }

        private List<PlanTask> RemoveIdentifiers(List<PlanTask> planTasks)
        {
            return planTasks;
        }
    }
}
