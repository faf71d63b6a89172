/*
 * Holds one row's content for a data form list. Title, Data and IsChecked notify bound views
 * through SetProperty when their value changes. The other properties raise no PropertyChanged, so
 * a bound view isn't told when they are set later.
 */
using Meldaro.Models.Database;
using Telerik.XamarinForms.RichTextEditor;
using Xamarin.Forms;

namespace JalraTo.Models
{
    /// <summary>
    /// One row of a custom data form screen: a form, a section or a control with its data.
    /// </summary>
    public class CustomDataFormUI : BindableModel
    {
        /// <summary>
        /// Backing fields of the three notifying properties; setting an equal value raises no
        /// event.
        /// </summary>
        private string _title;
        private string _data;
        private bool _isChecked;

        public Control Control { get; set; }

        public CustomForm Form { get; set; }

        public int FormID { get; set; }

        public string Title { get => _title; set => SetProperty(ref _title, value); }

        public string Data { get => _data; set => SetProperty(ref _data, value); }

        public bool IsChecked { get => _isChecked; set => SetProperty(ref _isChecked, value); }

        /// <summary>
        /// ShowWarning, ShowTick, TextColour and ValidationText don't notify, so a row shown before
        /// they change keeps its old look.
        /// </summary>
        public bool ShowWarning { get; set; }

        public bool ShowTick { get; set; }

        public Color TextColour { get; set; }

        public string ValidationText { get; set; }

        public RichTextSource RadRichTextSource { get; set; }

        public PickerControl PickerControl { get; set; }

        public int Height { get; set; }

        public int Minimum { get; set; }

        public int Maximum { get; set; }

        public int Columns { get; set; }

        public int Attachments { get; set; }

        public bool Mandatory { get; set; }

        public bool Enabled { get; set; }
    }
}
