using Xamarin.Forms;

namespace JalraTo.Models
{
    /// <summary>
    /// An outcome (element) of a unit with a tick box. A tick or untick sends
    /// "Outcome_CheckBox_Selected" or "Outcome_CheckBox_DeSelected" to the outcome screen that
    /// shows the box.
    /// </summary>
    public class OutcomeCheckbox : BindableModel
    {
        private bool _isChecked;

        public int ElementID { get; set; }

        public int ElementMobileID { get; set; }

        public int UnitMobileID { get; set; }

        public string OutcomeName { get; set; }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked != value)
                {
                    SetProperty(ref _isChecked, value);
                    MessagingCenter.Send(this, value ? "Outcome_CheckBox_Selected" : "Outcome_CheckBox_DeSelected", value);
                }
            }
        }

        public string Count { get; set; }
    }
}
