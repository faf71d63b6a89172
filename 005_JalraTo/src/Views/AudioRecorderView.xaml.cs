/*
 * Forwards the audio recorder page's appearing and disappearing to its
 * AssessorLearnersFilterViewModel's counterpart, the AudioRecorderViewModel in BindingContext,
 * after the base ContentPage calls run.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AudioRecorderView : ContentPage
    {
        public AudioRecorderView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((AudioRecorderViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((AudioRecorderViewModel)BindingContext).OnDisappearing();
        }
    }
}
