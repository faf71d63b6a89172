using Xamarin.Forms;

namespace JalraTo.Models
{
    /// <summary>
    /// A criterion (rule) with a tick box and, on the progress screens, its coverage figures. A
    /// tick or untick sends "Rule_CheckBox_Selected" or "Rule_CheckBox_DeSelected" to the criteria
    /// screen that shows the box.
    /// </summary>
    public class RuleCheckbox : BindableModel
    {
        private bool _isChecked;

        public int RuleID { get; set; }

        public string RuleName { get; set; }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked != value)
                {
                    SetProperty(ref _isChecked, value);
                    MessagingCenter.Send(this, value ? "Rule_CheckBox_Selected" : "Rule_CheckBox_DeSelected", value);
                }
            }
        }

        public bool IsCompleted { get; set; }

        public int Needed { get; set; }

        public int Covered { get; set; }

        public string ProgressString { get; set; }

        public string RatioString { get; set; }
    }
}
