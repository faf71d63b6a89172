/*
 * Forwards the page's appearing and disappearing events to its ReviewFormControlsViewModel binding
 * context after the base handler; the binding context must be of that type, or the cast throws.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReviewFormControlsView : ContentPage
    {
        public ReviewFormControlsView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((ReviewFormControlsViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((ReviewFormControlsViewModel)BindingContext).OnDisappearing();
        }
    }
}
