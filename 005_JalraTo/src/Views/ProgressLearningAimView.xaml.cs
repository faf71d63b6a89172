/*
 * Forwards the page's appearing and disappearing events to its ProgressLearningAimViewModel
 * binding context after the base handler; the binding context must be of that type, or the cast
 * throws.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgressLearningAimView : ContentPage
    {
        public ProgressLearningAimView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((ProgressLearningAimViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((ProgressLearningAimViewModel)BindingContext).OnDisappearing();
        }
    }
}
