/*
 * Forwards the plan activity task page's appearing and disappearing, after base handling, to the
 * PlanActivityTaskViewModel in BindingContext. That context must be set before the page shows.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlanActivityTaskView : ContentPage
    {
        public PlanActivityTaskView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((PlanActivityTaskViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((PlanActivityTaskViewModel)BindingContext).OnDisappearing();
        }
    }
}
