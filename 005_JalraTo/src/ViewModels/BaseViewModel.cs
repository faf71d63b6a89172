/*
 * Base view model for Xamarin.Forms pages. It raises property-change notifications, exposes
 * navigation commands and a busy flag, and runs an event-driven chain that refreshes the session
 * token and handles multi-factor authentication before calling PerformSync. Each step subscribes
 * success and failure handlers on the login API service and then calls it. Every handler removes
 * both handlers before going on, so a later run does not fire stale ones. On failure, cancel or no
 * network, the base code sets Busy back to false and shows an alert; derived classes override
 * PerformSync and the button hooks.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Xamarin.Forms;
using Xamarin.Essentials;
using System.Windows.Input;
using Ninject;
using Meldaro.Models.Models.Interfaces;
using JalraTo.Services.Interfaces;
using Meldaro.Enums;
using Meldaro.Services.Util.Interfaces;
using Meldaro.Services.Api.Interfaces;
using System.Collections.Generic;
using Meldaro.Api.Responses;
using Meldaro.Constants;

namespace JalraTo.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
		public EvidenceFilterSelected Filter;

		/// <summary>
		/// These services are resolved from App.Container as each instance is built.
		/// NavigationService further down is a separate field, filled in the constructor through
		/// ViewModelLocator.
		/// </summary>
		protected readonly INavigationService _navigationService = App.Container.Get<INavigationService>();
		protected readonly IUtilService _utilService = App.Container.Get<IUtilService>();
		protected readonly IAppStateHolder _appStateHolder = App.Container.Get<IAppStateHolder>();
		protected readonly ILoginApiService _loginApiService = App.Container.Get<ILoginApiService>();
		protected readonly IUserUtilService _userUtilService = App.Container.Get<IUserUtilService>();
		protected readonly IErrorUtilService _errorUtilService = App.Container.Get<IErrorUtilService>();

		/// <summary>
		/// Every read of these properties builds a new Command. Each command calls its virtual
		/// hook, which does nothing unless a derived class overrides it.
		/// </summary>
		public ICommand NavigationCloseButton => new Command(OnNavigationCloseButton);
		public ICommand NavigationBackButton => new Command(OnNavigationBackButton);
		public ICommand NavigationSaveButton => new Command(OnNavigationSaveButton);

		private bool _busy = false;
		/// <summary>
		/// The value is copied into the shared app state holder and a notification is raised only
		/// when it actually changes. IsBusy below only notifies and leaves the app state untouched.
		/// </summary>
		public bool Busy
		{
			get => _busy;
			set
			{
				if (_busy != value)
				{
					_busy = value;
					_appStateHolder.Busy = _busy;
					OnPropertyChanged(nameof(Busy));
				}
			}
		}

		private object _parameter;
		/// <summary>
		/// Plain storage with no change notification, so bindings do not see updates to it.
		/// </summary>
		public object Parameter
		{
			get => _parameter;
			set => _parameter = value;
		}

		/// <summary>
		/// Reads and writes the application's current main page; every alert and prompt in this
		/// class is shown on it.
		/// </summary>
		public Page MainPage
		{
			get => Application.Current.MainPage;
			set => Application.Current.MainPage = value;
		}

		protected readonly INavigationService NavigationService;

		#region Base Properties

		private bool isBusy = false;
		public bool IsBusy
		{
			get => isBusy;
			set => SetProperty(ref isBusy, value);
		}

		string title = string.Empty;
		public string Title
		{
			get => title;
			set => SetProperty(ref title, value);
		}

		string backButtonTitle = string.Empty;
		public string BackButtonTitle
		{
			get => backButtonTitle;
			set => SetProperty(ref backButtonTitle, value);
		}

		string cancelButtonTitle = string.Empty;
		public string CancelButtonTitle
		{
			get => cancelButtonTitle;
			set => SetProperty(ref cancelButtonTitle, value);
		}

		string saveButtonTitle = string.Empty;
		public string SaveButtonTitle
		{
			get => saveButtonTitle;
			set => SetProperty(ref saveButtonTitle, value);
		}

        #endregion

        public BaseViewModel()
        {
			NavigationService = ViewModelLocator.Resolve<INavigationService>();
        }

        /// <summary>
        /// Returns false and raises nothing when the stored and new values are equal by the default
        /// comparer. Otherwise it stores the value, runs onChanged, then notifies. For example,
        /// setting Title from "A" to "A" returns false, and from "A" to "B" returns true and raises
        /// "Title".
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName]string propertyName = "", Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

		public virtual void OnNavigationCloseButton() { }
		public virtual void OnNavigationBackButton() { }
		public virtual void OnNavigationSaveButton() { }

		/// <summary>
		/// Called by the page as it appears and disappears; the base does nothing.
		/// </summary>
		public virtual void OnAppearing() { }
		public virtual void OnDisappearing() { }

		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Copies the event to a local first, so the null check and the invoke use the same handler
		/// list.
		/// </summary>
		protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
			var changed = PropertyChanged;
			if (changed == null)
				return;

			changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		protected void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion

		/// <summary>
		/// Busy is cleared before the alert. Because the method is async void, callers continue
		/// without waiting for the alert to close.
		/// </summary>
		protected async void Failed()
		{
			Busy = false;
			await MainPage.DisplayAlert("User refresh error", "Failed to refresh user", "OK");
		}

		/// <summary>
		/// Entry point of the chain. Handlers are attached before RefreshSessionToken is called, so
		/// a result raised during that call is still caught. Busy set here is cleared by the
		/// failure, cancel and no-network paths; the base PerformSync at the end of the success
		/// path does not clear it.
		/// </summary>
		protected void RenewSessionTokenFirst()
		{
			if (Connectivity.NetworkAccess == NetworkAccess.Internet)
			{
				Busy = true;
				_errorUtilService.ClearErrorMessages();

				_loginApiService.SessionTokenRefreshSuccessReceived += RefreshSessionSuccessCallback;
				_loginApiService.SessionTokenRefreshFailedReceived += RefreshSessionErrorCallback;
				_loginApiService.RefreshSessionToken();
			}
			else
			{
				NoInternetAvailable();
			}
		}

		private void RefreshSessionSuccessCallback(object sender, System.EventArgs e)
		{
			_loginApiService.SessionTokenRefreshSuccessReceived -= RefreshSessionSuccessCallback;
			_loginApiService.SessionTokenRefreshFailedReceived -= RefreshSessionErrorCallback;

			// After a successful refresh, the user's last sync date is updated. A user logged on
			// offline has MFA checked first; any other user goes straight to sync.
			_userUtilService.UpdateUsersLastSyncDate(_appStateHolder.LoggedInUser.ID);

			if (_appStateHolder.LoggedOnOffline)
            {
				UpdateMFAStatus();
			}
			else 
			{
				PerformSync();
			}
		}

		private void RefreshSessionErrorCallback(object sender, ErrorEventArgs e)
		{
			_loginApiService.SessionTokenRefreshSuccessReceived -= RefreshSessionSuccessCallback;
			_loginApiService.SessionTokenRefreshFailedReceived -= RefreshSessionErrorCallback;

			if (e != null)
            {
				var properties = new Dictionary<string, string>
				{
					{ "message", e.Message },
					{ "statusCode", e.HttpStatusCode.ToString() }
				};
			}

			// Runs whether or not error details were supplied, so the user always sees the refresh
			// error.
			Failed();
		}

		/// <summary>
		/// When internet is available but the user did not log on offline, nothing is subscribed or
		/// called, and the chain stops here.
		/// </summary>
		protected void UpdateMFAStatus()
        {
			if (Connectivity.NetworkAccess == NetworkAccess.Internet)
			{
				_errorUtilService.ClearErrorMessages();

				if (_appStateHolder.LoggedOnOffline)
				{
					_loginApiService.MFAEnabledSuccessReceived += OnUpdateMFAStatusSuccessful;
					_loginApiService.MFAEnabledFailedReceived += OnUpdateMFAStatusFailed;
					_loginApiService.UpdateMFAEnabled();
				}
			}
			else
			{
				NoInternetAvailable();
			}
		}

		private void OnUpdateMFAStatusSuccessful(object sender, System.EventArgs e)
		{
			_loginApiService.MFAEnabledSuccessReceived -= OnUpdateMFAStatusSuccessful;
			_loginApiService.MFAEnabledFailedReceived -= OnUpdateMFAStatusFailed;

			// With MFA enabled the flow moves to the code prompt; otherwise it skips straight to
			// sync.
			if (_appStateHolder.MFAEnabled)
			{
				ValidateUserPin();
			}
			else
			{
				PerformSync();
			}
		}

		private void OnUpdateMFAStatusFailed(object sender, ErrorEventArgs args)
		{
			_loginApiService.MFAEnabledSuccessReceived -= OnUpdateMFAStatusSuccessful;
			_loginApiService.MFAEnabledFailedReceived -= OnUpdateMFAStatusFailed;

			Failed();
		}

		private void ValidateUserPin()
		{
			if (Connectivity.NetworkAccess == NetworkAccess.Internet)
			{
				// AskForMFA decides whether the user is asked for a code at all; when it is false
				// the chain proceeds to sync.
				if (_appStateHolder.AskForMFA)
				{
					AccessToAuthAppDialogue();
				}
				else
				{
					PerformSync();
				}
			}
			else
			{
				NoInternetAvailable();
			}
		}

		private async void AccessToAuthAppDialogue()
		{
			// DisplayAlert returns true for "YES", which goes straight to the code prompt, and
			// false for "Email Code", which first asks the service to email a code.
			bool result = await MainPage.DisplayAlert("Multi-factor authentication", "Do you have access to your Authenticator app, if not we can email a code to you.", "YES", "Email Code");

			if (result)
			{
				DisplayCodeDialogue();
			}
			else
			{
				_loginApiService.MFASendEmailSuccessReceived += OnMFAEmailCodeSuccessReceived;
				_loginApiService.MFASendEmailFailedReceived += OnMFAEmailCodeFailedReceived;
				_loginApiService.SendCodeViaEmail();
			}
		}

		private async void OnMFAEmailCodeFailedReceived(object sender, ErrorEventArgs args)
		{
			_loginApiService.MFASendEmailSuccessReceived -= OnMFAEmailCodeSuccessReceived;
			_loginApiService.MFASendEmailFailedReceived -= OnMFAEmailCodeFailedReceived;

			await MainPage.DisplayAlert("Failed to send email", args.Message, "OK");
			Busy = false;
		}

		private async void OnMFAEmailCodeSuccessReceived(object sender, System.EventArgs e)
		{
			_loginApiService.MFASendEmailSuccessReceived -= OnMFAEmailCodeSuccessReceived;
			_loginApiService.MFASendEmailFailedReceived -= OnMFAEmailCodeFailedReceived;

			await MainPage.DisplayAlert("Email sent", "A code as been sent to your email address", "OK");
			// The code prompt only opens after the email-sent alert is closed.
			DisplayCodeDialogue();
		}

		private async void DisplayCodeDialogue()
		{
			// The prompt limits input to 6 characters on a numeric keyboard and returns null on
			// Cancel. "12345" or Cancel leads to the cancel path, while "123456" is stored as the
			// MFA code and sent for validation.
			string result = await MainPage.DisplayPromptAsync("Multi-factor authentication", "Using the Authenticator app or the code sent from an email, enter the code displayed.", "OK", "Cancel", null, 6, Keyboard.Numeric);

			if (result != null && result != "" && result.Length >= 6)
			{
				_appStateHolder.MFACode = result;
				_loginApiService.MFAUserPinSuccessReceived += OnMFAUserPinSuccessReceived;
				_loginApiService.MFAUserPinFailedReceived += OnMFAUserPinFailedReceived;
				_loginApiService.ValidateUserPin();
			}
			else
			{
				OnMFAUserCancel();
			}
		}

		/// <summary>
		/// Reached before any pin handlers are attached; removing a handler that was never added
		/// has no effect in C#. Busy is cleared without an alert.
		/// </summary>
		private void OnMFAUserCancel()
		{
			_loginApiService.MFAUserPinSuccessReceived -= OnMFAUserPinSuccessReceived;
			_loginApiService.MFAUserPinFailedReceived -= OnMFAUserPinFailedReceived;

			Busy = false;
		}

		private async void OnMFAUserPinFailedReceived(object sender, ErrorEventArgs args)
		{
			_loginApiService.MFAUserPinSuccessReceived -= OnMFAUserPinSuccessReceived;
			_loginApiService.MFAUserPinFailedReceived -= OnMFAUserPinFailedReceived;

			await MainPage.DisplayAlert("User pin code error", args.Message, "OK");
			Busy = false;
		}

		private void OnMFAUserPinSuccessReceived(object sender, System.EventArgs e)
		{
			_loginApiService.MFAUserPinSuccessReceived -= OnMFAUserPinSuccessReceived;
			_loginApiService.MFAUserPinFailedReceived -= OnMFAUserPinFailedReceived;

			DisplayDoNotShowAgainDialogue();
		}

		private async void DisplayDoNotShowAgainDialogue()
		{
			// Choosing "Dont ask again" (true) sets MFADate to now plus AppConstants.MFA_ADD_DAYS.
			// Either answer goes on to PerformSync.
			bool result = await MainPage.DisplayAlert("Multi-factor authentication", "Do not show MFA for 30 days", "Dont ask again", "Ask again");

			if (result)
			{
				_appStateHolder.MFADate = DateTime.Now.AddDays(AppConstants.MFA_ADD_DAYS);
			}

			PerformSync();
		}

		/// <summary>
		/// End of the chain on every success path; derived pages override it to run their sync.
		/// </summary>
		public virtual void PerformSync() { }

		/// <summary>
		/// The feedback in the list that the page did not load, so saving the page's own feedback
		/// keeps what other users wrote.
		/// </summary>
		protected static List<Meldaro.Models.Database.Feedback> FeedbackNotLoadedHere(List<Meldaro.Models.Database.Feedback> feedbacks, params Meldaro.Models.Database.Feedback[] loaded)
		{
			// A null list is treated as empty. Items are matched through Array.IndexOf, which uses
			// their Equals, and FindAll returns a new list, leaving the input unchanged. For
			// example, feedbacks [a, b, c] with loaded [b] gives [a, c], and with nothing loaded
			// it gives a copy of all three.
			return (feedbacks ?? new List<Meldaro.Models.Database.Feedback>()).FindAll(f => Array.IndexOf(loaded, f) < 0);
		}

		/// <summary>
		/// Virtual, so a page can replace this handling; the base clears Busy before showing the
		/// alert.
		/// </summary>
		public virtual async void NoInternetAvailable()
		{
			Busy = false;
			await MainPage.DisplayAlert("No Internet Connection", "Please ensure you have an internet connection", "OK");
		}
	}
}
