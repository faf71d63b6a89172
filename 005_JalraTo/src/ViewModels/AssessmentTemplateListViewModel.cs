using System.Collections.ObjectModel;
using System.Windows.Input;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using Ninject;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// Lists the assessment templates a new assessment can start from; sends
    /// "AssessmentTemplatePicker_Selected" with the template, or "AssessmentTemplatePicker_Cancelled".
    /// The page is a modal that closes itself before it sends.
    /// </summary>
    public class AssessmentTemplateListViewModel : BaseViewModel
    {
        public ICommand CancelButtonCommand => new Command(OnCancelButtonCommand);

        readonly IAssessmentTemplateDataService _assessmentTemplateDataService = App.Container.Get<IAssessmentTemplateDataService>();

        /// <summary>
        /// The user's own templates.
        /// </summary>
        public ObservableCollection<AssessmentTemplate> MyTemplates { get; }

        /// <summary>
        /// The templates the centre (the user's organisation) shares.
        /// </summary>
        public ObservableCollection<AssessmentTemplate> CentreTemplates { get; }

        private AssessmentTemplate _selectedTemplate;
        public AssessmentTemplate SelectedTemplate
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

        public AssessmentTemplateListViewModel()
        {
            MyTemplates = new ObservableCollection<AssessmentTemplate>(_assessmentTemplateDataService.GetMyTemplatesByUserId(_appStateHolder.UserID));
            CentreTemplates = new ObservableCollection<AssessmentTemplate>(_assessmentTemplateDataService.GetCentreTemplatesByOrganisationId(_appStateHolder.LoggedInUser.OrganisationID));
        }

        private async void TemplatePicked(AssessmentTemplate template)
        {
            await MainPage.Navigation.PopModalAsync();
            MessagingCenter.Send(this, "AssessmentTemplatePicker_Selected", template);
        }

        public async void OnCancelButtonCommand()
        {
            await MainPage.Navigation.PopModalAsync();
            MessagingCenter.Send(this, "AssessmentTemplatePicker_Cancelled");
        }
    }
}
