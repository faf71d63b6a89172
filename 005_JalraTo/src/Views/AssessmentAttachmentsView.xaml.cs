using System;
using System.Linq;
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssessmentAttachmentsView : ContentPage
    {
        public AssessmentAttachmentsView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((AssessmentAttachmentsViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((AssessmentAttachmentsViewModel)BindingContext).OnDisappearing();
        }

        /// <summary>
        /// The view model hears of the tiles the user selects through its setter, which updates the
        /// remove button.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((AssessmentAttachmentsViewModel)BindingContext).SelectedEvidences = e.CurrentSelection.ToList();
        }

        private void OnAddEvidenceClicked(object sender, EventArgs e)
        {
            ((AssessmentAttachmentsViewModel)BindingContext).OnAddEvidenceButtonCommand();
        }

        private void OnRemoveEvidenceClicked(object sender, EventArgs e)
        {
            ((AssessmentAttachmentsViewModel)BindingContext).OnRemoveEvidenceButtonCommand();
        }
    }
}
