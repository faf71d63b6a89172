/*
 * View model behind the settings screen. It exposes toggles that read from and write to the shared
 * app state holder, and commands that switch account, log out or navigate to other pages. It also
 * exposes status text for five organisation review settings. Most boolean properties refresh their
 * backing field from the shared state on every get, so the state holder holds the value, not the
 * field. OnAppearing loads device secure storage and fills the archive toggle and the review
 * texts; OnDisappearing writes the archive toggle back and saves secure storage. The command
 * handlers post their work to the main thread with Device.BeginInvokeOnMainThread before
 * navigating or replacing MainPage.
 */
using JalraTo.Views;
using System.Windows.Input;
using Meldaro.Services.Util.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Enums;
using Ninject;
using Xamarin.Forms;
using System;

namespace JalraTo.ViewModels
{
    public class SettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Services are resolved from the Ninject container in field initializers, so they are in
        /// place before the constructor body runs.
        /// </summary>
        private readonly IOrganisationUtilService _organisationUtilService = App.Container.Get<IOrganisationUtilService>();
        private readonly ICustomFormDataService _customFormDataService = App.Container.Get<ICustomFormDataService>();

        #region ICommands

        /// <summary>
        /// Each read of a command property builds a new Command around its handler. None of the
        /// handlers takes a command parameter.
        /// </summary>
        public ICommand LogOutButtonCommand => new Command(OnLogoutButtonCommand);

        public ICommand SwitchAccountButtonCommand => new Command(OnSwitchAccountButtonCommand);

        public ICommand SyncSettingsButtonCommand => new Command(OnSyncSettingsButtonCommand);

        public ICommand SupportButtonCommand => new Command(OnSupportButtonCommand);

        public ICommand BackButtonCommand => new Command(OnBackButtonCommand);

        public ICommand ShowTutorialButtonCommand => new Command(OnShowTutorialButtonCommand);

        public ICommand VisitsButtonCommand => new Command(OnVisitButtonCommand);

        public ICommand TasksButtonCommand => new Command(OnTaskButtonCommand);

        #endregion

        #region Properties


        private readonly IDeviceSecureStorage _deviceSecureStorage = App.Container.Get<IDeviceSecureStorage>();


        /// <summary>
        /// In this class ShowHideArchive is set only in OnAppearing, to true. ShowArchive carries
        /// ShowArchiveLearners from OnAppearing to OnDisappearing, where it is written back.
        /// </summary>
        private bool _showHideArchive;
        public bool ShowHideArchive { get => _showHideArchive; set => SetProperty(ref _showHideArchive, value); }
        private bool _showArchive;
        public bool ShowArchive { get => _showArchive; set => SetProperty(ref _showArchive, value); }

        private bool _assessorMenu;
        public bool AssessorMenu { get => _assessorMenu; set => SetProperty(ref _assessorMenu, value); }

        private bool _appAnimations;
        public bool AppAnimations { get => _appAnimations; set => SetProperty(ref _appAnimations, value); }

        private bool _autoSave;
        public bool AutoSave
        {
            // The getter refreshes the cached value from AutoSaveToGallery, so any binding read
            // keeps this field equal to the shared state.
            get
            {
                _autoSave = _appStateHolder.AutoSaveToGallery;
                return _autoSave;
            }
            set
            {
                // The shared flag is written before the local field, so a get made after this
                // setter returns reads the new value from the state holder.
                _appStateHolder.AutoSaveToGallery = value;
                SetProperty(ref _autoSave, value);
            }
        }

        private bool _showTutorial;
        public bool ShowTutorial
        {
            get
            {
                _showTutorial = _appStateHolder.ShowTutorial;
                return _showTutorial;
            }
            set
            {
                // The comparison is against the field as last refreshed by the getter. Setting the
                // current value again does nothing: no store, no save and no notification.
                if (_showTutorial != value)
                {
                    _showTutorial = value;
                    _appStateHolder.ShowTutorial = _showTutorial;
                    // Stored at once, since OnAppearing reloads the stored settings when the help
                    // page closes.
                    _deviceSecureStorage.SetSecureStorage();

                    // The string must match the property name exactly, or bindings to ShowTutorial
                    // are not refreshed.
                    OnPropertyChanged("ShowTutorial");


                }
            }
        }


        private bool _includeAdditional;
        public bool IncludeAdditional
        {
            get
            {
                _includeAdditional = _appStateHolder.UserSessionStateHolder.IncludeAdditional;
                return _includeAdditional;
            }
            set
            {
                // Same change-only pattern as ShowTutorial, but the value goes into the user
                // session state and is not written to secure storage here; IncludeUnit and
                // IncludeStandard below work the same way.
                if (_includeAdditional != value)
                {
                    _includeAdditional = value;
                    _appStateHolder.UserSessionStateHolder.IncludeAdditional = value;

                    OnPropertyChanged("IncludeAdditional");
                }
            }
        }

        private bool _includeUnit;
        public bool IncludeUnit
        {
            get
            {
                _includeUnit = _appStateHolder.UserSessionStateHolder.IncludeUnit;
                return _includeUnit;
            }
            set
            {
                if (_includeUnit != value)
                {
                    _includeUnit = value;
                    _appStateHolder.UserSessionStateHolder.IncludeUnit = value;

                    OnPropertyChanged("IncludeUnit");
                }
            }
        }

        private bool _includeStandard;
        public bool IncludeStandard
        {
            get
            {
                _includeStandard = _appStateHolder.UserSessionStateHolder.IncludeStandard;
                return _includeStandard;
            }
            set
            {
                if (_includeStandard != value)
                {
                    _includeStandard = value;
                    _appStateHolder.UserSessionStateHolder.IncludeStandard = value;

                    OnPropertyChanged("IncludeStandard");
                }
            }
        }

        #endregion

        #region Constructor

        public SettingsViewModel()
        {
            // True only for the Assessor and SystemOwner roles and false for every other role.
            // LoggedInUser is dereferenced, so it must be set when the view model is built, or a
            // NullReferenceException is thrown.
            AssessorMenu = _appStateHolder.LoggedInUser.Role == RoleType.Assessor ||  _appStateHolder.LoggedInUser.Role == RoleType.SystemOwner;
        }

        #endregion

        #region ICommand Actions

        private void OnSwitchAccountButtonCommand()
        {
            // Logout is async void, so this call returns at its first await and the rest of the
            // logout finishes later on the main thread.
            Device.BeginInvokeOnMainThread(() => Logout());
        }

        private void OnLogoutButtonCommand()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The back stack is cleared before the session ends and the root page is replaced,
                // so no earlier page stays reachable beneath the login page.
                await _navigationService.RemoveBackStackAsync();
                _appStateHolder.LogOut();
                MainPage = new NavigationPage(new LoginView())
                {
                    BarBackgroundColor = Color.FromHex("#0000ff"),
                    BarTextColor = Color.White
                };
            });
        }


        private async void Logout()
        {
            await _navigationService.RemoveBackStackAsync();

           
            // A positive KeychainUserID, for example 5, ends only the keychain session and shows
            // KeychainView. A value of 0 or less does a full logout and shows LoginView, the same
            // result as OnLogoutButtonCommand.
            if (_appStateHolder.KeychainUserID > 0)
            {

                _appStateHolder.LogOutKeychain();
                MainPage = new NavigationPage(new KeychainView())
                {
                    BarBackgroundColor = Color.FromHex("#0000ff"),
                    BarTextColor = Color.White
                };


            }
            else
            {
                _appStateHolder.LogOut();
                MainPage = new NavigationPage(new LoginView())
                {
                    BarBackgroundColor = Color.FromHex("#0000ff"),
                    BarTextColor = Color.White
                };
            }
        }


        private void OnSyncSettingsButtonCommand()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                NavigateToSyncSettings();
            });
        }

        private async void NavigateToSyncSettings()
        {
            // The view model itself is passed as the navigation parameter. The Support, Visits and
            // Tasks navigations below do the same.
            await _navigationService.NavigateToAsync<SyncViewModel>(this);
        }


        private void OnSupportButtonCommand()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                NavigateToSupport();
            });
        }

        private async void NavigateToSupport()
        {
            await _navigationService.NavigateToAsync<SupportViewModel>(this);
        }


        private void OnVisitButtonCommand()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                NavigateToVisit();
            });
        }

        private void OnTaskButtonCommand()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                NavigateToTasks();
            });
        }

        private async void NavigateToVisit()
        {
            await _navigationService.NavigateToAsync<VisitsViewModel>(this);
        }

        private async void NavigateToTasks()
        {
            await _navigationService.NavigateToAsync<TaskViewModel>(this);
        }

        private void OnBackButtonCommand()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                GoBack();
            });
        }


        private async void GoBack()
        {
            // Returns to the previous page through the navigation service rather than through
            // MainPage.Navigation.
            await _navigationService.GoBackAsync();
        }

        private void OnShowTutorialButtonCommand()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                OnShowTutorial();
            });
        }


        private async void OnShowTutorial()
        {
            // The help screens get this same instance as their binding context, so a ShowTutorial
            // toggle bound there goes through this view model's setter and is saved at once. The
            // modal push is animated.
            await MainPage.Navigation.PushModalAsync(new HelpScreensView { BindingContext = this }, true);

        }


        public void OnAppearing()
        {

            // Set on each appearance, before the stored settings are loaded.
            ShowHideArchive = true;
            // Loaded before ShowArchiveLearners is read on the next line, so the archive toggle
            // starts from the stored value and not from a stale one.
            _deviceSecureStorage.GetSecureStorage();

            ShowArchive = _appStateHolder.ShowArchiveLearners;
            // Each flag is read by its organisation setting key. The five results are used only to
            // build the display strings below.
            bool reviewSingleUnit = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayReviewSingleUnit");
            bool reviewAllUnits = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayReviewAllUnits");
            bool reviewAttachments = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayAttachments");
            bool reviewActions = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayAgreedAction");
            bool reviewFeedback = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayFeedback");

           

            // Each flag becomes one line of text. For example, a true ReviewDisplayFeedback gives
            // "'ReviewFeedback' Setting : Enabled" and a false one gives "'ReviewFeedback' Setting
            // : Disabled".
            string singleUnitState = reviewSingleUnit ? "Enabled" : "Disabled";
            ReviewSingleUnit = "'ReviewSingleUnit' Setting : "+singleUnitState;

            string allUnitsState = reviewAllUnits ? "Enabled" : "Disabled";
            ReviewAllUnits = "'ReviewAllUnits' Setting: "+allUnitsState;

            string attachmentsState = reviewAttachments ? "Enabled" : "Disabled";
            ReviewAttachments = "'ReviewAttachments' Setting : "+attachmentsState; 
            
            string actionsState = reviewActions ? "Enabled" : "Disabled";
            ReviewActions = "'ReviewActions' Setting : "+actionsState;
            
            string feedbackState = reviewFeedback ? "Enabled" : "Disabled";
            ReviewFeedback = "'ReviewFeedback' Setting : "+feedbackState;
           
        }

        public void OnDisappearing()
        {
            // ShowArchive is copied back first, so the save below stores the position the user
            // left the toggle in. Swapping these two lines would save the old value.
            _appStateHolder.ShowArchiveLearners = ShowArchive;

            _deviceSecureStorage.SetSecureStorage();

        }

        /// <summary>
        /// The five review strings are display text only. They stay null until OnAppearing first
        /// fills them, and nothing else in this class changes them.
        /// </summary>
        string reviewSingleUnit;
        public string ReviewSingleUnit
        {
            get { return reviewSingleUnit; }
            set
            {
                SetProperty(ref reviewSingleUnit, value);
            }
        }

        string reviewAllUnits;
        public string ReviewAllUnits
        {
            get { return reviewAllUnits; }
            set
            {
                SetProperty(ref reviewAllUnits, value);
            }
        } 
        string reviewAttachments;
        public string ReviewAttachments
        {
            get { return reviewAttachments; }
            set
            {
                SetProperty(ref reviewAttachments, value);
            }
        }

        string reviewActions;
        public string ReviewActions
        {
            get { return reviewActions; }
            set
            {
                SetProperty(ref reviewActions, value);
            }
        }

        string reviewFeedback;
        public string ReviewFeedback
        {
            get { return reviewFeedback; }
            set
            {
                SetProperty(ref reviewFeedback, value);
            }
        }
        #endregion
    }
}
