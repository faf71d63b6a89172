/*
 * Backs the attachments page for one plan task. It loads the current plan, uses the logged-in role
 * to decide whether attachments can be added or removed, and builds a thumbnail gallery from the
 * evidence linked to the task whose mobile ID is held in the shared app state. Linking and
 * unlinking evidence write links through the plan task data service, then reload the plan and call
 * SetupShowEvidence so the gallery matches the database. Button visibility depends on Enabled,
 * which OnAppearing sets by role, and on the current selection, which UpdateButtons inspects.
 * Closing the page saves the plan before navigating back to the plan list.
 */
namespace JalraTo.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;
    using FFImageLoading.Svg.Forms;
    using Ninject;
    using JalraTo.Models;
    using JalraTo.Services.Interfaces;
    using Meldaro.Services.Database.Interfaces;
    using Meldaro.Services.Util.Interfaces;
    using Meldaro.Models.Database;
    using Xamarin.Forms;
    using Telerik.XamarinForms.RichTextEditor;
    using Meldaro.Constants;
    using Meldaro.Enums;
    using JalraTo.Views;
    using Xamarin.Essentials;

    public class PlanAssessmentTaskAttachmentViewModel : EvidenceMenu
    {
        /// <summary>
        /// Services are resolved once per instance when the fields are initialised: the status bar
        /// service comes from the Xamarin.Forms DependencyService and the plan services from the
        /// Ninject container on App.
        /// </summary>
        private readonly IStatusBarService _statusBarService = DependencyService.Get<IStatusBarService>();
        private readonly IPlanUtilService _planUtilService = App.Container.Get<IPlanUtilService>();
        private readonly IPlanTaskDataService _planTaskDataService = App.Container.Get<IPlanTaskDataService>();

        /// <summary>
        /// Each of these properties builds a new Command every time it is read, and all three
        /// handlers below have empty bodies.
        /// </summary>
        public ICommand LoadCommand => new Command(OnLoadButtonCommand);
        public ICommand ExitButtonCommand => new Command(OnExitButtonCommand);
        public ICommand ShowDetailCommand => new Command<EvidenceGallery>(OnShowDetailCommand);

        private Evidence _evidence;
        public Evidence Evidence { get => _evidence; set => SetProperty(ref _evidence, value, nameof(Evidence)); }

        private Plan _plan;
        /// <summary>
        /// The plan is reassigned from a fresh LoadPlan after each link change rather than edited
        /// in place.
        /// </summary>
        public Plan Plan { get => _plan; set => SetProperty(ref _plan, value, nameof(Plan)); }
        private bool _addAttachmentVisible;
        public bool AddAttachmentVisible { get => _addAttachmentVisible; set => SetProperty(ref _addAttachmentVisible, value, nameof(AddAttachmentVisible)); }

        private string _pageTitle;
        public string PageTitle { get => _pageTitle; set => SetProperty(ref _pageTitle, value, nameof(PageTitle)); }

        private bool _noEvidenceImage;
        public bool NoEvidenceImage { get => _noEvidenceImage; set => SetProperty(ref _noEvidenceImage, value, nameof(NoEvidenceImage)); }
        private bool _showEditUnlockButton;
        public bool ShowEditUnlockButton { get => _showEditUnlockButton; set => SetProperty(ref _showEditUnlockButton, value, nameof(ShowEditUnlockButton)); }
        private bool _showRemoveButton;
        public bool ShowRemoveButton { get => _showRemoveButton; set => SetProperty(ref _showRemoveButton, value, nameof(ShowRemoveButton)); }
        private string _editUnlockText;
        public string EditUnlockText { get => _editUnlockText; set => SetProperty(ref _editUnlockText, value, nameof(EditUnlockText)); }

        public PlanAssessmentTaskAttachmentViewModel() : base()
        {
            Console.WriteLine("PlanAssessmentTaskAttachmentViewModel");
            Title = "Attachments";
            // Messages from the audio recorder and from the evidence selection page go to handlers
            // of the base class. The sender types and message names must match those used by the
            // senders and by the finalizer below.
            MessagingCenter.Subscribe<AudioRecorderViewModel, Evidence>(this, "UpdatePlanAssessmentTaskAttachmentLinkMessage", OnUpdateEvidenceLink);
            MessagingCenter.Subscribe<AssessmentSelectEvidenceViewModel, List<Evidence>>(this, "UpdatePlanSelectAssessmentTaskAttachmentLinkMessage", OnUpdateSelectEvidenceLinks);

            // Everything starts hidden until OnAppearing has loaded a plan and checked the user's
            // role.
            ShowRemoveButton = false;
            ShowEditUnlockButton = false;
            AddAttachmentVisible = false;
        }
        ~PlanAssessmentTaskAttachmentViewModel() {
            // These run when the garbage collector finalizes this instance, and they must use the
            // same sender types and message names as the constructor or the subscriptions stay in
            // place.
            MessagingCenter.Unsubscribe<AudioRecorderViewModel, Evidence>(this, "UpdatePlanAssessmentTaskAttachmentLinkMessage");
            MessagingCenter.Unsubscribe<AssessmentSelectEvidenceViewModel, List<Evidence>>(this, "UpdatePlanSelectAssessmentTaskAttachmentLinkMessage");
        }
        public override void OnNavigationCloseButton()
        {
            // CheckSetPassAround runs before SavePlan so that whatever it changes on the plan is
            // saved; the navigation back to PlansListViewModel is not awaited.
            _planUtilService.CheckSetPassAround(Plan);
            // save the plan to the mobile database
            _planUtilService.SavePlan(Plan);
            // take us back to the plan list
            _navigationService.GoBackAsyncTo<PlansListViewModel>();
        }
        private void OnShowDetailCommand(EvidenceGallery evidence)
        {
        }
        public void OnAppearing()
        {
            // When the app state reports PoppingViews, the whole reload is skipped and the
            // existing plan, flags and gallery are kept as they are.
            if (!_appStateHolder.PoppingViews)
            {
                // Marks this page as the active evidence view in the shared app state before the
                // plan is loaded.
                _appStateHolder.EvidenceViewActive = EvidenceViewActive.PlanAssessmentTaskAttachment;
                Plan = _planUtilService.LoadPlan(0);
                if (Plan != null)
                {
                    // Item1 of the tuple decides whether the edit/unlock button shows and Item2 is
                    // its caption.
                    Tuple<bool, string> results = _planUtilService.CanShowUnlockOrEdit(Plan);
                    ShowEditUnlockButton = results.Item1;
                    EditUnlockText = results.Item2;
                    // An assessor can edit only when WithAssessorCanEdit allows it, and a learner
                    // is always read-only. If neither role is logged in, Enabled and
                    // AddAttachmentVisible keep their previous values.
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
                    // The gallery is rebuilt only when a plan was loaded; with no plan, the
                    // previous gallery contents stay on screen.
                    SetupShowEvidence();
                }
                // The permission check runs even when no plan loaded, and its task is not awaited.
                _permissionsUtilService.CheckAndRequestPermissionsAsync(MainPage);
                _ = _appStateHolder.PlanTaskMobileID;
            }
        }
        public void OnDisappearing()
        {
            _ = _appStateHolder.PoppingViews;
        }
        public void SetupShowEvidence()
        {
            // Evidence is read for the plan task whose mobile ID sits in the app state, not from
            // the plan itself. The plan only gates the load: a null plan or one whose MobileID is
            // not positive leaves the gallery untouched.
            if (Plan != null && Plan.MobileID > 0)
            {
                int MobileID = _appStateHolder.PlanTaskMobileID;
                Evidences = _planTaskDataService.GetPlanTaskEvidenceByPlanTaskMobileID(MobileID);
                // An existing collection is cleared and refilled rather than replaced, and
                // SelectedEvidence is reset because the items it could point to are gone.
                if (EvidencesUI == null)
                {
                    EvidencesUI = new ObservableCollection<EvidenceGallery>();
                }
                else
                {
                    EvidencesUI.Clear();
                }
                SelectedEvidence = null;
                if (Evidences != null && Evidences.Count > 0)
                {
                    foreach (Meldaro.Models.Database.Evidence evd in Evidences)
                    {
                        if (evd != null)
                        {
                            EvidenceGallery eg;
                            // Pictures with both a path and a file name show the stored image as a
                            // photo; a picture missing either one falls back to an SVG icon.
                            if (evd.MimeCategory == Meldaro.Enums.MimeCategory.Picture)
                            {
                                eg = new EvidenceGallery
                                {
                                    Evidence = evd,
                                    ImageSource = null,
                                    ShowIcon = false
                                };
                                if (evd.Path != null && evd.FileName != null)
                                {
                                    eg.ShowPhoto = true;
                                    eg.ImageSource = _utilityService.RetrieveImageFromLocation(evd.Path, evd.FileName);
                                }
                                else
                                {
                                    eg.ShowIcon = true;

                                    eg.SvgImageSource = SvgImageSource.FromResource(
                                    "JalraTo.Resources.Svgs.thumbnail.audio.svg",
                                    null);
                                }
                            }
                            else
                            {
                                // Other categories always show an icon chosen by category, and a
                                // category other than audio, movie or file gets no SvgImageSource.
                                eg = new EvidenceGallery
                                {
                                    Evidence = evd,
                                    ShowPhoto = false,
                                    ShowIcon = true
                                };
                                if (evd.MimeCategory == Meldaro.Enums.MimeCategory.Audio)
                                {
                                    eg.SvgImageSource = SvgImageSource.FromResource(
                                    "JalraTo.Resources.Svgs.thumbnail.audio.svg",
                                    null);
                                }
                                if (evd.MimeCategory == Meldaro.Enums.MimeCategory.Movie)
                                {
                                    eg.SvgImageSource = SvgImageSource.FromResource(
                                    "JalraTo.Resources.Svgs.thumbnail.video.svg",
                                    null);
                                }
                                if (evd.MimeCategory == Meldaro.Enums.MimeCategory.File)
                                {
                                    eg.SvgImageSource = SvgImageSource.FromResource(
                                    "JalraTo.Resources.Svgs.thumbnail.file.svg",
                                    null);
                                }
                            }
                            // ShowOnline is true only for a positive ID, so ID 12 gives true and
                            // ID 0 gives false. The same ID of 0 is what marks evidence as
                            // removable in UpdateButtons and OnRemoveEvidenceButtonCommand.
                            eg.ShowOnline = (evd.ID > 0);
                            EvidencesUI.Add(eg);
                        }
                    }
                }
                // Raised explicitly so that bindings refresh even when the collection instance was
                // reused.
                OnPropertyChanged("EvidencesUI");
            }
        }
        /// <summary>
        /// The plan is saved before OnAddEvidence takes over, so its current state is in the mobile
        /// database before the user leaves this page.
        /// </summary>
        public override void OnAddEvidenceButtonCommand()
        {
            // save the plan to the mobile database
            _planUtilService.SavePlan(Plan);
            // then go ahead and display the evidence camera page
            OnAddEvidence();
        }
        public override async void OnRemoveEvidenceButtonCommand()
        {
            // The alert counts every selected item, but only items whose evidence has ID 0 are
            // unlinked. With three selected and one of them ID 7, the prompt says 3 and two links
            // are removed.
            if (SelectedEvidences != null && SelectedEvidences.Count > 0)
            {
                //Are you sure ...
                string alertMessage = "Are you sure you wish to remove " + SelectedEvidences.Count.ToString() + " attachments from this plan task?";
                bool response = await MainPage.DisplayAlert("Remove Evidence", alertMessage, "Okay", "Cancel");
                if (response)
                {
                    // just the selected evidences
                    List<Evidence> ListEvidenceToUnlink = new List<Evidence>();
                    if (SelectedEvidences != null && SelectedEvidences.Count > 0)
                    {
                        foreach (EvidenceGallery evidenceGallery in SelectedEvidences.Cast<EvidenceGallery>())
                        {
                            if (evidenceGallery != null)
                            {
                                if (evidenceGallery.Evidence != null && evidenceGallery.Evidence.ID == 0)
                                {
                                    // Each unlink entry carries only the MobileID, which is all
                                    // the removal call receives to identify the evidence.
                                    ListEvidenceToUnlink.Add(new Evidence
                                    {
                                        MobileID = evidenceGallery.Evidence.MobileID
                                    });
                                }
                            }
                        }
                    }
                    //unlink as necessary
                    int MobileID = _appStateHolder.PlanTaskMobileID;
                    // If no selected item qualified, the list passed here is empty. Afterwards the
                    // plan is reloaded by its own MobileID, the remove button is recomputed from
                    // the selection, and then the gallery is rebuilt.
                    _planTaskDataService.RemovePlanTaskEvidenceLinksByMobileID(MobileID, ListEvidenceToUnlink);
                    //rebuild and refresh - force a reload of the plan
                    Plan = _planUtilService.LoadPlan(Plan.MobileID);
                    UpdateButtons();
                    SetupShowEvidence();
                }
            }
        }
        public override void UpdateLink(Evidence evidence)
        {
            // used when ViewModel was opened on a plan task (not plan top level) when the CREATE button was clicked.
            // Links the returned evidence to the plan task unless it has been trashed.
            if (evidence != null && !evidence.IsTrashed)
            {
                // A null or trashed evidence is not linked, but the plan reload and gallery
                // refresh below still happen.
                int MobileID = _appStateHolder.PlanTaskMobileID;
                _planTaskDataService.InsertPlanTaskEvidence(MobileID, evidence.MobileID);
            }
            //force a reload of the plan
            Plan = _planUtilService.LoadPlan(0);
            //refresh the evidence list
            SetupShowEvidence();
        }
        public override void UpdateSelectEvidenceLinks(List<Evidence> evidences)
        {
            //OK, we need to insert a link between plan_task and 1+ evidences
            foreach (Evidence evidence in evidences)
            {
                // Each evidence gets its own link to the same plan task, whose ID is read from the
                // app state on every pass.
                int MobileID = _appStateHolder.PlanTaskMobileID;
                _planTaskDataService.InsertPlanTaskEvidence(MobileID, evidence.MobileID);
            }
            //force a reload of the plan
            Plan = _planUtilService.LoadPlan(0);
            //refresh the evidence list
            SetupShowEvidence();
        }
        private void UpdatePanelAndButtons()
        {
            // Recomputes only the edit/unlock button from the current plan, using the same tuple
            // as OnAppearing.
            Tuple<bool, string> results = _planUtilService.CanShowUnlockOrEdit(Plan);
            ShowEditUnlockButton = results.Item1;
            EditUnlockText = results.Item2;
        }
        public override void UpdateButtons()
        {
            // Counts the selected items whose evidence has ID 0. With Enabled true and selections
            // with IDs 0, 0 and 5, deletable is 2 and the remove button shows; with Enabled false
            // it stays hidden whatever is selected.
            int deletable = 0;
            if (SelectedEvidences != null && SelectedEvidences.Count > 0)
            {
                foreach (EvidenceGallery evidenceGallery in SelectedEvidences.Cast<EvidenceGallery>())
                {
                    if (evidenceGallery != null)
                    {
                        if (evidenceGallery.Evidence != null && evidenceGallery.Evidence.ID == 0)
                        {
                            deletable++;
                        }
                    }
                }
            }
            ShowRemoveButton = (Enabled && deletable > 0);
        }
        public override void GoToEvidenceDetailsIfAvailable()
        {
            //nothing to do in this circumstance - only for links to planevidence
        }
        //UI events no real logic
        private void OnLoadButtonCommand(object obj)
        {
        }
        private void OnExitButtonCommand(object obj)
        {
        }
    }
}
