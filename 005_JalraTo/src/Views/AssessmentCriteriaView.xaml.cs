/*
 * Code-behind that hands the criteria page's appearing and disappearing to its
 * AssessmentCriteriaViewModel after the base calls. A BindingContext of any other type makes the
 * cast throw.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssessmentCriteriaView : ContentPage
    {
        public AssessmentCriteriaView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((AssessmentCriteriaViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((AssessmentCriteriaViewModel)BindingContext).OnDisappearing();
        }
    }
}
