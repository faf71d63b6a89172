/*
 * Drives the feedback step of an assessment plan. It loads the plan, builds the step counter shown
 * as a circle image, and decides for each role (assessor, learner, employer) which feedback panels
 * are shown and which can be edited. UpdatePanelAndButtons is the central routine: OnAppearing
 * calls it after loading the plan, and ShowTrashAlert calls it after a deletion. It picks the
 * Feedback objects and pushes their HTML text into the two Telerik rich text editors.
 * MapUIBackToFeedback works the other way, reading the HTML back into those Feedback objects and
 * saving the plan. Audio playback for all three roles shares one MediaElement, whose state
 * MediaElement_PropertyChanged copies into the three Playing flags.
 */
using FFImageLoading.Svg.Forms;
using Ninject;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using System;
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Core;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    public class PlanFeedbackViewModel : PlanBaseViewModel
    {
        /// <summary>
        /// Both services are resolved from the Ninject container by field initializers, so the
        /// lookup happens each time an instance is constructed, before the constructor body runs.
        /// </summary>
        private readonly IEvidenceDataService _evidenceDataService = App.Container.Get<IEvidenceDataService>();
        private readonly ICustomFormDataService _customFormDataService = App.Container.Get<ICustomFormDataService>();

        /// <summary>
        /// Cleared at the start of OnAppearing's reload and set again only after Enabled and the
        /// panels have been updated, so it reads false while that setup is in progress.
        /// </summary>
        public bool Setup;

        /// <summary>
        /// Each getter returns a new Command on every read, so a binding gets a fresh instance
        /// whenever it queries the property. Each Command only forwards to a private handler.
        /// </summary>
        public ICommand BackButtonCommand => new Command(OnBackButton);
        public ICommand NextButtonCommand => new Command(OnNextButton);

        public ICommand AssessorShowButtonCommand => new Command(OnAssessorShowButtonCommand);
        public ICommand LearnerShowButtonCommand => new Command(OnLearnerShowButtonCommand);
        public ICommand EmployerShowButtonCommand => new Command(OnEmployerShowButtonCommand);
        public ICommand AssessorRecordFeedbackButtonCommand => new Command(OnAssessorRecordFeedbackButtonCommand);
        public ICommand LearnerRecordFeedbackButtonCommand => new Command(OnLearnerRecordFeedbackButtonCommand);
        public ICommand EmployerRecordFeedbackButtonCommand => new Command(OnEmployerRecordFeedbackButtonCommand);
        /// <summary>
        /// The play and trash handlers take no parameter, so any command parameter from the view is
        /// not passed on to them.
        /// </summary>
        public ICommand AssessorPlayFeedbackButtonCommand => new Command(OnAssessorPlayFeedbackButtonCommand);
        public ICommand LearnerPlayFeedbackButtonCommand => new Command(OnLearnerPlayFeedbackButtonCommand);
        public ICommand EmployerPlayFeedbackButtonCommand => new Command(OnEmployerPlayFeedbackButtonCommand);
        public ICommand AssessorTrashFeedbackButtonCommand => new Command(OnAssessorTrashFeedbackButtonCommand);
        public ICommand LearnerTrashFeedbackButtonCommand => new Command(OnLearnerTrashFeedbackButtonCommand);
        public ICommand EmployerTrashFeedbackButtonCommand => new Command(OnEmployerTrashFeedbackButtonCommand);

        /// <summary>
        /// The view supplies these editor controls. UpdatePanelAndButtons writes their Source
        /// without checking for null, so they must be assigned before it runs with a non-null
        /// feedback. MapUIBackToFeedback reads HTML back from them.
        /// </summary>
        public Telerik.XamarinForms.RichTextEditor.RadRichTextEditor AssessorFeedbackRichTextEditor { get; set; }
        public Telerik.XamarinForms.RichTextEditor.RadRichTextEditor LearnerFeedbackRichTextEditor { get; set; }

        private MediaSource _mediaSource;
        public MediaSource MediaSource
        {
            get => _mediaSource;
            set => SetProperty(ref _mediaSource, value);
        }

        /// <summary>
        /// One player is shared by all three roles. The first play handler to run creates it with
        /// playback controls shown, and StopAnyPlayback and MediaElement_PropertyChanged read its
        /// state.
        /// </summary>
        private MediaElement _mediaElement;
        public MediaElement MediaElement
        {
            get => _mediaElement;
            set => SetProperty(ref _mediaElement, value);
        }

        private Role _currentUser;
        public Role CurrentUser
        {
            get => _currentUser;
            set => SetProperty(ref _currentUser, value);
        }

        /// <summary>
        /// Each role has an Active flag, a Show flag and an Enable flag. UpdatePanelAndButtons sets
        /// them from who is logged in and who has signed, and the Show flags can also be flipped by
        /// the show commands.
        /// </summary>
        private bool _assessorFeedbackActive;
        public bool AssessorFeedbackActive
        {
            get => _assessorFeedbackActive;
            set => SetProperty(ref _assessorFeedbackActive, value);
        }

        private bool _showAssessorFeedback;
        public bool ShowAssessorFeedback
        {
            get => _showAssessorFeedback;
            set => SetProperty(ref _showAssessorFeedback, value);
        }

        private bool _enableAssessorFeedback;
        public bool EnableAssessorFeedback
        {
            get => _enableAssessorFeedback;
            set => SetProperty(ref _enableAssessorFeedback, value);
        }

        private bool _learnerFeedbackActive;
        public bool LearnerFeedbackActive
        {
            get => _learnerFeedbackActive;
            set => SetProperty(ref _learnerFeedbackActive, value);
        }

        private bool _showLearnerFeedback;
        public bool ShowLearnerFeedback
        {
            get => _showLearnerFeedback;
            set => SetProperty(ref _showLearnerFeedback, value);
        }

        private bool _enableLearnerFeedback;
        public bool EnableLearnerFeedback
        {
            get => _enableLearnerFeedback;
            set => SetProperty(ref _enableLearnerFeedback, value);
        }

        private bool _employerFeedbackActive;
        public bool EmployerFeedbackActive
        {
            get => _employerFeedbackActive;
            set => SetProperty(ref _employerFeedbackActive, value);
        }

        private bool _showEmployerFeedback;
        public bool ShowEmployerFeedback
        {
            get => _showEmployerFeedback;
            set => SetProperty(ref _showEmployerFeedback, value);
        }

        /// <summary>
        /// Set only by UpdatePanelAndButtons. In the assessor branches it works out to
        /// showEmployer, because ShowEmployerFeedback has just been set to false. In the
        /// non-assessor branch it is false.
        /// </summary>
        private bool _invertShowEmployerFeedback;
        public bool InvertShowEmployerFeedback
        {
            get => _invertShowEmployerFeedback;
            set => SetProperty(ref _invertShowEmployerFeedback, value);
        }

        private bool _enableEmployerFeedback;
        public bool EnableEmployerFeedback
        {
            get => _enableEmployerFeedback;
            set => SetProperty(ref _enableEmployerFeedback, value);
        }

        /// <summary>
        /// UpdatePanelAndButtons ends by setting every play-area and record-button flag to false.
        /// Values that its branches assign earlier are therefore overwritten before the method
        /// returns.
        /// </summary>
        private bool _showAssessorPlayArea;
        public bool ShowAssessorPlayArea
        {
            get => _showAssessorPlayArea;
            set => SetProperty(ref _showAssessorPlayArea, value);
        }

        private bool _enableAssessorPlayArea;
        public bool EnableAssessorPlayArea
        {
            get => _enableAssessorPlayArea;
            set => SetProperty(ref _enableAssessorPlayArea, value);
        }

        private bool _enableAssessorRecordButton;
        public bool EnableAssessorRecordButton
        {
            get => _enableAssessorRecordButton;
            set => SetProperty(ref _enableAssessorRecordButton, value);
        }

        /// <summary>
        /// Can be null when FindFeedbackForUser finds nothing in a view-only branch, or after
        /// ShowTrashAlert drops the reference. Every handler checks for null before using it.
        /// </summary>
        private Feedback _assessorFeedback;
        public Feedback AssessorFeedback
        {
            get => _assessorFeedback;
            set => SetProperty(ref _assessorFeedback, value);
        }

        private bool _showLearnerPlayArea;
        public bool ShowLearnerPlayArea
        {
            get => _showLearnerPlayArea;
            set => SetProperty(ref _showLearnerPlayArea, value);
        }

        private bool _enableLearnerPlayArea;
        public bool EnableLearnerPlayArea
        {
            get => _enableLearnerPlayArea;
            set => SetProperty(ref _enableLearnerPlayArea, value);
        }

        private bool _enableLearnerRecordButton;
        public bool EnableLearnerRecordButton
        {
            get => _enableLearnerRecordButton;
            set => SetProperty(ref _enableLearnerRecordButton, value);
        }

        private Feedback _learnerFeedback;
        public Feedback LearnerFeedback
        {
            get => _learnerFeedback;
            set => SetProperty(ref _learnerFeedback, value);
        }

        private bool _showEmployerPlayArea;
        public bool ShowEmployerPlayArea
        {
            get => _showEmployerPlayArea;
            set => SetProperty(ref _showEmployerPlayArea, value);
        }

        private bool _enableEmployerPlayArea;
        public bool EnableEmployerPlayArea
        {
            get => _enableEmployerPlayArea;
            set => SetProperty(ref _enableEmployerPlayArea, value);
        }

        private bool _enableEmployerRecordButton;
        public bool EnableEmployerRecordButton
        {
            get => _enableEmployerRecordButton;
            set => SetProperty(ref _enableEmployerRecordButton, value);
        }

        private Feedback _employerFeedback;
        public Feedback EmployerFeedback
        {
            get => _employerFeedback;
            set => SetProperty(ref _employerFeedback, value);
        }

        /// <summary>
        /// A play handler sets only its own role's flag. MediaElement_PropertyChanged sets all
        /// three together, because the three roles share a single player.
        /// </summary>
        private bool _playingAssessorFeedback;
        public bool PlayingAssessorFeedback
        {
            get => _playingAssessorFeedback;
            set => SetProperty(ref _playingAssessorFeedback, value);
        }

        private bool _playingLearnerFeedback;
        public bool PlayingLearnerFeedback
        {
            get => _playingLearnerFeedback;
            set => SetProperty(ref _playingLearnerFeedback, value);
        }

        private bool _playingEmployerFeedback;
        public bool PlayingEmployerFeedback
        {
            get => _playingEmployerFeedback;
            set => SetProperty(ref _playingEmployerFeedback, value);
        }

        /// <summary>
        /// Until OnAppearing runs, every role is marked active with its panel hidden and nothing
        /// playing.
        /// </summary>
        public PlanFeedbackViewModel() : base()
        {
            Title = "Assessment Plan Feedback";
            PlayingAssessorFeedback = false;
            PlayingLearnerFeedback = false;
            PlayingEmployerFeedback = false;

            AssessorFeedbackActive = true;
            LearnerFeedbackActive = true;
            EmployerFeedbackActive = true;
            ShowAssessorFeedback = false;
            ShowLearnerFeedback = false;
            ShowEmployerFeedback = false;
        }

        ~PlanFeedbackViewModel() { }

        /// <summary>
        /// Three conditions must hold before a recording is started: the feedback exists, it has no
        /// evidence yet, and the record button is enabled. With the flags as UpdatePanelAndButtons
        /// leaves them, the last condition is false.
        /// </summary>
        private void OnAssessorRecordFeedbackButtonCommand(object obj)
        {
            if (AssessorFeedback != null)
            {
                if (AssessorFeedback.Evidence == null)
                {
                    if (EnableAssessorRecordButton)
                    {
                        OnRecordAudioButtonCommand();
                    }
                }

            }
        }

        private void OnLearnerRecordFeedbackButtonCommand(object obj)
        {
            if (LearnerFeedback != null)
            {
                if (LearnerFeedback.Evidence == null)
                {
                    if (EnableLearnerRecordButton)
                    {
                        OnRecordAudioButtonCommand();
                    }
                }

            }
        }

        private void OnEmployerRecordFeedbackButtonCommand(object obj)
        {
            if (EmployerFeedback != null)
            {
                if (EmployerFeedback.Evidence == null)
                {
                    if (EnableEmployerRecordButton)
                    {
                        OnRecordAudioButtonCommand();
                    }
                }

            }
        }

        /// <summary>
        /// Plays the stored recording. A tap made while the player is already playing does nothing,
        /// so playback is never restarted midway. The file path joins the documents folder,
        /// evidence.Path and evidence.FileName; for example "/docs", "audio" and "a.m4a" give
        /// "/docs/audio/a.m4a". If that file is not on disk, nothing happens and no message is
        /// shown.
        /// </summary>
        private void OnAssessorPlayFeedbackButtonCommand()
        {
            if (AssessorFeedback != null)
            {
                if (AssessorFeedback.Evidence != null)
                {
                    if (MediaElement == null)
                    {
                        MediaElement = new MediaElement();
                        MediaElement.ShowsPlaybackControls = true;
                    }

                    if (MediaElement != null)
                    {
                        if (MediaElement.CurrentState != MediaElementState.Playing)
                        {
                            Evidence evidence = AssessorFeedback.Evidence;

                            var myDocsFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                            string filePath = System.IO.Path.Combine(myDocsFolder, evidence.Path, evidence.FileName);
                            if (System.IO.File.Exists(filePath))
                            {


                                // The path string is assigned directly as the player's source, and
                                // playback then starts.
                                MediaElement.Source = filePath;
                                MediaElement.Play();
                                PlayingAssessorFeedback = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as the assessor play handler, using the learner's evidence and the learner's
        /// Playing flag.
        /// </summary>
        private void OnLearnerPlayFeedbackButtonCommand()
        {
            if (LearnerFeedback != null)
            {
                if (LearnerFeedback.Evidence != null)
                {
                    if (MediaElement == null)
                    {
                        MediaElement = new MediaElement();
                        MediaElement.ShowsPlaybackControls = true;
                    }

                    if (MediaElement != null)
                    {
                        if (MediaElement.CurrentState != MediaElementState.Playing)
                        {
                            Evidence evidence = LearnerFeedback.Evidence;

                            var myDocsFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                            string filePath = System.IO.Path.Combine(myDocsFolder, evidence.Path, evidence.FileName);
                            if (System.IO.File.Exists(filePath))
                            {


                                MediaElement.Source = filePath;
                                MediaElement.Play();
                                PlayingLearnerFeedback = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as the assessor play handler, using the employer's evidence and the
        /// employer's Playing flag.
        /// </summary>
        private void OnEmployerPlayFeedbackButtonCommand()
        {
            if (EmployerFeedback != null)
            {
                if (EmployerFeedback.Evidence != null)
                {
                    if (MediaElement == null)
                    {
                        MediaElement = new MediaElement();
                        MediaElement.ShowsPlaybackControls = true;
                    }

                    if (MediaElement != null)
                    {
                        if (MediaElement.CurrentState != MediaElementState.Playing)
                        {
                            Evidence evidence = EmployerFeedback.Evidence;

                            var myDocsFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                            string filePath = System.IO.Path.Combine(myDocsFolder, evidence.Path, evidence.FileName);
                            if (System.IO.File.Exists(filePath))
                            {


                                MediaElement.Source = filePath;
                                MediaElement.Play();
                                PlayingEmployerFeedback = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the delete confirmation only when a recording is attached. Because the handler is
        /// async void, the command returns before the alert is answered.
        /// </summary>
        private async void OnAssessorTrashFeedbackButtonCommand()
        {
            if (AssessorFeedback != null)
            {
                if (AssessorFeedback.Evidence != null)
                {
                    await ShowTrashAlert(AssessorFeedback.Evidence, RoleType.Assessor);
                }
            }
        }

        /// <summary>
        /// Learner counterpart of the assessor trash handler. It passes RoleType.Learner, so
        /// ShowTrashAlert clears the learner's feedback.
        /// </summary>
        private async void OnLearnerTrashFeedbackButtonCommand()
        {
            if (LearnerFeedback != null)
            {
                if (LearnerFeedback.Evidence != null)
                {
                    await ShowTrashAlert(LearnerFeedback.Evidence, RoleType.Learner);
                }
            }
        }

        private void OnEmployerTrashFeedbackButtonCommand()
        {
        }

        private void OnRecordAudioButtonCommand()
        {
        }

        /// <summary>
        /// Flips only the visibility of the panel. OnAppearing and UpdatePanelAndButtons can later
        /// set it again without regard to this toggle.
        /// </summary>
        private void OnAssessorShowButtonCommand(object obj)
        {
            ShowAssessorFeedback = !ShowAssessorFeedback;
        }

        private void OnLearnerShowButtonCommand(object obj)
        {
            ShowLearnerFeedback = !ShowLearnerFeedback;
        }

        private void OnEmployerShowButtonCommand(object obj)
        {
            ShowEmployerFeedback = !ShowEmployerFeedback;
        }

        /// <summary>
        /// Navigation runs without waiting for the current view model to save anything. Edits reach
        /// the plan only through MapUIBackToFeedback.
        /// </summary>
        private async void OnBackButton(object obj)
        {
            await _navigationService.GoBackAsync();
        }

        private async void OnNextButton(object obj)
        {
            // Passes this view model to the signature page as its navigation parameter.
            await _navigationService.NavigateToAsync<PlanSignatureViewModel>(this);
        }
        /// <summary>
        /// While views are being popped back to this page, the reload is skipped, so the plan and
        /// panel state already in memory stay as they are.
        /// </summary>
        public void OnAppearing()
        {
            if (!_appStateHolder.PoppingViews)
            {
                Setup = false;

                Plan = _planUtilService.LoadPlan();

                // Counts the plan steps in use. Four of the flags are fixed true, so the total
                // here is 5 when custom forms are available for the plan and 4 when they are not.
                int overallCount = 0;

                bool doAchievement = true;
                overallCount += doAchievement ? 1 : 0;

                bool doReview = true;
                overallCount += doReview ? 1 : 0;

                bool doCusForms = _customFormDataService.CDFAvailableForPlans(Plan);
                overallCount += doCusForms ? 1 : 0;

                bool doFeedback = true;
                overallCount += doFeedback ? 1 : 0;

                bool doSignatures = true;
                overallCount += doSignatures ? 1 : 0;

                // Picks the circle image that matches the count, for example 4 gives four_circle.
                // Any count above 5 falls through to six_circle.
                if (overallCount == 1)
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.one_circle.svg");
                }
                else if (overallCount == 2)
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.two_circle.svg");
                }
                else if (overallCount == 3)
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.three_circle.svg");
                }
                else if (overallCount == 4)
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.four_circle.svg");
                }
                else if (overallCount == 5)
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.five_circle.svg");
                }
                else
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.six_circle.svg");
                }

                // One is added after the image has been chosen, so the "of" text is one more than
                // the count used for the image: 4 gives "of 5", and 5 gives "of 6".
                bool pass = true;
                overallCount += pass ? 1 : 0;

                CircleOutOfValue = String.Format("of {0}", overallCount);

                ShowAssessorFeedback = false;
                ShowLearnerFeedback = false;
                ShowEmployerFeedback = false;

                // Enabled is set first and the panels are updated after it. UpdatePanelAndButtons
                // also reloads the editors from the Feedback text.
                Enabled = _planUtilService.CanEditPlan(Plan);
                UpdatePanelAndButtons();

                Setup = true;
            }
        }

        /// <summary>
        /// Playback is stopped only when the page is really leaving, not when views are being
        /// popped back onto it.
        /// </summary>
        public void OnDisappearing()
        {
            if (!_appStateHolder.PoppingViews)
            {
                StopAnyPlayback();
            }
        }

        /// <summary>
        /// Switches the visible panel from assessor to learner when the plan involves a learner. It
        /// does not change any Enable flag.
        /// </summary>
        public void CheckIfLearnerFeedback()
        {
            if (_planUtilService.PlanWithLearner(Plan))
            {
                ShowAssessorFeedback = false;
                ShowLearnerFeedback = true;
            }
        }

        /// <summary>
        /// The editor HTML is read first, the list is rebuilt next, and the plan is saved last.
        /// Because the method is async void, a caller continues before the save has happened.
        /// </summary>
        public async void MapUIBackToFeedback()
        {
            if (Plan != null)
            {
                // Read content from the RadRichTextEditor control.
                if (AssessorFeedback != null && AssessorFeedbackRichTextEditor != null)
                {
                    AssessorFeedback.Text = await AssessorFeedbackRichTextEditor.GetHtmlAsync();
                }

                if (LearnerFeedback != null && LearnerFeedbackRichTextEditor != null)
                {
                    LearnerFeedback.Text = await LearnerFeedbackRichTextEditor.GetHtmlAsync();
                }

                // The list is rebuilt from the other existing entries, employer feedback
                // included, followed by the assessor and learner feedback.
                Plan.Feedbacks = FeedbackNotLoadedHere(Plan.Feedbacks, AssessorFeedback, LearnerFeedback);
                // A feedback is added back only when its text differs from the exact string
                // "<p></p>". For example, "<p></p>" is left out while "<p>Good</p>" is kept. A
                // null text compares as different, so it is kept.
                if (AssessorFeedback != null)
                {
                    if (String.Compare("<p></p>", AssessorFeedback.Text) != 0)
                    {
                        Plan.Feedbacks.Add(AssessorFeedback);
                    }

                }

                if (LearnerFeedback != null)
                {
                    if (String.Compare("<p></p>", LearnerFeedback.Text) != 0)
                    {
                        Plan.Feedbacks.Add(LearnerFeedback);
                    }

                }
                _planUtilService.SavePlan(Plan);
            }
        }

        /// <summary>
        /// Sets the panels by two tests: whether the assessor is logged in, and the plan's
        /// signature state. The assessor path has three cases: assessor not yet signed; assessor
        /// signed and the plan can be passed around; assessor signed and it cannot. The other path
        /// depends on whether the learner has signed. The method then loads the editors and turns
        /// off every play area and record button.
        /// </summary>
        public override void UpdatePanelAndButtons()
        {
            if (Plan != null)
            {
                Feedback feedback;
                // Item1 controls whether the edit/unlock button is shown, and Item2 is its label.
                // Editing counts as allowed only while that button is hidden.
                Tuple<bool, string> showUnlockOrEdit = _planUtilService.CanShowUnlockOrEdit(Plan);
                ShowEditUnlockButton = showUnlockOrEdit.Item1;
                EditUnlockText = showUnlockOrEdit.Item2;
                bool allowedToEdit = !ShowEditUnlockButton;

                if (_appStateHolder.IsAssessorLoggedIn())
                {
                    bool showEmployer = _planUtilService.CanShowEmployer(Plan);

                    AssessorFeedbackActive = true;
                    LearnerFeedbackActive = true;
                    EmployerFeedbackActive = showEmployer;

                    // While the assessor has not signed, only the assessor panel is shown. It can
                    // be edited when allowedToEdit is true.
                    if (Plan.AssessorSignature == null)
                    {
                        //can still fill in details for second person
                        ShowAssessorFeedback = true;
                        EnableAssessorFeedback = allowedToEdit;

                        ShowLearnerFeedback = false;
                        EnableLearnerFeedback = false;
                        EnableLearnerRecordButton = false;

                        ShowEmployerFeedback = false;
                        InvertShowEmployerFeedback = false;
                        EnableEmployerFeedback = false;
                        EnableEmployerRecordButton = false;

                        feedback = _planUtilService.FindFeedbackForUser(Plan, Plan.AssessorID);
                        if (feedback == null)
                        {
                            // The new blank feedback is not added to Plan.Feedbacks here.
                            // MapUIBackToFeedback adds it when the plan is saved, provided its
                            // text is not the empty paragraph.
                            AssessorFeedback = _planUtilService.CreateBlankFeedback(Plan.MobileID, Plan.AssessorID, Plan.LearnerID, "Plan Feedback", "");
                        }
                        else
                        {
                            AssessorFeedback = feedback;
                        }

                        // The play area is hidden when there is no recording. The reset at the end
                        // of this method hides it in every case anyway.
                        if (AssessorFeedback.FeedbackEvidence == null)
                        {
                            ShowAssessorPlayArea = false;
                            EnableAssessorPlayArea = false;
                        }
                    }
                    else
                    {
                        //can view first person only!
                        AssessorFeedback = _planUtilService.FindFeedbackForUser(Plan, Plan.AssessorID);

                        // Once the assessor has signed, CanPassAround decides whether a learner
                        // can fill in feedback on this device in the same session.
                        if (_planUtilService.CanPassAround(Plan))
                        {
                            // The assessor's panel becomes read-only and the learner's panel
                            // becomes editable until the learner signs.
                            if (Plan.LearnerSignature == null)
                            {
                                //can still fill in details for second person
                                ShowAssessorFeedback = true;
                                EnableAssessorFeedback = false;

                                ShowLearnerFeedback = true;
                                EnableLearnerFeedback = true;
                                EnableLearnerRecordButton = false;

                                ShowEmployerFeedback = false;
                                InvertShowEmployerFeedback = !ShowEmployerFeedback && showEmployer; //lock
                                ShowEmployerPlayArea = false;
                                EnableEmployerFeedback = false;
                                EnableEmployerRecordButton = false;

                                EnableLearnerPlayArea = false;

                                feedback = _planUtilService.FindFeedbackForUser(Plan, Plan.LearnerID);
                                if (feedback == null)
                                {
                                    LearnerFeedback = _planUtilService.CreateBlankFeedback(Plan.MobileID, Plan.LearnerID, Plan.AssessorID, "Plan Feedback", "");
                                    // Unlike the assessor case, the blank learner feedback is
                                    // added to Plan.Feedbacks straight away.
                                    Plan.Feedbacks.Add(LearnerFeedback);
                                }
                                else
                                {
                                    LearnerFeedback = feedback;
                                }

                                if (LearnerFeedback.FeedbackEvidence == null)
                                {
                                    ShowLearnerPlayArea = false;
                                    EnableLearnerPlayArea = false;
                                }
                            }
                            else
                            {
                                //can view both only
                                ShowAssessorFeedback = true;

                                // When both have signed, only visibility is set. The Enable flags
                                // keep whatever values earlier calls left on this instance.
                                ShowLearnerFeedback = true;
                                LearnerFeedback = _planUtilService.FindFeedbackForUser(Plan, Plan.LearnerID);
                            }
                        }
                        else
                        {
                            // Without pass-around, both panels are shown read-only and the
                            // employer panel is hidden.
                            LearnerFeedback = _planUtilService.FindFeedbackForUser(Plan, Plan.LearnerID);

                            //can view first person only!
                            ShowAssessorFeedback = true;
                            EnableAssessorFeedback = false;
                            EnableLearnerPlayArea = false;
                            EnableAssessorRecordButton = false;

                            ShowLearnerFeedback = true;
                            EnableLearnerFeedback = false;
                            EnableLearnerRecordButton = false;

                            ShowEmployerFeedback = false;
                            InvertShowEmployerFeedback = !ShowEmployerFeedback && showEmployer; //lock
                            ShowEmployerPlayArea = false;
                            EnableEmployerFeedback = false;
                            EnableEmployerRecordButton = false;

                        }
                    }
                }
                else
                {
                    // Non-assessor path: the assessor's feedback is shown for reading. The learner
                    // panel stays open until the learner has signed, which needs both no signature
                    // and no signed-on date.
                    AssessorFeedback = _planUtilService.FindFeedbackForUser(Plan, Plan.AssessorID);
                    AssessorFeedbackActive = true;
                    ShowAssessorFeedback = true;
                    EnableAssessorRecordButton = false;

                    if (Plan.LearnerSignature == null && !Plan.LearnerSignedOn.HasValue)//assessor cant sign off
                    {
                        ShowLearnerFeedback = true;
                        EnableLearnerFeedback = allowedToEdit;

                        feedback = _planUtilService.FindFeedbackForUser(Plan, Plan.LearnerID);
                        if (feedback == null)
                        {
                            // As in the assessor branch, the blank feedback joins Plan.Feedbacks
                            // only when MapUIBackToFeedback saves the plan.
                            LearnerFeedback = _planUtilService.CreateBlankFeedback(Plan.MobileID, Plan.LearnerID, Plan.AssessorID, "Plan Feedback", "");
                        }
                        else
                        {
                            LearnerFeedback = feedback;
                        }

                        if (LearnerFeedback.FeedbackEvidence == null)
                        {
                            ShowLearnerPlayArea = false;
                            EnableLearnerPlayArea = false;
                        }
                    }
                    else
                    {
                        // Once the learner has signed, the learner panel is hidden and marked
                        // inactive, and LearnerFeedback keeps any earlier value.
                        LearnerFeedbackActive = false;
                        EnableLearnerFeedback = false;
                        ShowLearnerFeedback = false;
                        ShowLearnerPlayArea = false;
                        EnableLearnerRecordButton = false;
                    }

                    // In the non-assessor path the employer panel is always switched off.
                    EmployerFeedbackActive = false;
                    ShowEmployerFeedback = false;
                    InvertShowEmployerFeedback = false; //lock
                }

                if (AssessorFeedback != null)
                {
                    // The stored HTML is loaded into the editor as a string source, replacing
                    // whatever the editor held before.
                    AssessorFeedbackRichTextEditor.Source = Telerik.XamarinForms.RichTextEditor.RichTextSource.FromString(AssessorFeedback.Text);
                }

                if (LearnerFeedback != null)
                {
                    LearnerFeedbackRichTextEditor.Source = Telerik.XamarinForms.RichTextEditor.RichTextSource.FromString(LearnerFeedback.Text);
                }

                //always false cant record from here (currently)
                EnableAssessorPlayArea = false;
                // This reset runs last, so no play area or record button is left enabled or shown,
                // whichever branch ran above.
                EnableAssessorRecordButton = false;

                EnableLearnerPlayArea = false;
                EnableLearnerRecordButton = false;

                EnableEmployerPlayArea = false;
                EnableEmployerRecordButton = false;

                ShowAssessorPlayArea = false;
                ShowLearnerPlayArea = false;
                ShowEmployerPlayArea = false;
            }
        }

        /// <summary>
        /// Stops the player only while it is playing. A paused or stopped player is left as it is.
        /// </summary>
        private void StopAnyPlayback()
        {
            if (MediaElement != null)
            {
                if (MediaElement.CurrentState == MediaElementState.Playing)
                {
                    MediaElement.Stop();
                }
            }
        }

        /// <summary>
        /// Copies the shared player's state into all three Playing flags on every property change.
        /// They become true only while the player is playing, and false otherwise, including when
        /// there is no player.
        /// </summary>
        public void MediaElement_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (MediaElement != null && MediaElement.CurrentState == MediaElementState.Playing)
            {
                PlayingAssessorFeedback = true;
                PlayingLearnerFeedback = true;
                PlayingEmployerFeedback = true;
            }
            else
            {
                PlayingAssessorFeedback = false;
                PlayingLearnerFeedback = false;
                PlayingEmployerFeedback = false;
            }
        }

        /// <summary>
        /// Playback is stopped first, so the recording is not playing while its file is deleted. If
        /// the user cancels, nothing changes.
        /// </summary>
        private async System.Threading.Tasks.Task ShowTrashAlert(Evidence evidence, RoleType userDeletingRole)
        {
            StopAnyPlayback();
            // The call returns true when "Delete" is chosen and false when "Cancel" is chosen.
            bool result = await MainPage.DisplayAlert("Deleting", "Are you sure you want to delete this feedback recording from this device", "Delete", "Cancel");
            if (result)
            {
                //delete from disk
                _evidenceDataService.Trash(evidence);

                // Administrator is treated the same as assessor. The evidence fields are cleared
                // on the Feedback object itself before the reference is dropped, so any other
                // reference to that object also sees no recording.
                if (userDeletingRole == RoleType.Assessor || userDeletingRole == RoleType.Administrator)
                {
                    AssessorFeedback.Evidence = null;
                    AssessorFeedback.FeedbackEvidence = null;
                    AssessorFeedback = null;
                }
                if (userDeletingRole == RoleType.Learner)
                {
                    LearnerFeedback.Evidence = null;
                    LearnerFeedback.FeedbackEvidence = null;
                    LearnerFeedback = null;
                }
                if (userDeletingRole == RoleType.Employer)
                {
                    EmployerFeedback.Evidence = null;
                    EmployerFeedback.FeedbackEvidence = null;
                    EmployerFeedback = null;
                }

                // Rebuilds the panels. Depending on the branch taken, the dropped feedback is
                // looked up again, replaced with a blank one, or left null.
                UpdatePanelAndButtons();
            }
        }
    }
}
