/*
 * Code-behind that passes the learning aim unit page's appearing and disappearing to its
 * AssessmentLearningAimUnitViewModel after the base calls. BindingContext has to hold that type
 * before the page shows.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssessmentLearningAimUnitView : ContentPage
    {
        public AssessmentLearningAimUnitView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((AssessmentLearningAimUnitViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((AssessmentLearningAimUnitViewModel)BindingContext).OnDisappearing();
        }
    }
}
