using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssessmentTemplateListView : ContentPage
    {
        public AssessmentTemplateListView()
        {
            InitializeComponent();
        }
    }
}
