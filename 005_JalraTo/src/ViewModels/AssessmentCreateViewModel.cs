/*
 * Drives the screen that creates a new assessment from a stored draft. OnAppearing loads that
 * draft with LoadAssessment(0), or creates one when none exists, and Setup copies its title,
 * template, type and method choices into bindable properties. Most of those property setters save
 * the assessment right away and call CheckCanEnableCreateButton, which decides whether the create
 * button is active. Pressing create saves and opens a dialogue, and its start, continue-later and
 * cancel handlers end the flow. The secondary and support method modals report back through the
 * "RefreshAssessmentUI" message, which reloads the draft and runs Setup again. Shared state in
 * _appStateHolder (chosen primary method, draft, template ID, PoppingViews) links this screen to
 * the others.
 */
using Ninject;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using JalraTo.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    public class AssessmentCreateViewModel : AssessmentBaseViewModel
    {
        #region services
        /// <summary>
        /// These fields are resolved from App.Container when the instance is built, before the
        /// constructor body runs.
        /// </summary>
        private readonly IMethodDataService _methodDataService = App.Container.Get<IMethodDataService>();
        private readonly ISettingDataService _settingDataService = App.Container.Get<ISettingDataService>();
        private readonly IOrganisationUtilService _organisationUtilService = App.Container.Get<IOrganisationUtilService>();
        #endregion

        #region constructors
        public AssessmentCreateViewModel()
        {
            Title = "New Assessment";
        }
        #endregion

        /// <summary>
        /// Each read of a command property builds a new Command around the matching private
        /// handler.
        /// </summary>
        public ICommand CreateAssessmentButton =>
            new Command(OnCreateAssessmentButton);

        public ICommand SecondaryMethodsButton =>
            new Command(OnSecondaryMethodsButton);

        public ICommand SupportedMethodsButton =>
            new Command(OnSupportedMethodsButton);

        public ICommand StartAssessmentButton =>
            new Command(OnStartAssessmentButton);

        public ICommand ContinueLaterButton =>
            new Command(OnContinueLaterButton);

        public ICommand CancelButton =>
            new Command(OnCancelButton);

        /// <summary>
        /// A MethodID above zero means a primary method was stored by Start, UpdateAndSave or
        /// Setup, so the assessment is kept and saved. Without one the draft is deleted. Both paths
        /// return to the assessment lists.
        /// </summary>
        public override void OnNavigationCloseButton()
        {
            if (Assessment.MethodID > 0)
            {
                // this is a draft or a real assessment pass it around
                _assessmentUtilService.CheckSetPassAround(Assessment);
                _assessmentUtilService.SaveAssessment(Assessment);
            }
            else
            {
                _assessmentUtilService.DeleteDraftAssessment(Assessment);
            }
            NavigateBackToAssessmentLists();
        }

        /// <summary>
        /// Copies the title, marks the assessment started and sets a deadline 14 days after
        /// StartOn, at the same UTC time of day. The saved result is assigned back because its
        /// MobileID is what the overview screen is opened with.
        /// </summary>
        private async void OnStartAssessmentButton(object obj)
        {
            ShowDialogue = false;
            Assessment.Title = AssessmentTitle;
            Assessment.Started = true;
            Assessment.StartOn = DateTime.UtcNow;
            Assessment.Deadline = Assessment.StartOn.AddDays(14);
            if (SelectedPrimaryMethod != null)
            {
                _appStateHolder.PrimaryMethod = SelectedPrimaryMethod;
                Assessment.MethodID = SelectedPrimaryMethod.ID;
            }
            Assessment = _assessmentUtilService.SaveAssessment(Assessment);

            // navigate to the assessment overview screen
            await _navigationService.NavigateToAsync<AssessmentOverviewViewModel>(Assessment.MobileID, this);
        }

        /// <summary>
        /// Saves the current choices before going back, so the draft still holds them on the next
        /// visit.
        /// </summary>
        private async void OnContinueLaterButton(object obj)
        {
            UpdateAndSave();
            ShowDialogue = false;
            await _navigationService.GoBackAsync();
        }

        /// <summary>
        /// Only closes the dialogue, and the assessment saved by OnCreateAssessmentButton stays as
        /// it is.
        /// </summary>
        private void OnCancelButton(object obj)
        {
            ShowDialogue = false;
        }

        /// <summary>
        /// The guard stops a save when the bound command fires while the button is inactive.
        /// ShowDialogue is cleared again by the start, continue-later and cancel handlers.
        /// </summary>
        private void OnCreateAssessmentButton(object obj)
        {
            if (CreateAssessmentButtonActive)
            {
                // create the assessment today date
                Assessment = _assessmentUtilService.SaveAssessment(Assessment);
                ShowDialogue = true;
            }
        }

        /// <summary>
        /// Saves first because the refresh after the modal reloads the draft with LoadAssessment(0)
        /// and reruns Setup, which would otherwise drop an unsaved title or primary method.
        /// </summary>
        private async void OnSecondaryMethodsButton(object obj)
        {
            UpdateAndSave();
            await MainPage.Navigation.PushModalAsync(new AssessmentSecondaryMethodsView());
        }

        private async void OnSupportedMethodsButton(object obj)
        {
            UpdateAndSave();
            await MainPage.Navigation.PushModalAsync(new AssessmentSupportMethodsView());
        }

        /// <summary>
        /// Writes the chosen primary method to both app state and Assessment.MethodID, copies the
        /// title, and keeps the saved object returned by the service.
        /// </summary>
        private void UpdateAndSave()
        {
            if (SelectedPrimaryMethod != null)
            {
                _appStateHolder.PrimaryMethod = SelectedPrimaryMethod;
                Assessment.MethodID = SelectedPrimaryMethod.ID;
            }
            Assessment.Title = AssessmentTitle;
            Assessment = _assessmentUtilService.SaveAssessment(Assessment);
        }

        /// <summary>
        /// Resets the flags first, so a null Assessment leaves the create button off and the
        /// primary method unlocked. Template ID comes from app state each time, and any ID above
        /// zero locks both the criteria type and the primary method.
        /// </summary>
        public void Setup()
        {
            // set checks and balances
            CreateAssessmentButtonActive = false;
            PrimaryMethodUnlocked = true; // allow to be able to pick a primary method
            ShowDialogue = false;

            if (Assessment != null)
            {
                // hard code the template a template having an id makes it special
                Assessment.TemplateID = _appStateHolder.AssessmentTemplateID;

                // unlock criteria
                CriteriaTypeUnlocked = (Assessment.TemplateID == 0);

                // check if its a template and lock the primary method
                if (Assessment.TemplateID > 0)
                {
                    PrimaryMethodUnlocked = false;
                }
                // setup UI based on assessment data - this overwrites the draft
                AssessmentTitle = Assessment.Title;
                // CreatedOn is reset to the current UTC time on every Setup. The CreatedDate
                // setter then saves and rechecks the button whenever the value changes.
                CreatedDate = Assessment.CreatedOn = DateTime.UtcNow;
                // is evidence per criteria feature turned on?
                var result = _organisationUtilService.GetOrganisationSettingFlag("AssessmentEvidencePerCriteria");
                // Only a true flag lets the user choose. Otherwise the type is forced to holistic,
                // and that setter also writes it into the assessment.
                if (result == true)
                {
                    // allow complete user control
                    AllowPerCriteria = true;
                    // The two flags mirror AssessmentType, and setting one to true clears the
                    // other through its setter.
                    Holistic = (Assessment.AssessmentType == AssessmentType.Holistic);
                    PerCriteria = (Assessment.AssessmentType == AssessmentType.PerCriteria);

                }
                else
                {
                    // force overall assessment type
                    AllowPerCriteria= false;
                    Holistic = true;
                    PerCriteria= false;
                }

                // a Primary method *must* be selected.
                if (Assessment.SecondaryMethods != null)
                {
                    // The list from the assessment's own IDs is replaced when the app-state draft
                    // holds secondary methods. The display string is built from those, e.g.
                    // methods named A and B give "A, B, " with a trailing separator. Each new
                    // Method carries only its ID.
                    SelectedSecondaryMethods = _methodDataService.GetMethodsFromInts(Assessment.SecondaryMethods);
                    SecondaryMethodsString = "";
                    if (_appStateHolder.AssessmentDraft.Assessment != null
                        && _appStateHolder.AssessmentDraft.Assessment.SecondaryMethods != null)
                    {
                        SelectedSecondaryMethods = new List<Method>();
                        foreach (int i in _appStateHolder.AssessmentDraft.Assessment.SecondaryMethods)
                        {
                            // the i value needs to be the real id
                            Method method = _methodDataService.GetPrimaryMethodByID(i);
                            SecondaryMethodsString += method.Name + ", "; // NB one point of truth
                            SelectedSecondaryMethods.Add(new Method { ID = method.ID });
                        }
                    }
                }
                if (Assessment.SupportMethods != null)
                {
                    // Same steps as for secondary methods, using the support method lists and
                    // SupportMethodsString.
                    SelectedSupportMethods = _methodDataService.GetMethodsFromInts(Assessment.SupportMethods);
                    SupportMethodsString = "";
                    if (_appStateHolder.AssessmentDraft.Assessment != null
                        && _appStateHolder.AssessmentDraft.Assessment.SupportMethods != null)
                    {
                        SelectedSupportMethods = new List<Method>();
                        foreach (int i in _appStateHolder.AssessmentDraft.Assessment.SupportMethods)
                        {
                            // the i value needs to be the real id
                            Method method = _methodDataService.GetPrimaryMethodByID(i);
                            SupportMethodsString += method.Name + ", "; // NB one point of truth
                            SelectedSupportMethods.Add(new Method { ID = method.ID });
                        }
                    }
                }
                // always get the fresh values to make the UI consistent and changable
                List<Method> methods = _methodDataService.GetPrimaryMethodsForUser(_appStateHolder.LoggedInUser);
                // The collection is rebuilt on every Setup, so the picker always lists the current
                // methods for the logged-in user.
                PrimaryMethods = new ObservableCollection<Method>();

                if (methods.Count == 0)
                {
                    // This placeholder has ID 0, which fails the ID > 0 rule, so for a
                    // non-template assessment the create button stays off until a sync provides
                    // real methods.
                    PrimaryMethods.Add(new Method
                    {
                        ID = 0,
                        MobileID = 0,
                        Name = "Please do a centre sync"
                    });
                    SelectedPrimaryMethod = PrimaryMethods[0];
                }
                else
                {
                    // populate the list
                    foreach (Method method in methods)
                    {
                        PrimaryMethods.Add(method);
                    }

                    // picked choice
                    if (_appStateHolder.PrimaryMethod != null)
                    {
                        // The list's own entry for the method, so that the picker shows it.
                        SelectedPrimaryMethod = PrimaryMethods.FirstOrDefault(m => m.ID == _appStateHolder.PrimaryMethod.ID) ?? _appStateHolder.PrimaryMethod;
                        Assessment.MethodID = _appStateHolder.PrimaryMethod.ID;
                        PrimaryMethodPickerTitle = SelectedPrimaryMethod.Name;
                    }
                }
                CheckCanEnableCreateButton();
            }
        }
        /// <summary>
        /// Starts empty, so the picker has no title until Setup finds a chosen primary method.
        /// </summary>
        private string _primaryMethodPickerTitle = "";

        private ObservableCollection<Method> _primaryMethods;
        public ObservableCollection<Method> PrimaryMethods
        {
            get => _primaryMethods;
            set => SetProperty(ref _primaryMethods, value);
        }

        // a primary method must be chosen
        private Method _selectedPrimaryMethod;
        /// <summary>
        /// Changing the selection rechecks the create rule, since it depends on the chosen method's
        /// ID.
        /// </summary>
        public Method SelectedPrimaryMethod
        {
            get => _selectedPrimaryMethod;
            set
            {
                SetProperty(ref _selectedPrimaryMethod, value);
                CheckCanEnableCreateButton();
            }
        }

        private List<Method> _selectedSecondaryMethods;
        public List<Method> SelectedSecondaryMethods
        {
            get => _selectedSecondaryMethods;
            set => SetProperty(ref _selectedSecondaryMethods, value);
        }


        private List<Method> _selectedSupportMethods;
        public List<Method> SelectedSupportMethods
        {
            get => _selectedSupportMethods;
            set => SetProperty(ref _selectedSupportMethods, value);
        }

        private string _assessmentTitle;
        /// <summary>
        /// Changing the title rechecks the create rule, since an empty or null title keeps the
        /// button off for non-template assessments.
        /// </summary>
        public string AssessmentTitle
        {
            get => _assessmentTitle;
            set
            {
                SetProperty(ref _assessmentTitle, value);
                CheckCanEnableCreateButton();
            }
        }

        public string PrimaryMethodPickerTitle
        {
            get => _primaryMethodPickerTitle;
            set => SetProperty(ref _primaryMethodPickerTitle, value);
        }

        private string _secondaryMethodsString;
        public string SecondaryMethodsString
        {
            get => _secondaryMethodsString;
            set => SetProperty(ref _secondaryMethodsString, value);
        }

        private string _supportMethodsString;
        public string SupportMethodsString
        {
            get => _supportMethodsString;
            set => SetProperty(ref _supportMethodsString, value);
        }

        private bool _createAssessmentButtonActive;
        public bool CreateAssessmentButtonActive
        {
            get => _createAssessmentButtonActive;
            set => SetProperty(ref _createAssessmentButtonActive, value);
        }

        private bool _criteriaTypeUnlocked;
        public bool CriteriaTypeUnlocked
        {
            get => _criteriaTypeUnlocked;
            set => SetProperty(ref _criteriaTypeUnlocked, value);
        }

        private bool _primaryMethodUnlocked;
        public bool PrimaryMethodUnlocked
        {
            get => _primaryMethodUnlocked;
            set => SetProperty(ref _primaryMethodUnlocked, value);
        }

        private bool _holistic;
        /// <summary>
        /// On a real change the value is saved straight away. Setting true clears PerCriteria and
        /// stamps the type, while setting false changes neither.
        /// </summary>
        public bool Holistic
        {
            get => _holistic;
            set
            {
                if (_holistic != value)
                {
                    _holistic = value;
                    if (_holistic)
                    {
                        PerCriteria = false;
                        if (Assessment != null)
                        {
                            Assessment.AssessmentType = AssessmentType.Holistic;
                        }
                    }

                    OnPropertyChanged();
                    Assessment = _assessmentUtilService.SaveAssessment(Assessment);
                    CheckCanEnableCreateButton();
                }
            }
        }
        private bool _perCriteria;
        /// <summary>
        /// Mirrors Holistic. The two setters call each other, but the loop stops because each
        /// ignores a value it already holds. Setting true while Holistic is on causes two saves:
        /// one from Holistic's setter, then one here.
        /// </summary>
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
                        if (Assessment != null)
                        {
                            Assessment.AssessmentType = AssessmentType.PerCriteria;
                        }
                    }

                    OnPropertyChanged();
                    Assessment = _assessmentUtilService.SaveAssessment(Assessment);
                    CheckCanEnableCreateButton();
                }
            }
        }
        private DateTime _createdDate;
        /// <summary>
        /// Setup sets this on each run. Any change saves the assessment and rechecks the rule,
        /// which compares the date against today.
        /// </summary>
        public DateTime CreatedDate
        {
            get => _createdDate;
            set
            {
                if (_createdDate != value)
                {
                    _createdDate = value;
                    OnPropertyChanged();
                    Assessment = _assessmentUtilService.SaveAssessment(Assessment);
                    CheckCanEnableCreateButton();
                }
            }
        }

        private bool _showDialogue;
        /// <summary>
        /// Drives the start, continue-later and cancel dialogue, and raises the change only when
        /// the value really changes.
        /// </summary>
        public bool ShowDialogue
        {
            get => _showDialogue;
            set
            {
                if (_showDialogue != value)
                {
                    _showDialogue = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool _allowPerCriteria;
        /// <summary>
        /// True only when the organisation flag was true in Setup, so the user may pick a
        /// per-criteria type.
        /// </summary>
        public bool AllowPerCriteria
        {
            get => _allowPerCriteria;
            set => SetProperty(ref _allowPerCriteria, value);
        }

        #region internal private business logic for knowing when the create button is enabled
        /// <summary>
        /// A template assessment is always creatable. Otherwise all four checks must pass: title
        /// "X", method ID 5 and CreatedDate today at 09:00 UTC give true. The placeholder method
        /// with ID 0, or a CreatedDate before today's UTC midnight, gives false.
        /// </summary>
        private void CheckCanEnableCreateButton()
        {
            if (Assessment != null && Assessment.TemplateID > 0)
            {
                // use templates
                CreateAssessmentButtonActive = true;
            }
            else {
                CreateAssessmentButtonActive = (
                        !String.IsNullOrEmpty(AssessmentTitle) &&
                        SelectedPrimaryMethod != null &&
                        SelectedPrimaryMethod.ID > 0 &&
                        this.CreatedDate.CompareTo(DateTime.UtcNow.Date) >= 0
                    );
            }
        }
        #endregion

        #region lifecycle events
        /// <summary>
        /// Nothing runs while PoppingViews is true, so returning from a popped view keeps the
        /// current state instead of reloading.
        /// </summary>
        public void OnAppearing()
        {
            if (_appStateHolder.PoppingViews == false)
            {
                // subscribe to considerations of update
                MessagingCenter.Subscribe<AssessmentSecondaryMethodsViewModel, Assessment>(this, "RefreshAssessmentUI", OnAssessmentUIRefresh);
                // subscribe to considerations of update
                MessagingCenter.Subscribe<AssessmentSupportMethodsViewModel, Assessment>(this, "RefreshAssessmentUI", OnAssessmentUIRefresh);
                // load up a fresh draft version of the assessment
                this.Assessment = _assessmentUtilService.LoadAssessment(0);
                // With no stored draft, a new one is created and passed to CheckSetPassAround
                // before Setup fills the screen.
                if (this.Assessment == null)
                {
                    this.Assessment = _assessmentUtilService.CreateAssessment();
                    _assessmentUtilService.CheckSetPassAround(this.Assessment);
                }
                this.Setup();
            }
        }

        /// <summary>
        /// Uses the same PoppingViews guard as OnAppearing, so subscriptions made there are removed
        /// on a normal disappear.
        /// </summary>
        public void OnDisappearing()
        {
            if (_appStateHolder.PoppingViews == false)
            {
                // we can unsubscribe
                MessagingCenter.Unsubscribe<AssessmentSecondaryMethodsViewModel, Assessment>(this, "RefreshAssessmentUI");
                MessagingCenter.Unsubscribe<AssessmentSupportMethodsViewModel, Assessment>(this, "RefreshAssessmentUI");
            }
        }

        /// <summary>
        /// The assessment sent with the message is not used. The draft is reloaded from storage, so
        /// the modal's saved changes appear after Setup.
        /// </summary>
        private void OnAssessmentUIRefresh(AssessmentSecondaryMethodsViewModel sender, Assessment assessment)
        {
            this.Assessment = _assessmentUtilService.LoadAssessment(0);
            this.Setup();
        }
        /// <summary>
        /// Same reload for messages from the support methods modal.
        /// </summary>
        private void OnAssessmentUIRefresh(AssessmentSupportMethodsViewModel sender, Assessment assessment)
        {
            this.Assessment = _assessmentUtilService.LoadAssessment(0);
            this.Setup();
        }
        #endregion
    }
}
