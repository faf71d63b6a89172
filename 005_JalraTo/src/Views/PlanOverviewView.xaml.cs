using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlanOverviewView : ContentPage
    {
        /// <summary>
        /// The page has no view model of its own; the navigation service hands it the plan's
        /// overview view model.
        /// </summary>
        public PlanOverviewView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((PlanOverviewViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((PlanOverviewViewModel)BindingContext).OnDisappearing();
        }
    }
}
