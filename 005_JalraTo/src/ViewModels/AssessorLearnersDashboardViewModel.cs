/*
 * Backs the assessor's page for one selected learner. It shows the learner's name, photo path,
 * status badge, next visit, evidence count and overall progress, plus counts of plans, assessments
 * and reviews by state. Button taps go to other pages through the navigation service. Services are
 * resolved from App.Container when the instance is created, and the logged-in user, selected
 * learner and other shared values are read from _appStateHolder. RefreshView recomputes the counts
 * and calls RefreshLearner for the learner details. It runs from OnAppearing and also whenever a
 * SyncViewModel sends UpdateAssessmentCountsMessage, so counts follow a sync without the page
 * having to reappear.
 */
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Ninject;

namespace JalraTo.ViewModels
{
    public class AssessorLearnersDashboardViewModel : BaseViewModel
    {
        #region Properties
        #region External Bindings
        /// <summary>
        /// Each of these expression-bodied properties builds a new Command on every read, so the
        /// view gets a fresh instance each time it evaluates the binding. The two commands under
        /// Additions are cached instead.
        /// </summary>
        public ICommand SettingsButtonCommand => new Command(OnSettingsButtonCommand);
        public ICommand UploadEvidenceButtonCommand => new Command(OnUploadEvidenceButtonCommand);
        public ICommand PlansButtonCommand => new Command(OnPlansButtonCommand);
        public ICommand AssessmentsButtonCommand => new Command(OnAssessmentsButtonCommand);
        public ICommand ReviewsButtonCommand => new Command(OnReviewsButtonCommand);
        public ICommand ProgressButtonCommand => new Command(OnProgressButtonCommand);
        public ICommand Tab1ButtonCommand => new Command(OnTab1ButtonCommand);

        public ICommand Tab3ButtonCommand => new Command(OnTab3ButtonCommand);
        #endregion

        #region Backing Variables
        private bool _showLearnerStatus;
        private string _learnerStatusText;
        private string _nextPlannedVisit;
        private string _userFullName;
        private string _profileImagePath;
        private string _lastSyncedDate;
        private string _nextVisitDate;
        private string _userRole;
        private int _planSyncReadyCount;
        private int _planPendingCount;
        private int _assessmentSyncReadyCount;
        private int _assessmentUpcomingCount;
        private int _assessmentPendingCount;
        private int _reviewScheduledCount;
        private int _reviewPendingCount;
        private int _reviewSyncReadyCount;
        private string _overallProgress;
        private string _numberOfEvidence;
        #endregion


        /// <summary>
        /// These are resolved through Ninject from App.Container as field initialisers, so they are
        /// available before the constructor body runs and stay fixed for the instance's lifetime.
        /// </summary>
        readonly IAssessmentUtilService _assessmentUtilService = App.Container.Get<IAssessmentUtilService>();
        readonly IReviewUtilService _reviewUtilService = App.Container.Get<IReviewUtilService>();
        readonly IEvidenceDataService _evidenceDataService = App.Container.Get<IEvidenceDataService>();
        readonly IPlanUtilService _planUtilService = App.Container.Get<IPlanUtilService>();
        readonly ILearnerStatusDataService _learnerStatusDataService = App.Container.Get<ILearnerStatusDataService>();
        readonly IOrganisationUtilService _organisationUtilService = App.Container.Get<IOrganisationUtilService>();
        readonly IVisitDataService _visitDataService = App.Container.Get<IVisitDataService>();

        /// <summary>
        /// Starts true; OnAppearing overwrites it from Connectivity.NetworkAccess, where only
        /// NetworkAccess.Internet counts as online.
        /// </summary>
        private bool _online = true;
        #endregion
        public AssessorLearnersDashboardViewModel()
        {
            UserFullName = "";
            UserRole = "";
            OverallProgress = "";
            NumberOfEvidence = "";
            LearnerStatusText = "";
            ShowLearnerStatus = false;
            // new DateTime() is the default value, midnight at the start of year 1. Until
            // RefreshLearner replaces it, the text shows that moment in en-GB day-month order with
            // a two-digit year.
            NextVisitDate = new DateTime().ToString("d MMM yy, HH:mm:sstt", CultureInfo.CreateSpecificCulture("en-GB"));

            // This subscription belongs to the instance rather than to page visibility: any
            // SyncViewModel sending UpdateAssessmentCountsMessage re-runs RefreshView here, even
            // while the page is hidden.
            MessagingCenter.Subscribe<SyncViewModel>(this, "UpdateAssessmentCountsMessage", (sender) =>
             {
                 RefreshView();
             });

        }
        /// <summary>
        /// The finalizer removes the subscription when the instance is collected. OnDisappearing
        /// leaves it in place.
        /// </summary>
        ~AssessorLearnersDashboardViewModel()
        {
            MessagingCenter.Unsubscribe<SyncViewModel>(this, "UpdateAssessmentCountsMessage");
        }

        #region Bindable Properties
        public bool ShowLearnerStatus
        {
            get { return _showLearnerStatus; }
            set { SetProperty(ref _showLearnerStatus, value); }
        }
        public string LearnerStatusText
        {
            get { return _learnerStatusText; }
            set { SetProperty(ref _learnerStatusText, value); }
        }
        public bool Online
        {
            get { return _online; }
            set { SetProperty(ref _online, value); }
        }

        public string NextPlannedVisit
        {
            get { return _nextPlannedVisit; }
            set { SetProperty(ref _nextPlannedVisit, value); }
        }

        public string UserFullName
        {
            get { return _userFullName; }
            set { SetProperty(ref _userFullName, value); }
        }

        public string ProfileImagePath
        {
            get { return _profileImagePath; }
            set { SetProperty(ref _profileImagePath, value); }
        }

        public string LastSyncedDate
        {
            get { return _lastSyncedDate; }
            set { SetProperty(ref _lastSyncedDate, value); }
        }
        public string NextVisitDate
        {
            get { return _nextVisitDate; }
            set { SetProperty(ref _nextVisitDate, value); }
        }
        public string UserRole
        {
            get { return _userRole; }
            set { SetProperty(ref _userRole, value); }
        }

        public int PlanSyncReadyCount
        {
            get { return _planSyncReadyCount; }
            set { SetProperty(ref _planSyncReadyCount, value); }
        }
        public int PlanPendingCount
        {
            get { return _planPendingCount; }
            set { SetProperty(ref _planPendingCount, value); }
        }
        public int AssessmentSyncReadyCount
        {
            get { return _assessmentSyncReadyCount; }
            set { SetProperty(ref _assessmentSyncReadyCount, value); }
        }
        public int AssessmentUpcomingCount
        {
            get { return _assessmentUpcomingCount; }
            set { SetProperty(ref _assessmentUpcomingCount, value); }
        }
        public int AssessmentPendingCount
        {
            get { return _assessmentPendingCount; }
            set { SetProperty(ref _assessmentPendingCount, value); }
        }
        public int ReviewScheduledCount
        {
            get { return _reviewScheduledCount; }
            set { SetProperty(ref _reviewScheduledCount, value); }
        }
        public int ReviewPendingCount
        {
            get { return _reviewPendingCount; }
            set { SetProperty(ref _reviewPendingCount, value); }
        }
        public int ReviewSyncReadyCount
        {
            get { return _reviewSyncReadyCount; }
            set { SetProperty(ref _reviewSyncReadyCount, value); }
        }


        public string OverallProgress
        {
            get { return _overallProgress; }
            set { SetProperty(ref _overallProgress, value); }
        }
        public string NumberOfEvidence
        {
            get { return _numberOfEvidence; }
            set { SetProperty(ref _numberOfEvidence, value); }
        }
        #endregion

        /// <summary>
        /// RefreshView runs first so counts and learner details are current. The progress line then
        /// reads SelectedLearner directly, so this method expects a learner to be selected.
        /// Example: 12 evidence items and Progress 40 give '12 files' and '40 %'.
        /// </summary>
        public void OnAppearing()
        {
            RefreshView();
            Online = Connectivity.NetworkAccess == NetworkAccess.Internet;
            // MimeCategory.Unknown is passed as the filter, and the label shows the count of
            // whatever list that call returns for the current user.
            List<Evidence> files = _evidenceDataService.GetFilteredEvidenceForUser(MimeCategory.Unknown);

            NumberOfEvidence = $"{files.Count} files";
            int percentage = _appStateHolder.SelectedLearner.Progress;
            OverallProgress = $"{percentage} %";
        }
        public void OnDisappearing()
        {
        }

        /// <summary>
        /// SetAssessorsLearnerDashboard runs before any count is read. Each count is the size of a
        /// list fetched for the logged-in user and selected learner pair, so every refresh
        /// re-queries the services rather than adjusting numbers in place.
        /// </summary>
        private void RefreshView()
        {
            _userUtilService.SetAssessorsLearnerDashboard();
            if (_appStateHolder.LoggedInUser != null && _appStateHolder.SelectedLearner != null)
            {
                AssessmentPendingCount = _assessmentUtilService.GetAllPendingAssessments(_appStateHolder.LoggedInUser, _appStateHolder.SelectedLearner).Count;
                AssessmentUpcomingCount = _assessmentUtilService.GetAllUpcomingAssessments(_appStateHolder.LoggedInUser, _appStateHolder.SelectedLearner).Count;
                AssessmentSyncReadyCount = _assessmentUtilService.GetAllSyncReadyAssessments(_appStateHolder.LoggedInUser, _appStateHolder.SelectedLearner).Count;
                ReviewScheduledCount = _reviewUtilService.GetAllScheduledReviews(_appStateHolder.LoggedInUser, _appStateHolder.SelectedLearner).Count;
                ReviewPendingCount = _reviewUtilService.GetAllStartedReviews(_appStateHolder.LoggedInUser, _appStateHolder.SelectedLearner).Count;
                ReviewSyncReadyCount = _reviewUtilService.GetAllSyncReadyReviews(_appStateHolder.LoggedInUser, _appStateHolder.SelectedLearner).Count;
                PlanSyncReadyCount = _planUtilService.GetAllSyncReadyPlans(_appStateHolder.LoggedInUser, _appStateHolder.SelectedLearner).Count;
                PlanPendingCount = _planUtilService.GetAllPendingPlans(_appStateHolder.LoggedInUser, _appStateHolder.SelectedLearner).Count;
            }
            else
            {
                // Without both a user and a learner, the counts listed here are set to zero.
                AssessmentPendingCount = 0;
                AssessmentUpcomingCount = 0;
                ReviewScheduledCount = 0;
                ReviewPendingCount = 0;
                PlanPendingCount = 0;
                PlanSyncReadyCount = 0;
                AssessmentSyncReadyCount = 0;
            }
            // RefreshLearner dereferences SelectedLearner directly, so it runs only when a learner
            // is selected.
            if (_appStateHolder.SelectedLearner != null)
            {
                RefreshLearner();
            }

            // The next visit is looked up for SelectedUser, which is a separate shared value from
            // SelectedLearner. When no visit comes back, NextPlannedVisit keeps whatever text it
            // held before.
            User learner = _appStateHolder.SelectedUser;
            Visit nextVisit = _visitDataService.GetNextVisitForUserId(learner);
            if (nextVisit != null)
            {
                DateTime? vDate = nextVisit.DateFrom;
                // The format gives a two-digit day, short month, four-digit year and a 12-hour
                // time with designator. A null DateFrom leaves only 'Next visit: '.
                NextPlannedVisit = $"Next visit: {vDate:dd, MMM yyyy. hh:mmtt}";
            }
        }

        private void OnSettingsButtonCommand()
        {
            // Navigation is queued onto the UI thread, so the command returns before navigation
            // begins.
            Device.BeginInvokeOnMainThread(() => { NavigateToSettings(); });
        }

        /// <summary>
        /// These handlers are async void, so the Command never observes completion or exceptions
        /// from navigation. Each passes this as the navigation source.
        /// </summary>
        private async void OnPlansButtonCommand(object obj)
        {
            await _navigationService.NavigateToAsync<PlansListViewModel>(this);
        }

        private async void OnAssessmentsButtonCommand(object obj)
        {
            await _navigationService.NavigateToAsync<AssessmentsListViewModel>(this);
        }

        private async void OnReviewsButtonCommand(object obj)
        {
            await _navigationService.NavigateToAsync<ReviewsListViewModel>(this);
        }

        /// <summary>
        /// Clears the shared FromEvidencePicker flag before opening the gallery, the same step
        /// OnTab3ButtonCommand takes, so the gallery reads false whichever of the two handlers
        /// opens it.
        /// </summary>
        private async void OnEvidenceButtonCommand(object obj)
        {
            _appStateHolder.FromEvidencePicker = false;

            await _navigationService.NavigateToAsync<EvidenceGalleryViewModel>(this);
        }

        private async void OnProgressButtonCommand(object obj)
        {
            await _navigationService.NavigateToAsync<ProgressLearningAimViewModel>(this);
        }

        private async void NavigateToSettings()
        {
            await _navigationService.NavigateToAsync<SettingsViewModel>(this);
        }

        private void OnUploadEvidenceButtonCommand()
        {
            Device.BeginInvokeOnMainThread(() =>
            {

            });

        }
        /// <summary>
        /// RefreshUsers runs before SelectedLearner is read, and the learner is dereferenced
        /// straight away. Callers must therefore make sure a learner is selected, as RefreshView
        /// does with its check.
        /// </summary>
        public void RefreshLearner()
        {
            _userUtilService.RefreshUsers();
            User learner = _appStateHolder.SelectedLearner;
            UserFullName = $"{learner.FirstName} {learner.LastName}";

            // expiredAssessmentDate stays at DateTime.MinValue, which is earlier than any parsed
            // reset value. The comparison is therefore negative and NextVisitDate becomes 'No
            // visit set'. The reset string is parsed with the current culture.
            DateTime expiredAssessmentDate = DateTime.MinValue;

            DateTime resetDate = DateTime.Parse("1/1/2023 0:0:0").ToLocalTime();
            if (DateTime.Compare(expiredAssessmentDate, resetDate) >= 0)
            {
                NextVisitDate = expiredAssessmentDate.ToString("d MMM yyyy", CultureInfo.CreateSpecificCulture("en-GB"));

            }
            else
            {
                NextVisitDate = "No visit set";
            }



            // Example: server 3 and learner ID 42 give ProfileImages/s3_u42_mugshot.dat under the
            // documents folder. AssessorLearnersListViewModel builds the same path for each listed
            // user.
            string file = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ProfileImages"), "s" + _appStateHolder.SelectedServer + "_u" + learner.ID + "_mugshot.dat");
            ProfileImagePath = file;
            //Set Learner Status box ....
            bool isLearnerStatusEnabled = _organisationUtilService.GetOrganisationSettingFlag("UseLearnerStatus");
            // A null LearnerStatusID is looked up as ID 0 within the current OrganisationID.
            int statusID = learner.LearnerStatusID == null ? 0 : (int)learner.LearnerStatusID;
            var learnerStatus = _learnerStatusDataService.GetLearnerStatusById(_appStateHolder.OrganisationID, statusID);
            // A found status always supplies the text, but the box is shown only when the
            // organisation flag is on. With no status record, both the text and the visibility are
            // cleared.
            if (learnerStatus != null)
            {
                LearnerStatusText = learnerStatus.Title;
                ShowLearnerStatus = isLearnerStatusEnabled;
            }
            else
            {
                LearnerStatusText = "";
                ShowLearnerStatus = false;

            }

        }

        /// <summary>
        /// Tab1 opens AssessorDashboardViewModel, while Tab3 clears FromEvidencePicker and opens
        /// the evidence gallery.
        /// </summary>
        private async void OnTab1ButtonCommand() { await _navigationService.NavigateToAsync<AssessorDashboardViewModel>(this); }
        private async void OnTab3ButtonCommand()
        {
            _appStateHolder.FromEvidencePicker = false;

            await _navigationService.NavigateToAsync<EvidenceGalleryViewModel>(this);

        }



        #region Additions
        public ICommand OverviewButtonCommand
        {
            // Created on first read and cached with ??=, so the view keeps receiving the same
            // Command instance.
            get { return overviewButtonCommand ??= new Command(OverviewButton); }
        }
        void OverviewButton() { }
        private Command overviewButtonCommand;

        public ICommand EvidenceButtonCommand
        {
            get { return evidenceButtonCommand ??= new Command(EvidenceButton); }
        }
        /// <summary>
        /// Calls the async void Tab3 handler without awaiting it, so this action returns as soon as
        /// navigation starts.
        /// </summary>
        void EvidenceButton() { OnTab3ButtonCommand(); }
        private Command evidenceButtonCommand;
        #endregion
    }

}
