/*
 * Passes the page's rich text editor and its source to the view model each time the page appears,
 * and forwards appear and disappear events to it.
 */
using System.Linq;
using JalraTo.Behaviors;
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssessmentWrittenEvidenceView : ContentPage
    {
        public AssessmentWrittenEvidenceView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The page can appear many times, so the behavior is added only if none is attached
            // yet.
            if (!richTextEditor.Behaviors.OfType<PickImageBehavior>().Any())
                richTextEditor.Behaviors.Add(new PickImageBehavior());
            ((AssessmentWrittenEvidenceViewModel)BindingContext).RadRichTextEditor = richTextEditor;
            ((AssessmentWrittenEvidenceViewModel)BindingContext).RadRichTextSource = richTextEditor.Source;
            ((AssessmentWrittenEvidenceViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((AssessmentWrittenEvidenceViewModel)BindingContext).OnDisappearing();
        }
    }
}
