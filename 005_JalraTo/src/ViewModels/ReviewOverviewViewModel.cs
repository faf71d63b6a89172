/*
 * Backs the overview page of a review. When the page appears, it loads the review from the
 * navigation parameter, decides whether the logged-in assessor may edit it, and fills the bindable
 * properties for learner status, visit details, review type choices and the learner's name and
 * image. The Start command starts the review and swaps the Start button for Next. The Next command
 * opens the first review section that the organisation settings enable, using a fixed order. When
 * the page disappears or is closed, the chosen learner status and review type are written back
 * into the review and saved; both appearing and disappearing do nothing while views are being
 * popped.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Ninject;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    // Display Review OverView Panel
    public class ReviewOverviewViewModel : ReviewBaseViewModel
    {

        /// <summary>
        /// Each service is resolved from the application container once, when this view model is
        /// built.
        /// </summary>
        private readonly IUserDataService _userDataService = App.Container.Get<IUserDataService>();
        private readonly ILearnerStatusDataService _learnerStatusDataService = App.Container.Get<ILearnerStatusDataService>();
        private readonly IOrganisationUtilService _organisationUtilService = App.Container.Get<IOrganisationUtilService>();
        private readonly ICustomFormDataService _customFormDataService = App.Container.Get<ICustomFormDataService>();


        private bool _canChangeLearnerStatus;
        /// <summary>
        /// Set in SetupUI: it copies Enabled when the organisation has learner statuses, and is
        /// false when it has none.
        /// </summary>
        public bool CanChangeLearnerStatus
        {
            get => _canChangeLearnerStatus;
            set => SetProperty(ref _canChangeLearnerStatus, value);
        }

        private bool _canChangeReviewType;
        /// <summary>
        /// True only while the review has not been started; SetupUI sets it from Review.Started and
        /// the Start command clears it.
        /// </summary>
        public bool CanChangeReviewType
        {
            get => _canChangeReviewType;
            set => SetProperty(ref _canChangeReviewType, value);
        }


        private bool _showLocation;
        /// <summary>
        /// True only for face-to-face visits; a visit type outside the three handled cases leaves
        /// the earlier value in place.
        /// </summary>
        public bool ShowLocation
        {
            get => _showLocation;
            set => SetProperty(ref _showLocation, value);
        }

        private bool _hideFromLearner;
        /// <summary>
        /// Worked out in SetupUI from the selected status, the logged-in role and whether the
        /// review was passed to the learner.
        /// </summary>
        public bool HideFromLearner
        {
            get => _hideFromLearner;
            set => SetProperty(ref _hideFromLearner, value);
        }

        private ObservableCollection<object> _reviewTypesUI;
        /// <summary>
        /// Holds new ReviewType copies whose Description carries " [Default]" and " [Archived]"
        /// markers, so SelectedReviewType is one of these copies and TidyUp only reads its ID.
        /// </summary>
        public ObservableCollection<object> ReviewTypesUI
        {
            get => _reviewTypesUI;
            set => SetProperty(ref _reviewTypesUI, value);
        }

        private List<LearnerStatus> _learnerStatuses;
        /// <summary>
        /// The organisation's learner statuses as returned by the data service; null entries are
        /// kept here but left out of LearnerStatusUI.
        /// </summary>
        public List<Meldaro.Models.Database.LearnerStatus> LearnerStatuses
        {
            get => _learnerStatuses;
            set => SetProperty(ref _learnerStatuses, value);
        }


        private ObservableCollection<object> _learnerStatusUI;
        /// <summary>
        /// Holds either the non-null entries of LearnerStatuses or a single "None" placeholder with
        /// ID 0.
        /// </summary>
        public ObservableCollection<object> LearnerStatusUI
        {
            get => _learnerStatusUI;
            set => SetProperty(ref _learnerStatusUI, value);
        }

        private LearnerStatus _selectedLearnerStatus;
        /// <summary>
        /// SetupUI assigns the same instance that sits in LearnerStatusUI, so a picker can match it
        /// by reference; it is null when the review's status is not in the list.
        /// </summary>
        public LearnerStatus SelectedLearnerStatus
        {
            get => _selectedLearnerStatus;
            set => SetProperty(ref _selectedLearnerStatus, value);
        }

        private ReviewType _selectedReviewType;
        public ReviewType SelectedReviewType
        {
            get => _selectedReviewType;
            set => SetProperty(ref _selectedReviewType, value);
        }

        private VisitType _visitType;
        public VisitType VisitType
        {
            get => _visitType;
            set => SetProperty(ref _visitType, value);
        }

        private string _visitTypeString;
        /// <summary>
        /// Filled by the visit type switch in SetupUI.
        /// </summary>
        public string VisitTypeString
        {
            get => _visitTypeString;
            set => SetProperty(ref _visitTypeString, value);
        }

        private string _startDateString;
        /// <summary>
        /// The four date and time strings are filled from the visit in local time, as "dd/MM/yyyy"
        /// and "HH:mm.ss", and are null when the matching visit date is null.
        /// </summary>
        public string StartDateString
        {
            get => _startDateString;
            set => SetProperty(ref _startDateString, value);
        }

        private string _startTimeString;
        public string StartTimeString
        {
            get => _startTimeString;
            set => SetProperty(ref _startTimeString, value);
        }

        private string _endDateString;
        public string EndDateString
        {
            get => _endDateString;
            set => SetProperty(ref _endDateString, value);
        }

        private string _endTimeString;
        public string EndTimeString
        {
            get => _endTimeString;
            set => SetProperty(ref _endTimeString, value);
        }

        private DateTime _startDate;
        /// <summary>
        /// The setter keeps only the date part, then rebuilds Review.ScheduledFor as that date plus
        /// the time of day of StartTime. With StartTime at 14:30, picking a new day gives that day
        /// at 14:30. Review must already be set before this runs.
        /// </summary>
        public DateTime StartDate
        {
            get => _startDate;
            set
            {
                if (_startDate != value)
                {
                    SetProperty(ref _startDate, value.Date);
                    Review.ScheduledFor = _startDate.Add(_startTime.TimeOfDay);
                }
            }
        }

        private DateTime _startTime;
        /// <summary>
        /// The full value is stored, but only its time of day goes into Review.ScheduledFor, joined
        /// to StartDate.
        /// </summary>
        public DateTime StartTime
        {
            get => _startTime;
            set
            {
                if (_startTime != value)
                {
                    SetProperty(ref _startTime, value);
                    Review.ScheduledFor = _startDate.Add(_startTime.TimeOfDay);
                }
            }
        }

        private DateTime _endDate;
        public DateTime EndDate
        {
            get => _endDate;
            set
            {
                if (_endDate != value)
                {
                    // Only the date part is kept. ScheduledFor holds the start, so it is left as it is.
                    SetProperty(ref _endDate, value.Date);
                }
            }
        }

        private DateTime _endTime;
        /// <summary>
        /// Stored only; unlike StartTime, it does not touch the review.
        /// </summary>
        public DateTime EndTime
        {
            get => _endTime;
            set
            {
                if (_endTime != value)
                {
                    SetProperty(ref _endTime, value);
                }
            }
        }

        private string _location;
        public string Location
        {
            get => _location;
            set
            {
                if (_location != value)
                {
                    SetProperty(ref _location, value);
                }
            }
        }

        private Color _TitleEntryColour;
        /// <summary>
        /// SetupUI sets this to Transparent, and the edit command sets it to White.
        /// </summary>
        public Color TitleEntryColour
        {
            get => _TitleEntryColour;
            set => SetProperty(ref _TitleEntryColour, value);
        }

        private bool _showNextButtonVisible;
        /// <summary>
        /// SetupUI sets this pair from Review.Started, and the Start command changes it, so only
        /// one of Start and Next shows.
        /// </summary>
        public bool ShowNextButtonVisible
        {
            get => _showNextButtonVisible;
            set => SetProperty(ref _showNextButtonVisible, value);
        }

        private bool _showStartButtonVisible;
        public bool ShowStartButtonVisible
        {
            get => _showStartButtonVisible;
            set => SetProperty(ref _showStartButtonVisible, value);
        }

        private bool _startReviewButtonActive;
        public bool StartReviewButtonActive
        {
            get => _startReviewButtonActive;
            set => SetProperty(ref _startReviewButtonActive, value);
        }

        private DateTime _createdDate;
        public DateTime CreatedDate
        {
            get => _createdDate;
            set => SetProperty(ref _createdDate, value);
        }


        private string _userFullName;
        /// <summary>
        /// Filled by RefreshLearner as the first name, a space, then the last name.
        /// </summary>
        public string UserFullName
        {
            get => _userFullName;
            set => SetProperty(ref _userFullName, value);
        }

        private string _profileImagePath;
        /// <summary>
        /// A path to the learner's cached image file built by RefreshLearner; the file is not
        /// checked for existence.
        /// </summary>
        public string ProfileImagePath
        {
            get => _profileImagePath;
            set => SetProperty(ref _profileImagePath, value);
        }


        /// <summary>
        /// Each read of these properties creates a new Command bound to the handler below.
        /// </summary>
        public ICommand EditReviewButton => new Command(OnEditReviewButton);

        public ICommand NextButtonCommand => new Command(OnNextButtonCommand);
        public ICommand StartButtonCommand => new Command(OnStartButtonCommand);
        public ICommand CompletedAssessmentButtonCommand => new Command(OnCompletedAssessmentButtonCommand);

        public ICommand UnitsSignedOffButtonCommand => new Command(OnUnitsSignedOffButtonCommand);


        /// <summary>
        /// Both buttons stay hidden until SetupUI decides from the review's started state which one
        /// to show.
        /// </summary>
        public ReviewOverviewViewModel()
        {
            Title = "Overview";
            ShowNextButtonVisible = false;
            ShowStartButtonVisible = false;

        }

        public void OnStartButtonCommand()
        {
            // The review returned by the service replaces the current one, so later saves use the
            // started review.
            Review = _reviewUtilService.StartReview(Review);
            ShowNextButtonVisible = true;
            ShowStartButtonVisible = false;
            CanChangeReviewType = false;
        }

        /// <summary>
        /// Saves the current selections before leaving, because OnDisappearing skips saving while
        /// views are being popped.
        /// </summary>
        public override void OnNavigationCloseButton()
        {
            TidyUp();
            NavigateBackToReviewsList();
        }

        /// <summary>
        /// Chooses the next page by checking in order: single unit, all units, attachments, agreed
        /// actions, custom forms for this review, then feedback. The first match wins, and the
        /// signature page is the fallback when none apply.
        /// </summary>
        private async void OnNextButtonCommand(object obj)
        {
            if (_organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayReviewSingleUnit"))
            {
                await _navigationService.NavigateToAsync<ReviewUnitListViewModel>(this);
            }
            else if (_organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayReviewAllUnits"))
            {
                await _navigationService.NavigateToAsync<ReviewAllUnitsViewModel>(this);

            }
            else if (_organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayAttachments"))
            {
                await _navigationService.NavigateToAsync<ReviewAttachmentsViewModel>(this);

            }
            else if (_organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayAgreedAction"))
            {
                await _navigationService.NavigateToAsync<ReviewActionsViewModel>(this);

            }
            else if (_customFormDataService.CDFAvailableForReviews(Review))
            {
                await _navigationService.NavigateToAsync<ReviewFormsViewModel>(this);
            }
            else if (_organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayFeedback"))
            {
                await _navigationService.NavigateToAsync<ReviewFeedbackViewModel>(this);
            }
            else
            {
                await _navigationService.NavigateToAsync<ReviewSignatureViewModel>(this);
            }
        }

        /// <summary>
        /// Only changes the title colour; no review data is changed here.
        /// </summary>
        private void OnEditReviewButton(object obj)
        {
            TitleEntryColour = Color.White;
        }

        private async void OnCompletedAssessmentButtonCommand(object obj)
        {
            await _navigationService.NavigateToAsync<ReviewCompletedAssessmentsViewModel>(this);
        }
        private async void OnUnitsSignedOffButtonCommand(object obj)
        {
            await _navigationService.NavigateToAsync<ReviewUnitsSignedOffViewModel>(this);
        }

        /// <summary>
        /// Does nothing when there is no review or no user for its learner ID, so earlier values
        /// stay. The image path is MyDocuments/ProfileImages/"s" + server + "_u" + user ID +
        /// "_mugshot.dat"; for server 3 and user 42 this gives "s3_u42_mugshot.dat".
        /// </summary>
        private void RefreshLearner()
        {
            if (Review != null)
            {

                User user = _userDataService.GetUserById(Review.LearnerID);
                if (user != null)
                {
                    UserFullName = user.FirstName + " " + user.LastName;

                    var filePath = System.IO.Path.Combine(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ProfileImages"),
                        "s" + _appStateHolder.SelectedServer + "_u" + user.ID + "_mugshot.dat");
                    ProfileImagePath = filePath;
                }
            }
        }


        /// <summary>
        /// Reloads and rebuilds the page only on a forward visit. When views are being popped back
        /// to this page, the loaded review and the user's selections are kept.
        /// </summary>
        public void OnAppearing()
        {
            
            if (!_appStateHolder.PoppingViews) {
                if (Parameter != null)
                {
                    // The parameter is unboxed as an int review ID; with no parameter, ID 0 is
                    // passed to the loader.
                    Review = _reviewUtilService.LoadReview((int)Parameter);
                }
                else
                {
                    Review = _reviewUtilService.LoadReview(0);
                }


                // Editing is possible only for a logged-in assessor, only when the service reports
                // the review as with the assessor, and only when it is not yet marked ready to
                // sync.
                if (_appStateHolder.IsAssessorLoggedIn())
                {
                    Enabled = (_reviewUtilService.ReviewWithAssessor(Review)&&!Review.SyncReady);
                }
                else
                {
                    Enabled = false;
                }

                SetupUI();
            }
        }


        /// <summary>
        /// Copies the picker choices back into the review and saves it; it does nothing when no
        /// review is loaded.
        /// </summary>
        private void TidyUp()
        {
            if (Review != null)
            {
                Console.WriteLine("ReviewOverViewModel - TidyUp");
                // A missing status, or the "None" placeholder with ID 0, is stored as 0, and so is
                // a missing review type.
                Review.LearnerStatusID = SelectedLearnerStatus != null && SelectedLearnerStatus.ID > 0 ? SelectedLearnerStatus.ID : 0;
                Review.ReviewTypeID = SelectedReviewType != null ? SelectedReviewType.ID : 0;
                _reviewUtilService.SaveReview(Review);
            }
        }

        /// <summary>
        /// Skipped while views are popping, so a page pushed on top of this one does not trigger a
        /// save here.
        /// </summary>
        public void OnDisappearing()
        {
            if (!_appStateHolder.PoppingViews)
            { 
               TidyUp();
            }
        }


        private void SetupUI()
        {
            // Review.CreatedOn must have a value here, because .Value is read without a check.
            if (Review != null)
            {
                CreatedDate = Review.CreatedOn.Value;

                if (Review.Started)
                {
                    ShowNextButtonVisible = true;
                    ShowStartButtonVisible = false;
                    TitleEntryColour = Color.Transparent;
                    CanChangeReviewType = false;
                }
                else
                {
                    ShowNextButtonVisible = false;
                    ShowStartButtonVisible = true;
                    TitleEntryColour = Color.Transparent;
                    CanChangeReviewType = true;
                }
                
                // Statuses are loaded for the current organisation, and the review's own status is
                // looked up separately by ID.
                LearnerStatuses = _learnerStatusDataService.GetLearnerStatus(_appStateHolder.OrganisationID);
                if (LearnerStatuses != null && LearnerStatuses.Count > 0)
                {
                    LearnerStatusUI = new ObservableCollection<object>();

                    var selectedStatus = _learnerStatusDataService.GetLearnerStatusById(_appStateHolder.OrganisationID, Review.LearnerStatusID);
                    LearnerStatus localData = null;
                    foreach (LearnerStatus value in LearnerStatuses)
                    {
                        if (value != null)
                        {
                            // The match is made by ID so that SelectedLearnerStatus is the list's
                            // instance, not the separately fetched one.
                            if (selectedStatus != null && selectedStatus.ID == value.ID)
                            {
                                localData = value;
                            }
                            LearnerStatusUI.Add(value);

                        }
                    }
                    SelectedLearnerStatus = localData;
                    CanChangeLearnerStatus = Enabled;
                    if (_appStateHolder.IsAssessorLoggedIn())
                    {
                        // For an assessor, the result is true when there is no status, when the
                        // review has not been passed to the learner, or when the status is shown
                        // to learners. For anyone else, it is true when there is no status or the
                        // status is not shown to learners.
                        HideFromLearner = (selectedStatus == null) || ((!_appStateHolder.PassedToLearner) || (selectedStatus.DisplayToLearner));
                    }
                    else
                    {
                        HideFromLearner = (selectedStatus == null) || ( selectedStatus.DisplayToLearner == false);
                    }
                }
                else
                {
                    CanChangeLearnerStatus = false;

                    // With no statuses configured, a single "None" entry is shown and selected,
                    // and status changes are turned off.
                    LearnerStatus none = new LearnerStatus()
                    {
                        ID = 0,
                        Title = "None"
                    };
                    LearnerStatusUI = new ObservableCollection<object>() { none };

                    SelectedLearnerStatus = none;

                    // The flag is false for a learner and true for any other role.
                    if (_appStateHolder.LoggedInUser.Role == RoleType.Learner)
                    {
                        HideFromLearner = false;
                    }
                    else 
                    {
                        HideFromLearner = true;
                    }
                }

                if ((Review != null)&&(Review.Visit != null))
                {
                    var dateFrom = Review.Visit.DateFrom;
                    StartDateString = dateFrom?.ToLocalTime().ToString("dd/MM/yyyy");
                    StartTimeString = dateFrom?.ToLocalTime().ToString("HH:mm.ss");

                    var dateTo = Review.Visit.DateTo;
                    EndDateString = dateTo?.ToLocalTime().ToString("dd/MM/yyyy");
                    EndTimeString = dateTo?.ToLocalTime().ToString("HH:mm.ss");


                    Location = Review.Visit.Location;

                    // Visit types outside these three cases leave VisitTypeString and ShowLocation
                    // at their earlier values.
                    switch (Review.Visit.VisitTypeID)
                    {
                        case VisitType.NOT_SPECIFIED:
                            VisitTypeString = "Not Specified";
                            ShowLocation = false;
                            break;
                        case VisitType.REMOTE:
                            VisitTypeString = "Remote";
                            ShowLocation = false;
                            break;
                        case VisitType.FACE_TO_FACE:
                            VisitTypeString = "Face to face";
                            ShowLocation = true;
                            break;
                        default:
                            break;
                    }
                }

                UpdatePanelAndButtons();

                var reviewTypeDefault = _reviewDataService.GetDefaultReviewTypeByOrganisationID(_appStateHolder.OrganisationID);
                var reviewTypes = _reviewDataService.GetReviewTypesByOrganisationID(_appStateHolder.OrganisationID);
                ReviewTypesUI = new ObservableCollection<object>();
                // An unset review type takes the organisation default. The ID is written into the
                // review, so the next TidyUp saves it.
                if (Review.ReviewTypeID == 0)
                {
                    if (reviewTypeDefault != null)
                    {
                        // There is no previous review type selected, so 
                        // just use the default from the database. 
                        // THis gets used to find the correct selected value from the list.
                        Review.ReviewTypeID = reviewTypeDefault.ID;
                    }
                }
                // Work out which value should be shown as selected...
                var selectedReviewType = (ReviewType)null;
                // Each entry is copied with markers appended; a type that is both default and
                // archived, described "Progress", shows as "Progress [Default] [Archived]".
                foreach (var reviewTypeValue in reviewTypes)
                {
                    var isDefaultText = (reviewTypeValue.IsDefault) ? " [Default]" : "";
                    var isArchivedText = (reviewTypeValue.IsArchived) ? " [Archived]" : "";
                    var item = new ReviewType()
                    {
                        ID = reviewTypeValue.ID,
                        Description = reviewTypeValue.Description + isDefaultText + isArchivedText,
                    };

                    ReviewTypesUI.Add(item);

                    // When more than one entry has the review's ID, the last one becomes the
                    // selection.
                    if (item.ID == Review.ReviewTypeID)
                    {
                        // This is the review type we should have selected for us...
                        selectedReviewType = item;
                    }
                }

                // Select the value as previously determined...
                if (selectedReviewType != null)
                {
                    // When no entry matches, SelectedReviewType keeps whatever value it had
                    // before.
                    SelectedReviewType = selectedReviewType;

                }

            }

            // Called even when no review is loaded; in that case it leaves the name and image
            // unchanged.
            RefreshLearner();
        }
    }
}
