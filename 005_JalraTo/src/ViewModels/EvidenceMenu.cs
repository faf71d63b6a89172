using System.Collections.Generic;
using System.Collections.ObjectModel;
using Ninject;
using JalraTo.Models;
using JalraTo.Services.Interfaces;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// Base of the screens that list the evidence linked to an assessment, plan, review or form
    /// control: the evidence, its gallery tiles and the user's selection. Each screen writes and
    /// removes its own links through the overrides.
    /// </summary>
    public abstract class EvidenceMenu : BaseViewModel
    {
        protected readonly IUtilityService _utilityService = App.Container.Get<IUtilityService>();
        protected readonly IPermissionsUtilService _permissionsUtilService = App.Container.Get<IPermissionsUtilService>();
        protected readonly IEvidenceDataService _evidenceDataService = App.Container.Get<IEvidenceDataService>();

        public List<Evidence> Evidences { get; set; }

        private ObservableCollection<EvidenceGallery> _evidencesUI;
        public ObservableCollection<EvidenceGallery> EvidencesUI
        {
            get => _evidencesUI;
            set => SetProperty(ref _evidencesUI, value);
        }

        private Evidence _selectedEvidence;
        public Evidence SelectedEvidence
        {
            get => _selectedEvidence;
            set
            {
                if (SetProperty(ref _selectedEvidence, value) && value != null)
                {
                    GoToEvidenceDetailsIfAvailable();
                }
            }
        }

        /// <summary>
        /// The tiles the user has selected (EvidenceGallery items); a change updates the buttons.
        /// </summary>
        private List<object> _selectedEvidences;
        public List<object> SelectedEvidences
        {
            get => _selectedEvidences;
            set
            {
                SetProperty(ref _selectedEvidences, value);
                UpdateButtons();
            }
        }

        private bool _enabled;
        public bool Enabled
        {
            get => _enabled;
            set => SetProperty(ref _enabled, value);
        }

        /// <summary>
        /// Where the user adds new evidence; the ways to add it come with the attachment screens.
        /// </summary>
        protected void OnAddEvidence()
        {
        }

        /// <summary>
        /// A recording made for this screen (AudioRecorderViewModel's message).
        /// </summary>
        protected void OnUpdateEvidenceLink(object sender, Evidence evidence)
        {
            UpdateLink(evidence);
        }

        /// <summary>
        /// Existing evidence chosen for this screen (a select-evidence view model's message).
        /// </summary>
        protected void OnUpdateSelectEvidenceLinks(object sender, List<Evidence> evidences)
        {
            UpdateSelectEvidenceLinks(evidences);
        }

        public virtual void OnAddEvidenceButtonCommand() { }
        public virtual void OnRemoveEvidenceButtonCommand() { }
        public virtual void UpdateLink(Evidence evidence) { }
        public virtual void UpdateSelectEvidenceLinks(List<Evidence> evidences) { }
        public virtual void UpdateButtons() { }
        public virtual void GoToEvidenceDetailsIfAvailable() { }
        public virtual void SelectFilter() { }
    }
}
