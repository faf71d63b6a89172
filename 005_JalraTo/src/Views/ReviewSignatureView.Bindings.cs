using JalraTo.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamvvm;

namespace JalraTo.Views
{
    /// <summary>
    /// Review Signature View
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReviewSignatureView : ContentPage
    {
        /// <inheritdoc/>
        public ReviewSignatureView()
            : base()
        {
            //Initialize components
            InitializeComponent();

            //Update interface when EnableEmployer is updated
            this.Bind(nameof(ReviewSignatureViewModel.EnableEmployer), () => ReviewSignatureViewModel?.EnableEmployer == true ? ReviewSignatureViewModel?.ShowEmployerSignatureButtons ?? false : false, (v) =>
            {
                // This handler runs when EnableEmployer changes, but v already combines both
                // flags. The buttons are enabled only when EnableEmployer is true and
                // ShowEmployerSignatureButtons is true. A missing view model gives false, so the
                // buttons start hidden and disabled.
                EmployerSignatureSelect.IsEnabled = v;
                // Visibility uses the same value as IsEnabled, so the buttons are never visible
                // while disabled or enabled while hidden. The handler for
                // ShowEmployerSignatureButtons below must apply the same rule. Otherwise,
                // whichever of the two properties changed last would decide on its own.
                EmployerSignatureSelect.IsVisible = v;
            });

            //Update Employer Signature Buttons View when ShowEmployerSignatureButtons is updated
            this.Bind(nameof(ReviewSignatureViewModel.ShowEmployerSignatureButtons), () => ReviewSignatureViewModel?.ShowEmployerSignatureButtons ?? false, (v) =>
            {
                // Here v is only ShowEmployerSignatureButtons, so EnableEmployer is checked again.
                // Without this check, showing the buttons would enable them for an employer who is
                // not allowed to sign. If EnableEmployer is false or the view model is null, the
                // result is always false, whatever v is.
                EmployerSignatureSelect.IsEnabled = ReviewSignatureViewModel?.EnableEmployer == true ? v : false;
                // This repeats the IsEnabled rule so both handlers leave the buttons in the same
                // state. For example, EnableEmployer true with ShowEmployerSignatureButtons false
                // hides the buttons, and setting it to true shows them. If EnableEmployer is
                // false, they stay hidden either way.
                EmployerSignatureSelect.IsVisible = ReviewSignatureViewModel?.EnableEmployer == true ? v : false;
            });

            //Update the Employer Signature Pad is enabled when EnableEmployer is updated
            this.Bind(nameof(ReviewSignatureViewModel.EnableEmployer), () => ReviewSignatureViewModel?.EnableEmployer ?? false, (v) => EmployerSignaturePad.IsEnabled = v);

            //Update Employer Signature Pad IsVisible property when ShowEmployerSignatureButtons is updated
            this.Bind(nameof(ReviewSignatureViewModel.ShowEmployerSignatureButtons), () => ReviewSignatureViewModel?.ShowEmployerSignatureButtons ?? false, (v) => EmployerSignaturePad.IsVisible = (v == false && ReviewSignatureViewModel?.EnableEmployer == true));

            //Update Employer Signature Pad IsVisible property when ShowEmployerSignature is updated
            this.Bind(nameof(ReviewSignatureViewModel.ShowEmployerSignature), () => ReviewSignatureViewModel?.ShowEmployerSignature ?? false, (v) => EmployerSignaturePad.IsVisible = (v));

            //Update the Back Button Clicked command when it changes for the text mode
            this.Bind(nameof(ReviewSignatureViewModel.BackButtonCommand), () => ReviewSignatureViewModel?.BackButtonCommand, (v) => contentPageBackButtonViewTextMode.BackButtonClicked = v);

            //Update the Finish Button Clicked command when it changes for the text mode
            this.Bind(nameof(ReviewSignatureViewModel.FinishButtonCommand), () => ReviewSignatureViewModel?.FinishButtonCommand, (v) => contentPageBackButtonViewTextMode.FinishButtonClicked = v);

            //Update the View for Edit and Finish buttons when ShowDialogue is updated
            this.Bind(nameof(ReviewSignatureViewModel.ShowDialogue), () => ReviewSignatureViewModel?.ShowDialogue ?? false, (v) => frameViewEditFinishButtons.IsVisible = v == false);

            //Update the View for dialogue when ShowDialogue is updated
            this.Bind(nameof(ReviewSignatureViewModel.ShowDialogue), () => ReviewSignatureViewModel?.ShowDialogue ?? false, (v) => frameViewPopup.IsVisible = v);

            //Update the Cancel Button Clicked command when it changes for the dialogue
            this.Bind(nameof(ReviewSignatureViewModel.CancelDialogueButtonCommand), () => ReviewSignatureViewModel?.CancelDialogueButtonCommand, (v) => buttonCancelAndSyncLater.SetValue(Telerik.XamarinForms.Input.Button.CommandProperty, v));

            //Update the label when Dialogue text is updated
            this.Bind(nameof(ReviewSignatureViewModel.DialogueText), () => ReviewSignatureViewModel?.DialogueText, (v) => labelViewSyncDialogue.Text = v);

            //Update the Confirmation Button Clicked command when it changes for the dialogue
            this.Bind(nameof(ReviewSignatureViewModel.SyncAndSaveButtonCommand), () => ReviewSignatureViewModel?.SyncAndSaveButtonCommand, (v) => buttonSyncAndSave.SetValue(Telerik.XamarinForms.Input.Button.CommandProperty, v));

            //Update the button when PassToButtonText is updated
            this.Bind(nameof(ReviewSignatureViewModel.PassToButtonText), () => ReviewSignatureViewModel?.PassToButtonText, (v) => buttonPassTo.Text = v);

            //Update the button when ShowPassToButton is updated
            this.Bind(nameof(ReviewSignatureViewModel.ShowPassToButton), () => ReviewSignatureViewModel?.ShowPassToButton ?? false, (v) => buttonPassTo.IsVisible = v);

            //Update the Confirmation Button Clicked command when it changes
            this.Bind(nameof(ReviewSignatureViewModel.PassDeviceToButtonCommand), () => ReviewSignatureViewModel?.PassDeviceToButtonCommand, (v) => buttonPassTo.SetValue(Telerik.XamarinForms.Input.Button.CommandProperty, v));

            //Update the button when ShowContinueLaterButton is updated
            this.Bind(nameof(ReviewSignatureViewModel.ShowContinueLaterButton), () => ReviewSignatureViewModel?.ShowContinueLaterButton ?? false, (v) => buttonContinueLater.IsVisible = v);

            //Update the Confirmation Button Clicked command when it changes for save
            this.Bind(nameof(ReviewSignatureViewModel.ContinueLaterButtonCommand), () => ReviewSignatureViewModel?.ContinueLaterButtonCommand, (v) => buttonContinueLater.SetValue(Telerik.XamarinForms.Input.Button.CommandProperty, v));

            //Update the button when ShowFinishNowButton is updated
            this.Bind(nameof(ReviewSignatureViewModel.ShowFinishNowButton), () => ReviewSignatureViewModel?.ShowFinishNowButton ?? false, (v) => buttonFinishNow.IsVisible = v);

            //Update the Confirmation Button Clicked command when it changes for finish now
            this.Bind(nameof(ReviewSignatureViewModel.FinishNowButtonCommand), () => ReviewSignatureViewModel?.FinishNowButtonCommand, (v) => buttonFinishNow.SetValue(Telerik.XamarinForms.Input.Button.CommandProperty, v));

            //Update the button when ShowFinishOnlineButton is updated
            this.Bind(nameof(ReviewSignatureViewModel.ShowFinishOnlineButton), () => ReviewSignatureViewModel?.ShowFinishOnlineButton ?? false, (v) => buttonFinishOnline.IsVisible = v);

            //Update the Confirmation Button Clicked command when it changes for finish online
            this.Bind(nameof(ReviewSignatureViewModel.FinishOnlineButtonCommand), () => ReviewSignatureViewModel?.FinishOnlineButtonCommand, (v) => buttonFinishOnline.SetValue(Telerik.XamarinForms.Input.Button.CommandProperty, v));

            //Update the sync popup container when ShowSyncDialogue is updated
            this.Bind(nameof(ReviewSignatureViewModel.ShowSyncDialogue), () => ReviewSignatureViewModel?.ShowSyncDialogue ?? false, (v) => frameViewSyncPopup.IsVisible = v);

            //Update the ProgressView label when ProgressLabel is updated
            this.Bind(nameof(ReviewSignatureViewModel.ProgressLabel), () => ReviewSignatureViewModel?.ProgressLabel, (v) => labelViewSyncDialogueProgress.Text = v);

            //Update the ProgressView value when ProgressValue is updated
            this.Bind(nameof(ReviewSignatureViewModel.ProgressValue), () => ReviewSignatureViewModel?.ProgressValue ?? 0, (v) => labelViewSyncDialogueProgress.ProgressValue = v);
        }
    }
}
