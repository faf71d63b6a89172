/*
 * Forwards the page's appearing and disappearing events to its ReviewFormTextControlViewModel
 * binding context after the base handler. It also turns the editor's Unfocused event into a run of
 * the view model's UnfocusedCommand with a null parameter. The binding context must be of that
 * type, or each cast throws.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReviewFormTextControlView : ContentPage
    {
        public ReviewFormTextControlView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((ReviewFormTextControlViewModel)BindingContext).OnAppearing();
        }

        /// <summary>
        /// The text is saved as the editor loses focus.
        /// </summary>
        private void OnUnfocused(object sender, FocusEventArgs e)
        {
            ((ReviewFormTextControlViewModel)BindingContext).UnfocusedCommand.Execute(null);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((ReviewFormTextControlViewModel)BindingContext).OnDisappearing();
        }
    }
}
