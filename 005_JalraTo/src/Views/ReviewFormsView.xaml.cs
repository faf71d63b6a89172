/*
 * Forwards the page's lifecycle events to its ReviewFormsViewModel binding context after the base
 * handler; the binding context must be of that type, or the cast throws.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReviewFormsView : ContentPage
    {
        public ReviewFormsView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((ReviewFormsViewModel)BindingContext).AssessorButton = AssessorButton;
            ((ReviewFormsViewModel)BindingContext).LearnerButton = LearnerButton;
            ((ReviewFormsViewModel)BindingContext).EmployerButton = EmployerButton;
            ((ReviewFormsViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((ReviewFormsViewModel)BindingContext).OnDisappearing();
        }
    }
}
