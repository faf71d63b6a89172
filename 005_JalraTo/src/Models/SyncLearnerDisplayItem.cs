using Meldaro.Models.Database;

namespace JalraTo.Models
{
    /// <summary>
    /// A learner's row on the learner sync page: whether to sync them, the days of assessments to
    /// fetch, and how their sync went.
    /// </summary>
    public class SyncLearnerDisplayItem : BindableModel
    {
        public User Learner { get; set; }

        public string ElementName { get; set; }

        private bool _isSelected = true;
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        private string _workAssessmentRange;
        public string WorkAssessmentRange
        {
            get => _workAssessmentRange;
            set => SetProperty(ref _workAssessmentRange, value);
        }

        private bool _syncStarted;
        public bool SyncStarted
        {
            get => _syncStarted;
            set => SetProperty(ref _syncStarted, value);
        }

        private bool _syncSuccessful;
        public bool SyncSuccessful
        {
            get => _syncSuccessful;
            set => SetProperty(ref _syncSuccessful, value);
        }

        private bool _syncFailed;
        public bool SyncFailed
        {
            get => _syncFailed;
            set => SetProperty(ref _syncFailed, value);
        }
    }
}
