/*
 * Code-behind page that passes its appearing and disappearing events on to the
 * ReviewCreateViewModel in its BindingContext.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ReviewCreateView : ContentPage
	{
		public ReviewCreateView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// BindingContext must already hold a ReviewCreateViewModel here, or the cast fails.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();
			((ReviewCreateViewModel)BindingContext).OnAppearing();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			((ReviewCreateViewModel)BindingContext).OnDisappearing();
		}
	}
}
