/*
 * A Xamarin.Forms page that hosts three feedback rich text editors (assessor, learner, employer)
 * and hands almost all of its state and behaviour to the ReviewFeedbackViewModel held in
 * BindingContext. The constructor sets up the chevrons and routes taps on each editor's edit
 * blocker to DisplayBluePanel. OnAppearing gives the three editor instances to the view model
 * before calling its OnAppearing, then listens for editor property changes. A selection change in
 * any editor calls MapUIBackToFeedback, and OnDisappearing removes those listeners. BindingContext
 * must already be a ReviewFeedbackViewModel when the page appears, since the direct casts throw
 * otherwise.
 */
using System.Linq;
using JalraTo.Resources;
using JalraTo.Shared;
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class ReviewFeedbackView : ContentPage
    {
        public ReviewFeedbackView ()
        {
            InitializeComponent ();
            // Every chevron gets the same rotation and the same key string, so the three section
            // arrows behave alike.
            this.AssessorChevron.SetAnimatedRotation (
                90,
                "workReviewSummaryArrow"
            );
            this.LearnerChevron.SetAnimatedRotation (
                90,
                "workReviewSummaryArrow"
            );
            this.EmployerChevron.SetAnimatedRotation (
                90,
                "workReviewSummaryArrow"
            );

            // Tapping a locked editor hits its edit blocker, and all three blockers share one
            // handler.
            this.assessorFeedbackRichTextEditor
                .EditBlocker
                .AddEventHandlerToEditBlocker (this.DisplayBluePanel);
            this.learnerFeedbackRichTextEditor
                .EditBlocker
                .AddEventHandlerToEditBlocker (this.DisplayBluePanel);
            this.employerFeedbackRichTextEditor
                .EditBlocker
                .AddEventHandlerToEditBlocker (this.DisplayBluePanel);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // OnAppearing can run several times on one page instance, for example after returning
            // from another page. The check keeps each editor to a single PickImageBehavior instead
            // of adding one more on every appearance.
            if (!assessorFeedbackRichTextEditor.Behaviors.OfType<Behaviors.PickImageBehavior>().Any())
                assessorFeedbackRichTextEditor.Behaviors.Add(new Behaviors.PickImageBehavior());
            if (!learnerFeedbackRichTextEditor.Behaviors.OfType<Behaviors.PickImageBehavior>().Any())
                learnerFeedbackRichTextEditor.Behaviors.Add(new Behaviors.PickImageBehavior());
            if (!employerFeedbackRichTextEditor.Behaviors.OfType<Behaviors.PickImageBehavior>().Any())
                employerFeedbackRichTextEditor.Behaviors.Add(new Behaviors.PickImageBehavior());

            ((ViewModels.ReviewFeedbackViewModel)BindingContext).AssessorFeedbackRichTextEditor = assessorFeedbackRichTextEditor;
            ((ViewModels.ReviewFeedbackViewModel)BindingContext).LearnerFeedbackRichTextEditor = learnerFeedbackRichTextEditor;
            ((ViewModels.ReviewFeedbackViewModel)BindingContext).EmployerFeedbackRichTextEditor = employerFeedbackRichTextEditor;

            ((ViewModels.ReviewFeedbackViewModel)BindingContext).OnAppearing();

            // These subscriptions are paired with the removals in OnDisappearing, so each visible
            // period holds exactly one handler per editor. Without the removals, every
            // reappearance would add another handler, and MapUIBackToFeedback would run once per
            // stacked handler.
            assessorFeedbackRichTextEditor.PropertyChanged += RadRichTextEditor_TextChanged;
            learnerFeedbackRichTextEditor.PropertyChanged += RadRichTextEditor_TextChanged;
            employerFeedbackRichTextEditor.PropertyChanged += RadRichTextEditor_TextChanged;
        }

        protected override void OnDisappearing()
        {
            // Unsubscribing first stops selection changes raised during teardown from calling back
            // into the view model.
            assessorFeedbackRichTextEditor.PropertyChanged -= RadRichTextEditor_TextChanged;
            learnerFeedbackRichTextEditor.PropertyChanged -= RadRichTextEditor_TextChanged;
            employerFeedbackRichTextEditor.PropertyChanged -= RadRichTextEditor_TextChanged;

            base.OnDisappearing();
            ((ViewModels.ReviewFeedbackViewModel)BindingContext).OnDisappearing();
        }

        /// <summary>
        /// Only changes to SelectionRange trigger MapUIBackToFeedback, and every other property
        /// notification is ignored. The sender is not examined, so a change in any of the three
        /// editors causes the same call.
        /// </summary>
        private void RadRichTextEditor_TextChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectionRange")
            {
                ((ViewModels.ReviewFeedbackViewModel)BindingContext).MapUIBackToFeedback();
            }
        }
        /// <summary>
        /// Closes the tapped blocker and then runs the view model's edit-unlock action with a null
        /// parameter. Both casts use "as", so a sender that is not an EditBlocker, or a missing
        /// view model, ends in a NullReferenceException.
        /// </summary>
        private void DisplayBluePanel (object sender, Telerik.XamarinForms.RichTextEditor.TapEventArgs e)
        {
            (sender as Telerik.XamarinForms.RichTextEditor.EditBlocker).CloseEditBlocker (0, 0);

            (this.BindingContext as ReviewFeedbackViewModel).EditUnlockButtonTapped (null);
        }


        /// <summary>
        /// Getters use "?.", so they return null when BindingContext is null, but setters
        /// dereference it directly and throw in that case. The setter also casts to SvgImageSource,
        /// so assigning any other ImageSource type throws InvalidCastException.
        /// </summary>
        public ImageSource CircleValue { get => ((ReviewFeedbackViewModel)this.BindingContext)?.CircleValue; set => (((ReviewFeedbackViewModel)this.BindingContext).CircleValue) = (FFImageLoading.Svg.Forms.SvgImageSource)value; }

        public string CircleOutOfValue { get => ((ReviewFeedbackViewModel)this.BindingContext)?.CircleOutOfValue; set => (((ReviewFeedbackViewModel)this.BindingContext).CircleOutOfValue) = value; }

        public string EditUnlockText { get => ((ReviewFeedbackViewModel)this.BindingContext)?.EditUnlockText; set => (((ReviewFeedbackViewModel)this.BindingContext).EditUnlockText) = value; }

        /// <summary>
        /// The "?? false" makes bool getters read false, not throw, while no view model is
        /// attached.
        /// </summary>
        public bool ShowEditUnlockButton { get => ((ReviewFeedbackViewModel)this.BindingContext)?.ShowEditUnlockButton ?? false; set => (((ReviewFeedbackViewModel)this.BindingContext).ShowEditUnlockButton) = value; }

        /// <summary>
        /// Command properties have only getters, so bindings can invoke the view model's commands
        /// but cannot replace them.
        /// </summary>
        public System.Windows.Input.ICommand UnlockButtonCommand { get => ((ReviewFeedbackViewModel)this.BindingContext)?.UnlockButtonCommand; }

        /// <summary>
        /// The assessor group forwards the active, inverted-show, show, enable and show-command
        /// values to the matching view model members.
        /// </summary>
        public bool AssessorFeedbackActive { get => ((ReviewFeedbackViewModel)this.BindingContext)?.AssessorFeedbackActive ?? false;
            set => (((ReviewFeedbackViewModel)this.BindingContext).AssessorFeedbackActive) = value; }

        public bool InvertShowAssessorFeedback { get => ((ReviewFeedbackViewModel)this.BindingContext)?.InvertShowAssessorFeedback ?? false; 
            set => (((ReviewFeedbackViewModel)this.BindingContext).InvertShowAssessorFeedback) = value; }

        public bool ShowAssessorFeedback { get => ((ReviewFeedbackViewModel)this.BindingContext)?.ShowAssessorFeedback ?? false;
            set => (((ReviewFeedbackViewModel)this.BindingContext).ShowAssessorFeedback) = value; }

        public System.Windows.Input.ICommand AssessorShowButtonCommand { get => ((ReviewFeedbackViewModel)this.BindingContext)?.AssessorShowButtonCommand; }

        public bool EnableAssessorFeedback { get => ((ReviewFeedbackViewModel)this.BindingContext)?.EnableAssessorFeedback ?? false;
            set => (((ReviewFeedbackViewModel)this.BindingContext).EnableAssessorFeedback) = value; }


        /// <summary>
        /// The learner group has no Invert property, unlike the assessor and employer groups, so
        /// only four values are forwarded for it.
        /// </summary>
        public bool LearnerFeedbackActive { get => ((ReviewFeedbackViewModel)this.BindingContext)?.LearnerFeedbackActive ?? false;
            set => (((ReviewFeedbackViewModel)this.BindingContext).LearnerFeedbackActive) = value; }

        public bool ShowLearnerFeedback { get => ((ReviewFeedbackViewModel)this.BindingContext)?.ShowLearnerFeedback ?? false;
            set => (((ReviewFeedbackViewModel)this.BindingContext).ShowLearnerFeedback) = value; }

        public System.Windows.Input.ICommand LearnerShowButtonCommand { get => ((ReviewFeedbackViewModel)this.BindingContext)?.LearnerShowButtonCommand; }

        public bool EnableLearnerFeedback { get => ((ReviewFeedbackViewModel)this.BindingContext)?.EnableLearnerFeedback ?? false;
            set => (((ReviewFeedbackViewModel)this.BindingContext).EnableLearnerFeedback) = value; }


        /// <summary>
        /// The employer group has the same five pass-throughs as the assessor group.
        /// </summary>
        public bool EmployerFeedbackActive { get => ((ReviewFeedbackViewModel)this.BindingContext)?.EmployerFeedbackActive ?? false;
            set => (((ReviewFeedbackViewModel)this.BindingContext).EmployerFeedbackActive) = value; }

        public bool InvertShowEmployerFeedback { get => ((ReviewFeedbackViewModel)this.BindingContext)?.InvertShowEmployerFeedback ?? false;
            set => (((ReviewFeedbackViewModel)this.BindingContext).InvertShowEmployerFeedback) = value; }

        public bool ShowEmployerFeedback { get => ((ReviewFeedbackViewModel)this.BindingContext)?.ShowEmployerFeedback ?? false; 
            set => (((ReviewFeedbackViewModel)this.BindingContext).ShowEmployerFeedback) = value; }

        public System.Windows.Input.ICommand EmployerShowButtonCommand { get => ((ReviewFeedbackViewModel)this.BindingContext)?.EmployerShowButtonCommand; }

        public bool EnableEmployerFeedback { get => ((ReviewFeedbackViewModel)this.BindingContext)?.EnableEmployerFeedback ?? false;
            set => (((ReviewFeedbackViewModel)this.BindingContext).EnableEmployerFeedback) = value; }
    }
}
