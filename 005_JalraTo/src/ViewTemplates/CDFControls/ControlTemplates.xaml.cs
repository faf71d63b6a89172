using System.Windows.Input;
using JalraTo.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.ViewTemplates.CDFControls
{
    /// <summary>
    /// The form control layouts and the ControlTemplateSelector that picks among them; a form
    /// page merges them into its resources.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ControlTemplates : ResourceDictionary
    {
        /// <summary>
        /// The command a field runs, with its control, once the user has changed it: a text field
        /// as it loses focus, a date field as a date is picked (the date is the control's data).
        /// </summary>
        public static readonly BindableProperty ChangedCommandProperty = BindableProperty.CreateAttached("ChangedCommand", typeof(ICommand), typeof(ControlTemplates), null, propertyChanged: OnChangedCommandSet);

        public ControlTemplates()
        {
            InitializeComponent();
        }

        public static ICommand GetChangedCommand(BindableObject view) => (ICommand)view.GetValue(ChangedCommandProperty);

        public static void SetChangedCommand(BindableObject view, ICommand value) => view.SetValue(ChangedCommandProperty, value);

        private static void OnChangedCommandSet(BindableObject bindable, object oldValue, object newValue)
        {
            if (oldValue != null)
            {
                return;
            }
            if (bindable is DatePicker datePicker)
            {
                datePicker.DateSelected += (sender, e) =>
                {
                    if (datePicker.BindingContext is CustomDataFormUI control)
                    {
                        control.Data = e.NewDate.ToShortDateString();
                        GetChangedCommand(datePicker)?.Execute(control);
                    }
                };
            }
            else
            {
                ((VisualElement)bindable).Unfocused += (sender, e) => GetChangedCommand(bindable)?.Execute(((VisualElement)bindable).BindingContext);
            }
        }
    }
}
