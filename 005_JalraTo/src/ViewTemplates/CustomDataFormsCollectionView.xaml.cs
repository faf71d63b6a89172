/*
 * Grid-based view whose content is declared in the XAML file named by its XamlFilePath attribute.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.ViewTemplates
{
    [XamlFilePath("ViewTemplates/CollectionView/CustomDataFormsCollectionView.xaml")]
    public partial class CustomDataFormsCollectionView : Grid
    {
        public CustomDataFormsCollectionView()
        {
            // Loads the children declared in that XAML into this grid.
            InitializeComponent();
        }
    }
}
