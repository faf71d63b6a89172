/*
 * Page built from its XAML alone; it forwards no lifecycle events and needs no particular binding
 * context type.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyncView : ContentPage
    {
        public SyncView()
        {
            InitializeComponent();
        }
    }
}
