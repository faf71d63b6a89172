/*
 * Code-behind for the assessment attachments page, which passes the page's appearing and
 * disappearing on to its view model after the base handling. BindingContext must already be an
 * AssessmentAttachmentsViewModel, or the cast or the call throws.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssessmentAttachmentsView : ContentPage
    {
        public AssessmentAttachmentsView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((AssessmentAttachmentsViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((AssessmentAttachmentsViewModel)BindingContext).OnDisappearing();
        }
    }
}
