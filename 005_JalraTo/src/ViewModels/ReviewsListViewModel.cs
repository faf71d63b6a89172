/*
 * Drives a review list screen with three tabs (scheduled, started and sync-ready), each loaded
 * from the review util service for the logged-in and selected user. Each tab command sets the tab
 * flags, reloads ReviewsList and calls UpdateListUi, which rebuilds the ReviewUI rows on the main
 * thread, restyles the view's tab buttons and decides which of the sync, sync-all, delete and
 * create buttons show. Selection changes adjust the same flags. Creating a review passes through a
 * review-type check, an action sheet, an optional learner picker and template picker answered
 * through MessagingCenter, then navigation. Uploading subscribes to the util service's sync
 * events, starts the sync, and on success or error unsubscribes, reports the result and reloads
 * the list.
 */
using Google.Authenticator;
using Ninject;
using Meldaro.Api.Responses;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using JalraTo.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using System.Windows.Input;
using Xamarin.Forms;
namespace JalraTo.ViewModels
{
    public class ReviewsListViewModel : BaseViewModel
    {
        /// <summary>
        /// These are field initializers, so they are resolved before the constructor body runs
        /// UpdateUI, which already needs the util service.
        /// </summary>
        private readonly IReviewUtilService _reviewUtilService = App.Container.Get<IReviewUtilService>();
        private readonly IReviewDataService _reviewDataService = App.Container.Get<IReviewDataService>();
        private readonly IVisitDataService _visitDataService = App.Container.Get<IVisitDataService>();
        private readonly ILearningAimDataService _learningAimDataService = App.Container.Get<ILearningAimDataService>();

        public ICommand ScheduledButtonCommand => new Command(OnScheduledPressedCommand);
        public ICommand PendingButtonCommand => new Command(OnPendingPressedCommand);
        public ICommand SyncReadyButtonCommand => new Command(OnSyncReadyPressedCommand);
        public ICommand CreateReviewButtonCommand => new Command(OnCreateReviewButtonCommand);
        public ICommand DeleteReviewButtonCommand => new Command(OnDeleteReviewButtonCommand);
        public ICommand LongPressButtonCommand => new Command<object>(OnLongPressButtonCommand);
        public ICommand SelectReviewButtonCommand => new Command<object>(OnSelectReviewButtonCommand);
        public ICommand SyncButtonCommand => new Command<object>(OnSyncButtonCommand);
        public ICommand SyncAllButtonCommand => new Command<object>(OnSyncAllButtonCommand);
        /// <summary>
        /// The view must assign these buttons before the main-thread callback queued by
        /// UpdateListUi runs, because that callback styles them with no null check. The constructor
        /// already queues one such callback.
        /// </summary>
        public Button AssessorPendingButton;
        public Button AssessorScheduledButton;
        public Button AssessorSyncReadyButton;
        public Button LearnerPendingButton;
        public Button LearnerSyncReadyButton;

        public double _progressValue;
        /// <summary>
        /// SyncUpProgressCallback sets this as a fraction, e.g. a progress of 45 gives 0.45.
        /// OnAppearing resets it to 0.
        /// </summary>
        public double ProgressValue { get => _progressValue; set { SetProperty(ref _progressValue, value); } }

        public string _progressLabel;
        public string ProgressLabel { get => _progressLabel; set { SetProperty(ref _progressLabel, value); } }

        /// <summary>
        /// Records whether the scheduled tab was chosen. It survives ScheduledSelected being
        /// cleared while reviews are selected, so the tab can be restored and reloaded afterwards.
        /// </summary>
        private bool RememberScheduledSelected;

        private bool _showAssessorMenu = false;
        public bool ShowAssessorMenu { get => _showAssessorMenu; set { SetProperty(ref _showAssessorMenu, value); } }
        private bool _showSyncButton = false;
        public bool ShowSyncButton { get => _showSyncButton; set { SetProperty(ref _showSyncButton, value); } }
        private bool _showDialogue = false;
        public bool ShowDialogue { get => _showDialogue; set { SetProperty(ref _showDialogue, value); } }
        private bool _showSyncDialogue = false;
        public bool ShowSyncDialogue { get => _showSyncDialogue; set { SetProperty(ref _showSyncDialogue, value); } }
        private bool _showSyncAllButton = false;
        public bool ShowSyncAllButton { get => _showSyncAllButton; set { SetProperty(ref _showSyncAllButton, value); } }
        private bool _showDeleteButton = false;
        public bool ShowDeleteButton { get => _showDeleteButton; set { SetProperty(ref _showDeleteButton, value); } }
        private bool _showCreateButton = false;
        public bool ShowCreateButton { get => _showCreateButton; set { SetProperty(ref _showCreateButton, value); } }

        private ObservableCollection<object> _selectedReviews;
        /// <summary>
        /// After ExecuteSelectionCommand this is the view's own selection collection, not a copy.
        /// Clear() on it therefore also empties the view's selection.
        /// </summary>
        public ObservableCollection<object> SelectedReviews { get => _selectedReviews; set { SetProperty(ref _selectedReviews, value); } }
        private bool _scheduledSelected = false;
        public bool ScheduledSelected { get => _scheduledSelected; set { SetProperty(ref _scheduledSelected, value); } }

        private bool _reviewsSelected = false;
        public bool ReviewsSelected { get => _reviewsSelected; set { SetProperty(ref _reviewsSelected, value); } }

        private bool _pendingSelected = false;
        public bool PendingSelected { get => _pendingSelected; set { SetProperty(ref _pendingSelected, value); } }

        private bool _syncReadySelected = false;
        public bool SyncReadySelected { get => _syncReadySelected; set { SetProperty(ref _syncReadySelected, value); } }

        private List<Review> _reviewsList;
        /// <summary>
        /// The setter raises no change notice, so a new list only reaches the screen through
        /// UpdateListUi.
        /// </summary>
        public List<Review> ReviewsList { get => _reviewsList; set { _reviewsList = value; } }

        private ObservableCollection<object> _reviewsUI;
        /// <summary>
        /// Created once in UpdateUI, then cleared and refilled in place. Bindings see the
        /// collection's own change events rather than a property change.
        /// </summary>
        public ObservableCollection<object> ReviewsUI { get => _reviewsUI; set { _reviewsUI = value; } }

        ~ReviewsListViewModel()
        {
        }

        public ReviewsListViewModel()
        {
            // Sets the starting flags and loads the first tab. Because this runs during
            // construction, the button fields must be set before the queued UI callback runs.
            UpdateUI();
        }

        public void ExecuteSelectionCommand(object obj)
        {
            if (obj != null)
            {
                // Any argument that is not an ObservableCollection<object> throws
                // InvalidCastException here. A null argument is ignored.
                var selection = (ObservableCollection<object>)obj;

                SelectedReviews = selection;

                this.ReviewsSelected = (selection.Count > 0);

                // In the sync-ready tab, selecting 2 reviews shows Sync and hides Sync All.
                // Clearing back to 0 reverses this, with no check that the list has any rows.
                if (this.SyncReadySelected)
                {
                    this.ShowSyncButton = this.ReviewsSelected;
                    this.ShowSyncAllButton = !this.ReviewsSelected;
                }
                // RememberScheduledSelected is included because an earlier non-empty selection has
                // already set ScheduledSelected to false while the scheduled tab is still showing.
                if (this.ScheduledSelected || this.RememberScheduledSelected || this.PendingSelected)
                {
                    this.ShowDeleteButton = this.ReviewsSelected;
                }

                // While anything is selected, ScheduledSelected stays false. If UpdateListUi runs
                // meanwhile, it neither highlights the scheduled tab nor shows the create button.
                // Clearing the selection restores the flag.
                if (this.ReviewsSelected)
                {
                    this.ScheduledSelected = false;
                }
                else
                {
                    this.ScheduledSelected = RememberScheduledSelected;
                }
            }
        }

        public ICommand SelectionChangedCommand => new Command<object>(ExecuteSelectionCommand);

        public async void OnSelectReviewButtonCommand(object obj)
        {
            // Taps on anything other than a ReviewUI with a non-null Review do nothing.
            if (obj is ReviewUI reviewUI)
            {
                if (reviewUI.Review is Review review)
                {
                    // The id goes into shared app state as well as the navigation argument.
                    // OnAppearing resets it to 0 on return.
                    _appStateHolder.ReviewMobileID = review.MobileID;

                    await _navigationService.NavigateToAsync<ReviewOverviewViewModel>(review.MobileID, this);
                }
            }
        }

        public void OnLongPressButtonCommand(object obj)
        {
        }

        public void OnSyncButtonCommand(object obj)
        {
            // The dialogue stays up until SyncCleanUp hides it on the success or error event.
            ShowSyncDialogue = true;
            UploadSelectedReview();
        }

        public void OnSyncAllButtonCommand(object obj)
        {
            ShowSyncDialogue = true;
            UploadAllReviews();
        }

        private void OnScheduledPressedCommand()
        {
            // The selection is cleared first so that no review from the previous tab stays
            // selected for delete or sync.
            SelectedReviews.Clear();
            this.ReviewsSelected = false;
            ScheduledSelected = true;
            PendingSelected = false;
            SyncReadySelected = false;

            // Always false here, because ScheduledSelected was just set. Only
            // OnScheduledPressedCommand leaves it true.
            RememberScheduledSelected = ScheduledSelected;

            ReviewsList = _reviewUtilService.GetAllScheduledReviews(_appStateHolder.LoggedInUser, _appStateHolder.SelectedUser);

            UpdateListUi();
        }

        private void OnPendingPressedCommand()
        {
            SelectedReviews.Clear();
            this.ReviewsSelected = false;
            ScheduledSelected = false;
            PendingSelected = true;
            SyncReadySelected = false;

            RememberScheduledSelected = ScheduledSelected;

            ReviewsList = _reviewUtilService.GetAllStartedReviews(_appStateHolder.LoggedInUser, _appStateHolder.SelectedUser);

            UpdateListUi();
        }

        private void OnSyncReadyPressedCommand()
        {
            SelectedReviews.Clear();
            this.ReviewsSelected = false;

            ScheduledSelected = false;
            PendingSelected = false;
            SyncReadySelected = true;

            RememberScheduledSelected = ScheduledSelected;

            ReviewsList = _reviewUtilService.GetAllSyncReadyReviews(_appStateHolder.LoggedInUser, _appStateHolder.SelectedUser);

            UpdateListUi();
        }


        /// <summary>
        /// The entries must match the case labels in OnCreateReviewButtonCommand character for
        /// character, or the choice is ignored.
        /// </summary>
        string[] _actionButtons = new string[] { "Create blank review", "Cancel" };
        private async void OnCreateReviewButtonCommand()
        {
            var reviewTypes = _reviewDataService.GetReviewTypesByOrganisationID(_appStateHolder.OrganisationID);
            // Both a null result and an empty list stop the flow with a prompt to sync.
            if (reviewTypes == null || reviewTypes.Count <= 0)
            {
                await MainPage.DisplayAlert("Sync Review Types", "Please do a sync and select review types.", "Okay");
                return;
            }

            // Clearing the picked learner makes OnCreateReview open the learner picker again for
            // assessors coming from the dashboard.
            _appStateHolder.SelectedLearnerFromPicker = null;

            string result = await MainPage.DisplayActionSheet(null, null, null, _actionButtons);

            // Any result that matches neither label falls through without action.
            switch (result)
            {
                case "Create blank review":
                    this.OnCreateReview();
                    break;
                case "Cancel":
                    break;
            }
        }

        private void RefreshListsFromDatabase()
        {
            // The scheduled check comes first and includes the remembered flag, so a tab with a
            // live selection still reloads its own list. If no flag is set, the current
            // ReviewsList is simply redrawn.
            if (this.ScheduledSelected || this.RememberScheduledSelected)
            {
                this.ReviewsList = this._reviewUtilService.GetAllScheduledReviews(_appStateHolder.LoggedInUser, _appStateHolder.SelectedUser);
            }
            else if (this.PendingSelected)
            {
                this.ReviewsList = this._reviewUtilService.GetAllStartedReviews(_appStateHolder.LoggedInUser, _appStateHolder.SelectedUser);
            }
            else if (this.SyncReadySelected)
            {
                this.ReviewsList = this._reviewUtilService.GetAllSyncReadyReviews(_appStateHolder.LoggedInUser, _appStateHolder.SelectedUser);
            }
            UpdateListUi();
        }

        private async void OnDeleteReviewButtonCommand()
        {
            // The second button ("Cancel") returns false, so only "DELETE" continues.
            bool answer = await this.MainPage.DisplayAlert("Are you sure !!", "Are you sure you wish to delete the selected reviews. They may not have been uploaded", "DELETE", "Cancel");
            if (!answer)
            {
                return;
            }

            var list = new List<Review>();
            // Each item is cast explicitly to ReviewUI, and each deletion is logged through the
            // error util service before the batch delete.
            foreach (ReviewUI reviewUi in SelectedReviews)
            {
                list.Add(reviewUi.Review);
                _errorUtilService.AddErrorMessage("User deleted review", $"Review: {reviewUi.MobileID}");
            }

            this._reviewDataService.DeleteReviews(list);

            // A fresh collection replaces the one shared with the view. The scheduled flag is
            // restored from memory before the reload picks which list to fetch.
            Device.BeginInvokeOnMainThread(() =>
            {
                SelectedReviews = new ObservableCollection<object>();
                this.ReviewsSelected = false;
                this.ScheduledSelected = RememberScheduledSelected;
                this.RefreshListsFromDatabase();
            });
        }

        /// <summary>
        /// Both handlers are subscribed before the modal opens, so a reply from the picker cannot
        /// arrive unheard.
        /// </summary>
        private async Task SelectLearnerFirst()
        {
            Xamarin.Forms.MessagingCenter.Subscribe<AssessorLearnerPickerViewModel>(this, "LearnerPicker_Cancelled", (sender) =>
            {
                this.LearnerSelectionCancelled();
            });

            Xamarin.Forms.MessagingCenter.Subscribe<AssessorLearnerPickerViewModel, User>(this, "LearnerPicker_Selected", (sender, user) =>
            {
                this.LearnerSelectionCompleted(user);
            });

            await this.MainPage.Navigation.PushModalAsync(new AssessorLearnerPickerView());
        }

        private async void LearnerSelectionCompleted(User user)
        {
            // Both messages are unsubscribed on either outcome. Only the first reply acts, and the
            // next SelectLearnerFirst starts from no subscriptions.
            Xamarin.Forms.MessagingCenter.Unsubscribe<AssessorLearnerPickerViewModel>(this, "LearnerPicker_Cancelled");
            Xamarin.Forms.MessagingCenter.Unsubscribe<AssessorLearnerPickerViewModel, User>(this, "LearnerPicker_Selected");

            _appStateHolder.SelectedLearnerFromPicker = user;

            // UseAssessmentTemplate is set by OnCreateReview (false) or
            // OnCreateReviewFromTemplate (true) before the picker opens, so it selects the path
            // taken after the learner is chosen.
            if (_appStateHolder.UseAssessmentTemplate)
            {
                await SelectReviewTemplateFirst();
            }
            else
            {
                CreateReview();
            }
        }

        /// <summary>
        /// Cancelling leaves no learner picked, so no review is created.
        /// </summary>
        private void LearnerSelectionCancelled()
        {
            Xamarin.Forms.MessagingCenter.Unsubscribe<AssessorLearnerPickerViewModel>(this, "LearnerPicker_Cancelled");
            Xamarin.Forms.MessagingCenter.Unsubscribe<AssessorLearnerPickerViewModel, User>(this, "LearnerPicker_Selected");

            _appStateHolder.SelectedLearnerFromPicker = null;
        }

        /// <summary>
        /// Uses the same subscribe-then-push pattern as SelectLearnerFirst, with the template list
        /// as the message sender type.
        /// </summary>
        private async Task SelectReviewTemplateFirst()
        {
            Xamarin.Forms.MessagingCenter.Subscribe<ReviewTemplateListViewModel>(this, "ReviewTemplatePicker_Cancelled", (sender) =>
            {
                this.TemplateSelectionCancelled();
            });

            Xamarin.Forms.MessagingCenter.Subscribe<ReviewTemplateListViewModel, ReviewTemplate>(this, "ReviewTemplatePicker_Selected", (sender, template) =>
            {
                this.TemplateSelectionCompleted(template);
            });

            await this.MainPage.Navigation.PushModalAsync(new ReviewTemplateListView());
        }

        private void TemplateSelectionCompleted(ReviewTemplate template)
        {
            // As with the learner picker, both subscriptions are dropped on either outcome.
            Xamarin.Forms.MessagingCenter.Unsubscribe<ReviewTemplateListViewModel>(this, "ReviewTemplatePicker_Cancelled");
            Xamarin.Forms.MessagingCenter.Unsubscribe<ReviewTemplateListViewModel, ReviewTemplate>(this, "ReviewTemplatePicker_Selected");

            // The chosen template id is stored in shared state before CreateReview navigates. The
            // learner picked earlier, if any, is still in _appStateHolder.
            _appStateHolder.ReviewTemplateID = template.ID;

            CreateReview();
        }

        private void TemplateSelectionCancelled()
        {
            Xamarin.Forms.MessagingCenter.Unsubscribe<ReviewTemplateListViewModel>(this, "ReviewTemplatePicker_Cancelled");
            Xamarin.Forms.MessagingCenter.Unsubscribe<ReviewTemplateListViewModel, ReviewTemplate>(this, "ReviewTemplatePicker_Selected");

            // Resets to 0, the same value both create paths set before any template is chosen.
            _appStateHolder.ReviewTemplateID = 0;
        }

        private async void OnCreateReview()
        {
            // Clears any earlier draft so the new review starts empty.
            this._reviewUtilService.ClearReviewDraft();

            // This flag makes LearnerSelectionCompleted call CreateReview directly instead of
            // opening the template picker.
            _appStateHolder.UseAssessmentTemplate = false;
            _appStateHolder.ReviewTemplateID = 0;

            if (_appStateHolder.LoggedInUser.Role == RoleType.Assessor || _appStateHolder.LoggedInUser.Role == RoleType.LearnerAssessor)
            {
                // Only assessor roles arriving from the dashboard with no learner picked are sent
                // to the picker. The method then returns, and creation continues later from the
                // message handler.
                if (_appStateHolder.FromAssessorDashboard && (_appStateHolder.SelectedLearnerFromPicker == null))
                {
                    await SelectLearnerFirst();

                    return;
                }
            }

            CreateReview();
        }

        /// <summary>
        /// This mirrors OnCreateReview but sets UseAssessmentTemplate to true, so a template is
        /// chosen after any learner pick.
        /// </summary>
        private async void OnCreateReviewFromTemplate()
        {
            this._reviewUtilService.ClearReviewDraft();

            _appStateHolder.UseAssessmentTemplate = true;
            _appStateHolder.ReviewTemplateID = 0;

            if (_appStateHolder.LoggedInUser.Role == RoleType.Assessor || _appStateHolder.LoggedInUser.Role == RoleType.LearnerAssessor)
            {
                if (_appStateHolder.FromAssessorDashboard && (_appStateHolder.SelectedLearnerFromPicker == null))
                {
                    await SelectLearnerFirst();

                    return;
                }
            }

            // Reached directly when no learner pick is needed. Otherwise LearnerSelectionCompleted
            // calls it.
            await SelectReviewTemplateFirst();
        }

        private async void CreateReview()
        {
            int learnerID;

            // A learner from the picker wins only when coming from the assessor dashboard. In
            // every other case SelectedLearner is used and must be non-null.
            if (_appStateHolder.FromAssessorDashboard && (_appStateHolder.SelectedLearnerFromPicker != null))
            {
                learnerID = _appStateHolder.SelectedLearnerFromPicker.ID;
            }
            else
            {
                learnerID = _appStateHolder.SelectedLearner.ID;
            }

            // An id of 0 or below skips the aims check and goes straight to navigation.
            if (learnerID > 0)
            {
                var learnerAims = this._learningAimDataService.GetLearningAimWithStandardByUserID(learnerID);

                // Only a non-null empty list blocks creation. A null result passes through.
                if (learnerAims != null && learnerAims.Count == 0)
                {
                    await this.MainPage.DisplayAlert("Learning Aims", "Please do a sync of the learning aims before trying to create a review.", "Okay");

                    return;
                }
            }

            // The create screen reads the learner and template choices from _appStateHolder, not
            // from arguments.
            await _navigationService.NavigateToAsync<ReviewCreateViewModel>(this);
        }

        private void UpdateListUi()
        {
            // Everything below runs on the main thread because it touches the bound collection and
            // the view's buttons.
            Device.BeginInvokeOnMainThread(() =>
            {
                // If either collection is null the rows are left as they are, but the button
                // styling below still runs.
                if (this.ReviewsList != null && this.ReviewsUI != null)
                {
                    this.ReviewsUI.Clear();
                    foreach (Review review in this.ReviewsList)
                    {
                        string visitType;

                        // Each Review object is updated in place with its looked-up visit, so
                        // callers holding ReviewsList see Visit set too.
                        review.Visit = this._visitDataService.GetVisitByMobileID(review.VisitMobileID);

                        if (review.Visit != null)
                        {
                            // A face-to-face visit shows its Location text, e.g. a site name. Any
                            // other visit type, or a review with no matching visit, shows
                            // "Remote".
                            if (review.Visit.VisitTypeID == VisitType.FACE_TO_FACE)
                            {
                                visitType = review.Visit.Location;
                            }
                            else
                            {
                                visitType = "Remote";
                            }
                        }
                        else
                        {
                            visitType = "Remote";
                        }

                        // Null dates stay null through ?.; present dates are converted to local
                        // time for display.
                        var reviewUI = new ReviewUI
                        {
                            Review = review,
                            LearnerName = review.LearnerName,
                            ScheduledFor = review.ScheduledFor?.ToLocalTime(),
                            StartedOn = review.StartedOn?.ToLocalTime(),
                            CreatedOn = review.CreatedOn?.ToLocalTime(),
                            Location = visitType
                        };

                        this.ReviewsUI.Add(reviewUI);
                    }
                }

                // Only one of the three tab flags is normally true. If none is (e.g. a selection
                // cleared ScheduledSelected), all colours and button flags keep their previous
                // values.
                if (ScheduledSelected)
                {
                    AssessorScheduledButton.TextColor = Color.Blue;
                    AssessorScheduledButton.BackgroundColor = Color.FromHex("#E5EAFB");

                    AssessorPendingButton.TextColor = Color.Black;
                    AssessorPendingButton.BackgroundColor = Color.Transparent;

                    AssessorSyncReadyButton.TextColor = Color.Black;
                    AssessorSyncReadyButton.BackgroundColor = Color.Transparent;

                    ShowSyncButton = false;
                    ShowSyncAllButton = false;
                    ShowDeleteButton = false;
                }

                // Unlike the scheduled branch, this branch and the sync-ready branch also restyle
                // the learner tab buttons.
                if (PendingSelected)
                {
                    AssessorPendingButton.TextColor = Color.Blue;
                    AssessorPendingButton.BackgroundColor = Color.FromHex("#E5EAFB");

                    AssessorScheduledButton.TextColor = Color.Black;
                    AssessorScheduledButton.BackgroundColor = Color.Transparent;

                    AssessorSyncReadyButton.TextColor = Color.Black;
                    AssessorSyncReadyButton.BackgroundColor = Color.Transparent;

                    LearnerPendingButton.TextColor = Color.Blue;
                    LearnerPendingButton.BackgroundColor = Color.FromHex("#E5EAFB");

                    LearnerSyncReadyButton.TextColor = Color.Black;
                    LearnerSyncReadyButton.BackgroundColor = Color.Transparent;

                    ShowSyncButton = false;
                    ShowSyncAllButton = false;
                    ShowDeleteButton = false;
                }

                // ReviewsList must be non-null in this branch, since its Count is read. Sync All
                // needs at least one row and no selection.
                if (SyncReadySelected)
                {
                    AssessorSyncReadyButton.TextColor = Color.Blue;
                    AssessorSyncReadyButton.BackgroundColor = Color.FromHex("#E5EAFB");

                    AssessorScheduledButton.TextColor = Color.Black;
                    AssessorScheduledButton.BackgroundColor = Color.Transparent;

                    AssessorPendingButton.TextColor = Color.Black;
                    AssessorPendingButton.BackgroundColor = Color.Transparent;

                    LearnerPendingButton.TextColor = Color.Black;
                    LearnerPendingButton.BackgroundColor = Color.Transparent;

                    LearnerSyncReadyButton.TextColor = Color.Blue;
                    LearnerSyncReadyButton.BackgroundColor = Color.FromHex("#E5EAFB");

                    ShowSyncButton = this.ReviewsSelected;
                    ShowSyncAllButton = (this.ReviewsList.Count > 0) && !this.ReviewsSelected;
                    ShowDeleteButton = false;
                }

                // Only assessor roles can create reviews, and only from the scheduled or pending
                // tab.
                if (_appStateHolder.LoggedInUser.Role == RoleType.Assessor || _appStateHolder.LoggedInUser.Role == RoleType.LearnerAssessor)
                {
                    this.ShowCreateButton = ScheduledSelected || PendingSelected;
                }
                else
                {
                    this.ShowCreateButton = false;
                }
            });
        }

        /// <summary>
        /// Runs each time the screen shows. It resets the shared review state and drafts left by
        /// screens opened from here, then reloads the active tab.
        /// </summary>
        public void OnAppearing()
        {
            _appStateHolder.ReviewMobileID = 0;
            _appStateHolder.PoppingViews = false;

            _reviewUtilService.ClearPassAround();
            _reviewUtilService.ClearCDF();

            // The selection is cleared before the reload so that the flags computed in
            // UpdateListUi see no selected reviews.
            SelectedReviews.Clear();
            RefreshListsFromDatabase();
            ProgressValue = 0;
            ProgressLabel = "";
        }

        private void UpdateUI()
        {
            // These collections are created here and kept for the model's life. Later code clears
            // them rather than replacing ReviewsUI.
            ReviewsUI = new ObservableCollection<object>();
            SelectedReviews = new ObservableCollection<object>();

            this._appStateHolder.EvidenceViewActive = EvidenceViewActive.Unset;

            // Only Assessor and LearnerAssessor roles get the assessor menu.
            if (_appStateHolder.LoggedInUser.Role == RoleType.Assessor || _appStateHolder.LoggedInUser.Role == RoleType.LearnerAssessor)
            {
                ShowAssessorMenu = true;
            }
            else
            {
                ShowAssessorMenu = false;
            }

            this.ReviewsSelected = false;

            // Both flags start true, but the call at the end of this method switches to the
            // pending tab and leaves them false.
            RememberScheduledSelected = ScheduledSelected = true;
            ShowSyncButton = false;
            ShowSyncAllButton = false;
            ShowDeleteButton = false;

            _appStateHolder.PassedToEmployer = false;
            _appStateHolder.PassedToLearner = false;
            
            OnPendingPressedCommand();
        }

        public void OnDisappearing()
        {
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// A null or empty list starts no upload, so no sync events fire.
        /// </summary>
        private void UploadAllReviews()
        {
            if (this.ReviewsList != null && this.ReviewsList.Count > 0)
            {
                var reviews = new List<Review>();
                // LoadAllReviews builds the list that is sent, starting from the current tab's
                // reviews.
                reviews = this._reviewUtilService.LoadAllReviews(this.ReviewsList);
                this.UploadReviews(reviews);
            }
        }

        private void UploadSelectedReview()
        {
            if (SelectedReviews != null && SelectedReviews.Count > 0)
            {
                var reviews = new List<Review>();

                // Cast<ReviewUI> throws InvalidCastException if any selected item is not a
                // ReviewUI.
                foreach (ReviewUI reviewUI in SelectedReviews.Cast<ReviewUI>())
                {
                    reviews.Add(reviewUI.Review);
                }

                var loadedReviews = this._reviewUtilService.LoadAllReviews(reviews);
                this.UploadReviews(loadedReviews);
            }
        }

        /// <summary>
        /// The handlers are attached before SyncReviewsUp starts so that early events are caught.
        /// The progress and progress-text handlers each listen on two events.
        /// </summary>
        private void UploadReviews(List<Review> reviews)
        {
            this._reviewUtilService.OnUtilSyncReviewsUpSuccess += this.SyncUpSuccessCallback;
            this._reviewUtilService.OnUtilSyncReviewsUpError += this.SyncUpErrorCallback;
            this._reviewUtilService.OnUtilSyncReviewsUpProgress += this.SyncUpProgressCallback;
            this._reviewUtilService.OnUtilSyncReviewsUpProgressString += this.SyncUpProgressStringCallback;
            this._reviewUtilService.OnUtilSyncReviewUpProgressString += this.SyncUpProgressStringCallback;
            this._reviewUtilService.OnUtilSyncReviewEvidenceProgress += this.SyncUpProgressCallback;

            // The upload reports back only through the events above. SyncCleanUp removes them on
            // success or error.
            this._reviewUtilService.SyncReviewsUp(reviews);
        }

        private void SyncUpProgressCallback(object sender, int progress)
        {
            // Negative progress values are ignored and the bar keeps its last value.
            if (progress >= 0)
            {
                ProgressValue = progress / 100.0;
            }
        }

        private void SyncUpProgressStringCallback(object sender, string text)
        {
            ProgressLabel = text;
        }

        /// <summary>
        /// Success and error follow the same clean-up path. The error state is read later from
        /// _errorUtilService.
        /// </summary>
        private void SyncUpSuccessCallback(object sender, EventArgs e)
        {
            this.SyncCleanUp();
        }

        private void SyncUpErrorCallback(object sender, ErrorEventArgs e)
        {
            this.SyncCleanUp();
        }

        private void SyncCleanUp()
        {
            // Every handler added in UploadReviews is removed here. Without this, each later
            // upload would add another copy and repeat every callback.
            this._reviewUtilService.OnUtilSyncReviewsUpSuccess -= this.SyncUpSuccessCallback;
            this._reviewUtilService.OnUtilSyncReviewsUpError -= this.SyncUpErrorCallback;
            this._reviewUtilService.OnUtilSyncReviewsUpProgress -= this.SyncUpProgressCallback;
            this._reviewUtilService.OnUtilSyncReviewsUpProgressString -= this.SyncUpProgressStringCallback;
            this._reviewUtilService.OnUtilSyncReviewUpProgressString -= this.SyncUpProgressStringCallback;
            this._reviewUtilService.OnUtilSyncReviewEvidenceProgress -= this.SyncUpProgressCallback;

            // UI changes are sent to the main thread, since the sync events may arrive on another
            // thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                ShowDialogue = false;
                ShowSyncDialogue = false;

                // Errors recorded during the sync show an alert; otherwise the success message is
                // shown.
                if (this._errorUtilService.DidError())
                {
                    this._errorUtilService.DisplayAlert(this.MainPage);
                }
                else
                {
                    this.ShowUploadSuccessfulAlert();
                }

                // The uploaded reviews leave the list, so the selection goes too and the upload
                // button offers all that remain.
                SelectedReviews.Clear();
                this.ReviewsSelected = false;
                this.RefreshListsFromDatabase();
            });
        }

        private async void ShowUploadSuccessfulAlert()
        {
            // This checks the error state again, so the success message appears only when no error
            // has been recorded.
            if (!this._errorUtilService.DidError())
            {
                await this.MainPage.DisplayAlert("Uploading Reviews(s)", "Review(s) successfully uploaded!", "Okay");
            }
        }
    }
}
