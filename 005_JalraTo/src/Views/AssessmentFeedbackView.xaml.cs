/*
 * Ties three rich text editors and an optional media element to the page's
 * AssessmentFeedbackViewModel while the page is shown. On appearing it gives each editor one
 * PickImageBehavior, hands the editors to the view model and calls its OnAppearing, then
 * subscribes to editor and media property changes. On disappearing it removes those subscriptions
 * and calls the view model's OnDisappearing. BindingContext must be an
 * AssessmentFeedbackViewModel, because every cast result is used without a null check.
 */
using JalraTo.Behaviors;
using JalraTo.ViewModels;
using System.ComponentModel;
using System.Linq;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssessmentFeedbackView : ContentPage
    {
        /// <summary>
        /// Keeps the media element read in OnAppearing, so OnDisappearing unsubscribes from that
        /// same instance even if the view model's property has changed since.
        /// </summary>
        MediaElement MediaElement;

        public AssessmentFeedbackView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // OnAppearing runs on each return to the page, so the type check keeps each editor to
            // a single PickImageBehavior.
            if (!assessorFeedbackRichTextEditor.Behaviors.OfType<PickImageBehavior>().Any())
                assessorFeedbackRichTextEditor.Behaviors.Add(new PickImageBehavior());
            if (!learnerFeedbackRichTextEditor.Behaviors.OfType<PickImageBehavior>().Any())
                learnerFeedbackRichTextEditor.Behaviors.Add(new PickImageBehavior());
            if (!employerFeedbackRichTextEditor.Behaviors.OfType<PickImageBehavior>().Any())
                employerFeedbackRichTextEditor.Behaviors.Add(new PickImageBehavior());

            (BindingContext as AssessmentFeedbackViewModel).AssessorFeedbackRichTextEditor = assessorFeedbackRichTextEditor;
            (BindingContext as AssessmentFeedbackViewModel).LearnerFeedbackRichTextEditor = learnerFeedbackRichTextEditor;
            (BindingContext as AssessmentFeedbackViewModel).EmployerFeedbackRichTextEditor = employerFeedbackRichTextEditor;

            (BindingContext as AssessmentFeedbackViewModel).OnAppearing();

            // Attached only after the view model's OnAppearing, so property changes made during
            // that call never reach the handler.
            assessorFeedbackRichTextEditor.PropertyChanged += RadRichTextEditor_TextChanged;
            learnerFeedbackRichTextEditor.PropertyChanged += RadRichTextEditor_TextChanged;
            employerFeedbackRichTextEditor.PropertyChanged += RadRichTextEditor_TextChanged;

            MediaElement = (BindingContext as AssessmentFeedbackViewModel).MediaElement;

            // With no media element, no media handlers are attached, and the matching check in
            // OnDisappearing skips their removal.
            if (MediaElement != null)
            {
                MediaElement.PropertyChanged += MediaElement_PropertyChanged;
                MediaElement.PropertyChanging += MediaElement_PropertyChanging;
            }
        }

        protected override void OnDisappearing()
        {
            // Removing the handlers stops a later appearance from attaching a second handler to
            // each editor.
            assessorFeedbackRichTextEditor.PropertyChanged -= RadRichTextEditor_TextChanged;
            learnerFeedbackRichTextEditor.PropertyChanged -= RadRichTextEditor_TextChanged;
            employerFeedbackRichTextEditor.PropertyChanged -= RadRichTextEditor_TextChanged;

            base.OnDisappearing();

            if (MediaElement != null)
            {
                MediaElement.PropertyChanged -= MediaElement_PropertyChanged;
                MediaElement.PropertyChanging -= MediaElement_PropertyChanging;
            }

            (BindingContext as AssessmentFeedbackViewModel).OnDisappearing();
        }

        private void MediaElement_PropertyChanging(object sender, Xamarin.Forms.PropertyChangingEventArgs e)
        {
        }

        private void MediaElement_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            MediaElement mediaElement = (MediaElement)sender;

            (BindingContext as AssessmentFeedbackViewModel).MediaElement_PropertyChanged(sender, e);
        }

        void RadRichTextEditor_TextChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only SelectionRange changes copy editor content back into the feedback; all other
            // editor property changes are ignored.
            if (e.PropertyName == "SelectionRange")
            {
                (BindingContext as AssessmentFeedbackViewModel).MapUIBackToFeedback();
            }
        }
    }
}
