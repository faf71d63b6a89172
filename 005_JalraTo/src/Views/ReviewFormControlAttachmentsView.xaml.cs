/*
 * Forwards the page's appearing and disappearing events to its
 * ReviewFormControlAttachmentsViewModel binding context after the base handler has run; the
 * binding context must be of that type, or the cast throws.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReviewFormControlAttachmentsView : ContentPage
    {
        public ReviewFormControlAttachmentsView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((ReviewFormControlAttachmentsViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((ReviewFormControlAttachmentsViewModel)BindingContext).OnDisappearing();
        }
    }
}
