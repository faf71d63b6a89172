/*
 * Code-behind for a page that forwards its lifecycle events to a
 * PlanAssessmentTaskCriteriaViewModel binding context, after the base page handler has run; the
 * binding context must be of that type, or the cast throws.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlanAssessmentTaskCriteriaView : ContentPage
    {
        public PlanAssessmentTaskCriteriaView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((PlanAssessmentTaskCriteriaViewModel)BindingContext).OutcomeUnitButton = OutcomeUnitButton;
            ((PlanAssessmentTaskCriteriaViewModel)BindingContext).CriteriaButton = CriteriaButton;
            ((PlanAssessmentTaskCriteriaViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((PlanAssessmentTaskCriteriaViewModel)BindingContext).OnDisappearing();
        }
    }
}
