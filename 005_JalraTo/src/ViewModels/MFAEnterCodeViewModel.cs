/*
 * Lets the user type an authenticator code and checks it through the login API service. Typing
 * into VerifyCodeMFA turns ContinueEnabled on once the text parses as an Int32 and is at least six
 * characters long. Continue copies the code to app state and calls ValidateUserPin. The outcome
 * comes back through the MFAUserPin success and failed events, which OnAppearing subscribes and
 * OnDisappearing removes, so OnAppearing must run before Continue for the result to reach this
 * view model. On success it sets MFADate, writes secure storage, updates a saved keychain and
 * moves to the keychain view.
 */
using System;
using System.Windows.Input;
using Ninject;
using Meldaro.Api.Responses;
using Meldaro.Constants;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using JalraTo.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace JalraTo.ViewModels
{
    public class MFAEnterCodeViewModel : BaseViewModel
    {
        private readonly IDeviceSecureStorage _deviceSecureStorage = App.Container.Get<IDeviceSecureStorage>();
        private readonly ILoginDataService _loginDataService = App.Container.Get<ILoginDataService>();

        public ICommand BackButtonCommand => new Command(OnBackButtonCommand);
        public ICommand ContinueButtonCommand => new Command(OnContinueButtonCommand);
        public ICommand CancelButtonCommand => new Command(OnCancelButtonCommand);

        public ICommand CantAccessAppButtonCommand => new Command(OnCantAccessAppButtonCommand);

        /// <summary>
        /// The user chooses this, and every OnAppearing resets it to false. On success it decides
        /// how far ahead MFADate is set.
        /// </summary>
        private bool _dontAskAgain;

        public bool DontAskAgain
        {
            get => _dontAskAgain;
            set => SetProperty(ref _dontAskAgain, value);
        }

        /// <summary>
        /// OnAppearing sets this. Only full Internet access counts as online, so constrained or
        /// local-only access gives false.
        /// </summary>
        private bool _online = true;

        public bool Online
        {
            get => _online;
            set => SetProperty(ref _online, value);
        }

        private string _verifyCodeMFA = "";

        public string VerifyCodeMFA
        {
            get => _verifyCodeMFA;
            set
            {
                try
                {
                    // Parse only tests that the text is numeric and fits an Int32. For example,
                    // '123456' enables Continue and '12345' disables it. Text such as '12a456', or
                    // a number too big for Int32, throws, is caught, and leaves ContinueEnabled as
                    // it was. The text is stored in every one of these cases.
                    _ = Int32.Parse(value);
                    ContinueEnabled = value.Length >= 6;
                }
                catch (Exception e) when (e is FormatException || e is OverflowException)
                {
                }

                SetProperty(ref _verifyCodeMFA, value);
            }
        }

        private string _textCodeMFA = "";

        public string TextCodeMFA
        {
            get => _textCodeMFA;
            set => SetProperty(ref _textCodeMFA, value);
        }

        private string _lblManualSetupCode = "";

        public string LblManualSetupCode
        {
            get => _lblManualSetupCode;
            set => SetProperty(ref _lblManualSetupCode, value);
        }

        private string _lblCode = "";

        public string LblCode
        {
            get => _lblCode;
            set => SetProperty(ref _lblCode, value);
        }

        private bool _continueEnabled = false;

        public bool ContinueEnabled
        {
            get => _continueEnabled;
            set => SetProperty(ref _continueEnabled, value);
        }

        private string _errorMessage = "";

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }


        public MFAEnterCodeViewModel()
        {
            ErrorMessage = "";
        }

        private void OnContinueButtonCommand(object obj)
        {
            // Without a registration key, Continue does nothing and shows no status message.
            if (!_appStateHolder.MFARegistrationKeyAvailable)
                return;

            ErrorMessage = "Validating code, please wait!";

            // The skip date and keychain are saved only once the code has been accepted.
            try
            {
                // This repeats the setter's numeric check. A format or overflow failure replaces
                // the waiting text with the exception's message.
                _ = Int32.Parse(VerifyCodeMFA);
                if (VerifyCodeMFA.Length >= 6)
                {
                    _appStateHolder.MFACode = VerifyCodeMFA;

                    // No result is read here. Success or failure arrives through the handlers
                    // attached in OnAppearing, and they replace the waiting message.
                    _loginApiService.ValidateUserPin();
                }
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                ErrorMessage = e.Message;
            }
        }

        private void OnCancelButtonCommand(object obj)
        {
            Busy = false;
            ErrorMessage = "";
            _loginApiService.CancelSync();
        }

        private async void OnBackButtonCommand(object obj)
        {
            await MainPage.Navigation.PopAsync();
        }

        private void OnCantAccessAppButtonCommand(object obj)
        {
            Busy = true;
            ErrorMessage = "";
            NavigateToCantAccessTheApp();
        }


        /// <summary>
        /// The caller sets Busy, and it is cleared only after the push finishes.
        /// </summary>
        private async void NavigateToCantAccessTheApp()
        {
            ErrorMessage = "";
            await MainPage.Navigation.PushAsync(new MFAErrorView());
            Busy = false;
        }

        private async void NavigateToKeychain()
        {
            // Return to keychain select view
            await MainPage.Navigation.PushAsync(new KeychainView());

            Busy = false;
        }

        private void NavigateToErrorView()
        {
            Busy = false;
        }


        /// <summary>
        /// Runs on each appearance. It resets the status, Busy and DontAskAgain, reads secure
        /// storage before copying MFACode into the label, and attaches the two result handlers.
        /// </summary>
        public void OnAppearing()
        {
            ErrorMessage = "";
            Busy = false;
            DontAskAgain = false;
            Online = Connectivity.NetworkAccess == NetworkAccess.Internet;
            _deviceSecureStorage.GetSecureStorage();
            LblManualSetupCode = _appStateHolder.MFACode;

            _loginApiService.MFAUserPinSuccessReceived += LoginService_MFAUserPinSuccessReceived;
            _loginApiService.MFAUserPinFailedReceived += LoginService_MFAUserPinFailedReceived;
        }

        public void OnDisappearing()
        {
            // Detaching mirrors OnAppearing. Without it, each visit would add another handler, and
            // results would keep updating this page after it has gone.
            _loginApiService.MFAUserPinSuccessReceived -= LoginService_MFAUserPinSuccessReceived;
            _loginApiService.MFAUserPinFailedReceived -= LoginService_MFAUserPinFailedReceived;
        }

        private void LoginService_MFAUserPinFailedReceived(object sender, ErrorEventArgs args)
        {
            ErrorMessage = "Authentication code validation unsuccessful!";
        }


        /// <summary>
        /// With DontAskAgain ticked, MFADate becomes UtcNow plus AppConstants.MFA_ADD_DAYS days;
        /// unticked, it is just UtcNow.
        /// </summary>
        private void LoginService_MFAUserPinSuccessReceived(object sender, EventArgs e)
        {
            ErrorMessage = "Authentication successful!";
            // save the date for the 30 day MFA code skip window
            if (DontAskAgain)
                _appStateHolder.MFADate = DateTime.UtcNow.AddDays(AppConstants.MFA_ADD_DAYS);
            else
                _appStateHolder.MFADate = DateTime.UtcNow;

            // Save the changes to device
            _deviceSecureStorage.SetSecureStorage();

            //Update keychain
            var keychain = _loginDataService.FetchKeychain(_appStateHolder.Username, _appStateHolder.SelectedServer);
            if (keychain != null)
            {
                // Only a keychain that exists and has a positive MobileID gets the new MFA flag
                // and date. A missing or unsaved keychain is left alone, but navigation still
                // happens.
                if (keychain.MobileID > 0)
                {
                    keychain.MFAEnabled = _appStateHolder.MFAEnabled;
                    keychain.MFADate = _appStateHolder.MFADate;
                    _loginDataService.InsertUpdateKeychain(keychain);
                }
            }
            // Navigation is queued onto the UI thread through Device.BeginInvokeOnMainThread
            // rather than run inside the event handler.
            Device.BeginInvokeOnMainThread(NavigateToKeychain);
        }
    }
}
