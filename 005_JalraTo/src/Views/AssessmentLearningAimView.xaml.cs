/*
 * Forwards the learning aim page's appearing and disappearing, after base handling, to the
 * AssessmentLearningAimViewModel in BindingContext. A missing or differently typed context makes
 * these calls throw.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssessmentLearningAimView : ContentPage
    {
        public AssessmentLearningAimView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((AssessmentLearningAimViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((AssessmentLearningAimViewModel)BindingContext).OnDisappearing();
        }
    }
}
