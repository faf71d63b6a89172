using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Ninject;
using JalraTo.Models;
using JalraTo.Services.Interfaces;
using JalraTo.Views;
using Meldaro.Enums;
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
        protected readonly IFileUtilService _fileUtilService = App.Container.Get<IFileUtilService>();

        /// <summary>
        /// The screen that last opened the select page or the recorder. Earlier screens of the same
        /// kind are still subscribed until they are collected, so only this one links what comes back.
        /// </summary>
        private static EvidenceMenu _addingScreen;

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
        /// Where the user adds evidence to the screen: "Create" makes new evidence, "Select" picks
        /// the learner's evidence that is not linked yet, on the select page of the screen's kind.
        /// </summary>
        protected async void OnAddEvidence()
        {
            var action = await MainPage.DisplayActionSheet("Add Evidence", "Cancel", null, "Create", "Select");
            if (action == "Create")
            {
                CreateEvidence();
            }
            else if (action == "Select")
            {
                BaseViewModel selectViewModel;
                switch (_appStateHolder.EvidenceViewActive)
                {
                    case EvidenceViewActive.PlanAttachment:
                    case EvidenceViewActive.PlanCDFAttachment:
                        selectViewModel = new PlanSelectEvidenceViewModel();
                        break;
                    case EvidenceViewActive.ReviewAttachment:
                    case EvidenceViewActive.ReviewCDFAttachment:
                        selectViewModel = new ReviewSelectEvidenceViewModel();
                        break;
                    default:
                        // Assessments, their criteria and the plan tasks hear from this one.
                        selectViewModel = new AssessmentSelectEvidenceViewModel();
                        break;
                }
                _appStateHolder.FromEvidencePicker = true;
                _addingScreen = this;
                await MainPage.Navigation.PushAsync(new SelectEvidenceView { BindingContext = selectViewModel });
            }
        }

        /// <summary>
        /// New evidence from the camera, the recorder or the device's files, for the learner. The
        /// recorder tells the screen through its message; the rest is linked here by UpdateLink.
        /// </summary>
        protected async void CreateEvidence()
        {
            var action = await MainPage.DisplayActionSheet("Create", "Cancel", null, "Take Photo", "Take Video", "Record Audio", "Choose File");
            if (action == "Record Audio")
            {
                var audioRecordView = new AudioRecorderView();
                ((AudioRecorderViewModel)audioRecordView.BindingContext).FromEvidenceViewActive = _appStateHolder.EvidenceViewActive;
                _addingScreen = this;
                await MainPage.Navigation.PushModalAsync(audioRecordView);
                return;
            }
            if (action != "Take Photo" && action != "Take Video" && action != "Choose File")
            {
                return;
            }

            // The camera and the picker put their file into the learner's evidence directory.
            if (!_fileUtilService.CreateEvidenceDirectory())
            {
                await MainPage.DisplayAlert("Directory Error", "Unable to create evidence directory for user", "OK");
                return;
            }
            Tuple<AttachmentSelectionResult, Evidence> result;
            if (action == "Take Photo")
            {
                result = await _fileUtilService.OpenPhotoCamera();
            }
            else if (action == "Take Video")
            {
                result = await _fileUtilService.OpenVideoCamera();
            }
            else
            {
                _appStateHolder.FromEvidencePicker = true;
                result = await _fileUtilService.OpenPicker();
            }

            if (result.Item1 == AttachmentSelectionResult.Success)
            {
                UpdateLink(result.Item2);
            }
            // A closed camera gives no file name and a closed picker Unknown: nothing to tell.
            else if (result.Item1 != AttachmentSelectionResult.FilenameNotFound && result.Item1 != AttachmentSelectionResult.Unknown)
            {
                await MainPage.DisplayAlert("Add Evidence", $"The evidence could not be added ({result.Item1}).", "OK");
            }
        }

        /// <summary>
        /// A recording made for this screen (AudioRecorderViewModel's message).
        /// </summary>
        protected void OnUpdateEvidenceLink(object sender, Evidence evidence)
        {
            if (_addingScreen == this)
            {
                UpdateLink(evidence);
            }
        }

        /// <summary>
        /// Existing evidence chosen for this screen (a select-evidence view model's message).
        /// </summary>
        protected void OnUpdateSelectEvidenceLinks(object sender, List<Evidence> evidences)
        {
            if (_addingScreen == this)
            {
                UpdateSelectEvidenceLinks(evidences);
            }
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
