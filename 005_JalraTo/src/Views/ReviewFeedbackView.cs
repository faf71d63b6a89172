namespace JalraTo.Views
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ReviewFeedbackView : Xamarin.Forms.ContentPage
    {
        public ReviewFeedbackView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            assessorFeedbackRichTextEditor.Behaviors.Add(new Behaviors.PickImageBehavior());
            learnerFeedbackRichTextEditor.Behaviors.Add(new Behaviors.PickImageBehavior());
            employerFeedbackRichTextEditor.Behaviors.Add(new Behaviors.PickImageBehavior());

            ((ViewModels.ReviewFeedbackViewModel)BindingContext).AssessorFeedbackRichTextEditor = assessorFeedbackRichTextEditor;
            ((ViewModels.ReviewFeedbackViewModel)BindingContext).LearnerFeedbackRichTextEditor = learnerFeedbackRichTextEditor;
            ((ViewModels.ReviewFeedbackViewModel)BindingContext).EmployerFeedbackRichTextEditor = employerFeedbackRichTextEditor;

            ((ViewModels.ReviewFeedbackViewModel)BindingContext).OnAppearing();

            // Subscribed only after the view model's OnAppearing, so selection changes made while
            // it loads the editors are not copied back into the feedback.
            assessorFeedbackRichTextEditor.PropertyChanged += RadRichTextEditor_TextChanged;
            learnerFeedbackRichTextEditor.PropertyChanged += RadRichTextEditor_TextChanged;
            employerFeedbackRichTextEditor.PropertyChanged += RadRichTextEditor_TextChanged;
        }

        protected override void OnDisappearing()
        {
            // Removed here to match the subscriptions in OnAppearing, so a page that appears again
            // does not copy feedback twice per cursor move.
            assessorFeedbackRichTextEditor.PropertyChanged -= RadRichTextEditor_TextChanged;
            learnerFeedbackRichTextEditor.PropertyChanged -= RadRichTextEditor_TextChanged;
            employerFeedbackRichTextEditor.PropertyChanged -= RadRichTextEditor_TextChanged;

            base.OnDisappearing();
            ((ViewModels.ReviewFeedbackViewModel)BindingContext).OnDisappearing();
        }

        private void RadRichTextEditor_TextChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Feedback is copied back only when the cursor or selection moves; other property
            // changes on the editor are ignored.
            if (e.PropertyName == "SelectionRange")
            {
                ((ViewModels.ReviewFeedbackViewModel)BindingContext).MapUIBackToFeedback();
            }
        }
    }
}
