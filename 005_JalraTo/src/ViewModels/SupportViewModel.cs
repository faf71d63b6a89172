/*
 * Collects a support request (contact details, ticket number, free-text details) and sends it
 * through the support API service, reporting progress, status text and result through bound
 * properties. Send needs internet access, non-blank contact and details, and Busy being false; it
 * then hands off to the base class's session renewal. PerformSync subscribes four handlers before
 * starting the upload, and the success and error handlers each unsubscribe all four. A success
 * while ShowAttachEvidence is set starts a second, disaster-recovery upload with its own four
 * events. The handlers update bound properties on the main thread.
 */
namespace JalraTo.ViewModels
{
    using System.Collections.Generic;
    using System.Windows.Input;
    using Ninject;
    using Meldaro.Api.Responses;
    using Meldaro.Services.Api.Interfaces;
    using Meldaro.Services.Database.Interfaces;
    using Xamarin.Forms;

    public class SupportViewModel : BaseViewModel
    {
        /// <summary>
        /// Both services come from the Ninject container at construction, so their bindings must
        /// exist before this view model is built.
        /// </summary>
        private readonly IDatabaseConnectionService _databaseConnectionService = App.Container.Get<IDatabaseConnectionService>();
        private readonly ISupportApiService _supportApiService = App.Container.Get<ISupportApiService>();

        private string _errorMessage = "";

        private bool _sendButtonEnabled;
        private bool _showAttachEvidence;
        private bool _attachDatabases;
        private bool _attachEvidence;

        private string _progressString;

        private string _versionString;
        private float _progress;

        private string _contactDetails;
        private string _ticketNumber;
        private string _details;

        // Button Bindings
        public ICommand BackButtonCommand => new Command(OnBackButtonCommand);

        public ICommand SendSupportButtonCommand => new Command(OnSendSupportButtonCommand);

        public ICommand CancelUploadButtonCommand => new Command(OnCancelLoginButtonCommand);

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        public bool SendButtonEnabled
        {
            get => _sendButtonEnabled;
            set => SetProperty(ref _sendButtonEnabled, value);
        }

        public bool ShowAttachEvidence
        {
            get => _showAttachEvidence;
            set => SetProperty(ref _showAttachEvidence, value);
        }

        public bool AttachDatabases
        {
            get => _attachDatabases;
            set => SetProperty(ref _attachDatabases, value);
        }

        public bool AttachEvidence
        {
            get => _attachEvidence;
            set => SetProperty(ref _attachEvidence, value);
        }

        public string ProgressString
        {
            get => _progressString;
            set => SetProperty(ref _progressString, value);
        }

        public string VersionString
        {
            get => _versionString;
            set => SetProperty(ref _versionString, value);
        }

        public float Progress
        {
            get => _progress;
            set => SetProperty(ref _progress, value);
        }

        public string ContactDetails
        {
            get => _contactDetails;
            set
            {
                // Only a real change re-checks the send state and raises PropertyChanged, so
                // assigning the same value again does nothing; TicketNumber and Details follow the
                // same pattern.
                if (_contactDetails != value)
                {
                    _contactDetails = value;
                    CheckSendButtonEnabled();
                    OnPropertyChanged();
                }
            }
        }

        public string TicketNumber
        {
            get => _ticketNumber;
            set
            {
                if (_ticketNumber != value)
                {
                    _ticketNumber = value;
                    CheckSendButtonEnabled();
                    OnPropertyChanged();
                }
            }
        }

        public string Details
        {
            get => _details;
            set
            {
                if (_details != value)
                {
                    _details = value;
                    CheckSendButtonEnabled();
                    OnPropertyChanged();
                }
            }
        }

        // CONSTRUCTOR ************************************************************
        public SupportViewModel()
        {
            // Progress 0 makes ProgressString "0%" before the view first appears.
            Busy = false;
            Progress = 0;
            ProgressString = Progress.ToString() + "%";
        }

        // BUTTON BEHAVIOUR *******************************************************
        // Called when the cancel button is clicked
        public void OnCancelLoginButtonCommand()
        {
            // The service is told to cancel first; the UI reset is queued to the main thread, so
            // Busy is cleared only when that queued work runs.
            _supportApiService.CancelSupportUpload();
            // Must Update UI in the main thread
            Device.BeginInvokeOnMainThread(() =>
            {
                Busy = false;
                Progress = 0;
                ProgressString = Progress.ToString() + "%";

                ErrorMessage = "Cancelled Sending Support";
            });
        }

        public void OnBackButtonCommand()
        {
            GoBack();
        }

        public void OnSendSupportButtonCommand()
        {
            // Without internet access nothing is sent and the call goes to NoInternetAvailable
            // instead.
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                // Re-checking here guards against a stale button state, and the Busy test keeps a
                // second tap from starting a parallel send while one is running.
                if (CheckSendButtonEnabled() && !Busy)
                {
                    Busy = true;
                    // Busy is set before the hand-off so a repeated tap during session renewal is
                    // already rejected.
                    RenewSessionTokenFirst();
                }
            }
            else
            {
                NoInternetAvailable();
            }
        }

        private bool CheckSendButtonEnabled()
        {
            // The code word "#recover" in ContactDetails with blank Details turns on
            // ShowAttachEvidence, and nothing here turns it off again: typing "#recover" first and
            // then "phone lost" leaves it true and also enables Send. Only OnAppearing resets it.
            if (ContactDetails == "#recover" && string.IsNullOrWhiteSpace(Details))
            {
                ShowAttachEvidence = true;
            }

            // Also writes SendButtonEnabled so the bound button tracks the result; whitespace-only
            // contact or details count as empty and keep it false.
            return SendButtonEnabled = !string.IsNullOrWhiteSpace(ContactDetails) && !string.IsNullOrWhiteSpace(Details);
        }

        public async void GoBack()
        {
            await _navigationService.GoBackAsync();
        }

        public override async void PerformSync()
        {
            // Progress is reset before each upload so an earlier run's percentage is not shown.
            Progress = 0;
            ProgressString = Progress.ToString() + "%";
            ErrorMessage = "Sending Support Ticket";
            // Handlers are added on every send; the success and error handlers remove them again,
            // otherwise a second send would invoke each handler twice.
            _supportApiService.OnSyncSupportSuccess += OnSyncSupportSuccessCallback;
            _supportApiService.OnSyncSupportError += OnSyncSupportErrorCallback;
            _supportApiService.OnSyncSupportProgress += OnSyncSupportProgressCallback;
            _supportApiService.OnSyncSupportTextProgress += OnSyncSupportTextProgressCallback;
            // AttachDatabases and AttachEvidence arrive here with the defaults set in OnAppearing
            // (true and false) unless the user changed them.
            await _supportApiService.SyncSupport(Details, TicketNumber, ContactDetails, AttachDatabases, AttachEvidence);
        }

        private void OnSyncSupportErrorCallback(object sender, ErrorEventArgs e)
        {
            var eventProperties = new Dictionary<string, string> { { "message", e.Message } };
            eventProperties.Add("statusCode", e.HttpStatusCode.ToString());
            // Must Update UI in the main thread
            Device.BeginInvokeOnMainThread(() =>
            {
                Busy = false;
                ErrorMessage = e.Message;
            });

            //Unsubscribe from events
            _supportApiService.OnSyncSupportSuccess -= OnSyncSupportSuccessCallback;
            _supportApiService.OnSyncSupportError -= OnSyncSupportErrorCallback;
            _supportApiService.OnSyncSupportProgress -= OnSyncSupportProgressCallback;
            _supportApiService.OnSyncSupportTextProgress -= OnSyncSupportTextProgressCallback;
        }

        private void OnSyncSupportSuccessCallback(object sender, JsonResponseObject response)
        {
            // Must Update UI in the main thread
            Device.BeginInvokeOnMainThread(() =>
            {
                // Assigning TicketNumber below goes through its setter and so also re-runs
                // CheckSendButtonEnabled on the main thread.
                Busy = false;
                ErrorMessage = "Successful";
                // The ticket the server filed the request under.
                TicketNumber = _appStateHolder.TicketNumber;
            });

            //Unsubscribe from events
            _supportApiService.OnSyncSupportSuccess -= OnSyncSupportSuccessCallback;
            _supportApiService.OnSyncSupportError -= OnSyncSupportErrorCallback;
            _supportApiService.OnSyncSupportProgress -= OnSyncSupportProgressCallback;
            _supportApiService.OnSyncSupportTextProgress -= OnSyncSupportTextProgressCallback;

            // Read on the callback's own thread, the flag set by the "#recover" rule decides
            // whether the disaster-recovery upload follows the ticket; it starts only after the
            // support handlers are detached.
            if (ShowAttachEvidence)
            {
                SyncDisasterRecovery();            
            }
        }

        /// <summary>
        /// This handler sets ProgressString on the main thread.
        /// </summary>
        private void OnSyncSupportTextProgressCallback(object sender, string progress)
        {
            // Update UI in the main thread
            Device.BeginInvokeOnMainThread(() =>
            {
                // The service's text progress gets a "%" suffix here, unlike the disaster text
                // handler, which shows the text as given.
                ProgressString = progress + "%";
            });
        }

        private void OnSyncSupportProgressCallback(object sender, float progress)
        {
            // Update UI in the main thread
            Device.BeginInvokeOnMainThread(() =>
            {
                // Values above 100 are clamped and negatives ignored, so Progress holds a 0 to 1
                // fraction: 45 gives 0.45 and "45%", 130 gives 1.0 and "100%", and -1 leaves both
                // unchanged.
                if (progress > 100)
                    progress = 100;

                if (progress >= 0)
                {
                    Progress = progress / 100f;
                    ProgressString = progress.ToString() + "%";
                }
            });
        }

        private void OnUtilTextProgressCallback(object sender, string progress)
        {
            // Update UI in the main thread
            Device.BeginInvokeOnMainThread(() =>
            {                
               // Utility progress text is shown unchanged, without a "%" suffix.
               ProgressString = progress;
            });           
        }

        private void SyncDisasterRecovery()
        {
            // This handler is attached only around the SetUpEvidenceRecovery call, so only
            // progress text raised during that call reaches ProgressString.
            _utilService.OnUtilTextProgress += OnUtilTextProgressCallback;
            _utilService.SetUpEvidenceRecovery();
            _utilService.OnUtilTextProgress -= OnUtilTextProgressCallback;

            // The four disaster handlers are attached before the upload starts so none of its
            // events is missed; its success and error handlers each detach all four.
            _supportApiService.OnSyncDisasterSuccess += OnSyncDisasterSuccessCallback;
            _supportApiService.OnSyncDisasterError += OnSyncDisasterErrorCallback;
            _supportApiService.OnSyncDisasterProgress += OnSyncDisasterProgressCallback;
            _supportApiService.OnSyncDisasterTextProgress += OnSyncDisasterTextProgressCallback;
            _supportApiService.SyncDisasterRecovery();
           
        }

        private void OnSyncDisasterErrorCallback(object sender, ErrorEventArgs e)
        {
            var eventProperties = new Dictionary<string, string> { { "message", e.Message } };
            eventProperties.Add("statusCode", e.HttpStatusCode.ToString());
            // Must Update UI in the main thread
            Device.BeginInvokeOnMainThread(() =>
            {
                Busy = false;
                ErrorMessage = e.Message;
                // Both outcomes of the disaster upload clear ProgressString, whereas the support
                // upload leaves its last percentage showing.
                ProgressString = "";
            });
            // Unsubscribe from events
            _supportApiService.OnSyncDisasterSuccess -= OnSyncDisasterSuccessCallback;
            _supportApiService.OnSyncDisasterError -= OnSyncDisasterErrorCallback;
            _supportApiService.OnSyncDisasterProgress -= OnSyncDisasterProgressCallback;
            _supportApiService.OnSyncDisasterTextProgress -= OnSyncDisasterTextProgressCallback;
        }

        private void OnSyncDisasterSuccessCallback(object sender, JsonResponseObject response)
        {
            // Must Update UI in the main thread
            Device.BeginInvokeOnMainThread(() =>
            {
                Busy = false;
                ErrorMessage = "Successful";
                ProgressString = "";
            });

            //Unsubscribe from events
            _supportApiService.OnSyncDisasterSuccess -= OnSyncDisasterSuccessCallback;
            _supportApiService.OnSyncDisasterError -= OnSyncDisasterErrorCallback;
            _supportApiService.OnSyncDisasterProgress -= OnSyncDisasterProgressCallback;
            _supportApiService.OnSyncDisasterTextProgress -= OnSyncDisasterTextProgressCallback;
        }

        private void OnSyncDisasterTextProgressCallback(object sender, string progress)
        {
            // Update UI in the main thread
            Device.BeginInvokeOnMainThread(() =>
            {
                ProgressString = progress;
            });
        }

        private void OnSyncDisasterProgressCallback(object sender, float progress)
        {
            // Update UI in the main thread
            Device.BeginInvokeOnMainThread(() =>
            {
                // Same clamping as the support progress handler, but only Progress moves;
                // ProgressString is left to the disaster text handler.
                if (progress > 100)
                    progress = 100;

                if (progress >= 0)
                {
                    Progress = progress / 100f;
                }
            });
        }

        public void OnAppearing()
        {
            //Empty the progress bar here.
            Progress = 0;
            ProgressString = Progress.ToString() + "%";
            SendButtonEnabled = false;

            // Each appearance restores defaults (databases attached, evidence not, recovery flag
            // off) and recomputes Send from whatever the text fields still hold.
            AttachDatabases = true;
            AttachEvidence = false;
            ShowAttachEvidence = false;

            CheckSendButtonEnabled();

            // Each of the three databases reports its own version, giving for example "Database
            // versions: 3, 7, 2" for login, main and error in that order.
            var vLogin = _databaseConnectionService.DbLogin.GetVersion();
            var vMain = _databaseConnectionService.DbMain.GetVersion();
            var vError = _databaseConnectionService.DbError.GetVersion();

            VersionString = $"Database versions: {vLogin}, {vMain}, {vError}";
        }

        // Method called when support view stops appearing
        public void OnDisappearing()
        {
        }
    }
}
