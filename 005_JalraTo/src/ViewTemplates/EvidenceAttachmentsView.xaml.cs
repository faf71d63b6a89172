using System.Linq;
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.ViewTemplates
{
    /// <summary>
    /// The evidence linked to a plan, a plan task or a form control, for the attachment pages:
    /// the tiles the user selects, and adding and removing links through the page's EvidenceMenu.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EvidenceAttachmentsView : StackLayout
    {
        public EvidenceAttachmentsView()
        {
            InitializeComponent();
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((EvidenceMenu)BindingContext).SelectedEvidences = e.CurrentSelection.ToList();
        }

        private void OnAddClicked(object sender, System.EventArgs e)
        {
            ((EvidenceMenu)BindingContext).OnAddEvidenceButtonCommand();
        }

        private void OnRemoveClicked(object sender, System.EventArgs e)
        {
            ((EvidenceMenu)BindingContext).OnRemoveEvidenceButtonCommand();
        }
    }
}
