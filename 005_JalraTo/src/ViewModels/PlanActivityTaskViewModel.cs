/*
 * Edits one activity task of a plan, loading or creating it when the page appears and saving it
 * back later. OnAppearing reads PlanMobileID and PlanTaskMobileID from app state. A positive task
 * ID loads that task into the page properties; zero creates a task dated from today and stores it
 * at once through CreatePlanTask. StartedBy is shown as three boolean flags, each of which can
 * also set DescriptionTitle. UpdateStorage copies the properties back onto PlanTask and saves it
 * on disappearing, on the close button and on Create. Appearing and disappearing do nothing while
 * PoppingViews is set.
 */
using System;
using System.Windows.Input;
using Ninject;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    public class PlanActivityTaskViewModel : PlanBaseViewModel
    {
        /// <summary>
        /// Loaded or created in OnAppearing. While this or Plan is null, UpdateStorage saves
        /// nothing.
        /// </summary>
        private PlanTask PlanTask;

        public ICommand AddAttachmentsButtonCommand => new Command(OnAddAttachmentsButtonCommand);

        public ICommand CreateButtonCommand => new Command(OnCreateButtonCommand);

        private readonly IPlanTaskUtilService _planTaskUtilService = App.Container.Get<IPlanTaskUtilService>();
        private readonly IPlanTaskDataService _planTaskDataService = App.Container.Get<IPlanTaskDataService>(); 
        private readonly IOrganisationUtilService _organisationUtilService = App.Container.Get<IOrganisationUtilService>();

        private string _descriptionTitle;

        public string DescriptionTitle
        {
            get => _descriptionTitle;
            set => SetProperty(ref _descriptionTitle, value);
        }

        private string _createButtonText;

        public string CreateButtonText
        {
            get => _createButtonText;
            set => SetProperty(ref _createButtonText, value);
        }

        private bool _assessorStartedBy;

        public bool AssessorStartedBy
        {
            get => _assessorStartedBy;
            set
            {
                // Setting true also sets DescriptionTitle, while setting false leaves the title
                // alone. The title therefore follows whichever flag was last set true.
                SetProperty(ref _assessorStartedBy, value);
                if (value == true)
                    DescriptionTitle = "Details Of Planned Activity";
            }
        }

        private bool _learnerStartedBy;

        public bool LearnerStartedBy
        {
            get => _learnerStartedBy;
            set
            {
                // Same pattern as AssessorStartedBy, with the learner title.
                SetProperty(ref _learnerStartedBy, value);
                if (value == true)
                    DescriptionTitle = "Learner Instructions";
            }
        }


        private bool _employerStartedBy;
        public bool EmployerStartedBy
        {
            get => _employerStartedBy;
            set
            {
                SetProperty(ref _employerStartedBy, value);
                if (value == true)
                    DescriptionTitle = "Details Of Planned Activity";
            }
        }

        private DateTime _startDate;

        public DateTime StartDate
        {
            get => _startDate;
            set => SetProperty(ref _startDate, value);
        }

        private DateTime _dueOn;

        public DateTime DueOn
        {
            get => _dueOn;
            set => SetProperty(ref _dueOn, value);
        }

        private string _activityTask;

        public string ActivityTask
        {
            get => _activityTask;
            set => SetProperty(ref _activityTask, value);
        }

        public PlanActivityTaskViewModel()
        {
        }

        public void OnAppearing()
        {
            // While views are being popped nothing is reloaded, so the task and fields keep the
            // values they already hold.
            if (!_appStateHolder.PoppingViews)
            {
                // With no positive plan ID, Plan keeps whatever value it already had.
                if (_appStateHolder.PlanMobileID > 0)
                    Plan = _planUtilService.GetPlanByMobileID(_appStateHolder.PlanMobileID);

                var planTaskMobileID = _appStateHolder.PlanTaskMobileID;
                if (planTaskMobileID > 0)
                {
                    // There is existing tasks to load
                    CreateButtonText = "Update Activity Task";

                    PlanTask = _planTaskUtilService.LoadPlanTask(planTaskMobileID);
                    // If loading returns null, the fields and flags keep their earlier values.
                    if (PlanTask != null)
                    {
                        if (PlanTask != null)
                        {
                            if (PlanTask.StartOn.HasValue) StartDate = PlanTask.StartOn.Value;
                        }

                        if (PlanTask != null)
                        {
                            if (PlanTask.DueOn.HasValue) DueOn = PlanTask.DueOn.Value;
                        }

                        // Each branch sets one flag true and the other two false. A StartedBy
                        // outside these three changes none of them.
                        if (PlanTask.StartedBy == PlanTaskStartBy.Assessor)
                        {
                            AssessorStartedBy = true;
                            LearnerStartedBy = false;
                            EmployerStartedBy = false;
                        }
                        else if (PlanTask.StartedBy == PlanTaskStartBy.Learner)
                        {
                            AssessorStartedBy = false;
                            LearnerStartedBy = true;
                            EmployerStartedBy = false;
                        }
                        else if (PlanTask.StartedBy == PlanTaskStartBy.Employer)
                        {
                            AssessorStartedBy = false;
                            LearnerStartedBy = false;
                            EmployerStartedBy = true;
                        }

                        if (PlanTask.Description != null)
                        {
                            ActivityTask = PlanTask.Description;
                        }

                        // Only the in-memory task changes here; UpdateStorage sets
                        // IsReasonableAdjustment again on every save.
                        if (PlanTask.AssessmentType == AssessmentType.NONE)
                        {
                            PlanTask.AssessmentType = AssessmentType.IsReasonableAdjustment;
                        }
                    }
                }
                else
                {
                    // We must create a new Task Activity
                    System.Console.WriteLine("Create Plan Activity Task");
                    CreateButtonText = "Create Activity Task";

                    // The organisation setting is used as a day count. With a value of 14,
                    // StartDate is today at midnight and DueOn is 14 days later.
                    var calendarStartDateVal = _organisationUtilService.GetOrganisationSettingValue("DefaultTaskCompletionDays");

                    StartDate = DateTime.Now.Date;
                    DueOn = StartDate.AddDays(calendarStartDateVal);

                    // New tasks start with the assessor flag, while the object below is built with
                    // StartedBy Learner. UpdateStorage replaces that with the flags' value when it
                    // saves.
                    AssessorStartedBy = true;
                    LearnerStartedBy = false;
                    EmployerStartedBy = false;

                    // Plan must already be set here, since its MobileID is read without a null
                    // check.
                    PlanTask = new PlanTask {PlanMobileID = Plan.MobileID,
                        StartedBy = PlanTaskStartBy.Learner,
                        StartOn = StartDate.Date,
                        DueOn = DueOn.Date,
                        Type = PlanTaskType.NewActivity,
                        AssessmentType = AssessmentType.IsReasonableAdjustment};

                    ActivityTask = PlanTask.Description;
                    // The instance returned by CreatePlanTask replaces the local one, so later
                    // saves work on what the service returned.
                    PlanTask = _planTaskUtilService.CreatePlanTask(PlanTask);
                }
                // Editing is enabled from the plan's assessor-edit rule on every non-popping
                // appearance, for loaded and new tasks alike.
                Enabled = _planUtilService.WithAssessorCanEdit(Plan);
            }
        }

        public void OnDisappearing()
        {
            if (!_appStateHolder.PoppingViews)
            {
                UpdateStorage();
            }
        }

        private void UpdateStorage()
        {
            if (Plan != null && PlanTask != null)
            {
                var plantaskStartedBy = PlanTaskStartBy.Assessor;

                // Learner takes precedence over Assessor, then Employer, and with no flag set the
                // default Assessor is kept. For example, Learner and Assessor both true are saved
                // as Learner.
                if (LearnerStartedBy) plantaskStartedBy = PlanTaskStartBy.Learner;
                else if (AssessorStartedBy) plantaskStartedBy = PlanTaskStartBy.Assessor;
                else if (EmployerStartedBy) plantaskStartedBy = PlanTaskStartBy.Employer;

                // The assessment type is forced on every save, whatever value the task held.
                PlanTask.AssessmentType = AssessmentType.IsReasonableAdjustment;
                // MobileID is taken from app state when set, otherwise from the task returned by CreatePlanTask.
                if ((_appStateHolder?.PlanTaskMobileID ?? 0) > 0)
                    PlanTask.MobileID = _appStateHolder.PlanTaskMobileID;
                // Ensure these - these cannot be null
                PlanTask.PlanMobileID = Plan?.MobileID ?? 0;
                PlanTask.Type = PlanTaskType.NewActivity;
                PlanTask.StartedBy = plantaskStartedBy;
                // Only the date parts are saved, so any time of day is dropped.
                PlanTask.StartOn = StartDate.Date;
                PlanTask.DueOn = DueOn.Date;
                PlanTask.Description = ActivityTask;

                _planTaskUtilService.SavePlanTask(PlanTask);
            }
        }

        /// <summary>
        /// Close pops back with PoppingViews set, so OnDisappearing would skip the save; the task
        /// is saved first.
        /// </summary>
        public override void OnNavigationCloseButton()
        {
            UpdateStorage();
            base.OnNavigationCloseButton();
        }

        private async void OnAddAttachmentsButtonCommand(object obj)
        {
            // Passes this view model as the navigation parameter for the attachment page.
            await _navigationService.NavigateToAsync<PlanActivityTaskAttachmentViewModel>(this);
        }
     
        private void OnCreateButtonCommand(object obj)

        {
            // Update before navigate back and return back
            UpdateStorage();
            _navigationService.GoBackAsyncTo<PlanTaskListViewModel>();
        }
    }
}
