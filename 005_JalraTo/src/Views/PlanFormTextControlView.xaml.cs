/*
 * Forwards the page's appearing and disappearing events to its PlanFormTextControlViewModel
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
    public partial class PlanFormTextControlView : ContentPage
    {
        public PlanFormTextControlView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((PlanFormTextControlViewModel)BindingContext).OnAppearing();
        }

        /// <summary>
        /// The text is saved as the editor loses focus.
        /// </summary>
        private void OnUnfocused(object sender, FocusEventArgs e)
        {
            ((PlanFormTextControlViewModel)BindingContext).UnfocusedCommand.Execute(null);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((PlanFormTextControlViewModel)BindingContext).OnDisappearing();
        }
    }
}
