/*
 * Shows the accounts stored for the current keychain and signs in the one the user picks. Picking
 * an account runs LoginAccount. With internet, the login service is asked, and its answer arrives
 * later through the two event handlers that OnAppearing subscribes and OnDisappearing removes.
 * Offline, the account's stored user is tried instead. Success on either path opens the learners
 * list and removes the back stack; failure clears Busy and the selection and shows an alert.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Ninject;
using Meldaro.Api.Responses;
using Meldaro.Constants;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// Lists the accounts of the keychain (e-mail) sign-in. The chosen account is signed in
    /// online through the login service, or offline from its user stored on the device.
    /// </summary>
    public class KeychainViewModel : BaseViewModel
    {
        private readonly ILoginDataService _loginDataService = App.Container.Get<ILoginDataService>();

        private ObservableCollection<KeychainUser> _accounts;
        public ObservableCollection<KeychainUser> Accounts
        {
            get => _accounts;
            set => SetProperty(ref _accounts, value);
        }

        private KeychainUser _selectedAccount;
        public KeychainUser SelectedAccount
        {
            get => _selectedAccount;
            set
            {
                // SetProperty returns true only on a real change, so tapping the account that is
                // already selected starts no second sign-in. The null check lets the failure paths
                // reset the selection without starting a login.
                if (SetProperty(ref _selectedAccount, value) && value != null)
                {
                    LoginAccount(value);
                }
            }
        }

        public KeychainViewModel()
        {
            Title = "Choose an account";
        }

        private async void LoginAccount(KeychainUser account)
        {
            // Busy stays true on the online path until an event handler clears it, either after
            // navigation succeeds or when the failure alert is set up.
            Busy = true;
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // The result comes back through KeychainLoginReceived or LoginFailedReceived.
                _loginApiService.LoginKeychainAccount(account);
            }
            else if (_userUtilService.LoginOfflineWithKeychainUser(account))
            {
                NavigateToLearners();
            }
            else
            {
                Busy = false;
                // Clearing the selection lets the same account be tapped again after the alert.
                // The setter ignores null, so this does not start a login.
                SelectedAccount = null;
                await MainPage.DisplayAlert(StringConstants.LOGIN_FAILED_TITLE, "This account has not signed in on this device yet. Connect to the internet to sign in.", StringConstants.LOGIN_FAILED_SUCCESS);
            }
        }

        private async void NavigateToLearners()
        {
            await _navigationService.NavigateToAsync<AssessorLearnersListViewModel>(this);
            // The back stack is removed only after the learners page is pushed, and Busy is
            // cleared only once both awaits finish.
            await _navigationService.RemoveBackStackAsync();
            Busy = false;
        }

        private void OnKeychainLoginReceived(object sender, System.EventArgs e)
        {
            // Navigation is marshalled onto the main thread, because UI work must run there
            // whatever thread raised the event.
            Device.BeginInvokeOnMainThread(NavigateToLearners);
        }

        private void OnLoginFailedReceived(object sender, ErrorEventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                Busy = false;
                SelectedAccount = null;
                await MainPage.DisplayAlert(StringConstants.LOGIN_FAILED_TITLE, e.Message, StringConstants.LOGIN_FAILED_SUCCESS);
            });
        }

        /// <summary>
        /// The accounts are read from the keychain stored at sign-in, most recently used first.
        /// </summary>
        public void OnAppearing()
        {
            Busy = false;
            SelectedAccount = null;
            // A missing keychain gives an empty list rather than a null collection.
            var keychain = _loginDataService.FetchKeychain(_appStateHolder.Username, _appStateHolder.SelectedServer);
            Accounts = new ObservableCollection<KeychainUser>(keychain?.Accounts ?? new List<KeychainUser>());

            // Each call adds the handlers once more, so it must be paired with OnDisappearing,
            // which removes them.
            _loginApiService.KeychainLoginReceived += OnKeychainLoginReceived;
            _loginApiService.LoginFailedReceived += OnLoginFailedReceived;
        }

        public void OnDisappearing()
        {
            _loginApiService.KeychainLoginReceived -= OnKeychainLoginReceived;
            _loginApiService.LoginFailedReceived -= OnLoginFailedReceived;
        }
    }
}
