/*
 * Backs the screen where the assessor, learner and employer each write rich-text feedback on one
 * assessment and can attach one audio recording to it. UpdatePanelAndButtons reads the loaded
 * Assessment's signatures and the logged-in role. From these it picks or creates each role's
 * Feedback and decides which panels show, which can be edited, and which record and play buttons
 * are live. Recording first writes the editors' HTML into the assessment, saves it, and opens
 * AudioRecorderView as a modal page. That view model's message arrives at OnUpdateFeedbackLink,
 * which links the new Evidence to a role's feedback, reloads the assessment and refreshes the
 * panels. Leaving the page stops playback and saves the typed text, and one shared MediaElement
 * plays whichever recording is chosen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using System.Windows.Input;
using Ninject;
using JalraTo.Views;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using RichTextSource = Telerik.XamarinForms.RichTextEditor.RichTextSource;
using Telerik.XamarinForms.RichTextEditor;
using Xamarin.CommunityToolkit.Core;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    public class AssessmentFeedbackViewModel : AssessmentBaseViewModel
    {
        #region private variables

        /// <summary>
        /// The data services are resolved from App.Container when the instance is created, so the
        /// container must already be built before this view model is constructed.
        /// </summary>
        private readonly IUserDataService _userDataService = App.Container.Get<IUserDataService>();
        private readonly IEvidenceDataService _evidenceDataService = App.Container.Get<IEvidenceDataService>();
        private readonly IMethodDataService _methodDataService = App.Container.Get<IMethodDataService>();
        
        #endregion

        #region commands

        /// <summary>
        /// Each command property is expression-bodied, so every read builds a new Command around
        /// the same handler. Bindings see a different Command instance on every read.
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
        /// The play and trash commands wrap parameterless handlers, so any command parameter the
        /// view passes to them is ignored.
        /// </summary>
        public ICommand AssessorPlayFeedbackButtonCommand => new Command(OnAssessorPlayFeedbackButtonCommand);
        public ICommand LearnerPlayFeedbackButtonCommand => new Command(OnLearnerPlayFeedbackButtonCommand);
        public ICommand EmployerPlayFeedbackButtonCommand => new Command(OnEmployerPlayFeedbackButtonCommand);
        public ICommand AssessorTrashFeedbackButtonCommand => new Command(OnAssessorTrashFeedbackButtonCommand);
        public ICommand LearnerTrashFeedbackButtonCommand => new Command(OnLearnerTrashFeedbackButtonCommand);
        public ICommand EmployerTrashFeedbackButtonCommand => new Command(OnEmployerTrashFeedbackButtonCommand);
        
        #endregion

        #region public arguments
        
        /// <summary>
        /// The view assigns these editors. UpdatePanelAndButtons writes stored HTML into them, and
        /// MapUIBackToFeedbackAsync reads HTML back out of them, so they need to be set before
        /// either runs.
        /// </summary>
        public RadRichTextEditor AssessorFeedbackRichTextEditor { get; set; }
        public RadRichTextEditor LearnerFeedbackRichTextEditor { get; set; }
        public RadRichTextEditor EmployerFeedbackRichTextEditor { get; set; }
        
        private MediaSource _mediaSource;
        public MediaSource MediaSource
        {
            get { return _mediaSource; }
            set { SetProperty(ref _mediaSource, value); }
        }

        /// <summary>
        /// One player is shared by all three play handlers. If the view has not supplied one, a
        /// play handler creates it on first use with playback controls shown.
        /// </summary>
        private MediaElement _mediaElement;
        public MediaElement MediaElement
        {
            get { return _mediaElement; }
            set { SetProperty(ref _mediaElement, value); }
        }

        private Role _currentUser;
        public Role CurrentUser
        {
            get { return _currentUser; }
            set { SetProperty(ref _currentUser, value); }
        }

        /// <summary>
        /// Points at whichever role's feedback UpdatePanelAndButtons has made editable: the
        /// assessor's, the learner's or the employer's.
        /// </summary>
        private Feedback _feedback;
        public Feedback Feedback
        {
            get { return _feedback; }
            set { SetProperty(ref _feedback, value); }
        }
        
        /// <summary>
        /// For each role, the Active flag decides whether the panel is there at all, Show whether
        /// it is expanded, and Enable whether its text can be edited. Only the assessor and
        /// employer also have an Invert flag for the collapsed state.
        /// </summary>
        private bool _assessorFeedbackActive;
        public bool AssessorFeedbackActive
        {
            get { return _assessorFeedbackActive; }
            set { SetProperty(ref _assessorFeedbackActive, value); }
        }
        
        private bool _showAssessorFeedback;
        public bool ShowAssessorFeedback
        {
            get { return _showAssessorFeedback; }
            set { SetProperty(ref _showAssessorFeedback, value); }
        }
        
        /// <summary>
        /// Usually holds the opposite of ShowAssessorFeedback. UpdatePanelAndButtons sets both
        /// false when the logged-in user is not an assessor, so the assessor panel shows neither
        /// state.
        /// </summary>
        private bool _invertShowAssessorFeedback;
        public bool InvertShowAssessorFeedback
        {
            get { return _invertShowAssessorFeedback; }
            set { SetProperty(ref _invertShowAssessorFeedback, value); }
        }
        
        private bool _enableAssessorFeedback;
        public bool EnableAssessorFeedback
        {
            get { return _enableAssessorFeedback; }
            set { SetProperty(ref _enableAssessorFeedback, value); }
        }
        
        private bool _learnerFeedbackActive;
        public bool LearnerFeedbackActive
        {
            get { return _learnerFeedbackActive; }
            set { SetProperty(ref _learnerFeedbackActive, value); }
        }
        
        private bool _showLearnerFeedback;
        public bool ShowLearnerFeedback
        {
            get { return _showLearnerFeedback; }
            set { SetProperty(ref _showLearnerFeedback, value); }
        }
        
        private bool _enableLearnerFeedback;
        public bool EnableLearnerFeedback
        {
            get { return _enableLearnerFeedback; }
            set { SetProperty(ref _enableLearnerFeedback, value); }
        }
        

        private bool _employerFeedbackActive;
        public bool EmployerFeedbackActive
        {
            get { return _employerFeedbackActive; }
            set { SetProperty(ref _employerFeedbackActive, value); }
        }
        
        private bool _showEmployerFeedback;
        public bool ShowEmployerFeedback
        {
            get { return _showEmployerFeedback; }
            set { SetProperty(ref _showEmployerFeedback, value); }
        }
        
        /// <summary>
        /// Set to the negation of ShowEmployerFeedback ANDed with the employer visibility computed
        /// in UpdatePanelAndButtons. When the method has no employer, the collapsed employer header
        /// stays hidden as well.
        /// </summary>
        private bool _invertShowEmployerFeedback;
        public bool InvertShowEmployerFeedback
        {
            get { return _invertShowEmployerFeedback; }
            set { SetProperty(ref _invertShowEmployerFeedback, value); }
        }
        
        private bool _enableEmployerFeedback;
        public bool EnableEmployerFeedback
        {
            get { return _enableEmployerFeedback; }
            set { SetProperty(ref _enableEmployerFeedback, value); }
        }

        /// <summary>
        /// The play area shows when the feedback has a linked recording, that is when
        /// FeedbackEvidence.EvidenceMobileID is above 0. The matching Enable flag decides whether
        /// it can be used, so a read-only panel can show a disabled player.
        /// </summary>
        private bool _showAssessorPlayArea;
        public bool ShowAssessorPlayArea
        {
            get { return _showAssessorPlayArea; }
            set { SetProperty(ref _showAssessorPlayArea, value); }
        }

        private bool _enableAssessorPlayArea;
        public bool EnableAssessorPlayArea
        {
            get { return _enableAssessorPlayArea; }
            set { SetProperty(ref _enableAssessorPlayArea, value); }
        }

        /// <summary>
        /// Record buttons are enabled only on the panel currently being edited, and only while that
        /// feedback has no recording.
        /// </summary>
        private bool _enableAssessorRecordButton;

        public bool EnableAssessorRecordButton
        {
            get { return _enableAssessorRecordButton; }
            set { SetProperty(ref _enableAssessorRecordButton, value); }
        }

        /// <summary>
        /// The three role feedback objects are what the editors map to. MapUIBackToFeedbackAsync
        /// adds them back into Assessment.Feedbacks, and the record, play and trash handlers act on
        /// them.
        /// </summary>
        private Feedback _assessorFeedback;
        public Feedback AssessorFeedback
        {
            get { return _assessorFeedback; }
            set { SetProperty(ref _assessorFeedback, value); }
        }
        
        private bool _showLearnerPlayArea;
        public bool ShowLearnerPlayArea
        {
            get { return _showLearnerPlayArea; }
            set { SetProperty(ref _showLearnerPlayArea, value); }
        }
        
        private bool _enableLearnerPlayArea;
        public bool EnableLearnerPlayArea
        {
            get { return _enableLearnerPlayArea; }
            set { SetProperty(ref _enableLearnerPlayArea, value); }
        }
        
        private bool _enableLearnerRecordButton;

        public bool EnableLearnerRecordButton
        {
            get { return _enableLearnerRecordButton; }
            set { SetProperty(ref _enableLearnerRecordButton, value); }
        }

        private Feedback _learnerFeedback;
        public Feedback LearnerFeedback
        {
            get { return _learnerFeedback; }
            set { SetProperty(ref _learnerFeedback, value); }
        }
        
        private bool _showEmployerPlayArea;
        public bool ShowEmployerPlayArea
        {
            get { return _showEmployerPlayArea; }
            set { SetProperty(ref _showEmployerPlayArea, value); }
        }
        
        private bool _enableEmployerPlayArea;
        public bool EnableEmployerPlayArea
        {
            get { return _enableEmployerPlayArea; }
            set { SetProperty(ref _enableEmployerPlayArea, value); }
        }
        
        private bool _enableEmployerRecordButton;

        public bool EnableEmployerRecordButton
        {
            get { return _enableEmployerRecordButton; }
            set { SetProperty(ref _enableEmployerRecordButton, value); }
        }
        
        private Feedback _employerFeedback;

        public Feedback EmployerFeedback
        {
            get { return _employerFeedback; }
            set { SetProperty(ref _employerFeedback, value); }
        }
        
        /// <summary>
        /// Each play handler sets its own flag after starting playback.
        /// MediaElement_PropertyChanged then sets all three together from the single player's
        /// state.
        /// </summary>
        private bool _playingAssessorFeedback;
        public bool PlayingAssessorFeedback
        {
            get { return _playingAssessorFeedback; }
            set { SetProperty(ref _playingAssessorFeedback, value); }
        }
        
        private bool _playingLearnerFeedback;
        public bool PlayingLearnerFeedback
        {
            get { return _playingLearnerFeedback; }
            set { SetProperty(ref _playingLearnerFeedback, value); }
        }  
        
        private bool _playingEmployerFeedback;
        public bool PlayingEmployerFeedback
        {
            get { return _playingEmployerFeedback; }
            set { SetProperty(ref _playingEmployerFeedback, value); }
        }
        
        #endregion

        #region constructor amd destructor

        /// <summary>
        /// Starts with every panel present and collapsed and nothing playing. UpdatePanelAndButtons
        /// later sets the real state when the page appears.
        /// </summary>
        public AssessmentFeedbackViewModel()
        {
            Title = "Assessment Feedback";

            PlayingAssessorFeedback = false;
            PlayingLearnerFeedback = false;
            PlayingEmployerFeedback = false;
            AssessorFeedbackActive = true;
            LearnerFeedbackActive = true;
            EmployerFeedbackActive = true;
            ShowAssessorFeedback = false;
            ShowLearnerFeedback = false;
            ShowEmployerFeedback = false;
            
            // The message name and the sender and argument types must match what
            // AudioRecorderViewModel sends, or the finished recording never reaches
            // OnUpdateFeedbackLink.
            MessagingCenter.Subscribe<AudioRecorderViewModel, Evidence>(this, "UpdateAssessmentFeedbackAttachmentLinkMessage", OnUpdateFeedbackLink);
        }

        /// <summary>
        /// Unsubscribing happens only when the garbage collector finalizes this instance. Until
        /// then the recording message is still routed to this handler.
        /// </summary>
        ~AssessmentFeedbackViewModel()
        {
            MessagingCenter.Unsubscribe<AudioRecorderViewModel, Evidence>(this, "UpdateAssessmentFeedbackAttachmentLinkMessage");
        }

        #endregion

        #region event handlers

        /// <summary>
        /// Links a finished recording to one role's feedback. With an assessor logged in, roles are
        /// checked in the order assessor, learner, employer, and the first with no signature and a
        /// nonzero ID gets the link. For example, if the assessor has signed and the learner has
        /// not, the learner's feedback is linked. With anyone else logged in, only the learner's
        /// feedback can receive it.
        /// </summary>
        private void OnUpdateFeedbackLink(AudioRecorderViewModel sender, Evidence evidence)
        {
            if (Assessment != null)
            {
                if (_appStateHolder.IsAssessorLoggedIn())
                {
                    // Find/Create Assessor's feedback and link the audio recording made to it
                    if (Assessment.AssessorSignature == null && Assessment.AssessorID != 0)
                    {
                        // Uses the feedback already stored on the assessment for this user. If
                        // there is none, a blank one is built locally with an empty subject and
                        // assigned to the property so the panel binds to it.
                        var af = _assessmentUtilService.FindFeedbackForUser(Assessment, Assessment.AssessorID);
                        if (af == null)
                        {
                            af = CreateBlankFeedback(Assessment.AssessorID, Assessment.LearnerID, "");
                            AssessorFeedback = af;
                        }

                        // The link is stored by the assessment's MobileID, the feedback and the
                        // evidence's MobileID. Afterwards the record button for this role stays
                        // off while a recording exists, and the other two roles' record buttons
                        // are turned off.
                        _assessmentDataService.InsertAssessmentFeedback(Assessment.MobileID, af, evidence.MobileID);

                        EnableAssessorRecordButton = evidence == null;
                        EnableLearnerRecordButton = false;
                        EnableEmployerRecordButton = false;
                    }
                    // Find/Create Learner's feedback and link the audio recording made to it
                    else if (Assessment.LearnerSignature == null && Assessment.LearnerID != 0)
                    {
                        var lf = _assessmentUtilService.FindFeedbackForUser(Assessment, Assessment.LearnerID);
                        if (lf == null)
                        {
                            lf = CreateBlankFeedback(Assessment.LearnerID, Assessment.AssessorID, "");
                            LearnerFeedback = lf;
                        }

                        _assessmentDataService.InsertAssessmentFeedback(Assessment.MobileID, lf, evidence.MobileID);
                        
                        EnableLearnerRecordButton = evidence == null;
                        EnableAssessorRecordButton = false;
                        EnableEmployerRecordButton = false;
                    }
                    // Find/Create Employers feedback and link the audio recording made to it
                    else if (Assessment.EmployerSignature == null && Assessment.EmployerID != 0)
                    {
                        var ef = _assessmentUtilService.FindFeedbackForUser(Assessment, Assessment.EmployerID);
                        if (ef == null)
                        {
                            ef = CreateBlankFeedback(Assessment.EmployerID, Assessment.LearnerID, "");
                            EmployerFeedback = ef;
                        }

                        _assessmentDataService.InsertAssessmentFeedback(Assessment.MobileID, ef, evidence.MobileID);
                        
                        EnableEmployerRecordButton = evidence == null;
                        EnableAssessorRecordButton = false;
                        EnableLearnerRecordButton = false;
                    }
                }
                else
                {
                    // Find/Create Learner's feedback and link the audio recording made to it
                    if (Assessment.LearnerSignature == null && Assessment.LearnerID != 0)
                    {
                        var lf = _assessmentUtilService.FindFeedbackForUser(Assessment, Assessment.LearnerID);
                        if (lf == null)
                        {
                            lf = CreateBlankFeedback(Assessment.LearnerID, Assessment.AssessorID, "");
                            LearnerFeedback = lf;
                        }

                        _assessmentDataService.InsertAssessmentFeedback(Assessment.MobileID, lf, evidence.MobileID);
                        
                        EnableLearnerRecordButton = evidence == null;
                        EnableAssessorRecordButton = false;
                        EnableEmployerRecordButton = false;
                    }
                }

                // The assessment is reloaded so the stored link is part of it.
                // UpdatePanelAndButtons then re-finds each feedback from the reloaded data and
                // switches the play area on in place of the record button.
                Assessment = _assessmentUtilService.LoadAssessment();
                UpdatePanelAndButtons();
            }
        }
        
        // Record audio feedback buttons -------------------------------------------------------------------------
        
        private void OnAssessorRecordFeedbackButtonCommand(object obj)
        {
            // A recording can be started only when this feedback exists, has no Evidence yet and
            // its record button is enabled. This keeps one recording per feedback, so an existing
            // one must be trashed before recording again.
            if (AssessorFeedback != null && AssessorFeedback.Evidence == null && EnableAssessorRecordButton)
            {
                // All three record buttons call the same routine. Which feedback receives the
                // recording is decided later in OnUpdateFeedbackLink from the signatures, not from
                // the button that was pressed.
                OnRecordAudioButtonCommand();
            }
        }

        private void OnLearnerRecordFeedbackButtonCommand(object obj)
        {
            if (LearnerFeedback != null && LearnerFeedback.Evidence == null && EnableLearnerRecordButton)
            {
                OnRecordAudioButtonCommand();
            }
        }

        private void OnEmployerRecordFeedbackButtonCommand(object obj)
        {
            if (EmployerFeedback != null && EmployerFeedback.Evidence == null && EnableEmployerRecordButton)
            {
                OnRecordAudioButtonCommand();
            }
        }
        
        // Play audio feedback buttons ---------------------------------------------------------------------------
        
        private void OnAssessorPlayFeedbackButtonCommand()
        {
            // Plays the assessor's linked recording from the device's documents folder. For
            // example, Evidence.Path "Audio" and FileName "a.m4a" combine to the documents folder,
            // then Audio, then a.m4a.
            if (AssessorFeedback != null && AssessorFeedback.Evidence != null)
            {
                if (MediaElement == null)
                {
                    MediaElement = new MediaElement();
                    MediaElement.ShowsPlaybackControls = true;
                }

                // A tap while the player is already playing is ignored rather than restarting or
                // switching the recording.
                if (MediaElement != null && MediaElement.CurrentState != MediaElementState.Playing)
                {
                    var evidence = AssessorFeedback.Evidence;
                    var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                        evidence.Path, evidence.FileName);
                    // If the file is not on the device, nothing plays and the playing flag is left
                    // unchanged.
                    if (File.Exists(path))
                    {
                        MediaElement.Source = path;
                        MediaElement.Play();
                        PlayingAssessorFeedback = true;
                    }
                }
            }
        }
        
        /// <summary>
        /// Same steps as the assessor play handler, but for the learner's recording and
        /// PlayingLearnerFeedback.
        /// </summary>
        private void OnLearnerPlayFeedbackButtonCommand()
        {
            if (LearnerFeedback != null && LearnerFeedback.Evidence != null)
            {
                if (MediaElement == null)
                {
                    MediaElement = new MediaElement();
                    MediaElement.ShowsPlaybackControls = true;
                }

                if (MediaElement != null && MediaElement.CurrentState != MediaElementState.Playing)
                {
                    var evidence = LearnerFeedback.Evidence;
                    var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                        evidence.Path, evidence.FileName);
                    if (File.Exists(path))
                    {
                        MediaElement.Source = path;
                        MediaElement.Play();
                        PlayingLearnerFeedback = true;
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as the assessor play handler, but for the employer's recording and
        /// PlayingEmployerFeedback.
        /// </summary>
        private void OnEmployerPlayFeedbackButtonCommand()
        {
            if (EmployerFeedback != null && EmployerFeedback.Evidence != null)
            {
                if (MediaElement == null)
                {
                    MediaElement = new MediaElement();
                    MediaElement.ShowsPlaybackControls = true;
                }

                if (MediaElement != null && MediaElement.CurrentState != MediaElementState.Playing)
                {
                    var evidence = EmployerFeedback.Evidence;
                    var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                        evidence.Path, evidence.FileName);
                    if (File.Exists(path))
                    {
                        MediaElement.Source = path;
                        MediaElement.Play();
                        PlayingEmployerFeedback = true;
                    }
                }
            }
        }
        
        // Trash audio feedback buttons --------------------------------------------------------------------------
        
        private async void OnAssessorTrashFeedbackButtonCommand()
        {
            // Asks for confirmation before deleting the assessor's recording. Nothing happens if
            // there is no recording.
            if (AssessorFeedback != null && AssessorFeedback.Evidence != null)
            {
                await ShowTrashAlert(AssessorFeedback.Evidence, RoleType.Assessor);
            }
        }
        
        private async void OnLearnerTrashFeedbackButtonCommand()
        {
            if (LearnerFeedback != null && LearnerFeedback.Evidence != null)
            {
                await ShowTrashAlert(LearnerFeedback.Evidence, RoleType.Learner);
            }
        }
        
        private async void OnEmployerTrashFeedbackButtonCommand()
        {
            if (EmployerFeedback != null && EmployerFeedback.Evidence != null)
            {
                // The employer is passed as RoleType.Manager, which is the value ShowTrashAlert
                // checks to clear EmployerFeedback.
                await ShowTrashAlert(EmployerFeedback.Evidence, RoleType.Manager);
            }
        }
        
        // Record audio feedback command -------------------------------------------------------------------------
        
        private async void OnRecordAudioButtonCommand()
        {
            // The typed text is written into the assessment and saved before the recorder opens.
            // OnUpdateFeedbackLink later replaces Assessment with a freshly loaded copy, and the
            // save keeps that reload from dropping unsaved typing.
            await MapUIBackToFeedbackAsync();

            // The assessment returned by SaveAssessment replaces the current one.
            Assessment = _assessmentUtilService.SaveAssessment(Assessment);
            
            var audioRecordView = new AudioRecorderView();
            // The recorder's view model is reached through the new view's BindingContext.
            // FromEvidenceViewActive is set to AssessmentFeedbackAttachment before the page is
            // pushed.
            var audioRecordViewModel = (AudioRecorderViewModel)audioRecordView.BindingContext;
            audioRecordViewModel.FromEvidenceViewActive = EvidenceViewActive.AssessmentFeedbackAttachment;

            // The recorder is pushed as a modal page on MainPage's navigation, not through
            // _navigationService.
            await MainPage.Navigation.PushModalAsync(audioRecordView);
        }
        
        // Show buttons ------------------------------------------------------------------------------------------
        
        private void OnAssessorShowButtonCommand(object obj)
        {
            // Toggles the assessor panel open or closed and keeps the inverse flag in step. The
            // learner panel has no inverse flag, and the employer panel below toggles the same
            // way.
            ShowAssessorFeedback = !ShowAssessorFeedback;
            InvertShowAssessorFeedback = !ShowAssessorFeedback;
        }
        
        private void OnLearnerShowButtonCommand(object obj)
        {
            ShowLearnerFeedback = !ShowLearnerFeedback;
        }
        
        private void OnEmployerShowButtonCommand(object obj)
        {
            ShowEmployerFeedback = !ShowEmployerFeedback;
            InvertShowEmployerFeedback = !ShowEmployerFeedback;
        }

        // back and forward buttons command ----------------------------------------------------------------------

        private async void OnBackButton(object obj)
        {
            // Goes back through the navigation service. Saving happens in OnDisappearing when the
            // page leaves.
            await _navigationService.GoBackAsync();
        }

        private async void OnNextButton(object obj)
        {
            // Moves on to the signature details screen and passes this view model as the
            // navigation parameter.
            await _navigationService.NavigateToAsync<AssessmentSignatureDetailsViewModel>(this);
        }
        
        #endregion
        
        #region public interface arguments and commands

        /// <summary>
        /// When views are only being popped, the current panel state is kept. Otherwise all panels
        /// are collapsed, the assessment is reloaded, and UpdatePanelAndButtons reopens the ones
        /// that apply.
        /// </summary>
        public void OnAppearing()
        {
            if (!_appStateHolder.PoppingViews)
            {
                ShowAssessorFeedback = false;
                ShowLearnerFeedback = false;
                ShowEmployerFeedback = false;
                
                Assessment = _assessmentUtilService.LoadAssessment();

                UpdatePanelAndButtons();
            }
        }

        /// <summary>
        /// Close pops back with PoppingViews set, so OnDisappearing would skip the save; what was
        /// typed is saved first.
        /// </summary>
        public override void OnNavigationCloseButton()
        {
            OnDisappearing();
            base.OnNavigationCloseButton();
        }

        public void OnDisappearing()
        {
            // Playback is stopped, and the typed feedback saved, only on a real leave, not while
            // views are being popped.
            if (!_appStateHolder.PoppingViews)
            {
                StopAnyPlayback();
                MapUIBackToFeedback();
            }
        }

        /// <summary>
        /// A fire-and-forget wrapper for synchronous callers such as OnDisappearing. Callers return
        /// before the editors' HTML is read and the assessment saved.
        /// </summary>
        public async void MapUIBackToFeedback()
        {
            await MapUIBackToFeedbackAsync();
        }

        private async Task MapUIBackToFeedbackAsync()
        {
            if (Assessment != null)
            {
                // Feedback held by this view model is taken out of the list and added back below;
                // feedback that was not loaded here is kept.
                Assessment.Feedbacks = FeedbackNotLoadedHere(Assessment.Feedbacks, AssessorFeedback, LearnerFeedback, EmployerFeedback);

                // A role's feedback is put back only when both the feedback and its editor exist,
                // because its text comes from that editor.
                if (AssessorFeedback != null && AssessorFeedbackRichTextEditor != null)
                {
                    // The editor's HTML is stored as the feedback text. UpdatePanelAndButtons
                    // later loads it back with RichTextSource.FromString.
                    AssessorFeedback.Text = await AssessorFeedbackRichTextEditor.GetHtmlAsync();
                    Assessment.Feedbacks.Add(AssessorFeedback);
                }

                if (LearnerFeedback != null && LearnerFeedbackRichTextEditor != null)
                {
                    LearnerFeedback.Text = await LearnerFeedbackRichTextEditor.GetHtmlAsync();
                    Assessment.Feedbacks.Add(LearnerFeedback);
                }

                // For the employer, only EmployerFeedback has to be set before its editor's HTML
                // is read and the feedback added back.
                if (EmployerFeedback != null)
                {
                    EmployerFeedback.Text = await EmployerFeedbackRichTextEditor.GetHtmlAsync();
                    Assessment.Feedbacks.Add(EmployerFeedback);
                }

                // The save result is not assigned back here, unlike in OnRecordAudioButtonCommand.
                _assessmentUtilService.SaveAssessment(Assessment);
            }
        }

        /// <summary>
        /// Decides the panel state from the signatures. With an assessor logged in: if the assessor
        /// has not signed, the assessor edits; if signed and the assessment can be passed around,
        /// the learner edits next, then the employer; once all have signed, or if it cannot be
        /// passed around, every panel is read-only. With a learner logged in, only the learner
        /// panel can be active.
        /// </summary>
        public override void UpdatePanelAndButtons()
        {
            if (Assessment != null)
            {
                // Enabled comes from CanEditAssessment. The edit/unlock button's visibility and
                // label come from the pair that CanShowUnlockOrEdit returns.
                Enabled = _assessmentUtilService.CanEditAssessment(Assessment);

                // The logged-in user is used to look up the assessor's feedback once the assessor
                // has signed. The learner record is needed for its ID, DefaultEmployerID and
                // DefaultAssessorID in the branches below.
                var assessor = _appStateHolder.LoggedInUser;
                var learner = _userDataService.GetUserById(Assessment.LearnerID);

                var r = _assessmentUtilService.CanShowUnlockOrEdit(Assessment);
                ShowEditUnlockButton = r.Item1;
                EditUnlockText = r.Item2;
                
                // role specific visibility of flyout and playback area
                if (_appStateHolder.IsAssessorLoggedIn())
                {
                    // loading either of the three types of feedback based on what has been added for each was stored 
                    // against the users unique unqiue ids, and only the current assessor/learner/employer may add for
                    // themselves. Ignoring any for other users regard (if any) and working on the basis of a feedback
                    // only being applicable to the screen for the time it takes to sign off for that person.

                    var employerVisibility = _methodDataService.GetPrimaryMethodSettings(Assessment.MethodID, 
                        MethodSetting.EmployerMethod) && Assessment.EmployerID > 0;
                    
                    // Assessor and learner panels are always present for an assessor. The employer
                    // panel is present only when the method's EmployerMethod setting is on and an
                    // employer is assigned, so EmployerID 0 keeps it inactive.
                    AssessorFeedbackActive = true;
                    LearnerFeedbackActive = true;
                    EmployerFeedbackActive = employerVisibility;

                    // Assessor has not signed: the assessor's panel is open and editable, and the
                    // learner and employer panels are collapsed and locked.
                    if (Assessment.AssessorSignature == null)
                    {
                        ShowAssessorFeedback = true;
                        InvertShowAssessorFeedback = !ShowAssessorFeedback;
                        EnableAssessorFeedback = true;

                        ShowLearnerFeedback = false;
                        EnableLearnerFeedback = false;
                        EnableLearnerRecordButton = false;

                        ShowEmployerFeedback = false;
                        InvertShowEmployerFeedback = !ShowEmployerFeedback & employerVisibility;
                        EnableEmployerFeedback = false;
                        EnableEmployerRecordButton = false;

                        var af =  _assessmentUtilService.FindFeedbackForUser(Assessment, Assessment.AssessorID);
                        if (af == null)
                        {
                            // With no stored feedback, a blank one is built by the util service.
                            // Its editor Source is not set in this case, so the editor keeps
                            // whatever it last showed.
                            AssessorFeedback =
                                _assessmentUtilService.CreateBlankFeedback(Assessment.MobileID, Assessment.AssessorID, Assessment.LearnerID, "Assessment Feedback", "Assessors assessment feedback");
                        }
                        else
                        {
                            AssessorFeedback = af;
                            if (AssessorFeedback != null)
                            {
                                AssessorFeedbackRichTextEditor.Source = Telerik.XamarinForms.RichTextEditor.RichTextSource.FromString(AssessorFeedback.Text);
                            }
                        }
                        
                        Feedback = AssessorFeedback;

                        // A linked recording is one whose EvidenceMobileID is above 0. For
                        // example, 7 shows and enables the play area and turns recording off,
                        // while 0 hides the play area and allows recording.
                        if (AssessorFeedback.FeedbackEvidence != null)
                        {
                            ShowAssessorPlayArea = AssessorFeedback.FeedbackEvidence.EvidenceMobileID > 0;
                            EnableAssessorPlayArea = ShowAssessorPlayArea;
                            EnableAssessorRecordButton = !ShowAssessorPlayArea;
                        }
                        else
                        {
                            EnableAssessorRecordButton = true;
                            ShowAssessorPlayArea = false;
                            EnableAssessorPlayArea = false;
                        }
                    }
                    else
                    {
                        // Assessor has signed: the assessor's feedback is found by the logged-in
                        // user's ID rather than Assessment.AssessorID, and it is only displayed
                        // from here on.
                        AssessorFeedback = _assessmentUtilService.FindFeedbackForUser(Assessment, assessor.ID);
                        if (AssessorFeedback != null)
                        {
                            AssessorFeedbackRichTextEditor.Source = RichTextSource.FromString(AssessorFeedback.Text);
                        }

                        // CanPassAround decides whether the learner and employer take their turns
                        // on this device. If it is false, the final else branch below shows
                        // everything read-only.
                        if (_assessmentUtilService.CanPassAround(Assessment))
                        {
                            // Learner has not signed: the learner panel becomes the editable one.
                            // The assessor panel stays open read-only, and its play area is shown
                            // but disabled when it has a recording.
                            if (Assessment.LearnerSignature == null)
                            {
                                ShowAssessorFeedback = true;
                                InvertShowAssessorFeedback = !ShowAssessorFeedback;
                                ShowAssessorPlayArea = AssessorFeedback != null &&
                                                       AssessorFeedback.FeedbackEvidence != null &&
                                                       AssessorFeedback.FeedbackEvidence.EvidenceMobileID > 0;

                                EnableAssessorFeedback = false;
                                EnableAssessorRecordButton = false;
                                EnableAssessorPlayArea = false;

                                ShowLearnerFeedback = true;
                                EnableLearnerFeedback = true;
                                EnableLearnerRecordButton = false;

                                ShowEmployerFeedback = false;
                                InvertShowEmployerFeedback = !ShowEmployerFeedback & employerVisibility;
                                ShowEmployerPlayArea = false;
                                EnableEmployerFeedback = false;
                                EnableEmployerRecordButton = false;

                                EnableLearnerPlayArea = false;
                                
                                var lf = _assessmentUtilService.FindFeedbackForUser(Assessment, Assessment.LearnerID);
                                if (lf == null)
                                {
                                    // The learner's new blank feedback is addressed from the
                                    // learner to the assessor.
                                    LearnerFeedback =
                                        _assessmentUtilService.CreateBlankFeedback(Assessment.MobileID, Assessment.LearnerID,
                                            Assessment.AssessorID, "Assessment Feedback", "Learners assessment feedback");
                                }
                                else
                                {
                                    LearnerFeedback = lf;
                                    if (LearnerFeedback != null)
                                    {
                                        LearnerFeedbackRichTextEditor.Source = Telerik.XamarinForms.RichTextEditor.RichTextSource.FromString(LearnerFeedback.Text);
                                    }
                                }

                                Feedback = LearnerFeedback;

                                // Same recording check as for the assessor. With a linked
                                // recording the learner can play but not record, and without one
                                // can record but not play.
                                if (LearnerFeedback.FeedbackEvidence != null)
                                {
                                    ShowLearnerPlayArea = LearnerFeedback.FeedbackEvidence.EvidenceMobileID > 0;
                                    EnableLearnerPlayArea = ShowLearnerPlayArea;
                                    EnableLearnerRecordButton = !EnableLearnerPlayArea;
                                }
                                else
                                {
                                    ShowLearnerPlayArea = false;
                                    EnableLearnerRecordButton = true;
                                    EnableLearnerPlayArea = false;
                                }
                            }
                            else
                            {
                                // Learner has signed: the learner's feedback is found by
                                // learner.ID and is only displayed from here on.
                                LearnerFeedback = _assessmentUtilService.FindFeedbackForUser(Assessment, learner.ID);
                                
                                // The non-short-circuit & evaluates both sides, which gives the
                                // same result as && for these bools. employerVisibility already
                                // requires EmployerID above 0.
                                if (Assessment.EmployerID > 0 & employerVisibility)
                                {
                                    // The employer edits only while there is neither an employer
                                    // signature nor an employer signed-on date. The assessor and
                                    // learner panels stay open read-only, with their play areas
                                    // shown if they have recordings.
                                    if (Assessment.EmployerSignature == null && Assessment.EmployerSignedOn == null)
                                    {                                            
                                        ShowAssessorFeedback = true;
                                        InvertShowAssessorFeedback = !ShowAssessorFeedback;
                                        ShowAssessorPlayArea = AssessorFeedback != null &&
                                                               AssessorFeedback.FeedbackEvidence != null &&
                                                               AssessorFeedback.FeedbackEvidence.EvidenceMobileID > 0;
                                        EnableAssessorFeedback = false;
                                        EnableAssessorRecordButton = false;
                                        EnableAssessorPlayArea = false;
                                        
                                        ShowLearnerFeedback = true;
                                        ShowLearnerPlayArea = LearnerFeedback != null &&
                                                              LearnerFeedback.FeedbackEvidence != null &&
                                                              LearnerFeedback.FeedbackEvidence.EvidenceMobileID > 0;
                                        EnableLearnerFeedback = false;
                                        EnableLearnerRecordButton = false;
                                        EnableLearnerPlayArea = false;

                                        // Within this branch employerVisibility is true, so the
                                        // employer panel opens and its inverse flag becomes false.
                                        ShowEmployerFeedback = employerVisibility;
                                        InvertShowEmployerFeedback = !ShowEmployerFeedback & employerVisibility;
                                        EnableEmployerFeedback = true;

                                        var ef = _assessmentUtilService.FindFeedbackForUser(Assessment, Assessment.EmployerID);
                                        if (ef == null)
                                        {
                                            // The employer's new blank feedback is addressed from
                                            // the employer to the assessor.
                                            EmployerFeedback =
                                                _assessmentUtilService.CreateBlankFeedback(Assessment.MobileID, Assessment.EmployerID, Assessment.AssessorID, "Assessment Feedback", "Employers assessment feedback");
                                        }
                                        else
                                        {
                                            EmployerFeedback = ef;
                                            if (EmployerFeedback != null)
                                            {
                                                EmployerFeedbackRichTextEditor.Source = Telerik.XamarinForms.RichTextEditor.RichTextSource.FromString(EmployerFeedback.Text);
                                            }
                                        }
                                        
                                        Feedback = EmployerFeedback;

                                        // Same recording check as the other roles: with a linked
                                        // recording the employer can play, and without one can
                                        // record.
                                        if (EmployerFeedback.FeedbackEvidence != null)
                                        {
                                            ShowEmployerPlayArea = EmployerFeedback.FeedbackEvidence.EvidenceMobileID > 0;
                                            EnableEmployerPlayArea = ShowEmployerPlayArea;
                                            EnableEmployerRecordButton = !EnableEmployerPlayArea;
                                        }
                                        else
                                        {
                                            ShowEmployerPlayArea = false;
                                            EnableEmployerRecordButton = true;
                                            EnableEmployerPlayArea = false;
                                        }
                                    }
                                    else
                                    {
                                        // Employer has signed: the employer feedback is looked up
                                        // by the learner's DefaultEmployerID, not by
                                        // Assessment.EmployerID. All three panels are shown
                                        // read-only with their play areas where recordings exist.
                                        EmployerFeedback = _assessmentUtilService.FindFeedbackForUser(Assessment, learner.DefaultEmployerID);

                                        ShowAssessorFeedback = true;
                                        InvertShowAssessorFeedback = !ShowAssessorFeedback;
                                        ShowAssessorPlayArea = AssessorFeedback != null &&
                                                               AssessorFeedback.FeedbackEvidence != null &&
                                                               AssessorFeedback.FeedbackEvidence.EvidenceMobileID > 0;
                                        EnableAssessorFeedback = false;
                                        EnableLearnerPlayArea = false;
                                        EnableAssessorRecordButton = false;

                                        ShowLearnerFeedback = true;
                                        ShowLearnerPlayArea = LearnerFeedback != null &&
                                                              LearnerFeedback.FeedbackEvidence != null &&
                                                              LearnerFeedback.FeedbackEvidence.EvidenceMobileID > 0;
                                        EnableLearnerFeedback = false;
                                        EnableLearnerRecordButton = false;

                                        ShowEmployerFeedback = employerVisibility;
                                        InvertShowEmployerFeedback = !ShowEmployerFeedback & employerVisibility;
                                        ShowEmployerPlayArea = EmployerFeedback != null &&
                                                               EmployerFeedback.FeedbackEvidence != null &&
                                                               EmployerFeedback.FeedbackEvidence.EvidenceMobileID > 0;
                                        EnableEmployerFeedback = false;
                                        EnableEmployerRecordButton = false;
                                    }
                                }
                                else
                                {
                                    // The method has no employer: the assessor and learner panels
                                    // are shown read-only, and the employer panel stays collapsed
                                    // with nothing enabled.
                                    ShowAssessorFeedback = true;
                                    InvertShowAssessorFeedback = !ShowAssessorFeedback;
                                    ShowAssessorPlayArea = AssessorFeedback != null &&
                                                           AssessorFeedback.FeedbackEvidence != null &&
                                                           AssessorFeedback.FeedbackEvidence.EvidenceMobileID > 0;
                                    EnableAssessorFeedback = false;
                                    EnableLearnerPlayArea = false;
                                    EnableAssessorRecordButton = false;

                                    ShowLearnerFeedback = true;
                                    ShowLearnerPlayArea = LearnerFeedback != null &&
                                                          LearnerFeedback.FeedbackEvidence != null &&
                                                          LearnerFeedback.FeedbackEvidence.EvidenceMobileID > 0;
                                    EnableLearnerFeedback = false;
                                    EnableLearnerRecordButton = false;

                                    ShowEmployerFeedback = false;
                                    InvertShowEmployerFeedback = !ShowEmployerFeedback & employerVisibility;
                                    ShowEmployerPlayArea = false;
                                    EnableEmployerFeedback = false;
                                    EnableEmployerRecordButton = false;
                                }
                            }
                        }
                        else
                        {
                            // The assessment cannot be passed around: the assessor and learner
                            // panels are shown read-only. LearnerFeedback is not looked up here,
                            // so it keeps whatever it held before.
                            ShowAssessorFeedback = true;
                            InvertShowAssessorFeedback = !ShowAssessorFeedback;
                            ShowAssessorPlayArea = AssessorFeedback != null &&
                                                   AssessorFeedback.FeedbackEvidence != null &&
                                                   AssessorFeedback.FeedbackEvidence.EvidenceMobileID > 0;
                            EnableAssessorFeedback = false;
                            EnableLearnerPlayArea = false;
                            EnableAssessorRecordButton = false;

                            ShowLearnerFeedback = true;
                            ShowLearnerPlayArea = LearnerFeedback != null &&
                                                  LearnerFeedback.FeedbackEvidence != null &&
                                                  LearnerFeedback.FeedbackEvidence.EvidenceMobileID > 0;
                            EnableLearnerFeedback = false;
                            EnableLearnerRecordButton = false;
                            
                            ShowEmployerFeedback = false;
                            InvertShowEmployerFeedback = !ShowEmployerFeedback & employerVisibility;
                            ShowEmployerPlayArea = false;
                            EnableEmployerFeedback = false;
                            EnableEmployerRecordButton = false;
                        }
                    }
                }
                else
                {
                    // A user who is not an assessor never sees the assessor panel, whatever the
                    // signatures are.
                    AssessorFeedbackActive = false;
                    ShowAssessorFeedback = false;
                    InvertShowAssessorFeedback = false;

                    if (Assessment.LearnerSignature == null)
                    {
                        // The learner edits only while there is neither a learner signature nor a
                        // learner signed-on date. If either exists, the learner panel is switched
                        // off entirely.
                        if (Assessment.LearnerSignedOn == null)
                        {
                            ShowLearnerFeedback = true;
                            EnableLearnerFeedback = true;
                            EnableLearnerRecordButton = false;
                            EnableLearnerPlayArea = false;
                            
                            var lf = _assessmentUtilService.FindFeedbackForUser(Assessment, learner.ID);
                            if (lf == null)
                            {
                                // A new learner feedback is built locally, addressed to the
                                // learner's DefaultAssessorID and given the subject "Learners
                                // assessment feedback".
                                LearnerFeedback = CreateBlankFeedback(learner.ID, learner.DefaultAssessorID, "Learners assessment feedback");
                            }
                            else
                            {
                                LearnerFeedback = lf;
                                if (LearnerFeedback != null)
                                {
                                    LearnerFeedbackRichTextEditor.Source = Telerik.XamarinForms.RichTextEditor.RichTextSource.FromString(LearnerFeedback.Text);
                                }
                            }

                            Feedback = LearnerFeedback;

                            // With a linked recording the learner can play it but not record
                            // another. Without one the record button is on and the play area is
                            // hidden.
                            if (LearnerFeedback.FeedbackEvidence != null)
                            {
                                ShowLearnerPlayArea = LearnerFeedback.FeedbackEvidence.EvidenceMobileID > 0;
                                EnableLearnerPlayArea = ShowLearnerPlayArea;
                                EnableLearnerRecordButton = !EnableLearnerPlayArea;
                            }
                            else
                            {
                                ShowLearnerPlayArea = false;
                                EnableLearnerRecordButton = true;
                                EnableLearnerPlayArea = false;
                            }
                        }
                        else
                        {
                            LearnerFeedbackActive = false;
                            EnableLearnerFeedback = false;
                            ShowLearnerFeedback = false;
                            ShowLearnerPlayArea = false;
                            EnableLearnerRecordButton = false;
                        }
                    }
                    else
                    {
                        LearnerFeedbackActive = false;
                        EnableLearnerFeedback = false;
                        ShowLearnerFeedback = false;
                        ShowLearnerPlayArea = false;
                        EnableLearnerRecordButton = false;
                    }

                    // The employer panel is always off for a user who is not an assessor.
                    EmployerFeedbackActive = false;
                    ShowEmployerFeedback = false;
                    InvertShowEmployerFeedback = false;
                }
            }
        }

        /// <summary>
        /// Builds an unsaved feedback with empty text, no recording and SentOn set to the current
        /// UTC time. It reaches storage only when MapUIBackToFeedbackAsync adds it to the
        /// assessment or InsertAssessmentFeedback links a recording to it.
        /// </summary>
        private Feedback CreateBlankFeedback(int fromUser, int toUser, string subject)
        {
            var now = DateTime.UtcNow;

            return new Feedback {
                FromUserID = fromUser, 
                ToUserID = toUser, 
                Subject = subject, 
                Text = "", 
                SentOn = now
            };
        }

        /// <summary>
        /// Stops the player only when it is actually playing. A paused or stopped player is left as
        /// it is.
        /// </summary>
        private void StopAnyPlayback()
        {
            if (MediaElement != null && MediaElement.CurrentState == MediaElementState.Playing)
            {
                MediaElement.Stop();
            }
        }

        /// <summary>
        /// The view attaches this to the player's PropertyChanged. Any property change recomputes
        /// the flags, and because there is one player all three move together: playing makes them
        /// all true, and stopping makes them all false.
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
        /// Stops any playback, then asks the user to confirm. Cancel leaves everything unchanged.
        /// Delete trashes the evidence, clears Evidence and FeedbackEvidence on that role's
        /// feedback, clears the role's property and refreshes the panels.
        /// </summary>
        private async Task ShowTrashAlert(Evidence evidence, RoleType userDeletingRole)
        {
            StopAnyPlayback();

            var result = await MainPage.DisplayAlert("Deleting",
                "Are you sure you want to delete this feedback recording from this device", "Delete", "Cancel");
            if (result)
            {
                _evidenceDataService.Trash(evidence);

                // A SecondaryAssessor role is treated the same as the assessor, so it clears the
                // assessor's feedback.
                if (userDeletingRole == RoleType.Assessor || userDeletingRole == RoleType.SecondaryAssessor)
                {
                    AssessorFeedback.Evidence = null;
                    AssessorFeedback.FeedbackEvidence = null;
                    // With the property cleared, UpdatePanelAndButtons finds the feedback again or
                    // builds a blank one, and the record button comes back because no recording is
                    // linked in memory.
                    AssessorFeedback = null;
                }

                if (userDeletingRole == RoleType.Learner)
                {
                    LearnerFeedback.Evidence = null;
                    LearnerFeedback.FeedbackEvidence = null;
                    LearnerFeedback = null;
                }

                if (userDeletingRole == RoleType.Manager)
                {
                    EmployerFeedback.Evidence = null;
                    EmployerFeedback.FeedbackEvidence = null;
                    EmployerFeedback = null;
                }
                
                UpdatePanelAndButtons();
            }
        }
        
        #endregion
    }
}
