/*
 * Forwards the page's appearing and disappearing events to its
 * PlanFormDataTableRowControlsViewModel binding context after the base handler has run; the
 * binding context must be of that type, or the cast throws.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlanFormDataTableRowControlsView : ContentPage
    {
        public PlanFormDataTableRowControlsView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((PlanFormDataTableRowControlsViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((PlanFormDataTableRowControlsViewModel)BindingContext).OnDisappearing();
        }
    }
}
