/*
 * Code-behind for the MFA setup page: after base ContentPage handling, appearing and disappearing
 * go on to the MFASetupViewModel, which must already be the page's BindingContext.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MFASetupView : ContentPage
    {
        public MFASetupView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((MFASetupViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((MFASetupViewModel)BindingContext).OnDisappearing();
        }
    }
}
