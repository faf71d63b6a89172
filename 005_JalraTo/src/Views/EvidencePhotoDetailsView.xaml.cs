using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    /// <summary>
    /// The details of a photo: the view model reads the evidence from the app state as the page
    /// appears.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EvidencePhotoDetailsView : ContentPage
    {
        public EvidencePhotoDetailsView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((EvidencePhotoDetailsViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((EvidencePhotoDetailsViewModel)BindingContext).OnDisappearing();
        }
    }
}
