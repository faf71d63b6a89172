/*
 * Code-behind that hands the learner filter page's appearing and disappearing to its
 * AssessorLearnersFilterViewModel after the base calls. BindingContext must hold that type, or the
 * cast throws.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssessorLearnersFilterView : ContentPage
    {
        public AssessorLearnersFilterView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((AssessorLearnersFilterViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((AssessorLearnersFilterViewModel)BindingContext).OnDisappearing();
        }
    }
}
