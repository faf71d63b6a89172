/*
 * Builds the signature area of the assessment page in code: an unlock button followed by three
 * collapsible sections for the assessor, the learner and the employer. Each section has a tappable
 * header (a label plus a chevron) above a body that holds a signature pad and a Save/Clear button
 * row. The state lives in the view model, because bindings by property name drive visibility,
 * enabled state, commands and chevron rotation. Expanding a section therefore means the view model
 * changing its Show...Signature property; nothing here toggles the UI directly. The method also
 * assigns the page's chevron, pad and button members as it builds, replacing whatever they held
 * before.
 */
using FFImageLoading.Svg.Forms;
using JalraTo.ViewModels;
using SignaturePad.Forms;
using Xamarin.Forms;

namespace JalraTo.Views
{
    public partial class AssessmentSignatureView : ContentPage
    {
        /// <summary>
        /// Returns one vertical StackLayout with no BindingContext of its own, so every binding
        /// inside resolves against the context the parent page passes down. nameof only supplies
        /// the property-name strings; a mismatched context makes the bindings fail quietly at
        /// runtime instead of at compile time.
        /// </summary>
        private View CreateSignatureSections()
        {
            // The unlock button's caption, visibility and command all come from the view model, so
            // the view decides nothing about when editing may be unlocked.
            var unlockButton = new Button();
            unlockButton.SetBinding(Button.TextProperty, nameof(AssessmentSignatureViewModel.EditUnlockText));
            unlockButton.SetBinding(VisualElement.IsVisibleProperty, nameof(AssessmentSignatureViewModel.ShowEditUnlockButton));
            unlockButton.SetBinding(Button.CommandProperty, nameof(AssessmentSignatureViewModel.UnlockButtonCommand));

            // Assessor
            AssessorChevron = new SvgCachedImage { HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.Center };
            // While ShowAssessorSignature is true, this trigger sets Rotation to 180 and flips the
            // chevron. When the value turns false, the trigger's setter is undone and Rotation
            // returns to its untriggered value, so the open and closed states need no second
            // trigger.
            var assessorChevronTrigger = new DataTrigger(typeof(SvgCachedImage))
            {
                Binding = new Binding(nameof(AssessmentSignatureViewModel.ShowAssessorSignature)),
                Value = true
            };
            assessorChevronTrigger.Setters.Add(new Setter { Property = VisualElement.RotationProperty, Value = 180d });
            AssessorChevron.Triggers.Add(assessorChevronTrigger);

            // The chevron's EndAndExpand option pushes it to the far right of this horizontal row,
            // with the label on the left.
            var assessorHeader = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { new Label { Text = "Assessor", VerticalOptions = LayoutOptions.Center }, AssessorChevron }
            };
            // The header is hidden when the assessor is not available. It is also disabled by
            // EnableAssessor, which stops the tap below from opening or closing the section.
            assessorHeader.SetBinding(VisualElement.IsVisibleProperty, nameof(AssessmentSignatureViewModel.AssessorAvailable));
            assessorHeader.SetBinding(VisualElement.IsEnabledProperty, nameof(AssessmentSignatureViewModel.EnableAssessor));
            // The gesture goes on the whole header, so a tap on the label, the chevron or the gap
            // between them runs AssessorShowButtonCommand.
            var assessorTap = new TapGestureRecognizer();
            assessorTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(AssessmentSignatureViewModel.AssessorShowButtonCommand));
            assessorHeader.GestureRecognizers.Add(assessorTap);

            AssessorSignaturePad = new SignaturePadView { HeightRequest = 200 };
            SaveBtnAssessorSignaturePad = new Button { Text = "Save" };
            // Only the command parameter is bound here: a tap passes the view model's
            // AssessorSignaturePad value, not the SignaturePadView created above.
            SaveBtnAssessorSignaturePad.SetBinding(Button.CommandParameterProperty, nameof(AssessmentSignatureViewModel.AssessorSignaturePad));
            SaveBtnAssessorSignaturePad.SetBinding(VisualElement.IsEnabledProperty, nameof(AssessmentSignatureViewModel.EnableAssessor));
            // The Save and Clear buttons have two separate gates: EnableAssessor greys them out,
            // and ShowAssessorSignatureButtons removes them from the layout.
            SaveBtnAssessorSignaturePad.SetBinding(VisualElement.IsVisibleProperty, nameof(AssessmentSignatureViewModel.ShowAssessorSignatureButtons));
            ClearBtnAssessorSignaturePad = new Button { Text = "Clear" };
            ClearBtnAssessorSignaturePad.SetBinding(VisualElement.IsEnabledProperty, nameof(AssessmentSignatureViewModel.EnableAssessor));
            ClearBtnAssessorSignaturePad.SetBinding(VisualElement.IsVisibleProperty, nameof(AssessmentSignatureViewModel.ShowAssessorSignatureButtons));

            var assessorBody = new StackLayout
            {
                Children =
                {
                    AssessorSignaturePad,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { SaveBtnAssessorSignaturePad, ClearBtnAssessorSignaturePad }
                    }
                }
            };
            // Visibility of the body is the collapse mechanism. The pad keeps its strokes while
            // hidden, because it is only made invisible and not removed from the tree.
            assessorBody.SetBinding(VisualElement.IsVisibleProperty, nameof(AssessmentSignatureViewModel.ShowAssessorSignature));

            // Learner
            LearnerChevron = new SvgCachedImage { HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.Center };
            // Same rotation trigger as the assessor chevron, keyed to ShowLearnerSignature.
            var learnerChevronTrigger = new DataTrigger(typeof(SvgCachedImage))
            {
                Binding = new Binding(nameof(AssessmentSignatureViewModel.ShowLearnerSignature)),
                Value = true
            };
            learnerChevronTrigger.Setters.Add(new Setter { Property = VisualElement.RotationProperty, Value = 180d });
            LearnerChevron.Triggers.Add(learnerChevronTrigger);

            var learnerHeader = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { new Label { Text = "Learner", VerticalOptions = LayoutOptions.Center }, LearnerChevron }
            };
            // Unlike the assessor header, this header binds only visibility and has no IsEnabled
            // binding, so EnableLearner does not block the tap on it.
            learnerHeader.SetBinding(VisualElement.IsVisibleProperty, nameof(AssessmentSignatureViewModel.LearnerAvailable));
            var learnerTap = new TapGestureRecognizer();
            learnerTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(AssessmentSignatureViewModel.LearnerShowButtonCommand));
            learnerHeader.GestureRecognizers.Add(learnerTap);

            LearnerSignaturePad = new SignaturePadView { HeightRequest = 200 };
            SaveBtnLearnerSignaturePad = new Button { Text = "Save" };
            // A tap on Save passes the view model's LearnerSignaturePad value as the parameter;
            // EnableLearner and ShowLearnerSignatureButtons gate both buttons, as in the assessor
            // section.
            SaveBtnLearnerSignaturePad.SetBinding(Button.CommandParameterProperty, nameof(AssessmentSignatureViewModel.LearnerSignaturePad));
            SaveBtnLearnerSignaturePad.SetBinding(VisualElement.IsEnabledProperty, nameof(AssessmentSignatureViewModel.EnableLearner));
            SaveBtnLearnerSignaturePad.SetBinding(VisualElement.IsVisibleProperty, nameof(AssessmentSignatureViewModel.ShowLearnerSignatureButtons));
            ClearBtnLearnerSignaturePad = new Button { Text = "Clear" };
            ClearBtnLearnerSignaturePad.SetBinding(VisualElement.IsEnabledProperty, nameof(AssessmentSignatureViewModel.EnableLearner));
            ClearBtnLearnerSignaturePad.SetBinding(VisualElement.IsVisibleProperty, nameof(AssessmentSignatureViewModel.ShowLearnerSignatureButtons));

            var learnerBody = new StackLayout
            {
                Children =
                {
                    LearnerSignaturePad,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { SaveBtnLearnerSignaturePad, ClearBtnLearnerSignaturePad }
                    }
                }
            };
            // The learner body expands and collapses with ShowLearnerSignature, independently of
            // the other two sections.
            learnerBody.SetBinding(VisualElement.IsVisibleProperty, nameof(AssessmentSignatureViewModel.ShowLearnerSignature));

            // Employer
            var employerSeparator = new BoxView { HeightRequest = 1 };
            // This one-unit-high line takes its visibility from AssessorAvailable, not
            // EmployerAvailable, so it can appear even when the employer header below it is
            // hidden.
            employerSeparator.SetBinding(VisualElement.IsVisibleProperty, nameof(AssessmentSignatureViewModel.AssessorAvailable));

            EmployerChevron = new SvgCachedImage { HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.Center };
            // Same rotation trigger again, keyed to ShowEmployerSignature.
            var employerChevronTrigger = new DataTrigger(typeof(SvgCachedImage))
            {
                Binding = new Binding(nameof(AssessmentSignatureViewModel.ShowEmployerSignature)),
                Value = true
            };
            employerChevronTrigger.Setters.Add(new Setter { Property = VisualElement.RotationProperty, Value = 180d });
            EmployerChevron.Triggers.Add(employerChevronTrigger);

            var employerHeader = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { new Label { Text = "Employer", VerticalOptions = LayoutOptions.Center }, EmployerChevron }
            };
            // As with the learner header, only visibility is bound, so EmployerAvailable hides the
            // whole header row but nothing disables its tap.
            employerHeader.SetBinding(VisualElement.IsVisibleProperty, nameof(AssessmentSignatureViewModel.EmployerAvailable));
            var employerTap = new TapGestureRecognizer();
            employerTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(AssessmentSignatureViewModel.EmployerShowButtonCommand));
            employerHeader.GestureRecognizers.Add(employerTap);

            EmployerSignaturePad = new SignaturePadView { HeightRequest = 200 };
            SaveBtnEmployerSignaturePad = new Button { Text = "Save" };
            // A tap on Save passes the view model's EmployerSignaturePad value; EnableEmployer and
            // ShowEmployerSignatureButtons gate both buttons.
            SaveBtnEmployerSignaturePad.SetBinding(Button.CommandParameterProperty, nameof(AssessmentSignatureViewModel.EmployerSignaturePad));
            SaveBtnEmployerSignaturePad.SetBinding(VisualElement.IsEnabledProperty, nameof(AssessmentSignatureViewModel.EnableEmployer));
            SaveBtnEmployerSignaturePad.SetBinding(VisualElement.IsVisibleProperty, nameof(AssessmentSignatureViewModel.ShowEmployerSignatureButtons));
            ClearBtnEmployerSignaturePad = new Button { Text = "Clear" };
            ClearBtnEmployerSignaturePad.SetBinding(VisualElement.IsEnabledProperty, nameof(AssessmentSignatureViewModel.EnableEmployer));
            ClearBtnEmployerSignaturePad.SetBinding(VisualElement.IsVisibleProperty, nameof(AssessmentSignatureViewModel.ShowEmployerSignatureButtons));

            var employerBody = new StackLayout
            {
                Children =
                {
                    EmployerSignaturePad,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { SaveBtnEmployerSignaturePad, ClearBtnEmployerSignaturePad }
                    }
                }
            };
            // The employer body follows ShowEmployerSignature, just as the other bodies follow
            // their own flags.
            employerBody.SetBinding(VisualElement.IsVisibleProperty, nameof(AssessmentSignatureViewModel.ShowEmployerSignature));

            // The order of the children sets the on-screen order, with each header directly above
            // its own body. Hidden children take no space in a StackLayout, so collapsed sections
            // close up with no gaps.
            return new StackLayout
            {
                Children =
                {
                    unlockButton,
                    assessorHeader,
                    assessorBody,
                    learnerHeader,
                    learnerBody,
                    employerSeparator,
                    employerHeader,
                    employerBody
                }
            };
        }
    }
}
