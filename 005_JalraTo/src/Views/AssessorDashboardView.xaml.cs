/*
 * Code-behind for the assessor dashboard. It forwards only appearing to the
 * AssessorDashboardViewModel in BindingContext, so the view model is told nothing when the page is
 * hidden.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssessorDashboardView : ContentPage
    {
        public AssessorDashboardView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((AssessorDashboardViewModel)BindingContext).OnAppearing();
        }
    }
}
