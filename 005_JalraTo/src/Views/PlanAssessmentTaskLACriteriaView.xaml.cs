/*
 * Forwards the page's appearing and disappearing events to its
 * PlanAssessmentTaskLACriteriaViewModel binding context once the base handler has run; any other
 * binding context type makes the cast throw.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlanAssessmentTaskLACriteriaView : ContentPage
    {
        public PlanAssessmentTaskLACriteriaView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((PlanAssessmentTaskLACriteriaViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((PlanAssessmentTaskLACriteriaViewModel)BindingContext).OnDisappearing();
        }
    }
}
