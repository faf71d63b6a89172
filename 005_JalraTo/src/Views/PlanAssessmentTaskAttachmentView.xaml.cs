/*
 * Code-behind for the plan assessment task attachment page: after the base calls, appearing and
 * disappearing go on to the PlanAssessmentTaskAttachmentViewModel, which must already be set as
 * its BindingContext.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlanAssessmentTaskAttachmentView : ContentPage
    {
        public PlanAssessmentTaskAttachmentView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((PlanAssessmentTaskAttachmentViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((PlanAssessmentTaskAttachmentViewModel)BindingContext).OnDisappearing();
        }
    }
}
