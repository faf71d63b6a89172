/*
 * Code-behind for the create-assessment page: once the base ContentPage has handled them,
 * appearing and disappearing go on to the AssessmentCreateViewModel, which must already be the
 * page's BindingContext.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssessmentCreateView : ContentPage
    {
        public AssessmentCreateView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((AssessmentCreateViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((AssessmentCreateViewModel)BindingContext).OnDisappearing();
        }
    }
}
