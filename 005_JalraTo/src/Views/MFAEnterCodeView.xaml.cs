/*
 * Forwards the code entry page's appearing and disappearing, after base handling, to the
 * MFAEnterCodeViewModel in BindingContext. A context of any other type makes the cast throw.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MFAEnterCodeView : ContentPage
    {
        public MFAEnterCodeView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((MFAEnterCodeViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((MFAEnterCodeViewModel)BindingContext).OnDisappearing();
        }
    }
}
