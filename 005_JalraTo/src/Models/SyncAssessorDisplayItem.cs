/*
 * The constructor copies six numeric settings from app state as text so the page can edit them.
 * The properties notify on each change. SetRanges parses all six and writes them back only when
 * every one is a whole number of zero or more. IsSelected starts true.
 */
using System.Linq;
using Meldaro.Models.Models.Interfaces;

namespace JalraTo.Models
{
    /// <summary>
    /// The assessor's row on the learner sync page: whether the organisation's data is synced, and
    /// the ranges, in days (the visit period in minutes), as typed. The sync settings page edits
    /// the same ranges.
    /// </summary>
    public class SyncAssessorDisplayItem : BindableModel
    {
        /// <summary>
        /// Each value is read once here, so later changes to app state don't reach this item.
        /// </summary>
        public SyncAssessorDisplayItem(IAppStateHolder appStateHolder)
        {
            // ToString uses the current culture; the parse in SetRanges uses it too.
            AssessmentRange = appStateHolder.AssessmentRange.ToString();
            ReviewFromRange = appStateHolder.ReviewFromRange.ToString();
            ReviewToRange = appStateHolder.ReviewToRange.ToString();
            ReviewVisitDefaultPeriod = appStateHolder.ReviewVisitDefaultPeriod.ToString();
            PlanFromRange = appStateHolder.PlanFromRange.ToString();
            PlanToRange = appStateHolder.PlanToRange.ToString();
        }

        public string ElementName { get; set; }

        /// <summary>
        /// Starts selected until the user clears it.
        /// </summary>
        private bool _isSelected = true;
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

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

        /// <summary>
        /// Stores the ranges as typed into app state, all of them or, when one isn't a whole
        /// number, none.
        /// </summary>
        public bool SetRanges(IAppStateHolder appStateHolder)
        {
            // Each text maps to its number, or to -1 when it isn't a whole number of zero or more:
            // "12" gives 12, "0" gives 0, and "-3", "abc" or "" give -1.
            var ranges = new[] { AssessmentRange, ReviewFromRange, ReviewToRange, ReviewVisitDefaultPeriod, PlanFromRange, PlanToRange }
                .Select(text => int.TryParse(text, out var value) && value >= 0 ? value : -1).ToArray();
            // A single invalid entry rejects the whole set, so app state is never left partly
            // updated.
            if (ranges.Any(value => value < 0))
            {
                return false;
            }
            // These indices follow the order of the array above, so reordering one without the
            // other would swap settings.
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
