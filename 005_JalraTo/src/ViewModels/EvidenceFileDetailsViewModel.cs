/*
 * Backs a details page for one stored evidence file: it shows the file's creation date, size and
 * upload state, plays non-picture media, and lets the user edit the description, delete the file,
 * move it to another learner or upload it. SelectedEvidence is the shared state every action
 * reads; OnAppearing loads it from the app state holder and derives the display values from it. An
 * upload first checks connectivity and the organisation size limit, and PerformSync attaches
 * success, error and progress handlers to the API service before syncing; the success and error
 * handlers detach all three again. Moving evidence subscribes to the learner picker's two messages
 * before opening the picker, and whichever reply arrives removes both subscriptions.
 */
using FFImageLoading.Svg.Forms;
using Ninject;
using JalraTo.Services.Interfaces;
using JalraTo.Utility;
using JalraTo.Views;
using Meldaro.Api.Responses;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Xamarin.CommunityToolkit.Core;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Device = Xamarin.Forms.Device;

namespace JalraTo.ViewModels
{
    public class EvidenceFileDetailsViewModel :
        BaseViewModel
    {
        public const string EvidenceSelectedMessage = "EvidenceSelected";

        /// <summary>
        /// Services are resolved once, when the view model is constructed: the utility service from
        /// Xamarin's DependencyService and the rest from the app's Ninject container.
        /// </summary>
        private readonly IUtilityService _utilityService = DependencyService.Get<IUtilityService>(DependencyFetchTarget.GlobalInstance);
        private readonly IEvidenceDataService _evidenceDataService = App.Container.Get<IEvidenceDataService>();
        private readonly IEvidenceApiService _evidenceApiService = App.Container.Get<IEvidenceApiService>();
        private readonly IOrganisationUtilService _organisationUtilService = App.Container.Get<IOrganisationUtilService>();

        public Image DetailImage;

        public ICommand BackButtonCommand => new Command(OnBackButtonCommand);
        public ICommand ShareButtonCommand => new Command(OnShareButtonClicked);
        public ICommand EditButtonCommand => new Command(OnEditButtonClicked);
        public ICommand UploadButtonCommand => new Command(OnUploadButtonClicked);
        public ICommand TrashButtonCommand => new Command(OnTrashButtonClicked);
        public ICommand PlayButtonCommand => new Command(OnPlayButtonClicked);
        public ICommand CancelUploadButtonCommand => new Command(OnCancelUploadButtonCommand);
        public ICommand BurgerMenuButtonCommand => new Command(OnBurgerMenuButtonCommand);

        private MediaSource _mediaSource;
        public MediaSource MediaSource
        {
            get => _mediaSource;
            set => SetProperty(ref _mediaSource, value);
        }
        private MediaElement _mediaElement;
        public MediaElement MediaElement
        {
            get => _mediaElement;
            set => SetProperty(ref _mediaElement, value);
        }
        private SvgImageSource _playPauseButtonImage;
        public SvgImageSource PlayPauseButtonImage
        {
            get => _playPauseButtonImage;
            set => SetProperty(ref _playPauseButtonImage, value);
        }

        private string _progressString;
        public string ProgressString
        {
            get => _progressString;
            set => SetProperty(ref _progressString, value);
        }

        private float _progress;
        public float Progress
        {
            get => _progress;
            set => SetProperty(ref _progress, value);
        }

        private bool _isOnline;
        public bool IsOnline
        {
            get => _isOnline;
            set => SetProperty(ref _isOnline, value);
        }

        private bool _canUpload;
        public bool CanUpload
        {
            get => _canUpload;
            set => SetProperty(ref _canUpload, value);
        }

        private Color _sizeColour;
        public Color SizeColour
        {
            get => _sizeColour;
            set => SetProperty(ref _sizeColour, value);
        }

        private string _evidenceSize;
        public string EvidenceSize
        {
            get => _evidenceSize;
            set => SetProperty(ref _evidenceSize, value);
        }

        private string _selectedSource;
        /// <summary>
        /// Reading this property replaces any assigned value with the evidence's FullPath whenever
        /// SelectedEvidence is set, so the setter only sticks while no evidence is selected.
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
            set {
                _selectedSource = value;
                OnPropertyChanged("SelectedSource");
            }
        }

        private ImageSource _selectedImageSource;
        /// <summary>
        /// Each read reloads the image through the utility service from the evidence's Path and
        /// FileName, so bindings get a new image on every read rather than a cached one.
        /// </summary>
        public ImageSource SelectedImageSource
        {
            get
            {
                if (SelectedEvidence != null)
                {
                    _selectedImageSource = _utilityService.RetrieveImageFromLocation(SelectedEvidence.Path, SelectedEvidence.FileName);
                }
                return _selectedImageSource;
            }
            set { 
                _selectedImageSource = value;
                OnPropertyChanged("SelectedImageSource");
            }
        }

        private Meldaro.Models.Database.Evidence _selectedEvidence;
        public Meldaro.Models.Database.Evidence SelectedEvidence
        {
            get => _selectedEvidence;
            set { 
                _selectedEvidence = value;
                OnPropertyChanged("SelectedEvidence");
            }
        }

        private string _evidenceCreatedOn;
        public string EvidenceCreatedOn {
            get {
                if (SelectedEvidence != null)
                {
                    if (SelectedEvidence.CreatedOn != null)
                    {
                        DateTime date = (DateTime)SelectedEvidence.CreatedOn;
                        date = date.ToLocalTime();
                        _evidenceCreatedOn = date.ToString("d MMM yyyy", System.Globalization.CultureInfo.CreateSpecificCulture("en-GB"));
                        return _evidenceCreatedOn;
                    }
                }
                return "";
            }
            set {
                if (SelectedEvidence != null)
                {
                    if (SelectedEvidence.CreatedOn != null)
                    {
                        _evidenceCreatedOn = value;
                        OnPropertyChanged("EvidenceCreatedOn");
                    }
                }
                _evidenceCreatedOn = "";
            }
        }

        public void OnEvidenceReceived(Meldaro.Models.Database.Evidence evidence)
        {
            SelectedEvidence = evidence;
        }

        /// <summary>
        /// Progress starts at 0, so ProgressString starts as "0%". The messenger registration lets
        /// other code hand over an Evidence object, which becomes SelectedEvidence through
        /// OnEvidenceReceived.
        /// </summary>
        public EvidenceFileDetailsViewModel()
        {
            Progress = 0f;
            ProgressString = string.Format("{0}%", Progress * 100);
            Messenger.Default.Register<Meldaro.Models.Database.Evidence>(this, OnEvidenceReceived);


            DetailImage = new Image()
            {
                BackgroundColor = Xamarin.Forms.Color.Red,
                WidthRequest = 80,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            SizeColour = Color.Black;
        }

        #region ButtonActions
        /// <summary>
        /// Asks for confirmation first and does nothing if the user cancels. On Delete it trashes
        /// the record, navigates back, and then broadcasts EvidenceTrashed with the deleted
        /// evidence so listening pages can update.
        /// </summary>
        private async void ShowAlert()
        {
            bool answer = await MainPage.DisplayAlert("Deleting", "Are you sure you want to delete this file from this device", "Delete", "Cancel");
            if (answer)
            {
                _evidenceDataService.Trash(SelectedEvidence);
                await _navigationService.GoBackAsync();
                MessagingCenter.Send<EvidenceFileDetailsViewModel, Meldaro.Models.Database.Evidence>(this, "EvidenceTrashed", SelectedEvidence);
            }
        }

        /// <summary>
        /// Assessors, and learners viewing their own account, also get "Move To Learner". IsOnline
        /// means the evidence already has a server ID, so "Upload to Eportfolio" is offered only
        /// while IsOnline is false. For example, a learner viewing another user's evidence that is
        /// not yet uploaded sees three options: upload, edit and delete.
        /// </summary>
        private async void OnBurgerMenuButtonCommand(object obj)
        {
            string[] actions;

            if (_appStateHolder.LoggedInUser.Role == RoleType.Assessor || (_appStateHolder.LoggedInUser.Role == RoleType.Learner && _appStateHolder.LoggedInUser == _appStateHolder.SelectedUser))
            {
                if (IsOnline)
                    actions = new string[3] { "Move To Learner", "Edit title", "Delete from this app" };
                else
                    actions = new string[4] { "Move To Learner", "Upload to Eportfolio", "Edit title", "Delete from this app" };
            }
            else
            {
                if (IsOnline)
                    actions = new string[2] { "Edit title", "Delete from this app" };
                else
                    actions = new string[3] { "Upload to Eportfolio", "Edit title", "Delete from this app" };
            }
      
      
            // The chosen button text drives the switch. Cancel or dismissing the sheet gives a
            // value that matches no case, so nothing happens.
            var action = await MainPage.DisplayActionSheet("", "Cancel", null, actions);
            switch (action)
            {
        
                case "Move To Learner":
                    MoveToLearner();
                    break;
                case "Upload to Eportfolio":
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

        private void OnTrashButtonClicked(object obj)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ShowAlert();
            });
        }

        /// <summary>
        /// Uploading needs internet access, a size within the limit from GetMaxUploadMB and an ID
        /// of 0, meaning the evidence is not yet on the server. Evidence that already has an ID is
        /// left alone without any message.
        /// </summary>
        private async void OnUploadButtonClicked(object obj)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                if (SelectedEvidence.Size > _organisationUtilService.GetMaxUploadMB())
                {
                    await MainPage.DisplayAlert("Evidence upload limit", "The evidence size is above your organisations limit", "Okay");
                    return;
                }

                if (SelectedEvidence.ID == 0)
                {
                    // Busy is raised before the token renewal starts, so the page shows an upload
                    // in progress. It is cleared by the success or error handler, or by
                    // cancelling.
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
        /// Busy is cleared right after asking the API service to cancel, without waiting for the
        /// failure callback.
        /// </summary>
        private void OnCancelUploadButtonCommand()
        {
            _evidenceApiService.CancelUpload();
            Busy = false;
        }

        /// <summary>
        /// The three handlers are attached before the sync starts so that no early progress or
        /// result event is missed. They are detached in OnUploadSuccess and OnUploadFailed, so a
        /// later sync does not attach them twice and fire each handler twice.
        /// </summary>
        public override async void PerformSync()
        {
            _evidenceApiService.OnSyncSuccess += OnUploadSuccess;
            _evidenceApiService.OnSyncError += OnUploadFailed;
            _evidenceApiService.OnSyncProgress += OnUploadProgress;

            await _evidenceApiService.SyncUserEvidence(SelectedEvidence);
        }

        /// <summary>
        /// The server-assigned ID is copied onto the local record and saved. A positive ID then
        /// marks the evidence as online and hides the upload option. The UI-bound properties are
        /// set inside BeginInvokeOnMainThread, which runs them on the main thread.
        /// </summary>
        private void OnUploadSuccess(object sender, Meldaro.Models.Database.Evidence evidence)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Busy = false;
                SelectedEvidence.ID = evidence.ID;
                _evidenceDataService.InsertUpdateEvidence(SelectedEvidence);
                IsOnline = SelectedEvidence.ID > 0;
                CanUpload = !IsOnline;
            });
            _evidenceApiService.OnSyncSuccess -= OnUploadSuccess;
            _evidenceApiService.OnSyncError -= OnUploadFailed;
            _evidenceApiService.OnSyncProgress -= OnUploadProgress;
        }

        /// <summary>
        /// The ID is not changed on failure, so evidence that had ID 0 stays offline and can be
        /// uploaded again. The user sees the error's message and body in an alert.
        /// </summary>
        private void OnUploadFailed(object sender, Meldaro.Api.Responses.ErrorEventArgs e)
        {
            var analytics = new Dictionary<string, string>();
            analytics.Add("message", e.Message); 
            analytics.Add("statusCode", e.HttpStatusCode.ToString());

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

        /// <summary>
        /// Negative values are ignored. A value of 42 sets Progress to 0.42 for the progress bar
        /// and ProgressString to "42%".
        /// </summary>
        private void OnUploadProgress(object sender, int progress)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (progress >= 0)
                { 
                    Progress = progress / 100f; 
                    ProgressString = progress.ToString() + "%";
                }
            });
        }

        private async void OnUploadFailedAlert(Meldaro.Api.Responses.ErrorEventArgs e)
        {
            await MainPage.DisplayAlert(e.Message, e.Body, "OK");
        }

        private void OnEditButtonClicked(object obj)
        {
            ShowEditEvidenceAlert();
        }

        /// <summary>
        /// The prompt is limited to 255 characters and pre-filled with the current description.
        /// Cancel returns null, which keeps the old text, but the record is still saved either way.
        /// Reassigning SelectedEvidence to the same object raises the change notification so
        /// bindings refresh.
        /// </summary>
        private async void ShowEditEvidenceAlert()
        {
            var evidence = SelectedEvidence;
            var InitialText = evidence.Description;
            string newDescription = await MainPage.DisplayPromptAsync("Edit Description", "Give this file a new description.", "Save", "Cancel", placeholder: "Description", maxLength: 255, keyboard: Keyboard.Text, initialValue: InitialText);
            if (newDescription == null) { newDescription = InitialText; }
            evidence.Description = newDescription;
            SelectedEvidence = evidence;
            _evidenceDataService.InsertUpdateEvidence(SelectedEvidence);
        }

        private void OnShareButtonClicked(object obj)
        {

        }
        
        /// <summary>
        /// Playback is stopped before leaving so audio does not continue off-screen. ReloadEvidence
        /// is broadcast with the current evidence so the previous page can refresh. The app-wide
        /// Busy flag is set before navigating back.
        /// </summary>
        private async void OnBackButtonCommand(object obj)
        {
            StopAnyPlayback();
            Console.WriteLine("EvidenceFileDetailsVM - OnBackButtonCommand - Send ReloadEvidenceMessage");
            MessagingCenter.Send<EvidenceFileDetailsViewModel, Meldaro.Models.Database.Evidence>(this, "ReloadEvidence", SelectedEvidence);
            _appStateHolder.Busy = true;
            await _navigationService.GoBackAsync();
        }

        private void OnPlayButtonClicked(object obj)
        {
            PlayVideo();
        }
        #endregion

        /// <summary>
        /// The player is stopped only if it is currently playing, but the button icon always goes
        /// back to the play image. This lets the method run safely when no media was ever started.
        /// </summary>
        private void StopAnyPlayback()
        {
            if (MediaElement != null)
            {
                if (MediaElement.CurrentState == MediaElementState.Playing)
                {
                    MediaElement.Stop();
                }
            }
            PlayPauseButtonImage = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.play_button.svg");
        }

        /// <summary>
        /// Acts as a toggle for any evidence that is not a picture. The MediaElement is created on
        /// first use with playback controls shown. A second press while playing stops playback. The
        /// file is looked up under the user's documents folder joined with the evidence's Path and
        /// FileName. If no file exists there, nothing plays and the icon stays on play.
        /// </summary>
        private void PlayVideo()
        {
            if (SelectedEvidence.MimeCategory != MimeCategory.Picture) 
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
                        var fullPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), SelectedEvidence.Path, SelectedEvidence.FileName);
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

        public void OnAppearing()
        {
            Progress = 0f;
            ProgressString = Progress.ToString() + "%";

            // CreatedOn must be set on the evidence taken from the app state holder, because this
            // cast has no null check, unlike the EvidenceCreatedOn getter. The en-GB "d MMM yyyy"
            // format gives a day without a leading zero, a short month name and a four-digit year.
            SelectedEvidence = _appStateHolder.SelectedEvidence;
            DateTime date = (DateTime)SelectedEvidence.CreatedOn;
            date = date.ToLocalTime();
            EvidenceCreatedOn = date.ToString("d MMM yyyy", System.Globalization.CultureInfo.CreateSpecificCulture("en-GB"));

            // Size is divided by 1048576 bytes per megabyte, so a size of 3145728 is shown as "3
            // MB".
            EvidenceSize = (SelectedEvidence.Size / 1048576).ToString() + " MB";

            // CanUpload is true only when the evidence has no server ID and the device has
            // internet access. For example, ID 0 with internet gives true, while ID 12 gives false
            // whatever the connection.
            IsOnline = SelectedEvidence.ID > 0;
            CanUpload = !IsOnline;
            var isOnline = Connectivity.NetworkAccess == NetworkAccess.Internet;
            CanUpload &= isOnline;

            // The size is shown in red when it exceeds the organisation's limit, the same check
            // that makes OnUploadButtonClicked refuse the upload.
            if (SelectedEvidence.Size > _organisationUtilService.GetMaxUploadMB())
            {
                SizeColour = Color.Red;
            } else
            {
                SizeColour = Color.Black;
            }

            PlayPauseButtonImage = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.play_button.svg");
        }

        /// <summary>
        /// Stops any media when the page goes out of view, so playback does not outlive the page.
        /// </summary>
        public void OnDisappearing()
        {
            StopAnyPlayback();
        }


        // ACTIONS

        private async void MoveToLearner()
        {
            // Both picker replies are subscribed to before the modal picker opens, so neither
            // reply is missed. Each handler removes both subscriptions, so running MoveToLearner
            // again does not stack duplicate handlers.
            MessagingCenter.Subscribe<AssessorLearnerPickerViewModel>(this, "LearnerPicker_Cancelled", (sender) => {
                LearnerSelectionCancelled();
            });

            MessagingCenter.Subscribe<AssessorLearnerPickerViewModel, Meldaro.Models.Database.User>(this, "LearnerPicker_Selected", (sender,user) =>
            {
                LearnerSelectionCompleted(user);
            });

            await MainPage.Navigation.PushModalAsync(new AssessorLearnerPickerView());
        }

        /// <summary>
        /// The evidence is reassigned by setting its UserID to the picked user's ID and saving it.
        /// After the user dismisses the confirmation alert, the page navigates back, since the
        /// evidence now belongs to another learner.
        /// </summary>
        private async void LearnerSelectionCompleted(Meldaro.Models.Database.User user)
        {
            MessagingCenter.Unsubscribe<AssessorLearnerPickerViewModel>(this, "LearnerPicker_Cancelled");
            MessagingCenter.Unsubscribe<AssessorLearnerPickerViewModel, Meldaro.Models.Database.User>(this, "LearnerPicker_Selected");

            SelectedEvidence.UserID = user.ID;
            _evidenceDataService.InsertUpdateEvidence(SelectedEvidence);

            await MainPage.DisplayAlert("Moved evidence", "We have moved the selected evidence to the selected learner.", "Okay");

            await _navigationService.GoBackAsync();
        }

        /// <summary>
        /// Only removes the picker subscriptions; the evidence is not changed.
        /// </summary>
        private void LearnerSelectionCancelled()
        {
            MessagingCenter.Unsubscribe<AssessorLearnerPickerViewModel>(this, "LearnerPicker_Cancelled");
            MessagingCenter.Unsubscribe<AssessorLearnerPickerViewModel, Meldaro.Models.Database.User>(this, "LearnerPicker_Selected");
        }
    }
}
