using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Svg.Forms;
using SignaturePad.Forms;
using JalraTo.ViewModels;
using JalraTo.ViewModels.Messages;
using Xamvvm;

namespace JalraTo.Views
{
    public partial class ReviewSignatureView : ContentPage
    {
        private void BuildLayout()
        {
            // Keeps a reference to this page so other code can reach the pad and button fields
            // built below.
            ReviewSignatureViewPage = this;

            var progressImage = new SvgCachedImage();
            // The progress image source comes from the view model, so the circle image changes as
            // signatures are completed.
            progressImage.SetBinding(SvgCachedImage.SourceProperty, nameof(ReviewSignatureViewModel.CircleValue));

            var progressLabel = new Label();
            progressLabel.SetBinding(Label.TextProperty, nameof(ReviewSignatureViewModel.CircleOutOfValue));

            var unlockButton = new Button();
            unlockButton.SetBinding(Button.TextProperty, nameof(ReviewSignatureViewModel.EditUnlockText));
            // The unlock button hides itself when the view model says no unlock is offered.
            unlockButton.SetBinding(VisualElement.IsVisibleProperty, nameof(ReviewSignatureViewModel.ShowEditUnlockButton));
            unlockButton.SetBinding(Button.CommandProperty, nameof(ReviewSignatureViewModel.UnlockButtonCommand));

            AssessorChevron = new SvgCachedImage();
            AssessorSignaturePad = new SignaturePadView();
            SaveBtnAssessorSignaturePad = new Button();
            ClearBtnAssessorSignaturePad = new Button();
            // Each section gets its own chevron, pad and buttons, created here and kept in fields,
            // then wired to the matching signer's properties by name.
            var assessorSection = CreateSignatureSection(
                AssessorChevron,
                AssessorSignaturePad,
                SaveBtnAssessorSignaturePad,
                ClearBtnAssessorSignaturePad,
                nameof(ReviewSignatureViewModel.AssessorAvailable),
                nameof(ReviewSignatureViewModel.ShowAssessorSignature),
                nameof(ReviewSignatureViewModel.EnableAssessor),
                nameof(ReviewSignatureViewModel.AssessorShowButtonCommand),
                nameof(ReviewSignatureViewModel.AssessorSignaturePad),
                nameof(ReviewSignatureViewModel.ShowAssessorSignatureButtons));

            LearnerChevron = new SvgCachedImage();
            LearnerSignaturePad = new SignaturePadView();
            SaveBtnLearnerSignaturePad = new Button();
            ClearBtnLearnerSignaturePad = new Button();
            var learnerSection = CreateSignatureSection(
                LearnerChevron,
                LearnerSignaturePad,
                SaveBtnLearnerSignaturePad,
                ClearBtnLearnerSignaturePad,
                nameof(ReviewSignatureViewModel.LearnerAvailable),
                nameof(ReviewSignatureViewModel.ShowLearnerSignature),
                nameof(ReviewSignatureViewModel.EnableLearner),
                nameof(ReviewSignatureViewModel.LearnerShowButtonCommand),
                nameof(ReviewSignatureViewModel.LearnerSignaturePad),
                nameof(ReviewSignatureViewModel.ShowLearnerSignatureButtons));

            EmployerChevron = new SvgCachedImage();
            EmployerSignaturePad = new SignaturePadView();
            SaveBtnEmployerSignaturePad = new Button();
            ClearBtnEmployerSignaturePad = new Button();
            var employerSection = CreateSignatureSection(
                EmployerChevron,
                EmployerSignaturePad,
                SaveBtnEmployerSignaturePad,
                ClearBtnEmployerSignaturePad,
                nameof(ReviewSignatureViewModel.EmployerAvailable),
                nameof(ReviewSignatureViewModel.ShowEmployerSignature),
                nameof(ReviewSignatureViewModel.EnableEmployer),
                nameof(ReviewSignatureViewModel.EmployerShowButtonCommand),
                nameof(ReviewSignatureViewModel.EmployerSignaturePad),
                nameof(ReviewSignatureViewModel.ShowEmployerSignatureButtons));

            SyncSpinner = new SvgCachedImage();

            // The scroll view keeps all three open sections and the spinner reachable on small
            // screens.
            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children = { progressImage, progressLabel, unlockButton }
                        },
                        assessorSection,
                        learnerSection,
                        employerSection,
                        SyncSpinner
                    }
                }
            };
        }

        /// <summary>
        /// Builds one collapsible signer section. Visibility is nested: the whole section shows
        /// only when the available path is true, and the pad with its buttons shows only when the
        /// show-signature path is also true.
        /// </summary>
        private static View CreateSignatureSection(
            SvgCachedImage chevron,
            SignaturePadView signaturePad,
            Button saveButton,
            Button clearButton,
            string availablePath,
            string showSignaturePath,
            string enablePath,
            string showCommandPath,
            string signaturePadPath,
            string showButtonsPath)
        {
            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { chevron }
            };
            var headerTap = new TapGestureRecognizer();
            // The tap command comes from a binding, so a section with no command bound simply
            // ignores taps.
            headerTap.SetBinding(TapGestureRecognizer.CommandProperty, showCommandPath);
            header.GestureRecognizers.Add(headerTap);
            // The same enable path gates the header tap, the pad and both buttons, so a locked
            // signer can neither expand the section nor draw, save or clear.
            header.SetBinding(VisualElement.IsEnabledProperty, enablePath);

            var signaturePadHost = new ContentView { Content = signaturePad };
            // OneWayToSource pushes the pad hosted here into the view model's pad property, so the
            // view model can read or clear the strokes itself; the view model never replaces the
            // pad shown.
            signaturePadHost.SetBinding(ContentView.ContentProperty, signaturePadPath, BindingMode.OneWayToSource);
            signaturePad.SetBinding(VisualElement.IsEnabledProperty, enablePath);

            saveButton.SetBinding(VisualElement.IsEnabledProperty, enablePath);
            // Save and clear share a visibility path, so they always appear and disappear
            // together.
            saveButton.SetBinding(VisualElement.IsVisibleProperty, showButtonsPath);

            clearButton.SetBinding(VisualElement.IsEnabledProperty, enablePath);
            clearButton.SetBinding(VisualElement.IsVisibleProperty, showButtonsPath);

            var body = new StackLayout
            {
                Children =
                {
                    signaturePadHost,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { saveButton, clearButton }
                    }
                }
            };
            // Hiding the body leaves the header visible, so tapping it can show the pad again.
            body.SetBinding(VisualElement.IsVisibleProperty, showSignaturePath);

            var section = new StackLayout { Children = { header, body } };
            section.SetBinding(VisualElement.IsVisibleProperty, availablePath);
            return section;
        }
    }
}
