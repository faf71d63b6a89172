using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Meldaro.Models.Database;
using Telerik.XamarinForms.RichTextEditor;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// The assessment's written evidence, edited as rich text; its page is AssessmentWrittenEvidenceView.
    /// The text is kept as the assessment's document version, which is saved and uploaded with it.
    /// </summary>
    public class AssessmentWrittenEvidenceViewModel : AssessmentBaseViewModel
    {
        public ICommand BackButtonCommand => new Command(OnBackButton);
        public ICommand NextButtonCommand => new Command(OnNextButton);

        /// <summary>
        /// The page's editor, used when the organisation writes evidence as HTML.
        /// </summary>
        public RadRichTextEditor RadRichTextEditor { get; set; }

        private RichTextSource _radRichTextSource;
        public RichTextSource RadRichTextSource
        {
            get { return _radRichTextSource; }
            set { SetProperty(ref _radRichTextSource, value); }
        }

        private string _writtenEvidence;
        public string WrittenEvidence
        {
            get { return _writtenEvidence; }
            set { SetProperty(ref _writtenEvidence, value); }
        }

        private bool _useHtmlEditor;
        public bool UseHtmlEditor
        {
            get { return _useHtmlEditor; }
            set { SetProperty(ref _useHtmlEditor, value); }
        }

        public AssessmentWrittenEvidenceViewModel()
        {
            Title = "Written Evidence";
        }

        private async void OnBackButton(object obj)
        {
            await _navigationService.GoBackAsync();
        }

        private async void OnNextButton(object obj)
        {
            await _navigationService.NavigateToAsync<AssessmentAttachmentsViewModel>(this);
        }

        public void OnAppearing()
        {
            if (!_appStateHolder.PoppingViews)
            {
                Assessment = _assessmentUtilService.LoadAssessment(0);
                if (Assessment != null)
                {
                    UseHtmlEditor = Assessment.UseHtmlEditor;
                    WrittenEvidence = Assessment.DocumentVersions?.LastOrDefault()?.Content;
                    RadRichTextSource = RichTextSource.FromString(WrittenEvidence ?? "");
                    UpdatePanelAndButtons();
                }
            }
        }

        /// <summary>
        /// Close pops back with PoppingViews set, so OnDisappearing would skip the save; what was
        /// typed is saved first.
        /// </summary>
        public override void OnNavigationCloseButton()
        {
            OnDisappearing();
            base.OnNavigationCloseButton();
        }

        public async void OnDisappearing()
        {
            if (!_appStateHolder.PoppingViews && Assessment != null && Enabled)
            {
                if (UseHtmlEditor && RadRichTextEditor != null)
                {
                    WrittenEvidence = await RadRichTextEditor.GetHtmlAsync();
                }

                // The latest version holds the text; a first text starts the assessment's first
                // version, written by the user.
                var version = Assessment.DocumentVersions?.LastOrDefault();
                if (version == null)
                {
                    if (string.IsNullOrEmpty(WrittenEvidence))
                    {
                        return;
                    }
                    version = new DocumentVersion { UserID = _appStateHolder.LoggedInUser.ID, CreatedOn = DateTime.UtcNow };
                    Assessment.DocumentVersions = new List<DocumentVersion> { version };
                }
                version.Content = WrittenEvidence;
                _assessmentUtilService.SaveAssessment(Assessment);
            }
        }

        /// <summary>
        /// An unlock or edit also decides again whether the text may be changed.
        /// </summary>
        public override void UpdatePanelAndButtons()
        {
            base.UpdatePanelAndButtons();
            Enabled = _assessmentUtilService.CanEditAssessment(Assessment);
        }
    }
}
