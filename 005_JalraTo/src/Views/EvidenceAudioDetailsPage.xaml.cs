/*
 * Code-behind for an audio evidence page that gives the bound view model this page's MediaElement
 * and switches a play/stop icon as playback state changes. On appearing it calls the view model's
 * OnAppearing, assigns the element and subscribes to its property events. On disappearing it
 * unsubscribes before calling the view model's OnDisappearing.
 */
using JalraTo.ViewModels;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EvidenceAudioDetailsView : ContentPage
    {
        public EvidenceAudioDetailsView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The direct cast requires BindingContext to be an EvidenceAudioDetailsViewModel,
            // otherwise it throws.
            var viewmodel = (EvidenceAudioDetailsViewModel)BindingContext;
            viewmodel.OnAppearing();
            viewmodel.MediaElement = MediaElement;
            
            if (MediaElement != null)
            {
                // Subscribing here and removing the same handlers in OnDisappearing keeps them
                // from stacking up each time the page reappears.
                MediaElement.PropertyChanged += MediaElement_PropertyChanged;
                MediaElement.PropertyChanging += MediaElement_PropertyChanging;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (MediaElement != null)
            {
                MediaElement.PropertyChanged -= MediaElement_PropertyChanged;
                MediaElement.PropertyChanging -= MediaElement_PropertyChanging;
            }
            ((EvidenceAudioDetailsViewModel)BindingContext).OnDisappearing();
        }

        private void MediaElement_PropertyChanging(object sender, Xamarin.Forms.PropertyChangingEventArgs e)
        {
        }

        /// <summary>
        /// Fires for every property change, not only state, so the icon is reset often. States
        /// other than Stopped and Playing leave the current image as it is.
        /// </summary>
        private void MediaElement_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var mediaElement = (Xamarin.CommunityToolkit.UI.Views.MediaElement)sender;

            if (mediaElement.CurrentState == Xamarin.CommunityToolkit.UI.Views.MediaElementState.Stopped)
                PlayStopImage.Source = FFImageLoading.Svg.Forms.SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.play_button.svg");

            if (mediaElement.CurrentState == Xamarin.CommunityToolkit.UI.Views.MediaElementState.Playing)
                PlayStopImage.Source = FFImageLoading.Svg.Forms.SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.stop_button.svg");
        }
    }
}
