/*
 * Lets three parties (assessor, learner and employer) sign a review on three signature pads, each
 * signature kept on the view model's Review as a base64 PNG string with a UTC timestamp. When the
 * page appears, it passes the call to the view model, redraws any saved signatures as pad
 * background images, hands the pad controls to the view model, and spins a sync indicator in step
 * with ShowSyncDialogue. Each Save handler turns the pad's strokes into PNG bytes, encodes them,
 * stamps the time, then calls the view model's confirm command and UpdatePanelAndButtons. Each
 * Clear handler removes both the drawn image and the stored values.
 */
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReviewSignatureView
    {
        /// <summary>
        /// Rebuilt on every OnAppearing to turn SyncSpinner from 0 to 360 degrees;
        /// OnPropertyChanged starts and stops it under the name "rotate".
        /// </summary>
        Animation rotation;
        public ReviewSignatureView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            (BindingContext as ReviewSignatureViewModel).OnAppearing();
            // This runs after the view model's OnAppearing, so the pads show whatever Review holds
            // once that call returns.
            SetSignatures();

            // The animation is created before the PropertyChanged handler is attached, so the
            // handler has it ready the first time ShowSyncDialogue turns true.
            rotation = new Animation(v => SyncSpinner.Rotation = v, 0, 360);
            (BindingContext as ReviewSignatureViewModel).PropertyChanged += OnPropertyChanged;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            (BindingContext as ReviewSignatureViewModel).OnDisappearing();
        }

        /// <summary>
        /// Nothing happens if CanSign is false. A null image stream also skips the save and leaves
        /// Review as it was.
        /// </summary>
        private async void SaveBtnAssessor_Clicked(object sender, System.EventArgs e)
        {
            if ((BindingContext as ReviewSignatureViewModel).CanSign())
            {
                var stream = await AssessorSignaturePad.GetImageStreamAsync(SignaturePad.Forms.SignatureImageFormat.Png, false, false);
                if (stream != null)
                {
                    byte[] buffer = new byte[stream.Length];
                    if (buffer != null)
                    {
                        // The stream is rewound before the read so the whole image is copied from
                        // the start.
                        stream.Position = 0;
                        stream.Read(buffer, 0, (int)stream.Length);
                        // Base64 uses 4 characters for every 3 bytes, so a 12,000-byte PNG becomes
                        // a 16,000-character string.
                        string base64 = System.Convert.ToBase64String(buffer);
                        (BindingContext as ReviewSignatureViewModel).Review.AssessorSignature = base64;
                        (BindingContext as ReviewSignatureViewModel).Review.AssessorSignedOn = System.DateTime.UtcNow;

                        (BindingContext as ReviewSignatureViewModel).AssessorConfirmButtonCommand();
                        (BindingContext as ReviewSignatureViewModel).UpdatePanelAndButtons();
                    }
                }
            }
        }

        private void ClearBtnAssessor_Clicked(object sender, System.EventArgs e)
        {
            // A restored signature is shown as a background image, not as strokes, so Clear alone
            // would leave it visible; the source is emptied first.
            AssessorSignaturePad.BackgroundImageView.Source = null;
            AssessorSignaturePad.Clear();
            (BindingContext as ReviewSignatureViewModel).Review.AssessorSignature = null;
            (BindingContext as ReviewSignatureViewModel).Review.AssessorSignedOn = null;
            (BindingContext as ReviewSignatureViewModel).UpdatePanelAndButtons();
        }

        /// <summary>
        /// Same flow as the assessor save, but it writes LearnerSignature and LearnerSignedOn and
        /// calls LearnerConfirmButtonCommand.
        /// </summary>
        private async void SaveBtnLearner_Clicked(object sender, System.EventArgs e)
        {
            if ((BindingContext as ReviewSignatureViewModel).CanSign())
            {
                var stream = await LearnerSignaturePad.GetImageStreamAsync(SignaturePad.Forms.SignatureImageFormat.Png, false, false);
                if (stream != null)
                {
                    byte[] buffer = new byte[stream.Length];
                    if (buffer != null)
                    {
                        stream.Position = 0;
                        stream.Read(buffer, 0, (int)stream.Length);
                        string base64 = System.Convert.ToBase64String(buffer);                        
                        (BindingContext as ReviewSignatureViewModel).Review.LearnerSignature = base64;
                        (BindingContext as ReviewSignatureViewModel).Review.LearnerSignedOn = System.DateTime.UtcNow;

                        (BindingContext as ReviewSignatureViewModel).LearnerConfirmButtonCommand();
                        (BindingContext as ReviewSignatureViewModel).UpdatePanelAndButtons();
                    }                  
                }
            }
        }

        /// <summary>
        /// Same as the assessor clear, applied to the learner pad and the learner fields.
        /// </summary>
        private void ClearBtnLearner_Clicked(object sender, System.EventArgs e)
        {
            LearnerSignaturePad.BackgroundImageView.Source = null;
            LearnerSignaturePad.Clear();
            (BindingContext as ReviewSignatureViewModel).Review.LearnerSignature = null;
            (BindingContext as ReviewSignatureViewModel).Review.LearnerSignedOn = null;
            (BindingContext as ReviewSignatureViewModel).UpdatePanelAndButtons();
        }

        /// <summary>
        /// Same flow as the assessor save, but it writes EmployerSignature and EmployerSignedOn and
        /// calls EmployerConfirmButtonCommand.
        /// </summary>
        private async void SaveBtnEmployer_Clicked(object sender, System.EventArgs e)
        {
            if ((BindingContext as ReviewSignatureViewModel).CanSign())
            {
                var stream = await EmployerSignaturePad.GetImageStreamAsync(SignaturePad.Forms.SignatureImageFormat.Png, false, false);
                if (stream != null)
                {
                    byte[] buffer = new byte[stream.Length];
                    if (buffer != null)
                    {
                        stream.Position = 0;
                        stream.Read(buffer, 0, (int)stream.Length);
                        string base64 = System.Convert.ToBase64String(buffer);
                        (BindingContext as ReviewSignatureViewModel).Review.EmployerSignature = base64;
                        (BindingContext as ReviewSignatureViewModel).Review.EmployerSignedOn = System.DateTime.UtcNow;

                        (BindingContext as ReviewSignatureViewModel).EmployerConfirmButtonCommand();
                        (BindingContext as ReviewSignatureViewModel).UpdatePanelAndButtons();
                    }
                }
            }
        }

        /// <summary>
        /// Same as the assessor clear, applied to the employer pad and the employer fields.
        /// </summary>
        private void ClearBtnEmployer_Clicked(object sender, System.EventArgs e)
        {
            EmployerSignaturePad.BackgroundImageView.Source = null;
            EmployerSignaturePad.Clear();
            (BindingContext as ReviewSignatureViewModel).Review.EmployerSignature = null;
            (BindingContext as ReviewSignatureViewModel).Review.EmployerSignedOn = null;

            (BindingContext as ReviewSignatureViewModel).UpdatePanelAndButtons();
        }

        /// <summary>
        /// Shows a saved signature again by decoding the stored PNG into the pad's background
        /// image; the pad gets no strokes back. A null string leaves the pad untouched.
        /// </summary>
        private void ConvertBase64ToAssessorSignature()
        {
            string b64 = (BindingContext as ReviewSignatureViewModel).Review.AssessorSignature;
            if(b64 != null)
            {
                byte[] bytes = System.Convert.FromBase64String(b64);
                if(bytes != null)
                {                    
                    System.IO.MemoryStream ms = new System.IO.MemoryStream(bytes);
                    if (ms != null)
                    {
                        // The factory captures one MemoryStream and hands back that same instance
                        // whenever the image source asks for data.
                        var src = ImageSource.FromStream(() => ms);
                        if (src != null)
                        {
                            AssessorSignaturePad.BackgroundImageView.Source = src;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same decoding as the assessor version, reading LearnerSignature into the learner pad's
        /// background.
        /// </summary>
        private void ConvertBase64ToLearnerSignature()
        {
            string b64 = (BindingContext as ReviewSignatureViewModel).Review.LearnerSignature;
            if (b64 != null)
            {
                byte[] bytes = System.Convert.FromBase64String(b64);
                if (bytes != null)
                {
                    System.IO.MemoryStream ms = new System.IO.MemoryStream(bytes);
                    if (ms != null)
                    {
                        var src = ImageSource.FromStream(() => ms);
                        if (src != null)
                        {
                            LearnerSignaturePad.BackgroundImageView.Source = src;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same decoding as the assessor version, reading EmployerSignature into the employer pad's
        /// background.
        /// </summary>
        private void ConvertBase64ToEmployerSignature()
        {
            string b64 = (BindingContext as ReviewSignatureViewModel).Review.EmployerSignature;
            if (b64 != null)
            {
                byte[] bytes = System.Convert.FromBase64String(b64);
                if (bytes != null)
                {
                    System.IO.MemoryStream ms = new System.IO.MemoryStream(bytes);
                    if (ms != null)
                    {
                        var src = ImageSource.FromStream(() => ms);
                        if (src != null)
                        {
                            EmployerSignaturePad.BackgroundImageView.Source = src;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Images are restored first, then panels and buttons are refreshed. The pad controls are
        /// then handed to the view model so it can act on them directly.
        /// </summary>
        private void SetSignatures()
        {
            ConvertBase64ToAssessorSignature();
            ConvertBase64ToLearnerSignature();
            ConvertBase64ToEmployerSignature();
            (BindingContext as ReviewSignatureViewModel).UpdatePanelAndButtons();
            (BindingContext as ReviewSignatureViewModel).AssessorSignaturePad = AssessorSignaturePad;
            (BindingContext as ReviewSignatureViewModel).LearnerSignaturePad = LearnerSignaturePad;
            (BindingContext as ReviewSignatureViewModel).EmployerSignaturePad = EmployerSignaturePad;
        }

        /// <summary>
        /// Only ShowSyncDialogue is handled; changes to any other property are ignored.
        /// </summary>
        void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {            
            // A direct cast, unlike the "as" casts elsewhere, so a BindingContext of another type
            // throws InvalidCastException here.
            var viewModel = (ReviewSignatureViewModel)BindingContext;

            if (e.PropertyName == "ShowSyncDialogue")
            {
                // When the dialogue closes, the running rotation is stopped by name and the
                // spinner keeps its current angle.
                if (!viewModel.ShowSyncDialogue)
                {
                    this.AbortAnimation("rotate");
                    return;
                }
                // Each frame is 10 ms and each pass lasts 1000 ms with linear easing, so at 500 ms
                // the spinner is at 180 degrees. The repeat callback returns true, so the
                // animation loops until it is aborted. The finish callback sets the rotation back
                // to 0.
                rotation.Commit(this, "rotate", 10, 1000, Easing.Linear, (v, c) => SyncSpinner.Rotation = 0, () => true);
            }
        }
    }
}
