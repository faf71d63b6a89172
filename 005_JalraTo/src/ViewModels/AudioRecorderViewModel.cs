/*
 * Records audio into a file for the logged-in user from a screen that switches between recording
 * and stopped with one command, then saves the result as Evidence. Starting a recording gets a
 * file path, initialises the recorder service, subscribes UpdateProgressUI to its progress event
 * and starts recording. Stopping unsubscribes, takes the Evidence returned by the service and
 * passes it to NameAudioRecording. That method titles the evidence, saves it through the evidence
 * data service, closes the modal page and sends a MessagingCenter message chosen by
 * FromEvidenceViewActive. The _closingScreen flag is shared by the back button, disappearing and
 * naming paths so they do not pop the screen twice.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using FFImageLoading.Svg.Forms;
using Ninject;
using JalraTo.Services.Interfaces;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    public class AudioRecorderViewModel : BaseViewModel
    {
        /// <summary>
        /// These services are resolved from App.Container in field initialisers, which run when the
        /// instance is built, so the container must be configured before this view model is
        /// created.
        /// </summary>
        private readonly IAudioRecorderService _audioRecorderService = App.Container.Get<IAudioRecorderService>();
        private readonly IFileUtilService _fileUtilService = App.Container.Get<IFileUtilService>();
        private readonly IEvidenceDataService _evidenceDataService = App.Container.Get<IEvidenceDataService>();

        private string _statusValue;
        private SvgCachedImage _playPauseButton;
        private SvgImageSource _playSource;
        private string _fileSize;
        private double _progressValue;
        private double _levelValue;
        private Color _progressColour;
        private Color _levelColour;
        /// <summary>
        /// OnBackButtonCommand and OnDisappearing set this flag just before they stop an active
        /// recording. NameAudioRecording reads and clears it, and skips its own PopModalAsync when
        /// the screen is already closing.
        /// </summary>
        private bool _closingScreen;

        /// <summary>
        /// Decides whether the user is asked for a title and which message is sent after saving.
        /// Any value not matched in NameAudioRecording falls through to
        /// UpdateGalleryAttachmentLinkMessage.
        /// </summary>
        public EvidenceViewActive FromEvidenceViewActive { get; set; }

        public ICommand LoadCommand { get; }
        /// <summary>
        /// These expression-bodied properties build a new Command each time they are read.
        /// </summary>
        public ICommand BackButtonCommand => new Command(OnBackButtonCommand);
        public ICommand StartAudioRecordCommand => new Command(OnRecordOrStopRecording);
        public ICommand DeleteCommand => new Command(OnDeleteRecording);
        public ICommand ConfirmCommand => new Command(OnConfirmRecording);

        #region Properties
        public string StatusValue
        {
            get => _statusValue;
            set => SetProperty(ref _statusValue, value);
        }
        public SvgCachedImage PlayPauseButton
        {
            get => _playPauseButton;
            set => SetProperty(ref _playPauseButton, value);
        }
        public SvgImageSource PlaySource
        {
            get => _playSource;
            set => SetProperty(ref _playSource, value);
        }
        public string FileSize
        {
            get => _fileSize;
            set => SetProperty(ref _fileSize, value);
        }
        public double ProgressValue
        {
            get => _progressValue;
            set => SetProperty(ref _progressValue, value);
        }
        public double LevelValue
        {
            get => _levelValue;
            set => SetProperty(ref _levelValue, value);
        }
        public Color ProgressColour
        {
            get => _progressColour;
            set => SetProperty(ref _progressColour, value);
        }
        public Color LevelColour
        {
            get => _levelColour;
            set => SetProperty(ref _levelColour, value);
        }
        #endregion

        public AudioRecorderViewModel()
        {
            // Starts with the record icon so the button shows the idle state.
            PlaySource = SvgImageSource.FromResource(
                "JalraTo.Resources.Svgs.new.record_button.svg",
                Assembly.GetExecutingAssembly()
            );
        }

        private void OnRecordOrStopRecording()
        {
            if (!_audioRecorderService.IsRecording())
            {
                StartRecording();
            }
            else
            {
                StopRecording();
            }

            // The service is asked again after either branch. After a stop, or if Record did not
            // leave the service recording, this resets the stop icon and the Recording status that
            // StartRecording set.
            if (!_audioRecorderService.IsRecording())
            {
                PlaySource = SvgImageSource.FromResource(
                    "JalraTo.Resources.Svgs.new.record_button.svg",
                    Assembly.GetExecutingAssembly()
                );

                StatusValue = "Stopped";
            }
        }

        private void StartRecording()
        {
            PlaySource = SvgImageSource.FromResource(
                "JalraTo.Resources.Svgs.new.stop_button.svg",
                Assembly.GetExecutingAssembly()
            );

            // The path is created before the service is initialised, and the same path is used
            // again for Record.
            string fileName = _fileUtilService.CreateAudioFilePathForLoggedInUser();
            StatusValue = "Recording";
            _audioRecorderService.InitializeRecorderService(fileName);
            // The handler is attached before Record so that the first progress updates reach the
            // UI. StopRecording detaches it, so repeated start and stop cycles do not stack
            // handlers.
            _audioRecorderService.OnUpdateProgressUI += UpdateProgressUI;
            _audioRecorderService.Record(fileName);
        }

        private void StopRecording()
        {
            // Detaching first stops progress updates from changing the UI after the recording has
            // stopped.
            _audioRecorderService.OnUpdateProgressUI -= UpdateProgressUI;
            PlaySource = SvgImageSource.FromResource(
                "JalraTo.Resources.Svgs.new.record_button.svg",
                Assembly.GetExecutingAssembly()
            );
            StatusValue = "Stopped";

            // The service returns the Evidence for the recorded file, and that object is then
            // titled and stored.
            Evidence autoSavedEvidence = _audioRecorderService.StopRecord();

            // NameAudioRecording is async void and is not awaited. StopRecording therefore returns
            // once the prompt is awaited, and callers carry on before the evidence is saved.
            NameAudioRecording(autoSavedEvidence);
        }

        private async void NameAudioRecording(Evidence evidence)
        {
            // The flag is captured and then cleared, so a later recording on this instance starts
            // without it.
            bool screenAlreadyClosing = _closingScreen;
            _closingScreen = false;
            string audioRecordingTitle;
            if (FromEvidenceViewActive == EvidenceViewActive.AssessmentFeedbackAttachment)
            {
                // Feedback attachments get this fixed title and skip the prompt.
                audioRecordingTitle = "feedback-audio-recording";
            }
            else
            {
                //Provide default value for title input field
                var defaultTitle = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}";
                // The prompt accepts up to 255 characters and is prefilled with the current time
                // as year-month-day hours:minutes:seconds. Its cancel button is labelled Delete,
                // and cancelling returns null.
                audioRecordingTitle = await MainPage.DisplayPromptAsync(
                    "Save audio recording",
                    "Give this audio recording a description", "Save", "Delete",
                    "Audio recorder title", 255, Keyboard.Text, defaultTitle
                );
                //If title input field has been cancelled i.e. delete record
                if (audioRecordingTitle == null)
                {
                    // A cancelled prompt does not discard the evidence. It is marked trashed with
                    // a deletion time and is still saved below under a "Trashed Audio Recording"
                    // title.
                    evidence.IsTrashed = true;
                    evidence.DeletedOn = DateTime.Now;
                    audioRecordingTitle = $"Trashed Audio Recording: {DateTime.Now:yyyy-MM-dd HH:mm:ss}";
                }
            }

            evidence.Description = audioRecordingTitle;
            // CreatedOn becomes the time of naming and replaces whatever value came back from the
            // service.
            evidence.CreatedOn = DateTime.Now;

            // Both kept and trashed recordings are stored through this insert-or-update call.
            _evidenceDataService.InsertUpdateEvidence(evidence);

            // The pop is posted to the main thread because this code runs after an await. It is
            // skipped when the back button or disappearing path is already closing the screen.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (!screenAlreadyClosing)
                {
                    MainPage.Navigation.PopModalAsync();
                }
            });

            // Each attachment context maps to its own message, and the evidence is the payload so
            // the screen that opened the recorder can link it. Trashed evidence is sent as well.
            if (FromEvidenceViewActive == EvidenceViewActive.PlanAttachment)
            {
                Console.WriteLine("AudioRecorderVM - NameAudioRecording - Send UpdatePlanAttachmentLinkMessage");
                MessagingCenter.Send(this, "UpdatePlanAttachmentLinkMessage", evidence);
            }
            else if (FromEvidenceViewActive == EvidenceViewActive.PlanCDFAttachment)
            {
                Console.WriteLine("AudioRecorderVM - NameAudioRecording - Send UpdatePlanCDFAttachmentLinkMessage");
                MessagingCenter.Send(this, "UpdatePlanCDFAttachmentLinkMessage", evidence);
            }
            else if (FromEvidenceViewActive == EvidenceViewActive.PlanActivityTaskAttachment)
            {
                Console.WriteLine(
                    "AudioRecorderVM - NameAudioRecording - Send UpdatePlanActivityTaskAttachmentLinkMessage");
                MessagingCenter.Send(this, "UpdatePlanActivityTaskAttachmentLinkMessage", evidence);
            }
            else if (FromEvidenceViewActive == EvidenceViewActive.PlanAssessmentTaskAttachment)
            {
                Console.WriteLine(
                    "AudioRecorderVM - NameAudioRecording - Send UpdatePlanAssessmentTaskAttachmentLinkMessage");
                MessagingCenter.Send(this, "UpdatePlanAssessmentTaskAttachmentLinkMessage", evidence);
            }
            else if (FromEvidenceViewActive == EvidenceViewActive.ReviewAttachment)
            {
                Console.WriteLine("AudioRecorderVM - NameAudioRecording - Send UpdateReviewAttachmentLinkMessage");
                MessagingCenter.Send(this, "UpdateReviewAttachmentLinkMessage", evidence);
            }
            else if (FromEvidenceViewActive == EvidenceViewActive.ReviewCDFAttachment)
            {
                Console.WriteLine(
                    "AudioRecorderVM - NameAudioRecording - Send UpdateReviewCDFAttachmentLinkMessage");
                MessagingCenter.Send(this, "UpdateReviewCDFAttachmentLinkMessage", evidence);
            }
            else if (FromEvidenceViewActive == EvidenceViewActive.ReviewCriteriaAttachment)
            {
                Console.WriteLine(
                    "AudioRecorderVM - NameAudioRecording - Send UpdateReviewCriteriaAttachmentLinkMessage");
                MessagingCenter.Send(this, "UpdateReviewCriteriaAttachmentLinkMessage", evidence);
            }
            else if (FromEvidenceViewActive == EvidenceViewActive.ReviewFeedbackAttachment)
            {
                Console.WriteLine(
                    "AudioRecorderVM - NameAudioRecording - Send UpdateReviewFeedbackAttachmentLinkMessage");
                MessagingCenter.Send(this, "UpdateReviewFeedbackAttachmentLinkMessage", evidence);
            }
            else if (FromEvidenceViewActive == EvidenceViewActive.AssessmentAttachment)
            {
                Console.WriteLine(
                    "AudioRecorderVM - NameAudioRecording - Send UpdateAssessmentAttachmentLinkMessage");
                MessagingCenter.Send(this, "UpdateAssessmentAttachmentLinkMessage", evidence);
            }
            else if (FromEvidenceViewActive == EvidenceViewActive.AssessmentCriteriaAttachment)
            {
                Console.WriteLine(
                    "AudioRecorderVM - NameAudioRecording - Send UpdateAssessmentCriteriaAttachmentLinkMessage");
                MessagingCenter.Send(this, "UpdateAssessmentCriteriaAttachmentLinkMessage", evidence);
            }
            else if (FromEvidenceViewActive == EvidenceViewActive.AssessmentFeedbackAttachment)
            {
                Console.WriteLine(
                    "AudioRecorderVM - NameAudioRecording - Send UpdateAssessmentFeedbackAttachmentLinkMessage");
                MessagingCenter.Send(this, "UpdateAssessmentFeedbackAttachmentLinkMessage", evidence);
            }
            else if (FromEvidenceViewActive == EvidenceViewActive.EvidenceGalleryAttachment)
            {
                Console.WriteLine("AudioRecorderVM - NameAudioRecording - Send ReloadEvidenceMessage");
                // Subscribers must listen on "ReloadEvidence", even though the log text above
                // calls it ReloadEvidenceMessage.
                MessagingCenter.Send(this, "ReloadEvidence", evidence);
            }
            else
            {
                Console.WriteLine("AudioRecorderVM - NameAudioRecording - Send UpdateGalleryAttachmentLinkMessage");
                MessagingCenter.Send(this, "UpdateGalleryAttachmentLinkMessage", evidence);
            }
        }

        /// <summary>
        /// The argument is the file size in bytes, measured against 300 × 1048576 = 314572800
        /// bytes. For example, 262144000 bytes gives about 0.83, so the bar turns yellow. Anything
        /// above the limit is capped at 1 and shown red. A null argument makes e.Value throw
        /// InvalidOperationException.
        /// </summary>
        public void UpdateProgressUI(object sender, ulong? e)
        {
            double percentage = (double) e.Value / (300 * 1048576);

            // Shows the raw count, for example "1048576 bytes".
            FileSize = e + " bytes";

            // The checks run from highest to lowest. Exactly 0.75 is therefore green, and exactly
            // 1 is yellow with its value left uncapped.
            if (percentage > 1)
            {
                ProgressValue = 1;
                ProgressColour = Color.Red;
            }
            else if (percentage > 0.75)
            {
                ProgressValue = percentage;
                ProgressColour = Color.Yellow;
            }
            else
            {
                ProgressValue = percentage;
                ProgressColour = Color.Green;
            }
        }
        
        public void UpdateLevelUI(object sender, ulong? e)
        {
        }

        private void OnDeleteRecording(object obj)
        {
        }

        private void OnConfirmRecording(object obj)
        {
        }

        /// <summary>
        /// An active recording is stopped first, with the flag set so that naming will not pop the
        /// modal. This method then pops it in every case.
        /// </summary>
        private void OnBackButtonCommand(object obj)
        {
            // When nothing is recording, no evidence is saved and the screen simply closes.
            if (_audioRecorderService.IsRecording())
            {
                _closingScreen = true;
                StopRecording();
            }

            Device.BeginInvokeOnMainThread(() => { MainPage.Navigation.PopModalAsync(); });
        }


        public void OnAppearing()
        {
            // If the directory cannot be created, the alert is shown on the main thread and the
            // method returns early.
            if (!_fileUtilService.CreateEvidenceDirectory())
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    MainPage.DisplayAlert(
                        "Directory Error", "Unable to create evidence directory for user",
                        "OK"
                    );
                });
                
                return;
            }
        }

        public void OnDisappearing()
        {
            // A recording still running when the page goes away is stopped, so it is still named
            // and saved. The flag stops a second pop of a page that is already leaving.
            if (_audioRecorderService.IsRecording())
            {
                _closingScreen = true;
                StopRecording();
            }
        }
    }
}
