/*
 * Builds authenticator setup data with the Google.Authenticator library and checks a trial PIN
 * against it. SetupMFA derives a key, asks TwoFactorAuthenticator for setup info, and turns the QR
 * data URL into an ImageSource and the manual code into a label. It then saves the key and code to
 * app state and secure storage. VerifyMFA checks VerifyCodeMFA against the same in-memory key and
 * reports the outcome in LblCode. Next and the help button set Busy and push the following pages,
 * and OnAppearing clears Busy when the user returns.
 */
using System;
using System.IO;
using System.Windows.Input;
using Google.Authenticator;
using Ninject;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using JalraTo.Views;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// Generates a fresh authenticator key the first time the page appears and shows it both as a QR
    /// image and as a manual entry code.
    /// </summary>
    public class MFASetupViewModel : BaseViewModel
    {
        /// <summary>
        /// Null until SetupMFA runs; OnAppearing uses that null to decide whether to run it.
        /// VerifyMFA checks against this same value.
        /// </summary>
        private string KeyMFA;
        private readonly IDeviceSecureStorage _deviceSecureStorage = App.Container.Get<IDeviceSecureStorage>();

        public ICommand BackButtonCommand => new Command(OnBackButtonCommand);
        public ICommand VerifyButtonCommand => new Command(OnVerifyButtonCommand);
        public ICommand NextButtonCommand => new Command(OnNextButtonCommand);
        public ICommand CantAccessAppButtonCommand => new Command(OnCantAccessAppButtonCommand);

        private bool _online = true;

        public bool Online
        {
            get => _online;
            set => SetProperty(ref _online, value);
        }

        private string _verifyCodeMFA;

        public string VerifyCodeMFA
        {
            get => _verifyCodeMFA;
            set
            {
                if (_verifyCodeMFA != value)
                {
                    _verifyCodeMFA = value;
                    OnPropertyChanged(nameof(VerifyCodeMFA));
                }
            }
        }

        private string _textCodeMFA;

        public string TextCodeMFA
        {
            get => _textCodeMFA;
            set
            {
                if (_textCodeMFA != value)
                {
                    _textCodeMFA = value;
                    OnPropertyChanged(nameof(TextCodeMFA));
                }
            }
        }

        private string _lblManualSetupCode;

        public string LblManualSetupCode
        {
            get => _lblManualSetupCode;
            set
            {
                if (_lblManualSetupCode != value)
                {
                    _lblManualSetupCode = value;
                    OnPropertyChanged(nameof(LblManualSetupCode));
                }
            }
        }

        private string _lblCode;

        public string LblCode
        {
            get => _lblCode;
            set
            {
                if (_lblCode != value)
                {
                    _lblCode = value;
                    OnPropertyChanged(nameof(LblCode));
                }
            }
        }

        private ImageSource _imageQRCode;

        public ImageSource ImageQRCode
        {
            get => _imageQRCode;
            set
            {
                if (_imageQRCode != value)
                {
                    _imageQRCode = value;
                    OnPropertyChanged(nameof(ImageQRCode));
                }
            }
        }

        public MFASetupViewModel()
        {
        }

        private void SetupMFA()
        {
            var tfa = new Google.Authenticator.TwoFactorAuthenticator();
            const string issuer = "Test Two Factor";
            // Guid.ToString gives 36 characters with hyphens. Removing the hyphens leaves 32
            // lowercase hex characters, and the first 10 are kept; for example, a1b2c3d4-e5f6-...
            // becomes a1b2c3d4e5.
            KeyMFA = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 10);

            // The issuer and account label are fixed strings here. The false argument passes the
            // key as plain text rather than Base32, and ValidateTwoFactorPIN below passes the same
            // flag, so both calls derive the same secret.
            var setupInfo = tfa.GenerateSetupCode(issuer, "user@example.com", KeyMFA, false, 3);
            string qrCodeImageUrl = setupInfo.QrCodeSetupImageUrl;
            //Required to display the pin to the UI instead.
            string manualEntryKey = setupInfo.ManualEntryKey;

            // QrCodeSetupImageUrl is a data URL. Stripping its PNG prefix leaves the base64 text
            // that Convert.FromBase64String expects.
            string qrCodeBase64 = qrCodeImageUrl.Replace("data:image/png;base64,", "");
            LblManualSetupCode = manualEntryKey;

            byte[] imageData = Convert.FromBase64String(qrCodeBase64);
            Stream qrCodeStream = new MemoryStream(imageData);
            var imageSource = ImageSource.FromStream(() => qrCodeStream);
            ImageQRCode = imageSource;

            // store the key for the validation - could do it back a secure service endpoint, but we would then need to connect to the server for operations
            // this adds the complexity of caching this key until we have Internet again and validate or clear up the cache properly.
            _appStateHolder.MFASetup = true;
            // MFACode holds the manual entry code, which MFAEnterCodeViewModel copies into its
            // label when it appears. SetSecureStorage is called straight away rather than waiting
            // for OnDisappearing.
            _appStateHolder.MFAGuid = KeyMFA;
            _appStateHolder.MFACode = LblManualSetupCode;
            _deviceSecureStorage.SetSecureStorage();
        }

        private void VerifyMFA()
        {

            var tfaVerify = new Google.Authenticator.TwoFactorAuthenticator();
            // Checks the typed code against KeyMFA. The result only picks the message text and is
            // not stored in app state.
            var result = tfaVerify.ValidateTwoFactorPIN(KeyMFA, VerifyCodeMFA, false);

            LblCode = result ? "Valid code check!" : "Invalid code, setup again!";
        }

        private void OnVerifyButtonCommand(object obj)
        {
            VerifyMFA();
        }

        private async void OnBackButtonCommand(object obj)
        {
            await MainPage.Navigation.PopAsync();
        }

        private async void OnNextButtonCommand(object obj)
        {
            // Busy stays true after the push; OnAppearing clears it when the user comes back.
            Busy = true;
            await MainPage.Navigation.PushAsync(new MFAEnterCodeView());
        }

        private async void OnCantAccessAppButtonCommand(object obj)
        {
            Busy = true;
            await MainPage.Navigation.PushAsync(new MFAErrorView());
        }

        /// <summary>
        /// SetupMFA runs on the first appearance only, so a key added to an authenticator on an
        /// earlier visit still matches.
        /// </summary>
        public void OnAppearing()
        {
            Busy = false;
            Online = Connectivity.NetworkAccess == NetworkAccess.Internet;
            _deviceSecureStorage.GetSecureStorage();
            if (KeyMFA == null)
            {
                SetupMFA();
            }
        }

        public void OnDisappearing()
        {
            // Writes app state to secure storage every time the page goes away, whether or not a
            // new key was made.
            _deviceSecureStorage.SetSecureStorage();
        }
    }
}
