/*
 * Collects a new PIN twice and stores it. Each change to PinNumber or ConfirmPinNumber reruns
 * ValidatePin, which sets EnableEnterButton. Enter then writes the PIN into app state and secure
 * storage and opens the login view on the UI thread. Secure storage is read once, in the
 * constructor.
 */
using System;
using System.Windows.Input;
using Ninject;
using Meldaro.Services.Util.Interfaces;
using JalraTo.Models;
using JalraTo.Views;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace JalraTo.ViewModels
{
    public class SetPinViewModel : BaseViewModel
    {
        public ICommand EnterButtonCommand => new Command(OnButtonEnterCommand);
        public ICommand ClearButtonCommand => new Command(OnButtonClearCommand);
        public ICommand CancelButtonCommand => new Command(OnButtonCancelCommand);

        private readonly IDeviceSecureStorage _deviceSecureStorage = App.Container.Get<IDeviceSecureStorage>();

        private bool _invalidPin1;

        public bool InValidPin1
        {
            get => _invalidPin1;
            set => SetProperty(ref _invalidPin1, value);
        }

        private bool _invalidPin2;
        public bool InValidPin2
        {
            get => _invalidPin2;
            set => SetProperty(ref _invalidPin2, value);
        }
        private bool _validPin1 = false;

        public bool ValidPin1
        {
            get => _validPin1;
            set => SetProperty(ref _validPin1, value);
        }

        private bool _validPin2;
        public bool ValidPin2
        {
            get => _validPin2;
            set => SetProperty(ref _validPin2, value);
        }

        private bool _enableEnterButton;

        public bool EnableEnterButton
        {
            get => _enableEnterButton;
            set => SetProperty(ref _enableEnterButton, value);
        }

        private string _pinNumber;

        public string PinNumber
        {
            get => _pinNumber;
            set
            {
                if (_pinNumber != value)
                {
                    _pinNumber = value;

                    ValidatePin(true, false);
                    OnPropertyChanged(nameof(PinNumber));
                }
            }
        }

        private string _confirmPinNumber;

        public string ConfirmPinNumber
        {
            get => _confirmPinNumber;
            set
            {
                if (_confirmPinNumber != value)
                {
                    _confirmPinNumber = value;
                    ValidatePin(false, true);
                    OnPropertyChanged(nameof(ConfirmPinNumber));
                }
            }
        }

        public SetPinViewModel()
        {
            _deviceSecureStorage.GetSecureStorage();
        }

        public void ValidatePin(bool editing1, bool editing2)
        {
            int output1;
            int output2;

            bool success1 = int.TryParse(PinNumber, out output1);
            bool success2 = int.TryParse(ConfirmPinNumber, out output2);

            // Both entries need four or more characters and must parse as int, and the parsed
            // numbers are compared. So '01234' and '1234' both give 1234 and match. Null counts as
            // length 0 and fails TryParse, and a value past the int range such as '99999999999'
            // fails too.
            if (((PinNumber?.Length ?? 0) >= 4) && ((ConfirmPinNumber?.Length ?? 0) >= 4) &&
                success1 == true && success2 == true && output1 == output2)
            {
                EnableEnterButton = true;
            }
            else
                EnableEnterButton = false;
        }

        public void OnButtonEnterCommand()
        {
            // Enter does nothing unless the last validation passed.
            if (EnableEnterButton)
            {
                Busy = true;
                // Navigation is queued on the UI thread, and Busy stays true until the push
                // completes.
                Device.BeginInvokeOnMainThread(NavigateToLogin);
            }

        }

        public void OnButtonClearCommand()
        {
            // Each setter reruns ValidatePin, so clearing both fields also disables Enter.
            PinNumber = "";
            ConfirmPinNumber = "";
        }

        private async void NavigateToLogin()
        {
            // The PIN is stored before leaving for the login view.
            _appStateHolder.DatabasePin = PinNumber;
            // SetSecureStorage runs after DatabasePin is assigned, so the written state includes
            // the new PIN.
            _deviceSecureStorage.SetSecureStorage();

            await MainPage.Navigation.PushAsync(new LoginView());

            Busy = false;
        }

        public void OnButtonCancelCommand()
        {
            // Cancel only clears Busy; the fields and the Enter state stay as they are.
            Busy = false;
        }

        public void OnAppearing()
        {
        }

        public void OnDisappearing()
        {
        }
    }
}
