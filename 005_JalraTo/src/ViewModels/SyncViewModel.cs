using System.Linq;
using System.Windows.Input;
using Meldaro.Models.Models.Interfaces;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// The sync settings screen opened from Settings: the ranges the learner sync asks the server
    /// for. Saving sends "UpdateAssessmentCountsMessage" so the dashboard counts again.
    /// </summary>
    public class SyncViewModel : BaseViewModel
    {
        public ICommand SaveButtonCommand => new Command(OnSaveButtonCommand);

        private string _assessmentRange;
        public string AssessmentRange
        {
            get => _assessmentRange;
            set => SetProperty(ref _assessmentRange, value);
        }

        private string _reviewFromRange;
        public string ReviewFromRange
        {
            get => _reviewFromRange;
            set => SetProperty(ref _reviewFromRange, value);
        }

        private string _reviewToRange;
        public string ReviewToRange
        {
            get => _reviewToRange;
            set => SetProperty(ref _reviewToRange, value);
        }

        private string _reviewVisitDefaultPeriod;
        public string ReviewVisitDefaultPeriod
        {
            get => _reviewVisitDefaultPeriod;
            set => SetProperty(ref _reviewVisitDefaultPeriod, value);
        }

        private string _planFromRange;
        public string PlanFromRange
        {
            get => _planFromRange;
            set => SetProperty(ref _planFromRange, value);
        }

        private string _planToRange;
        public string PlanToRange
        {
            get => _planToRange;
            set => SetProperty(ref _planToRange, value);
        }

        public SyncViewModel()
        {
            Title = "Sync settings";
            AssessmentRange = _appStateHolder.AssessmentRange.ToString();
            ReviewFromRange = _appStateHolder.ReviewFromRange.ToString();
            ReviewToRange = _appStateHolder.ReviewToRange.ToString();
            ReviewVisitDefaultPeriod = _appStateHolder.ReviewVisitDefaultPeriod.ToString();
            PlanFromRange = _appStateHolder.PlanFromRange.ToString();
            PlanToRange = _appStateHolder.PlanToRange.ToString();
        }

        private async void OnSaveButtonCommand()
        {
            if (!SetRanges(_appStateHolder, AssessmentRange, ReviewFromRange, ReviewToRange, ReviewVisitDefaultPeriod, PlanFromRange, PlanToRange))
            {
                await MainPage.DisplayAlert("Sync settings", "Please enter each range as a whole number of days (the visit period in minutes).", "OK");
                return;
            }
            await _navigationService.GoBackAsync();
            MessagingCenter.Send(this, "UpdateAssessmentCountsMessage");
        }

        /// <summary>
        /// Stores the ranges as typed into app state, all of them or, when one isn't a whole
        /// number, none.
        /// </summary>
        public static bool SetRanges(IAppStateHolder appStateHolder, string assessment, string reviewFrom, string reviewTo, string visitPeriod, string planFrom, string planTo)
        {
            var ranges = new[] { assessment, reviewFrom, reviewTo, visitPeriod, planFrom, planTo }
                .Select(text => int.TryParse(text, out var value) && value >= 0 ? value : -1).ToArray();
            if (ranges.Any(value => value < 0))
            {
                return false;
            }
            appStateHolder.AssessmentRange = ranges[0];
            appStateHolder.ReviewFromRange = ranges[1];
            appStateHolder.ReviewToRange = ranges[2];
            appStateHolder.ReviewVisitDefaultPeriod = ranges[3];
            appStateHolder.PlanFromRange = ranges[4];
            appStateHolder.PlanToRange = ranges[5];
            return true;
        }
    }
}
