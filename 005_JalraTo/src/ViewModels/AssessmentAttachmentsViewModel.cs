/*
 * Runs the attachments screen of an assessment. When the screen appears it loads the current
 * assessment, and when it goes away it saves it. It builds a gallery of EvidenceGallery items from
 * the evidence stored for that assessment. New links come in through the UpdateLink and
 * UpdateSelectEvidenceLinks overrides, and each one reloads the assessment and rebuilds the
 * gallery. Removal acts only on selected items whose Evidence.ID is 0, and the same rule decides
 * whether the remove button shows. While screens are being popped back to the assessments list,
 * the shared flag _appStateHolder.PoppingViews makes OnAppearing and OnDisappearing do nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using FFImageLoading.Svg.Forms;
using Ninject;
using Meldaro.Enums;
using Meldaro.Models;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using JalraTo.Models;
using JalraTo.Services.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    public class AssessmentAttachmentsViewModel : EvidenceMenu
    {
        #region Commands
        /// <summary>
        /// Each command property is expression-bodied, so every read returns a new Command wrapping
        /// the same handler.
        /// </summary>
        public ICommand LoadCommand => new Command(OnLoadButtonCommand);
        public ICommand ExitButtonCommand => new Command(OnExitButtonCommand);
        public ICommand BackButtonCommand => new Command(OnBackButton);
        public ICommand NextButtonCommand => new Command(OnNextButton);
        public ICommand UnlockButtonCommand => new Command(OnUnlockButtonCommand);
        public ICommand ShowDetailCommand => new Command<EvidenceGallery>(OnShowDetailCommand);

        #endregion

        #region Props
        private Evidence _evidence;

        public Evidence Evidence
        {
            get { return _evidence; }
            set { SetProperty(ref _evidence, value); }
        }

        private Assessment _assessment;

        public Assessment Assessment
        {
            get { return _assessment; }
            set { SetProperty(ref _assessment, value); }
        }

        private bool _addAttachmentVisible;

        public bool AddAttachmentVisible
        {
            get { return _addAttachmentVisible; }
            set { SetProperty(ref _addAttachmentVisible, value); }
        }

        private string _pageTitle;

        public string PageTitle
        {
            get { return _pageTitle; }
            set { SetProperty(ref _pageTitle, value); }
        }

        private bool _noEvidenceImage;

        public bool NoEvidenceImage
        {
            get { return _noEvidenceImage; }
            set { SetProperty(ref _noEvidenceImage, value); }
        }


        bool _showEditUnlockButton;
        public bool ShowEditUnlockButton
        {
            get { return _showEditUnlockButton; }
            set { SetProperty(ref _showEditUnlockButton, value); }
        }
        bool _showRemoveButton;
        public bool ShowRemoveButton
        {
            get { return _showRemoveButton; }
            set { SetProperty(ref _showRemoveButton, value); }
        }
        string _editUnlockText;
        public string EditUnlockText
        {
            get { return _editUnlockText; }
            set { SetProperty(ref _editUnlockText, value); }
        }


        #endregion

        #region Services
        /// <summary>
        /// Both services are resolved from the Ninject container during construction, before the
        /// constructor body runs, so App.Container must already be set up.
        /// </summary>
        private readonly IAssessmentUtilService _assessmentUtilService = App.Container.Get<IAssessmentUtilService>();
        private readonly IAssessmentDataService _assessmentDataService = App.Container.Get<IAssessmentDataService>();
        #endregion

        /// <summary>
        /// The subscriptions are dropped in the finalizer, so until collection this instance can
        /// still receive link messages from later screens; EvidenceMenu links them only on the
        /// screen that opened the picker or the recorder.
        /// </summary>
        ~AssessmentAttachmentsViewModel()
        {
            // The message names and sender types must match the Subscribe calls in the constructor
            // exactly, or those subscriptions stay in place.
            MessagingCenter.Unsubscribe<AudioRecorderViewModel, Evidence>(this, "UpdateAssessmentAttachmentLinkMessage");
            MessagingCenter.Unsubscribe<AssessmentSelectEvidenceViewModel, List<Evidence>>(this, "UpdateAssessmentSelectAttachmentLinkMessage");
        }

        public AssessmentAttachmentsViewModel()
        {
            Console.WriteLine("AssessmentAttachmentsViewModel");
            Title = "Attachments";
            // The inherited handlers are reached only by messages with these exact names sent by
            // an AudioRecorderViewModel or an AssessmentSelectEvidenceViewModel.
            MessagingCenter.Subscribe<AudioRecorderViewModel, Evidence>(this, "UpdateAssessmentAttachmentLinkMessage", OnUpdateEvidenceLink);
            MessagingCenter.Subscribe<AssessmentSelectEvidenceViewModel, List<Evidence>>(this, "UpdateAssessmentSelectAttachmentLinkMessage", OnUpdateSelectEvidenceLinks);

            // ShowRemoveButton changes only in UpdateButtons; the other two flags are set in
            // OnAppearing once an assessment has loaded.
            ShowRemoveButton = false;
            ShowEditUnlockButton = false;

            AddAttachmentVisible = false;

        }

        public override void OnNavigationCloseButton()
        {
            // The save happens here before PoppingViews is set, because once that flag is true
            // OnDisappearing skips its own save; CheckSetPassAround runs first so whatever it sets
            // on the assessment is saved too.
            _assessmentUtilService.CheckSetPassAround(Assessment);
            _assessmentUtilService.SaveAssessment(Assessment);

            _appStateHolder.PoppingViews = true;
            // Not awaited, so this method returns before the navigation finishes.
            _navigationService.GoBackAsyncTo<AssessmentsListViewModel>();
        }

        private void OnShowDetailCommand(EvidenceGallery evidence)
        {
        }

        private async void OnUnlockButtonCommand(object obj)
        {
            // On confirmation the assessment is replaced by the one UnlockAndSaveAssessment
            // returns, and the edit/unlock button is recalculated for its new state; Cancel
            // changes nothing.
            if (await MainPage.DisplayAlert("Unlock Assessment", "Are you sure you wish to unlock this assessment. This will remove all signatures and feedback", "Okay", "Cancel"))
            {
                Assessment = _assessmentUtilService.UnlockAndSaveAssessment(Assessment);
                UpdatePanelAndButtons();
            }
        }

        private async void OnBackButton(object obj)
        {
            await _navigationService.GoBackAsync();
        }

        private async void OnNextButton(object obj)
        {
            await _navigationService.NavigateToAsync<AssessmentFeedbackViewModel>(this);
        }

        #region View LifeCycle
        public void OnAppearing()
        {
            // Skipped while the stack is being popped, so the assessment is not reloaded on the
            // way back.
            if (!_appStateHolder.PoppingViews)
            {
                _appStateHolder.EvidenceViewActive = EvidenceViewActive.AssessmentAttachment;
                // Loads with argument 0, as UpdateLink does; a null result leaves the buttons, the
                // gallery and Enabled as they were.
                Assessment = _assessmentUtilService.LoadAssessment(0);
                if (Assessment != null)
                {
                    Tuple<bool, string> setup = _assessmentUtilService.CanShowUnlockOrEdit(Assessment);
                    ShowEditUnlockButton = setup.Item1;
                    EditUnlockText = setup.Item2;

                    // Attachments can be added only until the current user's own signature exists;
                    // for a user who is neither an assessor nor a learner, the flag keeps its
                    // previous value, which is false on first show.
                    if (_appStateHolder.IsAssessorLoggedIn())
                    {
                        AddAttachmentVisible = Assessment.AssessorSignature == null;
                    }
                    else if (_appStateHolder.LoggedInUser.Role == RoleType.Learner)
                    {
                        AddAttachmentVisible = Assessment.LearnerSignature == null;
                    }

                    SetupShowEvidence();
                    // Enabled gates both removal and the remove button's visibility.
                    Enabled = _assessmentUtilService.CanEditAssessment(Assessment);
                }

                // Called without await, so OnAppearing returns while the permission check is still
                // running.
                _permissionsUtilService.CheckAndRequestPermissionsAsync(MainPage);
            }
        }

        public void OnDisappearing()
        {
            // OnNavigationCloseButton saves before it sets PoppingViews, so on that path nothing
            // is lost by skipping the save here.
            if (!_appStateHolder.PoppingViews)
            {
                _assessmentUtilService.SaveAssessment(Assessment);
            }
        }
        #endregion

        #region Evidene Stuff

        private void OnLoadButtonCommand(object obj)
        {
        }

        private void OnExitButtonCommand(object obj) { }

        public void SetupShowEvidence()
        {

            // Needs a loaded assessment with a positive MobileID; otherwise the gallery, the
            // selection and the EvidencesUI notification are all left untouched.
            if (Assessment != null && Assessment.MobileID > 0)
            {
                Evidences = _assessmentDataService.GetAssessmentEvidence(Assessment.MobileID);

                // The existing collection is cleared and reused rather than replaced, so anything
                // holding the current instance sees the rebuild; it is created only on the first
                // call.
                if (EvidencesUI == null)
                {
                    EvidencesUI = new ObservableCollection<EvidenceGallery>();
                }
                else
                {
                    EvidencesUI.Clear();
                }

                // Only the single selection is reset here; SelectedEvidences is left as it is.
                SelectedEvidence = null;

                if (Evidences != null && Evidences.Count > 0)
                {
                    foreach (Evidence? evidence in Evidences)
                    {
                        if (evidence != null)
                        {
                            // A picture with both Path and FileName shows the stored image; a
                            // picture missing either one falls back to the audio thumbnail icon.
                            if (evidence.MimeCategory == MimeCategory.Picture)
                            {
                                var eg = new EvidenceGallery()
                                {
                                    Evidence = evidence,
                                    ImageSource = null,
                                    ShowIcon = false
                                };
                                if (evidence.Path != null && evidence.FileName != null)
                                {
                                    eg.ShowPhoto = true;
                                    eg.ImageSource = _utilityService.RetrieveImageFromLocation(evidence.Path, evidence.FileName);
                                }
                                else
                                {
                                    eg.ShowIcon = true;
                                    eg.SvgImageSource = SvgImageSource.FromResource("JalraTo.Resources.Svgs.thumbnail.audio.svg");
                                }
                                // ShowOnline is true only for a positive ID: ID 0 gives false and
                                // ID 42 gives true.
                                eg.ShowOnline = evidence.ID > 0;
                                EvidencesUI.Add(eg);
                            }
                            else
                            {
                                var eg = new EvidenceGallery()
                                {
                                    Evidence = evidence,
                                    ShowPhoto = false,
                                    ShowIcon = true
                                };
                                // Non-picture items always show an icon. Audio, movie and file
                                // each get their own thumbnail, and any other category leaves
                                // SvgImageSource unset.
                                if (evidence.MimeCategory == MimeCategory.Audio)
                                {
                                    eg.SvgImageSource = SvgImageSource.FromResource("JalraTo.Resources.Svgs.thumbnail.audio.svg");
                                }
                                if (evidence.MimeCategory == MimeCategory.Movie)
                                {
                                    eg.SvgImageSource = SvgImageSource.FromResource("JalraTo.Resources.Svgs.thumbnail.video.svg");
                                }
                                if (evidence.MimeCategory == MimeCategory.File)
                                {
                                    eg.SvgImageSource = SvgImageSource.FromResource("JalraTo.Resources.Svgs.thumbnail.file.svg");
                                }
                                eg.ShowOnline = evidence.ID > 0;
                                EvidencesUI.Add(eg);
                            }
                        }
                    }
                }
                // Raised whenever the guard above passes, even when no evidence was found and the
                // collection was only emptied.
                OnPropertyChanged(nameof(EvidencesUI));
            }
        }

        public override void OnAddEvidenceButtonCommand()
        {
            // The assessment is saved so the stored copy matches the in-memory one before
            // OnAddEvidence runs.
            _assessmentUtilService.SaveAssessment(Assessment);
            OnAddEvidence();
        }

        public override async void OnRemoveEvidenceButtonCommand()
        {
            // Needs an editable assessment and at least one selected item; a null or empty
            // selection does nothing.
            if (Enabled && SelectedEvidences != null && SelectedEvidences.Count > 0)
            {
                // The count in this message includes every selected item, but only items with
                // Evidence.ID 0 are removed: with 3 selected and one of them having ID 7, the
                // message says 3 and 2 links are removed.
                string msg = "Are you sure you wish to remove " + SelectedEvidences.Count + " attachments from this assessment?";

                if (await MainPage.DisplayAlert("Remove Evidence", msg, "Okay", "Cancel"))
                {
                    var evidences = new List<Evidence>();
                    // Cast<EvidenceGallery> throws InvalidCastException if the selection holds any
                    // other type, so SelectedEvidences must contain only EvidenceGallery items or
                    // nulls.
                    foreach (EvidenceGallery? item in SelectedEvidences.Cast<EvidenceGallery>())
                    {
                        if (item != null && item.Evidence != null && item.Evidence.ID == 0)
                        {
                            // Only MobileID is copied, since the links are removed by mobile ID.
                            evidences.Add(new Evidence() { MobileID = item.Evidence.MobileID });
                        }
                    }
                    _assessmentDataService.RemoveAssessmentEvidenceLinksByMobileID(Assessment.MobileID, evidences);
                    Assessment = _assessmentUtilService.LoadAssessment(Assessment.MobileID);

                    SelectedEvidences = null;
                    SelectedEvidence = null;

                    SelectedEvidences = new List<object>();

                    // UpdateButtons sees the new empty selection, so ShowRemoveButton becomes
                    // false before the gallery is rebuilt.
                    UpdateButtons();
                    SetupShowEvidence();
                }
            }
        }

        public override void UpdateLink(Evidence evidence)
        {
            // A null or trashed evidence adds no link, but the assessment is still reloaded and
            // the gallery rebuilt.
            if (evidence != null && !evidence.IsTrashed)
            {
                // Assessment must be loaded here, because its MobileID is read without a null
                // check.
                _assessmentDataService.InsertAssessmentEvidence(evidence.MobileID, Assessment.MobileID);
            }
            Assessment = _assessmentUtilService.LoadAssessment(0);
            SetupShowEvidence();
        }

        public override void UpdateSelectEvidenceLinks(List<Evidence> evidences)
        {
            // Each item is linked in turn with no trashed check, and a null list throws at the
            // foreach.
            foreach (Evidence evidence in evidences)
            {
                _assessmentDataService.InsertAssessmentEvidence(evidence.MobileID, Assessment.MobileID);
            }
            Assessment = _assessmentUtilService.LoadAssessment(0);
            SetupShowEvidence();
        }

        private void UpdatePanelAndButtons()
        {
            // Item1 decides whether the edit/unlock button shows, and Item2 is its label.
            Tuple<bool, string> setup = _assessmentUtilService.CanShowUnlockOrEdit(Assessment);
            ShowEditUnlockButton = setup.Item1;
            EditUnlockText = setup.Item2;
        }

        public override void UpdateButtons()
        {
            // Counts only selected items with Evidence.ID 0, the same items removal would act on:
            // two with ID 0 plus one with ID 9 gives 2 and shows the button, while only the ID 9
            // item gives 0 and hides it.
            var selectedCount = 0;
            if (SelectedEvidences != null && SelectedEvidences.Count > 0)
            {
                foreach (EvidenceGallery item in SelectedEvidences.Cast<EvidenceGallery>())
                {
                    if (item != null && item.Evidence != null && item.Evidence.ID == 0)
                    {
                        selectedCount++;
                    }
                }
            }

            // Also hidden whenever the assessment is not editable, whatever the count.
            ShowRemoveButton = Enabled && selectedCount > 0;
        }

        public override void GoToEvidenceDetailsIfAvailable()
        {
        }
        #endregion
    }
}
