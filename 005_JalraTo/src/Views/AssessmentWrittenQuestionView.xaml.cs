/*
 * Forwards the written question page's appearing and disappearing, after base handling, to the
 * AssessmentWrittenQuestionViewModel in BindingContext. That context must be set before the page
 * first shows.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssessmentWrittenQuestionView : ContentPage
    {
        public AssessmentWrittenQuestionView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((AssessmentWrittenQuestionViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((AssessmentWrittenQuestionViewModel)BindingContext).OnDisappearing();
        }
    }
}
