using JalraTo.ViewModels;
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

        /// <summary>
        /// Back cancels the pick, so the page that asked hears of it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            ((AssessmentTemplateListViewModel)BindingContext).OnCancelButtonCommand();
            return true;
        }
    }
}
