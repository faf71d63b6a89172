/*
 * Code-behind for a Grid whose layout comes from build-time compiled XAML.
 */
using JalraTo.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.ViewTemplates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CriteriaEmptyView : Grid
    {
        public CriteriaEmptyView ()
        {
            // Creates the XAML-declared children; without it the grid stays empty.
            InitializeComponent ();
        }
    }
}
