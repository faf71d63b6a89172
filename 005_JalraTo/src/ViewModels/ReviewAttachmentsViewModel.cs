/*
 * Drives the attachments screen of the review steps. It loads the current review and uses
 * organisation settings to work out which step this screen is and how many steps there are. It
 * then turns the review's linked evidence into EvidencesUI gallery items. OnAppearing does this
 * setup and OnDisappearing saves, but both do nothing while _appStateHolder.PoppingViews is set,
 * which the close button sets after its own save. Evidence returned by the audio recorder or the
 * selection screen arrives as MessagingCenter messages subscribed in the constructor, and the link
 * handlers insert review–evidence rows, reload the review and rebuild the gallery.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Input;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Ninject;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using JalraTo.Models;
using JalraTo.Services;
using JalraTo.Services.Interfaces;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Meldaro.Enums;

namespace JalraTo.ViewModels
{
    public class ReviewAttachmentsViewModel : EvidenceMenu
    {
        /// <summary>
        /// Services are resolved from the Ninject container as field initialisers, so they exist
        /// before the constructor body runs; the other services used below, such as _appStateHolder
        /// and _evidenceDataService, are not declared in this class.
        /// </summary>
        private readonly IReviewUtilService _reviewUtilService = App.Container.Get<IReviewUtilService>();
        private readonly IReviewDataService _reviewDataService = App.Container.Get<IReviewDataService>();
        private readonly IOrganisationUtilService _organisationUtilService = App.Container.Get<IOrganisationUtilService>();
        private readonly ICustomFormDataService _customFormDataService = App.Container.Get<ICustomFormDataService>();

        /// <summary>
        /// Step indicator image, chosen in OnAppearing from the count of enabled screens up to and
        /// including this one.
        /// </summary>
        private SvgImageSource _circleValue;
        public SvgImageSource CircleValue
        {
            get => _circleValue;
            set => SetProperty(ref _circleValue, value);
        }

        /// <summary>
        /// Total step text such as "of 5", also set in OnAppearing.
        /// </summary>
        private string _circleOutOfValue;
        public string CircleOutOfValue
        {
            get => _circleOutOfValue;
            set => SetProperty(ref _circleOutOfValue, value);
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

        /// <summary>
        /// False from the constructor; OnAppearing only changes it for assessors and annotators, so
        /// for any other role it keeps its last value.
        /// </summary>
        private bool _addAttachmentVisible;
        public bool AddAttachmentVisible
        {
            get => _addAttachmentVisible;
            set => SetProperty(ref _addAttachmentVisible, value);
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
        /// Set by UpdateButtons: true only when Enabled and at least one selected item is local
        /// evidence.
        /// </summary>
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
        /// Each read of a command property builds a new Command; the load, exit and show-detail
        /// handlers have empty bodies, so those bindings do nothing.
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

        /// <summary>
        /// Unlike ReviewBaseViewModel's handler, OnUnlockButtonCommand here does not branch on
        /// EditUnlockText: it always asks to unlock and calls UnlockAndSaveReview.
        /// </summary>
        public ICommand UnlockButtonCommand
        {
            get { return new Command(OnUnlockButtonCommand); }
        }

        /// <summary>
        /// The finalizer drops the two message subscriptions. It only runs once the collector
        /// reclaims the view model, so both messages can still arrive after the page has gone;
        /// EvidenceMenu links them only on the screen that opened the picker or the recorder.
        /// </summary>
        ~ReviewAttachmentsViewModel() {
            MessagingCenter.Unsubscribe<AudioRecorderViewModel, Evidence>(this, "UpdateReviewAttachmentLinkMessage");
            MessagingCenter.Unsubscribe<ReviewSelectEvidenceViewModel, List<Evidence>>(this, "UpdateReviewSelectAttachmentLinkMessage");
        }

        /// <summary>
        /// Subscriptions are keyed on this instance, the message name and the sender type, so only
        /// AudioRecorderViewModel and ReviewSelectEvidenceViewModel senders reach these handlers.
        /// </summary>
        public ReviewAttachmentsViewModel()
        {
            Console.WriteLine("ReviewAttachmentsViewModel");
            Title = "Review Attachments";

            // Register interest in audio being saved
            MessagingCenter.Subscribe<AudioRecorderViewModel, Evidence>(this, "UpdateReviewAttachmentLinkMessage",
                OnUpdateEvidenceLink);

            // The selection screen sends a whole list, which is linked as one batch.
            MessagingCenter.Subscribe<ReviewSelectEvidenceViewModel, List<Evidence>>(this, "UpdateReviewSelectAttachmentLinkMessage",
                OnUpdateSelectEvidenceLinks);

            // All three controls start hidden until OnAppearing and UpdateButtons work out the
            // review's state and the user's role.
            ShowRemoveButton = false;
            ShowEditUnlockButton = false;

            AddAttachmentVisible = false;
        }

        /// <summary>
        /// Saves first, then sets PoppingViews so this screen's OnDisappearing does not save a
        /// second time on the way out; GoBackAsyncTo is not awaited.
        /// </summary>
        public override void OnNavigationCloseButton()
        {
            _reviewUtilService.SaveReview(Review);
            _appStateHolder.PoppingViews = true;
            _navigationService.GoBackAsyncTo<ReviewsListViewModel>();
        }


        private void OnShowDetailCommand(EvidenceGallery evidence)
        {
        }

        private async void OnBackButtonCommand(object obj)
        {
            await _navigationService.GoBackAsync();
        }

        /// <summary>
        /// Picks the next step in fixed priority: agreed actions, then custom forms if
        /// CDFAvailableForReviews reports any for this review, then feedback, with signature as the
        /// fallback; this view model is passed to the next screen. The same flags feed the step
        /// total in OnAppearing.
        /// </summary>
        private async void OnNextButtonCommand(object obj)
        {
            if (_organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayAgreedAction"))
            {
                await _navigationService.NavigateToAsync<ReviewActionsViewModel>(this);
            }
            else if (_customFormDataService.CDFAvailableForReviews(Review))
            {
                await _navigationService.NavigateToAsync<ReviewFormsViewModel>(this);
            }
            else if (_organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayFeedback"))
            {
                await _navigationService.NavigateToAsync<ReviewFeedbackViewModel>(this);
            }
            else
            {
                await _navigationService.NavigateToAsync<ReviewSignatureViewModel>(this);
            }
        }


        /// <summary>
        /// Asks for confirmation first; on Okay the returned review replaces Review so bindings see
        /// the unlocked state, then the edit/unlock button is recomputed.
        /// </summary>
        private async void OnUnlockButtonCommand(object obj)
        {
            if (await MainPage.DisplayAlert("Unlock Review", "Are you sure you wish to unlock this review. This will remove all signatures and feedback",
                "Okay", "Cancel"))
            {
                this.Review = _reviewUtilService.UnlockAndSaveReview(this.Review);
                UpdatePanelAndButtons();
            }
        }

        /// <summary>
        /// All setup is skipped while PoppingViews is set, so passing back through this screen
        /// keeps its current state.
        /// </summary>
        public void OnAppearing()
        {
            if (!_appStateHolder.PoppingViews)
            {
                // Loads with argument 0, as the link handlers do; only the remove path reloads by
                // Review.MobileID.
                Review = _reviewUtilService.LoadReview(0);

                // The first three flags count the screens up to and including this one, which
                // fixes the step number. Example: single unit on, all units off, attachments on
                // gives 2, so two_circle is shown; a count of 0 or 3 falls to three_circle.
                int screenCnt = 0;
                bool rvSingleUnit = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayReviewSingleUnit");
                screenCnt += (rvSingleUnit == true) ? 1 : 0;

                bool rvAll = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayReviewAllUnits");
                screenCnt += (rvAll == true) ? 1 : 0;

                bool rvAttach = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayAttachments");
                screenCnt += (rvAttach == true) ? 1 : 0;

                if (screenCnt == 1)
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.one_circle.svg");
                } else if (screenCnt == 2)
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.two_circle.svg");
                } else
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.three_circle.svg");
                }


                // The count then continues with the screens after this one, plus the signature
                // screen, to give the total. Continuing the example with agreed actions on, no
                // custom forms and feedback on: 2 + 1 + 0 + 1 + 1 = 5, shown as "of 5".
                bool rAction = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayAgreedAction");
                screenCnt += (rAction == true) ? 1 : 0;

                bool rForms = _customFormDataService.CDFAvailableForReviews(Review);
                screenCnt += (rForms == true) ? 1 : 0;

                bool rFeedback = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayFeedback");
                screenCnt += (rFeedback == true) ? 1 : 0;

                screenCnt++; // Add one for signature

                CircleOutOfValue = string.Format("of {0}", screenCnt);

                // Records in shared app state which evidence view is active.
                _appStateHolder.EvidenceViewActive = EvidenceViewActive.ReviewAttachment;

                if (Review != null)
                {
                    User reviewUser = _reviewUtilService.WhosReviewWith(Review);
                    // Enabled, which gates the remove button in UpdateButtons, is true only when
                    // the review is with an assessor or a manager.
                    Enabled = reviewUser.Role == RoleType.Assessor || reviewUser.Role == RoleType.Manager;

                    // This is to protect us from allowing a reviewer to edit when the review
                    // is in a synced ready state or submitted state i.e. waiting for a signature.
                    var results = _reviewUtilService.CanShowUnlockOrEdit(Review);
                    ShowEditUnlockButton = results.Item1;
                    EditUnlockText = results.Item2;

                    // The button (Add attachment) should only be available if we have not received responses from a reviewer
                    if (_appStateHolder.IsAssessorLoggedIn())
                    {
                        AddAttachmentVisible = (Review.AssessorSignature == null && !Review.SyncReady);
                    }
                    else if (_appStateHolder.LoggedInUser.Role == RoleType.Annotator)
                    {
                        AddAttachmentVisible = false;
                    }

                    SetupShowEvidence();
                }
                UpdatePanelAndButtons();

                // Permissions are requested only when FromEvidencePicker is false, and the request
                // is not awaited.
                if (!_appStateHolder.FromEvidencePicker)
                {
                    _permissionsUtilService.CheckAndRequestPermissionsAsync(MainPage);

                    this._appStateHolder.FromEvidencePicker = false;
                }
            }
        }

        /// <summary>
        /// Saves on every disappearance, including moves to the next step or to the evidence
        /// picker, unless the stack is being popped.
        /// </summary>
        public void OnDisappearing()
        {
            if (!_appStateHolder.PoppingViews)
            {
                _reviewUtilService.SaveReview(Review);
            }
        }

        /// <summary>
        /// Needs a review with a positive MobileID; otherwise the gallery is left as it was. The
        /// existing collection is cleared and refilled rather than replaced, so bound views keep
        /// the same instance, and the single selection is cleared because the old items are gone.
        /// </summary>
        public void SetupShowEvidence()
        {
            if (Review != null && Review.MobileID > 0)
            {
                Evidences = _evidenceDataService.GetEvidenceForReview(Review.MobileID);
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
                    foreach (var evidence in Evidences)
                    {
                        if (evidence != null)
                        {
                            EvidenceGallery egObject;
                            // Pictures show a photo thumbnail only when both Path and FileName are
                            // set; otherwise they fall back to the icon with no image.
                            if (evidence.MimeCategory == MimeCategory.Picture)
                            {
                                if (evidence.Path != null && evidence.FileName != null)
                                {
                                    egObject = new EvidenceGallery
                                    {
                                        Evidence = evidence,
                                        ImageSource = _utilityService.RetrieveImageFromLocation(evidence.Path, evidence.FileName),
                                        ShowPhoto = true,
                                        ShowIcon = false,
                                    };
                                    egObject.ImageSource =
                                        _utilityService.RetrieveImageFromLocation(evidence.Path, evidence.FileName);
                                }
                                else
                                {
                                    egObject = new EvidenceGallery
                                    {
                                        Evidence = evidence,
                                        ImageSource = null,
                                        ShowPhoto = false,
                                        ShowIcon = true,
                                    };
                                }
                            }
                            else
                            {
                                // Audio, movie and file evidence get a matching SVG thumbnail; any
                                // other category shows the icon area with no SvgImageSource set.
                                egObject = new EvidenceGallery
                                {
                                    Evidence = evidence,
                                    ShowPhoto = false,
                                    ShowIcon = true,
                                };

                                if (evidence.MimeCategory == MimeCategory.Audio)
                                {
                                    egObject.SvgImageSource =
                                        SvgImageSource.FromResource("JalraTo.Resources.Svgs.thumbnail.audio.svg");
                                }

                                if (evidence.MimeCategory == MimeCategory.Movie)
                                {
                                    egObject.SvgImageSource =
                                        SvgImageSource.FromResource("JalraTo.Resources.Svgs.thumbnail.video.svg");
                                }

                                if (evidence.MimeCategory == MimeCategory.File)
                                {
                                    egObject.SvgImageSource =
                                        SvgImageSource.FromResource("JalraTo.Resources.Svgs.thumbnail.file.svg");
                                }
                            }

                            // Marks evidence that has a server ID (ID > 0); evidence with ID 0 is
                            // the local kind that can be removed here.
                            egObject.ShowOnline = (evidence.ID > 0);

                            EvidencesUI.Add(egObject);
                        }
                    }
                }
                // Raised explicitly because refilling the same collection does not change the
                // EvidencesUI property itself.
                OnPropertyChanged("EvidencesUI");
            }
        }

        /// <summary>
        /// The review is saved before OnAddEvidence so its state is stored before another screen
        /// opens.
        /// </summary>
        public override void OnAddEvidenceButtonCommand()
        {
            _reviewUtilService.SaveReview(this.Review);

            OnAddEvidence();
        }

        /// <summary>
        /// Only selected items whose evidence ID is 0 are unlinked; those with a server ID stay
        /// linked.
        /// </summary>
        public override async void OnRemoveEvidenceButtonCommand()
        {
            if (SelectedEvidences != null && SelectedEvidences.Count > 0)
            {
                string message = "Are you sure you wish to remove " + SelectedEvidences.Count.ToString() +
                                 " attachments from this review ?";

                if (await MainPage.DisplayAlert("Remove Evidence", message, "Okay", "Cancel"))
                {
                    var evidences = new List<Evidence>();

                    foreach (EvidenceGallery evidenceGallery in SelectedEvidences.Cast<EvidenceGallery>())
                    {
                        if (evidenceGallery != null && evidenceGallery.Evidence != null)
                        {
                            // Attachments added to a review assessment have to be local ones
                            // which also have MobileId set correctly so we can look them up
                            if (evidenceGallery.Evidence.ID == 0) // Remote/Local
                            {
                                // Removal matches on MobileID, so a stub carrying only that value
                                // is enough.
                                evidences.Add(new Evidence { MobileID = evidenceGallery.Evidence.MobileID });
                            }
                        }
                    }
                    _reviewDataService.RemoveReviewEvidenceLinksByMobileID(this.Review.MobileID, evidences);
                    // Reloads the review by its own MobileID after the links change.
                    Review = _reviewUtilService.LoadReview(Review.MobileID);
                    // Selection is reset to an empty list, so UpdateButtons counts 0 and hides the
                    // remove button before the gallery is rebuilt.
                    SelectedEvidences = null;
                    SelectedEvidence = null;
                    SelectedEvidences = new List<Object>();

                    UpdateButtons();

                    SetupShowEvidence();
                }
            }
        }


        /// <summary>
        /// Links one newly saved piece of evidence; null or trashed evidence is not linked, but the
        /// review is still reloaded and the gallery rebuilt.
        /// </summary>
        public override void UpdateLink(Evidence evidence)
        {
            if (evidence != null && !evidence.IsTrashed)
            {
                _reviewDataService.InsertReviewEvidence(evidence.MobileID, Review.MobileID);
            }

            Review = _reviewUtilService.LoadReview(0);
            SetupShowEvidence();
        }


        /// <summary>
        /// Links each non-null evidence in the list; a null list links nothing but still reloads
        /// and rebuilds. Each insert reads Review.MobileID, so Review must be set.
        /// </summary>
        public override void UpdateSelectEvidenceLinks(List<Evidence> evidences)
        {
            if (evidences != null)
            {
                foreach (Evidence evidence in evidences)
                {
                    if (evidence != null)
                    {
                        _reviewDataService.InsertReviewEvidence(evidence.MobileID, Review.MobileID);
                    }
                }
            }
            
            Review = _reviewUtilService.LoadReview(0);
            SetupShowEvidence();
        }


        /// <summary>
        /// CanShowUnlockOrEdit returns the button's visibility in Item1 and its caption in Item2.
        /// </summary>
        private void UpdatePanelAndButtons()
        {
            // This is to protect us from allowing a reviewer to edit when the review
            // is in a synced ready state or submitted state i.e. waiting for a signature.
            var results = _reviewUtilService.CanShowUnlockOrEdit(Review);
            ShowEditUnlockButton = results.Item1;
            EditUnlockText = results.Item2;
        }


        /// <summary>
        /// Counts only selected items with local evidence (ID 0), matching what
        /// OnRemoveEvidenceButtonCommand can remove. Example: two selected, one with ID 0 and one
        /// with ID 12, gives 1, so the button shows if Enabled.
        /// </summary>
        public override void UpdateButtons()
        {
            int selectedCount = 0;

            if (SelectedEvidences != null && SelectedEvidences.Count > 0)
            {
                foreach (EvidenceGallery item in
                    SelectedEvidences.Cast<EvidenceGallery>())
                {
                    if (item != null && item.Evidence != null && item.Evidence.ID == 0)
                    {
                        selectedCount++;
                    }
                }
            }

            ShowRemoveButton = Enabled && selectedCount > 0;
        }

        /// <summary>
        /// Left empty, so requesting evidence details does nothing on this screen.
        /// </summary>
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
