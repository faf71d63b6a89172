/*
 * Code-behind for the assessor's learner list: after base handling, appearing and disappearing go
 * on to the AssessorLearnersListViewModel, which must already be set as BindingContext.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssessorLearnersListView : ContentPage
    {
        public AssessorLearnersListView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((AssessorLearnersListViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((AssessorLearnersListViewModel)BindingContext).OnDisappearing();
        }
    }
}
