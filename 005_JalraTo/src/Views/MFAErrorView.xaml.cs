/*
 * Code-behind that hands the MFA error page's appearing and disappearing to its MFAErrorViewModel
 * after the base calls. BindingContext must be that view model before the page shows.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MFAErrorView : ContentPage
    {
        public MFAErrorView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((MFAErrorViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((MFAErrorViewModel)BindingContext).OnDisappearing();
        }
    }
}
