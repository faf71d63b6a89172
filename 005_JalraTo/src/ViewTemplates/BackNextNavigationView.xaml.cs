/*
 * Grid-based view whose layout is declared in its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.ViewTemplates
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BackNextNavigationView : Grid
	{
		public BackNextNavigationView()
		{
			// Loads the children declared in the XAML into this grid.
			InitializeComponent();
		}
	}
}
