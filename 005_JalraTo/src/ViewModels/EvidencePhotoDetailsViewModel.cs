/*
 * Backs a page that shows one evidence item and acts on it. OnAppearing loads the item from the
 * shared app state and derives the displayed date, size in MB, size colour against the
 * organisation's upload limit, and the IsOnline and CanUpload flags. Commands and the burger
 * action sheet then upload, retitle, delete, share or move the item to a learner, and each of
 * these reads SelectedEvidence and saves changes back through the evidence data service. Upload
 * events are attached in PerformSync and detached again when the upload succeeds or fails.
 * OnAppearing must run before any action, because the actions dereference SelectedEvidence.
 */
using Ninject;

using JalraTo.Models;
using JalraTo.Services.Interfaces;
using JalraTo.Utility;
using JalraTo.Views;

using Meldaro.Api.Responses;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace JalraTo.ViewModels
    {
        public class EvidencePhotoDetailsViewModel : BaseViewModel
        {
            public const string EvidenceSelectedMessage = "EvidenceSelected";


            #region MVVM Properties
            /// <summary>
            /// Each read of a command property builds a new Command. A binding that reads the
            /// property once keeps that instance, which is enough here because the commands hold no
            /// state of their own.
            /// </summary>
            public ICommand BackButtonCommand
        {
            get
            {
                return new Command((obj) => OnBackButtonCommand(obj));
            }
        }


        public ICommand ShareButtonCommand
        {
            get
            {
                return new Command(OnShareButtonClicked);
            }
        }

        public ICommand EditButtonCommand
        {
            get
            {
                return new Command(OnEditButtonClicked);
            }
        }

        public ICommand UploadButtonCommand
        {
            get
            {
                return new Command(OnUploadButtonClicked);
            }
        }

        public ICommand TrashButtonCommand
        {
            get
            {
                return new Command(OnTrashButtonClicked);
            }
        }

        public ICommand CancelUploadButtonCommand
        {
            get
            {
                return new Command(OnCancelUploadButtonCommand);
            }
        }

        public ICommand BurgerMenuButtonCommand
        {
            get
            {
                return new Command(OnBurgerMenuButtonCommand);
            }
        }

        /// <summary>
        /// The utility service comes from the Xamarin DependencyService, while the evidence and
        /// organisation services come from the Ninject container. All are resolved when the view
        /// model is constructed.
        /// </summary>
        private readonly IUtilityService _utilityService = DependencyService.Get<IUtilityService>();
        private readonly IEvidenceDataService _evidenceDataService = App.Container.Get<IEvidenceDataService>();
        private readonly IEvidenceApiService _evidenceApiService = App.Container.Get<IEvidenceApiService>();
        private readonly IOrganisationUtilService _organisationUtilService = App.Container.Get<IOrganisationUtilService>();


        public Image DetailImage;

        private Brush _stroke;
        public Brush Stroke
        {
            get { return _stroke; }
            set
            {
                SetProperty(ref _stroke, value, nameof(Stroke));
            }
        }
        private Point _startPoint;
        public Point StartPoint
        {
            get { return _startPoint; }
            set
            {
                SetProperty(ref _startPoint, value, nameof(StartPoint));
            }
        }
        private Point _endPoint;
        public Point EndPoint
        {
            get { return _endPoint; }
            set
            {
                SetProperty(ref _endPoint, value, nameof(EndPoint));
            }
        }

        public int X { get; set; }
        public int Y { get; set; }

        /// <summary>
        /// Public field rather than a property, so changing it raises no change notification.
        /// </summary>
        public bool RepeatTimer = false;

        private Path _arcPath;
        public Path ArcPath
        {
            get
            {
                return _arcPath;
            }
            set
            {
                SetProperty(ref _arcPath, value, nameof(ArcPath));
            }
        }

        private string _progressString;
        /// <summary>
        /// Progress and ProgressString are set together, so the numeric bar and its label always
        /// show the same upload percentage.
        /// </summary>
        public string ProgressString
        {
            get
            { return _progressString; }

            set
            {
                if (_progressString != value)
                {
                    _progressString = value;
                    OnPropertyChanged(nameof(ProgressString));
                }
            }
        }

        private float _progress;
        public float Progress
        {
            get { return _progress; }
            set
            {
                if (_progress != value)
                {
                    _progress = value;
                    OnPropertyChanged(nameof(Progress));
                }
            }
        }

        private bool _isOnline;

        /// <summary>
        /// True once the evidence has a server ID above zero, meaning it has already been uploaded.
        /// The burger menu uses this to drop the upload and share entries.
        /// </summary>
        public bool IsOnline
        {
            get { return _isOnline; }
            set
            {
                if (_isOnline != value)
                {
                    _isOnline = value;
                    OnPropertyChanged(nameof(IsOnline));
                }
            }
        }

        private bool _canUpload;

        /// <summary>
        /// Set by OnAppearing only when the item is not yet uploaded and the device has internet.
        /// The upload callbacks reset it to the inverse of IsOnline without checking connectivity
        /// again.
        /// </summary>
        public bool CanUpload
        {
            get { return _canUpload; }
            set
            {
                if (_canUpload != value)
                {
                    _canUpload = value;
                    OnPropertyChanged(nameof(CanUpload));
                }
            }
        }

        private string _selectedSource;
        public string SelectedSource
        {
            // While SelectedEvidence is set, each read recomputes the value from its FullPath, so
            // a value given through the setter is overwritten on the next read.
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
        public ImageSource SelectedImageSource
        {
            // Each read reloads the image from disk through the utility service while
            // SelectedEvidence is set. The backing field only keeps the last result, or a set
            // value when there is no evidence.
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

        public Evidence SelectedEvidence
        {
            get
            {
                return _selectedEvidence;
            }

            set
            {
                _selectedEvidence = value;
                OnPropertyChanged(nameof(SelectedEvidence));
            }
        }

        private string _evidenceSize;
        public string EvidenceSize
        {
            get
            {
                return _evidenceSize;
            }

            set
            {
                _evidenceSize = value;
                OnPropertyChanged(nameof(EvidenceSize));
            }
        }

        private string _evidenceCreatedOn;
        public string EvidenceCreatedOn
        {
            get
            { return _evidenceCreatedOn; }

            set
            {
                if (_evidenceCreatedOn != value)
                {
                    _evidenceCreatedOn = value;
                    OnPropertyChanged(nameof(EvidenceCreatedOn));
                }
            }
        }

        private Evidence _selectedEvidence;

        private Color _sizeColour;
        /// <summary>
        /// Red when the evidence size is above the organisation's upload limit, black otherwise.
        /// The constructor sets black and OnAppearing recalculates it.
        /// </summary>
        public Color SizeColour
        {
            get
            { return _sizeColour; }

            set
            {
                if (_sizeColour != value)
                {
                    _sizeColour = value;
                    OnPropertyChanged(nameof(SizeColour));
                }
            }
        }


        #endregion

        /// <summary>
        /// Starts the label at "0%", because 0 * 100 formats as 0. It also registers for Evidence
        /// messages so that another component can push the selected item in through
        /// OnEvidenceReceived.
        /// </summary>
        public EvidencePhotoDetailsViewModel()
        {
            Progress = 0;
            ProgressString = string.Format("{0}%", (Progress * 100));

            Messenger.Default.Register<Evidence>(this, OnEvidenceReceived);

            DetailImage = new Image
            {
                BackgroundColor = Color.Red,
                WidthRequest = 80,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand

            };

            SizeColour = Color.Black;
        }

        public void OnEvidenceReceived(Evidence evidence)
        {
            SelectedEvidence = evidence;
        }

        /// <summary>
        /// Deletes only after the user confirms. It navigates back first and then publishes
        /// EvidenceTrashed with the removed item so that listeners can refresh.
        /// </summary>
        private async void ShowAlert()
        {
            bool answer = await MainPage.DisplayAlert("Deleting", "Are you sure you want to delete this file from this device", "Delete", "Cancel");

            if (answer)
            {
                _evidenceDataService.Trash(SelectedEvidence);
                await _navigationService.GoBackAsync();
                MessagingCenter.Send(this, "EvidenceTrashed", SelectedEvidence);
            }
        }

        private async void OnBurgerMenuButtonCommand(object obj)
        {
            string[] actions;
            // Move To Learner is offered only to an Assessor or Administrator who owns this
            // evidence. In either branch, an item that is already uploaded (IsOnline) loses the
            // Upload and Share options.
            if ((_appStateHolder.LoggedInUser.Role == RoleType.Assessor
                    || _appStateHolder.LoggedInUser.Role == RoleType.Administrator) && _appStateHolder.LoggedInUser.ID == SelectedEvidence.UserID)
            {
                if (IsOnline)
                {
                    actions = new string[] { "Move To Learner", "Edit title", "Delete from this app" };
                }
                else
                {
                    actions = new string[] { "Move To Learner", "Upload to Eportfolio", "Edit title", "Delete from this app", "Share" };
                }
            }
            else
            {
                if (IsOnline)
                {
                    actions = new string[] { "Edit title", "Delete from this app" };
                }
                else
                {
                    actions = new string[] { "Upload to Eportfolio", "Edit title", "Delete from this app", "Share" };
                }
            }

            // The sheet returns the chosen label, or "Cancel". Cancel falls through to the default
            // case and does nothing, so each label in the arrays must match a case string exactly.
            var action = await MainPage.DisplayActionSheet("", "Cancel", null, actions);


            switch (action)
            {
                case "Move To Learner":
                    MoveToLearner();
                    break;
                case "Upload to Eportfolio":
                    // These handlers are queued on the main thread because they show alerts or
                    // prompts, and the sheet's continuation is not guaranteed to run on the UI
                    // thread.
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
                    Device.BeginInvokeOnMainThread(ShareFile);
                    break;
                case "Delete from this app":
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        OnTrashButtonClicked(null);
                    });
                    break;
                default:
                    break;
            }
        }

        private void OnTrashButtonClicked(object obj)
        {
            // The confirmation dialog is UI work, so it is queued on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                ShowAlert();
            });
        }

        private async void OnUploadButtonClicked(object obj)
        {
            // With no internet, NoInternetAvailable handles the feedback. With internet, an item
            // over the organisation limit is stopped with an alert before any network work starts.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                if (SelectedEvidence.Size > _organisationUtilService.GetMaxUploadMB())
                {
                    await MainPage.DisplayAlert("Evidence upload limit", "The evidence size is above your organisations limit", "Okay");
                    return;
                }
                // Only evidence that has never been uploaded (ID 0) starts an upload. In that case
                // Busy is raised before the session token is renewed. An item with a server ID
                // does nothing here.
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

        private void OnCancelUploadButtonCommand()
        {
            // Busy is cleared right away rather than waiting for an error callback from the
            // cancelled upload.
            _evidenceApiService.CancelUpload();
            Busy = false;
        }

        public override async void PerformSync()
        {
            // Handlers are attached before the sync is awaited so that early progress or result
            // events are not missed. They are removed in OnUploadSuccess and OnUploadFailed, which
            // keeps them from building up across several uploads.
            _evidenceApiService.OnSyncSuccess += OnUploadSuccess;
            _evidenceApiService.OnSyncError += OnUploadFailed;
            _evidenceApiService.OnSyncProgress += OnUploadProgress;

            await _evidenceApiService.SyncUserEvidence(SelectedEvidence);
        }

        private void OnUploadSuccess(object sender, Evidence evidence)
        {


            // The server-assigned ID is copied onto the local item and saved, so the item now
            // counts as uploaded. For example, an ID of 42 makes IsOnline true and CanUpload
            // false.
            Device.BeginInvokeOnMainThread(() =>
            {
                Busy = false;

                SelectedEvidence.ID = evidence.ID;
                _evidenceDataService.InsertUpdateEvidence(SelectedEvidence);

                IsOnline = SelectedEvidence.ID > 0;
                CanUpload = !IsOnline;

            });



            // Detaching happens at once on the event's thread, without waiting for the queued UI
            // update, so later events from the service no longer reach this view model.
            _evidenceApiService.OnSyncSuccess -= OnUploadSuccess;
            _evidenceApiService.OnSyncError -= OnUploadFailed;
            _evidenceApiService.OnSyncProgress -= OnUploadProgress;
        }

        private void OnUploadFailed(object sender, ErrorEventArgs e)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>
            {
                { "message", e.Message }
            };
            properties.Add("statusCode", e.HttpStatusCode.ToString());

            // Busy is cleared and an alert built from the error's message and body is shown. The
            // flags are recalculated from the still-local ID, so an item that was never uploaded
            // stays uploadable.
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
        /// Receives a whole percentage and scales it to the 0–1 range for the progress bar. For
        /// example, 45 gives Progress 0.45 and the label "45%". Negative values are ignored, so the
        /// last valid progress stays on screen.
        /// </summary>
        private void OnUploadProgress(object sender, int progress)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (progress >= 0)
                {
                    Progress = (float)progress / 100;
                    ProgressString = progress + "%";

                }
            });
        }

        private async void OnUploadFailedAlert(ErrorEventArgs e)
        {
            await MainPage.DisplayAlert(e.Message, e.Body, "OK", "Cancel");
        }

        private void OnEditButtonClicked(object obj)
        {
            ShowEditEvidenceAlert();
        }

        private async void ShowEditEvidenceAlert()
        {
            // evidenceToSave refers to the same object as SelectedEvidence, so changing its
            // Description changes the selected item directly.
            Evidence evidenceToSave = SelectedEvidence;

            string InitialText = evidenceToSave.Description;

            string text = await MainPage.DisplayPromptAsync("Edit Description", "Give this file a new description.", "Save", "Cancel",
                initialValue: InitialText, placeholder:"Description", maxLength: 255, keyboard: Keyboard.Text);

            // The prompt returns null when the user cancels. The original description is then put
            // back, and the item is still saved with that unchanged text.
            if (text == null) 
            {
                text = InitialText;
            }

            evidenceToSave.Description = text;
            SelectedEvidence = evidenceToSave;
            _evidenceDataService.InsertUpdateEvidence(SelectedEvidence);
        }

        private void OnShareButtonClicked(object obj)
        {

        }

        private void OnBackButtonCommand(object obj)
        {
            Console.WriteLine("EvidencePhotoDetailsDetailsVM - OnBackButtonCommand - Send ReloadEvidenceMessage");
            // Publishes ReloadEvidence with the current item before navigating back, so the
            // previous page can refresh. The shared app state is also marked busy while it does
            // so.
            MessagingCenter.Send(this, "ReloadEvidence", SelectedEvidence);
            _appStateHolder.Busy = true;
            _navigationService.GoBackAsync();
        }

        public void OnAppearing()
        {
            Progress = 0;
            ProgressString = Progress + "%";
            // The item is taken from the shared app state every time the page appears, which
            // replaces anything received earlier through OnEvidenceReceived.
            SelectedEvidence = _appStateHolder.SelectedEvidence;

 

            // An image is loaded only for picture evidence. Other types leave SelectedImageSource
            // as it was.
            if (SelectedEvidence.MimeCategory == MimeCategory.Picture)
            {
                SelectedImageSource = _utilityService.RetrieveImageFromLocation(SelectedEvidence.Path, SelectedEvidence.FileName);

            }

            // CreatedOn is converted to local time and formatted with British culture as the day,
            // an abbreviated month name and a four-digit year.
            DateTime date = (DateTime)SelectedEvidence.CreatedOn;
            date = date.ToLocalTime();
            EvidenceCreatedOn = date.ToString("d MMM yyyy", CultureInfo.CreateSpecificCulture("en-GB"));
            // The size is divided by 1048576 (1024 * 1024) to get megabytes. For example, 5242880
            // shows as "5 MB".
            EvidenceSize = (SelectedEvidence.Size / 1048576) + " MB";



            // An item not yet uploaded can be uploaded only when internet access is available at
            // the moment the page appears. This value is not refreshed when connectivity changes.
            IsOnline = SelectedEvidence.ID > 0;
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

        }

        public void OnDisappearing()
        {

        }

        private async void MoveToLearner()
        {
            // Both picker replies are subscribed to before the modal opens so that neither reply
            // is missed. Whichever handler fires removes both subscriptions, so the pair never
            // outlives one selection.
            MessagingCenter.Subscribe<AssessorLearnerPickerViewModel>(this, "LearnerPicker_Cancelled", sender =>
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

            // Reassigns ownership to the chosen learner and saves only to the local store. The
            // page then closes, since the item no longer belongs to the current user's list.
            SelectedEvidence.UserID = user.ID;
            _evidenceDataService.InsertUpdateEvidence(SelectedEvidence);
            await MainPage.DisplayAlert("Moved evidence", "We have moved the selected evidence to the selected learner.", "Okay");
            await _navigationService.GoBackAsync();

        }

        /// <summary>
        /// Cancelling only drops the subscriptions and leaves the evidence unchanged.
        /// </summary>
        private void LearnerSelectionCancelled()
        {
            MessagingCenter.Unsubscribe<AssessorLearnerPickerViewModel>(this, "LearnerPicker_Cancelled");
            MessagingCenter.Unsubscribe<AssessorLearnerPickerViewModel, User>(this, "LearnerPicker_Selected");
        }

        /// <summary>
        /// The file shared is the evidence's own file; Path alone is its folder.
        /// </summary>
        private async void ShareFile()
        {
            var request = new ShareFileRequest()
            {
                Title = "Share File",
                File = new ShareFile(SelectedEvidence.FullPath)
            };
            // Opens the platform share sheet for the file and waits until the request returns.
            await Share.RequestAsync(request);
        }
    }
    }
