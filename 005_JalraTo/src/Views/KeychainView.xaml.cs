/*
 * Code-behind that passes the keychain page's appearing and disappearing to its KeychainViewModel
 * after the base calls. BindingContext has to hold that type before the page shows.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KeychainView : ContentPage
    {
        public KeychainView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((KeychainViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((KeychainViewModel)BindingContext).OnDisappearing();
        }
    }
}
