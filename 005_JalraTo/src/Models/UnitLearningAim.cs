using Meldaro.Models.Database;

namespace JalraTo.Models
{
    /// <summary>
    /// A unit of a learner's learning aim, as listed on the unit screens.
    /// </summary>
    public class UnitLearningAim : BindableModel
    {
        private bool _isChecked;

        public int LearningAimID { get; set; }

        public Unit Unit { get; set; }

        public string UnitText { get; set; }

        public string Progress { get; set; }

        public string Count { get; set; }

        public bool IsVisible { get; set; }

        public bool IsChecked { get => _isChecked; set => SetProperty(ref _isChecked, value); }
    }
}
