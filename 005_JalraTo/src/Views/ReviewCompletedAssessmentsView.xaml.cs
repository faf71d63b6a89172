/*
 * Forwards the page's appearing and disappearing events to its ReviewCompletedAssessmentsViewModel
 * binding context after the base handler has run; the binding context must be of that type, or the
 * cast throws.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReviewCompletedAssessmentsView : ContentPage
    {
        public ReviewCompletedAssessmentsView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((ReviewCompletedAssessmentsViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((ReviewCompletedAssessmentsViewModel)BindingContext).OnDisappearing();
        }
    }
}
