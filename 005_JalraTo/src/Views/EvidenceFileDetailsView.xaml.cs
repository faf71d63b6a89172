using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    /// <summary>
    /// The details of a file, played when it can be: the view model reads the evidence from the app state as the page
    /// appears.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EvidenceFileDetailsView : ContentPage
    {
        public EvidenceFileDetailsView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((EvidenceFileDetailsViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((EvidenceFileDetailsViewModel)BindingContext).OnDisappearing();
        }
    }
}
