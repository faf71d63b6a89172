/*
 * Forwards the page's appearing and disappearing events to its ReviewFormDataTableRowsViewModel
 * binding context after the base handler; the binding context must be of that type, or the cast
 * throws.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReviewFormDataTableRowsView : ContentPage
    {
        public ReviewFormDataTableRowsView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((ReviewFormDataTableRowsViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((ReviewFormDataTableRowsViewModel)BindingContext).OnDisappearing();
        }
    }
}
