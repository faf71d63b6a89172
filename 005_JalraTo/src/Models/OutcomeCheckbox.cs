namespace JalraTo.Models
{
    /// <summary>
    /// An outcome (element) of a unit with a tick box.
    /// </summary>
    public class OutcomeCheckbox : BindableModel
    {
        private bool _isChecked;

        public int ElementID { get; set; }

        public int UnitMobileID { get; set; }

        public string OutcomeName { get; set; }

        public bool IsChecked { get => _isChecked; set => SetProperty(ref _isChecked, value); }

        public string Count { get; set; }
    }
}
