using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlanTemplateListView : ContentPage
    {
        public PlanTemplateListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Back cancels the pick, so the plan list hears of it and drops its subscriptions.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            ((PlanTemplateListViewModel)BindingContext).OnCancelButtonCommand();
            return true;
        }
    }
}
