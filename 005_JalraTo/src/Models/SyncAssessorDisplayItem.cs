namespace JalraTo.Models
{
    /// <summary>
    /// The assessor's row on the learner sync page: whether the organisation's data is synced, and
    /// the ranges, in days (the visit period in minutes), as typed.
    /// </summary>
    public class SyncAssessorDisplayItem : BindableModel
    {
        public string ElementName { get; set; }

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
    }
}
