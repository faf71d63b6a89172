/*
 * Forwards the page's lifecycle events to its PlanFormsViewModel binding context after the base
 * handler; the binding context must be of that type, or the cast throws.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlanFormsView : ContentPage
    {
        public PlanFormsView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((PlanFormsViewModel)BindingContext).AssessorButton = AssessorButton;
            ((PlanFormsViewModel)BindingContext).LearnerButton = LearnerButton;
            ((PlanFormsViewModel)BindingContext).EmployerButton = EmployerButton;
            ((PlanFormsViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((PlanFormsViewModel)BindingContext).OnDisappearing();
        }
    }
}
