/*
 * Forwards the page's appearing and disappearing events to its ReviewUnitListViewModel binding
 * context after the base handler; the binding context must be of that type, or the cast throws.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReviewUnitListView : ContentPage
    {
        public ReviewUnitListView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((ReviewUnitListViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((ReviewUnitListViewModel)BindingContext).OnDisappearing();
        }
    }
}
