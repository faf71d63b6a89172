/*
 * Carries one list box option with its control, item and label. Only IsSelected and the two
 * colours raise PropertyChanged through SetProperty.
 */
using Meldaro.Models.Database;
using Xamarin.Forms;

namespace JalraTo.Models
{
    /// <summary>
    /// One option of a multi-choice control shown as a list box item.
    /// </summary>
    public class ControlListBox : BindableModel
    {
        /// <summary>
        /// Backing fields for the notifying properties; setting an equal value raises no event.
        /// </summary>
        private bool _isSelected;
        private Color _checkBackGrd;
        private Color _checkTextColor;

        public Control Control { get; set; }

        public ControlItem ControlItem { get; set; }

        public string Label { get; set; }

        public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }

        public bool Enabled { get; set; }

        public Color CheckBackGrd { get => _checkBackGrd; set => SetProperty(ref _checkBackGrd, value); }

        public Color CheckTextColor { get => _checkTextColor; set => SetProperty(ref _checkTextColor, value); }
    }
}
