/*
 * Runs the signature step of an assessment plan: it loads the plan when the page appears, works
 * out which signature pads are visible and editable for the logged-in role, and shows a finish
 * dialogue after each save or confirm. The dialogue's buttons then save locally, hand the device
 * to the next signer, or upload. An upload first renews the session token through the base class.
 * It then subscribes to the plan service's sync events, updates a progress bar from them and
 * unsubscribes when success or error arrives. The plan lives in the inherited Plan property, and
 * the private Unlocked flag links UpdatePanelAndButtons to the show-signature commands.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Ninject;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Models.Database;
using Meldaro.Enums;
using Meldaro.Api.Responses;
using FFImageLoading.Svg.Forms;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// Builds on PlanBaseViewModel, which supplies Plan, the services, navigation and the
    /// edit/unlock state that this class reads and sets.
    /// </summary>
    public class PlanSignatureViewModel : PlanBaseViewModel
    {
        /// <summary>
        /// Holds the opposite of ShowEditUnlockButton and is only set by UpdatePanelAndButtons.
        /// Until that runs it stays false, so the show-signature commands keep every signing button
        /// hidden.
        /// </summary>
        bool Unlocked;
        public double _progressValue;
        public string _progressLabel;
        /// <summary>
        /// Both services are resolved from the Ninject container as the instance is created, so the
        /// container must be set up before this view model is constructed.
        /// </summary>
        ICustomFormDataService _customFormDataService = App.Container.Get<ICustomFormDataService>();
        ICustomFormDataDataService _customFormDataDataService = App.Container.Get<ICustomFormDataDataService>();

        /// <summary>
        /// Each read of a command property creates a new Command bound to its handler, so the
        /// binding gets a new instance on each read.
        /// </summary>
        public ICommand BackButtonCommand { get { return new Command(OnBackButtonCommand); } }
        public ICommand FinishButtonCommand { get { return new Command(OnFinishButtonCommand); } }
        public ICommand AssessorShowButtonCommand { get { return new Command(OnAssessorShowButtonCommand); } }
        public ICommand LearnerShowButtonCommand { get { return new Command(OnLearnerShowButtonCommand); } }
        public ICommand EmployerShowButtonCommand { get { return new Command(OnEmployerShowButtonCommand); } }
        public ICommand CancelDialogueButtonCommand { get { return new Command(OnCancelDialogueButtonCommand); } }
        public ICommand SyncAndSaveButtonCommand { get { return new Command(OnSyncAndSaveButtonCommand); } }
        public ICommand PassDeviceToButtonCommand { get { return new Command(OnPassDeviceToButtonCommand); } }
        public ICommand FinishOnlineButtonCommand { get { return new Command(OnFinishOnlineButtonCommand); } }
        public ICommand FinishNowButtonCommand { get { return new Command(OnFinishNowButtonCommand); } }
        public ICommand ContinueLaterButtonCommand { get { return new Command(OnContinueLaterButtonCommand); } }
        public ICommand ClearAssessorCommand { get { return new Command(OnClearAssessorCommand); } }
        public ICommand ClearLearnerCommand { get { return new Command(OnClearLearnerCommand); } }
        public ICommand ClearEmployerCommand { get { return new Command(OnClearEmployerCommand); } }

        /// <summary>
        /// Holds a fraction from 0 to 1 for the progress bar; the sync callbacks divide a
        /// percentage by 100 before setting it.
        /// </summary>
        public double ProgressValue { get { return _progressValue; } set { SetProperty(ref _progressValue, value); } }
        public string ProgressLabel { get { return _progressLabel; } set { SetProperty(ref _progressLabel, value); } }

        string _passToButtonText;
        public string PassToButtonText { get { return _passToButtonText; } set { SetProperty(ref _passToButtonText, value); } }

        /// <summary>
        /// Shown only to non-assessor users, and only when the plan has an AssessorSignedOn value
        /// but no assessor signature image.
        /// </summary>
        public bool ShowAssessorSignedOnline { get { return _showAssessorSignedOnline; } set { SetProperty(ref _showAssessorSignedOnline, value); } }
        public bool ShowDialogue { get { return _showDialogue; } set { SetProperty(ref _showDialogue, value); } }
        public bool ShowSyncDialogue { get { return _showSyncDialogue; } set { SetProperty(ref _showSyncDialogue, value); } }
        public bool ShowContinueLaterButton { get { return _showContinueLaterButton; } set { SetProperty(ref _showContinueLaterButton, value); } }
        public bool ShowContinueButton { get { return _showContinueButton; } set { SetProperty(ref _showContinueButton, value); } }
        public bool ShowFinishNowButton { get { return _showFinishNowButton; } set { SetProperty(ref _showFinishNowButton, value); } }
        public bool ShowFinishOnlineButton { get { return _showFinishOnlineButton; } set { SetProperty(ref _showFinishOnlineButton, value); } }
        public bool ShowPassToButton { get { return _showPassToButton; } set { SetProperty(ref _showPassToButton, value); } }
        public bool ShowPassToAssessor { get { return _showPassToAssessor; } set { SetProperty(ref _showPassToAssessor, value); } }
        public bool ShowPassToLearner { get { return _showPasstoLearner; } set { SetProperty(ref _showPasstoLearner, value); } }
        public bool AssessorAvailable { get { return _assessorAvailable; } set { SetProperty(ref _assessorAvailable, value); } }
        public bool LearnerAvailable { get { return _learnerAvailable; } set { SetProperty(ref _learnerAvailable, value); } }
        public bool EmployerAvailable { get { return _employerAvailable; } set { SetProperty(ref _employerAvailable, value); } }
        public bool ShowAssessorSignature { get { return _showAssessorSignature; } set { SetProperty(ref _showAssessorSignature, value); } }
        public bool ShowLearnerSignature { get { return _showLearnerSignature; } set { SetProperty(ref _showLearnerSignature, value); } }
        public bool ShowEmployerSignature { get { return _showEmployerSignature; } set { SetProperty(ref _showEmployerSignature, value); } }
        public bool ShowAssessorSignatureButtons { get { return _showAssessorSignatureButtons; } set { SetProperty(ref _showAssessorSignatureButtons, value); } }
        public bool ShowLearnerSignatureButtons { get { return _showLearnerSignatureButtons; } set { SetProperty(ref _showLearnerSignatureButtons, value); } }
        public bool ShowEmployerSignatureButtons { get { return _showEmployerSignatureButtons; } set { SetProperty(ref _showEmployerSignatureButtons, value); } }
        public bool EnableAssessor { get { return _enableAssessor; } set { SetProperty(ref _enableAssessor, value); } }
        public bool EnableLearner { get { return _enableLearner; } set { SetProperty(ref _enableLearner, value); } }
        public bool EnableEmployer { get { return _enableEmployer; } set { SetProperty(ref _enableEmployer, value); } }
        public string DialogueTitle { get { return _dialogueTitle; } set { SetProperty(ref _dialogueTitle, value); } }
        public string DialogueText { get { return _dialogueText; } set { SetProperty(ref _dialogueText, value); } }

        bool _showAssessorSignedOnline = false;
        bool _showDialogue;
        bool _showSyncDialogue;
        bool _showContinueLaterButton;
        bool _showContinueButton;
        bool _showFinishNowButton;
        bool _showFinishOnlineButton;
        bool _showPassToButton;
        bool _showPassToAssessor = false;
        bool _showPasstoLearner = false;
        bool _assessorAvailable;
        bool _learnerAvailable;
        bool _employerAvailable;
        bool _showAssessorSignature;
        bool _showLearnerSignature;
        bool _showEmployerSignature;
        bool _showAssessorSignatureButtons;
        bool _showLearnerSignatureButtons;
        bool _showEmployerSignatureButtons;
        bool _enableAssessor;
        bool _enableLearner;
        bool _enableEmployer;
        string _dialogueTitle;
        string _dialogueText;

        /// <summary>
        /// The view assigns the three pads; UpdatePanelAndButtons checks each for null before it
        /// clears one, so a missing pad is simply skipped.
        /// </summary>
        SignaturePad.Forms.SignaturePadView _assessorSignaturePad;
        public SignaturePad.Forms.SignaturePadView AssessorSignaturePad { get { return _assessorSignaturePad; } set { SetProperty(ref _assessorSignaturePad, value); } }
        SignaturePad.Forms.SignaturePadView _learnerSignaturePad;
        public SignaturePad.Forms.SignaturePadView LearnerSignaturePad { get { return _learnerSignaturePad; } set { SetProperty(ref _learnerSignaturePad, value); } }
        SignaturePad.Forms.SignaturePadView _employerSignaturePad;
        public SignaturePad.Forms.SignaturePadView EmployerSignaturePad { get { return _employerSignaturePad; } set { SetProperty(ref _employerSignaturePad, value); } }

        /// <summary>
        /// Starts with every pad's buttons and every dialogue hidden; OnAppearing and
        /// UpdatePanelAndButtons decide later what to show.
        /// </summary>
        public PlanSignatureViewModel()
        {
            Title = "Assessment Plan Signature";
            ShowAssessorSignatureButtons = false;
            ShowLearnerSignatureButtons = false;
            ShowEmployerSignatureButtons = false;
            ShowDialogue = false;
            ShowPassToAssessor = false;
            ShowPassToLearner = false;
            ShowSyncDialogue = false;
        }

        void OnClearAssessorCommand(object obj)
        {
        }

        void OnClearLearnerCommand(object obj)
        {
        }

        void OnClearEmployerCommand(object obj)
        {
        }

        /// <summary>
        /// Validates the plan and, if it passes, swaps the finish dialogue for the sync dialogue
        /// and starts the upload. Nothing happens when Plan is null.
        /// </summary>
        void OnSyncAndSaveButtonCommand(object obj)
        {
            if (Plan != null)
            {
                // Both error lists are cleared first so that the alert after a failed validation
                // shows only this attempt's errors.
                _errorUtilService.ClearErrorMessages();
                _errorUtilService.ClearCDFErrorMessages();
                if (_planUtilService.ValidatePlanForUpload(Plan))
                {
                    ShowDialogue = false;
                    ShowSyncDialogue = true;
                    UploadPlan();
                }
                else
                {
                    _errorUtilService.DisplayAlert(MainPage);
                    ShowDialogue = false;
                }
            }
        }

        /// <summary>
        /// Lets the plan service record the hand-over, then closes the dialogue and recomputes the
        /// pads so that the next signer sees the right buttons.
        /// </summary>
        void OnPassDeviceToButtonCommand(object obj)
        {
            _planUtilService.PerformPassTo(Plan);
            if (Plan != null)
            {
                // An assessor-signed plan that still lacks the learner signature sends the user
                // back to the PlanFeedbackViewModel page in the stack, so the learner starts
                // there.
                if (Plan.AssessorSignature != null && Plan.LearnerSignature == null)
                {
                    //pass to learner
                    _navigationService.GoBackAsyncTo<PlanFeedbackViewModel>();
                }
            }
            ShowDialogue = false;
            UpdatePanelAndButtons();
        }

        /// <summary>
        /// Saves locally without validating and returns to the plans list, so the plan is stored
        /// even when it would fail upload validation.
        /// </summary>
        void OnFinishNowButtonCommand()
        {
            _planUtilService.SavePlan(Plan);
            ShowDialogue = false;
            NavigateBackToPlansList();
        }

        /// <summary>
        /// Unlike finish-now, this path requires ValidatePlanForUpload to pass before it saves and
        /// leaves the page.
        /// </summary>
        void OnFinishOnlineButtonCommand()
        {
            _errorUtilService.ClearErrorMessages();
            _errorUtilService.ClearCDFErrorMessages();
            if (_planUtilService.ValidatePlanForUpload(Plan))
            {
                _planUtilService.MakeSyncReadySavePlan(Plan);
                ShowDialogue = false;
                NavigateBackToPlansList();
            }
            else
            {
                // When validation fails the plan is not saved here; the errors are shown, the
                // dialogue closes and the user stays on this page.
                _errorUtilService.DisplayAlert(MainPage);
                ShowDialogue = false;
            }
        }

        /// <summary>
        /// Does the same steps as OnFinishNowButtonCommand; the dialogue shows this button in
        /// different cases, not for a different result.
        /// </summary>
        void OnContinueLaterButtonCommand()
        {
            _planUtilService.SavePlan(Plan);
            ShowDialogue = false;
            NavigateBackToPlansList();
        }

        void OnCancelDialogueButtonCommand(object obj)
        {
            ShowDialogue = false;
        }

        /// <summary>
        /// Toggles the assessor pad. Its buttons appear only when the pad is now open, the assessor
        /// has not signed and the plan is Unlocked.
        /// </summary>
        void OnAssessorShowButtonCommand(object obj)
        {
            ShowAssessorSignature = !ShowAssessorSignature;
            ShowAssessorSignatureButtons = ShowAssessorSignature && Plan.AssessorSignature == null && Unlocked;
        }

        void OnLearnerShowButtonCommand(object obj)
        {
            ShowLearnerSignature = !ShowLearnerSignature;
            // Assessor roles get learner buttons only after the assessor has signed, so the
            // learner signs second. Other roles need only an unsigned learner pad and an unlocked
            // plan.
            if (_appStateHolder.LoggedInUser.Role == RoleType.Assessor || _appStateHolder.LoggedInUser.Role == RoleType.Regional_Assessor)
            {
                // only show the learner signature buttons if the learner signature has not been completed.
                ShowLearnerSignatureButtons = ShowLearnerSignature && Plan.AssessorSignature != null && Plan.LearnerSignature == null && Unlocked;
            }
            else
            {
                // only show the learner signature buttons if the learner signature has not been completed.
                ShowLearnerSignatureButtons = ShowLearnerSignature && Plan.LearnerSignature == null && Unlocked;
            }
        }

        /// <summary>
        /// The employer pad's buttons need both the assessor and the learner signature, so the
        /// employer signs last.
        /// </summary>
        void OnEmployerShowButtonCommand(object obj)
        {
            ShowEmployerSignature = !ShowEmployerSignature;
            ShowEmployerSignatureButtons = ShowEmployerSignature && Plan.AssessorSignature != null && Plan.LearnerSignature != null && Unlocked;
        }

        /// <summary>
        /// Saves before navigating so that leaving the page does not drop edits made here.
        /// </summary>
        async void OnBackButtonCommand(object obj)
        {
            _planUtilService.SavePlan(Plan);
            await _navigationService.GoBackAsync();
        }

        /// <summary>
        /// Saves first so that ShowDialogueBox reads the stored signature state when it picks the
        /// buttons.
        /// </summary>
        void OnFinishButtonCommand(object obj)
        {
            _planUtilService.SavePlan(Plan);
            ShowDialogueBox();
        }

        public void OnAppearing()
        {
            // When PoppingViews is set, the plan and the flags already on screen are left
            // unchanged.
            if (!_appStateHolder.PoppingViews) //don't load the plan when we're popping.
            {
                // Reloads the plan from the plan service on each appearance; this replaces any
                // Plan object held before.
                Plan = _planUtilService.LoadPlan(0);
                // Works out the step total: 2, plus 1 when the plan has custom form data, plus 3.
                // That gives 5 (five_circle, "of 5") or 6 (six_circle, "of 6").
                int cnt = 2;
                bool atLeastOneEvidenceRequired = _customFormDataService.CDFAvailableForPlans(Plan);
                if (atLeastOneEvidenceRequired) cnt++;
                cnt += 3;
                if (cnt == 1) { CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.one_circle.svg", null, 0, 0); }
                else if (cnt == 2) { CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.two_circle.svg", null, 0, 0); }
                else if (cnt == 3) { CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.three_circle.svg", null, 0, 0); }
                else if (cnt == 4) { CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.four_circle.svg", null, 0, 0); }
                else if (cnt == 5) { CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.five_circle.svg", null, 0, 0); }
                else if (cnt == 6) { CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.six_circle.svg", null, 0, 0); }
                else { CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.seven_circle.svg", null, 0, 0); }
                CircleOutOfValue = "of " + cnt.ToString();
                // Assessors can edit when WithAssessorCanEdit allows it, and learners when the
                // plan is with the learner. If neither check is true, Enabled keeps its old value.
                if (_appStateHolder.IsAssessorLoggedIn())
                {
                    Enabled = _planUtilService.WithAssessorCanEdit(Plan);
                    ShowAssessorSignedOnline = false;
                }
                else if (_appStateHolder.IsLearnerLoggedIn()) //learner or employer.
                {
                    Enabled = _planUtilService.PlanWithLearner(Plan);
                    ShowAssessorSignedOnline = Plan.AssessorSignedOn != null && Plan.AssessorSignature == null;
                }
                // Signing buttons and the dialogue are reset on each fresh load, so a pad opened
                // before has to be reopened.
                ShowAssessorSignatureButtons = false;
                ShowLearnerSignatureButtons = false;
                ShowEmployerSignatureButtons = false;
                ShowDialogue = false;
                ProgressValue = 0;
                ProgressLabel = "";
            }
        }

        /// <summary>
        /// Recomputes unlock state, pad availability and enablement from the current plan and role;
        /// it does nothing when Plan is null.
        /// </summary>
        public override void UpdatePanelAndButtons()
        {
            if (Plan != null)
            {
                // Item1 says whether the edit/unlock button shows and Item2 gives its text. While
                // that button shows the plan counts as locked, so Unlocked is false.
                Tuple<bool, string> res = _planUtilService.CanShowUnlockOrEdit(Plan);
                ShowEditUnlockButton = res.Item1;
                EditUnlockText = res.Item2;
                Unlocked = !ShowEditUnlockButton;
                bool assessorSigned = (Plan.AssessorSignature != null);
                bool learnerSigned = (Plan.LearnerSignature != null);
                // Employer and regional signatures are held false here, so every check below that
                // reads them uses false.
                bool employerSigned = false;
                bool regionalSigned = false;
                if (_appStateHolder.IsAssessorLoggedIn())
                {
                    // Pads whose signature is not yet on the plan are wiped, so ink left from an
                    // earlier pass is not carried over as a new signature.
                    if (AssessorSignaturePad != null && AssessorSignaturePad.BackgroundImageView != null && assessorSigned == false)
                    {
                        AssessorSignaturePad.BackgroundImageView.Source = null; //Makes sure the image can be updated..
                        AssessorSignaturePad.Clear();
                    }
                    if (LearnerSignaturePad != null && LearnerSignaturePad.BackgroundImageView != null && learnerSigned == false)
                    {
                        LearnerSignaturePad.BackgroundImageView.Source = null; //Makes sure the image can be updated..
                        LearnerSignaturePad.Clear();
                    }
                    if (EmployerSignaturePad != null && EmployerSignaturePad.BackgroundImageView != null && employerSigned == false)
                    {
                        EmployerSignaturePad.BackgroundImageView.Source = null; //Makes sure the image can be updated..
                        EmployerSignaturePad.Clear();
                    }
                    // The plan's current holder decides whose pad is enabled. For example, an
                    // assessor-signed, unlocked plan held by a Learner enables only the learner
                    // pad.
                    User withWho = _planUtilService.WhosPlanWith(Plan);
                    AssessorAvailable = true;
                    LearnerAvailable = true;
                    EmployerAvailable = false;
                    // The assessor pad stays enabled until the assessor signs and while the plan
                    // is unlocked; after signing it is read-only.
                    EnableAssessor = assessorSigned == false && Unlocked;
                    EnableLearner = assessorSigned == true && learnerSigned == false && regionalSigned == false && withWho.Role == RoleType.Learner && Unlocked;
                    EnableEmployer = regionalSigned == true && assessorSigned == true && learnerSigned == true && regionalSigned == false && withWho.Role == RoleType.Employer && Unlocked;
                    // Buttons follow the same order as enablement but also need the pad to be
                    // open, so a collapsed pad never shows buttons.
                    ShowAssessorSignatureButtons = ShowAssessorSignature == true && assessorSigned == false && Unlocked;
                    ShowLearnerSignatureButtons = ShowLearnerSignature == true && assessorSigned == true && learnerSigned == false && Unlocked;
                    ShowEmployerSignatureButtons = ShowEmployerSignature == true && assessorSigned == true && learnerSigned == true && regionalSigned == false && Unlocked;
                }
                else
                {
                    // For non-assessors both signatures are forced visible. Only the learner pad
                    // can be used, while the learner signature is missing, and Unlocked is not
                    // checked here.
                    AssessorAvailable = true;
                    LearnerAvailable = true;
                    EmployerAvailable = false;
                    EnableAssessor = false;
                    EnableLearner = !learnerSigned;
                    EnableEmployer = false;
                    ShowAssessorSignature = true;
                    ShowLearnerSignature = true;
                    ShowEmployerSignature = false;
                    ShowAssessorSignatureButtons = false;
                    ShowLearnerSignatureButtons = ShowLearnerSignature == true && learnerSigned == false;
                    ShowEmployerSignatureButtons = false;
                }
            }
        }

        /// <summary>
        /// Opens the finish dialogue. It first hides every action button and clears the pass-to
        /// text, then switches on only the buttons that fit the role and signature state.
        /// </summary>
        void ShowDialogueBox()
        {
            ShowDialogue = true;
            ShowFinishNowButton = false;
            ShowFinishOnlineButton = false;
            ShowContinueLaterButton = false;
            ShowContinueButton = false;
            ShowPassToButton = false;
            bool assessorSigned = (Plan.AssessorSignature != null);
            bool learnerSigned = (Plan.LearnerSignature != null);
            // The employer values are fixed false here, so for a learner-signed plan the path
            // below reaches the "Pass to assessor" text.
            bool employerSigned = false;
            bool employerRequired = false;
            PassToButtonText = null;
            DialogueTitle = "Your plan was successfully finished!";
            // This checks the role value directly, not IsAssessorLoggedIn, and it counts
            // Regional_Assessor as an assessor.
            if (_appStateHolder.LoggedInUser.Role == RoleType.Assessor || _appStateHolder.LoggedInUser.Role == RoleType.Regional_Assessor)
            {
                bool passAroundAvailable = _planUtilService.CanPassAround(Plan);
                // An unsigned assessor can only upload or save for later; no pass-to button is
                // shown.
                if (assessorSigned == false)
                {
                    DialogueText = "You can now sync the plan to finish online or finish later.";
                    ShowFinishOnlineButton = true;
                    ShowContinueLaterButton = true;
                }
                else if (assessorSigned == true)
                {
                    // When CanPassAround allows it, the device can be handed on. Otherwise the
                    // plan is treated as finished and can only be closed, or unlocked elsewhere to
                    // change it.
                    if (passAroundAvailable == true)
                    {
                        // A missing learner signature offers passing the device to the learner, or
                        // finishing online so the learner signs later on their own device.
                        if (learnerSigned == false)
                        {
                            PassToButtonText = "Pass to learner";
                            DialogueText = "You can either pass the device to the learner to sign it or sync the plan and send it to them to complete.";
                            ShowPassToButton = true;
                            ShowFinishOnlineButton = true; //this should finish online. hence the learner has been given the 'code' to sign the plan.
                        }
                        else
                        {
                            // Once both have signed, finish-now is offered. With employerRequired
                            // false the "Pass to assessor" branch below is the one that runs, but
                            // ShowPassToButton stays false, so that text is not shown on a button.
                            ShowFinishNowButton = true;
                            if (employerRequired == true)
                            {
                                if (employerSigned == false)
                                {
                                    ShowPassToButton = true;
                                    if (employerRequired == true)
                                    {
                                        PassToButtonText = "Pass to employer";
                                        DialogueText = "You can either pass the device to the employer to sign it or sync the plan and send it to them to complete.";
                                    }
                                    else
                                    {
                                        PassToButtonText = "Pass back to assessor";
                                        DialogueText = "You can finish now, or sync the plan.";
                                    }
                                }
                                else
                                {
                                    PassToButtonText = "Pass back to assessor";
                                    DialogueText = "You can finish now, or sync the plan.";
                                }
                            }
                            else
                            {
                                PassToButtonText = "Pass to assessor";
                                DialogueText = "You can finish now, or sync the plan.";
                            }
                        }
                    }
                    else
                    {
                        // Only the finish-now button is left; the title and text change to tell
                        // the user to unlock the plan before editing.
                        DialogueTitle = "Plan is finished!";
                        DialogueText = "Unlock the plan to make changes, or sync the plan to the web.";
                        ShowFinishOnlineButton = false;
                        ShowContinueLaterButton = false;
                        ShowContinueButton = false;
                        ShowFinishNowButton = true;
                    }
                }
                else if (assessorSigned == true && learnerSigned == true && employerSigned == true)
                {
                    PassToButtonText = "Pass to Assessor";
                    DialogueText = "The plan is now complete. You can sync now or later";
                    ShowFinishNowButton = true;
                }
            }
            else //you are the learner or family
            {
                // Learners and other roles can always finish now. Uploading or continuing later is
                // offered only while their signature is missing.
                DialogueText = "You can now sync the plan or sync later.";
                ShowFinishOnlineButton = !learnerSigned;
                ShowContinueLaterButton = !learnerSigned;
                ShowContinueButton = false;
                ShowFinishNowButton = true;
            }
        }

        public void OnDisappearing()
        {
        }

        /// <summary>
        /// Returns false without an alert when Plan is null. When the plan service refuses, it
        /// shows the alerts and returns false, so callers can simply check the result.
        /// </summary>
        public bool CanSign()
        {
            bool res = false;
            if (Plan != null)
            {
                res = _planUtilService.CanSignPlan(Plan);
                if (res == false)
                {
                    ShowCantSign();
                    return false;
                }
            }
            return res;
        }

        /// <summary>
        /// The general alert is awaited first, then the custom form and plan error alerts from the
        /// error service follow it.
        /// </summary>
        public async void ShowCantSign()
        {
            await MainPage.DisplayAlert("Signing", "You must complete all mandatory sections of the plan, before signing.", "Okay");
            _errorUtilService.DisplayCDFAlert(MainPage);
            _errorUtilService.DisplayAlert(MainPage);
        }

        /// <summary>
        /// Each confirm runs the pass-around check before the sync-ready save, so the dialogue
        /// built next sees the plan after both calls.
        /// </summary>
        public void AssessorConfirmButtonCommand()
        {
            _planUtilService.CheckSetPassAround(Plan);
            _planUtilService.MakeSyncReadySavePlan(Plan);
            ShowDialogueBox();
        }

        public void LearnerConfirmButtonCommand()
        {
            _planUtilService.CheckSetPassAround(Plan);
            _planUtilService.MakeSyncReadySavePlan(Plan);
            ShowDialogueBox();
        }

        public void EmployerConfirmButtonCommand()
        {
            _planUtilService.CheckSetPassAround(Plan);
            _planUtilService.MakeSyncReadySavePlan(Plan);
            ShowDialogueBox();
        }

        /// <summary>
        /// Only asks the base class to renew the session token; the upload itself starts in
        /// PerformSync.
        /// </summary>
        void UploadPlan()
        {
            RenewSessionTokenFirst();
        }

        /// <summary>
        /// Base-class hook that starts the upload; with UploadPlan it forms the token-then-upload
        /// sequence.
        /// </summary>
        public override void PerformSync()
        {
            UploadPlanAfterRefresh();
        }

        /// <summary>
        /// Errors are cleared so that the alert shown when the sync ends covers only this upload.
        /// Handlers are attached before SyncPlanUp so that no early event is missed.
        /// </summary>
        void UploadPlanAfterRefresh()
        {
            _errorUtilService.ClearErrorMessages();
            _planUtilService.OnUtilSyncPlanUpSuccess += SyncUpSuccessCallback;
            _planUtilService.OnUtilSyncPlanUpError += SyncUpErrorCallback;
            _planUtilService.OnUtilSyncPlanUpProgress += SyncUpProgressCallback;
            _planUtilService.OnUtilSyncPlanUpProgressString += SyncEvidenceProgressStringCallback;
            _planUtilService.OnUtilSyncPlanEvidenceProgress += SyncEvidenceProgressCallback; // evidence progress callback
            _planUtilService.SyncPlanUp(Plan);
        }

        /// <summary>
        /// Posts the label update to the main thread, so the bound label changes on the UI thread
        /// whatever thread raised the event.
        /// </summary>
        void SyncEvidenceProgressStringCallback(object sender, string text)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ProgressLabel = text;
            });
        }

        /// <summary>
        /// Negative values are ignored, so the bar keeps its last value; for example, 45 becomes
        /// 0.45.
        /// </summary>
        void SyncEvidenceProgressCallback(object sender, int progress)
        {
            if (progress >= 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ProgressValue = (float)progress / 100f;
                });
            }
        }

        /// <summary>
        /// Does the same as the evidence callback but for plan progress; both write the same
        /// ProgressValue, so the bar shows whichever event arrived last.
        /// </summary>
        void SyncUpProgressCallback(object sender, int progress)
        {
            if (progress >= 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ProgressValue = (double)progress / 100;
                });
            }
        }

        /// <summary>
        /// Detaches all five handlers before acting, so a later sync does not add a second copy and
        /// run each callback twice.
        /// </summary>
        void SyncUpSuccessCallback(object sender, EventArgs a)
        {
            _planUtilService.OnUtilSyncPlanUpSuccess -= SyncUpSuccessCallback;
            _planUtilService.OnUtilSyncPlanUpError -= SyncUpErrorCallback;
            _planUtilService.OnUtilSyncPlanUpProgress -= SyncUpProgressCallback;
            _planUtilService.OnUtilSyncPlanUpProgressString -= SyncEvidenceProgressStringCallback;
            _planUtilService.OnUtilSyncPlanEvidenceProgress -= SyncEvidenceProgressCallback;
            Device.BeginInvokeOnMainThread(() =>
            {
                ShowDialogue = false;
                ShowSyncDialogue = false;
                // Any errors collected during the sync are shown even on success, and then
                // WaitForUser decides whether the completion alert appears.
                _errorUtilService.DisplayAlert(MainPage);
                ShowDialogue = false;
                WaitForUser();
            });
        }

        /// <summary>
        /// Detaches the same five handlers as the success path and closes both dialogues, but stays
        /// on this page so the user can try again.
        /// </summary>
        void SyncUpErrorCallback(object sender, ErrorEventArgs e)
        {
            _planUtilService.OnUtilSyncPlanUpSuccess -= SyncUpSuccessCallback;
            _planUtilService.OnUtilSyncPlanUpError -= SyncUpErrorCallback;
            _planUtilService.OnUtilSyncPlanUpProgress -= SyncUpProgressCallback;
            _planUtilService.OnUtilSyncPlanUpProgressString -= SyncEvidenceProgressStringCallback;
            _planUtilService.OnUtilSyncPlanEvidenceProgress -= SyncEvidenceProgressCallback;
            Device.BeginInvokeOnMainThread(() =>
            {
                ShowDialogue = false;
                ShowSyncDialogue = false;
                _errorUtilService.DisplayAlert(MainPage);
                ShowDialogue = false;
            });
        }

        /// <summary>
        /// The completion alert appears only when the error service recorded no error; either way
        /// the user is sent back to the plans list.
        /// </summary>
        async void WaitForUser()
        {
            if (!_errorUtilService.DidError())
            {
                await MainPage.DisplayAlert("Sync complete", "Uploading plan successful", "OK");
            }
            NavigateBackToPlansList();
        }

        /// <summary>
        /// The alert has two buttons, but its result is not read, so either button only closes it.
        /// </summary>
        async void ShowUploadErrorAlert()
        {
            await MainPage.DisplayAlert("Uploading Plan", "Error during uploading of plan!", "Okay", "Cancel");
        }

        async void ShowUploadSuccessfulAlert()
        {
            await MainPage.DisplayAlert("Uploading Plan", "Plan successfully uploaded!", "Okay", "Cancel");
        }
    }
}
