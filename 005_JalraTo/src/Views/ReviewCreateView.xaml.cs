using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ReviewCreateView : ContentPage
	{
		public ReviewCreateView()
		{
			// This also creates the ReviewCreateViewModel that the XAML sets as BindingContext.
			InitializeComponent();
		}
	}
}
