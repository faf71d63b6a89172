using Meldaro.Models.Models.Filter;
using Meldaro.Shared.MessageHandlers;
using JalraTo.Helpers;
using JalraTo.ViewModels;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlanOverviewView : ContentPage
    {
        /// <summary>
        /// The page has no view model of its own; it binds to the screen data context shared
        /// through the application settings.
        /// </summary>
        public PlanOverviewView()
        {
            InitializeComponent();
            // Read once at construction, so a later change to ScreenDataContext does not reach
            // this page.
            BindingContext = ApplicationContext.Instance.Settings.ScreenDataContext;
           
        }
    }
}
