/*
 * Drives the signature step of a review: when the page appears it loads the current review, sets
 * the step-count image and decides whether the user may edit it. UpdatePanelAndButtons and the
 * three panel toggles work out which of the assessor, learner and employer signature panels and
 * sign buttons are visible and enabled, using the three signature fields and the unlocked state.
 * ShowDialogueBox builds the finish dialogue from the same fields, and its buttons lead to saving,
 * passing the device on or syncing. The review, the review utility service and the app state are
 * inherited from the base class. Syncing subscribes five review-service events before the upload
 * starts, and both the success and error handlers remove all five before updating the UI on the
 * main thread.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Ninject;
using Xamarin.Forms;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Meldaro.Shared;
using SignaturePad.Forms;
using FFImageLoading.Svg.Forms;
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using Meldaro.Models.Models;

namespace JalraTo.ViewModels
{
    public class ReviewSignatureViewModel : ReviewBaseViewModel
    {
        /// <summary>
        /// Set only in UpdatePanelAndButtons, as the inverse of ShowEditUnlockButton, and required
        /// by every sign-button rule; until that method has run it stays false, so no toggle can
        /// show sign buttons.
        /// </summary>
        private bool Unlocked;
        public double _progressValue;
        public string _progressLabel;
        private string _passToButtonText;
        private bool _showDialogue;
        private bool _showSyncDialogue;
        private bool _showContinueLaterButton;
        private bool _showContinueButton;
        private bool _showFinishNowButton;
        private bool _showFinishOnlineButton;
        private bool _showPassToButton;
        private bool _showPassToAssessor;
        private bool _showPasstoLearner;
        private bool _assessorAvailable;
        private bool _learnerAvailable;
        private bool _employerAvailable;
        private bool _showAssessorSignature;
        private bool _showLearnerSignature;
        private bool _showEmployerSignature;
        private bool _showAssessorSignatureButtons;
        private bool _showLearnerSignatureButtons;
        private bool _showEmployerSignatureButtons;
        private bool _enableAssessor;
        private bool _enableLearner;
        private bool _enableEmployer;
        private string _dialogueText;
        /// <summary>
        /// The three pads are assigned from outside this class and may still be null, which is why
        /// UpdatePanelAndButtons checks each pad and its background image view before clearing it.
        /// </summary>
        private SignaturePadView _assessorSignaturePad;
        private SignaturePadView _learnerSignaturePad;
        private SignaturePadView _employerSignaturePad;

        /// <summary>
        /// Each command property builds a new Command every time it is read. The finish-now,
        /// finish-online and continue-later handlers take no parameter, so they use the
        /// parameterless Action overload.
        /// </summary>
        public ICommand BackButtonCommand => new Command(OnBackButtonCommand);
        public ICommand FinishButtonCommand => new Command(OnFinishButtonCommand);
        public ICommand AssessorShowButtonCommand => new Command(OnAssessorShowButtonCommand);
        public ICommand LearnerShowButtonCommand => new Command(OnLearnerShowButtonCommand);
        public ICommand EmployerShowButtonCommand => new Command(OnEmployerShowButtonCommand);
        public ICommand CancelDialogueButtonCommand => new Command(OnCancelDialogueButtonCommand);
        public ICommand SyncAndSaveButtonCommand => new Command(OnSyncAndSaveButtonCommand);
        public ICommand PassDeviceToButtonCommand => new Command(OnPassDeviceToButtonCommand);
        public ICommand FinishOnlineButtonCommand => new Command(OnFinishOnlineButtonCommand);
        public ICommand FinishNowButtonCommand => new Command(OnFinishNowButtonCommand);
        public ICommand ContinueLaterButtonCommand => new Command(OnContinueLaterButtonCommand);
        public ICommand ClearAssessorCommand => new Command(OnClearAssessorCommand);
        public ICommand ClearLearnerCommand => new Command(OnClearLearnerCommand);
        public ICommand ClearEmployerCommand => new Command(OnClearEmployerCommand);

        public double ProgressValue
        {
            get => _progressValue;
            set => SetProperty(ref _progressValue, value);
        }

        public String ProgressLabel
        {
            get => _progressLabel;
            set => SetProperty(ref _progressLabel, value);
        }

        public string PassToButtonText
        {
            get => _passToButtonText;
            set => SetProperty(ref _passToButtonText, value);
        }

        public bool ShowDialogue
        {
            get => _showDialogue;
            set => SetProperty(ref _showDialogue, value);
        }

        public bool ShowSyncDialogue
        {
            get => _showSyncDialogue;
            set => SetProperty(ref _showSyncDialogue, value);
        }

        public bool ShowContinueLaterButton
        {
            get => _showContinueLaterButton;
            set => SetProperty(ref _showContinueLaterButton, value);
        }

        public bool ShowContinueButton
        {
            get => _showContinueButton;
            set => SetProperty(ref _showContinueButton, value);
        }

        public bool ShowFinishNowButton
        {
            get => _showFinishNowButton;
            set => SetProperty(ref _showFinishNowButton, value);
        }

        public bool ShowFinishOnlineButton
        {
            get => _showFinishOnlineButton;
            set => SetProperty(ref _showFinishOnlineButton, value);
        }

        public bool ShowPassToButton
        {
            get => _showPassToButton;
            set => SetProperty(ref _showPassToButton, value);
        }

        public bool ShowPassToAssessor
        {
            get => _showPassToAssessor;
            set => SetProperty(ref _showPassToAssessor, value);
        }

        public bool ShowPassToLearner
        {
            get => _showPasstoLearner;
            set => SetProperty(ref _showPasstoLearner, value);
        }

        public bool AssessorAvailable
        {
            get => _assessorAvailable;
            set => SetProperty(ref _assessorAvailable, value);
        }

        public bool LearnerAvailable
        {
            get => _learnerAvailable;
            set => SetProperty(ref _learnerAvailable, value);
        }

        public bool EmployerAvailable
        {
            get => _employerAvailable;
            set => SetProperty(ref _employerAvailable, value);
        }

        public bool ShowAssessorSignature
        {
            get => _showAssessorSignature;
            set => SetProperty(ref _showAssessorSignature, value);
        }

        public bool ShowLearnerSignature
        {
            get => _showLearnerSignature;
            set => SetProperty(ref _showLearnerSignature, value);
        }

        public bool ShowEmployerSignature
        {
            get => _showEmployerSignature;
            set => SetProperty(ref _showEmployerSignature, value);
        }

        public bool ShowAssessorSignatureButtons
        {
            get => _showAssessorSignatureButtons;
            set => SetProperty(ref _showAssessorSignatureButtons, value);
        }

        public bool ShowLearnerSignatureButtons
        {
            get => _showLearnerSignatureButtons;
            set => SetProperty(ref _showLearnerSignatureButtons, value);
        }

        public bool ShowEmployerSignatureButtons
        {
            get => _showEmployerSignatureButtons;
            set => SetProperty(ref _showEmployerSignatureButtons, value);
        }

        public bool EnableAssessor
        {
            get => _enableAssessor;
            set => SetProperty(ref _enableAssessor, value);
        }

        public bool EnableLearner
        {
            get => _enableLearner;
            set => SetProperty(ref _enableLearner, value);
        }

        public bool EnableEmployer
        {
            get => _enableEmployer;
            set => SetProperty(ref _enableEmployer, value);
        }

        public string DialogueText
        {
            get => _dialogueText;
            set => SetProperty(ref _dialogueText, value);
        }

        public SignaturePadView AssessorSignaturePad
        {
            get => _assessorSignaturePad;
            set => SetProperty(ref _assessorSignaturePad, value);
        }

        public SignaturePadView LearnerSignaturePad
        {
            get => _learnerSignaturePad;
            set => SetProperty(ref _learnerSignaturePad, value);
        }

        public SignaturePadView EmployerSignaturePad
        {
            get => _employerSignaturePad;
            set => SetProperty(ref _employerSignaturePad, value);
        }

        /// <summary>
        /// Field initializers run before the constructor body, so these services are resolved from
        /// the container as soon as the view model is created.
        /// </summary>
        private readonly IOrganisationUtilService _organisationUtilService = App.Container.Get<IOrganisationUtilService>();
        private readonly ICustomFormDataService _customFormDataService = App.Container.Get<ICustomFormDataService>();
        private readonly ICustomFormDataDataService _customFormDataDataService = App.Container.Get<ICustomFormDataDataService>();

        /// <summary>
        /// Hides the sign buttons, the finish dialogue, the sync dialogue and the pass-to flags.
        /// The signature panel flags keep their default of false until a toggle or
        /// UpdatePanelAndButtons sets them.
        /// </summary>
        public ReviewSignatureViewModel()
        {
            Title = "Review Signature";
            ShowAssessorSignatureButtons = false;
            ShowLearnerSignatureButtons = false;
            ShowEmployerSignatureButtons = false;
            ShowDialogue = false;
            ShowPassToAssessor = false;
            ShowPassToLearner = false;
            ShowSyncDialogue = false;
        }

        private void OnClearAssessorCommand(object obj)
        {
        }

        private void OnClearLearnerCommand(object obj)
        {
        }

        private void OnClearEmployerCommand(object obj)
        {
        }

        /// <summary>
        /// Does nothing without a loaded review. Otherwise it swaps the finish dialogue for the
        /// sync dialogue before the upload starts, so the progress callbacks have a visible
        /// dialogue to update.
        /// </summary>
        private void OnSyncAndSaveButtonCommand(object obj)
        {
            if (Review != null)
            {
                ShowDialogue = false;
                ShowSyncDialogue = true;
                UploadReview();
            }
        }

        /// <summary>
        /// PerformPassTo runs first, so the checks below see the review as it is after the pass. If
        /// the assessor has signed but the learner has not, the learner panel opens. If both have
        /// signed, the employer panel opens only when EmployerAvailable is set. If the assessor has
        /// not signed, neither branch runs and the panels stay as they were.
        /// </summary>
        private void OnPassDeviceToButtonCommand(object obj)
        {
            _reviewUtilService.PerformPassTo(Review);
            if (Review != null &&
                Review.AssessorSignature != null && Review.LearnerSignature == null)
            {
                // learner signing
                ShowAssessorSignature = false;
                ShowLearnerSignature = true;
            }

            if (Review != null &&
                Review.AssessorSignature != null && Review.LearnerSignature != null)
            {
                ShowAssessorSignature = false;
                ShowLearnerSignature = false;
                // employer signing
                ShowEmployerSignature = EmployerAvailable;
            }
            ShowDialogue = false;
            // The new panel visibility feeds UpdatePanelAndButtons, which recomputes the enable
            // flags and sign buttons from it.
            UpdatePanelAndButtons();
        }

        /// <summary>
        /// Saves the review as it is and leaves; unlike the finish-online button it does not mark
        /// the review ready to sync.
        /// </summary>
        private void OnFinishNowButtonCommand()
        {
            _reviewUtilService.SaveReview(Review);
            ShowDialogue = false;
            NavigateBackToReviewsList();
        }

        /// <summary>
        /// MakeSyncReadySaveReview both marks the review for syncing and saves it, so it is picked
        /// up by a later sync instead of being uploaded here.
        /// </summary>
        private void OnFinishOnlineButtonCommand()
        {
            _reviewUtilService.MakeSyncReadySaveReview(Review);
            ShowDialogue = false;
            NavigateBackToReviewsList();
        }

        /// <summary>
        /// Has the same effect as finishing now: a plain save, then a return to the reviews list.
        /// </summary>
        private void OnContinueLaterButtonCommand()
        {
            _reviewUtilService.SaveReview(Review);
            ShowDialogue = false;
            NavigateBackToReviewsList();
        }

        private void OnCancelDialogueButtonCommand(object obj)
        {
            ShowDialogue = false;
        }

        /// <summary>
        /// Expects Review to be loaded. Closing the panel always hides its buttons. Opening it
        /// shows them only while the assessor has not signed and the review is unlocked.
        /// </summary>
        private void OnAssessorShowButtonCommand(object obj)
        {
            ShowAssessorSignature = !ShowAssessorSignature;
            ShowAssessorSignatureButtons = ShowAssessorSignature && Review.AssessorSignature == null && Unlocked;
        }

        /// <summary>
        /// For assessors the learner may sign only after the assessor has signed.
        /// Other roles need only a missing learner signature and an unlocked review.
        /// </summary>
        private void OnLearnerShowButtonCommand(object obj)
        {
            ShowLearnerSignature = !ShowLearnerSignature;
            if (_appStateHolder.IsAssessorLoggedIn())
            {
                ShowLearnerSignatureButtons = ShowLearnerSignature && Review.AssessorSignature != null && Review.LearnerSignature == null && Unlocked;
            }
            else
            {
                ShowLearnerSignatureButtons = ShowLearnerSignature && Review.LearnerSignature == null && Unlocked;
            }
        }

        /// <summary>
        /// The employer's sign buttons need both earlier signatures and no employer signature.
        /// Like the other panels, the review must also be unlocked.
        /// </summary>
        private void OnEmployerShowButtonCommand(object obj)
        {
            ShowEmployerSignature = !ShowEmployerSignature;
            ShowEmployerSignatureButtons = ShowEmployerSignature && Review.AssessorSignature != null && Review.LearnerSignature != null && Review.EmployerSignature == null && Unlocked;
        }

        /// <summary>
        /// The review is saved before navigating back, so edits made on this page are kept even
        /// though the page is left without the finish dialogue.
        /// </summary>
        private async void OnBackButtonCommand(object obj)
        {
            _reviewUtilService.SaveReview(Review);
            await _navigationService.GoBackAsync();
        }

        /// <summary>
        /// Saves first, so the dialogue is built from the stored signature state.
        /// </summary>
        private void OnFinishButtonCommand(object obj)
        {
            _reviewUtilService.SaveReview(Review);
            ShowDialogueBox();
        }

        /// <summary>
        /// Runs only when views are not being popped, so going back through the page stack does not
        /// reload the review or reset the flags below.
        /// </summary>
        public void OnAppearing()
        {
            if (!_appStateHolder.PoppingViews)
            {
                Review = _reviewUtilService.LoadReview();
                // Counts the enabled review sections plus the signature step. For example, with
                // the single-unit and feedback settings on and all others off, the count is 2 + 1
                // = 3, which selects the three-circle image and the text "of 3".
                int circles = 0;
                var showUnits = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayReviewSingleUnit");
                circles = circles + (showUnits ? 1 : 0);
                var showWholeQual = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayReviewAllUnits");
                circles = circles + (showWholeQual ? 1 : 0);
                var showAttachment = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayAttachments");
                circles = circles + (showAttachment ? 1 : 0);
                var showAgreed = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayAgreedAction");
                circles = circles + (showAgreed ? 1 : 0);
                var showCDF = _customFormDataService.CDFAvailableForReviews(Review);
                circles = circles + (showCDF ? 1 : 0);
                var showFeedback = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayFeedback");
                circles = circles + (showFeedback ? 1 : 0);
                // Always 1 for the signature circle
                circles = circles + 1;

                // The count runs from 1, when every section is off, to 7, when all six are on, so
                // the final else covers exactly 7.
                if (circles == 1) CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.one_circle.svg");
                else if (circles == 2) CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.two_circle.svg");
                else if (circles == 3) CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.three_circle.svg");
                else if (circles == 4) CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.four_circle.svg");
                else if (circles == 5) CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.five_circle.svg");
                else if (circles == 6) CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.six_circle.svg");
                else CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.seven_circle.svg");

                var showEmp = _organisationUtilService.GetOrganisationSettingFlag("EmployerSignsReviews");

                CircleOutOfValue = $"of {circles}";


                // Enabled depends on both the logged-in role and the role of the person the review
                // is currently with. A learner or mentor may edit only while the review is with a
                // learner or mentor, and an assessor only while it is with an assessor. For any
                // other role Enabled is left unchanged. WhosReviewWith must return a user, because
                // its Role is read here without a null check.
                User withWho = _reviewUtilService.WhosReviewWith(Review);

                if (_appStateHolder.LoggedInUser.Role == Meldaro.Enums.RoleType.Learner || _appStateHolder.LoggedInUser.Role == Meldaro.Enums.RoleType.Mentor)
                {
                    Enabled = (withWho.Role == Meldaro.Enums.RoleType.Learner || withWho.Role == Meldaro.Enums.RoleType.Mentor);
                }
                else if (_appStateHolder.LoggedInUser.Role == Meldaro.Enums.RoleType.Assessor)
                {
                    Enabled = (withWho.Role == Meldaro.Enums.RoleType.Assessor);
                }

                ShowAssessorSignatureButtons = false;
                ShowLearnerSignatureButtons = false;
                ShowEmployerSignatureButtons = false;
                ShowDialogue = false;

                // Clears any progress left from an earlier sync, so the next sync dialogue starts
                // from an empty bar and label.
                ProgressValue = 0;
                ProgressLabel = "";

                // Fetches the review's custom form uploads and writes them to the console through
                // the utility service.
                List<CustomFormDataUpload> uploads = _customFormDataDataService.GetAllCustomFormDataForReviewUpload(Review);

                _utilService.OutputObjectToConsole(uploads);
            }
        }

        /// <summary>
        /// Does nothing without a loaded review. The service returns a pair: Item1 says whether the
        /// edit/unlock button shows and Item2 gives its text. The review counts as unlocked only
        /// when that button is hidden.
        /// </summary>
        public override void UpdatePanelAndButtons()
        {
            if (Review != null)
            {
                var tupleVal = _reviewUtilService.CanShowUnlockOrEdit(Review);
                ShowEditUnlockButton = tupleVal.Item1;
                EditUnlockText = tupleVal.Item2;
                Unlocked = !ShowEditUnlockButton;

                bool asign = Review.AssessorSignature != null;
                bool lsign = Review.LearnerSignature != null;
                bool esign = Review.EmployerSignature != null;
                // asign, lsign and esign record which signatures exist; showEmp says whether the
                // employer takes part in this review at all.
                bool showEmp = _reviewUtilService.CanShowEmployer(Review);
                // On an assessor's device the three signatures are collected in turn on the
                // same device.
                if (_appStateHolder.IsAssessorLoggedIn())
                {
                    // Any pad whose signature is still missing loses its background image and
                    // strokes, so a pad with no stored signature never shows marks left on it
                    // earlier.
                    if (AssessorSignaturePad != null && AssessorSignaturePad.BackgroundImageView != null && !asign)
                    {
                        AssessorSignaturePad.BackgroundImageView.Source = null;
                        AssessorSignaturePad.Clear();
                    }

                    if (LearnerSignaturePad != null && LearnerSignaturePad.BackgroundImageView != null && !lsign)
                    {
                        LearnerSignaturePad.BackgroundImageView.Source = null;
                        LearnerSignaturePad.Clear();
                    }

                    if (EmployerSignaturePad != null && EmployerSignaturePad.BackgroundImageView != null && !esign)
                    {
                        EmployerSignaturePad.BackgroundImageView.Source = null;
                        EmployerSignaturePad.Clear();
                    }

                    User withWho = _reviewUtilService.WhosReviewWith(Review);

                    // Worked case: the assessor has signed, the learner and employer have not, the
                    // review is with a learner and it is unlocked. EnableAssessor is then false,
                    // EnableLearner is true and EnableEmployer is false, so only the learner can
                    // sign.
                    AssessorAvailable = true;
                    LearnerAvailable = true;
                    EmployerAvailable = showEmp;
                    EnableAssessor = !asign && Unlocked;
                    // The learner may sign only after the assessor has signed, and only once the
                    // assessor has passed the device to the learner.
                    EnableLearner = (asign && !esign && !lsign && withWho.Role == Meldaro.Enums.RoleType.Learner && Unlocked);
                    // The employer can sign only when the employer is shown, both earlier
                    // signatures exist, the employer has not signed, the review is with an
                    // employer and it is unlocked.
                    EnableEmployer = showEmp && asign && lsign && (!esign && withWho.Role == Meldaro.Enums.RoleType.Employer && Unlocked);
                    // The sign buttons follow the signing order: a panel's buttons show only if
                    // the panel is open, every earlier signature exists, its own signature is
                    // missing and the review is unlocked.
                    ShowAssessorSignatureButtons = ShowAssessorSignature && !asign && Unlocked;
                    ShowLearnerSignatureButtons = ShowLearnerSignature && asign && !lsign && Unlocked;
                    ShowEmployerSignatureButtons = ShowEmployerSignature && asign && lsign && !esign && Unlocked;
                }
                else
                {
                    // On any other role's device the assessor panel is visible but read-only, the
                    // employer panel is hidden, and only the learner may sign, as long as no
                    // learner signature exists.
                    AssessorAvailable = true;
                    LearnerAvailable = true;
                    EmployerAvailable = false;
                    EnableAssessor = false;
                    EnableLearner = (!lsign);
                    EnableEmployer = false;
                    ShowAssessorSignature = true;
                    ShowLearnerSignature = true;
                    ShowEmployerSignature = false;

                    ShowAssessorSignatureButtons = false;
                    ShowLearnerSignatureButtons = (ShowLearnerSignature && !lsign);
                    ShowEmployerSignatureButtons = false;
                }
            }
        }

        /// <summary>
        /// Every dialogue button is hidden first, so each branch below only needs to switch on the
        /// buttons it wants. Because every branch returns early, only one set of buttons is ever
        /// shown.
        /// </summary>
        private void ShowDialogueBox()
        {
            ShowDialogue = true;
            ShowFinishNowButton = false;
            ShowFinishOnlineButton = false;
            ShowContinueLaterButton = false;
            ShowContinueButton = false;
            ShowPassToButton = false;

            bool asign = Review.AssessorSignature != null;
            bool lsign = Review.LearnerSignature != null;
            bool esign = Review.EmployerSignature != null;
            bool showEmp = _reviewUtilService.CanShowEmployer(Review);

            // Cleared so that text left from an earlier dialogue does not appear when the pass
            // button stays hidden.
            PassToButtonText = null;


            if (_appStateHolder.IsAssessorLoggedIn())
            {
                // The assessor has not signed: only syncing to finish online or continuing later
                // is offered.
                if (!asign)
                {
                    DialogueText = "You can now sync the review to finish online or finish later.";
                    ShowFinishOnlineButton = true;
                    ShowContinueLaterButton = true;
                    return;
                }
                if (asign)
                {
                    // The assessor has signed but the learner has not: the device can be passed to
                    // the learner, or the review can be synced for the learner to complete
                    // elsewhere.
                    if (!lsign)
                    {
                        PassToButtonText = $"Pass to learner";
                        DialogueText = "You can either pass the device to the learner to sign it or sync the review and send it to them to complete.";
                        ShowPassToButton = true;
                        ShowFinishOnlineButton = true;
                        return;
                    }
                    else
                    {
                        // We don't really need to pass the device anywhere; always finish, whether it's now or later.
                        ShowFinishNowButton = true;
                        if (showEmp)
                        {
                            // Has the employer signed it
                            if (!esign)
                            {
                                ShowPassToButton = true;
                                if (showEmp)
                                {
                                    PassToButtonText = $"Pass to employer";
                                    DialogueText = "You can either pass the device to the employer to sign it or sync the review and send it to them to complete.";
                                    return;
                                }
                                else
                                {
                                    PassToButtonText = $"Pass back to assessor";
                                    DialogueText = "You can finish now, sync the review.";
                                    return;
                                }
                            }
                            else
                            {
                                PassToButtonText = $"Pass back to assessor";
                                DialogueText = "You can finish now, sync the review.";
                                return;
                            }
                        }
                        else
                        {
                            //Pass back
                            PassToButtonText = $"Pass back to assessor";
                            DialogueText = "You can finish now, sync the review.";
                            return;
                        }
                    }
                }
                else
                {
                    if (asign && lsign && esign)
                    {
                        PassToButtonText = $"Pass back to Assessor";
                        DialogueText = "The review is now complete. You can sync now or later";
                        ShowFinishNowButton = true;
                        return;
                    }
                }
            }
            else
            {
                // On a non-assessor device, finishing online and continuing later are offered only
                // while the learner has not signed, and finishing now is always offered.
                DialogueText = "You can now sync the review or sync later.";
                ShowFinishOnlineButton = !lsign;
                ShowContinueLaterButton = !lsign;
                ShowContinueButton = false;
                ShowFinishNowButton = true;
            }
        }

        /// <summary>
        /// Saves on leaving unless views are being popped, no review is loaded or the review is in
        /// the trash.
        /// </summary>
        public void OnDisappearing()
        {
            if (!_appStateHolder.PoppingViews && Review != null && !Review.IsTrashed)
            {
                _reviewUtilService.SaveReview(Review);
            }
        }

        /// <summary>
        /// Returns false without an alert when no review is loaded. When the service refuses the
        /// current holder, it shows the cannot-sign alerts and returns false. Otherwise it returns
        /// the service's answer, which is true at that point.
        /// </summary>
        public bool CanSign()
        {
            bool can = false;
            if (Review != null)
            {
                var role = _reviewUtilService.WhosReviewWith(Review);
                can = _reviewUtilService.CanSignReview(role, Review);
                if (!can)
                {
                    ShowCantSign();
                    return false;
                }
            }
            return can;
        }

        /// <summary>
        /// async void, so callers go on without waiting. The custom form alert appears only after
        /// the first alert is dismissed.
        /// </summary>
        public async void ShowCantSign()
        {
            await MainPage.DisplayAlert("Signing", "You must complete all mandatory sections of the review, before signing.", "Okay");
            _errorUtilService.DisplayCDFAlert(MainPage);
        }

        /// <summary>
        /// The service's pass-around check runs before the sync-ready save, and the dialogue is
        /// then rebuilt from the saved signature state to offer the next step.
        /// </summary>
        public void AssessorConfirmButtonCommand()
        {
            _reviewUtilService.CheckSetPassAround(Review);
            _reviewUtilService.MakeSyncReadySaveReview(Review);
            ShowDialogueBox();
        }

        /// <summary>
        /// Follows the same steps as the assessor confirm; the dialogue works out from the
        /// signatures which step comes next.
        /// </summary>
        public void LearnerConfirmButtonCommand()
        {
            _reviewUtilService.CheckSetPassAround(Review);
            _reviewUtilService.MakeSyncReadySaveReview(Review);
            ShowDialogueBox();
        }

        /// <summary>
        /// Follows the same steps as the other confirms; once the employer has signed, the dialogue
        /// offers finishing now.
        /// </summary>
        public void EmployerConfirmButtonCommand()
        {
            _reviewUtilService.CheckSetPassAround(Review);
            _reviewUtilService.MakeSyncReadySaveReview(Review);

            ShowDialogueBox();
        }

        /// <summary>
        /// Errors are cleared first, so WaitForUser's DidError check reflects only this upload. All
        /// five handlers are attached before SyncReviewUp starts, so no early event is missed. Each
        /// handler is removed again on success or error, so repeated syncs do not stack
        /// subscriptions.
        /// </summary>
        private void UploadReview()
        {
            _errorUtilService.ClearErrorMessages();
            _reviewUtilService.OnUtilSyncReviewUpSuccess += SyncUpSuccessCallback;
            _reviewUtilService.OnUtilSyncReviewUpError += SyncUpErrorCallback;
            _reviewUtilService.OnUtilSyncReviewUpProgress += SyncUpProgressCallback;
            _reviewUtilService.OnUtilSyncReviewUpProgressString += SyncEvidenceProgressStringCallback;
            _reviewUtilService.OnUtilSyncReviewEvidenceProgress += SyncEvidenceProgressCallback;
            _reviewUtilService.SyncReviewUp(Review);
        }

        /// <summary>
        /// Shows the service's current progress text directly under the progress bar.
        /// </summary>
        private void SyncEvidenceProgressStringCallback(object sender, string text)
        {
            ProgressLabel = text;
        }

        /// <summary>
        /// Progress arrives as 0 to 100 and is scaled to the bar's 0 to 1 range, and negative
        /// values are ignored. The division is done in float, so 45 becomes 0.45f, which is about
        /// 0.44999998 once widened to double.
        /// </summary>
        private void SyncEvidenceProgressCallback(object sender, int progress)
        {
            if (progress >= 0)
            {
                ProgressValue = ((float)progress / 100.0f);
            }
        }

        /// <summary>
        /// Same scaling done in double, so 45 becomes exactly 0.45; negative values leave the bar
        /// as it is.
        /// </summary>
        private void SyncUpProgressCallback(object sender, int progress)
        {
            if (progress >= 0)
            {
                ProgressValue = (progress / 100.0d);
            }
        }

        /// <summary>
        /// The event may be raised off the UI thread, so the UI work is marshalled to the main
        /// thread. After the dialogues close and any recorded errors are shown, WaitForUser
        /// confirms the upload and returns to the reviews list.
        /// </summary>
        private void SyncUpSuccessCallback(object sender, EventArgs a)
        {
            _reviewUtilService.OnUtilSyncReviewUpSuccess -= SyncUpSuccessCallback;
            _reviewUtilService.OnUtilSyncReviewUpError -= SyncUpErrorCallback;
            _reviewUtilService.OnUtilSyncReviewUpProgress -= SyncUpProgressCallback;
            _reviewUtilService.OnUtilSyncReviewUpProgressString -= SyncEvidenceProgressStringCallback;
            _reviewUtilService.OnUtilSyncReviewEvidenceProgress -= SyncEvidenceProgressCallback;
            Device.BeginInvokeOnMainThread(() =>
            {
                ShowDialogue = false;
                ShowSyncDialogue = false;
                _errorUtilService.DisplayAlert(MainPage);
                ShowDialogue = false;

                WaitForUser();
            });
        }

        /// <summary>
        /// Removes the same five handlers as the success path, then closes both dialogues and shows
        /// the recorded errors. It does not call WaitForUser, so the user stays on this page and
        /// can try again.
        /// </summary>
        private void SyncUpErrorCallback(object sender, Meldaro.Api.Responses.ErrorEventArgs e)
        {
            _reviewUtilService.OnUtilSyncReviewUpSuccess -= SyncUpSuccessCallback;
            _reviewUtilService.OnUtilSyncReviewUpError -= SyncUpErrorCallback;
            _reviewUtilService.OnUtilSyncReviewUpProgress -= SyncUpProgressCallback;
            _reviewUtilService.OnUtilSyncReviewUpProgressString -= SyncEvidenceProgressStringCallback;
            _reviewUtilService.OnUtilSyncReviewEvidenceProgress -= SyncEvidenceProgressCallback;
            Device.BeginInvokeOnMainThread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ShowDialogue = false;
                    ShowSyncDialogue = false;
                    _errorUtilService.DisplayAlert(MainPage);
                    ShowDialogue = false;
                });
            });
        }

        /// <summary>
        /// The success alert appears only when no error was recorded. The reviews list is opened in
        /// both cases, after the alert is dismissed when one is shown.
        /// </summary>
        private async void WaitForUser()
        {
            if (!_errorUtilService.DidError())
            {
                await MainPage.DisplayAlert("Sync complete", "Uploading review successful", "OK");
            }
            NavigateBackToReviewsList();
        }

        /// <summary>
        /// Shows a fixed upload-error message; which button the user taps is not read.
        /// </summary>
        private async void ShowUploadErrorAlert()
        {
            await MainPage.DisplayAlert("Uploading Review", "Error during uploading of review!", "Okay", "Cancel");
        }

        /// <summary>
        /// Show alert saying review was uploaded.
        /// </summary>
        private async void ShowUploadSuccessfulAlert()
        {
            await MainPage.DisplayAlert("Uploading Review", "Review successfully uploaded!", "Okay", "Cancel");
        }
    }
}
