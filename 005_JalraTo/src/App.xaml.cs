/*
 * Builds the app's root navigation stack around a splash page and empties the clipboard each time
 * the app goes to sleep. The constructor loads the XAML, turns on the SwipeView experimental flag
 * and sets MainPage. OnSleep starts a clipboard clear that nothing awaits.
 */
using JalraTo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using Xamarin.Essentials;
using Xamarin.CommunityToolkit.Initializer;

namespace JalraTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public static Ninject.IKernel Container { get; set; }
        public App()
        {
            InitializeComponent();
            // The flag is set before MainPage is built, so pages created from here on can use
            // SwipeView.
            Device.SetFlags(new[] { "SwipeView_Experimental" });
            // Wrapping the splash page in a NavigationPage gives later pages a stack to push onto,
            // under a blue bar with white text.
            MainPage = new NavigationPage(new SplashScreenView()) { BarBackgroundColor = Color.FromHex("#0000ff"), BarTextColor = Color.White };
        }
        protected override void OnStart()
        {

            // Handle when your app starts
        }


        protected override void OnSleep()
        {
            PrepareAppForBackground();
        }

        public void DatePicker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

        }

        public void Editor_BindingContextChanged(object sender, EventArgs e)
        {

        }

        public void OnDateSelected(object sender, DateChangedEventArgs args)
        {
        }

        /// <summary>
        /// Writes empty text so copied content is not left on the clipboard while the app is in the
        /// background.
        /// </summary>
        async void PrepareAppForBackground()
        {
            await Clipboard.SetTextAsync("");
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
