/*
 * Builds a Xamarin.Forms page whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlanFeedbackView : ContentPage
    {
        
        public PlanFeedbackView ()
        {
            // Loads the XAML layout; named elements stay unset until this runs.
            InitializeComponent ();
        }
    }
}
