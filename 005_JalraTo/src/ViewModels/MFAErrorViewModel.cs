/*
 * Lets the user ask for the authenticator code by email. Send calls SendCodeViaEmail on the login
 * API service, and the result comes back through the MFASendEmail success and failed events as a
 * status line. The handlers are attached in OnAppearing and detached in OnDisappearing, so results
 * only reach the page while it is showing.
 */
using System;
using System.Windows.Input;
using Meldaro.Api.Responses;
using JalraTo.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    public class MFAErrorViewModel : BaseViewModel
    {
        public ICommand BackButtonCommand => new Command(OnBackButtonCommand);
        public ICommand SendButtonCommand => new Command(OnSendButtonCommand);

        private bool _online = true;

        public bool Online
        {
            get => _online;
            set => SetProperty(ref _online, value);
        }

        private string _errorMessage = "";

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        public MFAErrorViewModel()
        {
            ErrorMessage = "";
        }

        private async void OnBackButtonCommand(object obj)
        {
            await MainPage.Navigation.PopAsync();
        }

        private void OnSendButtonCommand(object obj)
        {
            // No result is read here; the status text comes from the event handlers below.
            _loginApiService.SendCodeViaEmail();
        }

        public void OnAppearing()
        {
            ErrorMessage = "";
            Busy = false;
            // Only full Internet access counts as online.
            Online = Connectivity.NetworkAccess == NetworkAccess.Internet;
            _loginApiService.MFASendEmailSuccessReceived += LoginService_MFASendEmailSuccessReceived;
            _loginApiService.MFASendEmailFailedReceived += LoginService_MFASendEmailFailedReceived;
        }

        private void LoginService_MFASendEmailFailedReceived(object sender, ErrorEventArgs args)
        {
            ErrorMessage = "Unable to Email Code!";
        }

        private void LoginService_MFASendEmailSuccessReceived(object sender, EventArgs e)
        {
            ErrorMessage = "Email Sent Successfully";
        }

        public void OnDisappearing()
        {
            // Removing both handlers stops repeated visits from stacking duplicate subscriptions.
            _loginApiService.MFASendEmailSuccessReceived -= LoginService_MFASendEmailSuccessReceived;
            _loginApiService.MFASendEmailFailedReceived -= LoginService_MFASendEmailFailedReceived;
        }
    }
}
