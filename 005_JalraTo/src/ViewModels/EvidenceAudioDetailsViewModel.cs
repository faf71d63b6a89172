/*
 * View model for a detail screen about one audio evidence item. OnAppearing loads the item from
 * shared app state and derives display values: date, size in MB, a size colour against the
 * organisation upload limit, and the upload flags. Play and stop of the local file go through a
 * lazily created MediaElement. Upload, rename, delete and move-to-learner actions persist changes
 * through the evidence data service and tell other screens through MessagingCenter. PerformSync
 * attaches the three sync handlers, and whichever completion handler runs detaches all of them.
 * Handlers raised by the API service marshal their property updates onto the main thread.
 */
using FFImageLoading.Svg.Forms;
using Ninject;
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using JalraTo.Services.Interfaces;
using JalraTo.Utility;
using JalraTo.Views;
using System;
using System.Globalization;
using System.IO;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Core;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using ErrorEventArgs = Meldaro.Api.Responses.ErrorEventArgs;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// Extends BaseViewModel, which supplies MainPage, _navigationService, _appStateHolder, Busy
    /// and RenewSessionTokenFirst used below.
    /// </summary>
    public class EvidenceAudioDetailsViewModel : BaseViewModel
    {
        public const string EvidenceSelectedMessage = "EvidenceSelected";
        public Image DetailImage;
        private MediaSource _mediaSource;
        private MediaElement _mediaElement;
        /// <summary>
        /// These services are resolved in field initialisers, so DependencyService and
        /// App.Container must already be set up when the view model is constructed.
        /// </summary>
        private readonly IUtilityService _utilityService = DependencyService.Get<IUtilityService>();
        private readonly IEvidenceDataService _evidenceDataService = App.Container.Get<IEvidenceDataService>();
        private readonly IEvidenceApiService _evidenceApiService = App.Container.Get<IEvidenceApiService>();
        private readonly IOrganisationUtilService _organisationUtilService = App.Container.Get<IOrganisationUtilService>();
        public ICommand LoadCommand { get; }
        /// <summary>
        /// Each of these expression-bodied properties builds a new Command every time it is read.
        /// </summary>
        public ICommand BackButtonCommand => new Command(OnBackButtonCommand);
        public ICommand ShareButtonCommand => new Command(OnShareButtonClicked);
        public ICommand EditButtonCommand => new Command(OnEditButtonClicked);
        public ICommand UploadButtonCommand => new Command(OnUploadButtonClicked);
        public ICommand TrashButtonCommand => new Command(OnTrashButtonClicked);
        public ICommand PlayButtonCommand => new Command(OnPlayButtonClicked);
        public ICommand CancelUploadButtonCommand => new Command(OnCancelUploadButtonCommand);
        public ICommand BurgerMenuButtonCommand => new Command(OnBurgerMenuButtonCommand);
        /// <summary>
        /// Holds the player created in PlayAudio; StopAnyPlayback checks it for null before use.
        /// </summary>
        public MediaSource MediaSource { get => _mediaSource; set => SetProperty(ref _mediaSource, value); }
        public MediaElement MediaElement { get => _mediaElement; set => SetProperty(ref _mediaElement, value); }

        private SvgImageSource _playPauseButtonImage;
        public SvgImageSource PlayPauseButtonImage { get => _playPauseButtonImage; set => SetProperty(ref _playPauseButtonImage, value); }

        private string _progressString;
        private float _progress;
        public string ProgressString { get => _progressString; set => SetProperty(ref _progressString, value); }
        public float Progress { get => _progress; set => SetProperty(ref _progress, value); }

        private bool _isOnline;
        public bool IsOnline { get => _isOnline; set => SetProperty(ref _isOnline, value); }

        private bool _canUpload;
        public bool CanUpload { get => _canUpload; set => SetProperty(ref _canUpload, value); }

        private Color _sizeColour;
        public Color SizeColour { get => _sizeColour; set => SetProperty(ref _sizeColour, value); }

        private Evidence _selectedEvidence = null;
        public Evidence SelectedEvidence
        {
            get => _selectedEvidence;
            set => SetProperty(ref _selectedEvidence, value);
        }

        private string _evidenceSize = string.Empty;
        public string EvidenceSize
        {
            get => _evidenceSize;
            set => SetProperty(ref _evidenceSize, value);
        }

        private string _selectedSource = null;
        /// <summary>
        /// Whenever SelectedEvidence is set, the getter overwrites the backing field with its
        /// FullPath, so a value assigned here is only returned while SelectedEvidence is null.
        /// </summary>
        public string SelectedSource
        {
            get
            {
                if (SelectedEvidence != null)
                {
                    _selectedSource = SelectedEvidence.FullPath;
                }
                return _selectedSource;
            }
            set
            {
                _selectedSource = value;
                OnPropertyChanged(nameof(SelectedSource));
            }
        }

        private ImageSource _selectedImageSource;
        /// <summary>
        /// Hides the base member of the same name. The getter reloads the image through the utility
        /// service on every read while an evidence item is selected.
        /// </summary>
        public new ImageSource SelectedImageSource
        {
            get
            {
                if (SelectedEvidence != null)
                {
                    _selectedImageSource = _utilityService.RetrieveImageFromLocation(SelectedEvidence.Path, SelectedEvidence.FileName);
                }
                return _selectedImageSource;
            }
            set
            {
                _selectedImageSource = value;
                OnPropertyChanged(nameof(SelectedImageSource));
            }
        }

        private string _evidenceCreatedOn;
        public string EvidenceCreatedOn
        {
            // Recomputed on every read in en-GB form: day without a leading zero, abbreviated
            // month, four-digit year, in local time. Without evidence or a creation time it
            // returns an empty string.
            get
            {
                if (SelectedEvidence != null && SelectedEvidence.CreatedOn.HasValue)
                {
                    _evidenceCreatedOn = SelectedEvidence.CreatedOn.Value.ToLocalTime().ToString("d MMM yyyy", CultureInfo.CreateSpecificCulture("en-GB"));
                    return _evidenceCreatedOn;
                }
                else
                {
                    return "";
                }
            }
            set
            {
                // Raises change notification only when the evidence has a creation time. Bindings
                // then re-read the getter, which recomputes the text from SelectedEvidence.
                if (SelectedEvidence is not null)
                {
                    if (SelectedEvidence.CreatedOn is not null)
                    {
                        _evidenceCreatedOn = value;
                        OnPropertyChanged(nameof(EvidenceCreatedOn));
                    }
                }
                _evidenceCreatedOn = "";
            }
        }

        /// <summary>
        /// Callback registered with the Messenger in the constructor. It replaces the selected
        /// evidence with whichever Evidence instance is sent.
        /// </summary>
        public void OnEvidenceReceived(Evidence evidence)
        {
            SelectedEvidence = evidence;
        }

        public EvidenceAudioDetailsViewModel()
        {
            // With Progress at 0, the label starts as "0%".
            Progress = 0;
            ProgressString = string.Format("{0}%", Progress * 100);
            JalraTo.Utility.Messenger.Default.Register<Evidence>(this, OnEvidenceReceived);
            SizeColour = Color.Black;
        }

        private async void ShowAlert()
        {
            // Playback is stopped before the confirmation dialog so audio does not keep running
            // behind it.
            StopAnyPlayback();
            bool answer = await MainPage.DisplayAlert("Deleting", "Are you sure you want to delete this file from this device", "Delete", "Cancel");

            if (answer)
            {
                // The evidence is trashed and the page navigates back before EvidenceTrashed is
                // sent. Listeners receive the same instance that was trashed.
                _evidenceDataService.Trash(SelectedEvidence);
                await _navigationService.GoBackAsync();
                MessagingCenter.Send(this, "EvidenceTrashed", SelectedEvidence);
            }
        }

        private async void OnBurgerMenuButtonCommand(object obj)
        {
            StopAnyPlayback();
            string[] options;

            // && binds tighter than ||, so teachers always match, and students match only when
            // viewing themselves as the selected user. Either way, IsOnline (ID above 0) removes
            // the upload option.
            if (_appStateHolder.LoggedInUser.Role == Meldaro.Enums.RoleType.Teacher || _appStateHolder.LoggedInUser.Role == Meldaro.Enums.RoleType.Student && _appStateHolder.LoggedInUser == _appStateHolder.SelectedUser)
            {
                if (IsOnline)
                {
                    options = new string[] { "Move To Learner", "Edit title", "Delete from this app" };
                }
                else
                {
                    options = new string[] { "Move To Learner", "Upload to Eportfolio", "Edit title", "Delete from this app" };
                }
            }
            else
            {
                if (IsOnline)
                {
                    options = new string[] { "Edit title", "Delete from this app" };
                }
                else
                {
                    options = new string[] { "Upload to Eportfolio", "Edit title", "Delete from this app" };
                }
            }

            // The result is the tapped label or "Cancel". A value that matches no case, including
            // Cancel, leaves the switch without doing anything.
            string action = await MainPage.DisplayActionSheet("", "Cancel", null, options);
            switch (action)
            {
                case "Move To Learner":
                    MoveToLearner();
                    break;
                case "Upload to Eportfolio":
                    // Each follow-up action is queued onto the main thread because it opens
                    // further dialogs or changes bound properties.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        OnUploadButtonClicked(null);
                    });
                    break;
                case "Edit title":
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        OnEditButtonClicked(null);
                    });
                    break;
                case "Share":
                    Device.BeginInvokeOnMainThread(() =>
                    {
                    });
                    break;
                case "Delete from this app":
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        OnTrashButtonClicked(null);
                    });
                    break;
            }
        }

        /// <summary>
        /// ShowAlert is async void, so it is queued on the main thread and this method returns
        /// before the user answers.
        /// </summary>
        private void OnTrashButtonClicked(object obj)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ShowAlert();
            });
        }

        private async void OnUploadButtonClicked(object obj)
        {
            // With no internet access, NoInternetAvailable runs and none of the size or ID checks
            // happen.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Evidence larger than the organisation's GetMaxUploadMB value is refused with an
                // alert before any busy state is set.
                if (SelectedEvidence.Size > _organisationUtilService.GetMaxUploadMB())
                {
                    await MainPage.DisplayAlert("Evidence upload limit", "The evidence size is above your organisations limit", "Okay");
                    return;
                }

                // Only evidence not yet stored on the server (ID 0) starts an upload. Busy stays
                // true until a success, failure or cancel handler clears it.
                if (SelectedEvidence.ID == 0)
                {
                    Busy = true;
                    RenewSessionTokenFirst();
                }
            }
            else
            {
                NoInternetAvailable();
            }
        }

        /// <summary>
        /// Asks the API service to cancel and clears Busy straight away, without waiting for a sync
        /// callback.
        /// </summary>
        private void OnCancelUploadButtonCommand()
        {
            _evidenceApiService.CancelUpload();
            Busy = false;
        }

        /// <summary>
        /// The handlers are attached before the sync starts so early progress events are not lost.
        /// The success and error handlers detach all three, so each call attaches a fresh set.
        /// </summary>
        public async override void PerformSync()
        {
            _evidenceApiService.OnSyncSuccess += OnUploadSuccess;
            _evidenceApiService.OnSyncError += OnUploadFailed;
            _evidenceApiService.OnSyncProgress += OnUploadProgress;
            
            await _evidenceApiService.SyncUserEvidence(SelectedEvidence);
        }

        private void OnUploadSuccess(object sender, Evidence evidence)
        {
            // The UI update is queued, but the unsubscription below runs at once on the callback's
            // thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                Busy = false;
                // Copies the server-assigned ID onto the local item and saves it. This makes
                // IsOnline true and hides the upload option for any ID above 0.
                SelectedEvidence.ID = evidence.ID;
                _evidenceDataService.InsertUpdateEvidence(SelectedEvidence);
                IsOnline = SelectedEvidence.ID > 0;
                CanUpload = !IsOnline;
            });

            _evidenceApiService.OnSyncSuccess -= OnUploadSuccess;
            _evidenceApiService.OnSyncError -= OnUploadFailed;
            _evidenceApiService.OnSyncProgress -= OnUploadProgress;
        }

        private void OnUploadFailed(object sender, ErrorEventArgs e)
        {
            // The ID is unchanged on failure, so IsOnline and CanUpload return to what they were
            // before the attempt.
            Device.BeginInvokeOnMainThread(() =>
            {
                Busy = false;
                OnUploadFailedAlert(e);
                IsOnline = SelectedEvidence.ID > 0;
                CanUpload = !IsOnline;
            });

            _evidenceApiService.OnSyncSuccess -= OnUploadSuccess;
            _evidenceApiService.OnSyncError -= OnUploadFailed;
            _evidenceApiService.OnSyncProgress -= OnUploadProgress;
        }

        private void OnUploadProgress(object sender, int progress)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Values are clamped to the range 0 to 100. For example, 42 gives Progress 0.42
                // and "42%", 150 gives 1.0 and "100%", and negative values are ignored.
                if (progress > 100)
                    progress = 100;

                if (progress >= 0)
                {
                    Progress = progress / 100f;
                    ProgressString = progress.ToString() + "%";
                }
            });
        }

        /// <summary>
        /// async void, so callers do not wait for the alert to be dismissed.
        /// </summary>
        private async void OnUploadFailedAlert(ErrorEventArgs e)
        {
            await MainPage.DisplayAlert(e.Message, e.Body, "OK");
        }

        private void OnEditButtonClicked(object obj)
        {
            ShowEditEvidenceAlert();
        }

        private async void ShowEditEvidenceAlert()
        {
            Evidence evidence = SelectedEvidence;
            string InitialText = evidence.Description;

            // The prompt is pre-filled with the current description and limited to 255 characters.
            // Cancel returns null, which keeps the original text, and the item is saved either
            // way.
            string newText = await MainPage.DisplayPromptAsync("Edit Description", "Give this file a new description.", "Save", "Cancel", "Description", 255, Keyboard.Text, InitialText);
            if (newText == null)
            {
                newText = InitialText;
            }
            // The same Evidence instance is mutated and then reassigned to SelectedEvidence before
            // being saved.
            evidence.Description = newText;
            SelectedEvidence = evidence;
            _evidenceDataService.InsertUpdateEvidence(SelectedEvidence);
        }

        private void OnShareButtonClicked(object obj)
        {
        }

        private async void OnBackButtonCommand(object obj)
        {
            // Playback stops before leaving the page. ReloadEvidence is sent before navigation so
            // the previous screen can refresh the item.
            StopAnyPlayback();
            Console.WriteLine("EvidenceAudioDetailsVM - OnBackButtonCommand - Send ReloadEvidenceMessage");
            MessagingCenter.Send(this, "ReloadEvidence", SelectedEvidence);
            // Sets the shared app state's Busy flag before navigating back.
            _appStateHolder.Busy = true;
            await _navigationService.GoBackAsync();
        }

        private void StopAnyPlayback()
        {
            // Stop is only called while playing. The icon is reset to the play image in every
            // case, including when no player exists yet.
            if (MediaElement != null && MediaElement.CurrentState == MediaElementState.Playing)
            {
                MediaElement.Stop();
                
            }
            PlayPauseButtonImage = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.play_button.svg");
        }

        private void OnPlayButtonClicked(object obj)
        {
            PlayAudio();
        }

        private void PlayAudio()
        {
            // Picture evidence is ignored. For other items this method toggles between starting
            // and stopping playback.
            if (SelectedEvidence.MimeCategory != Meldaro.Enums.MimeCategory.Picture)
            {
                if (MediaElement == null)
                {
                    MediaElement = new MediaElement();
                    MediaElement.ShowsPlaybackControls = true;
                }

                if (MediaElement != null)
                {
                    if (MediaElement.CurrentState != MediaElementState.Playing)
                    {
                        // Builds the path from the Documents folder plus the evidence's relative
                        // Path and FileName. If no file exists there, nothing plays and the icon
                        // stays on play.
                        string fullPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), SelectedEvidence.Path, SelectedEvidence.FileName);
                        if (File.Exists(fullPath))
                        {
                            MediaElement.Source = fullPath;
                            MediaElement.Play();
                            PlayPauseButtonImage = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.stop_button.svg");
                        }
                    }
                    else
                    {
                        StopAnyPlayback();
                    }
                }
            }
        }

        /// <summary>
        /// Must be called after _appStateHolder.SelectedEvidence is set. Progress is reset here so
        /// a previous upload's percentage does not carry over.
        /// </summary>
        public void OnAppearing()
        {
            Progress = 0;
            ProgressString = Progress.ToString() + "%";
            SelectedEvidence = _appStateHolder.SelectedEvidence;
            // Reads CreatedOn.Value directly, so the evidence must have a creation time or this
            // line throws.
            EvidenceCreatedOn = SelectedEvidence.CreatedOn.Value.ToLocalTime().ToString("d MMM yyyy", CultureInfo.CreateSpecificCulture("en-GB"));
            // Divides by 1024 × 1024 to show the size in MB.
            EvidenceSize = (SelectedEvidence.Size / 1048576) + " MB";

            // CanUpload is true only for evidence not yet uploaded while internet is available.
            // For example, ID 0 with internet gives true, and ID 7 gives false.
            IsOnline = SelectedEvidence.ID > 0;
            CanUpload = !IsOnline;
            bool connectionAvailable = Connectivity.NetworkAccess == NetworkAccess.Internet;
            CanUpload &= connectionAvailable;


            // Red marks evidence over the organisation's upload limit, the same comparison
            // OnUploadButtonClicked uses to refuse the upload.
            if (SelectedEvidence.Size > _organisationUtilService.GetMaxUploadMB())
            {
                SizeColour = Color.Red;
            }
            else
            {
                SizeColour = Color.Black;
            }

            PlayPauseButtonImage = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.play_button.svg");
        }

        public void OnDisappearing()
        {
            // Stops audio when the page leaves the screen.
            StopAnyPlayback();
        }

        private async void MoveToLearner()
        {
            // Both picker messages are subscribed before the modal opens. Each handler removes
            // both subscriptions, so a later MoveToLearner can subscribe again.
            MessagingCenter.Subscribe<AssessorLearnerPickerViewModel>(this, "LearnerPicker_Cancelled", (AssessorLearnerPickerViewModel sender) =>
            {
                LearnerSelectionCancelled();
            });
            MessagingCenter.Subscribe<AssessorLearnerPickerViewModel, User>(this, "LearnerPicker_Selected", (AssessorLearnerPickerViewModel sender, User user) =>
            {
                LearnerSelectionCompleted(user);
            });
            await MainPage.Navigation.PushModalAsync(new AssessorLearnerPickerView());
        }

        private async void LearnerSelectionCompleted(User user)
        {
            MessagingCenter.Unsubscribe<AssessorLearnerPickerViewModel>(this, "LearnerPicker_Cancelled");
            MessagingCenter.Unsubscribe<AssessorLearnerPickerViewModel, User>(this, "LearnerPicker_Selected");
            // Reassigns the evidence to the chosen user's ID and saves it, then confirms and
            // navigates back.
            SelectedEvidence.UserID = user.ID;
            _evidenceDataService.InsertUpdateEvidence(SelectedEvidence);

            await MainPage.DisplayAlert("Moved evidence", "We have moved the selected evidence to the selected learner.", "Okay");
            await _navigationService.GoBackAsync();
        }

        private void LearnerSelectionCancelled()
        {
            MessagingCenter.Unsubscribe<AssessorLearnerPickerViewModel>(this, "LearnerPicker_Cancelled");
            MessagingCenter.Unsubscribe<AssessorLearnerPickerViewModel, User>(this, "LearnerPicker_Selected");
        }
    }
}
