/*
 * Code-behind for a Xamarin.Forms page that lends its two rich text editors to the bound
 * PlanFeedbackViewModel and sends editor changes back to it. Appearing assigns the editors, runs
 * the view model's OnAppearing, then subscribes; disappearing unsubscribes first.
 */
using JalraTo.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PlanFeedbackView : ContentPage
    {
        public static PlanFeedbackViewModel VM { get; set; }
        
        public PlanFeedbackView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            ((PlanFeedbackViewModel)BindingContext).AssessorFeedbackRichTextEditor = assessorFeedbackRichTextEditor;
            ((PlanFeedbackViewModel)BindingContext).LearnerFeedbackRichTextEditor = learnerFeedbackRichTextEditor;

            ((PlanFeedbackViewModel)BindingContext).OnAppearing();
            // Subscribing after the view model's OnAppearing keeps changes raised during that call
            // from reaching the handler.
            assessorFeedbackRichTextEditor.PropertyChanged += RadRichTextEditor_TextChanged;
            learnerFeedbackRichTextEditor.PropertyChanged += RadRichTextEditor_TextChanged;

        }

        protected override void OnDisappearing()
        {
            // Each appearance adds a handler, so removing it here stops duplicate calls on the
            // next visit.
            assessorFeedbackRichTextEditor.PropertyChanged -= RadRichTextEditor_TextChanged;
            learnerFeedbackRichTextEditor.PropertyChanged -= RadRichTextEditor_TextChanged;
            base.OnDisappearing();
            ((PlanFeedbackViewModel)BindingContext).OnDisappearing();
        }


        private void RadRichTextEditor_TextChanged(object sender, System.EventArgs e)
        {
            // PropertyChanged fires for any editor property, not only text. So the feedback is
            // remapped on every change while Setup is true.
            if (((PlanFeedbackViewModel)BindingContext).Setup)
            {
                Console.WriteLine("RadRichTextEditor_TextChanged");
                ((PlanFeedbackViewModel)BindingContext).MapUIBackToFeedback();
            }
        }
    }
}
