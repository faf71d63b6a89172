/*
 * Defines a Grid whose layout comes from its XAML, compiled ahead of time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.ViewTemplates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationView : Grid
    {
        public NavigationView()
        {
            // Builds the XAML-defined children; the grid stays empty until this runs.
            InitializeComponent();
        }
    }
}
