/*
 * Drives the learner's evidence gallery: it lists evidence tiles by kind, opens a tile's detail
 * page, keeps a multi-tile selection and uploads evidence with a progress bar. SelectFilter
 * rebuilds the tiles whenever the page appears, the filter changes or a detail page or the
 * recorder sends its message; it also clears the selection, which through the base class's setter
 * refreshes the buttons. An upload fills the _uploads queue and records its size, then PerformSync
 * subscribes to the util service's events and hands it the queue. The progress, success and
 * failure handlers share that queue, which the service shrinks as each item finishes, and
 * UploadFinished unsubscribes them before the list is reloaded.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Ninject;
using JalraTo.Models;
using Meldaro.Api.Responses;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// The learner's evidence gallery: photos, videos, audio and files to filter, add, open and upload.
    /// A short press on a tile opens its details, a long press selects it; with tiles selected the
    /// upload button sends those, otherwise all the learner's evidence waiting to upload.
    /// </summary>
    public class EvidenceGalleryViewModel : EvidenceMenu
    {
        /// <summary>
        /// Each read of these properties builds a new Command; the photo, video and audio buttons
        /// narrow the list, while the file button shows every kind.
        /// </summary>
        public ICommand PhotoButtonCommand => new Command(() => ShowFilter(EvidenceFilterSelected.PhotoSelected));
        public ICommand VideoButtonCommand => new Command(() => ShowFilter(EvidenceFilterSelected.VideoSelected));
        public ICommand AudioButtonCommand => new Command(() => ShowFilter(EvidenceFilterSelected.AudioSelected));
        public ICommand FileButtonCommand => new Command(() => ShowFilter(EvidenceFilterSelected.AllSelected));
        public ICommand AddEvidenceButtonCommand => new Command(OnAddEvidenceButtonCommand);
        public ICommand SyncAllEvidenceButtonCommand => new Command(OnSyncAllEvidenceButtonCommand);
        public ICommand ClearSelectedButtonCommand => new Command(OnClearSelectedButtonCommand);
        public ICommand CancelUploadButtonCommand => new Command(OnCancelUploadButtonCommand);

        /// <summary>
        /// Both services are resolved from the app's Ninject container when the view model is
        /// constructed.
        /// </summary>
        private readonly IEvidenceUtilService _evidenceUtilService = App.Container.Get<IEvidenceUtilService>();
        private readonly IEvidenceApiService _evidenceApiService = App.Container.Get<IEvidenceApiService>();

        /// <summary>
        /// The upload queue: the util service takes each item off it as the item is done.
        /// </summary>
        private List<Evidence> _uploads;
        /// <summary>
        /// The queue's starting size, kept because _uploads shrinks during the upload and progress
        /// must be measured against the original count.
        /// </summary>
        private int _uploadCount;

        private string _pageTitle;
        public string PageTitle { get => _pageTitle; set => SetProperty(ref _pageTitle, value); }

        private Color _textColourPhoto;
        public Color TextColourPhoto { get => _textColourPhoto; set => SetProperty(ref _textColourPhoto, value); }

        private Color _textColourVideo;
        public Color TextColourVideo { get => _textColourVideo; set => SetProperty(ref _textColourVideo, value); }

        private Color _textColourAudio;
        public Color TextColourAudio { get => _textColourAudio; set => SetProperty(ref _textColourAudio, value); }

        private Color _textColourAll;
        public Color TextColourAll { get => _textColourAll; set => SetProperty(ref _textColourAll, value); }

        private bool _syncAllVisible;
        public bool SyncAllVisible { get => _syncAllVisible; set => SetProperty(ref _syncAllVisible, value); }

        private bool _syncVisible;
        public bool SyncVisible { get => _syncVisible; set => SetProperty(ref _syncVisible, value); }

        private bool _addVisible;
        public bool AddVisible { get => _addVisible; set => SetProperty(ref _addVisible, value); }

        private bool _clearSelectedVisible;
        public bool ClearSelectedVisible { get => _clearSelectedVisible; set => SetProperty(ref _clearSelectedVisible, value); }

        public bool AssessorTabBar { get; }

        public bool LearnerTabBar { get; }

        private double _progress;
        public double Progress { get => _progress; set => SetProperty(ref _progress, value); }

        private string _progressString;
        public string ProgressString { get => _progressString; set => SetProperty(ref _progressString, value); }

        public EvidenceGalleryViewModel()
        {
            PageTitle = "Evidence";
            Filter = EvidenceFilterSelected.AllSelected;
            // The two tab bar flags are always opposites, so exactly one tab bar is shown.
            AssessorTabBar = _appStateHolder.IsAssessorLoggedIn();
            LearnerTabBar = !AssessorTabBar;

            // New recordings, and the detail pages as they close or delete their evidence.
            MessagingCenter.Subscribe<AudioRecorderViewModel, Evidence>(this, "ReloadEvidence", OnReloadEvidence);
            // Trashed and closed detail pages share one handler because both cases only need the
            // list read again.
            MessagingCenter.Subscribe<EvidencePhotoDetailsViewModel, Evidence>(this, "ReloadEvidence", OnReloadEvidence);
            MessagingCenter.Subscribe<EvidenceVideoDetailsViewModel, Evidence>(this, "ReloadEvidence", OnReloadEvidence);
            MessagingCenter.Subscribe<EvidenceAudioDetailsViewModel, Evidence>(this, "ReloadEvidence", OnReloadEvidence);
            MessagingCenter.Subscribe<EvidenceFileDetailsViewModel, Evidence>(this, "ReloadEvidence", OnReloadEvidence);
            MessagingCenter.Subscribe<EvidencePhotoDetailsViewModel, Evidence>(this, "EvidenceTrashed", OnReloadEvidence);
            MessagingCenter.Subscribe<EvidenceVideoDetailsViewModel, Evidence>(this, "EvidenceTrashed", OnReloadEvidence);
            MessagingCenter.Subscribe<EvidenceAudioDetailsViewModel, Evidence>(this, "EvidenceTrashed", OnReloadEvidence);
            MessagingCenter.Subscribe<EvidenceFileDetailsViewModel, Evidence>(this, "EvidenceTrashed", OnReloadEvidence);
        }

        /// <summary>
        /// The page shows again after a detail page, the recorder or the learner picker, so the
        /// list is read again: an evidence may have been renamed, uploaded or moved.
        /// </summary>
        public new void OnAppearing()
        {
            // `new` hides the base OnAppearing, so this body runs only when the call is made
            // through this type.
            _appStateHolder.EvidenceViewActive = EvidenceViewActive.EvidenceGalleryAttachment;
            SelectFilter();
        }

        private void OnReloadEvidence(object sender, Evidence evidence)
        {
            // The detail pages and the recorder send this when they finish, so the busy flag on
            // the shared app state is cleared here.
            _appStateHolder.Busy = false;
            SelectFilter();
        }

        private void ShowFilter(EvidenceFilterSelected filter)
        {
            Filter = filter;
            SelectFilter();
        }

        /// <summary>
        /// Lists the learner's evidence of the chosen kind; "All" is every kind.
        /// </summary>
        public override void SelectFilter()
        {
            // Any filter other than photo, video or audio maps to MimeCategory.Unknown, which is
            // the category passed for the "All" view.
            var category = Filter == EvidenceFilterSelected.PhotoSelected ? MimeCategory.Picture
                : Filter == EvidenceFilterSelected.VideoSelected ? MimeCategory.Movie
                : Filter == EvidenceFilterSelected.AudioSelected ? MimeCategory.Audio
                : MimeCategory.Unknown;
            TextColourPhoto = Filter == EvidenceFilterSelected.PhotoSelected ? Color.Blue : Color.Black;
            TextColourVideo = Filter == EvidenceFilterSelected.VideoSelected ? Color.Blue : Color.Black;
            TextColourAudio = Filter == EvidenceFilterSelected.AudioSelected ? Color.Blue : Color.Black;
            TextColourAll = Filter == EvidenceFilterSelected.AllSelected ? Color.Blue : Color.Black;

            // Evidences and EvidencesUI are replaced together, so each tile corresponds to one
            // entry of the fresh list.
            Evidences = _evidenceDataService.GetFilteredEvidenceForUser(category);
            EvidencesUI = new ObservableCollection<EvidenceGallery>(Evidences.Select(evidence =>
            {
                var tile = EvidenceGallery.Tile(evidence, _utilityService);
                // A short press sets SelectedEvidence, and the base setter opens the details only
                // when the value changes to non-null.
                tile.ShortPressCommand = new Command(() => SelectedEvidence = tile.Evidence);
                // The long press captures this tile, so toggling changes only the tile that was
                // pressed.
                tile.LongPressCommand = new Command(() => ToggleSelected(tile));
                return tile;
            }));
            // Resetting to null lets the same tile open again after returning from its detail
            // page, because the setter ignores an unchanged value.
            SelectedEvidence = null;
            // Assigning a new list goes through the base setter, which calls UpdateButtons and
            // restores the no-selection buttons.
            SelectedEvidences = new List<object>();
        }

        private void ToggleSelected(EvidenceGallery tile)
        {
            tile.Selected = !tile.Selected;
            // The selection is rebuilt from every tile still marked, in gallery order, and the
            // setter refreshes the buttons; with no tiles marked the list is empty, not null.
            SelectedEvidences = EvidencesUI.Where(item => item.Selected).Cast<object>().ToList();
        }

        private void OnClearSelectedButtonCommand()
        {
            foreach (var tile in EvidencesUI)
            {
                // Only the flags are reset; the tiles stay, so the gallery does not need to be
                // reloaded.
                tile.Selected = false;
            }
            SelectedEvidences = new List<object>();
        }

        public override void UpdateButtons()
        {
            // A null or empty selection counts as not selecting: upload-all and add are shown, and
            // upload-selected and clear are hidden.
            var selecting = SelectedEvidences != null && SelectedEvidences.Count > 0;
            SyncAllVisible = !selecting;
            AddVisible = !selecting;
            SyncVisible = selecting;
            ClearSelectedVisible = selecting;
        }

        /// <summary>
        /// Opens the tapped evidence's page for its kind, which reads it from the app state.
        /// </summary>
        public override async void GoToEvidenceDetailsIfAvailable()
        {
            // The detail page reads the evidence from the app state, so it has to be stored before
            // navigating.
            _appStateHolder.SelectedEvidence = SelectedEvidence;
            switch (SelectedEvidence.MimeCategory)
            {
                case MimeCategory.Picture:
                    await _navigationService.NavigateToAsync<EvidencePhotoDetailsViewModel>(this);
                    break;
                case MimeCategory.Movie:
                    await _navigationService.NavigateToAsync<EvidenceVideoDetailsViewModel>(this);
                    break;
                case MimeCategory.Audio:
                    await _navigationService.NavigateToAsync<EvidenceAudioDetailsViewModel>(this);
                    break;
                // Unknown and any other category open the generic file page.
                default:
                    await _navigationService.NavigateToAsync<EvidenceFileDetailsViewModel>(this);
                    break;
            }
        }

        public override void OnAddEvidenceButtonCommand()
        {
            CreateEvidence();
        }

        /// <summary>
        /// A photo, video or file made here needs no link: the gallery lists it.
        /// </summary>
        public override void UpdateLink(Evidence evidence)
        {
            // A reload puts the new evidence into the tiles under the current filter.
            SelectFilter();
        }

        /// <summary>
        /// Evidence already on the server or deleted is not sent again.
        /// </summary>
        private async void OnSyncAllEvidenceButtonCommand()
        {
            // With a selection, only evidence with ID 0 is queued; for example, three selected
            // tiles, one already with a server ID, queue two. With no selection, the data service
            // supplies the selected user's list.
            _uploads = SelectedEvidences != null && SelectedEvidences.Count > 0
                ? SelectedEvidences.Cast<EvidenceGallery>().Select(item => item.Evidence).Where(evidence => evidence.ID == 0).ToList()
                : _evidenceDataService.GetEvidenceToUploadForUser(_appStateHolder.SelectedUser.ID);
            if (_uploads.Count == 0)
            {
                await MainPage.DisplayAlert("Upload to Eportfolio", "There is no evidence to upload", "OK");
                return;
            }
            // The count is fixed here, before anything is removed from the queue, because every
            // later progress value is a fraction of it.
            _uploadCount = _uploads.Count;
            // Progress starts at zero so a previous upload's value does not show.
            Progress = 0;
            ProgressString = "0%";
            RenewSessionTokenFirst();
        }

        public override void PerformSync()
        {
            // These handlers are subscribed for each upload and removed in UploadFinished;
            // otherwise the next upload would add them again and every event would be handled
            // twice.
            _evidenceUtilService.OnUtilUserSyncSuccess += OnUploadSuccess;
            _evidenceUtilService.OnUtilUserSyncError += OnUploadFailed;
            _evidenceUtilService.OnUtilUserSyncProgress += OnUploadProgress;
            _evidenceUtilService.UploadUserEvidences(_uploads);
        }

        private void OnUploadSuccess(object sender, System.EventArgs e)
        {
            UploadFinished();
        }

        /// <summary>
        /// Raised when the queue ends on a failed evidence; earlier failures do not raise it.
        /// </summary>
        private void OnUploadFailed(object sender, ErrorEventArgs e)
        {
            // Only when the failure empties the queue is the upload over; while items remain, the
            // service carries on with the next one.
            if (_uploads.Count == 0)
            {
                UploadFinished();
            }
        }

        private void UploadFinished()
        {
            // Removing the handlers first means no progress callback from this upload can update
            // the bar after the reload.
            _evidenceUtilService.OnUtilUserSyncSuccess -= OnUploadSuccess;
            _evidenceUtilService.OnUtilUserSyncError -= OnUploadFailed;
            _evidenceUtilService.OnUtilUserSyncProgress -= OnUploadProgress;
            // Bound properties and the alert are updated on the main thread, so work is queued
            // there rather than done from the service's callback thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                Busy = false;
                SelectFilter();
                _errorUtilService.DisplayAlert(MainPage);
            });
        }

        /// <summary>
        /// The progress of the whole upload, from the share of the current evidence that is sent.
        /// </summary>
        private void OnUploadProgress(object sender, int progress)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The finished items plus the current item's share, over the total; for example,
                // with 4 queued, 2 remaining and progress 50, (4 − 2 + 0.5) / 4 = 0.625, so the
                // bar reads 62%. Math.Min caps a single item's share at 1.
                var done = (_uploadCount - _uploads.Count + System.Math.Min(progress, 100) / 100.0) / _uploadCount;
                Progress = done;
                ProgressString = (int)(done * 100) + "%";
            });
        }

        /// <summary>
        /// Stops the evidence being sent and drops the ones waiting after it.
        /// </summary>
        private void OnCancelUploadButtonCommand()
        {
            // The first item is the one being sent, because the service removes each item as it
            // finishes, so it stays and is ended by CancelUpload; for example, 5 remaining become
            // 1.
            if (_uploads != null && _uploads.Count > 1)
            {
                _uploads.RemoveRange(1, _uploads.Count - 1);
            }
            _evidenceApiService.CancelUpload();
            // Busy is cleared at once so the page is usable again without waiting for the
            // service's final event.
            Busy = false;
        }
    }
}
