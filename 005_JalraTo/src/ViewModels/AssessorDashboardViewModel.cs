/*
 * Shows the logged-in assessor's name and eight record counts, and opens the assessment, plan and
 * review lists or the settings page through the navigation service. The counts are reloaded from
 * the assessment, review and plan util services each time the page appears. Nothing refreshes them
 * between appearances, so they show the store as it was when the page last appeared. Each count is
 * the length of the list a util call returns, with the logged-in user passed as both arguments.
 */
using System.Windows.Input;
using Meldaro.Services.Util.Interfaces;
using Ninject;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// The assessor's own dashboard, the first tab of the learner dashboard: the counts across all
    /// the assessor's learners, and the lists, where a new record asks for its learner first.
    /// </summary>
    public class AssessorDashboardViewModel : BaseViewModel
    {
        #region External Bindings
        /// <summary>
        /// Each command property builds a new Command on every read; each handler pushes one page
        /// and passes no parameter.
        /// </summary>
        public ICommand AssessmentsButtonCommand => new Command(OnAssessmentsButtonCommand);
        public ICommand PlansButtonCommand => new Command(OnPlansButtonCommand);
        public ICommand ReviewsButtonCommand => new Command(OnReviewsButtonCommand);
        public ICommand SettingsButtonCommand => new Command(OnSettingsButtonCommand);
        #endregion

        /// <summary>
        /// Resolved from the container as each view model is built; the user, navigation and app
        /// state services used below are inherited from the base view model.
        /// </summary>
        readonly IAssessmentUtilService _assessmentUtilService = App.Container.Get<IAssessmentUtilService>();
        readonly IReviewUtilService _reviewUtilService = App.Container.Get<IReviewUtilService>();
        readonly IPlanUtilService _planUtilService = App.Container.Get<IPlanUtilService>();

        #region Bindable Properties
        private string _userFullName;
        public string UserFullName
        {
            get => _userFullName;
            set => SetProperty(ref _userFullName, value);
        }

        /// <summary>
        /// Like every count here, set only in OnAppearing, so the bound label keeps the value from
        /// the last appearing.
        /// </summary>
        private int _assessmentPendingCount;
        public int AssessmentPendingCount
        {
            get => _assessmentPendingCount;
            set => SetProperty(ref _assessmentPendingCount, value);
        }

        private int _assessmentUpcomingCount;
        public int AssessmentUpcomingCount
        {
            get => _assessmentUpcomingCount;
            set => SetProperty(ref _assessmentUpcomingCount, value);
        }

        private int _assessmentSyncReadyCount;
        public int AssessmentSyncReadyCount
        {
            get => _assessmentSyncReadyCount;
            set => SetProperty(ref _assessmentSyncReadyCount, value);
        }

        private int _reviewScheduledCount;
        public int ReviewScheduledCount
        {
            get => _reviewScheduledCount;
            set => SetProperty(ref _reviewScheduledCount, value);
        }

        private int _reviewPendingCount;
        public int ReviewPendingCount
        {
            get => _reviewPendingCount;
            set => SetProperty(ref _reviewPendingCount, value);
        }

        private int _reviewSyncReadyCount;
        public int ReviewSyncReadyCount
        {
            get => _reviewSyncReadyCount;
            set => SetProperty(ref _reviewSyncReadyCount, value);
        }

        private int _planPendingCount;
        public int PlanPendingCount
        {
            get => _planPendingCount;
            set => SetProperty(ref _planPendingCount, value);
        }

        private int _planSyncReadyCount;
        public int PlanSyncReadyCount
        {
            get => _planSyncReadyCount;
            set => SetProperty(ref _planSyncReadyCount, value);
        }
        #endregion

        /// <summary>
        /// The assessor is both users of the counts, which then take in every learner's records;
        /// the lists opened from here ask for a learner when creating.
        /// </summary>
        public override void OnAppearing()
        {
            _userUtilService.SetAssessorDashboard();
            // A logged-in user must be set, since its FullName is read directly; the same object
            // is the first and the second argument of every count call below.
            var assessor = _appStateHolder.LoggedInUser;
            UserFullName = assessor.FullName;
            AssessmentPendingCount = _assessmentUtilService.GetAllPendingAssessments(assessor, assessor).Count;
            AssessmentUpcomingCount = _assessmentUtilService.GetAllUpcomingAssessments(assessor, assessor).Count;
            AssessmentSyncReadyCount = _assessmentUtilService.GetAllSyncReadyAssessments(assessor, assessor).Count;
            ReviewScheduledCount = _reviewUtilService.GetAllScheduledReviews(assessor, assessor).Count;
            // The pending reviews are the started ones, as counted by GetAllStartedReviews.
            ReviewPendingCount = _reviewUtilService.GetAllStartedReviews(assessor, assessor).Count;
            ReviewSyncReadyCount = _reviewUtilService.GetAllSyncReadyReviews(assessor, assessor).Count;
            PlanPendingCount = _planUtilService.GetAllPendingPlans(assessor, assessor).Count;
            PlanSyncReadyCount = _planUtilService.GetAllSyncReadyPlans(assessor, assessor).Count;
        }

        /// <summary>
        /// With no parameter, NavigationService sets the list view model's Parameter to null and
        /// pushes JalraTo.Views.AssessmentsListView, the page its naming rule finds for
        /// AssessmentsListViewModel.
        /// </summary>
        private async void OnAssessmentsButtonCommand()
        {
            await _navigationService.NavigateToAsync<AssessmentsListViewModel>(this);
        }

        private async void OnPlansButtonCommand()
        {
            await _navigationService.NavigateToAsync<PlansListViewModel>(this);
        }

        private async void OnReviewsButtonCommand()
        {
            await _navigationService.NavigateToAsync<ReviewsListViewModel>(this);
        }

        /// <summary>
        /// Settings opens the same way: SettingsViewModel maps to the page
        /// JalraTo.Views.SettingsView, which is pushed onto the main navigation stack.
        /// </summary>
        private async void OnSettingsButtonCommand()
        {
            await _navigationService.NavigateToAsync<SettingsViewModel>(this);
        }
    }
}
