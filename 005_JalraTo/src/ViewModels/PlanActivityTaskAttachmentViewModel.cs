/*
 * Drives a plan task's attachment screen. On appearing it loads the plan, decides from the
 * logged-in role whether evidence may be added, and fills EvidencesUI with gallery entries for the
 * evidence linked to the task whose mobile ID is held in _appStateHolder.PlanTaskMobileID. New
 * links arrive through UpdateLink or UpdateSelectEvidenceLinks, which insert task-evidence rows,
 * reload the plan and rebuild the gallery. Removal touches only selected entries whose evidence ID
 * is 0, and UpdateButtons shows the remove button only when such an entry is selected and Enabled
 * is true. Closing saves the plan and returns to the plans list.
 */
using Ninject;
using Meldaro.Enums;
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
using MimeCategory = Meldaro.Enums.MimeCategory;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// Builds on EvidenceMenu, whose selection state, Enabled flag and evidence collections are
    /// filled and read here.
    /// </summary>
    public class PlanActivityTaskAttachmentViewModel : EvidenceMenu
    {
        readonly IStatusBarService _statusBarService = DependencyService.Get<IStatusBarService>();

        /// <summary>
        /// Resolved from the Ninject container in field initializers, so both services exist before
        /// the constructor body runs.
        /// </summary>
        readonly IPlanUtilService _planUtilService = App.Container.Get<IPlanUtilService>();
        readonly IPlanTaskDataService _planTaskDataService = App.Container.Get<IPlanTaskDataService>();

        /// <summary>
        /// Expression-bodied, so each read creates a new Command instance.
        /// </summary>
        public ICommand LoadCommand => new Command(OnLoadButtonCommand);

        public ICommand ExitButtonCommand => new Command(OnExitButtonCommand);

        public ICommand ShowDetailCommand => new Command<EvidenceGallery>(OnShowDetailCommand);

        private Evidence _evidence;
        public Evidence Evidence
        {
            get => _evidence;
            set => SetProperty(ref _evidence, value);
        }

        private Plan _plan;
        public Plan Plan
        {
            get => _plan;
            set => SetProperty(ref _plan, value);
        }

        /// <summary>
        /// Starts false, then mirrors Enabled for an assessor and stays false for a learner.
        /// </summary>
        private bool _addAttachmentVisible;
        public bool AddAttachmentVisible
        {
            get => _addAttachmentVisible;
            set
            {
                SetProperty(ref _addAttachmentVisible, value);
            }
        }

        private string _pageTitle;
        public string PageTitle
        {
            get => _pageTitle;
            set => SetProperty(ref _pageTitle, value);
        }

        private bool _noEvidenceImage;
        public bool NoEvidenceImage
        {
            get => _noEvidenceImage;
            set => SetProperty(ref _noEvidenceImage, value);
        }

        /// <summary>
        /// Set together with EditUnlockText from the tuple returned by CanShowUnlockOrEdit.
        /// </summary>
        private bool _showEditUnlockButton;
        public bool ShowEditUnlockButton
        {
            get => _showEditUnlockButton;
            set
            {
                SetProperty(ref _showEditUnlockButton, value);
            }
        }

        /// <summary>
        /// Recomputed only in UpdateButtons; starts false.
        /// </summary>
        private bool _showRemoveButton;
        public bool ShowRemoveButton
        {
            get => _showRemoveButton;
            set
            {
                SetProperty(ref _showRemoveButton, value);
            }
        }

        private string _editUnlockText;
        public string EditUnlockText
        {
            get => _editUnlockText;
            set
            {
                SetProperty(ref _editUnlockText, value);
            }
        }

        /// <summary>
        /// Subscribes to two messages with this instance as subscriber and keeps every action
        /// button hidden until OnAppearing sets the real state.
        /// </summary>
        public PlanActivityTaskAttachmentViewModel()
        {
            System.Console.WriteLine($"PlanActivityTaskAttachmentViewModel");

            Title = "Attachments";

            MessagingCenter.Subscribe<AudioRecorderViewModel, Evidence>(this, "UpdatePlanActivityTaskAttachmentLinkMessage", OnUpdateEvidenceLink);
            MessagingCenter.Subscribe<AssessmentSelectEvidenceViewModel, List<Evidence>>(this, "UpdatePlanSelectActivityTaskAttachmentLinkMessage", OnUpdateSelectEvidenceLinks);

            ShowRemoveButton = false;
            ShowEditUnlockButton = false;
            AddAttachmentVisible = false;
        }

        /// <summary>
        /// Each unsubscribe must use the same sender type, argument type and message name as its
        /// matching subscribe in the constructor.
        /// </summary>
        ~PlanActivityTaskAttachmentViewModel()
        {
            MessagingCenter.Unsubscribe<AudioRecorderViewModel, Evidence>(this, "UpdatePlanActivityTaskAttachmentLinkMessage");
            MessagingCenter.Unsubscribe<AssessmentSelectEvidenceViewModel, List<Evidence>>(this, "UpdatePlanSelectActivityTaskAttachmentLinkMessage");
        }

        /// <summary>
        /// Go back to the plan list
        /// </summary>
        public override void OnNavigationCloseButton()
        {
            // Runs before SavePlan, so any change it makes to Plan is saved before going back.
            _planUtilService.CheckSetPassAround(Plan);
            _planUtilService.SavePlan(Plan);
            _navigationService.GoBackAsyncTo<PlansListViewModel>();
        }

        private void OnShowDetailCommand(EvidenceGallery evidence)
        {
        }


        #region Appear

        public void OnAppearing()
        {
            // While views are being popped the whole refresh is skipped, including the permission
            // check.
            if (_appStateHolder.PoppingViews == false)
            {
                _appStateHolder.EvidenceViewActive = EvidenceViewActive.PlanActivityTaskAttachment;

                // Loaded with argument 0 here, as in UpdateLink and UpdateSelectEvidenceLinks,
                // whereas removal reloads by Plan.MobileID.
                Plan = _planUtilService.LoadPlan(0);

                if (Plan != null)
                {
                    (bool showEdit, string label) = _planUtilService.CanShowUnlockOrEdit(Plan);
                    ShowEditUnlockButton = showEdit;
                    EditUnlockText = label;

                    // If neither role is logged in, Enabled and AddAttachmentVisible keep whatever
                    // values they already had.
                    if (_appStateHolder.IsAssessorLoggedIn())
                    {
                        Enabled = _planUtilService.WithAssessorCanEdit(Plan);
                        AddAttachmentVisible = Enabled;
                    }
                    else if (_appStateHolder.IsLearnerLoggedIn())
                    {
                        Enabled = false;
                        AddAttachmentVisible = false;
                    }

                    SetupShowEvidence();
                }

                // Runs even when Plan is null, and the returned task is not awaited.
                _permissionsUtilService.CheckAndRequestPermissionsAsync(MainPage);
            }
        }

        public void OnDisappearing()
        {
            if (!_appStateHolder.PoppingViews)
            {
            }
        }

        #endregion

        /// <summary>
        /// Rebuilds the gallery only for a plan with MobileID above 0; otherwise EvidencesUI and
        /// the selection are left as they were. Evidence is fetched by the task mobile ID from app
        /// state, not by the plan's own ID.
        /// </summary>
        public void SetupShowEvidence()
        {
            if (Plan != null && Plan.MobileID > 0)
            {
                int mobileID = _appStateHolder.PlanTaskMobileID;
                Evidences = _planTaskDataService.GetPlanTaskEvidenceByPlanTaskMobileID(mobileID); 

                // The existing collection is cleared rather than replaced, so anything bound to
                // that instance keeps receiving updates.
                if (EvidencesUI == null) EvidencesUI = new System.Collections.ObjectModel.ObservableCollection<EvidenceGallery>();
                else EvidencesUI.Clear();

                SelectedEvidence = null;

                if (Evidences != null && Evidences.Count > 0)
                {
                    EvidenceGallery eg = null;

                    foreach (Evidence loopEvidence in Evidences)
                    {
                        if (loopEvidence != null)
                        {
                            // A picture with both a path and a file name shows its stored image; a
                            // picture lacking either falls back to the audio thumbnail icon.
                            if (loopEvidence.MimeCategory == MimeCategory.Picture)
                            {
                                eg = new EvidenceGallery { Evidence = loopEvidence, ImageSource = null, ShowIcon = false };

                                if (loopEvidence.Path != null && loopEvidence.FileName != null)
                                {
                                    eg.ShowPhoto = true;
                                    eg.ImageSource = _utilityService.RetrieveImageFromLocation(loopEvidence.Path, loopEvidence.FileName);
                                }
                                else
                                {
                                    eg.ShowIcon = true;
                                    eg.SvgImageSource = FFImageLoading.Svg.Forms.SvgImageSource.FromResource("JalraTo.Resources.Svgs.thumbnail.audio.svg");
                                }
                            }
                            else
                            {
                                // Only Audio, Movie and File get an icon source; any other
                                // category is added with ShowIcon true but no SvgImageSource.
                                eg = new EvidenceGallery { Evidence = loopEvidence, ShowPhoto = false, ShowIcon = true };

                                if (loopEvidence.MimeCategory == MimeCategory.Audio)
                                {
                                    eg.SvgImageSource = FFImageLoading.Svg.Forms.SvgImageSource.FromResource("JalraTo.Resources.Svgs.thumbnail.audio.svg");
                                }
                                if (loopEvidence.MimeCategory == MimeCategory.Movie)
                                {
                                    eg.SvgImageSource = FFImageLoading.Svg.Forms.SvgImageSource.FromResource("JalraTo.Resources.Svgs.thumbnail.video.svg");
                                }
                                if (loopEvidence.MimeCategory == MimeCategory.File)
                                {
                                    eg.SvgImageSource = FFImageLoading.Svg.Forms.SvgImageSource.FromResource("JalraTo.Resources.Svgs.thumbnail.file.svg");
                                }
                            }

                            // For example, evidence with ID 57 is flagged online, while ID 0 is
                            // not.
                            eg.ShowOnline = (loopEvidence.ID > 0);

                            EvidencesUI.Add(eg);
                        }
                    }
                }

                // Raised explicitly so bindings refresh after the collection is created or
                // refilled.
                OnPropertyChanged("EvidencesUI");
            }

        }

        #region override

        /// <summary>
        /// Saves the plan first so its current state is stored before OnAddEvidence runs.
        /// </summary>
        public override void OnAddEvidenceButtonCommand()
        {
            _planUtilService.SavePlan(Plan);
            OnAddEvidence();
        }

        /// <summary>
        /// The confirmation counts every selected entry, but only those with evidence ID 0 are
        /// removed. For example, selecting three entries where one has ID 57 asks about 3
        /// attachments and removes 2.
        /// </summary>
        public async override void OnRemoveEvidenceButtonCommand()
        {
            if (SelectedEvidences != null && SelectedEvidences.Count > 0)
            {
                string msg = $"Are you sure you wish to remove {SelectedEvidences.Count} attachments from this plan task?";
                bool result = await MainPage.DisplayAlert("Remove Evidence", msg, "Okay", "Cancel");
                if (result == true)
                {
                    List<Evidence> onlyOffline = new List<Evidence>();
                    foreach (EvidenceGallery t in SelectedEvidences.Cast<EvidenceGallery>())
                    {
                        if (t != null && t.Evidence is { ID: 0 })
                        {
                            // Only MobileID is copied, as that is all the removal call is given
                            // for each entry.
                            onlyOffline.Add(new Evidence() { MobileID = t.Evidence.MobileID });
                        }
                    }

                    int mobileID = _appStateHolder.PlanTaskMobileID;
                    _planTaskDataService.RemovePlanTaskEvidenceLinksByMobileID(mobileID, onlyOffline);

                    // Reloads by the current plan's MobileID, then recomputes the remove button
                    // before rebuilding the gallery.
                    Plan = _planUtilService.LoadPlan(Plan.MobileID);
                    UpdateButtons();
                    SetupShowEvidence();
                }
            }
        }

        /// <summary>
        /// Null or trashed evidence is not linked, yet the plan and gallery are still reloaded.
        /// </summary>
        public override void UpdateLink(Evidence evidence)
        {
            if (evidence != null && evidence.IsTrashed == false)
            {
                int mobileID = _appStateHolder.PlanTaskMobileID;

                _planTaskDataService.InsertPlanTaskEvidence(mobileID, evidence.MobileID);
            }

            Plan = _planUtilService.LoadPlan(0);
            SetupShowEvidence();
        }

        /// <summary>
        /// Each evidence is linked in list order; the list must not be null, because foreach over
        /// null throws.
        /// </summary>
        public override void UpdateSelectEvidenceLinks(List<Evidence> evidences)
        {
            foreach (Evidence evidence in evidences)
            {
                int mobileID = _appStateHolder.PlanTaskMobileID;
                _planTaskDataService.InsertPlanTaskEvidence(mobileID, evidence.MobileID);
            }

            Plan = _planUtilService.LoadPlan(0);
            SetupShowEvidence();
        }

        /// <summary>
        /// Repeats the edit/unlock button setup from OnAppearing using the current Plan.
        /// </summary>
        private void UpdatePanelAndButtons()
        {
            (bool showEdit, string label) = _planUtilService.CanShowUnlockOrEdit(Plan);
            ShowEditUnlockButton = showEdit;
            EditUnlockText = label;
        }

        /// <summary>
        /// Counts selected entries whose evidence ID is 0, because only those can be removed.
        /// </summary>
        public override void UpdateButtons()
        {
            // Remove button
            int selectedOnlyOfflines = 0;
            if (SelectedEvidences != null && SelectedEvidences.Count > 0)
            {
                foreach (EvidenceGallery t in SelectedEvidences.Cast<EvidenceGallery>())
                {
                    if (t != null && t.Evidence is { ID: 0 })
                    {
                        selectedOnlyOfflines++;
                    }
                }
            }

            // For example, with Enabled true and selected entries having IDs 0 and 57, the count
            // is 1 and the button shows; when Enabled is false, as for a learner, it stays hidden.
            ShowRemoveButton = Enabled && selectedOnlyOfflines > 0;
        }

        public override void GoToEvidenceDetailsIfAvailable()
        {
        }
        #endregion


        #region Load/Exit

        /// <summary>
        /// Writes a debug line only.
        /// </summary>
        private void OnLoadButtonCommand(object obj)
        {
            System.Diagnostics.Debug.WriteLine($"PlanActivityAttachmentViewModel.OnLoadButtonCommand");
        }

        private void OnExitButtonCommand(object obj)
        {
            System.Diagnostics.Debug.WriteLine($"PlanActivityAttachmentViewModel.OnExitButtonCommand");
        }

        #endregion

    }
}
