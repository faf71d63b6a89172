/*
 * Shows and edits the attachments linked to one attachment control of a review's custom data form.
 * OnAppearing reads the selected control, review and form IDs from the shared app state holder,
 * loads the review and works out edit rights. SetupShowEvidence then turns the control's linked
 * evidence into gallery entries. The link hooks UpdateLink and UpdateSelectEvidenceLinks make sure
 * a data row exists for the selected row, insert links that are not yet stored, reload the review
 * and rebuild the gallery. Removal asks for confirmation and unlinks only selected entries whose
 * evidence ID is 0, the same test UpdateButtons uses to decide whether to show the remove button.
 */
using Ninject;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using FFImageLoading.Svg.Forms;
using System.Collections.ObjectModel;
using System.Windows.Input;
using JalraTo.Models;

namespace JalraTo.ViewModels
{
	public class ReviewFormControlAttachmentsViewModel : EvidenceMenu
    {
        /// <summary>
        /// Set by SetupShowEvidence and read by CreateEvidenceControlObject. Before the first
        /// gallery rebuild it is 0.
        /// </summary>
        int reviewMobileId;

        public ICommand ShowDetailCommand => new Command<EvidenceGallery>(OnShowDetailCommand);

        private Control _control;
        public Control Control
        {
            get => _control;
            set => SetProperty(ref _control, value);
        }

        private Evidence _evidence;
        public Evidence Evidence
        {
            get => _evidence;
            set => SetProperty(ref _evidence, value);
        }

        private Review _review;
        public Review Review
        {
            get => _review;
            set => SetProperty(ref _review, value);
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

        private bool _showRemoveButton;
        public bool ShowRemoveButton
        {
            get => _showRemoveButton;
            set => SetProperty(ref _showRemoveButton, value);
        }

        private bool _showEditUnlockButton;
        public bool ShowEditUnlockButton
        {
            get => _showEditUnlockButton;
            set => SetProperty(ref _showEditUnlockButton, value);
        }

        private string _editUnlockText;
        public string EditUnlockText
        {
            get => _editUnlockText;
            set => SetProperty(ref _editUnlockText, value);
        }

        /// <summary>
        /// Resolved from the Ninject container once per instance, as field initialisers that run
        /// before the constructor body.
        /// </summary>
        readonly IReviewUtilService _reviewUtilService = App.Container.Get<IReviewUtilService>();
        readonly IReviewDataService _reviewDataService = App.Container.Get<IReviewDataService>();
        readonly ICustomFormDataDataService _customFormDataDataService = App.Container.Get<ICustomFormDataDataService>();
        readonly ICustomFormDataService _customFormDataService = App.Container.Get<ICustomFormDataService>();

        /// <summary>
        /// The message names and type arguments must match the Subscribe calls in the constructor
        /// exactly, or MessagingCenter removes nothing.
        /// </summary>
        ~ReviewFormControlAttachmentsViewModel()
        {
            MessagingCenter.Unsubscribe<AudioRecorderViewModel, Evidence>(this, "UpdateReviewCDFAttachmentLinkMessage");
            MessagingCenter.Unsubscribe<ReviewSelectEvidenceViewModel, List<Evidence>>(this, "UpdateReviewCDFSelectAttachmentLinkMessage");
        }

        public ReviewFormControlAttachmentsViewModel()
        {
            System.Console.WriteLine("ReviewFormControlAttachmentsViewModel");

            // Cleared here; SetupShowEvidence replaces it with the review control's name when one
            // is found.
            Title = "";

            // The sender types limit who can deliver each message: only an AudioRecorderViewModel
            // can send the single-evidence message, and only a ReviewSelectEvidenceViewModel can
            // send the list message.
            MessagingCenter.Subscribe<AudioRecorderViewModel, Evidence>(this, "UpdateReviewCDFAttachmentLinkMessage", OnUpdateEvidenceLink);
            MessagingCenter.Subscribe<ReviewSelectEvidenceViewModel, List<Evidence>>(this, "UpdateReviewCDFSelectAttachmentLinkMessage", OnUpdateSelectEvidenceLinks);

            ShowRemoveButton = false;
            ShowEditUnlockButton = false;
        }
        /// <summary>
        /// The review is saved before navigating back, so edits made on this page are stored when
        /// the user closes it.
        /// </summary>
        public override void OnNavigationCloseButton()
        {
            _reviewUtilService.SaveReview(Review);
            _navigationService.GoBackAsync();
        }

        private void OnShowDetailCommand(EvidenceGallery evidence)
        {
        }

        public void OnAppearing()
        {
            _appStateHolder.EvidenceViewActive = EvidenceViewActive.ReviewCDFAttachment;
            // The previous page hands the control over through app state. The explicit cast passes
            // null through but throws if a different type is stored.
            Control = (Control)_appStateHolder.CDF_AttachmentSelectedControl;
            // Loaded with argument 0, as the link hooks also do after linking. When it returns
            // null, the buttons, Enabled and the gallery are left as they were.
            Review = _reviewUtilService.LoadReview(0);
            if (Review != null)
            {
                // The pair holds the button's visibility in Item1 and its text in Item2.
                var showAndTitle = _reviewUtilService.CanShowUnlockOrEdit(Review);
                ShowEditUnlockButton = showAndTitle.Item1;
                EditUnlockText = showAndTitle.Item2;
                var reviewWithUser = _reviewUtilService.WhosReviewWith(Review);
                // Enabled later gates ShowRemoveButton in UpdateButtons, so a user who cannot edit
                // the review never sees the remove button.
                Enabled = _reviewUtilService.CanEditReviewCDF(reviewWithUser, Review);
                SetupShowEvidence();
            }
            UpdatePanelAndButtons();
            // The permission request is started without awaiting it, so OnAppearing returns before
            // the user answers.
            if (!_appStateHolder.FromEvidencePicker)
            {
                _permissionsUtilService.CheckAndRequestPermissionsAsync(MainPage);
                _appStateHolder.FromEvidencePicker = false;
            }
        }

        public void OnDisappearing()
        {
            if (Review != null)
            {
                _reviewUtilService.SaveReview(Review);
            }
        }

        private void UpdatePanelAndButtons()
        {
            if (Review != null)
            {
                var showAndTitle = _reviewUtilService.CanShowUnlockOrEdit(Review);
                ShowEditUnlockButton = showAndTitle.Item1;
                EditUnlockText = showAndTitle.Item2;
            }
        }

        /// <summary>
        /// Rebuilds the gallery for the selected control. It finds the form data row of the current
        /// review and form, the review control that supplies the title, and the control's data row
        /// for the selected row, then loads the evidence linked to that row. If Control or its data
        /// row is missing, nothing is cleared and the previous gallery stays.
        /// </summary>
        public void SetupShowEvidence()
        {
            reviewMobileId = _appStateHolder.ReviewMobileID;
            int customFormId = _appStateHolder.CDF_FormSelectedID;
            var customFormDataMobileId = _customFormDataService.GetFormDataMobileIdByCustomFormIDForReview(reviewMobileId, customFormId);
            if (Control != null)
            {
                // The title comes from the control recorded in app state as the selected section
                // control, not from Control itself.
                var reviewControlMobileId = _appStateHolder.ReviewMobileID;
                var customFormControlMobileId = _appStateHolder.CDF_SectionSelectedControlMobileID;
                var reviewControl = _customFormDataService.GetReviewControlByMobileID(reviewControlMobileId, customFormControlMobileId, customFormDataMobileId);
                if (reviewControl != null)
                {
                    Title = reviewControl.Name;
                }
                var control = _customFormDataService.GetControlByMobileID(Control.MobileID, customFormDataMobileId);
                var controlData = _customFormDataService.GetControlDataByRowSelected(control);
                if (controlData != null)
                {
                    Evidences = _evidenceDataService.GetReviewCDFEvidenceByControlMobileID(controlData.MobileID);
                    // The existing collection is cleared and refilled rather than replaced, so a
                    // bound view keeps the same instance. It is only created on the first rebuild.
                    if (EvidencesUI == null)
                    {
                        EvidencesUI = new ObservableCollection<EvidenceGallery>();
                    }
                    else
                    {
                        EvidencesUI.Clear();
                    }
                    // Cleared because the gallery entries it could point to were just removed.
                    SelectedEvidence = null;
                    if (Evidences != null && Evidences.Count > 0)
                    {
                        foreach (var evidence in Evidences)
                        {
                            if (evidence != null)
                            {
                                EvidenceGallery evidenceGallery;

                                // image none svg icon
                                if (evidence.MimeCategory == Meldaro.Enums.MimeCategory.Picture)
                                {
                                    // A picture shows its photo only when both path and file name
                                    // are set. Otherwise it falls back to the icon slot, and no
                                    // SVG is assigned in this branch.
                                    if (evidence.Path != null && evidence.FileName != null)
                                    {
                                        evidenceGallery = new EvidenceGallery
                                        {
                                            Evidence = evidence,
                                            ImageSource = _utilityService.RetrieveImageFromLocation(evidence.Path, evidence.FileName),
                                            ShowPhoto = true,
                                            ShowIcon = false
                                        };
                                        evidenceGallery.ImageSource = _utilityService.RetrieveImageFromLocation(evidence.Path, evidence.FileName);
                                    }
                                    else
                                    {
                                        evidenceGallery = new EvidenceGallery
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
                                    // Non-picture evidence always uses the icon slot. Audio, movie
                                    // and unknown categories take their thumbnail from embedded
                                    // SVG resources, and any other category gets no SVG. The
                                    // resource names must match the embedded resource paths
                                    // exactly.
                                    evidenceGallery = new EvidenceGallery
                                    {
                                        Evidence = evidence,
                                        ShowPhoto = false,
                                        ShowIcon = true
                                    };

                                    // svgs
                                    if (evidence.MimeCategory == Meldaro.Enums.MimeCategory.Audio)
                                    {
                                        evidenceGallery.SvgImageSource = SvgImageSource.FromResource("JalraTo.Resources.Svgs.thumbnail.audio.svg");
                                    }
                                    if (evidence.MimeCategory == Meldaro.Enums.MimeCategory.Movie)
                                    {
                                        evidenceGallery.SvgImageSource = SvgImageSource.FromResource("JalraTo.Resources.Svgs.thumbnail.video.svg");
                                    }
                                    if (evidence.MimeCategory == Meldaro.Enums.MimeCategory.Unknown)
                                    {
                                        evidenceGallery.SvgImageSource = SvgImageSource.FromResource("JalraTo.Resources.Svgs.thumbnail.file.svg");
                                    }
                                }

                                // Evidence with an ID above 0 is flagged online. Entries with ID 0
                                // are the ones the remove path and UpdateButtons treat as
                                // removable.
                                evidenceGallery.ShowOnline = evidence.ID > 0;
                                EvidencesUI.Add(evidenceGallery);
                            }
                        }
                    }
                    // Raised whenever a data row was found, even if no evidence was added, so a
                    // gallery emptied by removal also refreshes.
                    OnPropertyChanged("EvidencesUI");
                }
            }
        }

        /// <summary>
        /// The review is saved before OnAddEvidence starts the add flow, so current changes are
        /// stored first.
        /// </summary>
        public override void OnAddEvidenceButtonCommand()
        {
            _reviewUtilService.SaveReview(Review);
            OnAddEvidence();
        }

        /// <summary>
        /// The prompt counts every selected entry, but only entries whose evidence ID is 0 are
        /// unlinked. For example, with three selected and one of them having ID 7, the prompt says
        /// 3 and two links are removed.
        /// </summary>
        public async override void OnRemoveEvidenceButtonCommand()
        {
            if (SelectedEvidences != null && SelectedEvidences.Count > 0)
            {
                string buttonMessage = "Are you sure you wish to remove " + SelectedEvidences.Count + " attachments from this review ?";
                if (await MainPage.DisplayAlert("Remove Evidence", buttonMessage, "Okay", "Cancel"))
                {
                    List<Evidence> evidences = new List<Evidence>();
                    foreach (var evidence in SelectedEvidences.Cast<EvidenceGallery>())
                    {
                        if (evidence != null && evidence.Evidence != null && evidence.Evidence.ID == 0)
                        {
                            // The removal call receives new Evidence objects that carry only the
                            // mobile ID of each selected entry.
                            evidences.Add(new Evidence
                            {
                                MobileID = evidence.Evidence.MobileID
                            });
                        }
                    }
                    // remove attachment
                    var controlData = _customFormDataService.GetControlDataByRowSelected(Control);
                    if (controlData != null)
                    {
                        _reviewDataService.RemoveReviewCDFEvidenceLinksByMobileID(controlData.MobileID, evidences);
                    }
                    if (Review != null)
                    {
                        // The review is reloaded by its own mobile ID. The buttons are then
                        // updated and the gallery is rebuilt from the remaining links.
                        Review = _reviewUtilService.LoadReview(Review.MobileID);
                    }
                    UpdateButtons();
                    SetupShowEvidence();
                }
            }
        }

        /// <summary>
        /// Makes sure a data row exists for the selected row of Control, so evidence links have a
        /// row to point to. It creates Control and its ControlData list when they are missing. When
        /// no row matches, it adds one at CDF_RowSelected with ID 0, writes the whole ControlData
        /// list through InsertUpdateControlData and puts Control back into app state. The form data
        /// row is looked up with reviewMobileId, which SetupShowEvidence sets.
        /// </summary>
        private void CreateEvidenceControlObject()
        {
            System.Console.WriteLine("ReviewFormControlAttachmentVM - CreateEvidenceControlObject");

            int customFormId = _appStateHolder.CDF_FormSelectedID;
            var customFormDataMobileId = _customFormDataService.GetFormDataMobileIdByCustomFormIDForReview(reviewMobileId, customFormId);

            // A Control created here has default IDs, which the new data row then copies.
            Control ??= new Control();
            Control.ControlData ??= new List<ControlData>();

            var controlData = _customFormDataService.GetControlDataByRowSelected(Control);
            if (controlData == null)
            {
                System.Console.WriteLine("CreateEvidenceControlObject - AddControlData");
                var cfd = new ControlData
                {
                    ControlID = Control.ID,
                    ControlMobileID = Control.MobileID,
                    Data = "review cdf attachment",
                    DataItems = new List<ControlDataItem>(),
                    FormDataMobileID = customFormDataMobileId,
                    ID = 0,
                    RowPosition = _appStateHolder.CDF_RowSelected
                };
                Control.ControlData.Add(cfd);

                System.Console.WriteLine("CreateEvidenceControlObject - InsertControlData");
                _customFormDataDataService.InsertUpdateControlData(customFormDataMobileId, Control.ControlData, Meldaro.Enums.FeatureType.Reviews);

                _appStateHolder.CDF_AttachmentSelectedControl = Control;
            }

        }

        /// <summary>
        /// Null or trashed evidence is not linked, but the review is still reloaded and the gallery
        /// rebuilt. The existence check keeps the same evidence from being linked twice to one data
        /// row, the row that CreateEvidenceControlObject ensures.
        /// </summary>
        public override void UpdateLink(Evidence evidence)
        {
            if (evidence != null && !evidence.IsTrashed)
            {
                CreateEvidenceControlObject();
                if (Control != null && Control.ControlData != null)
                {
                    var controlData = _customFormDataService.GetControlDataByRowSelected(Control);
                    if (!_customFormDataDataService.CheckCDFEvidenceExists(evidence.MobileID, controlData.MobileID))
                    {
                        _customFormDataDataService.InsertReviewCDFEvidence(evidence.MobileID, controlData.MobileID);
                    }
                }
            }
            Review = _reviewUtilService.LoadReview(0);
            SetupShowEvidence();
        }

        /// <summary>
        /// Works like UpdateLink for each item of the list and skips null and trashed items.
        /// CreateEvidenceControlObject runs once per item but adds a row only when its lookup finds
        /// none. A null list still causes one reload and rebuild.
        /// </summary>
        public override void UpdateSelectEvidenceLinks(List<Evidence> evidences)
        {
            if (evidences != null)
            {
                foreach (var evidence in evidences)
                {
                    if (evidence != null && !evidence.IsTrashed)
                    {
                        CreateEvidenceControlObject();
                        if (Control != null && Control.ControlData != null)
                        {
                            var controlData = _customFormDataService.GetControlDataByRowSelected(Control);
                            if (!_customFormDataDataService.CheckCDFEvidenceExists(evidence.MobileID, controlData.MobileID))
                            {
                                _customFormDataDataService.InsertReviewCDFEvidence(evidence.MobileID, controlData.MobileID);
                            }
                        }
                    }
                }
            }
            Review = _reviewUtilService.LoadReview(0);
            SetupShowEvidence();
        }

        /// <summary>
        /// Counts selected entries whose evidence ID is 0 and shows the remove button only when the
        /// page is editable and at least one is found. For example, with entries of IDs 0 and 5
        /// selected, added is 1 and the button shows if Enabled is true.
        /// </summary>
        public override void UpdateButtons()
        {
            int added = 0;
            if (SelectedEvidences != null && SelectedEvidences.Count > 0)
            {
                foreach (var evidence in SelectedEvidences.Cast<EvidenceGallery>())
                {
                    if (evidence != null && evidence.Evidence != null && evidence.Evidence.ID == 0)
                    {
                        added++;
                    }
                }
            }
            ShowRemoveButton = Enabled && added > 0;
        }
    }
}
