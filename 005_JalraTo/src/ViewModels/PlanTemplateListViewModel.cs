using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using Ninject;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// Lists the plan templates a new plan can start from, the centre's then the user's own;
    /// sends "PlanTemplatePicker_Selected" with the template, or "PlanTemplatePicker_Cancelled".
    /// The page is a modal that closes itself before it sends.
    /// </summary>
    public class PlanTemplateListViewModel : BaseViewModel
    {
        readonly IPlanTemplateDataService _planTemplateDataService = App.Container.Get<IPlanTemplateDataService>();

        public ICommand CancelButtonCommand => new Command(OnCancelButtonCommand);

        public ObservableCollection<PlanTemplate> Templates { get; }

        private PlanTemplate _selectedTemplate;
        public PlanTemplate SelectedTemplate
        {
            get => _selectedTemplate;
            set
            {
                if (SetProperty(ref _selectedTemplate, value) && value != null)
                {
                    TemplatePicked(value);
                }
            }
        }

        public PlanTemplateListViewModel()
        {
            Templates = new ObservableCollection<PlanTemplate>(_planTemplateDataService.GetCentreTemplatesByOrganisationId(_appStateHolder.OrganisationID)
                .Concat(_planTemplateDataService.GetMyTemplatesByUserId(_appStateHolder.UserID)));
        }

        private async void TemplatePicked(PlanTemplate template)
        {
            await MainPage.Navigation.PopModalAsync();
            MessagingCenter.Send(this, "PlanTemplatePicker_Selected", template);
        }

        public async void OnCancelButtonCommand()
        {
            await MainPage.Navigation.PopModalAsync();
            MessagingCenter.Send(this, "PlanTemplatePicker_Cancelled");
        }
    }
}
