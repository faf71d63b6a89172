/*
 * Lists assessments in three tabs (pending, upcoming and ready to sync) for the app state's
 * logged-in user and selected user, and drives creating, deleting and uploading them. Tab commands
 * load a list from the assessment util service into AssessmentsList. UpdateListUi then copies it
 * into the bound AssessmentsUi collection on the main thread, recolours the three tab buttons and
 * decides which sync and delete buttons show. Selection changes from the view arrive through
 * ExecuteSelectionCommand, which toggles the same buttons and switches the pending highlight off
 * while anything is selected. Creating may first run modal learner and template pickers that
 * answer through MessagingCenter. Uploading subscribes to the service's sync events, then
 * unsubscribes, alerts and reloads the list once success or error is raised.
 */
using Ninject;
using Meldaro.Api.Responses;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using JalraTo.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using System.Windows.Input;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// The tab flags, _rememberPendingHighlight and the current selection together decide both
    /// which list is loaded and which action buttons are visible, so any change to one of them must
    /// keep the others in step.
    /// </summary>
    public class AssessmentsListViewModel : BaseViewModel
    {
        /// <summary>
        /// Services are resolved from the Ninject container on App.Container as each instance is
        /// constructed, so the container must already hold these bindings.
        /// </summary>
        private readonly IAssessmentUtilService _assessmentUtilService = App.Container.Get<IAssessmentUtilService>();
        private readonly IAssessmentDataService _assessmentDataService = App.Container.Get<IAssessmentDataService>();
        private readonly IUserDataService _userDataService = App.Container.Get<IUserDataService>();
        private readonly IOrganisationUtilService _organisationUtilService = App.Container.Get<IOrganisationUtilService>();


        /// <summary>
        /// The tab buttons are public fields assigned from outside. The action queued by
        /// UpdateListUi sets their colours without a null check, so all three must be assigned
        /// before that action runs, including the one queued from the constructor.
        /// </summary>
        public Button PendingButton;
        public Button UpcomingButton;
        public Button SyncReadyButton;

        /// <summary>
        /// Backing fields for the upload progress display; SyncUpProgressCallback stores progress
        /// as a fraction from 0 to 1.
        /// </summary>
        public double _progressValue;
        public string _progressLabel;

        /// <summary>
        /// Records that the pending tab is the active one, because PendingSelected itself is
        /// switched off while items are selected; the selection, refresh and delete code read it to
        /// restore the highlight or pick the pending list.
        /// </summary>
        private bool _rememberPendingHighlight;

        private bool _showSyncButton;
        private bool _showDialogue;
        private bool _showSyncDialogue;
        private bool _showSyncAllButton;

        /// <summary>
        /// Each command getter builds a new Command around one handler every time it is read.
        /// </summary>
        public ICommand UpcomingButtonCommand
        {
            get { return new Command(OnUpcomingPressedCommand); }
        }

        public ICommand PendingButtonCommand
        {
            get { return new Command(OnPendingPressedCommand); }
        }

        public ICommand SyncReadyButtonCommand
        {
            get { return new Command(OnSyncReadyPressedCommand); }
        }

        public ICommand CreateAssessmentButtonCommand
        {
            get { return new Command(OnCreateAssessmentButtonCommand); }
        }

        public ICommand DeleteAssessmentButtonCommand
        {
            get { return new Command(OnDeleteAssessmentButtonCommand); }
        }

        public ICommand LongPressButtonCommand
        {
            get { return new Command(OnLongPressButtonCommand); }
        }

        public ICommand SelectAssessmentButtonCommand
        {
            get { return new Command<object>(OnSelectAssessmentButtonCommand); }
        }

        public ICommand SyncButtonCommand
        {
            get { return new Command<object>(OnSyncButtonCommand); }
        }

        public ICommand SyncAllButtonCommand
        {
            get { return new Command<object>(OnSyncAllButtonCommand); }
        }

        public double ProgressValue
        {
            get { return _progressValue; }

            set
            {
                SetProperty(ref _progressValue, value);
            }
        }

        public string ProgressLabel
        {
            get { return _progressLabel; }

            set
            {
                SetProperty(ref _progressLabel, value);
            }
        }

        public bool ShowSyncButton
        {
            get { return _showSyncButton; }

            set
            {
                SetProperty(ref _showSyncButton, value);
            }
        }

        public bool ShowDialogue
        {
            get { return _showDialogue; }
            set
            {
                SetProperty(ref _showDialogue, value);

            }
        }

        public bool ShowSyncDialogue
        {
            get { return _showSyncDialogue; }
            set
            {
                SetProperty(ref _showSyncDialogue, value);

            }
        }

        public bool ShowSyncAllButton
        {
            get { return _showSyncAllButton; }
            set
            {
                SetProperty(ref _showSyncAllButton, value);

            }
        }

        public bool ShowDeleteButton
        {
            get { return _showDeleteButton; }
            set
            {
                SetProperty(ref _showDeleteButton, value);

            }
        }

        private ObservableCollection<object> _selectedAssessments;
        private bool _pendingSelected;
        private bool _assessmentsSelected;
        private bool _upcomingSelected;
        private bool _syncReadySelected;
        private List<Assessment> _assessmentsList;
        private ObservableCollection<object> _assessmentsUi;
        /// <summary>
        /// These labels are matched by exact string in the switch of
        /// OnCreateAssessmentButtonCommand, so a wording change here must be made there too.
        /// </summary>
        private readonly string[] _actionButtons = { "Create blank Assessment", "Create Assessment from template", "Cancel" };
        private readonly string[] _actionButtonsNoTemplate = { "Create blank Assessment", "Cancel" };
        private bool _showDeleteButton;


        ~AssessmentsListViewModel()
        {
        }

        public AssessmentsListViewModel()
        {
            UpdateUI();
        }

        /// <summary>
        /// Keeps the action buttons in step with the view's selection. Example: on the pending tab,
        /// selecting two items makes AssessmentsSelected true, shows delete and clears
        /// PendingSelected; deselecting both hides delete and sets PendingSelected back from
        /// _rememberPendingHighlight. A null argument changes nothing.
        /// </summary>
        public void ExecuteSelectionCommand(object obj)
        {
            if (obj != null)
            {
                // The cast throws if the view passes anything other than an
                // ObservableCollection<object>.
                var selectedAssessments = (ObservableCollection<object>)obj;

                SelectedAssessments = selectedAssessments;
                AssessmentsSelected = selectedAssessments.Count > 0;

                // On the sync-ready tab, a selection offers upload of the selected items; an empty
                // selection offers upload of all of them instead.
                if (SyncReadySelected)
                {
                    ShowSyncButton = AssessmentsSelected;
                    ShowSyncAllButton = !AssessmentsSelected;
                }

                // Delete is offered on the pending and upcoming tabs only.
                // _rememberPendingHighlight is checked as well because PendingSelected is already
                // false after an earlier selection on the pending tab.
                if (PendingSelected || _rememberPendingHighlight || UpcomingSelected)
                {
                    ShowDeleteButton = AssessmentsSelected;
                }

                // Clearing PendingSelected makes UpdateListUi skip the pending styling block while
                // a selection exists. RefreshListsFromDatabase still loads the pending list
                // because it also checks _rememberPendingHighlight.
                if (AssessmentsSelected)
                {
                    PendingSelected = false;
                }
                else
                {
                    PendingSelected = _rememberPendingHighlight;
                }
            }
        }

        public ICommand SelectionChangedCommand { get { return new Command<object>(ExecuteSelectionCommand); } }

        public ObservableCollection<object> SelectedAssessments
        {
            get { return _selectedAssessments; }
            set
            {
                SetProperty(ref _selectedAssessments, value, "SelectedAssessments");
            }
        }

        public bool PendingSelected
        {
            get { return _pendingSelected; }
            set
            {
                SetProperty(ref _pendingSelected, value, "PendingSelected");
            }
        }

        public bool AssessmentsSelected
        {
            get { return _assessmentsSelected; }
            set
            {
                SetProperty(ref _assessmentsSelected, value, "AssessmentsSelected");
            }
        }

        public bool UpcomingSelected
        {
            get { return _upcomingSelected; }
            set
            {
                SetProperty(ref _upcomingSelected, value, "UpcomingSelected");
            }
        }

        public bool SyncReadySelected
        {
            get { return _syncReadySelected; }
            set
            {
                SetProperty(ref _syncReadySelected, value, "SyncReadySelected");
            }
        }

        /// <summary>
        /// Both lists are assigned directly rather than through SetProperty. The view follows
        /// AssessmentsUi through the collection's own Clear and Add calls, which UpdateListUi uses
        /// instead of replacing the instance.
        /// </summary>
        public List<Assessment> AssessmentsList
        {
            get { return _assessmentsList; }
            set
            {
                _assessmentsList = value;
            }
        }

        public ObservableCollection<object> AssessmentsUi
        {
            get { return _assessmentsUi; }
            set
            {
                _assessmentsUi = value;
            }
        }

        /// <summary>
        /// Arguments that are not an Assessment are ignored. Otherwise the assessment's pass-around
        /// state is checked, and navigation passes its MobileID and this view model to the overview
        /// page.
        /// </summary>
        public async void OnSelectAssessmentButtonCommand(object obj)
        {
            Assessment assessment = obj as Assessment;

            if (assessment != null)
            {
                // This runs before navigating. OnAppearing calls ClearPassAround when the list
                // shows again.
                _assessmentUtilService.CheckSetPassAround(assessment);

                await _navigationService.NavigateToAsync<AssessmentOverviewViewModel>(assessment.MobileID, this);
            }
        }

        public void OnLongPressButtonCommand(object obj)
        {

        }

        /// <summary>
        /// The sync dialogue is shown before the upload starts; SyncCleanUp hides it when the
        /// service reports success or error.
        /// </summary>
        public void OnSyncButtonCommand(object obj)
        {
            ShowSyncDialogue = true;
            UploadSelectedAssessment();
        }

        public void OnSyncAllButtonCommand(object obj)
        {
            ShowSyncDialogue = true;
            UploadAllAssessment();
        }

        public void OnSelectionChangedCommand(object obj)
        {
            var assessment = (Assessment)obj;
        }

        /// <summary>
        /// The three tab handlers follow one pattern: drop the selection, raise exactly one tab
        /// flag, load that tab's list for the logged-in and selected users, then redraw through
        /// UpdateListUi.
        /// </summary>
        private void OnPendingPressedCommand()
        {
            SelectedAssessments = new ObservableCollection<object>();
            AssessmentsSelected = false;
            PendingSelected = true;
            UpcomingSelected = false;
            SyncReadySelected = false;
            // Copying PendingSelected leaves _rememberPendingHighlight true only on the pending
            // tab, since the other two handlers copy a false value.
            _rememberPendingHighlight = PendingSelected;

            AssessmentsList = _assessmentUtilService.GetAllPendingAssessments(_appStateHolder.LoggedInUser, _appStateHolder.SelectedUser);
            UpdateListUi();
        }

        private void OnUpcomingPressedCommand()
        {
            SelectedAssessments = new ObservableCollection<object>();
            AssessmentsSelected = false;
            PendingSelected = false;
            UpcomingSelected = true;
            SyncReadySelected = false;
            _rememberPendingHighlight = PendingSelected;

            AssessmentsList = _assessmentUtilService.GetAllUpcomingAssessments(_appStateHolder.LoggedInUser, _appStateHolder.SelectedUser);
            UpdateListUi();
        }

        private void OnSyncReadyPressedCommand()
        {
            SelectedAssessments = new ObservableCollection<object>();
            AssessmentsSelected = false;
            PendingSelected = false;
            UpcomingSelected = false;
            SyncReadySelected = true;
            _rememberPendingHighlight = PendingSelected;

            AssessmentsList = _assessmentUtilService.GetAllSyncReadyAssessments(_appStateHolder.LoggedInUser, _appStateHolder.SelectedUser);
            UpdateListUi();
        }

        /// <summary>
        /// Asks which kind of assessment to create. The template option is offered only to Assessor
        /// and TrainingProvider roles, and only when the organisation flag "UseAssessmentTemplates"
        /// is set.
        /// </summary>
        private async void OnCreateAssessmentButtonCommand()
        {
            // Clearing the picked learner means the learner picker check in OnCreateAssessment and
            // OnCreateAssessmentFromTemplate finds no learner on each new request.
            _appStateHolder.SelectedLearnerFromPicker = null;
            string action;

            if (_appStateHolder.LoggedInUser.Role == RoleType.Assessor || _appStateHolder.LoggedInUser.Role == RoleType.TrainingProvider)
            {
                if (_organisationUtilService.GetOrganisationSettingFlag("UseAssessmentTemplates"))
                {
                    action = await MainPage.DisplayActionSheet(null, null, null, _actionButtons);
                }
                else
                {
                    action = await MainPage.DisplayActionSheet(null, null, null, _actionButtonsNoTemplate);
                }
            }
            else
            {
                action = await MainPage.DisplayActionSheet(null, null, null, _actionButtonsNoTemplate);
            }

            // Any result other than the two create labels does nothing, the same as choosing
            // Cancel.
            switch (action)
            {
                case "Create blank Assessment":
                    OnCreateAssessment();
                    break;
                case "Create Assessment from template":
                    OnCreateAssessmentFromTemplate();
                    break;
                case "Cancel":
                    break;
            }
        }

        /// <summary>
        /// Reloads the list for whichever tab is active and redraws it. If no tab flag is set,
        /// AssessmentsList keeps its previous contents, and UpdateListUi still redraws them.
        /// </summary>
        private void RefreshListsFromDatabase()
        {
            // _rememberPendingHighlight keeps the pending list in use while PendingSelected is
            // cleared by a selection.
            if (PendingSelected || _rememberPendingHighlight)
            {
                AssessmentsList = _assessmentUtilService.GetAllPendingAssessments(_appStateHolder.LoggedInUser, _appStateHolder.SelectedUser);
            }
            else if (UpcomingSelected)
            {
                AssessmentsList = _assessmentUtilService.GetAllUpcomingAssessments(_appStateHolder.LoggedInUser, _appStateHolder.SelectedUser);
            }
            else if (SyncReadySelected)
            {
                AssessmentsList = _assessmentUtilService.GetAllSyncReadyAssessments(_appStateHolder.LoggedInUser, _appStateHolder.SelectedUser);
            }
            UpdateListUi();
        }

        /// <summary>
        /// Deletes the selected assessments after the user confirms. Each one is recorded in the
        /// error util service with its MobileID, and then the whole batch is passed to the data
        /// service in one call.
        /// </summary>
        private async void OnDeleteAssessmentButtonCommand()
        {
            bool answer = await MainPage.DisplayAlert("Are you sure !!", "Are you sure you wish to delete the selected assessments. They may not have been uploaded", "DELETE", "Cancel");

            if (answer)
            {
                List<Assessment> assessToDelete = new List<Assessment>();

                // Each selected object is cast to Assessment, so the cast throws for any other
                // item type in the selection.
                foreach (Assessment assess in SelectedAssessments)
                {
                    assessToDelete.Add(assess);
                    _errorUtilService.AddErrorMessage("User deleted assessment", $"Assessment: {assess.MobileID}");
                }

                _assessmentDataService.DeleteAssessments(assessToDelete);
                // The reset and reload are queued on the main thread because they change bound
                // properties and the bound collection.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The selection becomes null here rather than empty. OnAppearing and
                    // UploadSelectedAssessment test for null before using it.
                    SelectedAssessments = null;
                    AssessmentsSelected = false;
                    // PendingSelected is restored before the refresh so that UpdateListUi applies
                    // the pending tab styling and hides the action buttons again.
                    PendingSelected = _rememberPendingHighlight;

                    RefreshListsFromDatabase();
                });
            }
        }

        /// <summary>
        /// Subscribes to both picker outcomes before pushing the modal picker, so neither message
        /// is missed. Both handlers remove both subscriptions, which means only the first outcome
        /// continues the flow.
        /// </summary>
        private async Task SelectLearnerFirst()
        {
            MessagingCenter.Subscribe<AssessorLearnerPickerViewModel>(this, "LearnerPicker_Cancelled", (sender) =>
            {
                LearnerSelectionCancelled();
            });

            MessagingCenter.Subscribe<AssessorLearnerPickerViewModel, User>(this, "LearnerPicker_Selected", (sender, user) =>
            {
                LearnerSelectionCompleted(user);
            });

            await MainPage.Navigation.PushModalAsync(new AssessorLearnerPickerView());
        }


        /// <summary>
        /// Stores the picked learner, then either opens the template picker or goes straight to the
        /// create page.
        /// </summary>
        private async void LearnerSelectionCompleted(User user)
        {
            MessagingCenter.Unsubscribe<AssessorLearnerPickerViewModel>(this, "LearnerPicker_Cancelled");
            MessagingCenter.Unsubscribe<AssessorLearnerPickerViewModel, User>(this, "LearnerPicker_Selected");

            _appStateHolder.SelectedLearnerFromPicker = user;

            if (_appStateHolder.UseAssessmentTemplate)
            {
                await SelectAssessmentTemplateFirst();
            }
            else
            {
                CreateAssessment();
            }
        }

        /// <summary>
        /// Cancelling removes both subscriptions and leaves no learner picked, so no assessment is
        /// created.
        /// </summary>
        private void LearnerSelectionCancelled()
        {
            MessagingCenter.Unsubscribe<AssessorLearnerPickerViewModel>(this, "LearnerPicker_Cancelled");
            MessagingCenter.Unsubscribe<AssessorLearnerPickerViewModel, User>(this, "LearnerPicker_Selected");

            _appStateHolder.SelectedLearnerFromPicker = null;
        }

        /// <summary>
        /// Template counterpart of SelectLearnerFirst: it subscribes to both template picker
        /// messages, then pushes the template list as a modal page.
        /// </summary>
        private async Task SelectAssessmentTemplateFirst()
        {
            MessagingCenter.Subscribe<AssessmentTemplateListViewModel>(this, "AssessmentTemplatePicker_Cancelled", (sender) =>
            {
                TemplateSelectionCancelled();
            });

            MessagingCenter.Subscribe<AssessmentTemplateListViewModel, AssessmentTemplate>(this, "AssessmentTemplatePicker_Selected", (sender, template) =>
            {
                TemplateSelectionCompleted(template);
            });

            await MainPage.Navigation.PushModalAsync(new AssessmentTemplateListView());
        }

        private void TemplateSelectionCompleted(AssessmentTemplate template)
        {
            MessagingCenter.Unsubscribe<AssessmentTemplateListViewModel>(this, "AssessmentTemplatePicker_Cancelled");
            MessagingCenter.Unsubscribe<AssessmentTemplateListViewModel, AssessmentTemplate>(this, "AssessmentTemplatePicker_Selected");

            // The chosen template's ID is put on the shared app state before navigating to the
            // create page.
            _appStateHolder.AssessmentTemplateID = template.ID;
            CreateAssessment();
        }

        private void TemplateSelectionCancelled()
        {
            MessagingCenter.Unsubscribe<AssessmentTemplateListViewModel>(this, "AssessmentTemplatePicker_Cancelled");
            MessagingCenter.Unsubscribe<AssessmentTemplateListViewModel, AssessmentTemplate>(this, "AssessmentTemplatePicker_Selected");

            // Zero is also the value OnCreateAssessment and OnCreateAssessmentFromTemplate store
            // for "no template chosen".
            _appStateHolder.AssessmentTemplateID = 0;
        }

        /// <summary>
        /// UseAssessmentTemplate is set before the learner picker opens because
        /// LearnerSelectionCompleted reads it to decide whether the template picker comes next.
        /// </summary>
        private async void OnCreateAssessment()
        {
            // Any earlier draft is cleared and the template flags reset before either creation
            // path starts.
            _assessmentUtilService.ClearAssessmentDraft();

            _appStateHolder.UseAssessmentTemplate = false;
            _appStateHolder.AssessmentTemplateID = 0;

            // Only Assessor and TrainingProvider users coming from the assessor dashboard with no
            // learner picked must pick one first. The learner picker's completion handler then
            // resumes the flow, so this method returns here.
            if (_appStateHolder.LoggedInUser.Role == RoleType.Assessor || _appStateHolder.LoggedInUser.Role == RoleType.TrainingProvider)
            {
                if (_appStateHolder.FromAssessorDashboard && _appStateHolder.SelectedLearnerFromPicker == null)
                {
                    await SelectLearnerFirst();
                    return;
                }
            }

            CreateAssessment();
        }

        /// <summary>
        /// Same as OnCreateAssessment except that UseAssessmentTemplate is true, so the flow ends
        /// in the template picker instead of creating directly.
        /// </summary>
        private async void OnCreateAssessmentFromTemplate()
        {
            _assessmentUtilService.ClearAssessmentDraft();

            _appStateHolder.UseAssessmentTemplate = true;
            _appStateHolder.AssessmentTemplateID = 0;
            
            if(_appStateHolder.LoggedInUser.Role == RoleType.Assessor || _appStateHolder.LoggedInUser.Role == RoleType.TrainingProvider)
            {
                if (_appStateHolder.FromAssessorDashboard && _appStateHolder.SelectedLearnerFromPicker == null)
                {
                    await SelectLearnerFirst();
                    return;
                }
            }

            // With no learner picker needed, the template picker opens at once and
            // TemplateSelectionCompleted navigates to the create page.
            await SelectAssessmentTemplateFirst();
        }

        /// <summary>
        /// Navigates to the create page, passing this view model.
        /// </summary>
        private async void CreateAssessment()
        {
            await _navigationService.NavigateToAsync<AssessmentCreateViewModel>(this);
        }

        /// <summary>
        /// All work is queued on the main thread because it changes the bound collection and the
        /// buttons. The list is copied only when both lists exist, and the tab styling runs
        /// regardless.
        /// </summary>
        private void UpdateListUi()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (AssessmentsList != null && AssessmentsUi != null)
                {
                    AssessmentsUi.Clear();
                    foreach (var item in AssessmentsList)
                    {
                        // Fullname and DisplayDate are written onto the Assessment objects
                        // themselves, so the objects in AssessmentsList also carry these values.
                        item.Fullname = _userDataService.GetFullName(item.LearnerID);

                        // The format gives a two-digit day, the full month name and a four-digit
                        // year; the month name follows the current culture.
                        item.DisplayDate = item.CreatedOn.ToString("dd MMMM yyyy");

                        AssessmentsUi.Add(item);
                    }
                }

                // The active tab gets blue text on a pale background, and the others get black on
                // transparent. When no tab flag is set, such as on the pending tab while items are
                // selected, colours and button flags are left as they were.
                if (PendingSelected)
                {
                    PendingButton.TextColor = Color.Blue;
                    PendingButton.BackgroundColor = Color.FromHex("#E5EAFB");

                    UpcomingButton.TextColor = Color.Black;
                    UpcomingButton.BackgroundColor = Color.Transparent;

                    SyncReadyButton.TextColor = Color.Black;
                    SyncReadyButton.BackgroundColor = Color.Transparent;

                    ShowSyncButton = false;
                    ShowSyncAllButton = false;
                    ShowDeleteButton = false;
                }
                if (UpcomingSelected)
                {
                    UpcomingButton.TextColor = Color.Blue;
                    UpcomingButton.BackgroundColor = Color.FromHex("#E5EAFB");

                    PendingButton.TextColor = Color.Black;
                    PendingButton.BackgroundColor = Color.Transparent;

                    SyncReadyButton.TextColor = Color.Black;
                    SyncReadyButton.BackgroundColor = Color.Transparent;

                    ShowSyncButton = false;
                    ShowSyncAllButton = false;
                    ShowDeleteButton = false;
                }
                if (SyncReadySelected)
                {
                    SyncReadyButton.TextColor = Color.Blue;
                    SyncReadyButton.BackgroundColor = Color.FromHex("#E5EAFB");

                    PendingButton.TextColor = Color.Black;
                    PendingButton.BackgroundColor = Color.Transparent;

                    UpcomingButton.TextColor = Color.Black;
                    UpcomingButton.BackgroundColor = Color.Transparent;

                    ShowSyncButton = AssessmentsSelected;
                    // Upload-all shows only with a non-empty list and no selection. Example: three
                    // items with none selected show it; an empty list shows neither upload button.
                    ShowSyncAllButton = AssessmentsList.Count > 0 && !AssessmentsSelected;

                    ShowDeleteButton = false;
                }
            });
        }

        /// <summary>
        /// Runs when the page shows again. It resets the open-assessment ID, the popping flag and
        /// the pass-around state, clears any selection, reloads the active tab and zeroes the
        /// progress display.
        /// </summary>
        public void OnAppearing()
        {
            _appStateHolder.AssessmentMobileID = 0;
            _appStateHolder.PoppingViews = false;

            _assessmentUtilService.ClearPassAround();

            // The null-conditional is needed because the delete flow sets SelectedAssessments to
            // null.
            SelectedAssessments?.Clear();

            RefreshListsFromDatabase();

            ProgressValue = 0;
            ProgressLabel = "";
        }

        /// <summary>
        /// Constructor setup. AssessmentsUi must exist before OnPendingPressedCommand runs, since
        /// UpdateListUi copies items only into a non-null collection.
        /// </summary>
        private void UpdateUI()
        {
            AssessmentsUi = new ObservableCollection<object>();
            SelectedAssessments = new ObservableCollection<object>();
            _appStateHolder.EvidenceViewActive = EvidenceViewActive.Unset;

            AssessmentsSelected = false;

            // The pending tab is the starting tab, so both the flag and its remembered copy start
            // true.
            PendingSelected = _rememberPendingHighlight = true;
            ShowSyncButton = false;
            ShowSyncAllButton = false;
            ShowDeleteButton = false;

            _appStateHolder.PassedToEmployer = false;
            _appStateHolder.PassedToLearner = false;

            // Loads the pending list, so a new view model opens on the pending tab.
            OnPendingPressedCommand();
        }

        public void OnDisappearing()
        {
        }


        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }


        /// <summary>
        /// Does nothing when the list is null or empty. Otherwise the displayed list goes to
        /// LoadAllAssessments, and the list it returns is what is uploaded.
        /// </summary>
        private void UploadAllAssessment()
        {
            if (AssessmentsList != null && AssessmentsList.Count > 0)
            {
                List<Assessment> assessments = new List<Assessment>();

                assessments = _assessmentUtilService.LoadAllAssessments(AssessmentsList);

                UploadAssessments(assessments);
            }
        }

        /// <summary>
        /// Copies the selection into a typed list, casting each item to Assessment, then loads the
        /// full records through LoadAllAssessments before uploading.
        /// </summary>
        private void UploadSelectedAssessment()
        {
            if (SelectedAssessments != null && SelectedAssessments.Count > 0)
            {
                List<Assessment> assessments = new List<Assessment>();

                foreach (Assessment assess in SelectedAssessments)
                {
                    assessments.Add(assess);
                }

                List<Assessment> allAssessments = _assessmentUtilService.LoadAllAssessments(assessments);

                UploadAssessments(allAssessments);
            }
        }

        /// <summary>
        /// Handlers are attached before SyncAssessmentsUp is called, so events raised during the
        /// call are received. The four integer progress events share one handler, and the two
        /// string events share another.
        /// </summary>
        private void UploadAssessments(List<Assessment> assessments)
        {
            _assessmentUtilService.OnUtilSyncAssessmentsUpSuccess += new EventHandler<EventArgs>(SyncUpSuccessCallback);
            _assessmentUtilService.OnUtilSyncAssessmentsUpError += new ErrorHandler<ErrorEventArgs>(SyncUpErrorCallback);
            _assessmentUtilService.OnUtilSyncAssessmentsUpProgress += new EventHandler<int>(SyncUpProgressCallback);
            _assessmentUtilService.OnUtilSyncAssessmentsUpProgressString += new EventHandler<string>(SyncUpProgressStringCallback);
            _assessmentUtilService.OnUtilSyncAssessmentUpProgressString += new EventHandler<string>(SyncUpProgressStringCallback);
            _assessmentUtilService.OnUtilSyncAssessmentEvidenceProgress += new EventHandler<int>(SyncUpProgressCallback);
            _assessmentUtilService.OnUtilSyncAssessmentCriteriaEvidenceProgress += new EventHandler<int>(SyncUpProgressCallback);
            _assessmentUtilService.OnUtilSyncAssessmentFeedbackEvidenceProgress += new EventHandler<int>(SyncUpProgressCallback);

            // Each call adds one more set of handlers; SyncCleanUp removes one set when success or
            // error arrives.
            _assessmentUtilService.SyncAssessmentsUp(assessments);
        }

        /// <summary>
        /// Negative progress is ignored. The cast to double comes before the division because
        /// integer division would turn 45 / 100 into 0; with the cast, 45 gives 0.45.
        /// </summary>
        private void SyncUpProgressCallback(object sender, int progress)
        {
            if (progress >= 0)
            {
                ProgressValue = (double)progress / 100;
            }
        }

        private void SyncUpProgressStringCallback(object sender, string text)
        {
            ProgressLabel = text;
        }


        /// <summary>
        /// Success and error both go through SyncCleanUp; which alert is shown is decided there by
        /// the error util service.
        /// </summary>
        private void SyncUpSuccessCallback(object sender, EventArgs e)
        {
            SyncCleanUp();
        }

        private void SyncUpErrorCallback(object sender, ErrorEventArgs e)
        {
            SyncCleanUp();
        }


        /// <summary>
        /// Removing a freshly created delegate works because delegates compare equal when their
        /// method and target match, so each line detaches the handler attached in
        /// UploadAssessments.
        /// </summary>
        private void SyncCleanUp()
        {
            _assessmentUtilService.OnUtilSyncAssessmentsUpSuccess -= new EventHandler<EventArgs>(SyncUpSuccessCallback);
            _assessmentUtilService.OnUtilSyncAssessmentsUpError -= new ErrorHandler<ErrorEventArgs>(SyncUpErrorCallback);
            _assessmentUtilService.OnUtilSyncAssessmentsUpProgress -= new EventHandler<int>(SyncUpProgressCallback);
            _assessmentUtilService.OnUtilSyncAssessmentsUpProgressString -= new EventHandler<string>(SyncUpProgressStringCallback);
            _assessmentUtilService.OnUtilSyncAssessmentUpProgressString -= new EventHandler<string>(SyncUpProgressStringCallback);
            _assessmentUtilService.OnUtilSyncAssessmentEvidenceProgress -= new EventHandler<int>(SyncUpProgressCallback);
            _assessmentUtilService.OnUtilSyncAssessmentCriteriaEvidenceProgress -= new EventHandler<int>(SyncUpProgressCallback);
            _assessmentUtilService.OnUtilSyncAssessmentFeedbackEvidenceProgress -= new EventHandler<int>(SyncUpProgressCallback);

            // Dialogues, alerts and the list reload are queued on the main thread because sync
            // callbacks may arrive on another thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                ShowDialogue = false;
                ShowSyncDialogue = false;

                // Any error recorded with the error util service, including the delete log
                // entries, selects the error alert instead of the success message.
                if (_errorUtilService.DidError())
                {
                    _errorUtilService.DisplayAlert(MainPage);
                }
                else
                {
                    ShowUploadSuccessfulAlert();
                }

                // The uploaded assessments leave the list, so the selection goes too and the
                // upload button offers all that remain.
                SelectedAssessments = new ObservableCollection<object>();
                AssessmentsSelected = false;
                RefreshListsFromDatabase();
            });
        }

        /// <summary>
        /// Checks DidError again itself, so it shows nothing if an error has been recorded.
        /// </summary>
        private async void ShowUploadSuccessfulAlert()
        {
            if (!_errorUtilService.DidError())
            {
                await MainPage.DisplayAlert("Uploading Assessment(s)", "Assessment(s) successfully uploaded!", "Okay");
            }
        }

    }
}
