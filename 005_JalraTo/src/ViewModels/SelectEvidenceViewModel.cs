using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Ninject;
using JalraTo.Models;
using JalraTo.Services.Interfaces;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// The select page's list: the learner's evidence not linked to anything yet. The user ticks
    /// some and confirms; the chosen evidence goes to the screen that opened the page, under the
    /// message that screen listens for, and the page closes.
    /// </summary>
    public abstract class SelectEvidenceViewModel : BaseViewModel
    {
        private readonly IUtilityService _utilityService = App.Container.Get<IUtilityService>();
        private readonly IEvidenceDataService _evidenceDataService = App.Container.Get<IEvidenceDataService>();

        public ICommand ConfirmButtonCommand => new Command(OnConfirmButtonCommand);

        public ObservableCollection<EvidenceGallery> EvidencesUI { get; }

        protected SelectEvidenceViewModel()
        {
            Title = "Select Evidence";
            EvidencesUI = new ObservableCollection<EvidenceGallery>(_evidenceDataService.FetchEvidenceAndExclude().Select(evidence => EvidenceGallery.Tile(evidence, _utilityService)));
        }

        private async void OnConfirmButtonCommand()
        {
            var evidences = EvidencesUI.Where(item => item.Selected).Select(item => item.Evidence).ToList();
            if (evidences.Count == 0)
            {
                await MainPage.DisplayAlert("Select Evidence", "Please select the evidence to add", "OK");
                return;
            }
            Send(evidences);
            await _navigationService.GoBackAsync();
        }

        /// <summary>
        /// Sends the evidence as the concrete view model, the sender type the screens subscribe to.
        /// </summary>
        protected abstract void Send(List<Evidence> evidences);
    }
}
