/*
 * Lets an assessor and a learner each sign on their own signature pad, and keeps each signature on
 * the view model's Plan as base64 PNG text with a UTC timestamp. On appearing, the page notifies
 * the view model, draws any stored signatures as pad background images, hands both pads to the
 * view model and subscribes to its property changes. Save handlers act only when CanSign allows,
 * and clear handlers wipe both the pad and the Plan fields. Each path ends with
 * UpdatePanelAndButtons. BindingContext must be a PlanSignatureViewModel, because every member
 * casts it directly.
 */
using System.IO;
using JalraTo.Services;
using JalraTo.ViewModels;
using Xamarin.Forms.Xaml;
using System;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using SignaturePad.Forms;
using FFImageLoading.Svg.Forms;
using System.ComponentModel;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlanSignatureView : ContentPage
    {
        /// <summary>
        /// Turns SyncSpinner from 0 to 360 degrees. OnPropertyChanged commits or aborts it under
        /// the handle "rotate".
        /// </summary>
        private Animation rotation;
        public PlanSignatureView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((PlanSignatureViewModel) BindingContext).OnAppearing();
            // Runs after the view model's OnAppearing, so it reads Plan as that call leaves it.
            SetSignatures();
            // Rebuilt on each appearance. It must exist before ShowSyncDialogue turns true, or
            // Commit in OnPropertyChanged has no animation to run.
            rotation = new Animation(v => SyncSpinner.Rotation = v, 0, 360);
            ((PlanSignatureViewModel)BindingContext).PropertyChanged += OnPropertyChanged;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((PlanSignatureViewModel) BindingContext).OnDisappearing();
        }

        /// <summary>
        /// Stops silently when CanSign is false or the pad returns no stream. Otherwise it copies
        /// the PNG into an array, stores it as base64 with the current UTC time, then runs the
        /// confirm command before refreshing panels and buttons.
        /// </summary>
        private async void SaveBtnAssessor_Clicked(object sender, EventArgs e)
        {
            if (((PlanSignatureViewModel) BindingContext).CanSign())
            {
                var stream = await AssessorSignaturePad.GetImageStreamAsync(SignatureImageFormat.Png);
                if (stream != null)
                {
                    byte[] bytes = new byte[stream.Length];
                    if (bytes != null)
                    {
                        // Rewinds so the read starts at the first byte, wherever the pad left the
                        // stream position.
                        stream.Position = 0;
                        stream.Read(bytes, 0, (int) stream.Length);
                        // Every 3 bytes become 4 characters, so a 300-byte PNG gives 400
                        // characters. The text carries no data URI prefix.
                        string b64 = Convert.ToBase64String(bytes); 
                        ((PlanSignatureViewModel) BindingContext).Plan.AssessorSignature = b64;
                        ((PlanSignatureViewModel) BindingContext).Plan.AssessorSignedOn = DateTime.UtcNow;
                        ((PlanSignatureViewModel) BindingContext).AssessorConfirmButtonCommand();
                        ((PlanSignatureViewModel) BindingContext).UpdatePanelAndButtons();
                    }
                }
            }
        }

        /// <summary>
        /// A signature loaded from Plan is shown as the pad's background image, not as strokes, so
        /// Clear alone would leave it visible.
        /// </summary>
        private void ClearBtnAssessor_Clicked(object sender, EventArgs e)
        {
            AssessorSignaturePad.BackgroundImageView.Source = null;
            AssessorSignaturePad.Clear();
            ((PlanSignatureViewModel) BindingContext).Plan.AssessorSignature = null;
            ((PlanSignatureViewModel) BindingContext).Plan.AssessorSignedOn = null;
            ((PlanSignatureViewModel) BindingContext).UpdatePanelAndButtons();
        }

        /// <summary>
        /// Same flow as the assessor save, but it writes the learner fields and runs the learner
        /// confirm command.
        /// </summary>
        private async void SaveBtnLearner_Clicked(object sender, EventArgs e)
        {
            if (((PlanSignatureViewModel) BindingContext).CanSign())
            {
                var stream = await LearnerSignaturePad.GetImageStreamAsync(SignatureImageFormat.Png);
                if (stream != null)
                {
                    byte[] bytes = new byte[stream.Length];
                    if (bytes != null)
                    {
                        stream.Position = 0;
                        stream.Read(bytes, 0, (int) stream.Length);
                        string b64 = Convert.ToBase64String(bytes); 
                        ((PlanSignatureViewModel) BindingContext).Plan.LearnerSignature = b64;
                        ((PlanSignatureViewModel) BindingContext).Plan.LearnerSignedOn = DateTime.UtcNow;
                        ((PlanSignatureViewModel) BindingContext).LearnerConfirmButtonCommand();
                        ((PlanSignatureViewModel) BindingContext).UpdatePanelAndButtons();
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the assessor clear for the learner pad and the learner Plan fields.
        /// </summary>
        private void ClearBtnLearner_Clicked(object sender, EventArgs e)
        {
            LearnerSignaturePad.BackgroundImageView.Source = null;
            LearnerSignaturePad.Clear();
            ((PlanSignatureViewModel) BindingContext).Plan.LearnerSignature = null;
            ((PlanSignatureViewModel) BindingContext).Plan.LearnerSignedOn = null;
            ((PlanSignatureViewModel)BindingContext).UpdatePanelAndButtons();
        }

        /// <summary>
        /// Lets stored text decode with or without a PNG data URI prefix.
        /// "data:image/png;base64,iVBO" becomes "iVBO", and text without the prefix comes back
        /// unchanged. Callers pass only non-null text.
        /// </summary>
        private string RemoveDataImage(string base64)
        {
            return base64.Replace("data:image/png;base64,", "");
        }

        /// <summary>
        /// Shows the stored assessor signature behind the pad. A null signature leaves the pad as
        /// it is. Malformed base64 makes FromBase64String throw, and the exception is written to
        /// the console with the background left untouched.
        /// </summary>
        private void ConvertBase64ToAssessorSignature()
        {
            var base64 = ((PlanSignatureViewModel) BindingContext).Plan.AssessorSignature;
            if (base64 != null)
            {
                try
                {
                    base64 = RemoveDataImage(base64);
                    byte[] bytes = Convert.FromBase64String(base64);
                    if (bytes != null)
                    {
                        MemoryStream stream = new MemoryStream(bytes);
                        if (stream != null)
                        {
                            // The factory lambda captures the stream built from the decoded bytes,
                            // so the image reads from that stream when it loads.
                            ImageSource imgSource = ImageSource.FromStream(() => stream);
                            if (imgSource != null)
                            {
                                AssessorSignaturePad.BackgroundImageView.Source = imgSource;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }
        }

        /// <summary>
        /// Learner counterpart of ConvertBase64ToAssessorSignature, with the same null and error
        /// handling.
        /// </summary>
        private void ConvertBase64ToLearnerSignature()
        {
            var base64 = ((PlanSignatureViewModel)BindingContext).Plan.LearnerSignature;
            if (base64 != null)
            {
                try
                {
                    base64 = RemoveDataImage(base64);
                    byte[] bytes = Convert.FromBase64String(base64);
                    if (bytes != null)
                    {
                        MemoryStream stream = new MemoryStream(bytes);
                        if (stream != null)
                        {
                            ImageSource imgSource = ImageSource.FromStream(() => stream);
                            if (imgSource != null)
                            {
                                LearnerSignaturePad.BackgroundImageView.Source = imgSource;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }
        }

        /// <summary>
        /// Loads both images before UpdatePanelAndButtons refreshes the page. It then gives the
        /// view model references to both pads.
        /// </summary>
        private void SetSignatures()
        {
            ConvertBase64ToAssessorSignature();
            ConvertBase64ToLearnerSignature();
            ((PlanSignatureViewModel) BindingContext).UpdatePanelAndButtons();
            ((PlanSignatureViewModel) BindingContext).AssessorSignaturePad = AssessorSignaturePad;
            ((PlanSignatureViewModel) BindingContext).LearnerSignaturePad = LearnerSignaturePad;
        }

        /// <summary>
        /// Reacts only to ShowSyncDialogue and ignores every other property name.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var viewModel = (PlanSignatureViewModel) BindingContext;
            if (e.PropertyName == nameof(PlanSignatureViewModel.ShowSyncDialogue))
            {
                // On true, it commits every 10 ms over 1000 ms with linear easing. The finish
                // callback resets the spinner to 0, and the repeat callback returns true, so the
                // spin loops until the "rotate" abort.
                if (!viewModel.ShowSyncDialogue)
                {
                    // stop rotation
                    this.AbortAnimation("rotate");
                }
                else
                {
                    // start rotation
                    rotation.Commit(this, "rotate", 10, 1000, Easing.Linear, (v, c) => SyncSpinner.Rotation = 0, () => true);
                }
            }
        }
    }
}
