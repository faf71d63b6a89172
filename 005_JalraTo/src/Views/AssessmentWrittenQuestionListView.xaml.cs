/*
 * Code-behind for the written question list page: after the base ContentPage handling, appearing
 * and disappearing go to the AssessmentWrittenQuestionListViewModel, which must already be the
 * page's BindingContext, or the cast throws.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssessmentWrittenQuestionListView : ContentPage
    {
        public AssessmentWrittenQuestionListView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((AssessmentWrittenQuestionListViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((AssessmentWrittenQuestionListViewModel)BindingContext).OnDisappearing();
        }
    }
}
