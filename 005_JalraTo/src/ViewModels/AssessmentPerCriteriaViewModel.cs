/*
 * Edits one criteria rule of an assessment through two panes that replace each other: a
 * written-evidence text box and a gallery of evidence linked to the rule's criteria record. The
 * typed text is kept in two places, `CriteriaWrittenEvidence` and the assessment's matching
 * `AssessmentCriteria`. `UpdateText` copies it from the assessment into the box, and
 * `UpdateAssessment` copies it back. Every save path calls `UpdateAssessment` before
 * `SaveAssessment`. Evidence links arrive through the `UpdateLink` and `UpdateSelectEvidenceLinks`
 * overrides and through two MessagingCenter subscriptions. Links are written by the criteria
 * record's mobile ID, then the assessment is reloaded and the gallery rebuilt through
 * `SetupShowEvidence`. Whether the user may add evidence depends on their role and on whether that
 * role has already signed.
 */
using Ninject;
using Meldaro.Enums;
using Meldaro.Extensions;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using JalraTo.Models;
using JalraTo.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    public class AssessmentPerCriteriaViewModel : EvidenceMenu
    {
        /// <summary>
        /// Mobile ID of the criteria record that evidence is linked to and looked up by. It stays 0
        /// until `SetupShowEvidence` sees a rule with an `AssessmentCriteria`, and
        /// `SetUpEvidenceUI` does nothing while it is 0 or less.
        /// </summary>
        private int AttachedToCriteriaMobileID;

        private bool _showWrittenSection;
        private bool _showAttachmentSection;
        private bool _showRemoveButton;

        private Assessment _assessment;
        private bool _enableWrittenEvidence;
        private bool _showAddEvidenceButton;
        private CriteriaRule _criteriaRule;
        private string _criteriaWrittenEvidence;
        private bool _showEditUnlockButton;
        private string _editUnlockText;

        /// <summary>
        /// Resolved from the app's Ninject container during field initialisation.
        /// </summary>
        private readonly IAssessmentDataService _assessmentDataService = App.Container.Get<IAssessmentDataService>();

        private readonly IAssessmentUtilService _assessmentUtilService = App.Container.Get<IAssessmentUtilService>();

        public ICommand ShowEvidenceButtonCommand => new Xamarin.Forms.Command(OnShowEvidenceButtonCommand);
        public ICommand ShowAttachmentButtonCommand => new Xamarin.Forms.Command(OnShowAttachmentButtonCommand);


        public bool ShowWrittenSection { get => _showWrittenSection; set => this.SetProperty(ref _showWrittenSection, value); }

        public bool ShowAttachmentSection { get => _showAttachmentSection; set => this.SetProperty(ref _showAttachmentSection, value); }

        public bool ShowRemoveButton { get => _showRemoveButton; set => this.SetProperty(ref _showRemoveButton, value); }

        public Assessment Assessment { get => _assessment; set => this.SetProperty(ref _assessment, value); }

        public bool EnableWrittenEvidence { get => _enableWrittenEvidence; set => this.SetProperty(ref _enableWrittenEvidence, value); }

        public bool ShowAddEvidenceButton { get => _showAddEvidenceButton; set => this.SetProperty(ref _showAddEvidenceButton, value); }

        public CriteriaRule CriteriaRule { get => _criteriaRule; set => this.SetProperty(ref _criteriaRule, value); }

        public string CriteriaWrittenEvidence { get => _criteriaWrittenEvidence; set => this.SetProperty(ref _criteriaWrittenEvidence, value); }

        public bool ShowEditUnlockButton { get => _showEditUnlockButton; set => this.SetProperty(ref _showEditUnlockButton, value); }

        public string EditUnlockText { get => _editUnlockText; set => this.SetProperty(ref _editUnlockText, value); }

        public AssessmentPerCriteriaViewModel()
        {
            System.Console.WriteLine("AssessmentPerCriteriaViewModel");
            Title = "Assessment Criteria";
            // Messages from the audio recorder (one Evidence) and the evidence picker (a list) are
            // routed to handlers for the matching message names; the same sender types and names
            // are used to unsubscribe in the finalizer.
            MessagingCenter.Subscribe<AudioRecorderViewModel, Evidence>(this, "UpdateAssessmentCriteriaAttachmentLinkMessage", OnUpdateEvidenceLink);
            MessagingCenter.Subscribe<AssessmentSelectEvidenceViewModel, List<Evidence>>(this, "UpdateAssessmentSelectCriteriaAttachmentLinkMessage", OnUpdateSelectEvidenceLinks);

            // The written pane is shown first, and the remove button stays hidden until
            // `UpdateButtons` finds removable selections.
            ShowWrittenSection = true;
            ShowAttachmentSection = false;
            ShowRemoveButton = false;
        }

        /// <summary>
        /// Removes both subscriptions; a finalizer runs only when the garbage collector collects
        /// this instance.
        /// </summary>
        ~AssessmentPerCriteriaViewModel()
        {
            MessagingCenter.Unsubscribe<AudioRecorderViewModel, Evidence>(this, "UpdateAssessmentCriteriaAttachmentLinkMessage");
            MessagingCenter.Unsubscribe<AssessmentSelectEvidenceViewModel, List<Evidence>>(this, "UpdateAssessmentSelectCriteriaAttachmentLinkMessage");

        }

        /// <summary>
        /// Acts only when switching panes. Returning to the written pane rebuilds the evidence
        /// gallery.
        /// </summary>
        private void OnShowEvidenceButtonCommand(object obj)
        {
            if (ShowWrittenSection == false)
            {
                ShowWrittenSection = true;
                ShowAttachmentSection = false;
                SetUpEvidenceUI();
            }
        }

        /// <summary>
        /// Acts only when switching panes. Leaving the written pane first copies the typed text
        /// into the assessment, so it is kept while attachments are shown.
        /// </summary>
        private void OnShowAttachmentButtonCommand(object obj)
        {
            if (ShowAttachmentSection == false)
            {
                ShowAttachmentSection = true;
                ShowWrittenSection = false;
                UpdateAssessment();
            }
        }

        /// <summary>
        /// Finds the first `AssessmentCriteria` whose `RuleID` matches the current rule. It writes
        /// the typed text into that record and into `CriteriaRule.AssessmentCriteria`, then stops.
        /// If nothing matches, nothing is written.
        /// </summary>
        private void UpdateAssessment()
        {
            if (Assessment != null)
            {
                if (Assessment.Criteria != null)
                {
                    foreach (AssessmentCriteria ac in Assessment.Criteria)
                    {
                        if (ac.RuleID == CriteriaRule.RuleID)
                        {

                            ac.Evidence = CriteriaWrittenEvidence;
                            CriteriaRule.AssessmentCriteria.Evidence = CriteriaWrittenEvidence;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reverse of `UpdateAssessment`: loads the stored text of the first matching criteria into
        /// the text box and the rule. Every level is null-checked, so a missing assessment, rule or
        /// criteria record leaves the box unchanged.
        /// </summary>
        private void UpdateText()
        {
            if (Assessment != null)
            {
                if (Assessment.Criteria != null)
                {
                    if (CriteriaRule != null)
                    {
                        if (CriteriaRule.AssessmentCriteria != null)
                        {
                            foreach (AssessmentCriteria ac in Assessment.Criteria)
                            {
                                if (ac != null)
                                {
                                    if (ac.RuleID == CriteriaRule.RuleID)
                                    {
                                        CriteriaWrittenEvidence = ac.Evidence;
                                        CriteriaRule.AssessmentCriteria.Evidence = CriteriaWrittenEvidence;
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records this view as the active evidence view, then loads the assessment with ID 0 to
        /// decide the edit/unlock button. When the parameter is a `CriteriaRule`,
        /// `SetupShowEvidence` may reload `Assessment` from the rule's `AssessmentMobileID` before
        /// `Enabled` is computed.
        /// </summary>
        public void OnAppearing()
        {
            _appStateHolder.EvidenceViewActive = EvidenceViewActive.AssessmentCriteriaAttachment;

            
            Assessment = _assessmentUtilService.LoadAssessment(0);
            // Item1 sets whether the edit/unlock button is shown; Item2 is its label.
            Tuple<bool, string> displayState = _assessmentUtilService.CanShowUnlockOrEdit(this.Assessment);
            ShowEditUnlockButton = displayState.Item1;
            EditUnlockText = displayState.Item2;

            if (this.Parameter is CriteriaRule)
            {
                CriteriaRule = this.Parameter as CriteriaRule;

                SetupShowEvidence();

                Enabled = _assessmentUtilService.CanEditAssessment(this.Assessment);
            }
            // The permission check is started without await, so `OnAppearing` returns before it
            // finishes.
            _permissionsUtilService.CheckAndRequestPermissionsAsync(MainPage);

        }

        /// <summary>
        /// Copies the typed text into the assessment first so that the save includes it.
        /// </summary>
        public void OnDisappearing()
        {
            UpdateAssessment();
            _assessmentUtilService.SaveAssessment(Assessment);
        }

        /// <summary>
        /// Reloads the assessment for the rule's criteria record and refreshes both panes.
        /// Assessors can add evidence and type until `AssessorSignature` is set. Learners can do so
        /// until `LearnerSignature` is set.
        /// </summary>
        public void SetupShowEvidence()
        {

            if (CriteriaRule != null && CriteriaRule.AssessmentCriteria != null)
            {
                AttachedToCriteriaMobileID = CriteriaRule.AssessmentCriteria.MobileID;
                Assessment = _assessmentUtilService.LoadAssessment(CriteriaRule.AssessmentCriteria.AssessmentMobileID);
            }

            UpdateText();
            SetUpEvidenceUI();

            if (Assessment != null)
            {
                // The assessor check comes first. A user who is neither assessor nor learner keeps
                // whatever flag values were set before.
                if (_appStateHolder.IsAssessorLoggedIn())
                {
                    if (Assessment.AssessorSignature == null)
                    {
                        ShowAddEvidenceButton = true;
                        EnableWrittenEvidence = true;
                    }
                    else
                    {
                        ShowAddEvidenceButton = false;
                        EnableWrittenEvidence = false;
                    }
                }
                else if (_appStateHolder.LoggedInUser.Role == RoleType.Learner)
                {
                    if (Assessment.LearnerSignature == null)
                    {
                        ShowAddEvidenceButton = true;
                        EnableWrittenEvidence = true;
                    }
                    else
                    {
                        ShowAddEvidenceButton = false;
                        EnableWrittenEvidence = false;
                    }   
                }

                

            }
            else
            {
                // With no assessment loaded, adding and typing are both turned off.
                ShowAddEvidenceButton = false;
                EnableWrittenEvidence = false;
            }
        }

        /// <summary>
        /// Rebuilds the gallery from the evidence linked to the criteria record. The existing
        /// collection is reused by clearing it, and the selection is reset. Pictures load their
        /// image from `Path` and `FileName`. Audio, movie and file items get an SVG thumbnail icon,
        /// and any other category gets neither photo nor icon.
        /// </summary>
        public void SetUpEvidenceUI()
        {
            if (AttachedToCriteriaMobileID > 0)
            {
                Evidences = _assessmentDataService.GetCriteriaEvidenceByCriteriaMobileID(this.AttachedToCriteriaMobileID);

                if (EvidencesUI == null)
                {
                    EvidencesUI = new System.Collections.ObjectModel.ObservableCollection<EvidenceGallery>();
                }
                else
                {
                    EvidencesUI.Clear();
                }

                SelectedEvidence = null;

                if (Evidences != null && Evidences.Count > 0)
                {
                    foreach (Meldaro.Models.Database.Evidence evidence in Evidences)
                    {
                        EvidenceGallery evidenceUI;

                        if (evidence.MimeCategory == Meldaro.Enums.MimeCategory.Picture)
                        {

                            evidenceUI = new EvidenceGallery()
                            {
                                Evidence = evidence,
                                ImageSource = null,
                                ShowPhoto = true,
                                ShowIcon = false

                            };
                            evidenceUI.ImageSource = _utilityService.RetrieveImageFromLocation(evidence.Path, evidence.FileName);

                        }
                        else
                        {
                            evidenceUI = new EvidenceGallery()
                            {
                                Evidence = evidence,
                                ShowPhoto = false,
                                ShowIcon = true
                            };
                            if (evidence.MimeCategory == Meldaro.Enums.MimeCategory.Audio)
                            {
                                evidenceUI.SvgImageSource = FFImageLoading.Svg.Forms.SvgImageSource.FromResource("JalraTo.Resources.Svgs.thumbnail.audio.svg");
                            }

                            if (evidence.MimeCategory == Meldaro.Enums.MimeCategory.Movie)
                            {
                                evidenceUI.SvgImageSource = FFImageLoading.Svg.Forms.SvgImageSource.FromResource("JalraTo.Resources.Svgs.thumbnail.video.svg");
                            }
                            
                            if (evidence.MimeCategory == Meldaro.Enums.MimeCategory.File)
                            {
                                evidenceUI.SvgImageSource = FFImageLoading.Svg.Forms.SvgImageSource.FromResource("JalraTo.Resources.Svgs.thumbnail.file.svg");
                            }
                        }

                        // An evidence ID of 0 or less hides the online marker; any positive ID
                        // shows it.
                        if (evidence.ID <= 0)
                        {
                            evidenceUI.ShowOnline = false;
                        }
                        else
                        {
                            evidenceUI.ShowOnline = true;
                        }

                        EvidencesUI.Add(evidenceUI);
                    }
                }

                // Raised explicitly because the collection may have been newly created above, not
                // just cleared.
                OnPropertyChanged("EvidencesUI");
            }

        }

        /// <summary>
        /// Saves the typed text before reloading, so `SetupShowEvidence` does not overwrite it with
        /// the stored value.
        /// </summary>
        public override void SelectFilter()
        {
            System.Console.WriteLine("AssessmentPerCriteriaVM - SelectFilter");
            UpdateAssessment();
            _assessmentUtilService.SaveAssessment(Assessment);
            SetupShowEvidence();
        }

        /// <summary>
        /// Trashed or null evidence is not linked, but the assessment is still reloaded and the
        /// panes refreshed either way.
        /// </summary>
        public override void UpdateLink(Evidence evidence)
        {
            if (evidence != null)
            {
                if (evidence.IsTrashed == false)
                {
                    _assessmentDataService.InsertAssessmentCriteriaEvidence(evidence.MobileID, this.AttachedToCriteriaMobileID);
                }
            }

            Assessment = _assessmentUtilService.LoadAssessment(CriteriaRule.AssessmentCriteria.AssessmentMobileID);
            SetupShowEvidence();
        }

        /// <summary>
        /// Each non-null evidence is linked to the criteria record; a null list links nothing and
        /// only refreshes.
        /// </summary>
        public override void UpdateSelectEvidenceLinks(List<Evidence> evidences)
        {
            if (evidences != null)
            {
                foreach (Evidence evidence in evidences)
                {
                    if (evidence != null)
                    {
                        _assessmentDataService.InsertAssessmentCriteriaEvidence(evidence.MobileID, this.AttachedToCriteriaMobileID);
                    }
                }
            }

            Assessment = _assessmentUtilService.LoadAssessment(CriteriaRule.AssessmentCriteria.AssessmentMobileID);
            SetupShowEvidence();
        }

        /// <summary>
        /// Saves the typed text before `OnAddEvidence` takes the user away from this page.
        /// </summary>
        public override void OnAddEvidenceButtonCommand()
        {
            UpdateAssessment();
            _assessmentUtilService.SaveAssessment(Assessment);
            OnAddEvidence();
        }

        /// <summary>
        /// The confirmation counts every selected item, but only items with an evidence ID of 0 are
        /// put into the removal list, each carrying only its `MobileID`. For example, 3 selected
        /// items with one at ID 5 give a message saying 3 and a list of 2. After removal, the text
        /// is saved, the assessment is reloaded, and the buttons and gallery are refreshed.
        /// </summary>
        public override async void OnRemoveEvidenceButtonCommand()
        {
            if (SelectedEvidences != null)
            {
                if (SelectedEvidences.Count > 0)
                {
                    string message = "Are you sure you wish to remove " + SelectedEvidences.Count + " attachments from this criteria?";
                    if (await MainPage.DisplayAlert("Remove Evidence", message, "Okay", "Cancel"))
                    {

                        List<Evidence> remove = new List<Evidence>();

                        foreach (EvidenceGallery evidenceGallery in SelectedEvidences)
                        {
                            if (evidenceGallery.Evidence.ID == 0)
                            {
                                remove.Add(new Evidence()
                                {
                                    MobileID = evidenceGallery.Evidence.MobileID
                                });
                            }
                        }

                        _assessmentDataService.RemoveAssessmentCriteriaEvidenceLinksByCriteriaMobileID(this.AttachedToCriteriaMobileID, remove);

                        UpdateAssessment();
                        _assessmentUtilService.SaveAssessment(Assessment);

                        Assessment = _assessmentUtilService.LoadAssessment(CriteriaRule.AssessmentCriteria.AssessmentMobileID);

                        UpdateButtons();

                        //refresh list
                        SetupShowEvidence();

                    }
                }
            }
        }

        /// <summary>
        /// Counts the selected items whose evidence ID is 0, the same test the removal uses. The
        /// remove button shows only when editing is enabled and that count is at least 1.
        /// </summary>
        public override void UpdateButtons()
        {
            var removeEvidences = 0;

            if (SelectedEvidences != null)
            {
                if (SelectedEvidences.Count > 0)
                {
                    foreach (var item in SelectedEvidences.Cast<EvidenceGallery>())
                    {
                        if (item != null)
                        {
                            if (item.Evidence != null)
                            {
                                if (item.Evidence.ID == 0)
                                {
                                    removeEvidences++;
                                }
                            }
                        }

                    }
                }
            }

            ShowRemoveButton = Enabled && (removeEvidences > 0);
        }

        /// <summary>
        /// Overridden to do nothing, so selecting evidence on this page never opens a details page.
        /// </summary>
        public override void GoToEvidenceDetailsIfAvailable()
        {
            return;
        }
    }
}
