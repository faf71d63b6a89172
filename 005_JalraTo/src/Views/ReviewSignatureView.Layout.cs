/*
 * Builds the review signature page in code. InitializeComponent sets the title and page style,
 * then BuildLayout creates the controls, binds each one by property name to
 * ReviewSignatureViewModel, and stacks them inside a scroll view. The assessor, learner and
 * employer sections all come from CreateSignatureSection, which takes the chevron, pad and buttons
 * that the page keeps in fields, plus that party's binding paths. Save and Clear taps go to
 * Clicked handlers on the page, not to commands. The choice dialogue and the sync panel sit in the
 * same stack and appear only when their bound flags are true.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Svg.Forms;
using SignaturePad.Forms;
using JalraTo.ViewModels;
using JalraTo.ViewTemplates;

namespace JalraTo.Views
{
    public partial class ReviewSignatureView : ContentPage
    {
        /// <summary>
        /// Refers to the page itself and is set at the start of BuildLayout. It and the other
        /// control fields below stay null until BuildLayout has run.
        /// </summary>
        private ReviewSignatureView ReviewSignatureViewPage;
        private SvgCachedImage AssessorChevron;
        private SvgCachedImage LearnerChevron;
        private SvgCachedImage EmployerChevron;
        /// <summary>
        /// Held in fields so that other members of the page can reach the pads after layout. Each
        /// pad is also pushed to the view model through its section's binding.
        /// </summary>
        private SignaturePadView AssessorSignaturePad;
        private SignaturePadView LearnerSignaturePad;
        private SignaturePadView EmployerSignaturePad;
        private Button SaveBtnAssessorSignaturePad;
        private Button ClearBtnAssessorSignaturePad;
        private Button SaveBtnLearnerSignaturePad;
        private Button ClearBtnLearnerSignaturePad;
        private Button SaveBtnEmployerSignaturePad;
        private Button ClearBtnEmployerSignaturePad;
        private SvgCachedImage SyncSpinner;

        /// <summary>
        /// Each resource key looked up here and in BuildLayout must exist in
        /// Application.Current.Resources, because the dictionary indexer throws on a missing key.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "Review Signature";
            Style = (Style)Application.Current.Resources["ContentPageNoNavigationBarGlobal"];
            BuildLayout();
        }

        private void BuildLayout()
        {
            ReviewSignatureViewPage = this;

            var progressImage = new SvgCachedImage();
            // None of these bindings names a source, so they resolve against whatever
            // BindingContext the page is given. Until a context is set they show defaults.
            progressImage.SetBinding(SvgCachedImage.SourceProperty, nameof(ReviewSignatureViewModel.CircleValue));

            var progressLabel = new Label();
            progressLabel.SetBinding(Label.TextProperty, nameof(ReviewSignatureViewModel.CircleOutOfValue));

            var unlockButton = new Button();
            unlockButton.SetBinding(Button.TextProperty, nameof(ReviewSignatureViewModel.EditUnlockText));
            // One button gets its text, its visibility and its command from the view model, so the
            // view model alone decides when unlocking is offered.
            unlockButton.SetBinding(VisualElement.IsVisibleProperty, nameof(ReviewSignatureViewModel.ShowEditUnlockButton));
            unlockButton.SetBinding(Button.CommandProperty, nameof(ReviewSignatureViewModel.UnlockButtonCommand));

            AssessorChevron = new SvgCachedImage();
            AssessorSignaturePad = new SignaturePadView();
            SaveBtnAssessorSignaturePad = new Button();
            ClearBtnAssessorSignaturePad = new Button();
            // The Clicked handlers are attached here because CreateSignatureSection sets only the
            // buttons' text and bindings.
            SaveBtnAssessorSignaturePad.Clicked += SaveBtnAssessor_Clicked;
            ClearBtnAssessorSignaturePad.Clicked += ClearBtnAssessor_Clicked;
            // All eleven arguments after the title are plain strings or controls in a fixed order.
            // Swapping two paths still compiles but binds the wrong property, so keep the order in
            // step with the parameter list.
            var assessorSection = CreateSignatureSection(
                "Assessor signature",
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
            SaveBtnLearnerSignaturePad.Clicked += SaveBtnLearner_Clicked;
            ClearBtnLearnerSignaturePad.Clicked += ClearBtnLearner_Clicked;
            var learnerSection = CreateSignatureSection(
                "Learner signature",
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
            SaveBtnEmployerSignaturePad.Clicked += SaveBtnEmployer_Clicked;
            ClearBtnEmployerSignaturePad.Clicked += ClearBtnEmployer_Clicked;
            var employerSection = CreateSignatureSection(
                "Employer signature",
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

            // Must be created before CreateSyncDialogue runs in the Content initializer below,
            // because that method adds this field as a child. The image is read from an embedded
            // resource and shown at a fixed 100 by 100.
            SyncSpinner = new SvgCachedImage
            {
                WidthRequest = 100,
                HeightRequest = 100,
                Source = SvgImageSource.FromResource("JalraTo.Resources.Svgs.menu.sync_charcoal.svg")
            };

            var backButton = new Button { Text = "Back", Style = (Style)Application.Current.Resources["ButtonWhiteLongText"] };
            backButton.SetBinding(Button.CommandProperty, nameof(ReviewSignatureViewModel.BackButtonCommand));
            var finishButton = new Button { Text = "Finish", Style = (Style)Application.Current.Resources["ButtonBlueLongText"] };
            finishButton.SetBinding(Button.CommandProperty, nameof(ReviewSignatureViewModel.FinishButtonCommand));

            // The navigation bar stays above the scroll view, so it remains in place while the
            // progress row, dialogues, signature sections and the Back and Finish buttons scroll.
            Content = new StackLayout
            {
                Children =
                {
                    new NavigationView(),
                    new ScrollView
                    {
                        Content = new StackLayout
                        {
                            Padding = 20,
                            Children =
                            {
                                new StackLayout
                                {
                                    Orientation = StackOrientation.Horizontal,
                                    Children = { progressImage, progressLabel, unlockButton }
                                },
                                CreateDialogue(),
                                CreateSyncDialogue(),
                                assessorSection,
                                learnerSection,
                                employerSection,
                                backButton,
                                finishButton
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// The choice shown once a signature is saved or Finish is tapped: each option shows only
        /// when the view model offers it.
        /// </summary>
        private static View CreateDialogue()
        {
            var dialogueText = new Label();
            dialogueText.SetBinding(Label.TextProperty, nameof(ReviewSignatureViewModel.DialogueText));
            // The first button passes null text, so its label comes from PassToButtonText. Sync
            // and save and Cancel pass no visibility path, so they show whenever the dialogue
            // itself shows.
            var dialogue = new StackLayout
            {
                Children =
                {
                    dialogueText,
                    CreateDialogueButton(null, nameof(ReviewSignatureViewModel.PassDeviceToButtonCommand), nameof(ReviewSignatureViewModel.ShowPassToButton)),
                    CreateDialogueButton("Finish now", nameof(ReviewSignatureViewModel.FinishNowButtonCommand), nameof(ReviewSignatureViewModel.ShowFinishNowButton)),
                    CreateDialogueButton("Finish online", nameof(ReviewSignatureViewModel.FinishOnlineButtonCommand), nameof(ReviewSignatureViewModel.ShowFinishOnlineButton)),
                    CreateDialogueButton("Continue later", nameof(ReviewSignatureViewModel.ContinueLaterButtonCommand), nameof(ReviewSignatureViewModel.ShowContinueLaterButton)),
                    CreateDialogueButton("Sync and save", nameof(ReviewSignatureViewModel.SyncAndSaveButtonCommand), null),
                    CreateDialogueButton("Cancel", nameof(ReviewSignatureViewModel.CancelDialogueButtonCommand), null)
                }
            };
            // Hiding this stack hides every button inside it, whatever each button's own
            // visibility flag says.
            dialogue.SetBinding(VisualElement.IsVisibleProperty, nameof(ReviewSignatureViewModel.ShowDialogue));
            return dialogue;
        }

        /// <summary>
        /// A dialogue button; with no text, the text comes from the view model's PassToButtonText.
        /// </summary>
        private static Button CreateDialogueButton(string text, string commandPath, string visiblePath)
        {
            var button = new Button { Text = text };
            // A null text is the signal to bind the label. A button given text keeps that fixed
            // string.
            if (text == null)
            {
                button.SetBinding(Button.TextProperty, nameof(ReviewSignatureViewModel.PassToButtonText));
            }
            button.SetBinding(Button.CommandProperty, commandPath);
            // With no path, IsVisible keeps its default of true.
            if (visiblePath != null)
            {
                button.SetBinding(VisualElement.IsVisibleProperty, visiblePath);
            }
            return button;
        }

        private View CreateSyncDialogue()
        {
            var progressLabel = new Label();
            progressLabel.SetBinding(Label.TextProperty, nameof(ReviewSignatureViewModel.ProgressLabel));
            var progressBar = new ProgressBar();
            // Xamarin.Forms clamps ProgressBar.Progress to the range 0 to 1, so ProgressValue
            // should be a fraction. For example, 0.25 fills a quarter of the bar.
            progressBar.SetBinding(ProgressBar.ProgressProperty, nameof(ReviewSignatureViewModel.ProgressValue));
            // Reuses the SyncSpinner field rather than making a new image, so the spinner the page
            // holds is the one shown here.
            var syncDialogue = new StackLayout
            {
                Children = { new Label { Text = "We are syncing your review, please wait" }, SyncSpinner, progressLabel, progressBar }
            };
            syncDialogue.SetBinding(VisualElement.IsVisibleProperty, nameof(ReviewSignatureViewModel.ShowSyncDialogue));
            return syncDialogue;
        }

        /// <summary>
        /// Assembles one collapsible signature block. The header row toggles the body through a
        /// bound command, and the body holds the pad and its Save and Clear buttons. Visibility is
        /// nested in three levels: availablePath shows the whole section, showSignaturePath shows
        /// the body, and showButtonsPath shows the buttons.
        /// </summary>
        private static View CreateSignatureSection(
            string title,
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
                Children = { chevron, new Label { Text = title } }
            };
            var headerTap = new TapGestureRecognizer();
            // Tapping anywhere on the header row, chevron or title, runs the view model's show
            // command for that party.
            headerTap.SetBinding(TapGestureRecognizer.CommandProperty, showCommandPath);
            header.GestureRecognizers.Add(headerTap);
            header.SetBinding(VisualElement.IsEnabledProperty, enablePath);

            var signaturePadHost = new ContentView { Content = signaturePad };
            // OneWayToSource copies the host's Content, the pad instance, into the view model
            // property. The view model thus gets the live pad, but setting that property never
            // swaps the pad on screen.
            signaturePadHost.SetBinding(ContentView.ContentProperty, signaturePadPath, BindingMode.OneWayToSource);
            // The header, pad, Save and Clear all bind IsEnabled to the same enablePath, so a
            // single view model flag locks or unlocks the whole section.
            signaturePad.SetBinding(VisualElement.IsEnabledProperty, enablePath);

            saveButton.Text = "Save";
            clearButton.Text = "Clear";
            saveButton.SetBinding(VisualElement.IsEnabledProperty, enablePath);
            // Save and Clear share one visibility path, so they always appear and disappear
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
            // The body is hidden on its own, apart from the section. For example, with Available
            // true and ShowSignature false, only the header row shows.
            body.SetBinding(VisualElement.IsVisibleProperty, showSignaturePath);

            var section = new StackLayout { Children = { header, body } };
            // When the availability flag is false, the whole section, header included, is hidden
            // whatever the inner flags say.
            section.SetBinding(VisualElement.IsVisibleProperty, availablePath);
            return section;
        }
    }
}
