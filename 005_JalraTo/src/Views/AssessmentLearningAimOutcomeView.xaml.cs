/*
 * Code-behind for the learning aim outcome page, forwarding appearing and disappearing to the
 * AssessmentLearningAimOutcomeViewModel in BindingContext once the base ContentPage handling has
 * run; that context must be set first.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssessmentLearningAimOutcomeView : ContentPage
    {
        public AssessmentLearningAimOutcomeView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((AssessmentLearningAimOutcomeViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((AssessmentLearningAimOutcomeViewModel)BindingContext).OnDisappearing();
        }
    }
}
