namespace JalraTo.Models
{
    /// <summary>
    /// A criterion (rule) with a tick box and, on the progress screens, its coverage figures.
    /// </summary>
    public class RuleCheckbox : BindableModel
    {
        private bool _isChecked;

        public int RuleID { get; set; }

        public string RuleName { get; set; }

        public bool IsChecked { get => _isChecked; set => SetProperty(ref _isChecked, value); }

        public bool IsCompleted { get; set; }

        public int Needed { get; set; }

        public int Covered { get; set; }

        public string ProgressString { get; set; }

        public string RatioString { get; set; }
    }
}
