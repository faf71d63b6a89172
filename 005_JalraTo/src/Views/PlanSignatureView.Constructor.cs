/*
 * Defines a Xamarin.Forms page built from compiled XAML, with no logic beyond loading that markup.
 */
using FFImageLoading.Svg.Forms;
using Meldaro.Shared.Models;
using JalraTo.PageModels;
using JalraTo.ViewModels;
using JalraTo.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlanSignatureView : ContentPage
    {
        public PlanSignatureView()
        {
            // Creates the XAML-declared elements, so code using them must come after this call.
            InitializeComponent();
          
        }
    }
}
