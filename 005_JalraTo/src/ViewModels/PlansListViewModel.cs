/*
 * Backs a plan list with two tabs, pending plans and plans ready to upload. Each tab press loads
 * that tab's plans from the plan util service into PlansList. UpdateListUi then rebuilds the bound
 * PlansUI from that list on the main thread, recolours the tab buttons and sets which action
 * buttons show. Selection changes, from the list or a long press, fill SelectedPlans, which
 * decides between the sync, sync-all and delete buttons. Creating a plan goes through an action
 * sheet, then optional modal learner and template pickers that answer through MessagingCenter.
 * Uploading hooks the service's sync events, runs SyncPlansUp, and on success or error unhooks
 * them, reports the result and reloads the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using System.Windows.Input;
using Ninject;
using JalraTo.Views;
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    public class PlansListViewModel : BaseViewModel
    {
        /// <summary>
        /// Each service is resolved from the Ninject container in a field initializer, so all are
        /// in place before the constructor calls UpdateUI.
        /// </summary>
        IPlanTemplateUtilService _planTemplateUtilService = App.Container.Get<IPlanTemplateUtilService>();
        IPlanUtilService _planUtilService = App.Container.Get<IPlanUtilService>();
        IPlanDataService _planDataService = App.Container.Get<IPlanDataService>();
        IUserDataService _userDataService = App.Container.Get<IUserDataService>();
        IOrganisationUtilService _organisationUtilService = App.Container.Get<IOrganisationUtilService>();
        ICustomFormDataDataService _customFormDataDataService = App.Container.Get<ICustomFormDataDataService>();

        /// <summary>
        /// These labels are shown in the create action sheet, and the switch in
        /// OnCreatePlanButtonCommand matches these exact strings, so a change of wording must be
        /// made in both places.
        /// </summary>
        string[] _actionButtons =
            {
                "Create blank plan",
                "Create plan from template",
                "Cancel"
            };

        /// <summary>
        /// Used when the organisation setting for plan templates is off, or when the logged-in user
        /// is not an assessor.
        /// </summary>
        string[] _actionButtonsNoTemplate =
            {
                "Create blank plan",
                "Cancel"
            };

        /// <summary>
        /// UpdateListUi sets the colours of all four buttons without a null check, so they must be
        /// assigned before its posted main-thread work runs.
        /// </summary>
        public Button AssessorPendingButton;
        public Button AssessorSyncReadyButton;
        public Button LearnerPendingButton;
        public Button LearnerSyncReadyButton;
        /// <summary>
        /// These are the backing fields for ProgressValue and ProgressLabel, which the sync
        /// callbacks update and OnAppearing resets.
        /// </summary>
        public double _progressValue;
        public string _progressLabel;

        /// <summary>
        /// These are the backing fields for flags the view binds to; each is changed through
        /// SetProperty so the view is notified.
        /// </summary>
        bool _showAssessorMenu;
        bool _showSyncButton;
        bool _showDialogue;
        bool _showSyncDialogue;
        bool _showSyncAllButton;
        bool _showDeleteButton;
        bool _showCreateButton;
        ObservableCollection<object> _selectedPlans;

        /// <summary>
        /// PendingSelected and SyncReadySelected mark the active tab; the two tab handlers always
        /// set one true and the other false.
        /// </summary>
        bool _plansSelected;
        bool _pendingSelected;
        bool _syncReadySelected;

        /// <summary>
        /// PlansList holds the plans loaded for the active tab, and PlansUI is the bound collection
        /// rebuilt from it. Neither property raises a change notice, so PlansUI is kept as one
        /// instance and filled in place.
        /// </summary>
        List<Plan> _plansList;
        ObservableCollection<object> _plansUI;

        /// <summary>
        /// Each getter builds a new Command every time it is read.
        /// </summary>
        public ICommand PendingButtonCommand => new Command(OnPendingPressedCommand);
        public ICommand SyncReadyButtonCommand => new Command(OnSyncReadyPressedCommand);


        public ICommand CreatePlanButtonCommand => new Command(OnCreatePlanButtonCommand);
        public ICommand DeletePlanButtonCommand => new Command(OnDeletePlanButtonCommand);
        public ICommand LongPressButtonCommand => new Command(OnLongPressButtonCommand);
        public ICommand SelectPlanButtonCommand => new Command(OnSelectPlanButtonCommand);
        public ICommand SyncButtonCommand => new Command(OnSyncButtonCommand);
        public ICommand SyncAllButtonCommand => new Command(OnSyncAllButtonCommand);

        // SELECTION CHANGED
        public ICommand SelectionChangedCommand => new Command(OnSelectionChangedCommand);

        /// <summary>
        /// The argument must be an ObservableCollection&lt;object&gt;, or the cast throws; null is
        /// ignored. For example, selecting 2 plans on the sync-ready tab gives PlansSelected true,
        /// ShowSyncButton true and ShowSyncAllButton false.
        /// </summary>
        public void OnSelectionChangedCommand(object obj)
        {
            if (obj != null)
            {
                ObservableCollection<object> selectedPlans = (ObservableCollection<object>)obj;
                SelectedPlans = selectedPlans;
                PlansSelected = selectedPlans.Count > 0;

                if (SyncReadySelected)
                {
                    ShowSyncButton = PlansSelected;
                    ShowSyncAllButton = !PlansSelected;
                }

                // On the pending tab only the delete button follows the selection; the sync
                // buttons stay as UpdateListUi left them.
                if (PendingSelected)
                {
                    ShowDeleteButton = PlansSelected;
                }
            }
        }

        // PROPERTIES
        public double ProgressValue
        {
            get => _progressValue;
            set => SetProperty(ref _progressValue, value);
        }

        public string ProgressLabel
        {
            get => _progressLabel;
            set => SetProperty(ref _progressLabel, value);
        }

        public bool ShowAssessorMenu {
            get => _showAssessorMenu;
            set => SetProperty(ref _showAssessorMenu, value);
        }

        public bool ShowSyncButton {
            get => _showSyncButton;
            set => SetProperty(ref _showSyncButton, value);
        }

        public bool ShowDialogue{
            get => _showDialogue;
            set => SetProperty(ref _showDialogue, value);
        }

        public bool ShowSyncDialogue {
            get => _showSyncDialogue;
            set => SetProperty(ref _showSyncDialogue, value);
        }

        public bool ShowSyncAllButton {
            get => _showSyncAllButton;
            set => SetProperty(ref _showSyncAllButton, value);
        }

        public bool ShowDeleteButton {
            get => _showDeleteButton;
            set => SetProperty(ref _showDeleteButton, value);
        }

        public bool ShowCreateButton {
            get => _showCreateButton;
            set => SetProperty(ref _showCreateButton, value);
        }

        public ObservableCollection<object> SelectedPlans {
            get => _selectedPlans;
            set => SetProperty(ref _selectedPlans, value);
        }

        public bool PlansSelected {
            get => _plansSelected;
            set => SetProperty(ref _plansSelected, value);
        }

        public bool PendingSelected {
            get => _pendingSelected;
            set => SetProperty(ref _pendingSelected, value);
        }

        public bool SyncReadySelected {
            get => _syncReadySelected;
            set => SetProperty(ref _syncReadySelected, value);
        }

        /// <summary>
        /// The setter only stores the list; the view sees its contents through PlansUI once
        /// UpdateListUi runs.
        /// </summary>
        public List<Plan> PlansList {
            get => _plansList;
            set => _plansList = value;
        }

        public ObservableCollection<object> PlansUI {
            get => _plansUI;
            set => _plansUI = value;
        }

        // CONSTRUCTORS
        public PlansListViewModel()
        {
            // Sets up the collections and flags, then opens the pending tab.
            UpdateUI();
        }

        ~PlansListViewModel()
        {
        }

        // COMMANDS
        public async void OnSelectPlanButtonCommand(object obj) {
            // Only Plan items are handled. The plan's MobileID is stored in the app state holder
            // before navigating to the overview with the same ID.
            if (obj is Plan plan)
            {
                // GET PLAN
                if (plan != null)
                {
                    // ADD TO APP STATEHOLDER
                    _appStateHolder.PlanMobileID = plan.MobileID;

                    // NAVIGATE TO PAGE
                    await _navigationService.NavigateToAsync<PlanOverviewViewModel>(plan.MobileID, this);
                }
            }
        }

        /// <summary>
        /// A long press on a plan selects it, or drops it from the selection, as a tap on its row
        /// does.
        /// </summary>
        public void OnLongPressButtonCommand(object obj)
        {
            if (obj is Plan plan)
            {
                // The selection may be null after a delete, so an empty collection is put in its
                // place first.
                SelectedPlans = SelectedPlans ?? new ObservableCollection<object>();
                // Remove returns false when the plan was not selected, so it is added instead,
                // which toggles it; the button flags are then recomputed through
                // OnSelectionChangedCommand.
                if (!SelectedPlans.Remove(plan))
                {
                    SelectedPlans.Add(plan);
                }
                OnSelectionChangedCommand(SelectedPlans);
            }
        }

        public void OnSyncButtonCommand(object obj)
        {
            // The dialogue shows before the upload starts, and SyncCleanUp hides it again.
            ShowSyncDialogue = true;
            UploadSelectedPlan();
        }

        public void OnSyncAllButtonCommand(object obj)
        {
            ShowSyncDialogue = true;
            UploadAllPlans();
        }

        // Events
        private void OnPendingPressedCommand()
        {
            // Switching tabs drops the selection, then loads and redraws the new tab's plans.
            SelectedPlans = new ObservableCollection<object>();
            PlansSelected = false;

            PendingSelected = true;
            SyncReadySelected = false;

            PlansList = _planUtilService.GetAllPendingPlans(_appStateHolder.LoggedInUser, _appStateHolder.SelectedUser);
            UpdateListUi();
        }

        private void OnSyncReadyPressedCommand()
        {
            SelectedPlans = new ObservableCollection<object>();
            PlansSelected = false;

            PendingSelected = false;
            SyncReadySelected = true;

            PlansList = _planUtilService.GetAllSyncReadyPlans(_appStateHolder.LoggedInUser, _appStateHolder.SelectedUser);
            UpdateListUi();
        }

        // ADD BUTTON
        async void OnCreatePlanButtonCommand()
        {
            // This clears any learner picked during an earlier creation, so an assessor coming
            // from the dashboard is asked again.
            _appStateHolder.SelectedLearnerFromPicker = null;

            string action;

            // SHOW ACTION SHEET
            if (_appStateHolder.IsAssessorLoggedIn())
            {
                // SHOW BUTTONS ACCORDING TO SETTING FIRST
                if (_organisationUtilService.GetOrganisationSettingFlag("UseAssessmentPlanTemplates"))
                {
                    // With a null title and cancel button, the sheet shows only the given labels
                    // and returns the one tapped.
                    action = await MainPage.DisplayActionSheet(null, null, null, _actionButtons);
                }
                else
                {
                    action = await MainPage.DisplayActionSheet(null, null, null, _actionButtonsNoTemplate);
                }
            }
            else
            {
                // LEARNER would be going to the captureView instead now for evidence.
                action = await MainPage.DisplayActionSheet(null, null, null, _actionButtonsNoTemplate);
            }

            // Any other value, including null, matches no case, so nothing happens.
            switch (action)
            {
                case "Create blank plan": OnCreatePlan(); break;
                case "Create plan from template": OnCreatePlanFromTemplate(); break;
                case "Cancel": break;
            }
        }


        /// <summary>
        /// This reloads plans for the active tab. If neither tab flag is set, the current PlansList
        /// is kept and only redrawn.
        /// </summary>
        void RefreshListsFromDatabase()
        {
            if (PendingSelected)
            {
                PlansList = _planUtilService.GetAllPendingPlans(_appStateHolder.LoggedInUser, _appStateHolder.SelectedUser);
            }
            else if (SyncReadySelected)
            {
                PlansList = _planUtilService.GetAllSyncReadyPlans(_appStateHolder.LoggedInUser, _appStateHolder.SelectedUser);
            }

            UpdateListUi();
        }

        // DELETE BUTTON (PENDING ONLY)
        async void OnDeletePlanButtonCommand()
        {
            // DisplayAlert returns true only when DELETE is tapped.
            if (await MainPage.DisplayAlert("Are you sure !!", "Are you sure you wish to delete the selected plans. They may not have been uploaded", "DELETE", "Cancel"))
            {
                List<Plan> ps = new List<Plan>();

                // Each selected item is cast to Plan, and one error message is logged per plan
                // before the whole batch is trashed in one call.
                foreach (Plan plan in SelectedPlans)
                {
                    ps.Add(plan);
                    _errorUtilService.AddErrorMessage("User deleted plan", $"Plan: {plan.MobileID}");
                }

                _planDataService.TrashPlans(ps);

                // Clearing the selection to null is handled later by the null checks in
                // OnLongPressButtonCommand and OnAppearing.
                Device.BeginInvokeOnMainThread(() =>
                {
                    SelectedPlans = null;
                    PlansSelected = false;
                    RefreshListsFromDatabase();
                });
            }
        }

        /// <summary>
        /// Both messages are subscribed before the modal picker opens. Whichever answer comes first
        /// unsubscribes both, so a later use of the picker does not reach these handlers twice.
        /// </summary>
        private async Task SelectLearnerFirst()
        {
            // FIRST - LET THEM SELECT THE LEARNER TO SHARE THIS ONE FOR
            MessagingCenter.Subscribe<AssessorLearnerPickerViewModel>(this, "LearnerPicker_Cancelled", sender =>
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
        /// UsePlanTemplate was set by OnCreatePlan or OnCreatePlanFromTemplate before the picker
        /// opened, and it decides whether a template is asked for next or a blank plan is made.
        /// </summary>
        async void LearnerSelectionCompleted(User user)
        {
            // Callback to object calling MessagingCenter.Subscribe().
            MessagingCenter.Unsubscribe<AssessorLearnerPickerViewModel>(this,
                "LearnerPicker_Cancelled");

            // Callback to object calling MessagingCenter.Subscribe().
            MessagingCenter.Unsubscribe<AssessorLearnerPickerViewModel, User>(this,
                "LearnerPicker_Selected");

            _appStateHolder.SelectedLearnerFromPicker = user;

            // CHECK IF USEPLANTEMPLATE FIRST. THEN EITHER CREATE FROM TEMPLATE OR BLANK
            if (_appStateHolder.UsePlanTemplate)
            {
                await SelectPlanTemplateFirst();
            }
            else
            {
                CreatePlan();
            }
        }

        /// <summary>
        /// After a cancel the picked learner is cleared and no plan is created.
        /// </summary>
        void LearnerSelectionCancelled()
        {
            MessagingCenter.Unsubscribe<AssessorLearnerPickerViewModel>(this,
                "LearnerPicker_Cancelled");

            MessagingCenter.Unsubscribe<AssessorLearnerPickerViewModel, User>(this,
                "LearnerPicker_Selected");

            _appStateHolder.SelectedLearnerFromPicker = null;
        }

        /// <summary>
        /// Uses the same subscribe, push modal and unsubscribe-on-either-answer pattern as
        /// SelectLearnerFirst, but for the template picker.
        /// </summary>
        private async Task SelectPlanTemplateFirst()
        {
            MessagingCenter.Subscribe<PlanTemplateListViewModel>(this, "PlanTemplatePicker_Cancelled", sender =>
            {
                TemplateSelectionCancelled();
            });

            MessagingCenter.Subscribe<PlanTemplateListViewModel, PlanTemplate>(this, "PlanTemplatePicker_Selected", (sender, template) =>
            {
                TemplateSelectionCompleted(template);
            });

            await MainPage.Navigation.PushModalAsync(new PlanTemplateListView());
        }

        void TemplateSelectionCompleted(PlanTemplate template)
        {
            MessagingCenter.Unsubscribe<PlanTemplateListViewModel>(this,
                "PlanTemplatePicker_Cancelled");

            // Callback to object calling MessagingCenter.Subscribe().
            MessagingCenter.Unsubscribe<PlanTemplateListViewModel, PlanTemplate>(this,
                "PlanTemplatePicker_Selected");

            CreatePlanFromTemplate(template);
        }

        void TemplateSelectionCancelled()
        {
            MessagingCenter.Unsubscribe<PlanTemplateListViewModel>(this,
                "PlanTemplatePicker_Cancelled");

            MessagingCenter.Unsubscribe<PlanTemplateListViewModel, PlanTemplate>(this,
                "PlanTemplatePicker_Selected");

            // After a cancel the template ID goes back to 0 and no plan is created.
            _appStateHolder.PlanTemplateID = 0;
        }

        // CREATE PLAN
        private async void OnCreatePlan()
        {
            // CLEAR CURRENT PLAN DRAFT
            _planUtilService.ClearPlanDraft();

            // Marks this flow as a blank plan, so LearnerSelectionCompleted calls CreatePlan after
            // a learner is picked.
            _appStateHolder.UsePlanTemplate = false;
            _appStateHolder.PlanTemplateID = 0;

            // Only an assessor coming from the dashboard must pick a learner first. When reached
            // from OnCreatePlanButtonCommand, the picked learner is null, because that method
            // cleared it.
            if (_appStateHolder.IsAssessorLoggedIn() && _appStateHolder.FromAssessorDashboard)
            {
                if (_appStateHolder.SelectedLearnerFromPicker == null)
                {
                    await SelectLearnerFirst();
                }
                else
                {
                    CreatePlan();
                }
            }
            else
            {
                CreatePlan();
            }
        }

        private async void OnCreatePlanFromTemplate()
        {
            // CLEAR CURRENT PLAN DRAFT
            _planUtilService.ClearPlanDraft();

            // Marks this flow as template-based, so LearnerSelectionCompleted opens the template
            // picker after a learner is picked.
            _appStateHolder.UsePlanTemplate = true;
            _appStateHolder.PlanTemplateID = 0;

            if (_appStateHolder.IsAssessorLoggedIn() && _appStateHolder.FromAssessorDashboard)
            {
                if (_appStateHolder.SelectedLearnerFromPicker == null)
                {
                    await SelectLearnerFirst();
                }
                else
                {
                    await SelectPlanTemplateFirst();
                }
            }
            else
            {
                await SelectPlanTemplateFirst();
            }
        }

        private async void CreatePlanFromTemplate(PlanTemplate template)
        {
            // Reads template.ID here, so a null template would throw before anything is created.
            Console.WriteLine($"PlansListViewModel - CreatePlanFromTemplate: {template.ID}");

            // The chosen template ID is stored in the app state holder before the plan is created
            // from it.
            _appStateHolder.PlanTemplateID = template.ID;

            Plan createdPlan = _planTemplateUtilService.CreatePlanWithTemplate(template.ID);
            Console.WriteLine($"PlansListViewModel - GetAllCustomFormDataForPlanUpload:");
            // The plan's custom form data is fetched and only printed to the console here.
            List<CustomFormDataUpload> customFormDatas = _customFormDataDataService.GetAllCustomFormDataForPlanUpload(createdPlan);
            _utilService.OutputObjectToConsole(customFormDatas);
            

            // NAVIGATE TO PAGE
            _appStateHolder.PlanMobileID = createdPlan.MobileID;

            // As in CreatePlan, the new plan's MobileID is stored first and then passed to the
            // overview page.
            await _navigationService.NavigateToAsync<PlanOverviewViewModel>(createdPlan.MobileID, this);
        }

        private async void CreatePlan()
        {
            // The service creates the plan; its MobileID is then stored and used for navigation,
            // as in OnSelectPlanButtonCommand.
            Plan plan = _planUtilService.CreatePlan();

            // NAVIGATE TO PAGE
            _appStateHolder.PlanMobileID = plan.MobileID;
             await _navigationService.NavigateToAsync<PlanOverviewViewModel>(plan.MobileID, this);
        }

        // UPDATE UI
        void UpdateListUi()
        {
            // All of this is posted to the main thread because it changes the bound PlansUI, the
            // bound flags and the button colours.
            Device.BeginInvokeOnMainThread(() =>
            {
                // If either list is null, no rows are rebuilt, but the buttons and flags below are
                // still updated.
                if (PlansList != null && PlansUI != null)
                {
                    PlansUI.Clear();

                    foreach (Plan plan in PlansList)
                    {
                        if (plan != null)
                        {
                            // A plan with a blank learner name gets one built from the user
                            // record's first and last names, written back onto the plan itself.
                            if (string.IsNullOrEmpty(plan.LearnerName) || string.IsNullOrWhiteSpace(plan.LearnerName))
                            {
                                User learner = _userDataService.GetUserById(plan.LearnerID);
                                string learnerName = learner.FirstName + " " + learner.LastName;
                                plan.LearnerName = learnerName;
                            }



                            // SET TITLE
                            plan.Title = plan.Title ?? "";
                            plan.LearnerName = plan.LearnerName;
                            // A null PlanOn stays null through the null-conditional call.
                            plan.PlanOn = plan.PlanOn?.ToLocalTime();
                            // For example, 3 tasks gives "Tasks: 3", while a null or empty task
                            // list gives an empty string.
                            plan.TaskCount = plan.PlanTasks != null && plan.PlanTasks.Count > 0 ? $"Tasks: {plan.PlanTasks.Count}" : "";

                            PlansUI.Add(plan);
                        }
                    }
                }

                // CHANGE BUTTONS
                if (PendingSelected)
                {
                    // The active tab is highlighted on both the assessor and the learner button
                    // pairs, so either menu shows the same state.
                    AssessorPendingButton.TextColor = Color.Blue;
                    AssessorPendingButton.BackgroundColor = Color.FromHex("#E5EAFB");
                    AssessorSyncReadyButton.TextColor = Color.Black;
                    AssessorSyncReadyButton.BackgroundColor = Color.Transparent;

                    LearnerPendingButton.TextColor = Color.Blue;
                    LearnerPendingButton.BackgroundColor = Color.FromHex("#E5EAFB");
                    LearnerSyncReadyButton.TextColor = Color.Black;
                    LearnerSyncReadyButton.BackgroundColor = Color.Transparent;

                    ShowSyncButton = false;
                    ShowSyncAllButton = false;
                    ShowDeleteButton = false;
                }

                if (SyncReadySelected)
                {
                    AssessorSyncReadyButton.TextColor = Color.Blue;
                    AssessorSyncReadyButton.BackgroundColor = Color.FromHex("#E5EAFB");
                    AssessorPendingButton.TextColor = Color.Black;
                    AssessorPendingButton.BackgroundColor = Color.Transparent;

                    LearnerPendingButton.TextColor = Color.Black;
                    LearnerPendingButton.BackgroundColor = Color.Transparent;
                    LearnerSyncReadyButton.TextColor = Color.Blue;
                    LearnerSyncReadyButton.BackgroundColor = Color.FromHex("#E5EAFB");

                    // For example, with 4 plans and none selected, ShowSyncButton is false and
                    // ShowSyncAllButton is true; with an empty list, both are false.
                    ShowSyncButton = PlansSelected;
                    ShowSyncAllButton = PlansList.Count > 0 && !PlansSelected;
                    ShowDeleteButton = false;
                }

                // The create button shows only for an assessor on the pending tab.
                if (_appStateHolder.IsAssessorLoggedIn())
                {
                    // SHOW ADD ON TOP SINCE ASSESSORS ARE IN CHARGE OF PLANS
                    ShowCreateButton = PendingSelected;
                }
                else
                {
                    // LEARNER should be going to capture view directly.
                    ShowCreateButton = false;
                }
            });
        }

        // OVERRIDE
        public override void OnAppearing()
        {
            // Clears the plan state left by pages visited from here, every time this page comes
            // back into view.
            _appStateHolder.PlanMobileID = 0;
            _appStateHolder.PlanTaskUnitOutcome = false;
            _appStateHolder.PlanTaskCriteria = false;

            _appStateHolder.NewVisitForPlan = null;
            _appStateHolder.ExistingPlanNextVisitSelected = null;
            _appStateHolder.PoppingViews = false;

            _planUtilService.ClearPassAround();
            _planUtilService.ClearCDF();

            // Uses ?. because a delete leaves the selection null.
            SelectedPlans?.Clear();
            RefreshListsFromDatabase();

            // Clears the upload progress shown by any earlier sync.
            ProgressValue = 0;
            ProgressLabel = "";
        }

        void UpdateUI()
        {
            // PlansUI must exist before OnPendingPressedCommand runs, because UpdateListUi only
            // fills it when it is not null.
            PlansUI = new ObservableCollection<object>();
            SelectedPlans = new ObservableCollection<object>();

            _appStateHolder.EvidenceViewActive = EvidenceViewActive.Unset;

            if(_appStateHolder.IsAssessorLoggedIn())
            {
                ShowAssessorMenu = true;
            }
            else
            {
                ShowAssessorMenu = false;
            }

            PlansSelected = false;

            ShowSyncButton = false;
            ShowSyncAllButton = false;
            ShowDeleteButton = false;

            _appStateHolder.PassedToEmployer = false;
            _appStateHolder.PassedToLearner = false;

            // The list always starts on the pending tab.
            OnPendingPressedCommand();
        }

        // DISAPPEARING
        public override void OnDisappearing()
        {
        }

        void OnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
        }

        // UPLOAD
        void UploadAllPlans()
        {
            // For a null or empty list no upload starts, so no sync event arrives to run
            // SyncCleanUp.
            if (PlansList != null && PlansList.Count > 0)
            {
                // The service loads the listed plans, and the list it returns is what gets
                // uploaded.
                List<Plan> plansLoaded = _planUtilService.LoadAllPlans(PlansList);

                UploadPlans(plansLoaded);
            }
        }

        void UploadSelectedPlan()
        {
            if (SelectedPlans != null && SelectedPlans.Count > 0)
            {
                List<Plan> plansToUpload = new List<Plan>();

                // Each selected item is cast to Plan; an item of any other type would throw.
                foreach (Plan plan in SelectedPlans)
                {
                    plansToUpload.Add(plan);
                }

                List<Plan> plansLoaded = _planUtilService.LoadAllPlans(plansToUpload);

                UploadPlans(plansLoaded);
            }
        }

        /// <summary>
        /// Handlers are attached before SyncPlansUp runs so no event is missed. Both
        /// progress-string events share one handler and the evidence progress shares the numeric
        /// one, and all six stay attached until a success or error event reaches SyncCleanUp.
        /// </summary>
        void UploadPlans(List<Plan> plans)
        {
            _planUtilService.OnUtilSyncPlansUpSuccess += SyncUpSuccessCallback;
            _planUtilService.OnUtilSyncPlansUpError += SyncUpErrorCallback;
            _planUtilService.OnUtilSyncPlansUpProgress += SyncUpProgressCallback;
            _planUtilService.OnUtilSyncPlansUpProgressString += SyncUpProgressStringCallback;
            _planUtilService.OnUtilSyncPlanUpProgressString += SyncUpProgressStringCallback;
            _planUtilService.OnUtilSyncPlanEvidenceProgress += SyncUpProgressCallback;

            _planUtilService.SyncPlansUp(plans);
        }

        void SyncUpProgressCallback(object sender, int progress)
        {
            // Negative progress is ignored; otherwise a percentage becomes a fraction, so 45 gives
            // 0.45.
            if (progress >= 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ProgressValue = progress / (double)100;
                });
            }
        }

        void SyncUpProgressStringCallback(object sender, string text)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ProgressLabel = text;
            });
        }

        void SyncUpSuccessCallback(object sender, EventArgs e)
        {
            SyncCleanUp();
        }

        void SyncUpErrorCallback(object sender, ErrorEventArgs e)
        {
            SyncCleanUp();
        }

        void SyncCleanUp()
        {
            // Detaches the same six handlers that UploadPlans attached, so the next upload does
            // not stack a second set.
            _planUtilService.OnUtilSyncPlansUpSuccess -= SyncUpSuccessCallback;
            _planUtilService.OnUtilSyncPlansUpError -= SyncUpErrorCallback;
            _planUtilService.OnUtilSyncPlansUpProgress -= SyncUpProgressCallback;
            _planUtilService.OnUtilSyncPlansUpProgressString -= SyncUpProgressStringCallback;
            _planUtilService.OnUtilSyncPlanUpProgressString -= SyncUpProgressStringCallback;
            _planUtilService.OnUtilSyncPlanEvidenceProgress -= SyncUpProgressCallback;

            Device.BeginInvokeOnMainThread(() =>
            {
                ShowDialogue = false;
                ShowSyncDialogue = false;

                // Whether the error service holds an error decides between its alert and the
                // success alert.
                if (_errorUtilService.DidError())
                {
                    _errorUtilService.DisplayAlert(MainPage);
                }
                else
                {
                    ShowUploadSuccessfulAlert();
                }

                // The uploaded plans leave the list, so the selection goes too and the upload
                // button offers all that remain.
                SelectedPlans = new ObservableCollection<object>();
                PlansSelected = false;
                RefreshListsFromDatabase();
            });
        }

        async void ShowUploadSuccessfulAlert()
        {
            // Checks the error state again, so the success alert shows only when no error is
            // recorded.
            if (!_errorUtilService.DidError())
            {
                await MainPage.DisplayAlert("Uploading Plan(s)", "Plan(s) successfully uploaded!", "Okay");
            }
        }
    }
}
