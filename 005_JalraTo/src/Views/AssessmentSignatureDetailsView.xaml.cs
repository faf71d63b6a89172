/*
 * Code-behind that passes the signature details page's appearing and disappearing to its
 * AssessmentSignatureDetailsViewModel after the base calls. BindingContext must be that type
 * before the page shows.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssessmentSignatureDetailsView : ContentPage
    {
        public AssessmentSignatureDetailsView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((AssessmentSignatureDetailsViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((AssessmentSignatureDetailsViewModel)BindingContext).OnDisappearing();
        }
    }
}
