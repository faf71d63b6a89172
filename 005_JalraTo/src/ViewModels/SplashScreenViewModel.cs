/*
 * Shows the splash step and then opens the login view, either at once or after speaking the app's
 * version and build aloud when speech is on in the shared app state. Navigation to login happens
 * on every path: when speech is off, when querying text-to-speech locales throws, and after
 * speaking ends.
 */
namespace JalraTo.ViewModels
{
    using System.Linq;
    using System.Threading.Tasks;
    using Ninject;
    using JalraTo.Views;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    public class SplashScreenViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved from the app's Ninject container when the view model is constructed, so the
        /// binding must be registered before a splash view model is created.
        /// </summary>
        private readonly Meldaro.Services.Util.Interfaces.IAppVersionAndBuild _appVersionAndBuild = App.Container.Get<Meldaro.Services.Util.Interfaces.IAppVersionAndBuild>();

        // CONSTRUCTOR ************************************************************
        public SplashScreenViewModel()
        {
        }

        // NAVIGATE
        // Navigate to SetPinView
        private async void NavigateToSetPin()
        {
            await MainPage.Navigation.PushAsync(new SetPinView());
        }

        // Navigate to LoginView
        private async void NavigateToLoginSocialView()
        {
            await MainPage.Navigation.PushAsync(new LoginView());
        }

        // Method called when splash view starts appearing
        public void OnAppearing()
        {
            if (_appStateHolder.SpeechEnabled)
            {
                SpeakVersion();
            }
            else
            {
                NavigateToLoginSocialView();
            }
        }

        // Method called when splash view stops appearing
        public void OnDisappearing()
        {
        }

        public async void SpeakVersion()
        {
            var VersionNumber = "version " + _appVersionAndBuild.GetVersionNumber() + ",   build " + _appVersionAndBuild.GetBuildNumber();

            try
            {
                // Querying the locales serves as a check that text-to-speech is usable; if it
                // throws, the view goes straight to login and nothing is spoken.
                var locales = await TextToSpeech.GetLocalesAsync();

                // Grab the first locale
                var locale = locales.FirstOrDefault();
            }
            catch (System.Exception)
            {
                NavigateToLoginSocialView();
                return;
            }

            var settings = new SpeechOptions()
            {
                Volume = 0.75f,
                Pitch = 1.0f
            };

            // With version 1.2 and build 34 this speaks "You are using version 1.2,   build 34".
            // ContinueWith runs whether speaking succeeds or fails, and scheduling it on the
            // captured synchronization context keeps the page push on the UI thread.
            await TextToSpeech.SpeakAsync("You are using " + VersionNumber, settings).ContinueWith((t) => { NavigateToLoginSocialView(); }, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
