/*
 * Drives a page that shows one piece of video evidence, plays it from local storage, and lets the
 * user rename, delete, upload or reassign it. On construction and again in OnAppearing, it loads
 * the evidence held in the app state and derives the date text, size text, size colour, online
 * flag and upload flag from it. Menu and button commands lead into an upload path: a check, then a
 * session-token renewal, then PerformSync, whose three event handlers report back on the UI
 * thread. Deletion, reassignment and the back action end by navigating back. Other pages learn of
 * changes through MessagingCenter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Windows.Input;
using Xamarin.Forms;
using JalraTo.Services.Interfaces;
using JalraTo.Utility;
using JalraTo.Views;

using Meldaro.Enums;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using Meldaro.Services.Util.Interfaces;

using Xamarin.CommunityToolkit.Core;
using Xamarin.CommunityToolkit.UI.Views;

using FFImageLoading.Svg.Forms;

using Ninject;
using System.IO;
using Xamarin.Essentials;
using ErrorEventArgs = Meldaro.Api.Responses.ErrorEventArgs;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// View model for the video evidence page; every action reads or writes the Evidence held in
    /// SelectedEvidence.
    /// </summary>
    public class EvidenceVideoDetailsViewModel : BaseViewModel
    {
        public ICommand LoadCommand { get; }

        public const string EvidenceSelectedMessage = "EvidenceSelected";

        /// <summary>
        /// Each of these expression-bodied properties builds a new Command every time it is read,
        /// so a binding gets a fresh instance per access.
        /// </summary>
        public ICommand BackButtonCommand => new Command(OnBackButtonCommand);
        public ICommand ShareButtonCommand => new Command(OnShareButtonClicked);
        public ICommand EditButtonCommand => new Command(OnEditButtonClicked);
        public ICommand UploadButtonCommand => new Command(OnUploadButtonClicked);
        public ICommand TrashButtonCommand => new Command(OnTrashButtonClicked);
        public ICommand PlayButtonCommand => new Command(OnPlayButtonClicked);
        public ICommand CancelUploadButtonCommand => new Command(OnCancelUploadButtonCommand);
        public ICommand BurgerMenuButtonCommand => new Command(OnBurgerMenuButtonCommand);

        private readonly IUtilityService _utilityService = DependencyService.Get<IUtilityService>();
        private readonly IEvidenceDataService _evidenceDataService = App.Container.Get<IEvidenceDataService>();
        private readonly IEvidenceApiService _evidenceApiService = App.Container.Get<IEvidenceApiService>();
        private readonly IOrganisationUtilService _organisationUtilService = App.Container.Get<IOrganisationUtilService>();
        public Image DetailImage;
        MediaSource _mediaSource;
        public MediaSource MediaSource { get => _mediaSource; set => SetProperty(ref _mediaSource, value); }
        MediaElement _mediaElement;
        public MediaElement MediaElement { get => _mediaElement; set => SetProperty(ref _mediaElement, value); }
        SvgImageSource _playPauseButtonImage;
        public SvgImageSource PlayPauseButtonImage { get => _playPauseButtonImage; set => SetProperty(ref _playPauseButtonImage, value); }
        string _progressString;
        float _progress;
        public string ProgressString { get => _progressString; set => SetProperty(ref _progressString, value); }
        public float Progress { get => _progress; set => SetProperty(ref _progress, value); }

        bool _isOnline;
        public bool IsOnline
        {
            get
            {
                return _isOnline;
            }
            set
            {
                SetProperty(ref _isOnline, value);
            }
        }
        

        bool _canUpload;
        public bool CanUpload
        {
            get
            {
                return _canUpload;
            }
            set
            {
                SetProperty(ref _canUpload, value);
            }
        }

        Evidence _selectedEvidence;
        public Evidence SelectedEvidence
        {
            get
            {
                return _selectedEvidence;
            }
            set
            {
                SetProperty(ref _selectedEvidence, value);
            }
        }

        string _evidenceSize;
        public string EvidenceSize
        {
            get
            {
                return _evidenceSize;
            }
            set
            {
                SetProperty(ref _evidenceSize, value);
            }
        }

        /// <summary>
        /// Whenever an evidence item is selected, the getter replaces any value set earlier with
        /// that item's FullPath.
        /// </summary>
        string _selectedSource;
        public string SelectedSource
        {
            get
            {
                if (SelectedEvidence != null)
                {
                    _selectedSource = SelectedEvidence.FullPath;
                    OnPropertyChanged();
                }
                return _selectedSource;
            }
            set
            {
                _selectedSource = value;
                OnPropertyChanged();
            }
        }

        ImageSource _selectedImageSource;
        public ImageSource SelectedImageSource
        {
            get
            {
                if (SelectedEvidence != null)
                {
                    // Rebuilt from the evidence's Path and FileName on every read while an
                    // evidence item is selected.
                    _selectedImageSource = _utilityService.RetrieveImageFromLocation(SelectedEvidence.Path, SelectedEvidence.FileName);
                }
                return _selectedImageSource;
            }
            set
            {
                _selectedImageSource = value;
                OnPropertyChanged();
            }
        }

        string _evidenceCreatedOn;
        public string EvidenceCreatedOn
        {
            get
            {
                if (SelectedEvidence != null)
                {
                    if (SelectedEvidence.CreatedOn != null)
                    {
                        // Formats in en-GB style after converting to local time, so a CreatedOn of
                        // 5 March 2024 prints as "5 Mar 2024" whatever the device culture is.
                        _evidenceCreatedOn = ((DateTime)SelectedEvidence.CreatedOn).ToLocalTime().ToString("d MMM yyyy", CultureInfo.CreateSpecificCulture("en-GB"));
                        return _evidenceCreatedOn;
                    }
                }
                return "";
            }
            set
            {
                if (SelectedEvidence != null)
                {
                    if (SelectedEvidence.CreatedOn != null)
                    {
                        _evidenceCreatedOn = value;
                        OnPropertyChanged();
                    }
                }
                _evidenceCreatedOn = "";
            }
        }

        /// <summary>
        /// Bound colour of the size text; red marks evidence whose Size exceeds the organisation's
        /// upload limit.
        /// </summary>
        Color _sizeColour;
        public Color SizeColour
        {
            get
            {
                return _sizeColour;
            }
            set
            {
                if (_sizeColour != value)
                {
                    _sizeColour = value;
                    OnPropertyChanged();
                }
            }
        }

        bool _showControls;
        public bool ShowControls
        {
            get
            {
                return _showControls;
            }
            set
            {
                if (_showControls != value)
                {
                    _showControls = value;
                    OnPropertyChanged();
                }
            }
        }

        #region EventHandler

        /// <summary>
        /// Callback for Evidence messages registered in the constructor; it swaps the evidence the
        /// page works on.
        /// </summary>
        public void OnEvidenceReceived(Evidence evidence)
        {
            SelectedEvidence = evidence;
        }

        #endregion

        /// <summary>
        /// Requires _appStateHolder.SelectedEvidence and its CreatedOn to be set, because the cast
        /// of a null nullable DateTime throws before the page finishes building.
        /// </summary>
        public EvidenceVideoDetailsViewModel()
        {
           
            ShowControls = true;
            Progress = 0;
            ProgressString = $"{Progress * 100}%";

            Utility.Messenger.Default.Register<Evidence>(this, OnEvidenceReceived);

            SizeColour = Color.Black;
            
            Progress = 0;
            ProgressString = Progress + "%";

            SelectedEvidence = _appStateHolder.SelectedEvidence;
            EvidenceCreatedOn = ((DateTime)SelectedEvidence.CreatedOn).ToLocalTime().ToString("d MMM yyyy", CultureInfo.CreateSpecificCulture("en-GB"));
            // Divides by 1024 * 1024, so a Size of 5242880 gives "5 MB".
            EvidenceSize = (SelectedEvidence.Size / 1048576) + " MB";
            // A positive ID marks evidence that already has a server ID; zero or below counts as
            // local only.
            IsOnline = (SelectedEvidence.ID > 0);
            CanUpload = !IsOnline;
            // Upload is offered only for local evidence while the device reports internet access,
            // for example a local item (ID 0) while offline gives CanUpload false.
            bool connected = Connectivity.NetworkAccess == NetworkAccess.Internet;
            CanUpload &= connected;

            // Equal to the limit still counts as allowed; the same comparison decides whether
            // OnUploadButtonClicked refuses the upload.
            if (SelectedEvidence.Size > _organisationUtilService.GetMaxUploadMB())
            {
                SizeColour = Color.Red;
            }
            else
            {
                SizeColour = Color.Black;
            }
            
            this.PlayPauseButtonImage = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.play_button.svg");
        }

        /// <summary>
        /// Confirmation returns true only for "Delete"; the evidence is trashed, the page navigates
        /// back, and then EvidenceTrashed is sent carrying the trashed item.
        /// </summary>
        async void ShowAlert()
        {
            if (await MainPage.DisplayAlert("Deleting", "Are you sure you want to delete this file from this device", "Delete", "Cancel"))
            {
                _evidenceDataService.Trash(SelectedEvidence);
                await _navigationService.GoBackAsync();

                MessagingCenter.Send(this, "EvidenceTrashed", SelectedEvidence);
            }
        }

        /// <summary>
        /// Playback is stopped first so the video does not keep running behind the action sheet or
        /// after navigating away.
        /// </summary>
        async void OnBurgerMenuButtonCommand(object obj)
        {
            StopAnyPlayback();
            
            string result;
            // Assessors, and administrators whose logged-in user equals the selected user, get the
            // extra "Move To Learner" option; "Upload to Eportfolio" appears only for evidence
            // that is not online.
            if (_appStateHolder.LoggedInUser.Role == RoleType.Assessor || (_appStateHolder.LoggedInUser.Role == RoleType.Administrator && _appStateHolder.LoggedInUser == _appStateHolder.SelectedUser))
            {
                if (IsOnline) 
                {
                    result = await MainPage.DisplayActionSheet("", "Cancel", null, "Move To Learner", "Edit title", "Delete from this app");
                } else {
                    result = await MainPage.DisplayActionSheet("", "Cancel", null, "Move To Learner", "Upload to Eportfolio", "Edit title", "Delete from this app");
                }

            }else{
                if (IsOnline)
                {
                    result = await MainPage.DisplayActionSheet("", "Cancel", null, "Edit title", "Delete from this app");
                }
                else
                {
                    result = await MainPage.DisplayActionSheet("", "Cancel", null, "Upload to Eportfolio", "Edit title", "Delete from this app");
                }
            }

            // Cancel returns "Cancel" (or null if dismissed), which matches no case, so nothing
            // happens.
            switch (result)
            {
                case "Move To Learner":
                    MoveToLearner();
                    break;
                case "Upload to Eportfolio":
                    // The follow-up action is queued on the main thread so its alert opens after
                    // the action sheet has closed.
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

        void OnTrashButtonClicked(object obj)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ShowAlert();
            });        
        }

        /// <summary>
        /// Checks run in order: internet access, then the size limit, then ID == 0; evidence that
        /// already has a positive ID is silently ignored.
        /// </summary>
        async void OnUploadButtonClicked(object obj)
        {
            bool connected = Connectivity.NetworkAccess == NetworkAccess.Internet;
            if (connected)
            {
                if (SelectedEvidence.Size > _organisationUtilService.GetMaxUploadMB())
                {
                    await MainPage.DisplayAlert("Evidence upload limit", "The evidence size is above your organisations limit", "Okay");
                }
                else
                {
                    if (SelectedEvidence.ID == 0)
                    {
                        // Busy is raised before the token renewal, and the upload handlers lower
                        // it when the sync ends.
                        Busy = true;
                        RenewSessionTokenFirst();
                    }
                }
            }
            else
            {
                NoInternetAvailable();
            }
        }

        /// <summary>
        /// Asks the API service to stop the transfer and clears Busy right away, without waiting
        /// for a success or error event.
        /// </summary>
        void OnCancelUploadButtonCommand()
        {
            _evidenceApiService.CancelUpload();
            Busy = false;
        }

        /// <summary>
        /// Handlers are attached just before the sync starts and detached by OnUploadSuccess or
        /// OnUploadFailed, so each completed sync leaves no subscription behind.
        /// </summary>
        public override async void PerformSync()
        {
            _evidenceApiService.OnSyncSuccess += OnUploadSuccess;
            _evidenceApiService.OnSyncError += OnUploadFailed;
            _evidenceApiService.OnSyncProgress += OnUploadProgress;
            await _evidenceApiService.SyncUserEvidence(SelectedEvidence);
        }

        /// <summary>
        /// The server-assigned ID is copied onto the local record and saved, which flips IsOnline
        /// to true and CanUpload to false for a positive ID.
        /// </summary>
        void OnUploadSuccess(object sender, Evidence evidence)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Busy = false;
                SelectedEvidence.ID = evidence.ID;
                _evidenceDataService.InsertUpdateEvidence(SelectedEvidence);

                IsOnline = (SelectedEvidence.ID > 0);
                CanUpload = !IsOnline;
            });
            // Unsubscribing runs right away on the calling thread, before the queued UI update has
            // run.
            _evidenceApiService.OnSyncSuccess -= OnUploadSuccess;
            _evidenceApiService.OnSyncError -= OnUploadFailed;
            _evidenceApiService.OnSyncProgress -= OnUploadProgress;
        }

        /// <summary>
        /// The flags are recomputed from the unchanged ID, so local evidence stays uploadable after
        /// a failure.
        /// </summary>
        void OnUploadFailed(object sender, ErrorEventArgs e)
        {
            var props = new Dictionary<string, string> {
                            { "message", e.Message },
                            { "statusCode", e.HttpStatusCode.ToString() }
                        };

            Device.BeginInvokeOnMainThread(() =>
            {
                Busy = false;
                this.OnUploadFailedAlert(e);
                IsOnline = (SelectedEvidence.ID > 0);
                CanUpload = !IsOnline;
            });
            _evidenceApiService.OnSyncSuccess -= OnUploadSuccess;
            _evidenceApiService.OnSyncError -= OnUploadFailed;
            _evidenceApiService.OnSyncProgress -= OnUploadProgress;
        }

        /// <summary>
        /// Progress arrives as a percentage: 150 is clamped to 100, giving Progress 1.0 and "100%",
        /// while a negative value leaves the display unchanged.
        /// </summary>
        void OnUploadProgress(object sender, int progress)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (progress > 100)
                {
                    progress = 100;
                }
                if (progress >= 0)
                {
                    Progress = progress / 100f;
                    ProgressString = progress + "%";
                }
            });
        }

        async void OnUploadFailedAlert(ErrorEventArgs e)
        {
            // The error message becomes the alert title and the response body becomes its text.
            await MainPage.DisplayAlert(e.Message, e.Body, "OK");
        }

        void OnEditButtonClicked(object obj)
        {
            ShowEditEvidenceAlert();
        }

        /// <summary>
        /// Cancelling returns null, so the old description is written back; the record is still
        /// saved either way, and input is capped at 255 characters.
        /// </summary>
        async void ShowEditEvidenceAlert()
        {
            var evidence = SelectedEvidence;
            string InitialText = evidence.Description;
            var result = await MainPage.DisplayPromptAsync("Edit Description", "Give this file a new description.", "Save", "Cancel", "Description", 255, Keyboard.Text, InitialText);
            if (result == null)
            {
                result = InitialText;
            }
            evidence.Description = result;
            // Re-assigning the same instance goes through SetProperty.
            SelectedEvidence = evidence;
            _evidenceDataService.InsertUpdateEvidence(SelectedEvidence);
        }


        void OnShareButtonClicked(object obj)
        {
        }

        /// <summary>
        /// The ReloadEvidence message carries the current evidence to the previous page, and the
        /// shared Busy flag is set before navigation starts.
        /// </summary>
        async void OnBackButtonCommand(object obj)
        {
            StopAnyPlayback();
            Console.WriteLine("EvidenceVideoDetailsDetailsVM - OnBackButtonCommand - Send ReloadEvidenceMessage");
            MessagingCenter.Send(this, "ReloadEvidence", SelectedEvidence);
            _appStateHolder.Busy = true;
            await _navigationService.GoBackAsync();
        }

        void OnPlayButtonClicked(object obj)
        {
            PlayVideo();
        }

        /// <summary>
        /// Safe to call when no media element exists yet; the play icon is restored in every case.
        /// </summary>
        void StopAnyPlayback()
        {
            // check the media element is created and playing then stop
            // set the image to the play arrows again
            if (MediaElement != null && MediaElement.CurrentState == MediaElementState.Playing)
            {
                MediaElement.Stop();
            }
            PlayPauseButtonImage = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.play_button.svg");
        }

       /// <summary>
       /// Each tap toggles playback: a stopped or paused element starts playing from the local
       /// file, and a playing one is stopped. PDF evidence is never played.
       /// </summary>
       void PlayVideo()
       {
            if (SelectedEvidence.MimeCategory != MimeCategory.PDF)
            {
                // check the media element is created otherwise create it
                // flip the icon between play and stop
                if (MediaElement == null)
                {
                    // Created lazily on the first play request with built-in playback controls;
                    // setting the property raises a change so the view can show it.
                    MediaElement = new MediaElement();

                    MediaElement.ShowsPlaybackControls = true;
                }
                // check if the video is playing
                // if so stop 
                // if not start play and set the icon

                if (MediaElement != null && MediaElement.CurrentState != MediaElementState.Playing)
                {
                    // The file is expected under the app's MyDocuments folder, joined with the
                    // evidence's relative Path and FileName.
                    var evidencePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), SelectedEvidence.Path, SelectedEvidence.FileName);
                    // A missing file leaves the element idle and the icon unchanged, with no
                    // message to the user.
                    if (File.Exists(evidencePath))
                    {
                        MediaElement.Source = evidencePath;
                        MediaElement.Play();
                        this.PlayPauseButtonImage = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.stop_button.svg");
                    }
                }
                else
                {
                    StopAnyPlayback();
                }
            }
        }

        /// <summary>
        /// Repeats the constructor's refresh so the page reflects the current app-state evidence
        /// each time it is shown, for example after returning from the learner picker.
        /// </summary>
        public void OnAppearing()
        {
            
            Progress = 0;
            ProgressString = Progress + "%";
            SelectedEvidence = _appStateHolder.SelectedEvidence;
            EvidenceCreatedOn = ((DateTime)SelectedEvidence.CreatedOn).ToLocalTime().ToString("d MMM yyyy", CultureInfo.CreateSpecificCulture("en-GB"));
            EvidenceSize = (SelectedEvidence.Size / 1048576) + " MB";
            IsOnline = (SelectedEvidence.ID > 0);
            CanUpload = !IsOnline;
            bool connected = Connectivity.NetworkAccess == NetworkAccess.Internet;
            CanUpload &= connected;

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
        /// <summary>
        /// Leaving the page stops any video that is still playing.
        /// </summary>
        public void OnDisappearing()
        {
            StopAnyPlayback();
        }

        /// <summary>
        /// Subscribes to both picker outcomes before opening the modal picker; whichever arrives
        /// removes both subscriptions, so a later move starts with no stale handlers.
        /// </summary>
        private async void MoveToLearner()
        {
            MessagingCenter.Subscribe<AssessorLearnerPickerViewModel>(this, "LearnerPicker_Cancelled", (sender) =>
            {
                LearnerSelectionCancelled();
            });

            MessagingCenter.Subscribe<AssessorLearnerPickerViewModel, User>(this, "LearnerPicker_Selected", (sender, user) =>
            {
                LearnerSelectionCompleted(user);
            });

            await MainPage.Navigation.PushModalAsync(new AssessorLearnerPickerView());
        }

        private async void LearnerSelectionCompleted(User user)
        {

            MessagingCenter.Unsubscribe<AssessorLearnerPickerViewModel>(this, "LearnerPicker_Cancelled");
            MessagingCenter.Unsubscribe<AssessorLearnerPickerViewModel, User>(this, "LearnerPicker_Selected");

            // Reassigns the evidence to the picked learner and saves it locally before confirming
            // and navigating back.
            SelectedEvidence.UserID = user.ID;
            _evidenceDataService.InsertUpdateEvidence(SelectedEvidence);

            await MainPage.DisplayAlert("Moved evidence", "We have moved the selected evidence to the selected learner.", "Okay");

            await _navigationService.GoBackAsync();
        }

        /// <summary>
        /// Only removes the subscriptions; the evidence keeps its current owner.
        /// </summary>
        private void LearnerSelectionCancelled()
        {
            MessagingCenter.Unsubscribe<AssessorLearnerPickerViewModel>(this, "LearnerPicker_Cancelled");
            MessagingCenter.Unsubscribe<AssessorLearnerPickerViewModel, User>(this, "LearnerPicker_Selected");
        }
    }
}
