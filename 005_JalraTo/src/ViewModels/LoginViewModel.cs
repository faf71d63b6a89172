/*
 * Signs the user in from a user name or keychain e-mail and a password, then routes them by the
 * kind of login. OnLoginButtonCommand validates the input, puts the credentials in the app state
 * and secure storage, then either calls the online login service or tries LoginOffline. Online
 * results arrive through three handlers that OnAppearing subscribes and OnDisappearing removes. A
 * user-name login opens the learners list, a keychain login opens the MFA pages or the account
 * list, and a failure shows a dialog. Changes to remember me, the server and developer mode are
 * written to secure storage as they are made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Ninject;
using Meldaro.Api.Responses;
using Meldaro.Configuration.Models.Interfaces;
using Meldaro.Constants;
using Meldaro.Enums;
using Meldaro.Services.Util.Interfaces;
using JalraTo.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// Signs in with a user name, or an e-mail address for a keychain, and a password: online
    /// through the login service, offline against the logins stored on the device. Typing the
    /// developer mode string as the user name switches developer mode, which offers the developer
    /// servers.
    /// </summary>
    public class LoginViewModel : BaseViewModel
    {
        private readonly IDeviceSecureStorage _deviceSecureStorage = App.Container.Get<IDeviceSecureStorage>();

        public ICommand LoginButtonCommand => new Command(OnLoginButtonCommand);

        private string _username;
        public string Username
        {
            get => _username;
            set
            {
                // When the exact developer-mode string is typed, the mode is toggled and persisted
                // and the server list is refreshed. The value is then replaced by "" before
                // SetProperty, so the string never stays in the field or reaches a login.
                if (value == AppConstants.DEVELOPER_MODE_STRING)
                {
                    _utilService.ToggleDeveloperMode();
                    _deviceSecureStorage.SetSecureStorage();
                    ShowServers();
                    value = "";
                }
                SetProperty(ref _username, value);
            }
        }

        private string _password;
        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        private bool _rememberMe;
        public bool RememberMe
        {
            get => _rememberMe;
            set
            {
                // The stored setting is toggled only when it differs from the new value.
                // OnAppearing assigns RememberMe from GetRememberMe, so that assignment matches
                // the stored value and does not toggle it back.
                if (SetProperty(ref _rememberMe, value) && value != _utilService.GetRememberMe())
                {
                    _utilService.ToggleRememberMe();
                    _deviceSecureStorage.SetSecureStorage();
                }
            }
        }

        private bool _inDeveloperMode;
        public bool InDeveloperMode
        {
            get => _inDeveloperMode;
            set => SetProperty(ref _inDeveloperMode, value);
        }

        private List<IServer> _servers;
        public List<IServer> Servers
        {
            get => _servers;
            set => SetProperty(ref _servers, value);
        }

        private IServer _selectedServer;
        public IServer SelectedServer
        {
            get => _selectedServer;
            set
            {
                // Selecting the server that is already active, as ShowServers does on every call,
                // rewrites neither the app state nor storage.
                if (SetProperty(ref _selectedServer, value) && value != null && value.ServerId != _appStateHolder.SelectedServer)
                {
                    _appStateHolder.SetServer(value.ServerId);
                    _deviceSecureStorage.SetSecureStorage();
                }
            }
        }

        private void ShowServers()
        {
            // Everything is reread from the app state, so after a developer-mode toggle the server
            // list and selection reflect the new mode.
            InDeveloperMode = _appStateHolder.InDeveloperMode;
            Servers = _appStateHolder.Servers.ToList();
            SelectedServer = _appStateHolder.GetSelectedServer();
        }

        private async void OnLoginButtonCommand()
        {
            // Validation comes before Busy is set, so bad input only shows the alert and leaves
            // the page usable.
            if (!_utilService.IsUsernameValid(Username) || !_utilService.IsPasswordValid(Password))
            {
                await MainPage.DisplayAlert(StringConstants.LOGIN_FAILED_TITLE, "Please enter your user name or e-mail address, and your password.", StringConstants.LOGIN_FAILED_SUCCESS);
                return;
            }

            Busy = true;
            _errorUtilService.ClearErrorMessages();
            // Only the stored user name is trimmed; the field keeps what was typed, and the
            // password is stored as entered.
            _appStateHolder.SetUsername(Username.Trim());
            _appStateHolder.SetPassword(Password);
            // Remember me keeps the credentials for the next start.
            _deviceSecureStorage.SetSecureStorage();

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // The result comes back through the login service's events.
                _loginApiService.Login();
            }
            else
            {
                LoginOffline();
            }
        }

        private async void LoginOffline()
        {
            if (_userUtilService.LoginOffline())
            {
                // An offline e-mail login opens the keychain's account list, where an account is
                // then picked. Busy is cleared here because that page does not come back through
                // NavigateToLearners.
                if (_utilService.IsEmail(_appStateHolder.Username))
                {
                    await MainPage.Navigation.PushAsync(new KeychainView());
                    Busy = false;
                }
                else
                {
                    // NavigateToLearners clears Busy itself once navigation is done.
                    NavigateToLearners();
                }
                return;
            }

            // Reached only when the offline check fails.
            Busy = false;
            await MainPage.DisplayAlert(StringConstants.LOGIN_FAILED_TITLE, "You are offline, and these details do not match a login stored on this device.", StringConstants.LOGIN_FAILED_SUCCESS);
        }

        private async void NavigateToLearners()
        {
            await _navigationService.NavigateToAsync<AssessorLearnersListViewModel>(this);
            await _navigationService.RemoveBackStackAsync();
            Busy = false;
        }

        /// <summary>
        /// A keychain with MFA on asks for the authenticator's code, or sets the authenticator up
        /// first, before one of its accounts can be chosen.
        /// </summary>
        private async void NavigateToAccounts()
        {
            // The MFA state the server returned is stored, as the MFA pages reload it.
            _deviceSecureStorage.SetSecureStorage();
            Page next;
            // The MFA pages are shown only when MFA is both enabled and asked for. For example,
            // MFAEnabled true with AskForMFA false goes straight to KeychainView. With a
            // registration key the code is entered; without one, the authenticator is set up
            // first.
            if (_appStateHolder.MFAEnabled && _appStateHolder.AskForMFA)
            {
                next = _appStateHolder.MFARegistrationKeyAvailable ? (Page)new MFAEnterCodeView() : new MFASetupView();
            }
            else
            {
                next = new KeychainView();
            }
            // The page is pushed without removing the back stack, so back returns to the sign-in
            // page, unlike the learners path.
            await MainPage.Navigation.PushAsync(next);
            Busy = false;
        }

        private void OnUsernameLoginReceived(object sender, EventArgs e)
        {
            // Navigation touches the UI, so it is marshalled onto the main thread.
            Device.BeginInvokeOnMainThread(NavigateToLearners);
        }

        private void OnKeychainAccountsReceived(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(NavigateToAccounts);
        }

        /// <summary>
        /// Rejected credentials also offer the login website, where the password can be reset.
        /// </summary>
        private void OnLoginFailedReceived(object sender, ErrorEventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                Busy = false;
                // The error service picks the dialog's text and variant from the login-fail
                // category and the event.
                var dialog = _errorUtilService.GetDialogMessage(DialogCategory.LOGIN_FAIL, e);
                if (dialog.Variant == DialogVariant.WITH_RESET_PASSWORD)
                {
                    // With two buttons, DisplayAlert returns true only for the accept button, here
                    // "Reset password". That choice opens the login site of the selected server.
                    if (await MainPage.DisplayAlert(dialog.Title, dialog.Body, "Reset password", dialog.ButtonText))
                    {
                        Device.OpenUri(new Uri(_loginApiService.GetLoginServerAddress(_appStateHolder.SelectedServer)));
                    }
                }
                else
                {
                    await MainPage.DisplayAlert(dialog.Title, dialog.Body, dialog.ButtonText);
                }
            });
        }

        /// <summary>
        /// Opens the device's databases and loads what is kept across starts: server, developer
        /// mode and, with remember me, the credentials.
        /// </summary>
        public void OnAppearing()
        {
            Busy = false;
            // The databases and secure storage are prepared before RememberMe and the credentials
            // are read from them.
            _appStateHolder.CreateDatabases();
            _deviceSecureStorage.CheckInitSecureStorage();
            RememberMe = _utilService.GetRememberMe();
            if (RememberMe)
            {
                Username = _appStateHolder.Username;
                Password = _appStateHolder.Password;
            }
            ShowServers();

            // These must be paired with OnDisappearing; each unpaired call adds one more
            // subscription per event.
            _loginApiService.UsernameLoginReceived += OnUsernameLoginReceived;
            _loginApiService.KeychainAccountsReceived += OnKeychainAccountsReceived;
            _loginApiService.LoginFailedReceived += OnLoginFailedReceived;
        }

        public void OnDisappearing()
        {
            _loginApiService.UsernameLoginReceived -= OnUsernameLoginReceived;
            _loginApiService.KeychainAccountsReceived -= OnKeychainAccountsReceived;
            _loginApiService.LoginFailedReceived -= OnLoginFailedReceived;
        }
    }
}
