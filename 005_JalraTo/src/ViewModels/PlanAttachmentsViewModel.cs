/*
 * Runs the attachments step of an assessment plan: it loads the plan when the page appears, fills
 * a gallery with the plan's linked evidence, and lets the user add, remove or unlock. New evidence
 * arrives through two MessagingCenter messages and through overrides of the base evidence menu's
 * hooks. Each of these writes plan–evidence links, then reloads the plan and rebuilds the gallery.
 * The shared PoppingViews flag gates the appear and disappear work, so leaving through the close
 * button does not reload or save the plan again. The plan util service decides the edit state and
 * which buttons show.
 */
using JalraTo.Models;
using Meldaro.Enums;
using Meldaro.Models;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Ninject;
using Xamarin.Forms;
using FFImageLoading.Svg.Forms;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// Extends EvidenceMenu, whose members this class uses and overrides: the gallery collections,
    /// the selection, the Enabled flag and the injected services.
    /// </summary>
    public class PlanAttachmentsViewModel : EvidenceMenu
    {
        /// <summary>
        /// These services are resolved from the app's Ninject container when the view model is
        /// built, not passed in.
        /// </summary>
        private readonly IPlanUtilService _planUtilService = App.Container.Get<IPlanUtilService>();
        private readonly IPlanDataService _planDataService = App.Container.Get<IPlanDataService>();
        private readonly ICustomFormDataService _customFormDataService = App.Container.Get<ICustomFormDataService>();

        /// <summary>
        /// Each command getter builds a new Command on every read, so bindings that read it twice
        /// get two separate objects.
        /// </summary>
        public ICommand LoadCommand
        {
            get { return new Command(OnLoadButtonCommand); }
        }

        public ICommand ExitButtonCommand
        {
            get { return new Command(OnExitButtonCommand); }
        }

        public ICommand NextButtonCommand
        {
            get { return new Command(OnNextButtonCommand); }
        }

        public ICommand BackButtonCommand
        {
            get { return new Command(OnBackButtonCommand); }
        }

        public ICommand ShowDetailCommand
        {
            get { return new Command<EvidenceGallery>(OnShowDetailCommand); }
        }

        public ICommand UnlockButtonCommand
        {
            get { return new Command(OnUnlockButtonCommand); }
        }

        /// <summary>
        /// The step-progress image picked in OnAppearing from the count of steps seen so far.
        /// </summary>
        private SvgImageSource _circleValue;
        public SvgImageSource CircleValue
        {
            get => _circleValue;
            set
            {
                SetProperty(ref _circleValue, value);
            }
        }

        /// <summary>
        /// Text such as "of 5" or "of 6", giving the total step count that OnAppearing works out.
        /// </summary>
        private string _circleOutOfValue;
        public string CircleOutOfValue
        {
            get => _circleOutOfValue;
            set
            {
                SetProperty(ref _circleOutOfValue, value);
            }
        }

        private Evidence _evidence;
        public Evidence Evidence
        {
            get => _evidence;
            set
            {
                SetProperty(ref _evidence, value);
            }
        }

        private Plan _plan;
        public Plan Plan
        {
            get => _plan;
            set
            {
                SetProperty(ref _plan, value);
            }
        }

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
            set
            {
                SetProperty(ref _pageTitle, value);
            }
        }
         
        private bool _noEvidenceImage;
        public bool NoEvidenceImage
        {
            get { return _noEvidenceImage; }
            set { SetProperty(ref _noEvidenceImage, value); }
        }

        private bool _showRemoveButton;
        public bool ShowRemoveButton
        {
            get => _showRemoveButton;
            set
            {
                SetProperty(ref _showRemoveButton, value);
            }
        }

        private bool _showEditUnlockButton;
        public bool ShowEditUnlockButton
        {
            get => _showEditUnlockButton;
            set
            {
                SetProperty(ref _showEditUnlockButton, value);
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
        /// Removes the two subscriptions made in the constructor; the sender types and message
        /// names must stay matched with those.
        /// </summary>
        ~PlanAttachmentsViewModel()
        {
            MessagingCenter.Unsubscribe<AudioRecorderViewModel, Evidence>(this, "UpdatePlanAttachmentLinkMessage");
            MessagingCenter.Unsubscribe<PlanSelectEvidenceViewModel, List<Evidence>>(this, "UpdatePlanSelectAttachmentLinkMessage");
        }

        public PlanAttachmentsViewModel()
        {
            System.Console.WriteLine("PlanAttachmentsViewModel");
            Title = "Assessment Plan Attachments";

            // The audio recorder sends one Evidence, and the select-evidence screen sends a list;
            // each goes to its own handler in the base class.
            MessagingCenter.Subscribe<AudioRecorderViewModel, Evidence>(this, "UpdatePlanAttachmentLinkMessage", OnUpdateEvidenceLink);
            MessagingCenter.Subscribe<PlanSelectEvidenceViewModel, List<Evidence>>(this, "UpdatePlanSelectAttachmentLinkMessage", OnUpdateSelectEvidenceLinks);

            // Every button starts hidden until OnAppearing or an unlock works out the real state.
            ShowRemoveButton = false;
            ShowEditUnlockButton = false;
            AddAttachmentVisible = false;
        }

        public override void OnNavigationCloseButton()
        {
            // The plan is saved before PoppingViews is set, because OnDisappearing skips its own
            // save while that flag is true.
            _planUtilService.SavePlan(Plan);
            _appStateHolder.PoppingViews = true;
            _navigationService.GoBackAsyncTo<PlansListViewModel>();
        }

        void OnShowDetailCommand(EvidenceGallery evidence)
        {
        }

        async void OnBackButtonCommand(object obj)
        {
            await _navigationService.GoBackAsync();
        }

        /// <summary>
        /// Goes to the custom forms step when the form data service reports forms for this plan,
        /// otherwise straight to issues. This view model is passed along as the navigation
        /// argument.
        /// </summary>
        async void OnNextButtonCommand(object obj)
        {
            bool cdfAvailable = _customFormDataService.CDFAvailableForPlans(Plan);
            System.Console.WriteLine($"CDF Available: {cdfAvailable}");

            if (cdfAvailable)
                await _navigationService.NavigateToAsync<PlanFormsViewModel>(this);
            else
                await _navigationService.NavigateToAsync<PlanIssuesViewModel>(this);
        }

        async void OnUnlockButtonCommand(object obj)
        {
            // Only a confirmed alert unlocks; Cancel leaves the plan and buttons as they were.
            if (await MainPage.DisplayAlert("Unlock Plan", "Are you sure you wish to unlock this plan. This will remove all signatures and feedback", "Okay", "Cancel"))
            {
                // The plan is replaced with what UnlockAndSavePlan returns. Edit rights and the
                // add button are worked out again only when that is not null.
                Plan = _planUtilService.UnlockAndSavePlan(Plan);
                if (Plan != null)
                {
                    Enabled = _planUtilService.WithAssessorCanEdit(Plan);
                    // Only an assessor's add-attachment visibility is changed here; for any other
                    // user it keeps its last value.
                    if (_appStateHolder.IsAssessorLoggedIn())
                        AddAttachmentVisible = Plan.AssessorSignature == null && !Plan.SyncReady;
                    UpdateButtons();
                }
                UpdatePanelAndButtons();
            }
        }

        /// <summary>
        /// Does nothing while PoppingViews is set, so the page keeps its state when it comes back
        /// into view during a pop.
        /// </summary>
        public void OnAppearing()
        {
            if (!_appStateHolder.PoppingViews)
            {
                _appStateHolder.EvidenceViewActive = EvidenceViewActive.PlanAttachment;
                // Loads the plan through LoadPlan with 0 rather than a stored MobileID, and marks
                // plan attachments as the active evidence view first.
                this.Plan = _planUtilService.LoadPlan(0);

                // Both flags before the check are true, so the count is 2 when the circle image is
                // chosen and two_circle is shown. The forms flag and the three later flags are
                // added only after that.
                int outOfValue = 0;
                bool p1Available = true;
                outOfValue += p1Available == true ? 1 : 0;
                bool p2Available = true;
                outOfValue += p2Available == true ? 1 : 0;
                if (outOfValue == 1)
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.one_circle.svg");
                else if (outOfValue == 2)
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.two_circle.svg");
                else if (outOfValue == 3)
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.three_circle.svg");
                else
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.four_circle.svg");

                bool cdfAvailable = _customFormDataService.CDFAvailableForPlans(Plan);
                outOfValue += cdfAvailable == true ? 1 : 0;

                bool p4Available = true;
                outOfValue += p4Available == true ? 1 : 0;

                bool p5Available = true;
                outOfValue += p5Available == true ? 1 : 0;

                bool p6Available = true;
                outOfValue += p6Available == true ? 1 : 0;

                // Trace: 2 so far, plus 1 if custom forms exist, plus 3 for the remaining flags,
                // gives "of 6" with forms and "of 5" without.
                CircleOutOfValue = $"of {outOfValue}";

                if (Plan != null)
                {
                    Enabled = _planUtilService.WithAssessorCanEdit(Plan);
                    Tuple<bool, string> unlockOrEditResult = _planUtilService.CanShowUnlockOrEdit(Plan);
                    ShowEditUnlockButton = unlockOrEditResult.Item1;
                    EditUnlockText = unlockOrEditResult.Item2;

                    // An assessor may add attachments only while the plan has no assessor
                    // signature and is not marked SyncReady. A learner never may, and with neither
                    // logged in the value is left unchanged.
                    if (_appStateHolder.IsAssessorLoggedIn())
                        AddAttachmentVisible = Plan.AssessorSignature == null && !Plan.SyncReady ? true : false;
                    else if (_appStateHolder.IsLearnerLoggedIn())
                        AddAttachmentVisible = false;

                    SetupShowEvidence();
                }

                _permissionsUtilService.CheckAndRequestPermissionsAsync(MainPage);

                UpdatePanelAndButtons();
            }
        }

        public void OnDisappearing()
        {
            if (!_appStateHolder.PoppingViews)
            {
                _planUtilService.SavePlan(Plan);
            }
        }

        /// <summary>
        /// Rebuilds the gallery only for a loaded plan with a positive MobileID; otherwise the
        /// gallery is left as it was.
        /// </summary>
        public void SetupShowEvidence()
        {
            if (Plan != null && Plan.MobileID > 0)
            {
                Evidences = _evidenceDataService.GetEvidenceForPlan(Plan.MobileID);

                // The existing collection is cleared and reused rather than replaced, so views
                // bound to it keep the same instance.
                if (EvidencesUI == null)
                    EvidencesUI = new ObservableCollection<EvidenceGallery>();
                else
                    EvidencesUI.Clear();

                // The single selection is cleared because the gallery items it could point at are
                // rebuilt below.
                SelectedEvidence = null;

                if (Evidences != null && Evidences.Count > 0)
                {
                    foreach (Evidence evidence in Evidences)
                    {
                        if (evidence != null)
                        {
                            EvidenceGallery newEvidenceUI;
                            // A picture shows its photo only when both Path and FileName are set.
                            // If either is missing, it falls back to the icon layout with no
                            // image.
                            if (evidence.MimeCategory == MimeCategory.Picture)
                            {
                                if (evidence.Path != null && evidence.FileName != null)
                                {
                                    newEvidenceUI = new EvidenceGallery
                                    {
                                        Evidence = evidence,
                                        ImageSource = _utilityService.RetrieveImageFromLocation(evidence.Path, evidence.FileName),
                                        ShowPhoto = true,
                                        ShowIcon = false
                                    };
                                    newEvidenceUI.ImageSource = _utilityService.RetrieveImageFromLocation(evidence.Path, evidence.FileName);
                                }
                                else
                                {
                                    newEvidenceUI = new EvidenceGallery
                                    {
                                        Evidence = evidence,
                                        ImageSource = null,
                                        ShowPhoto = false,
                                        ShowIcon = true
                                    };
                                }
                            }
                            else
                            {
                                newEvidenceUI = new EvidenceGallery
                                {
                                    Evidence = evidence,
                                    ShowPhoto = false,
                                    ShowIcon = true
                                };

                                // Audio, movie and file evidence each get their own thumbnail; any
                                // other category shows the icon layout with no thumbnail set.
                                if (evidence.MimeCategory == MimeCategory.Audio)
                                    newEvidenceUI.SvgImageSource = SvgImageSource.FromResource("JalraTo.Resources.Svgs.thumbnail.audio.svg");
                                if (evidence.MimeCategory == MimeCategory.Movie)
                                    newEvidenceUI.SvgImageSource = SvgImageSource.FromResource("JalraTo.Resources.Svgs.thumbnail.video.svg");
                                if (evidence.MimeCategory == MimeCategory.File)
                                    newEvidenceUI.SvgImageSource = SvgImageSource.FromResource("JalraTo.Resources.Svgs.thumbnail.file.svg");
                            }

                            // Evidence with a server ID above zero is marked as online; evidence
                            // with ID 0 exists only on the device.
                            newEvidenceUI.ShowOnline = evidence.ID > 0;
                            EvidencesUI.Add(newEvidenceUI);
                        }
                    }
                }

                // Raised explicitly so bindings re-read EvidencesUI even when the same collection
                // instance was only cleared and refilled.
                OnPropertyChanged(nameof(EvidencesUI));
            }
        }

        public override void OnAddEvidenceButtonCommand()
        {
            // The plan is saved before the add-evidence flow starts, so its current state is
            // stored before another screen opens.
            _planUtilService.SavePlan(Plan);
            OnAddEvidence();
        }

        /// <summary>
        /// Works only when something is selected. After the user confirms, it unlinks the selected
        /// local items, then reloads the plan and resets the selection and gallery.
        /// </summary>
        public override async void OnRemoveEvidenceButtonCommand()
        {
            if (SelectedEvidences != null && SelectedEvidences.Count > 0)
            {
                string message = "Are you sure you wish to remove " + SelectedEvidences.Count.ToString() + " attachments from this plan?";

                if (await MainPage.DisplayAlert("Remove Evidence", message, "Okay", "Cancel"))
                {
                    List<Evidence> removeEvidences = new List<Evidence>();
                    // Items with an ID above zero are skipped. For the rest, a bare Evidence
                    // carrying only MobileID is enough to identify the link to remove.
                    foreach (EvidenceGallery evidenceUI in SelectedEvidences.Cast<EvidenceGallery>())
                    {
                        if (evidenceUI != null && evidenceUI.Evidence != null && evidenceUI.Evidence.ID == 0)
                        {
                            removeEvidences.Add(new Evidence
                            {
                                MobileID = evidenceUI.Evidence.MobileID
                            });
                        }
                    }

                    _planDataService.RemovePlanEvidenceLinksByMobileID(Plan.MobileID, removeEvidences);
                    // The plan is reloaded by its own MobileID, then the selection is reset to an
                    // empty list before the buttons and gallery are recomputed.
                    Plan = _planUtilService.LoadPlan(Plan.MobileID);
                    SelectedEvidences = null;
                    SelectedEvidence = null;
                    SelectedEvidences = new List<object>();
                    UpdateButtons();
                    SetupShowEvidence();
                }
            }
        }

        public override void UpdateLink(Evidence evidence)
        {
            // If it's not from the trash then update the plan evidence link
            if (!evidence.IsTrashed)
                _planDataService.InsertPlanEvidenceLink(evidence.MobileID, Plan.MobileID);

            // The plan is reloaded and the gallery rebuilt whether or not a link was inserted.
            Plan = _planUtilService.LoadPlan(0);
            SetupShowEvidence();
        }

        /// <summary>
        /// Links every evidence in the list to the current plan, one insert per item, then reloads
        /// the plan and rebuilds the gallery.
        /// </summary>
        public override void UpdateSelectEvidenceLinks(List<Evidence> evidences)
        {
            foreach (Evidence evidence in evidences)
            {
                _planDataService.InsertPlanEvidenceLink(evidence.MobileID, Plan.MobileID);
            }

            Plan = _planUtilService.LoadPlan(0);
            SetupShowEvidence();
        }

        /// <summary>
        /// Refreshes the unlock/edit button's visibility and caption from the plan util service;
        /// Item1 is the visibility and Item2 the caption.
        /// </summary>
        private void UpdatePanelAndButtons()
        {
            Tuple<bool, string> unlockOrEditResult = _planUtilService.CanShowUnlockOrEdit(Plan);
            ShowEditUnlockButton = unlockOrEditResult.Item1;
            EditUnlockText = unlockOrEditResult.Item2;
        }

        /// <summary>
        /// Counts selected items with ID 0, which are the only ones removal acts on. For example,
        /// with three selected items of which one has ID 0, the count is 1, and the remove button
        /// shows only if Enabled is also true.
        /// </summary>
        public override void UpdateButtons()
        {
            int localEvidenceCount = 0;

            if (SelectedEvidences != null && SelectedEvidences.Count > 0)
            {
                foreach (EvidenceGallery evidenceUI in SelectedEvidences.Cast<EvidenceGallery>())
                {
                    if (evidenceUI != null && evidenceUI.Evidence != null && evidenceUI.Evidence.ID == 0)
                    {
                        localEvidenceCount += 1;
                    }
                }
            }
            ShowRemoveButton = Enabled && localEvidenceCount > 0;
        }

        public override void GoToEvidenceDetailsIfAvailable()
        {
        }

        private void OnLoadButtonCommand(object obj)
        {
        }

        private void OnExitButtonCommand(object obj)
        {
        }
    }
}
