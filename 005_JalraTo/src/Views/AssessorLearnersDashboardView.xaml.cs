/*
 * Compiled XAML page that relays its appearing and disappearing lifecycle events to its view
 * model, after the base page handles each one.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssessorLearnersDashboardView : ContentPage
    {
        public AssessorLearnersDashboardView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Assumes BindingContext already holds an AssessorLearnersDashboardViewModel; if it is
        /// null or of another type, the cast or call throws.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((AssessorLearnersDashboardViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((AssessorLearnersDashboardViewModel)BindingContext).OnDisappearing();
        }
    }
}
