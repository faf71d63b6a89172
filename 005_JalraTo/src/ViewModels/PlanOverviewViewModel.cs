/*
 * Backs a screen that shows one assessment plan and lets the user pick its next visit (a new one
 * or one of the learner's existing visits), its visit types, learner status and title, then writes
 * those choices back to the plan. OnAppearing loads the plan from the navigation parameter and
 * calls SetupUI. SetupUI fills the bound properties with SetupComplete held false, so property
 * setters do not yet change the plan, then sets it true and copies the visit to the screen. After
 * that, the radio buttons, the planned-visit switch and the visit pickers edit Plan.Visit through
 * SetNewNextVisit, SetExistingNextVisit and ClearNextVisit. UpdateStorage copies the screen values
 * back into the plan and saves it for assessors; it runs on disappearing, on close and whenever a
 * visit-type pick is re-checked.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Ninject;
using JalraTo.Models;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace JalraTo.ViewModels;

public class PlanOverviewViewModel : PlanBaseViewModel
{
    /// <summary>
    /// Services are resolved from the app container once, when the view model is created.
    /// </summary>
    private readonly IUserDataService _userDataService = App.Container.Get<IUserDataService>();
    private readonly ILearnerStatusDataService _learnerStatusDataService = App.Container.Get<ILearnerStatusDataService>();
    private readonly IVisitDataService _visitDataService = App.Container.Get<IVisitDataService>();
    private readonly IOrganisationUtilService _organisationUtilService = App.Container.Get<IOrganisationUtilService>();

    /// <summary>
    /// Whether the learner may see this plan's status; only UpdateLearnerStatus sets it.
    /// </summary>
    private bool _showToLearner;

    /// <summary>
    /// Null until UpdateLearnerStatus runs with the organisation's learner-status setting on;
    /// LearnerStatus(int) searches this list.
    /// </summary>
    private List<LearnerStatus>? _learnerStatuses;

    /// <summary>
    /// When filled, the first item is a "None" entry with ID 0, followed by the non-null
    /// organisation statuses.
    /// </summary>
    private ObservableCollection<object>? _learnerStatusUI;


    private LearnerStatus? _selectedLearnerStatus;


    private bool _newVisitEnabled;

    private bool _existingVisitEnabled;
    private bool _nextVisitLocationVisible;
    private bool _nextVisitLocationEnabled;
    private bool _setNextPlannedVisit;
    private bool _radioButtonNewIsChecked;
    private bool _radioButtonExistingIsChecked;



    /// <summary>
    /// Visits offered for the "existing" choice; _existingVisitUI holds one VisitUI per non-null
    /// entry, in the same order.
    /// </summary>
    private List<Visit> _existingVisits;
    private ObservableCollection<object> _existingVisitUI;



    private VisitUI? _selectedExistingVisit;

    private VisitType _visitType;

    private string _visitTypeString;

    private string _startDateString;

    private string _startTimeString;

    private string _endDateString;

    private string _endTimeString;

    /// <summary>
    /// Holds only the date part, because the setter drops the time.
    /// </summary>
    private DateTime _assessmentPlanDate;

    private string _nextVisitTypeString;

    /// <summary>
    /// The next visit's start is this date plus _nextStartTime, and its end is _nextEndDate plus
    /// _nextEndTime; UpdateStorage recombines them.
    /// </summary>
    private DateTime _nextStartDate;

    private TimeSpan _nextStartTime;

    private DateTime _nextEndDate;

    private TimeSpan _nextEndTime;

    private PlanStatus _status;

    private string _planTitle;

    private string _location;
    
    private Color _TitleEntryColour;

    private bool _showNextButtonVisible;

    private bool _showStartButtonVisible;
    private DateTime _createdDate;

    private string _userFullName;

    private string _profileImagePath;

    /// <summary>
    /// False while OnAppearing and SetupUI fill the screen, so setters that would change or save
    /// the plan do nothing until setup ends.
    /// </summary>
    private bool SetupComplete;

    private ObservableCollection<object> _visitTypeUI;


    private VisitTypeModel _selectedVisitType;

    private VisitTypeModel _selectedNextVisitType;
    
    private string _nextLocationEntry;
    private bool _showNextLocationTextField;


    private bool _createPlanButtonActive;
    private bool _showDialogue;

    private string _newRadioButtonLabel;

    /// <summary>
    /// Each read of these command properties builds a new Command bound to its handler.
    /// </summary>
    public ICommand EditReviewButton => new Command(OnEditReviewButton);
    public ICommand NextButtonCommand => new Xamarin.Forms.Command(obj=>OnNextButtonCommand(obj));
    public ICommand StartButtonCommand => new Command(OnStartButtonCommand);
    public ICommand CompletedAssessmentButtonCommand =>  new Command(OnCompletedAssessmentButtonCommand);

    public ICommand UnitsSignedOffButtonCommand =>  new Command(OnUnitsSignedOffButtonCommand);


    

    public bool ShowToLearner
    {
        get => _showToLearner;
        set => SetProperty(ref _showToLearner, value);
    }

    public List<LearnerStatus>? LearnerStatuses
    {
        get => _learnerStatuses;
        set => SetProperty(ref _learnerStatuses, value);
    }
    
   public ObservableCollection<object>? LearnerStatusUI
   {
       get => _learnerStatusUI;
       set => SetProperty(ref _learnerStatusUI, value);
   }

    /// <summary>
    /// Ends up as the organisation status that matches the plan's stored status, or null;
    /// UpdateStorage maps the user's pick back to an ID.
    /// </summary>
    public LearnerStatus? SelectedLearnerStatus
    {
        get => _selectedLearnerStatus;
        set
        {
              SetProperty(ref _selectedLearnerStatus, value);
        }
    }

    // visit
    public bool NewVisitEnabled
    {
        get => _newVisitEnabled;
        set => SetProperty(ref _newVisitEnabled, value);
    }

    public bool ExistingVisitEnabled
    {
        get => _existingVisitEnabled;
        set => SetProperty(ref _existingVisitEnabled, value);
    }

    public bool NextVisitLocationVisible
    {
        get => _nextVisitLocationVisible;
        set => SetProperty(ref _nextVisitLocationVisible, value);
    }
    
    public bool NextVisitLocationEnabled
    {
        get => _nextVisitLocationEnabled;
        set => SetProperty(ref _nextVisitLocationEnabled, value);
    }

    /// <summary>
    /// After setup, switching this on attaches a new next visit through SetNewNextVisit and
    /// switching it off detaches the visit through ClearNextVisit; during setup only the flag is
    /// stored.
    /// </summary>
    public bool SetNextPlannedVisit
    {
        get => _setNextPlannedVisit;
        set
        {
            if (_setNextPlannedVisit != value)
            {
                Console.WriteLine($"SetNextPlannedVisit - {value}");
                SetProperty(ref _setNextPlannedVisit, value);
                      
                if (SetupComplete)
                {
                   if (value)
                   {
                      SetNewNextVisit();
                   }
                   else
                   {
                      ClearNextVisit();
                   }                   
                }
            }
        }
    }

    /// <summary>
    /// Only a change to true acts, and only after setup; unchecking is left to the other radio
    /// button's setter.
    /// </summary>
    public bool RadioButtonNewIsChecked
    {
        get => _radioButtonNewIsChecked;
        set
        {
            if (_radioButtonNewIsChecked != value)
            {
                Console.WriteLine($"NewIsChecked - {value}");
                SetProperty(ref _radioButtonNewIsChecked, value);
                
                if (SetupComplete)
                {

                if (value)
                {
                    Console.WriteLine($"PlanOverviewViewModel - NewIsChecked - SetNewNextVisit");
                    SetNewNextVisit();
                }
                }
            }
        }
    }
    
    /// <summary>
    /// Works like RadioButtonNewIsChecked, except that a change to true attaches an existing visit
    /// through SetExistingNextVisit.
    /// </summary>
    public bool RadioButtonExistingIsChecked
    {
        get => _radioButtonExistingIsChecked;
        set
        {
            if (_radioButtonExistingIsChecked != value)
            {
                Console.WriteLine($"ExistingIsChecked - {value}");
                SetProperty(ref _radioButtonExistingIsChecked, value);
                
                if (SetupComplete)
                {
                    if (value)
                    {
                        Console.WriteLine($"PlanOverviewViewModel - ExistingIsChecked - SetExistingNextVisit");
                        SetExistingNextVisit();
                    }
                }
            }
        }
    }

    public List<Visit> ExistingVisits
    {
        get => _existingVisits;
        set => SetProperty(ref _existingVisits, value);
    }
    
    public ObservableCollection<object> ExistingVisitUI
    {
        get => _existingVisitUI;
        set => SetProperty(ref _existingVisitUI, value);
    }

    /// <summary>
    /// Unlike the radio buttons, this setter acts at any time, not only after setup.
    /// </summary>
    public VisitUI? SelectedExistingVisit
    {
        get => _selectedExistingVisit;
        
         set
            {
                if (_selectedExistingVisit != value)
                {
                    Console.WriteLine("PlanOverviewViewModel - SelectedExistingVisit");
                    SetProperty(ref _selectedExistingVisit ,value);
                    // The visit is re-read from storage by its MobileID instead of being taken
                    // from the list item. If nothing is found, Plan.Visit becomes null, the IDs
                    // keep their old values and UpdateUIVisit shows nothing new. Setting null only
                    // clears the selection and leaves the plan alone.
                    if (Plan != null && value != null && value.Visit != null)
                    {
                       Plan.Visit = _visitDataService.GetVisitByMobileID(value.Visit.MobileID);
                       if (Plan.Visit != null)
                       {
                          Plan.VisitID = Plan.Visit.ID;
                          Plan.VisitMobileID = Plan.Visit.MobileID;
                       }
                       UpdateUIVisit();
                    }
                }
            }
         }


    public VisitType VisitType
    {
        get => _visitType;
        set => SetProperty(ref _visitType, value);
    }

    public string VisitTypeString
    {
        get => _visitTypeString;
        set => SetProperty(ref _visitTypeString, value);
    }

    public string StartDateString
    {
        get => _startDateString;
        set => SetProperty(ref _startDateString, value);
    }

    public string StartTimeString
    {
        get => _startTimeString;
        set => SetProperty(ref _startTimeString, value);
    }

    public string EndDateString
    {
        get => _endDateString;
        set => SetProperty(ref _endDateString, value);
    }

    public string EndTimeString
    {
        get => _endTimeString;
        set => SetProperty(ref _endTimeString, value);
    }

    /// <summary>
    /// Example: a value at 14:30 on some day is stored as midnight of that day, so this property
    /// never carries a time.
    /// </summary>
    public DateTime AssessmentPlanDate
    {
        get => _assessmentPlanDate;
        set
        {
            if (_assessmentPlanDate != value)
            {
                var updatedValue = value.Date;
                SetProperty(ref _assessmentPlanDate, updatedValue);
            }
        }
    }


    public string NextVisitTypeString
    {
        get => _nextVisitTypeString;
        set => SetProperty(ref _nextVisitTypeString, value);
    }

    /// <summary>
    /// Drops the time part; the time of day comes from NextStartTime, which UpdateUIVisit sets from
    /// the same visit.
    /// </summary>
    public DateTime NextStartDate
    {
        get => _nextStartDate;
        set
        {
            if (_nextStartDate != value)
            {
                var updatedValue = value.Date;
                SetProperty(ref _nextStartDate, updatedValue);
            }
        }
    }

    public TimeSpan NextStartTime
    {
        get => _nextStartTime;
        set => SetProperty(ref _nextStartTime, value);
    }

    public DateTime NextEndDate
    {
        get => _nextEndDate;
        set
        {
            if (_nextEndDate != value)
            {
                var updatedValue = value.Date;
                SetProperty(ref _nextEndDate, updatedValue);
            }
        }
    }

    public TimeSpan NextEndTime
    {
        get => _nextEndTime;
        set => SetProperty(ref _nextEndTime, value);
    }

    public PlanStatus Status
    {
        get => _status;
        set => SetProperty(ref _status, value);
    }

    public string PlanTitle
    {
        get => _planTitle;
        set => SetProperty(ref _planTitle, value);
    }

    public string Location
    {
        get => _location;
        set => SetProperty(ref _location, value);
    }
    
    public Color TitleEntryColour
    {
        get => _TitleEntryColour;
        set => SetProperty(ref _TitleEntryColour, value);
    }

    public bool ShowNextButtonVisible
    {
        get => _showNextButtonVisible;
        set => SetProperty(ref _showNextButtonVisible, value);
    }

    public bool ShowStartButtonVisible
    {
        get => _showStartButtonVisible;
        set => SetProperty(ref _showStartButtonVisible, value);
    }

    public DateTime CreatedDate
    {
        get => _createdDate;
        set => SetProperty(ref _createdDate, value);
    }

    public string UserFullName
    {
        get => _userFullName;
        set => SetProperty(ref _userFullName, value);
    }

    public string ProfileImagePath
    {
        get => _profileImagePath;
        set => SetProperty(ref _profileImagePath, value);
    }

    public ObservableCollection<object>? VisitTypeUI
    {
        get => _visitTypeUI;
        set => SetProperty(ref _visitTypeUI, value);
    }


        /// <summary>
        /// Each change re-checks the create button, which after setup also runs UpdateStorage and
        /// so may save the plan.
        /// </summary>
        public VisitTypeModel SelectedVisitType
        {
            get => _selectedVisitType;
            set
            {
                   SetProperty(ref _selectedVisitType, value);
                CheckCanEnableCreateButton();
            }
        }
           

        public VisitTypeModel SelectedNextVisitType
        {
            get => _selectedNextVisitType;
            set
            {
                     SetProperty(ref _selectedNextVisitType, value);
                     // The location field is shown only for face-to-face visits, and it can be
                     // typed in only when the plan is also editable (Enabled).
                     ShowNextLocationTextField = value != null && value.ID == VisitType.FACE_TO_FACE;
                     NextVisitLocationEnabled = ShowNextLocationTextField && Enabled;
                CheckCanEnableCreateButton();
            }
        }
        
        public string NextLocationEntry
        {
            get => _nextLocationEntry;
            set => SetProperty(ref _nextLocationEntry, value);
        }

        public bool ShowNextLocationTextField
        {
            get => _showNextLocationTextField;
            set => SetProperty(ref _showNextLocationTextField, value);    
        }
        
        
        public bool CreatePlanButtonActive
        {
            get => _createPlanButtonActive;
            set => SetProperty(ref _createPlanButtonActive, value);
        }

        public bool ShowDialogue
        {
            get => _showDialogue;
            set => SetProperty(ref _showDialogue, value);
        }

        public string NewRadioButtonLabel
        {
            get => _newRadioButtonLabel;
            set => SetProperty(ref _newRadioButtonLabel, value);
        }


        
        /// <summary>
        /// Runs only for a logged-in assessor after setup. It calls UpdateStorage first, so the
        /// plan already holds the screen's dates and type when the checks run. The button is active
        /// only when a visit exists, neither its start nor its end is before now, the end is after
        /// the start, and the type is either REMOTE or FACE_TO_FACE with a non-empty location.
        /// </summary>
        private void CheckCanEnableCreateButton()
        {            
           if (_appStateHolder.IsAssessorLoggedIn() && SetupComplete)          
            {
                if (Plan == null)
                {
                    CreatePlanButtonActive = false;
                    return;
                }
                UpdateStorage();
                
                // Example: a face-to-face visit with an empty location fails the FACE_TO_FACE test
                // and falls to the last branch, which gives false because the type is not REMOTE.
                if (Plan.Visit == null)
                    CreatePlanButtonActive = false;
                else if (!(Plan.Visit.DateTo >= DateTime.Now))
                    CreatePlanButtonActive = false;
                else if (!(Plan.Visit.DateFrom >= DateTime.Now)) 
                    CreatePlanButtonActive = false;
                else if (!(Plan.Visit.DateTo > Plan.Visit.DateFrom))
                    CreatePlanButtonActive = false;
                else if (Plan.Visit.VisitTypeID == VisitType.NOT_SPECIFIED)  
                    CreatePlanButtonActive = false;
                else if (Plan.Visit.VisitTypeID == VisitType.FACE_TO_FACE && !string.IsNullOrEmpty(Plan.Visit.Location))  
                    CreatePlanButtonActive = true;
                else 
                    CreatePlanButtonActive = Plan.Visit.VisitTypeID == VisitType.REMOTE;                
            }
        }
        
        /// <summary>
        /// These are starting values only; SetupUI sets the button visibility again once a plan is
        /// loaded.
        /// </summary>
        public PlanOverviewViewModel()
        {
            NewRadioButtonLabel = "New";
            Title = "Assessment Plan Overview";
            ShowNextButtonVisible = false;
            ShowStartButtonVisible = false;
            ShowToLearner = false;

        }

        public void OnStartButtonCommand()
        {
            // The plan is replaced by whatever StartPlan returns, and the Start button is then
            // swapped for Next.
            Plan = _planUtilService.StartPlan(Plan);
            ShowNextButtonVisible=true;
            ShowStartButtonVisible=false;
         }

        public override void OnNavigationCloseButton()
        {
            // Close pops back with PoppingViews set, so OnDisappearing would skip copying the
            // screen values; they are copied first.
            UpdateStorage();
            // Saves here whether or not an assessor is logged in, while UpdateStorage saves only
            // for assessors.
            _planUtilService.SavePlan(Plan);
            NavigateBackToPlansList();
        }
        
        private async void OnNextButtonCommand(object obj)
        {
            // Passes this view model as the navigation parameter to the task list.
            await _navigationService.NavigateToAsync<PlanTaskListViewModel>(this);
        }

        private void OnEditReviewButton(object obj)
        {
            // SetupUI resets this colour to transparent each time the screen is set up.
            TitleEntryColour = Color.White;
        }
        
        private void OnCompletedAssessmentButtonCommand(object obj)
        {
            
        }
        
        private void OnUnitsSignedOffButtonCommand(object obj)
        {
            
        }

        private void RefreshLearner()
        {
            // Runs after SetupUI whether or not a plan was loaded; if the learner is not found,
            // the name and picture path keep their previous values.
            if (Plan != null)
            {
                var user = _userDataService.GetUserById(Plan.LearnerID);
                if (user != null)
                {
                    UserFullName = user.FirstName + " " + user.LastName;
                    // The picture is looked for in a ProfileImages folder under the documents
                    // folder and is named from the selected server and the learner's ID, for
                    // example "s{server}_u15_mugshot.dat" for user 15.
                    string filename=Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ProfileImages"), $"s{_appStateHolder.SelectedServer.ToString()}_u{user.ID.ToString()}_mugshot.dat");
                    ProfileImagePath = filename;
                }
            }
        }                                        

        public void OnAppearing()
        {
            // When PoppingViews is true the plan is not reloaded and the screen keeps its current
            // values.
            if (!_appStateHolder.PoppingViews)
            {
                SetupComplete = false;

                if (Parameter != null)
                {
                    Console.WriteLine($"PLanOverviewViewModel: Parameter = {Parameter}");
                    // The parameter must be an int plan ID; with no parameter, LoadPlan is called
                    // with 0.
                    Plan  = _planUtilService.LoadPlan((int) Parameter);
                }
                else
                {
                    Console.WriteLine("PLanOverviewViewModel: LoadPlan");
                    Plan  = _planUtilService.LoadPlan(0);
                }
               
                if (Plan != null)
                {
                    if (_appStateHolder.IsAssessorLoggedIn())
                    {
                        // Editing is allowed only for a logged-in assessor who may edit this plan,
                        // and only while the plan is not marked sync-ready; Enabled then drives
                        // the visit radio buttons and the location field.
                        Enabled = _planUtilService.WithAssessorCanEdit(Plan) && !Plan.SyncReady;
                    }
                    else
                    {
                        Enabled = false;
                    }
                }


                SetupUI();
            }
        }
        
        public void OnDisappearing()
        {
            // Skipped while popping views, as in OnAppearing; OnNavigationCloseButton copies the
            // values itself for that case.
            if (!_appStateHolder.PoppingViews)
            {
                UpdateStorage();
            }
        }

        /// <summary>
        /// Copies every editable screen value into Plan and, for a logged-in assessor, saves it.
        /// The default title from CheckPlanTitle is applied first.
        /// </summary>
        private void UpdateStorage()
        {
            CheckPlanTitle();
                        
            if (Plan != null)
            {
                var startDateTime = NextStartDate;
                // Example: a NextStartDate at midnight plus a NextStartTime of 09:30 gives 09:30
                // on that day. That value is converted to UTC for storage, and UpdateUIVisit
                // converts it back with ToLocalTime.
                startDateTime = startDateTime.Add(NextStartTime);

                var endDateTime = NextEndDate;
                endDateTime = endDateTime.Add(NextEndTime);

                if (Plan.Visit != null)
                {
                    Plan.Visit.DateFrom = startDateTime.ToUniversalTime();
                    Plan.Visit.DateTo = endDateTime.ToUniversalTime();
                    // The next visit's type comes from its own picker, separate from the plan's
                    // VisitType, which is set from SelectedVisitType below.
                    if (SelectedNextVisitType != null)
                    {
                        Plan.Visit.VisitTypeID = SelectedNextVisitType.ID;
                    }

                    // Only face-to-face visits keep a location; for any other type, both the
                    // stored location and the text field are emptied.
                    if (Plan.Visit.VisitTypeID == VisitType.FACE_TO_FACE)
                    {
                        Plan.Visit.Location = NextLocationEntry;
                    }
                    else
                    {
                        Plan.Visit.Location = "";
                        NextLocationEntry = "";
                    }
                    // Without a visit, the plan has no next assessment date.
                    Plan.NextAssessmentPlanOn = Plan.Visit.DateFrom;
                }
                else
                {
                    Plan.NextAssessmentPlanOn = null;
                    
                }

               // The chosen status is kept only if its ID is in LearnerStatuses; the "None" entry
               // and any unknown ID give 0.
               Plan.LearnerStatusID = SelectedLearnerStatus != null ? LearnerStatus(SelectedLearnerStatus.ID) : 0;

                if (SelectedVisitType != null)
                {
                    Plan.VisitType = SelectedVisitType.ID;
                }

                Plan.PlanOn = AssessmentPlanDate;
                Plan.Title = PlanTitle;

                Plan.Status = Status;


                // Only an existing-visit selection sets VisitMobileID here; SetNewNextVisit has
                // already set a new visit's IDs.
                if (SelectedExistingVisit != null && SelectedExistingVisit.Visit != null)
                {
                    Plan.VisitMobileID = SelectedExistingVisit.Visit.MobileID;
                }

                if (_appStateHolder.IsAssessorLoggedIn())
                {
                    _planUtilService.SavePlan(Plan);   
                }
            }
                
        }

        /// <summary>
        /// Returns id when a non-null entry in LearnerStatuses has that ID, and 0 otherwise.
        /// Example: with statuses 3 and 5 loaded, 5 gives 5 and 4 gives 0.
        /// </summary>
        private int LearnerStatus(int id)
        {
            foreach (var learnerStatus in LearnerStatuses)
            {
                if (learnerStatus != null)
                {
                    if (id == learnerStatus.ID)
                    {
                        return learnerStatus.ID; 
                    }
                }
                
                
            }
            return 0;
        }

        

        


        /// <summary>
        /// Fills every bound property from the loaded plan while SetupComplete is false, then sets
        /// SetupComplete and copies the visit to the screen. With no plan, only RefreshLearner
        /// runs.
        /// </summary>
        private void SetupUI()
        {
            if (Plan != null)
            {
                Console.WriteLine("PlanOverviewViewModel - SetupUI");
                
                // PlanOn must have a value here, because both CreatedDate and the plan date come
                // from it.
                CreatedDate = Plan.PlanOn.Value;

                AssessmentPlanDate = CreatedDate;


                PlanTitle = Plan.Title;

                Status = Plan.Status;

                CheckPlanTitle();      // A default plan title is set if the plan title is empty

                NewVisitEnabled = Enabled;
                ExistingVisitEnabled = Enabled;
                
                UpdatePanelAndButtons();

                Console.WriteLine($"PlanOverviewViewModel - SetupUI - Plan.VisitMobileID: {Plan.VisitMobileID}");
                
                SetupExistingVisits();

                // The plan's VisitMobileID decides which radio button starts checked. If it is
                // found among the learner's existing visits, Existing is checked; otherwise New
                // is.
                var visits = ExistingVisits.Where(v => v.MobileID == Plan.VisitMobileID).ToList();
                
                if (visits != null && visits.Count > 0)
                {
                    RadioButtonNewIsChecked = false;
                    RadioButtonExistingIsChecked = true;
                    // Called directly because the radio button setter does nothing while
                    // SetupComplete is false.
                    SetExistingNextVisit();
                }
                else
                {
                    RadioButtonNewIsChecked = true;
                    RadioButtonExistingIsChecked = false;
                    // A new visit already attached to the plan is remembered in the app state
                    // holder, unless one is already held. SetNewNextVisit then reuses it instead
                    // of creating a temporary visit.
                    if (Plan.Visit != null && Plan.Visit.MobileID > 0)
                    {
                        if (_appStateHolder.NewVisitForPlan == null)
                        {
                            _appStateHolder.NewVisitForPlan = Plan.Visit;    
                        }
                    }
                }
                
                // Only stores the flag here; the setter's visit changes wait for SetupComplete.
                SetNextPlannedVisit = Plan.VisitMobileID > 0;
                Console.WriteLine($"PlanOverviewViewModel - SetupUI - SetNextPlannedVisit: {SetNextPlannedVisit}");
                
                ShowNextButtonVisible = true;
                ShowStartButtonVisible = false;

                TitleEntryColour=Color.Transparent;
                
                // update learner status drop down
                UpdateLearnerStatus(); // Also takes care of 'hide from learner'

                // The three choices shared by both visit-type pickers; the first, NOT_SPECIFIED,
                // is the fallback when the plan's type matches none of them.
                VisitTypeUI = new ObservableCollection<object>
                {                   
                    new VisitTypeModel
                    {
                        ID = VisitType.NOT_SPECIFIED,
                        Title = "Not Specified",
                    },
                    new VisitTypeModel
                        { ID = VisitType.REMOTE, Title = "Remote" },
                    new VisitTypeModel
                        { ID = VisitType.FACE_TO_FACE, Title = "Face to face" }
                };

                // Both pickers' setters call CheckCanEnableCreateButton, which does nothing yet
                // because setup is not complete.
                foreach (var visitType in VisitTypeUI.Cast<VisitTypeModel>())
                {
                    if (Plan != null && Plan.VisitType == visitType.ID)
                    {
                        SelectedVisitType = visitType;
                    }

                    if (Plan != null && Plan.Visit != null && Plan.Visit.VisitTypeID == visitType.ID)
                    {
                        SelectedNextVisitType = visitType;
                    }                    
                }

                if (SelectedVisitType == null)
                {
                    SelectedVisitType = (VisitTypeModel) VisitTypeUI[0];
                }
                if (SelectedNextVisitType == null)
                {
                    SelectedNextVisitType = (VisitTypeModel) VisitTypeUI[0];
                }
                ShowNextLocationTextField = SelectedNextVisitType != null && SelectedNextVisitType.ID == VisitType.FACE_TO_FACE;

                
                
                  // Do this last
                  SetupComplete = true;  
                  // UpdateUIVisit acts only once SetupComplete is true, which is why it follows
                  // that assignment; from here on, the pickers' setters can rewrite and save the
                  // plan.
                  UpdateUIVisit();
                  
            }
            RefreshLearner();
        }

        /// <summary>
        /// Builds the list of the learner's visits that may be reused, and only when the plan has a
        /// learner; Plan.ID falls back to 0 for a plan without one. Each item's title reads "HH:mm
        /// dd/MM/yy - HH:mm dd/MM/yy - type" in local time.
        /// </summary>
        private void SetupExistingVisits()
        {
            if (Plan.LearnerID > 0)
            {
                ExistingVisits = _planDataService.GetExistingVisitsForPlan(Plan.ID ?? 0, Plan.LearnerID, Plan.AssessorID);
            }
            else
            {
                ExistingVisits = new List<Visit>();
            }
            


            ExistingVisitUI = new ObservableCollection<object>();

            foreach (var visit in ExistingVisits)
            {
                if (visit != null)
                {
                    var from = visit.DateFrom?.ToLocalTime().ToString("HH:mm dd/MM/yy");
                    var to = visit.DateTo?.ToLocalTime().ToString("HH:mm dd/MM/yy");
                    var type = VisitTypeToString(visit.VisitTypeID);

                    // Both DateFrom and DateTo must have values. The item's ID holds the visit's
                    // type ID, while Visit links to the stored visit itself.
                    var item = new VisitUI
                    {
                        DateFrom = visit.DateFrom.Value,
                        DateTo = visit.DateTo.Value,
                        Location = visit.Location,
                        Type = VisitTypeToString(visit.VisitTypeID),
                        ID = visit.VisitTypeID,
                        Title = from + " - " + to  + " - " + type,
                        Visit = visit  // Link to the actual visit
                        
                    };
                    ExistingVisitUI.Add(item);
                }   
            }
        }

        // Update the LearnerStatus ObservableCollection
        private void UpdateLearnerStatus()
        {
            // With the organisation's "UseLearnerStatus" setting off, no list is built and
            // ShowToLearner is false.
            if (_organisationUtilService.GetOrganisationSettingFlag("UseLearnerStatus"))   // Get Learner status
            {
                LearnerStatuses = _learnerStatusDataService.GetLearnerStatus(_appStateHolder.OrganisationID);

                LearnerStatusUI = new ObservableCollection<object>();
                
                // The plan's status is fetched by ID to find its list entry and its
                // DisplayToLearner flag.
                var learnerStatus = _learnerStatusDataService.GetLearnerStatusById(_appStateHolder.OrganisationID, Plan.LearnerStatusID);
                LearnerStatus? selectedLearnerStatus = null;
                var selectedId =  Plan.LearnerStatusID;


                var defaultLearnerStatus = new LearnerStatus
                {                                    
                    MobileID = 0,
                    ID = 0,
                    CategoryType = 0,
                    DisplayToLearner = false, 
                    OrganisationID = _appStateHolder.OrganisationID,
                    Title = "None"
                };
                      
                LearnerStatusUI.Add(defaultLearnerStatus);
                
                foreach (var learner in LearnerStatuses)
                {
                    if (learner != null)
                    {
                        if ( learnerStatus != null && learner.ID == learnerStatus.ID)
                        {
                            selectedLearnerStatus = learner;
                        }

                        if (learner.ID == selectedId)
                        {
                            SelectedLearnerStatus = learner;
                        }
                        LearnerStatusUI.Add(learner);
                    }
                }
                
                // This final assignment decides the selection: the entry whose ID equals the
                // fetched status's ID, or null when the plan's status is not found.
                SelectedLearnerStatus = selectedLearnerStatus; 

                // For a logged-in assessor, a plan that PlanWithAssessor accepts always sets
                // ShowToLearner to true. In every other case it follows the fetched status's
                // DisplayToLearner flag, and it is false when no status was found.
                if (_appStateHolder.IsAssessorLoggedIn())
                {
                    if (_planUtilService.PlanWithAssessor(Plan))
                    {
                        ShowToLearner = true;
                    }
                    else
                    {
                        ShowToLearner = learnerStatus != null && learnerStatus.DisplayToLearner;
                    }
                }
                else
                {
                    ShowToLearner = learnerStatus != null && learnerStatus.DisplayToLearner;
                }
                
                Console.WriteLine($"HideFromLearner: {ShowToLearner}, Display To Learner: {learnerStatus?.DisplayToLearner}");
               
            }
            else
            {
                ShowToLearner = false; // show to learner set to false when learner status is not used
                Console.WriteLine($"HideFromLearner: {ShowToLearner}");
            }              
        }

        /// <summary>
        /// Copies the plan's next visit to the screen, but only after setup and only when there is
        /// a visit. Dates and times are shown in local time.
        /// </summary>
        private void UpdateUIVisit()
        {
            if (SetupComplete && Plan != null && Plan.Visit != null)
            {
                Console.WriteLine($"UpdateUIVisit(): Plan.VisitMobileID: {Plan.VisitMobileID}");
                
                NewRadioButtonLabel = "New:";
                //Show visit info
                NextStartDate = Plan.Visit.DateFrom.Value.ToLocalTime();
                // DateFrom and DateTo must both have values. The date setters keep only the date,
                // so the time of day is held in the separate time properties.
                NextStartTime = Plan.Visit.DateFrom.Value.ToLocalTime().TimeOfDay;

                NextEndDate = Plan.Visit.DateTo.Value.ToLocalTime();
                NextEndTime = Plan.Visit.DateTo.Value.ToLocalTime().TimeOfDay;

                NextLocationEntry = Plan?.Visit?.Location;

                var nextVisitTypeString =  _visitDataService.GetVisitTypeString(Plan.Visit.VisitTypeID);
                

                // The date, time and location fields above are set before this loop because
                // setting SelectedNextVisitType calls CheckCanEnableCreateButton, whose
                // UpdateStorage writes those fields back into the plan.
                foreach (var visitType in VisitTypeUI.Cast<VisitTypeModel>())
                {
                    if (Plan != null && Plan.Visit != null && Plan.Visit.VisitTypeID == visitType.ID)
                    {
                        SelectedNextVisitType = visitType;
                    }                    
                }

                if (SelectedNextVisitType == null)
                {
                    SelectedNextVisitType = (VisitTypeModel)VisitTypeUI[0];
                }

                ShowNextLocationTextField = Plan?.Visit?.VisitTypeID == VisitType.FACE_TO_FACE;

                NextVisitTypeString = nextVisitTypeString;
            }
        }

        /// <summary>
        /// Detaches the next visit from the plan. UpdateUIVisit then does nothing because there is
        /// no visit, so the date fields keep their last values, and UpdateStorage later clears
        /// NextAssessmentPlanOn.
        /// </summary>
        private void ClearNextVisit()
        {
            if (Plan != null && Plan.Visit != null)
            {
                Plan.Visit = null;
                Plan.VisitMobileID = 0;
                Plan.VisitID = 0;
                Plan.NextVisitType = NextPlanVisitType.New;
                SelectedExistingVisit = null;

                UpdateUIVisit();
            }
        }
        
        private void SetNewNextVisit()
        {
            if (Plan != null)
            {
                // A remembered visit with MobileID 0 counts as missing, so a temporary one is
                // created. The lines below read _appStateHolder.NewVisitForPlan directly, so it
                // must be set by this point.
                if (_appStateHolder.NewVisitForPlan == null || (_appStateHolder.NewVisitForPlan != null && _appStateHolder.NewVisitForPlan.MobileID == 0))
                {
                    Console.WriteLine("SetNewNextVisit - New Visit - Create New Temp Plan Visit");
                    _planUtilService.CreateTempNewPlanVisit(Plan);
                }
                
                Console.WriteLine($"Plan.MobileID: {Plan.VisitMobileID} Plan.VisitID: {Plan.VisitID}");
                
                Plan.Visit = _appStateHolder.NewVisitForPlan;
                Plan.VisitID = _appStateHolder.NewVisitForPlan.ID;
                Plan.VisitMobileID = _appStateHolder.NewVisitForPlan.MobileID;
                Plan.NextVisitType = NextPlanVisitType.New;
                // Clearing the existing selection leaves the plan untouched, since that setter
                // acts only on a non-null visit.
                SelectedExistingVisit = null;
            }    
            UpdateUIVisit();
        }

        /// <summary>
        /// Picks an existing visit only when none is selected: the one matching the plan's
        /// VisitMobileID if that is set, otherwise the first in the list. Setting
        /// SelectedExistingVisit reloads the visit from storage, and the lines below then attach
        /// the list item's own Visit object and IDs.
        /// </summary>
        private void SetExistingNextVisit()
        {
            if (Plan != null)
            {
                if (SelectedExistingVisit == null)
                {
                    if (ExistingVisitUI != null && ExistingVisitUI.Count > 0)
                    {
                        // If a visit mobile id is known, then select if from the list of visits
                        if (Plan.VisitMobileID > 0)
                        {
                            SetExistingVisit();
                        }
                        else
                        {
                            SelectedExistingVisit = ExistingVisitUI.Count > 0 ? (VisitUI) ExistingVisitUI[0]:null;
                        }
                    }
                }
                
                Plan.NextVisitType = NextPlanVisitType.Existing;
                if (SelectedExistingVisit != null && SelectedExistingVisit.Visit != null)
                {
                    Plan.Visit = SelectedExistingVisit.Visit;
                    Plan.VisitID = SelectedExistingVisit.Visit.ID;
                    Plan.VisitMobileID = SelectedExistingVisit.Visit.MobileID;
                }
            }
            UpdateUIVisit();
        }

        /// <summary>
        /// Example: with VisitMobileID 7 and no list item for it, the first item is chosen; an
        /// empty list gives null.
        /// </summary>
        private void SetExistingVisit()
        {
            foreach (var visitUI in ExistingVisitUI.Cast<VisitUI>())
            {                        
                if (visitUI.Visit.MobileID == Plan.VisitMobileID)
                {
                    SelectedExistingVisit = visitUI;
                    return;
                }
            }
            SelectedExistingVisit = ExistingVisitUI.Count > 0 ? (VisitUI) ExistingVisitUI[0]: null;
                    
        }


        /// <summary>
        /// UNSET gets its own text even though it is not among the picker choices; any value
        /// outside the four cases reads as "Not Specified".
        /// </summary>
        private string VisitTypeToString(VisitType type)
        {
            switch (type)
            { 
                case VisitType.NOT_SPECIFIED:
                    return "Not Specified";
                case VisitType.REMOTE: 
                    return "Remote";
                case VisitType.FACE_TO_FACE: 
                    return "Face to face";
                case VisitType.UNSET: 
                    return "Unset";
                default: 
                    return "Not Specified";
            }
        }

        /// <summary>
        /// Acts only after setup. A null, empty or whitespace title becomes "Assessment Plan - "
        /// followed by the current short weekday name and the date as dd/MM/yyyy.
        /// </summary>
        private void CheckPlanTitle()
        {
            if (SetupComplete)
            {
                if (string.IsNullOrEmpty(PlanTitle) || string.IsNullOrWhiteSpace(PlanTitle))
                {
                    PlanTitle = "Assessment Plan - " + DateTime.Now.ToString("ddd dd/MM/yyyy");
                }
            }
        }
        
    }
