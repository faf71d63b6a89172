/*
 * Code-behind that passes the plan activity task attachment page's appearing and disappearing to
 * its PlanActivityTaskAttachmentViewModel after the base calls. BindingContext must hold that
 * type, or the cast throws.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlanActivityTaskAttachmentView : ContentPage
    {
        public PlanActivityTaskAttachmentView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((PlanActivityTaskAttachmentViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((PlanActivityTaskAttachmentViewModel)BindingContext).OnDisappearing();
        }
    }
}
