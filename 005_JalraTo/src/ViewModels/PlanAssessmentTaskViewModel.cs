/*
 * Backs the page for planning one assessment task on a plan. OnAppearing loads or creates the
 * PlanTask and copies its method, starter, dates, description, template and written-question form
 * into bindable properties. UpdateStorage writes them all back when the page disappears or is
 * closed. Property setters drive most of the work: choosing a primary method refreshes
 * learner-start visibility and the written-question forms, choosing a template locks the method,
 * starter and assessment-type controls and copies the template into the task, and turning the
 * template switch off undoes that. These steps share PlanTask, SetupComplete and _appStateHolder,
 * and the page must assign CentreButton and AssessorButton before OnAppearing runs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Ninject;
using Meldaro.Models.Database;
using Meldaro.Enums;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Meldaro.Services.Util.Interfaces;
using Meldaro.Services.Database.Interfaces;
using JalraTo.Views;
using MethodCategory = Meldaro.Enums.MethodCategory;

namespace JalraTo.ViewModels
{
    public class PlanAssessmentTaskViewModel : PlanBaseViewModel
	{
        /// <summary>
        /// Each service is resolved from the Ninject container as the view model is constructed, so
        /// App.Container must already be set up before any instance is created.
        /// </summary>
        private readonly IPlanTaskUtilService _planTaskUtilService = App.Container.Get<IPlanTaskUtilService>();
        private readonly IMethodDataService _methodDataService = App.Container.Get<IMethodDataService>();
        private readonly IAssessmentTemplateDataService _assessmentTemplateDataService = App.Container.Get<IAssessmentTemplateDataService>();
        private readonly IOrganisationUtilService _organisationUtilService = App.Container.Get<IOrganisationUtilService>();
        private readonly IUserDataService _userDataService = App.Container.Get<IUserDataService>();
        private readonly IWrittenQuestionFormUtilService _writtenQuestionFormUtilService = App.Container.Get<IWrittenQuestionFormUtilService>();
        private readonly IWrittenQuestionFormDataService _writtenQuestionFormDataService = App.Container.Get<IWrittenQuestionFormDataService>();
        private readonly IRuleDataService _ruleDataService = App.Container.Get<IRuleDataService>();

        /// <summary>
        /// False while OnAppearing rebuilds the view. The SelectedPrimaryMethod setter calls
        /// UpdateMethods only once this is true, so OnAppearing can select the method first and
        /// then run UpdateMethods itself in its own order.
        /// </summary>
        private bool SetupComplete;
        /// <summary>
        /// The task being edited. OnAppearing loads or creates it, the SelectedPrimaryMethod setter
        /// can replace it with a freshly loaded copy, and UpdateStorage copies the bindable
        /// properties back into it before saving.
        /// </summary>
        private PlanTask PlanTask;

        private ICommand _centreTemplatesButtonCommand;
        /// <summary>
        /// Shows the centre's templates, unless the page hands in another command.
        /// </summary>
        public ICommand CentreTemplatesButtonCommand
        {
            // When no command has been handed in, each read builds a new Command around
            // OnCentreTemplatesPressedCommand.
            get => _centreTemplatesButtonCommand ?? new Command(OnCentreTemplatesPressedCommand);
            set => SetProperty(ref _centreTemplatesButtonCommand, value);
        }
        /// <summary>
        /// These three properties also build a new Command on every read.
        /// </summary>
        public ICommand MyTemplatesButtonCommand => new Command(OnMyTemplatesPressedCommand);
        public ICommand AddAttachmentsButtonCommand => new Command(OnAddAttachmentsButtonCommand);
        public ICommand OutcomesButtonCommand => new Command(OnOutcomesButtonCommandAsync);

        private string _descriptionTitle;
        public string DescriptionTitle
        {
            get => _descriptionTitle;
            set => SetProperty(ref _descriptionTitle, value);
        }

        /// <summary>
        /// The page passes in its template tab buttons. UpdateTemplateButtonColour restyles
        /// CentreButton for the centre tab and AssessorButton for the My Templates tab, and it uses
        /// both without a null check.
        /// </summary>
        private Button _centreButton;
        public Button CentreButton
        {
            get => _centreButton;
            set => SetProperty(ref _centreButton, value);
        }

        private Button _assessorButton;
        public Button AssessorButton
        {
            get => _assessorButton;
            set => SetProperty(ref _assessorButton, value);
        }


        private bool _assessorStartedVisible;
        public bool AssessorStartedVisible
        {
            get => _assessorStartedVisible;
            set => SetProperty(ref _assessorStartedVisible, value);
        }

        private bool _learnerStartedVisible;
        public bool LearnerStartedVisible
        {
            get => _learnerStartedVisible;
            set => SetProperty(ref _learnerStartedVisible, value);
        }

        private bool _employerStartedVisible;
        public bool EmployerStartedVisible
        {
            get => _employerStartedVisible;
            set => SetProperty(ref _employerStartedVisible, value);
        }

        /// <summary>
        /// The three starter flags change DescriptionTitle only when turned on: Assessor and
        /// Employer give "Details Of Planned Assessment" and Learner gives "Learner Instructions".
        /// Turning a flag off leaves the title as it was, so the title follows whichever flag was
        /// last set true.
        /// </summary>
        private bool _assessorStartedBy;
        public bool AssessorStartedBy
        {
            get => _assessorStartedBy;
            set
            {
                SetProperty(ref _assessorStartedBy, value);
                if(value)
                {
                    DescriptionTitle = "Details Of Planned Assessment";
                }
            }
        }

        private bool _learnerStartedBy;
        public bool LearnerStartedBy
        {
            get => _learnerStartedBy;
            set
            {
                SetProperty(ref _learnerStartedBy, value);
                if (value)
                {
                    DescriptionTitle = "Learner Instructions";
                }
            }
        }

        private bool _employerStartedBy;
        public bool EmployerStartedBy
        {
            get => _employerStartedBy;
            set
            {
                SetProperty(ref _employerStartedBy, value);
                if(value)
                {
                    DescriptionTitle = "Details Of Planned Assessment";
                }
            }
        }

        private bool _centreTemplatesSelected;
        public bool CentreTemplatesSelected
        {
            get => _centreTemplatesSelected;
            set => SetProperty(ref _centreTemplatesSelected, value);
        }

        private bool _myTemplatesSelected;
        public bool MyTemplatesSelected
        {
            get => _myTemplatesSelected;
            set => SetProperty(ref _myTemplatesSelected, value);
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

        private string _activityTaskDetails;
        public string ActivityTaskDetails
        {
            get => _activityTaskDetails;
            set => SetProperty(ref _activityTaskDetails, value);
        }

        private bool _useTemplateEnabled;
        public bool UseTemplateEnabled
        {
            get => _useTemplateEnabled;
            set => SetProperty(ref _useTemplateEnabled, value);
        }

        private bool _selectTemplatePickerEnabled;
        public bool SelectTemplatePickerEnabled
        {
            get => _selectTemplatePickerEnabled;
            set => SetProperty(ref _selectTemplatePickerEnabled, value);
        }

        private bool _primaryMethodPickerEnabled;
        public bool PrimaryMethodPickerEnabled
        {
            get => _primaryMethodPickerEnabled;
            set => SetProperty(ref _primaryMethodPickerEnabled, value);
        }

        private bool _assessorStartedByEnabled;
        public bool AssessorStartedByEnabled
        {
            get => _assessorStartedByEnabled;
            set => SetProperty(ref _assessorStartedByEnabled, value);
        }

        private bool _learnerStartedByEnabled;
        public bool LearnerStartedByEnabled
        {
            get => _learnerStartedByEnabled;
            set => SetProperty(ref _learnerStartedByEnabled, value);
        }

        private bool _employerStartedByEnabled;
        public bool EmployerStartedByEnabled
        {
            get => _employerStartedByEnabled;
            set => SetProperty(ref _employerStartedByEnabled, value);
        }

        private bool _holisticEnabled;
        public bool HolisticEnabled
        {
            get => _holisticEnabled;
            set => SetProperty(ref _holisticEnabled, value);
        }

        private bool _perCriteriaEnabled;
        public bool PerCriteriaEnabled
        {
            get => _perCriteriaEnabled;
            set => SetProperty(ref _perCriteriaEnabled, value);
        }

        private bool _centreTemplateEnabled;

        public bool CentreTemplateEnabled
        {
            get => _centreTemplateEnabled;
            set => SetProperty(ref _centreTemplateEnabled, value);
        }

        private bool _myTemplateEnabled;

        public bool MyTemplateEnabled
        {
            get => _myTemplateEnabled;
            set => SetProperty(ref _myTemplateEnabled, value);
        }

        private IList<AssessmentTemplate> _assessmentTemplateList;
        public IList<AssessmentTemplate> AssessmentTemplateList
        {
            get => _assessmentTemplateList;
            set => SetProperty(ref _assessmentTemplateList, value);
        }

        private ObservableCollection<Method> _primaryMethodsUI;
        public ObservableCollection<Method> PrimaryMethodsUI
        {
            get => _primaryMethodsUI;
            set => SetProperty(ref _primaryMethodsUI, value);
        }

        private Method _selectedPrimaryMethod;
        public Method SelectedPrimaryMethod
        {
            get => _selectedPrimaryMethod;
            set
            {
                // This branch runs when a saved task (MobileID above zero) switches from a
                // written-questions method to a real method of another category. It removes the
                // written-question criteria from storage and reloads PlanTask, so the view model
                // carries on with the stored copy after that removal. Clearing the method to null
                // or picking the ID 0 placeholder skips this branch.
                if(value != null && PlanTask != null && _selectedPrimaryMethod != null && value.ID > 0 && PlanTask.MobileID > 0 && _selectedPrimaryMethod.MethodCategory == MethodCategory.WrittenQuestions && value.MethodCategory != MethodCategory.WrittenQuestions)
                {
                    _writtenQuestionFormUtilService.DeleteWrittenQuestionCriteria(PlanTask);
                    if(PlanTask != null && PlanTask.MobileID > 0)
                    {
                        PlanTask = _planTaskUtilService.LoadPlanTask(PlanTask.MobileID);
                    }

                }
                SetProperty(ref _selectedPrimaryMethod, value);
                // During OnAppearing SetupComplete is false, so selecting the method there skips
                // UpdateMethods; OnAppearing calls it once the method list is in place.
                if (SetupComplete)
                {
                    UpdateMethods();
                }
            }
        }

        private string _primaryMethodPickerTitle = "";
        public string PrimaryMethodPickerTitle
        {
            get => _primaryMethodPickerTitle;
            set => SetProperty(ref _primaryMethodPickerTitle, value);
        }

        private ObservableCollection<AssessmentTemplate> _templateUI;
        public ObservableCollection<AssessmentTemplate> TemplateUI
        {
            get => _templateUI;
            // This setter and the WrittenQuestionUI setter raise no change notification.
            // UpdateAssessmentTemplateList and UpdateWrittenQuestions raise it by name after
            // refilling the collections.
            set => _templateUI = value;
        }

        private AssessmentTemplate _selectedTemplate;
        public AssessmentTemplate SelectedTemplate
        {
            get => _selectedTemplate;
            set
            {
                // Only a different reference runs UpdateSelectedTemplate, which locks or unlocks
                // the controls and, for a template, copies it into PlanTask. No PropertyChanged is
                // raised here; SelectedTemplateTitle carries the change to the page.
                if (_selectedTemplate != value)
                {
                    _selectedTemplate = value;
                    UpdateSelectedTemplate();
                }
            }
        }

        private string _selectedTemplateTitle = "";
        public string SelectedTemplateTitle
        {
            get => _selectedTemplateTitle;
            set => SetProperty(ref _selectedTemplateTitle, value);
        }

        private bool _holistic;
        public bool Holistic
        {
            get => _holistic;
            set
            {
                // Holistic and PerCriteria exclude each other only when one is turned on. Setting
                // Holistic true while PerCriteria is true sets PerCriteria false, and that setter
                // sees a false value and stops, so the calls do not loop. Turning one off does not
                // turn the other on, so both can be false; UpdateStorage then stores Holistic.
                if (_holistic != value)
                {
                    _holistic = value;
                    if (_holistic)
                    {
                        PerCriteria = false;
                    }
                    OnPropertyChanged();
                }
            }
        }

        private bool _perCriteria;
        public bool PerCriteria
        {
            get => _perCriteria;
            set
            {
                if (_perCriteria != value)
                {
                    _perCriteria = value;
                    if (_perCriteria)
                    {
                        Holistic = false;
                    }
                    OnPropertyChanged();
                }
            }
        }

        private bool _useTemplateSwitch;
        public bool UseTemplateSwitch
        {
            get => _useTemplateSwitch;
            set
            {
                if (_useTemplateSwitch != value)
                {
                    // Only a change from on to off clears the template, and it does so before the
                    // new value is stored. Any change then runs UpdateTemplateButtons, which
                    // recomputes the tab and switch states, the method state and the template
                    // list.
                    if (_useTemplateSwitch && !value)
                    {
                        ClearTemplate();
                    }
                    SetProperty(ref _useTemplateSwitch, value);
                    UpdateTemplateButtons();
                }
            }
        }

        private ObservableCollection<WrittenQuestionForm> _writtenQuestionUI;
        public ObservableCollection<WrittenQuestionForm> WrittenQuestionUI
        {
            get => _writtenQuestionUI;
            set => _writtenQuestionUI = value;
        }

        private WrittenQuestionForm _selectedWrittenQuestion;
        public WrittenQuestionForm SelectedWrittenQuestion
        {
            get => _selectedWrittenQuestion;
            set
            {
                SetProperty(ref _selectedWrittenQuestion, value);
                // A form with a positive ID is written into PlanTask at once and its criteria are
                // set up, so PlanTask must already be loaded when the page picks a form. A null or
                // ID 0 form changes only the selection, and UpdateStorage then stores 0.
                if(value != null && value.ID > 0)
                {
                    PlanTask.WrittenQuestionFormID = value.ID;
                    if(PlanTask.WrittenQuestionFormID > 0)
                    {
                        _writtenQuestionFormUtilService.SetupWrittenQuestionCriteria(PlanTask);
                    }
                }
            }
        }

        private string _selectedWrittenQuestionTitle = "";
        public string SelectedWrittenQuestionTitle
        {
            get => _selectedWrittenQuestionTitle;
            set => SetProperty(ref _selectedWrittenQuestionTitle, value);
        }

        private bool _writtenQuestionVisible;
        public bool WrittenQuestionVisible
        {
            get => _writtenQuestionVisible;
            set => SetProperty(ref _writtenQuestionVisible, value);
        }

        // Set by the page as the method it shows changes.
        public string ButtonInstructionsText { get; set; }
        /// <summary>
        /// These plain auto-properties raise no change notification, so a binding sees only the
        /// value present when it reads.
        /// </summary>
        public bool HolisticFeedbackVisible { get; set; }
        public bool PerCriteriaVisible { get; set; }
        public bool WrittenQuestionBankPickerEnabled { get; set; }
        public bool MethodNotSelected { get; set; }
        public bool AssessmentTemplatePopupVisible { get; set; }
        public ObservableCollection<Method> PrimaryMethodForDBDisplay { get; set; }

        public PlanAssessmentTaskViewModel()
        {
            Title = "Assessment Task";
        }

        /// <summary>
        /// The methods the picker offers, as UpdateMethodList lists them.
        /// </summary>
        public ObservableCollection<Method> GetPrimaryMethodsForPicker()
        {
            // Builds a fresh collection on each call from the organisation's methods; it does not
            // touch PrimaryMethodsUI or the current selection.
            return new ObservableCollection<Method>(_methodDataService.GetPrimaryMethodsForAssessmentTask(_appStateHolder.OrganisationID));
        }

        public void OnAppearing()
        {
            // While _appStateHolder.PoppingViews is set, the whole rebuild is skipped and the
            // current values stay. OnDisappearing skips saving under the same flag.
            if (!_appStateHolder.PoppingViews)
            {
                SetupComplete = false;

                // Plan is reloaded only when the app state holds a plan mobile ID. The rest of
                // this method reads Plan (its MobileID, LearnerID and edit rights), so otherwise
                // Plan must already be set.
                if(_appStateHolder.PlanMobileID > 0)
                {
                    Plan = _planUtilService.GetPlanByMobileID(_appStateHolder.PlanMobileID);
                }

                int existingPlanTaskMobileID = _appStateHolder.PlanTaskMobileID;
                // A positive task mobile ID loads the existing task. Its dates are copied only
                // when present, otherwise StartDate and DueOn keep their previous values. An ID of
                // zero or less creates and stores a new task instead.
                if(existingPlanTaskMobileID > 0)
                {
                    PlanTask = _planTaskUtilService.LoadPlanTask(existingPlanTaskMobileID);
                    if (PlanTask != null)
                    {
                        if (PlanTask.StartOn.HasValue)
                        {
                            StartDate = PlanTask.StartOn.Value;
                        }
                        if (PlanTask.DueOn.HasValue)
                        {
                            DueOn = PlanTask.DueOn.Value;
                        }
                    }
                }
                else
                {
                    CreatePlanTask();
                }

                // The order matters. The method list must exist before UpdateMethods reads the
                // selected method, SetupStartedBy then reads that method's learner setting, and
                // UpdateTemplateButtons restyles the tab buttons and fills the template list.
                UpdateMethodList();
                UpdateMethods();
                UpdateHolisticPerCriteria();
                SetupStartedBy();
                UpdateTemplateButtons();
                ActivityTaskDetails = PlanTask.Description != null ? PlanTask.Description : "";
                UpdateAssessmentTemplateList();
                UpdateWrittenQuestions();

                // A stored template ID is fetched and assigned. Through the SelectedTemplate
                // setter this locks the controls and reapplies the template's method, description,
                // assessment type and criteria. Without a template, UpdateSelectedTemplate unlocks
                // the controls according to edit rights.
                if (PlanTask.AssessmentTemplateID.HasValue && PlanTask.AssessmentTemplateID > 0)
                {
                    SelectedTemplate = _assessmentTemplateDataService.GetAssessmentTemplateById(PlanTask.AssessmentTemplateID.Value);
                }
                else
                {
                    UpdateSelectedTemplate();
                }
                // Assigning the switch last means its setter, when the value changes, runs
                // UpdateTemplateButtons against the final template state.
                UseTemplateSwitch = SelectedTemplate != null;

                SetupComplete = true;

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

        private void UpdateHolisticPerCriteria()
        {
            if (PlanTask.AssessmentType == AssessmentType.NONE || PlanTask.AssessmentType == AssessmentType.Holistic)
            {
                Holistic = true;
                PerCriteria = false;
            }
            else if (PlanTask.AssessmentType == AssessmentType.PerCriteria)
            {
                Holistic = false;
                PerCriteria = true;
            }
        }

        private void CreatePlanTask()
        {
            Console.WriteLine("Create Plan Assessment Task");
            // The due date is the organisation's default completion days after today. With a
            // setting of 14, StartDate is today's date at midnight and DueOn is 14 days later. The
            // new task starts as assessor-started and holistic, with no method or template.
            // CreatePlanTask stores it at once, and the task it returns replaces the local one.
            int defaultDays = _organisationUtilService.GetOrganisationSettingValue("DefaultTaskCompletionDays");
            StartDate = DateTime.Now.Date;
            DueOn = StartDate.AddDays(defaultDays);
            AssessorStartedBy = true;
            LearnerStartedBy = false;
            EmployerStartedBy = false;
            PlanTask = new PlanTask() { PlanMobileID = Plan.MobileID, ID = 0, StartedBy = PlanTaskStartBy.Assessor, StartOn = StartDate.Date, DueOn = DueOn.Date, Type = PlanTaskType.NewAssessment, MethodID = 0, AssessmentTemplateID = 0, AssessmentType = AssessmentType.Holistic };
            PlanTask = _planTaskUtilService.CreatePlanTask(PlanTask);
        }

        private void SetupStartedBy()
        {
            // Rebuilds the three starter flags from PlanTask.StartedBy after clearing them all.
            // The employer option shows only when the plan's learner has a DefaultEmployerID above
            // zero. The learner option shows when the selected method allows LearnerCanStart, or
            // always when no method is chosen. A stored starter whose option is hidden falls back
            // to Assessor, and PlanTask.StartedBy is rewritten; a value that is none of the three
            // leaves every flag false.
            User learner = _userDataService.GetUserById(Plan.LearnerID);
            Method method = SelectedPrimaryMethod;

            bool employerIsVisible = learner.DefaultEmployerID > 0;

            AssessorStartedVisible = true;
            EmployerStartedVisible = employerIsVisible;

            AssessorStartedBy = false;
            LearnerStartedBy = false;
            EmployerStartedBy = false;

            if (SelectedPrimaryMethod != null && SelectedPrimaryMethod.ID > 0)
            {
                bool LearnerIsVisible = method != null && _methodDataService.GetPrimaryMethodSettings(method.ID, MethodSetting.LearnerCanStart);
                LearnerStartedVisible = LearnerIsVisible;

                if(PlanTask.StartedBy == PlanTaskStartBy.Assessor)
                {
                    AssessorStartedBy = true;
                }
                else if(PlanTask.StartedBy == PlanTaskStartBy.Learner)
                {
                    if(LearnerIsVisible)
                    {
                        LearnerStartedBy = true;
                        PlanTask.StartedBy = PlanTaskStartBy.Learner;
                    }
                    else
                    {
                        AssessorStartedBy = true;
                        PlanTask.StartedBy = PlanTaskStartBy.Assessor;
                        LearnerStartedBy = false;
                    }
                    
                }
                else if(PlanTask.StartedBy == PlanTaskStartBy.Employer)
                {
                    // For example, an employer-started task whose learner has DefaultEmployerID 0
                    // shows as assessor-started and is saved that way.
                    if(employerIsVisible)
                    {
                        EmployerStartedBy = true;
                    }
                    else
                    {
                        AssessorStartedBy = true;
                        PlanTask.StartedBy = PlanTaskStartBy.Assessor;
                        EmployerStartedBy = false;
                    }
                }
            }
            else
            {
                LearnerStartedVisible = true;
                if (PlanTask.StartedBy == PlanTaskStartBy.Assessor)
                {
                    AssessorStartedBy = true;
                }
                else if (PlanTask.StartedBy == PlanTaskStartBy.Learner)
                {
                    LearnerStartedBy = true;
                }
                else if (PlanTask.StartedBy == PlanTaskStartBy.Employer)
                {
                    if (employerIsVisible)
                    {
                        EmployerStartedBy = true;
                    }
                    else
                    {
                        AssessorStartedBy = true;
                        PlanTask.StartedBy = PlanTaskStartBy.Assessor;
                        EmployerStartedBy = false;
                    }
                }

            }
        }

        private void UpdateMethodList()
        {
            List<Method> methodList = _methodDataService.GetPrimaryMethodsForAssessmentTask(_appStateHolder.OrganisationID);
            PrimaryMethodsUI = new ObservableCollection<Method>();
            // With no methods synced, the picker shows one placeholder with ID 0. The selection,
            // the app state's method and the picker title are all cleared.
            if (methodList.Count == 0)
            {
                PrimaryMethodsUI.Add(new Method { ID = 0, MobileID = 0, Name = "Please do a centre sync" });
                SetSelectedPrimaryMethod(0);
                _appStateHolder.PrimaryMethod = null;
                PrimaryMethodPickerTitle = "";
            }
            else
            {
                foreach (Method method in methodList)
                {
                    PrimaryMethodsUI.Add(method);
                }
                // With methods present, the task's stored MethodID is selected. A MethodID of 0
                // leaves SelectedPrimaryMethod as it is and clears only the app state's method and
                // the title.
                if (PlanTask.MethodID > 0)
                {
                    SetSelectedPrimaryMethod(PlanTask.MethodID);
                }
                else
                {
                    _appStateHolder.PrimaryMethod = null;
                    PrimaryMethodPickerTitle = "";
                }
            }
        }

        private void UpdateMethods()
        {
            // Acts only for a real method (ID above zero). It writes the method's ID into
            // PlanTask, publishes the method to the app state and the picker title, and recomputes
            // learner visibility. If the method forbids learner starts on a learner-started task,
            // the flags move to Assessor, and UpdateStorage later derives StartedBy from them. The
            // written-question forms are refreshed last because they depend on the method's
            // category.
            if (SelectedPrimaryMethod != null && SelectedPrimaryMethod.ID > 0)
            {
                if(SelectedPrimaryMethod.ID > 0)
                {
                    PlanTask.MethodID = SelectedPrimaryMethod.ID;
                }
                else
                {
                    PlanTask.MethodID = 0;
                    SelectedPrimaryMethod = null;
                }
                _appStateHolder.PrimaryMethod = SelectedPrimaryMethod;
                PrimaryMethodPickerTitle = SelectedPrimaryMethod?.Name;

                bool LearnerIsVisible = SelectedPrimaryMethod != null && _methodDataService.GetPrimaryMethodSettings(SelectedPrimaryMethod.ID, MethodSetting.LearnerCanStart);
                LearnerStartedVisible = LearnerIsVisible;
                if(!LearnerIsVisible && PlanTask.StartedBy == PlanTaskStartBy.Learner)
                {
                    LearnerStartedVisible = false;
                    LearnerStartedBy = false;
                    AssessorStartedBy = true;
                }
                UpdateWrittenQuestions();
            }
        }

        private void UpdateWrittenQuestions()
        {
            // An existing collection is cleared and kept, so bindings to it stay attached. It
            // stays empty for any method outside the WrittenQuestions category, which hides the
            // picker through WrittenQuestionVisible.
            if (WrittenQuestionUI == null)
            {
                WrittenQuestionUI = new ObservableCollection<WrittenQuestionForm>();
            }
            else
            {
                WrittenQuestionUI.Clear();
            }

            if (SelectedPrimaryMethod != null && SelectedPrimaryMethod.MethodCategory == MethodCategory.WrittenQuestions)
            {
                
                // Forms come from the organisation first, then those authored by the logged-in
                // user. Null entries are skipped, and the picker receives new objects holding the
                // listed fields.
                List<WrittenQuestionForm> writtenQuestionsForms = _writtenQuestionFormDataService.GetWrittenQuestionFormsByOrganisationID(_appStateHolder.OrganisationID);
                writtenQuestionsForms.AddRange(_writtenQuestionFormDataService.GetWrittenQuestionFormsByAuthorID(_appStateHolder.LoggedInUser.ID));

                WrittenQuestionForm currentWrittenQuestionForm = null;


                foreach (WrittenQuestionForm writtenQuestionForm in writtenQuestionsForms)
                {
                    if (writtenQuestionForm != null)
                    {
                        WrittenQuestionUI.Add(new WrittenQuestionForm()
                        {
                            MobileID = writtenQuestionForm.MobileID,
                            AuthorID = writtenQuestionForm.AuthorID,
                            ID = writtenQuestionForm.ID,
                            Name = writtenQuestionForm.Name,
                            OrganisationID = writtenQuestionForm.OrganisationID,
                            Questions = writtenQuestionForm.Questions
                        });
                        if (PlanTask != null && PlanTask.WrittenQuestionFormID == writtenQuestionForm.ID)
                        {
                            currentWrittenQuestionForm = writtenQuestionForm;
                        }
                    }
                }
                OnPropertyChanged("WrittenQuestionUI");

                // A stored form ID found among the fetched forms is reselected, which writes it
                // back to PlanTask and sets up its criteria. The criteria setup that follows runs
                // for any written-questions method, whether or not a form matched.
                if (currentWrittenQuestionForm != null)
                {
                    SelectedWrittenQuestion = currentWrittenQuestionForm;
                    SelectedWrittenQuestionTitle = currentWrittenQuestionForm?.Name;
                }
                _writtenQuestionFormUtilService.SetupWrittenQuestionCriteria(PlanTask);
            }
            WrittenQuestionVisible = WrittenQuestionUI.Count > 0;
        }

        private void UpdateFromAssessmentTemplate()
        {
            if (SelectedTemplate != null)
            {
                // Selecting the template's method may reload PlanTask through the
                // SelectedPrimaryMethod setter, so the template's other values are written only
                // afterwards. A template method ID of 0 keeps the current method.
                if(SelectedTemplate.MethodID > 0)
                {
                    SetSelectedPrimaryMethod(SelectedTemplate.MethodID);
                }
                PlanTask.Description = SelectedTemplate.AssessmentTitle;
                // The cast keeps the underlying number, so the EvidenceType value is read as the
                // AssessmentType with the same value. UpdateHolisticPerCriteria then sets the
                // flags to match.
                PlanTask.AssessmentType = (AssessmentType)SelectedTemplate.EvidenceType;
                UpdateHolisticPerCriteria();

                // Criteria are replaced, not merged. Each template entry is looked up by RuleID,
                // and rules that cannot be found are left out. A template with null Criteria keeps
                // the task's existing criteria.
                if (SelectedTemplate.Criteria != null)
                {
                    PlanTask.Criteria = new List<Rule>();
                    foreach (AssessmentTemplateCriteria templateCriteria in SelectedTemplate.Criteria)
                    {
                        if (templateCriteria != null)
                        {
                            Rule rule = _ruleDataService.GetLearningAimRuleByRuleID(templateCriteria.RuleID);
                            if (rule != null)
                            {
                                PlanTask.Criteria.Add(rule);
                            }
                        }
                    }
                }
                ActivityTaskDetails = PlanTask.Description;
                SetupStartedBy();
            }
        }

        private void SetSelectedPrimaryMethod(int method)
        {
            // A positive ID selects a method and zero or less clears it. Because the property
            // setter runs in full, changing to another real method can delete written-question
            // criteria, and after setup UpdateMethods runs as well.
            if (method > 0)
            {
                PlanTask.MethodID = method;
                // The picker's own item, so that it shows as chosen.
                SelectedPrimaryMethod = PrimaryMethodsUI?.FirstOrDefault(m => m.ID == method) ?? _methodDataService.GetPrimaryMethodByID(method);
            }
            else
            {
                PlanTask.MethodID = 0;
                SelectedPrimaryMethod = null;
            }

            _appStateHolder.PrimaryMethod = SelectedPrimaryMethod;
            PrimaryMethodPickerTitle = SelectedPrimaryMethod?.Name;
        }

        private void ClearTemplate()
        {
            Console.WriteLine("ClearTemplate");
            SelectedTemplate = null;
            SelectedTemplateTitle = "";
            CentreTemplatesSelected = true;
            MyTemplatesSelected = false;

            if (PlanTask != null)
            {
                PlanTask.AssessmentTemplateID = 0;
                PlanTask.Criteria = new List<Rule>();
                PlanTask.AssessmentType = AssessmentType.Holistic;
                SetSelectedPrimaryMethod(0);
                ActivityTaskDetails = PlanTask.Description;
                UpdateMethods();
                SetupStartedBy();

            }
            Console.WriteLine($"ClearTemplate - SelectedTemplate: {SelectedTemplate}");
        }

        private void UpdateSelectedTemplate()
        {
            Console.WriteLine("UpdateSelectedTemplate");
            // A template fixes the method, starter and assessment type, so those controls are
            // disabled before the template is applied. Without a template they follow the plan's
            // edit rights. The switch and tab enable states are set separately in
            // UpdateTemplateButtons.
            if (SelectedTemplate != null)
            {
                Console.WriteLine($"UpdateSelectedTemplate - SelectedTemplate: {SelectedTemplate}");
                SelectedTemplateTitle = SelectedTemplate.AssessmentTitle;
                PrimaryMethodPickerEnabled = false;
                AssessorStartedByEnabled = false;
                LearnerStartedByEnabled = false;
                EmployerStartedByEnabled = false;
                HolisticEnabled = false;
                PerCriteriaEnabled = false;
                UpdateFromAssessmentTemplate();
            }
            else
            {
                SelectedTemplateTitle = "";
                bool withAssessorCanEdit = _planUtilService.WithAssessorCanEdit(Plan);
                PrimaryMethodPickerEnabled = withAssessorCanEdit;
                AssessorStartedByEnabled = withAssessorCanEdit;
                LearnerStartedByEnabled = withAssessorCanEdit;
                EmployerStartedByEnabled = withAssessorCanEdit;
                HolisticEnabled = withAssessorCanEdit;
                PerCriteriaEnabled = withAssessorCanEdit;
            }
        }

        private void UpdateTemplateButtons()
        {
            bool withAssessorCanEdit = _planUtilService.WithAssessorCanEdit(Plan);
            // The switch needs edit rights, the organisation flag UseAssessmentPlanTemplates and
            // at least one centre or personal template. For example, with edit rights, the flag
            // on, no centre templates and two personal ones, the switch and the My Templates tab
            // are enabled and the centre tab is not. Single & and | on bools give the same results
            // as && and || here, because every operand is already computed.
            bool useTemplateFlag = withAssessorCanEdit && _organisationUtilService.GetOrganisationSettingFlag("UseAssessmentPlanTemplates");
            bool learnerVisible = SelectedPrimaryMethod != null && _methodDataService.GetPrimaryMethodSettings(SelectedPrimaryMethod.ID, MethodSetting.LearnerCanStart);

            List<AssessmentTemplate> centreTemplateTempArray = _assessmentTemplateDataService.GetCentreTemplatesByOrganisationId(_appStateHolder.OrganisationID).ToList();
            List<AssessmentTemplate> myTemplatesTempArray = _assessmentTemplateDataService.GetMyTemplatesByUserId(_appStateHolder.LoggedInUser.ID).ToList();

            bool centreTemplateFlag = centreTemplateTempArray.Count > 0;
            bool myTemplateFlag = myTemplatesTempArray.Count > 0;

            UseTemplateEnabled = withAssessorCanEdit & useTemplateFlag && (centreTemplateFlag | myTemplateFlag);
            SelectTemplatePickerEnabled = withAssessorCanEdit && UseTemplateEnabled;

            CentreTemplateEnabled = centreTemplateFlag & withAssessorCanEdit;
            MyTemplateEnabled = myTemplateFlag & withAssessorCanEdit;

            // With a template chosen, the tab whose list contains it is highlighted. The centre
            // list is checked first, and the centre tab is also used when neither list has it. The
            // starter options reopen as far as edit rights and the method's LearnerCanStart
            // setting allow.
            if (SelectedTemplate != null)
            {
                List<AssessmentTemplate> centreTemplateElement = centreTemplateTempArray.Where(t => (t.ID == SelectedTemplate.ID)).ToList();
                List<AssessmentTemplate> myTemplateElement = myTemplatesTempArray.Where(t => (t.ID == SelectedTemplate.ID)).ToList();

                if (centreTemplateElement.Count > 0)
                {
                    CentreTemplatesSelected = true;
                    MyTemplatesSelected = false;
                }
                else if (myTemplateElement.Count > 0)
                {
                    CentreTemplatesSelected = false;
                    MyTemplatesSelected = true;
                }
                else
                {
                    CentreTemplatesSelected = true;
                    MyTemplatesSelected = false;
                }
                LearnerStartedByEnabled = withAssessorCanEdit && learnerVisible;
                AssessorStartedByEnabled = withAssessorCanEdit;
            }
            else
            {
                // Without a template, the switch is enabled on edit rights and the organisation
                // flag alone. This replaces the value computed above, which also required
                // templates to exist.
                CentreTemplatesSelected = true;
                MyTemplatesSelected = false;
                UseTemplateEnabled = withAssessorCanEdit && useTemplateFlag;
                PrimaryMethodPickerEnabled = withAssessorCanEdit;
            }
            // UpdateMethods, the restyling and the template list refresh run on every call,
            // whichever branch was taken.
            UpdateMethods();
            UpdateTemplateButtonColour();
            UpdateAssessmentTemplateList();
            Console.WriteLine($"UpdateTemplateButtons - SelectedTemplate: {SelectedTemplate}");
        }

        private void UpdateTemplateButtonColour()
        {
            // The two checks are independent. If both flags were true, the My Templates styling,
            // applied second, would win; with neither set, the buttons keep their colours.
            if (CentreTemplatesSelected)
            {
                CentreButton.TextColor = Color.Blue;
                CentreButton.BackgroundColor = Color.FromHex("#E5EAFB");
                AssessorButton.TextColor = Color.Black;
                AssessorButton.BackgroundColor = Color.Transparent;
            }
            if (MyTemplatesSelected)
            {
                CentreButton.TextColor = Color.Black;
                CentreButton.BackgroundColor = Color.Transparent;
                AssessorButton.TextColor = Color.Blue;
                AssessorButton.BackgroundColor = Color.FromHex("#E5EAFB");
            }
        }

        private void UpdateAssessmentTemplateList()
        {
            // The list follows the selected tab. TemplateUI is rebuilt only when the query returns
            // at least one template; otherwise it keeps its earlier entries and no change is
            // raised.
            if(CentreTemplatesSelected)
            {
                AssessmentTemplateList = _assessmentTemplateDataService.GetCentreTemplatesByOrganisationId(_appStateHolder.OrganisationID);
            }
            else if(MyTemplatesSelected)
            {
                AssessmentTemplateList = _assessmentTemplateDataService.GetMyTemplatesByUserId(_appStateHolder.LoggedInUser.ID);
            }
            else
            {
                AssessmentTemplateList = _assessmentTemplateDataService.GetCentreTemplatesByOrganisationId(_appStateHolder.LoggedInUser.ID);
            }

            if (AssessmentTemplateList != null && AssessmentTemplateList.Count > 0)
            {
                if (TemplateUI == null)
                {
                    TemplateUI = new ObservableCollection<AssessmentTemplate>();
                }
                else
                {
                    TemplateUI.Clear();
                }

                foreach (AssessmentTemplate template in AssessmentTemplateList)
                {
                    template.AssessmentTitle = template.AssessmentTitle;
                    TemplateUI.Add(template);
                }

                OnPropertyChanged("TemplateUI");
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
            // Navigation passes this view model to the attachment page, and the outcomes command
            // below does the same for the criteria page.
            await _navigationService.NavigateToAsync<PlanAssessmentTaskAttachmentViewModel>(this);
        }

        private async void OnOutcomesButtonCommandAsync(object obj)
        {
            await _navigationService.NavigateToAsync<PlanAssessmentTaskCriteriaViewModel>(this);
        }

        private void OnCentreTemplatesPressedCommand()
        {
            // Pressing either tab while a template is chosen clears that template, even when the
            // pressed tab is already selected. The tab flags, colours and template list are then
            // refreshed for the chosen tab.
            if (SelectedTemplate != null)
            {
                ClearTemplate();
            }
            CentreTemplatesSelected = true;
            MyTemplatesSelected = false;
            UpdateTemplateButtonColour();
            UpdateAssessmentTemplateList();
        }

        private void OnMyTemplatesPressedCommand()
        {
            if (SelectedTemplate != null)
            {
                ClearTemplate();
            }
            CentreTemplatesSelected = false;
            MyTemplatesSelected = true;
            UpdateTemplateButtonColour();
            UpdateAssessmentTemplateList();
        }

        private void UpdateStorage()
        {
            // Nothing is saved without a Plan. The starter is derived from the flags, checking
            // Learner before Assessor before Employer, and is Assessor when none is set. The
            // assessment type is PerCriteria only when that flag is set and Holistic is not.
            if (Plan != null)
            {
                PlanTaskStartBy startedBy = PlanTaskStartBy.Assessor;
                if (LearnerStartedBy)
                {
                    startedBy = PlanTaskStartBy.Learner;
                }
                else if (AssessorStartedBy)
                {
                    startedBy = PlanTaskStartBy.Assessor;
                }
                else if (EmployerStartedBy)
                {
                    startedBy = PlanTaskStartBy.Employer;
                }
                
                if (PlanTask != null)
                {
                    if (Holistic)
                    {
                        PlanTask.AssessmentType = AssessmentType.Holistic;
                    }
                    else if (PerCriteria)
                    {
                        PlanTask.AssessmentType = AssessmentType.PerCriteria;
                    }
                    else
                    {
                        PlanTask.AssessmentType = AssessmentType.Holistic;
                    }

                    // The task's MobileID comes from the app state and is written back there after
                    // SavePlanTask; OnAppearing reads it to decide between loading and creating a
                    // task. Template, method and written-question IDs are stored as 0 when nothing
                    // is selected.
                    PlanTask.MobileID = _appStateHolder.PlanTaskMobileID;
                    PlanTask.PlanMobileID = Plan.MobileID;
                    PlanTask.Type = PlanTaskType.NewAssessment;
                    PlanTask.StartedBy = startedBy;
                    PlanTask.StartOn = StartDate.Date;
                    PlanTask.DueOn = DueOn.Date;
                    PlanTask.Description = ActivityTaskDetails;
                    PlanTask.AssessmentTemplateID = SelectedTemplate != null ? SelectedTemplate.ID : 0;
                    PlanTask.MethodID = SelectedPrimaryMethod != null ? SelectedPrimaryMethod.ID : 0;
                    PlanTask.WrittenQuestionFormID = SelectedWrittenQuestion != null ? SelectedWrittenQuestion.ID : 0;
                    Console.WriteLine($"UpdateStorage - SelectedTemplate: {SelectedTemplate}");
                    _planTaskUtilService.SavePlanTask(PlanTask);
                    _appStateHolder.PlanTaskMobileID = PlanTask.MobileID;
                }
                _utilService.OutputObjectToConsole(PlanTask, null);
            }
        }
    }
}
