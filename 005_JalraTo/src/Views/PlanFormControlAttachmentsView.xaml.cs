/*
 * Forwards the page's appearing and disappearing events to its PlanFormControlAttachmentsViewModel
 * binding context after the base handler has run; the binding context must be of that type, or the
 * cast throws.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlanFormControlAttachmentsView : ContentPage
    {
        public PlanFormControlAttachmentsView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((PlanFormControlAttachmentsViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((PlanFormControlAttachmentsViewModel)BindingContext).OnDisappearing();
        }
    }
}
