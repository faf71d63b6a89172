using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    /// <summary>
    /// The one select page of the assessment, plan and review select-evidence view models: the
    /// opening screen hands it the view model of its kind.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectEvidenceView : ContentPage
    {
        public SelectEvidenceView()
        {
            InitializeComponent();
        }
    }
}
