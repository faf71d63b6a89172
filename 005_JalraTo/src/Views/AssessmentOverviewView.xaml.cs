/*
 * Code-behind for the assessment overview page: after the base ContentPage handling, appearing and
 * disappearing go on to the AssessmentOverviewViewModel, which must already be its BindingContext.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssessmentOverviewView : ContentPage
    {
        public AssessmentOverviewView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((AssessmentOverviewViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((AssessmentOverviewViewModel)BindingContext).OnDisappearing();
        }
    }
}
