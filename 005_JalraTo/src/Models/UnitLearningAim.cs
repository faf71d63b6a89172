using Meldaro.Models.Database;
using Xamarin.Forms;

namespace JalraTo.Models
{
    /// <summary>
    /// A unit of a learner's learning aim, as listed on the unit screens. A tick or untick sends
    /// "UnitLearningAim_CheckBox_Selected" or "UnitLearningAim_CheckBox_DeSelected" to the unit
    /// screen that shows the box.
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

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked != value)
                {
                    SetProperty(ref _isChecked, value);
                    MessagingCenter.Send(this, value ? "UnitLearningAim_CheckBox_Selected" : "UnitLearningAim_CheckBox_DeSelected", value);
                }
            }
        }
    }
}
