/*
 * Grid-based view whose layout comes from its XAML, compiled at build time.
 */
using Xamarin.Forms;

using Xamarin.Forms.Xaml;


namespace JalraTo.ViewTemplates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationTitleView : Grid
    {
        public NavigationTitleView()
        {
            // Creates the elements declared in the XAML; without this call the grid stays empty.
            InitializeComponent();
        }
    }
}
