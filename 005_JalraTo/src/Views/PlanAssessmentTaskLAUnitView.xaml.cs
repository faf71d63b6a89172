/*
 * Forwards the page's appearing and disappearing events to its PlanAssessmentTaskLAUnitViewModel
 * binding context after the base handler; the binding context must be of that type, or the cast
 * throws.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlanAssessmentTaskLAUnitView : ContentPage
    {
        public PlanAssessmentTaskLAUnitView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((PlanAssessmentTaskLAUnitViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((PlanAssessmentTaskLAUnitViewModel)BindingContext).OnDisappearing();
        }
    }
}
