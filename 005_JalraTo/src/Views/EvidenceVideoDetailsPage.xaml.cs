/*
 * Connects the video page to its EvidenceVideoDetailsViewModel: on appearing it forwards the
 * lifecycle call, hands the view model the page's MediaElement, then listens for player property
 * changes to switch the play/stop icon. Handlers are attached on appearing and detached on
 * disappearing, so each visit pairs one subscription with one removal.
 */
using FFImageLoading.Svg.Forms;
using JalraTo.ViewModels;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EvidenceVideoDetailsView : ContentPage
    {
        public EvidenceVideoDetailsView()
        {
            InitializeComponent();
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((EvidenceVideoDetailsViewModel)BindingContext).OnAppearing();
            ((EvidenceVideoDetailsViewModel)BindingContext).MediaElement = MediaElement;

            if (MediaElement != null)
            {
                MediaElement.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(MediaElement_PropertyChanged);
                MediaElement.PropertyChanging += new PropertyChangingEventHandler(MediaElement_PropertyChanging);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (MediaElement != null)
            {
                // Removing a freshly created delegate still works because delegates compare equal
                // by target and method; without this, each return to the page would add another
                // handler.
                MediaElement.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(MediaElement_PropertyChanged);
                MediaElement.PropertyChanging -= new PropertyChangingEventHandler(MediaElement_PropertyChanging);
            }
            ((EvidenceVideoDetailsViewModel)BindingContext).OnDisappearing();
        }

        private void MediaElement_PropertyChanging(object sender, PropertyChangingEventArgs e)
        {
        }

        private void MediaElement_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            MediaElement media_element = (MediaElement)sender;

            // Runs on any property change, not only state changes; states other than Stopped and
            // Playing, such as Paused, leave the icon as it was.
            if (media_element.CurrentState == MediaElementState.Stopped)
            {
                PlayStopImage.Source = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.play_button.svg");
            }

            if (media_element.CurrentState == MediaElementState.Playing)
            {
                PlayStopImage.Source = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.stop_button.svg");
            }
        }
    }
}
