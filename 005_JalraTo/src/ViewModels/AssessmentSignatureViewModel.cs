/*
 * Runs a screen where the assessor, the learner and the employer each sign an assessment in turn,
 * and it exposes bindable flags for which signature pads are visible, enabled and showing their
 * buttons, and which buttons the finish dialogue offers. OnAppearing loads the assessment through
 * the shared util service unless views are being popped. UpdatePanelAndButtons then works out
 * every pad and dialogue flag from the signatures already stored, the logged-in role and who holds
 * the assessment. The back, finish and disappearing paths save through the util service before
 * leaving. Sync-and-save attaches handlers to the service's upload events and writes progress into
 * ProgressValue and ProgressLabel. The success and error handlers each detach those handlers
 * before doing UI work on the main thread.
 */
using System;
using System.Windows.Input;
using Ninject;
using Meldaro.Models.Database;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// Gets Assessment, the navigation service, the app state holder and the util services from
    /// AssessmentBaseViewModel, and sets each bindable property through SetProperty.
    /// </summary>
    public class AssessmentSignatureViewModel : AssessmentBaseViewModel
    {
        /// <summary>
        /// Set either by the util service's SetPassToText or by the three confirm methods;
        /// UpdatePanelAndButtons treats null as having no pass-to step and hides the pass-to
        /// button.
        /// </summary>
        private string _passToButtonText;
        private bool _showDialogue;
        private bool _showSyncDialogue;
        private bool _showContinueLaterButton;
        private bool _showContinueButton;
        private bool _showFinishOnlineButton;
        private bool _showPassToButton;
        private bool _showPassToAssessor;
        private bool _showPasstoLearner;
        /// <summary>
        /// The Available flags decide whether a pad is offered at all for the current role, while
        /// the Enable flags below decide whether it can be signed now.
        /// </summary>
        private bool _assessorAvailable;
        private bool _learnerAvailable;
        private bool _employerAvailable;

        /// <summary>
        /// Toggled by the show-button commands; a pad's action buttons appear only while its pad is
        /// shown.
        /// </summary>
        private bool _showAssessorSignature;
        private bool _showLearnerSignature;
        private bool _showEmployerSignature;

        private bool _showAssessorSignatureButtons;
        private bool _showLearnerSignatureButtons;
        private bool _showEmployerSignatureButtons;

        /// <summary>
        /// Worked out in UpdatePanelAndButtons so that signing follows the order assessor, then
        /// learner, then employer.
        /// </summary>
        private bool _enableAssessor;
        private bool _enableLearner;
        private bool _enableEmployer;

        private string _dialogueText;

        /// <summary>
        /// Assigned from the view, so they stay null until it sets them, which is why
        /// UpdatePanelAndButtons null-checks them before clearing.
        /// </summary>
        private SignaturePad.Forms.SignaturePadView _assessorSignaturePad;
        private SignaturePad.Forms.SignaturePadView _learnerSignaturePad;
        private SignaturePad.Forms.SignaturePadView _employerSignaturePad;

        /// <summary>
        /// These are expression-bodied, so each read of a command property builds a new Command
        /// that wraps the same handler.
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

        public string PassToButtonText { get => _passToButtonText; set => SetProperty(ref _passToButtonText, value); }

        /// <summary>
        /// A 0-to-1 fraction filled by the upload progress callbacks and reset to 0 each time the
        /// page appears with a fresh load.
        /// </summary>
        public double _progressValue;
        public double ProgressValue { get => _progressValue; set => SetProperty(ref _progressValue, value); }

        public string _progressLabel;
        public string ProgressLabel { get => _progressLabel; set => SetProperty(ref _progressLabel, value); }

        public bool ShowDialogue { get => _showDialogue; set => SetProperty(ref _showDialogue, value); }
        public bool ShowSyncDialogue { get => _showSyncDialogue; set => SetProperty(ref _showSyncDialogue, value); }
        public bool ShowContinueLaterButton { get => _showContinueLaterButton; set => SetProperty(ref _showContinueLaterButton, value); }
        public bool ShowContinueButton { get => _showContinueButton; set => SetProperty(ref _showContinueButton, value); }
        public bool ShowFinishOnlineButton { get => _showFinishOnlineButton; set => SetProperty(ref _showFinishOnlineButton, value); }
        public bool ShowPassToButton { get => _showPassToButton; set => SetProperty(ref _showPassToButton, value); }
        public bool ShowPassToAssessor { get => _showPassToAssessor; set => SetProperty(ref _showPassToAssessor, value); }
        public bool ShowPassToLearner { get => _showPasstoLearner; set => SetProperty(ref _showPasstoLearner, value); }

        public bool AssessorAvailable { get => _assessorAvailable; set => SetProperty(ref _assessorAvailable, value); }
        public bool LearnerAvailable { get => _learnerAvailable; set => SetProperty(ref _learnerAvailable, value); }
        public bool EmployerAvailable { get => _employerAvailable; set => SetProperty(ref _employerAvailable, value); }

        public bool ShowAssessorSignature { get => _showAssessorSignature; set => SetProperty(ref _showAssessorSignature, value); }
        public bool ShowLearnerSignature { get => _showLearnerSignature; set => SetProperty(ref _showLearnerSignature, value); }
        public bool ShowEmployerSignature { get => _showEmployerSignature; set => SetProperty(ref _showEmployerSignature, value); }

        public bool ShowAssessorSignatureButtons { get => _showAssessorSignatureButtons; set => SetProperty(ref _showAssessorSignatureButtons, value); }
        public bool ShowLearnerSignatureButtons { get => _showLearnerSignatureButtons; set => SetProperty(ref _showLearnerSignatureButtons, value); }
        public bool ShowEmployerSignatureButtons { get => _showEmployerSignatureButtons; set => SetProperty(ref _showEmployerSignatureButtons, value); }

        public bool EnableAssessor { get => _enableAssessor; set => SetProperty(ref _enableAssessor, value); }
        public bool EnableLearner { get => _enableLearner; set => SetProperty(ref _enableLearner, value); }
        public bool EnableEmployer { get => _enableEmployer; set => SetProperty(ref _enableEmployer, value); }

        public string DialogueText { get => _dialogueText; set => SetProperty(ref _dialogueText, value); }

        public SignaturePad.Forms.SignaturePadView AssessorSignaturePad { get => _assessorSignaturePad; set => SetProperty(ref _assessorSignaturePad, value); }
        public SignaturePad.Forms.SignaturePadView LearnerSignaturePad { get => _learnerSignaturePad; set => SetProperty(ref _learnerSignaturePad, value); }
        public SignaturePad.Forms.SignaturePadView EmployerSignaturePad { get => _employerSignaturePad; set => SetProperty(ref _employerSignaturePad, value); }

        /// <summary>
        /// Resolved from the Ninject container when the view model is built; used only to read the
        /// employer method setting for the assessment's method.
        /// </summary>
        private readonly Meldaro.Services.Database.Interfaces.IMethodDataService _methodDataService = App.Container.Get<Meldaro.Services.Database.Interfaces.IMethodDataService>();

        /// <summary>
        /// Starts with every signature button and both dialogues hidden; an assessment is only
        /// loaded later, when the view calls OnAppearing.
        /// </summary>
        public AssessmentSignatureViewModel()
        {
            Title = "Assessment Signature";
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
        /// Does nothing until an assessment is loaded; otherwise it swaps the finish dialogue for
        /// the sync dialogue, and the upload result arrives later through the callbacks.
        /// </summary>
        private void OnSyncAndSaveButtonCommand(object obj)
        {
            if (Assessment != null)
            {
                ShowDialogue = false;
                ShowSyncDialogue = true;
                UploadAssessment();
            }
        }

        /// <summary>
        /// The util service moves the assessment on first; then, if only the assessor has signed,
        /// navigation returns to the AssessmentFeedbackViewModel page without awaiting, and the
        /// flags are refreshed right away.
        /// </summary>
        private void OnPassDeviceToButtonCommand(object obj)
        {
            _assessmentUtilService.PerformPassTo(Assessment);
            if (Assessment != null && Assessment.AssessorSignature != null && Assessment.LearnerSignature == null)
            {
                _navigationService.GoBackAsyncTo<AssessmentFeedbackViewModel>();
            }

            ShowDialogue = false;
            UpdatePanelAndButtons();
        }

        /// <summary>
        /// Plain save, then the dialogue is closed and the user goes back to the assessment lists.
        /// </summary>
        private void OnFinishNowButtonCommand()
        {
            _assessmentUtilService.SaveAssessment(Assessment);
            ShowDialogue = false;
            NavigateBackToAssessmentLists();
        }

        /// <summary>
        /// Uses the sync-ready save instead of the plain save, then closes the dialogue and goes
        /// back to the assessment lists.
        /// </summary>
        private void OnFinishOnlineButtonCommand()
        {
            _assessmentUtilService.MakeSyncReadySaveAssessment(Assessment);
            ShowDialogue = false;
            NavigateBackToAssessmentLists();
        }

        /// <summary>
        /// Does the same plain save as finish now and goes back to the assessment lists.
        /// </summary>
        private void OnContinueLaterButtonCommand()
        {
            _assessmentUtilService.SaveAssessment(Assessment);
            ShowDialogue = false;
            NavigateBackToAssessmentLists();
        }

        private void OnCancelDialogueButtonCommand(object obj)
        {
            ShowDialogue = false;
        }

        /// <summary>
        /// Each tap flips the pad's visibility, and its buttons show only when the pad is visible
        /// and the assessor has not yet signed; a second tap hides both.
        /// </summary>
        private void OnAssessorShowButtonCommand(object obj)
        {
            ShowAssessorSignature = !ShowAssessorSignature;
            ShowAssessorSignatureButtons = ShowAssessorSignature && Assessment.AssessorSignature == null;
        }

        /// <summary>
        /// In an assessor session the learner's buttons also need the assessor's signature first;
        /// for any other role only a missing learner signature is checked.
        /// </summary>
        private void OnLearnerShowButtonCommand(object obj)
        {
            ShowLearnerSignature = !ShowLearnerSignature;

            if (_appStateHolder.IsAssessorLoggedIn())
            {
                ShowLearnerSignatureButtons = ShowLearnerSignature && Assessment.AssessorSignature != null && Assessment.LearnerSignature == null;
            }
            else
            {
                ShowLearnerSignatureButtons = ShowLearnerSignature && Assessment.LearnerSignature == null;
            }
        }

        /// <summary>
        /// Employer buttons need both earlier signatures and no employer signature; for example,
        /// with the assessor signed but the learner not, they stay hidden even while the pad is
        /// shown.
        /// </summary>
        private void OnEmployerShowButtonCommand(object obj)
        {
            ShowEmployerSignature = !ShowEmployerSignature;
            ShowEmployerSignatureButtons = ShowEmployerSignature && Assessment.AssessorSignature != null && Assessment.LearnerSignature != null && Assessment.EmployerSignature == null;
        }

        /// <summary>
        /// Saves first, then awaits navigation back one page.
        /// </summary>
        private async void OnBackButtonCommand(object obj)
        {
            _assessmentUtilService.SaveAssessment(Assessment);
            await _navigationService.GoBackAsync();
        }

        /// <summary>
        /// The order matters: ShowDialogue must be true before UpdatePanelAndButtons runs, because
        /// the block that picks the dialogue buttons only runs while the dialogue is shown.
        /// </summary>
        private void OnFinishButtonCommand(object obj)
        {
            _assessmentUtilService.SaveAssessment(Assessment);
            ShowDialogue = true;
            UpdatePanelAndButtons();
        }

        /// <summary>
        /// With PoppingViews set, the current assessment and screen state are kept; otherwise the
        /// assessment is reloaded, and buttons, dialogue and progress are reset.
        /// </summary>
        public void OnAppearing()
        {
            if (!_appStateHolder.PoppingViews)
            {
                Assessment = _assessmentUtilService.LoadAssessment();

                ShowAssessorSignatureButtons = false;
                ShowLearnerSignatureButtons = false;
                ShowEmployerSignatureButtons = false;

                ShowDialogue = false;
                ProgressValue = 0;
                ProgressLabel = "";
            }


        }

        /// <summary>
        /// Does nothing without an assessment. Otherwise it reads the three signature states and
        /// employer availability once, then sets the pads, buttons and dialogue text for either an
        /// assessor session or any other role.
        /// </summary>
        public override void UpdatePanelAndButtons()
        {
            if (Assessment != null)
            {
                // Item1 is the edit/unlock button's visibility and Item2 its label.
                var unlockEdit = _assessmentUtilService.CanShowUnlockOrEdit(Assessment);
                ShowEditUnlockButton = unlockEdit.Item1;
                EditUnlockText = unlockEdit.Item2;

                var hasAssessorSign = Assessment.AssessorSignature != null;
                var hasLearnerSign = Assessment.LearnerSignature != null;
                var hasEmployerSign = Assessment.EmployerSignature != null;

                // Both the method setting and a positive EmployerID are needed; with EmployerID 0
                // the employer stays unavailable even when the setting is on.
                var employerAvailable = _methodDataService.GetPrimaryMethodSettings(Assessment.MethodID, Meldaro.Enums.MethodSetting.EmployerMethod) && Assessment.EmployerID > 0;

                // Assessors sign as assessor and may hand the device on. Any other role only sees
                // the learner pad.
                if (_appStateHolder.IsAssessorLoggedIn())
                {
                    // Clears both the background image and the strokes on any attached pad whose
                    // role has no stored signature, so an unsigned pad starts empty.
                    if (AssessorSignaturePad != null && AssessorSignaturePad.BackgroundImageView != null && !hasAssessorSign)
                    {
                        AssessorSignaturePad.BackgroundImageView.Source = null;
                        AssessorSignaturePad.Clear();
                    }
                    if (LearnerSignaturePad != null && LearnerSignaturePad.BackgroundImageView != null && !hasLearnerSign)
                    {
                        LearnerSignaturePad.BackgroundImageView.Source = null;
                        LearnerSignaturePad.Clear();
                    }
                    if (EmployerSignaturePad != null && EmployerSignaturePad.BackgroundImageView != null && !hasEmployerSign)
                    {
                        EmployerSignaturePad.BackgroundImageView.Source = null;
                        EmployerSignaturePad.Clear();
                    }
                    // The learner and employer pads are enabled only while the assessment is with
                    // the learner or the employer in turn.
                    var whosAssessmentWithUser = _assessmentUtilService.WhosAssessmentWith(Assessment);
                    AssessorAvailable = true;
                    LearnerAvailable = true;
                    EmployerAvailable = employerAvailable;

                    // Worked case: assessor signed, learner and employer not, and the assessment
                    // with a Learner gives EnableAssessor false, EnableLearner true and
                    // EnableEmployer false.
                    EnableAssessor = !hasAssessorSign;
                    EnableLearner = hasAssessorSign && !hasEmployerSign && !hasLearnerSign && whosAssessmentWithUser.Role == Meldaro.Enums.RoleType.Learner;
                    EnableEmployer = EmployerAvailable && hasAssessorSign && hasLearnerSign && !hasEmployerSign && whosAssessmentWithUser.Role == Meldaro.Enums.RoleType.Employer;

                    // These are recomputed from the current show flags, so once a signature is
                    // stored its buttons disappear even if the pad stays open.
                    ShowAssessorSignatureButtons = ShowAssessorSignature && !hasAssessorSign;
                    ShowLearnerSignatureButtons = ShowLearnerSignature && hasAssessorSign && !hasLearnerSign;
                    ShowEmployerSignatureButtons = ShowEmployerSignature && hasAssessorSign && hasLearnerSign && !hasEmployerSign;

                    // The text follows how far signing has got: no assessor signature, then
                    // assessor only, then assessor and learner.
                    if (!hasAssessorSign)
                    {
                        DialogueText = "You can now sync the assessment to finish online or finish later.";
                    }
                    else if (hasAssessorSign && !hasLearnerSign)
                    {
                        DialogueText = "You can either pass the device to the learner to sign it or sync the assessment and send it to them to complete.";
                    }
                    else if (hasAssessorSign && hasLearnerSign)
                    {
                        if (EmployerAvailable)
                        {
                            DialogueText = "You can either pass the device to the employer to sign it or sync the assessment and send it to them to complete.";
                        }
                        else
                        {
                            DialogueText = "You can now sync the assessment.";
                        }
                    }

                    // Worked case: with PassToButtonText null and the assessor signed, only
                    // Continue shows; with the assessor unsigned, Finish Online and Continue Later
                    // show; with any pass-to text, Continue and Pass To show.
                    if (ShowDialogue)
                    {
                        PassToButtonText = _assessmentUtilService.SetPassToText(Assessment);
                        if (PassToButtonText == null)
                        {
                            if (hasAssessorSign)
                            {
                                ShowFinishOnlineButton = false;
                                ShowContinueLaterButton = false;
                                ShowContinueButton = true;
                            }
                            else
                            {
                                ShowFinishOnlineButton = true;
                                ShowContinueLaterButton = true;
                                ShowContinueButton = false;
                            }
                            ShowPassToButton = false;
                        }
                        else
                        {
                            ShowFinishOnlineButton = false;
                            ShowContinueLaterButton = false;
                            ShowContinueButton = true;
                            ShowPassToButton = true;
                        }
                    }
                }
                else
                {
                    // Sessions that are not an assessor's see only the learner pad, enabled until
                    // the learner signs; after that, Continue replaces Finish Online and Continue
                    // Later.
                    DialogueText = "You can now sync the assessment and send it to them to complete.";

                    AssessorAvailable = false;
                    LearnerAvailable = true;
                    EmployerAvailable = false;

                    EnableAssessor = false;
                    EnableLearner = !hasLearnerSign;
                    EnableEmployer = false;

                    ShowAssessorSignature = false;
                    ShowLearnerSignature = true;
                    ShowEmployerSignature = false;

                    ShowAssessorSignatureButtons = false;
                    ShowLearnerSignatureButtons = ShowLearnerSignature && !hasLearnerSign;
                    ShowEmployerSignatureButtons = false;

                    ShowFinishOnlineButton = !hasLearnerSign;
                    ShowContinueLaterButton = !hasLearnerSign;
                    ShowContinueButton = hasLearnerSign;
                    ShowPassToButton = false;
                }
            }
        }

        /// <summary>
        /// Saves on leaving unless views are being popped or the assessment is trashed; Assessment
        /// must already be loaded, because IsTrashed is read from it.
        /// </summary>
        public void OnDisappearing()
        {
            if (!_appStateHolder.PoppingViews && !Assessment.IsTrashed)
            {
                _assessmentUtilService.SaveAssessment(Assessment);
            }
        }

        /// <summary>
        /// Asks who holds the assessment and whether that user may sign it; on false it starts the
        /// alert without waiting for it and returns false.
        /// </summary>
        public bool CanSign()
        {
            User whosDevice = _assessmentUtilService.WhosAssessmentWith(Assessment);

            bool canSign = _assessmentUtilService.CanSignAssessment(whosDevice, Assessment);
            if (!canSign)
            {
                ShowCantSign();
                return false;
            }
            return canSign;
        }

        /// <summary>
        /// Declared async void, so callers cannot await it and it returns as soon as the alert is
        /// shown.
        /// </summary>
        public async void ShowCantSign()
        {
            await MainPage.DisplayAlert("Signing", "You must complete all mandatory sections of the assessment, before signing.", "Okay");
        }

        /// <summary>
        /// Sets the learner pass-to label and opens the dialogue before the sync-ready save; a
        /// later UpdatePanelAndButtons while the dialogue is shown replaces the label with
        /// SetPassToText's result.
        /// </summary>
        public void AssessorConfirmButtonCommand()
        {
            PassToButtonText = "Pass to learner";
            ShowDialogue = true;
            _assessmentUtilService.MakeSyncReadySaveAssessment(Assessment);
        }


        /// <summary>
        /// The label depends on EmployerAvailable as UpdatePanelAndButtons last set it.
        /// </summary>
        public void LearnerConfirmButtonCommand()
        {
            if (EmployerAvailable)
            {
                PassToButtonText = "Pass to employer";
            }
            else
            {
                PassToButtonText = "Pass back to assessor";
            }

            ShowDialogue = true;
            _assessmentUtilService.MakeSyncReadySaveAssessment(Assessment);
        }

        /// <summary>
        /// Unlike the other confirm methods, this closes the dialogue instead of opening it.
        /// </summary>
        public void EmployerConfirmButtonCommand()
        {
            PassToButtonText = "Pass back to assessor";
            ShowDialogue = false;
            _assessmentUtilService.MakeSyncReadySaveAssessment(Assessment);
        }

        /// <summary>
        /// Clears earlier errors so that DidError later reflects only this upload, and attaches
        /// every handler before SyncAssessmentUp starts. The three evidence events share one
        /// progress handler.
        /// </summary>
        private void UploadAssessment()
        {
            _errorUtilService.ClearErrorMessages();
            _assessmentUtilService.OnUtilSyncAssessmentUpSuccess += SyncUpSuccessCallback;
            _assessmentUtilService.OnUtilSyncAssessmentUpError += SyncUpErrorCallback;
            _assessmentUtilService.OnUtilSyncAssessmentUpProgress += SyncUpProgressCallback;

            _assessmentUtilService.OnUtilSyncAssessmentUpProgressString += SyncEvidenceProgressStringCallback;
            _assessmentUtilService.OnUtilSyncAssessmentEvidenceProgress += SyncEvidenceProgressCallback;
            _assessmentUtilService.OnUtilSyncAssessmentCriteriaEvidenceProgress += SyncEvidenceProgressCallback;
            _assessmentUtilService.OnUtilSyncAssessmentFeedbackEvidenceProgress += SyncEvidenceProgressCallback;
            _assessmentUtilService.SyncAssessmentUp(Assessment);
        }

        /// <summary>
        /// Shows the latest status text from the upload directly in the progress label.
        /// </summary>
        private void SyncEvidenceProgressStringCallback(object sender, string text)
        {
            ProgressLabel = text;
        }

        /// <summary>
        /// Turns a percentage into a fraction, for example 45 becomes 0.45; negative values are
        /// ignored, so the bar keeps its last value.
        /// </summary>
        private void SyncEvidenceProgressCallback(object sender, int progress)
        {
            if (progress >= 0)
            {
                ProgressValue = progress / 100f;
            }
        }
        /// <summary>
        /// Same conversion as the evidence handler, for overall upload progress; for example, 100
        /// fills the bar.
        /// </summary>
        private void SyncUpProgressCallback(object sender, int progress)
        {
            if (progress >= 0)
            {
                ProgressValue = progress / 100d;
            }
        }

        /// <summary>
        /// Detaches all seven subscriptions made in UploadAssessment, so a later sync does not add
        /// a second set of handlers. Dialogue and alert work is then queued on the main thread
        /// before WaitForUser runs.
        /// </summary>
        private void SyncUpSuccessCallback(object sender, EventArgs a)
        {
            _assessmentUtilService.OnUtilSyncAssessmentUpSuccess -= SyncUpSuccessCallback;
            _assessmentUtilService.OnUtilSyncAssessmentUpError -= SyncUpErrorCallback;
            _assessmentUtilService.OnUtilSyncAssessmentUpProgress -= SyncUpProgressCallback;
            _assessmentUtilService.OnUtilSyncAssessmentUpProgressString -= SyncEvidenceProgressStringCallback;
            _assessmentUtilService.OnUtilSyncAssessmentEvidenceProgress -= SyncEvidenceProgressCallback;
            _assessmentUtilService.OnUtilSyncAssessmentCriteriaEvidenceProgress -= SyncEvidenceProgressCallback;
            _assessmentUtilService.OnUtilSyncAssessmentFeedbackEvidenceProgress -= SyncEvidenceProgressCallback;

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
        /// Detaches the same seven subscriptions as the success path, then shows the recorded
        /// errors on the main thread; the user stays on this page.
        /// </summary>
        private void SyncUpErrorCallback(object sender, Meldaro.Api.Responses.ErrorEventArgs e)
        {
            _assessmentUtilService.OnUtilSyncAssessmentUpSuccess -= SyncUpSuccessCallback;
            _assessmentUtilService.OnUtilSyncAssessmentUpError -= SyncUpErrorCallback;
            _assessmentUtilService.OnUtilSyncAssessmentUpProgress -= SyncUpProgressCallback;
            _assessmentUtilService.OnUtilSyncAssessmentUpProgressString -= SyncEvidenceProgressStringCallback;
            _assessmentUtilService.OnUtilSyncAssessmentEvidenceProgress -= SyncEvidenceProgressCallback;
            _assessmentUtilService.OnUtilSyncAssessmentCriteriaEvidenceProgress -= SyncEvidenceProgressCallback;
            _assessmentUtilService.OnUtilSyncAssessmentFeedbackEvidenceProgress -= SyncEvidenceProgressCallback;

            Device.BeginInvokeOnMainThread(() =>
            {
                ShowDialogue = false;
                ShowSyncDialogue = false;
                _errorUtilService.DisplayAlert(MainPage);
                ShowDialogue = false;
            });
        }

        /// <summary>
        /// Shows the success alert only when no error was recorded, and after it is dismissed
        /// returns to the assessment lists either way.
        /// </summary>
        private async void WaitForUser()
        {
            if (!_errorUtilService.DidError())
            {
                await MainPage.DisplayAlert("Sync complete", "Uploading assessment successful", "OK");
            }
            NavigateBackToAssessmentLists();
        }

        /// <summary>
        /// Shows a two-button upload-error alert; which button was chosen is not read.
        /// </summary>
        private async void ShowUploadErrorAlert()
        {
            await MainPage.DisplayAlert("Uploading Assessment", "Error during uploading of assessment!", "Okay", "Cancel");
        }

        /// <summary>
        /// Shows a two-button upload-success alert; which button was chosen is not read.
        /// </summary>
        private async void ShowUploadSuccessfulAlert()
        {
            await MainPage.DisplayAlert("Uploading Assessment", "Assessment successfully uploaded!", "Okay", "Cancel");
        }
    }
}
