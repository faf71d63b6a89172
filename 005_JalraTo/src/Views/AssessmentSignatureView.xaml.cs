/*
 * Drives a page where an assessor, a learner and an employer each sign on their own SignaturePad.
 * On appearing it calls the view model's OnAppearing, shows any stored signatures as pad
 * backgrounds, passes the three pads to the view model and subscribes to its property changes.
 * Each Save handler runs only when the view model's CanSign allows it: it exports the pad as a
 * PNG, stores it on the Assessment as a Base64 string with a UTC timestamp, then calls the
 * matching confirm command and UpdatePanelAndButtons. Each Clear handler wipes the pad, its
 * background and both stored fields for that signer. Changes to ShowSyncDialogue start or stop a
 * spinner rotation.
 */
using System;
using System.ComponentModel;
using System.IO;
using JalraTo.ViewModels;
using SignaturePad.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssessmentSignatureView : ContentPage
    {
        /// <summary>
        /// Rebuilt on every OnAppearing. OnPropertyChanged commits it under the name "rotate", so
        /// it has to exist before that handler can run.
        /// </summary>
        Animation rotation;
        public AssessmentSignatureView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// SetSignatures runs after the view model's OnAppearing, so it reads whatever the
        /// Assessment holds once that call returns.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((AssessmentSignatureViewModel)BindingContext).OnAppearing();

            //convert signature if it exists
            SetSignatures();

            // Maps v from 0 to 360 onto the spinner's Rotation. It is created before the handler
            // is subscribed, so OnPropertyChanged never sees it unset.
            rotation = new Animation(v => SyncSpinner.Rotation = v, 0, 360);
            ((AssessmentSignatureViewModel)BindingContext).PropertyChanged += OnPropertyChanged;
        }

        /// <summary>
        /// Unsubscribing pairs with the += in OnAppearing. Without it, each return to the page
        /// would add another handler, and a hidden page would keep reacting to view model changes.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((AssessmentSignatureViewModel)BindingContext).OnDisappearing();
            ((AssessmentSignatureViewModel)BindingContext).PropertyChanged -= OnPropertyChanged;
        }

        /// <summary>
        /// An async void event handler. Nothing happens unless CanSign returns true, and the PNG
        /// export is awaited before the Assessment is changed.
        /// </summary>
        private async void SaveBtnAssessor_Clicked(object sender, EventArgs e)
        {
            if (((AssessmentSignatureViewModel)BindingContext).CanSign())
            {
                //Save image from SignaturePad
                var image = await AssessorSignaturePad.GetImageStreamAsync(SignatureImageFormat.Png);
                //saveSignature
                if (image != null)
                {
                    //convert signature to byte
                    byte[] stream;
                    using (MemoryStream memorystream = new MemoryStream())
                    {
                        // CopyTo reads from the current position, so the stream is rewound first.
                        // A stream left at its end would copy zero bytes.
                        image.Position = 0;
                        image.CopyTo(memorystream);
                        stream = memorystream.ToArray();
                    }
                    if (stream != null)
                    {
                        // Base64 turns every 3 bytes into 4 characters, so a 1,500-byte PNG
                        // becomes a 2,000-character string stored on the Assessment.
                        var base64Signature = Convert.ToBase64String(stream);
                        ((AssessmentSignatureViewModel)BindingContext).Assessment.AssessorSignature = base64Signature;
                        ((AssessmentSignatureViewModel)BindingContext).Assessment.AssessorSignedOn = DateTime.UtcNow;
                        //confirm and lock sections
                        ((AssessmentSignatureViewModel)BindingContext).AssessorConfirmButtonCommand();
                        ((AssessmentSignatureViewModel)BindingContext).UpdatePanelAndButtons();
                    }
                }
            }
        }
        /// <summary>
        /// A saved signature loaded from the Assessment is shown as the pad's background image, not
        /// as strokes. Clear alone would leave it visible, so the Source is reset too.
        /// </summary>
        private void ClearBtnAssessor_Clicked(object sender, EventArgs e)
        {
            AssessorSignaturePad.BackgroundImageView.Source = null;
            AssessorSignaturePad.Clear();
            ((AssessmentSignatureViewModel)BindingContext).Assessment.AssessorSignature = null;
            ((AssessmentSignatureViewModel)BindingContext).Assessment.AssessorSignedOn = null;
            ((AssessmentSignatureViewModel)BindingContext).UpdatePanelAndButtons();
        }
        /// <summary>
        /// Same sequence as the assessor handler, but it writes the Learner fields and calls
        /// LearnerConfirmButtonCommand.
        /// </summary>
        private async void SaveBtnLearner_Clicked(object sender, EventArgs e)
        {
            if (((AssessmentSignatureViewModel)BindingContext).CanSign())
            {
                //Save image from SignaturePad
                var image = await LearnerSignaturePad.GetImageStreamAsync(SignatureImageFormat.Png);
                //saveSignature
                if (image != null)
                {
                    //convert signature to byte
                    byte[] stream;
                    using (MemoryStream memorystream = new MemoryStream())
                    {
                        image.Position = 0;
                        image.CopyTo(memorystream);
                        stream = memorystream.ToArray();
                    }
                    if (stream != null)
                    {
                        var base64Signature = Convert.ToBase64String(stream);
                        ((AssessmentSignatureViewModel)BindingContext).Assessment.LearnerSignature = base64Signature;
                        ((AssessmentSignatureViewModel)BindingContext).Assessment.LearnerSignedOn = DateTime.UtcNow;
                        //confirm and lock sections
                        ((AssessmentSignatureViewModel)BindingContext).LearnerConfirmButtonCommand();
                        ((AssessmentSignatureViewModel)BindingContext).UpdatePanelAndButtons();
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the assessor clear. The background, the strokes and both Learner fields are
        /// reset before the panels are refreshed.
        /// </summary>
        private void ClearBtnLearner_Clicked(object sender, EventArgs e)
        {
            LearnerSignaturePad.BackgroundImageView.Source = null;
            LearnerSignaturePad.Clear();
            ((AssessmentSignatureViewModel)BindingContext).Assessment.LearnerSignature = null;
            ((AssessmentSignatureViewModel)BindingContext).Assessment.LearnerSignedOn = null;
            ((AssessmentSignatureViewModel)BindingContext).UpdatePanelAndButtons();
        }

        /// <summary>
        /// Same sequence as the assessor handler, but it writes the Employer fields and calls
        /// EmployerConfirmButtonCommand.
        /// </summary>
        private async void SaveBtnEmployer_Clicked(object sender, EventArgs e)
        {
            if (((AssessmentSignatureViewModel)BindingContext).CanSign())
            {
                //Save image from SignaturePad
                var image = await EmployerSignaturePad.GetImageStreamAsync(SignatureImageFormat.Png);
                //saveSignature
                if (image != null)
                {
                    //convert signature to byte
                    byte[] stream;
                    using (MemoryStream memorystream = new MemoryStream())
                    {
                        image.Position = 0;
                        image.CopyTo(memorystream);
                        stream = memorystream.ToArray();
                    }
                    if (stream != null)
                    {
                        var base64Signature = Convert.ToBase64String(stream);
                        ((AssessmentSignatureViewModel)BindingContext).Assessment.EmployerSignature = base64Signature;
                        ((AssessmentSignatureViewModel)BindingContext).Assessment.EmployerSignedOn = DateTime.UtcNow;
                        //confirm and lock sections
                        ((AssessmentSignatureViewModel)BindingContext).EmployerConfirmButtonCommand();
                        ((AssessmentSignatureViewModel)BindingContext).UpdatePanelAndButtons();
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the assessor clear for the employer's pad and fields.
        /// </summary>
        private void ClearBtnEmployer_Clicked(object sender, EventArgs e)
        {
            EmployerSignaturePad.BackgroundImageView.Source = null;
            EmployerSignaturePad.Clear();
            ((AssessmentSignatureViewModel)BindingContext).Assessment.EmployerSignature = null;
            ((AssessmentSignatureViewModel)BindingContext).Assessment.EmployerSignedOn = null;
            ((AssessmentSignatureViewModel)BindingContext).UpdatePanelAndButtons();
        }

        /// <summary>
        /// Rebuilds the stored assessor PNG as the pad's background so a saved signature appears on
        /// reopening. A null string leaves the pad unchanged, and a string that is not valid Base64
        /// makes FromBase64String throw FormatException.
        /// </summary>
        private void ConvertBase64ToAssessorSignature()
        {
            var sig = ((AssessmentSignatureViewModel)BindingContext).Assessment.AssessorSignature;
            if (sig != null)
            {
                var encodedSignature = Convert.FromBase64String(sig);
                if (encodedSignature != null)
                {
                    MemoryStream memoryStream = new MemoryStream(encodedSignature);
                    if (memoryStream != null)
                    {
                        // The factory lambda captures the one MemoryStream built from the decoded
                        // bytes and hands that stream to the image source.
                        var image = ImageSource.FromStream(() => memoryStream);
                        if (image != null)
                        {
                            AssessorSignaturePad.BackgroundImageView.Source = image;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same decoding as the assessor version, but it reads LearnerSignature and targets the
        /// learner pad.
        /// </summary>
        private void ConvertBase64ToLearnerSignature()
        {
            var sig = ((AssessmentSignatureViewModel)BindingContext).Assessment.LearnerSignature;
            if (sig != null)
            { 
                var encodedSignature = Convert.FromBase64String(sig);
                if (encodedSignature != null)
                {
                    MemoryStream memoryStream = new MemoryStream(encodedSignature);
                    if (memoryStream != null)
                    {
                        var image = ImageSource.FromStream(() => memoryStream);
                        if (image != null)
                        {
                            LearnerSignaturePad.BackgroundImageView.Source = image;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same decoding as the assessor version, but it reads EmployerSignature and targets the
        /// employer pad.
        /// </summary>
        private void ConvertBase64ToEmployerSignature()
        {
            var sig = ((AssessmentSignatureViewModel)BindingContext).Assessment.EmployerSignature;
            if (sig != null)
            {
                var encodedSignature = Convert.FromBase64String(sig);
                if (encodedSignature != null)
                {
                    MemoryStream memoryStream = new MemoryStream(encodedSignature);
                    if (memoryStream != null)
                    {
                        var image = ImageSource.FromStream(() => memoryStream);
                        if (image != null)
                        {
                            EmployerSignaturePad.BackgroundImageView.Source = image;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Backgrounds are set before UpdatePanelAndButtons, and the pads are then handed to the
        /// view model, which keeps references to these exact controls.
        /// </summary>
        private void SetSignatures()
        {
            ConvertBase64ToAssessorSignature();
            ConvertBase64ToLearnerSignature();
            ConvertBase64ToEmployerSignature();
            ((AssessmentSignatureViewModel)BindingContext).UpdatePanelAndButtons();
            ((AssessmentSignatureViewModel)BindingContext).AssessorSignaturePad = AssessorSignaturePad;
            ((AssessmentSignatureViewModel)BindingContext).LearnerSignaturePad = LearnerSignaturePad;
            ((AssessmentSignatureViewModel)BindingContext).EmployerSignaturePad = EmployerSignaturePad;
        }

        /// <summary>
        /// Reacts only to ShowSyncDialogue. All other property names are ignored.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var vm = (AssessmentSignatureViewModel)BindingContext;

            if (e.PropertyName == nameof(AssessmentSignatureViewModel.ShowSyncDialogue))
            {
                if (!vm.ShowSyncDialogue)
                {
                    // The name must match the one used in Commit, or the spinning would not stop.
                    this.AbortAnimation("rotate");
                }
                else
                {
                    // Each turn lasts 1000 ms with a frame every 10 ms, so the spinner makes one
                    // full rotation per second. The repeat callback always returns true, so it
                    // spins until aborted, and the finished callback sets Rotation back to 0.
                    rotation.Commit(this, "rotate", length: 1000, rate: 10, easing: Easing.Linear, repeat: () => true, finished: (v, c) => SyncSpinner.Rotation = 0);
                }
            }
        }
    }
}
