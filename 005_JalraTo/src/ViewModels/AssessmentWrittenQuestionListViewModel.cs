/*
 * Drives a list of written questions for the current assessment. When the page appears, it loads
 * the assessment and builds one display row per question on the assessment's form, pairing each
 * row with the saved answer and the first rule found for that question. When the page disappears,
 * it saves the assessment, and neither step runs while views are being popped. Selecting a row
 * opens the single-question view for that question's ID, and the back and next buttons move
 * through navigation.
 */
using Meldaro.Services.Database.Interfaces;
using JalraTo.Models;
using Meldaro.Models.Database;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using Ninject;
using System;
using System.Linq;

namespace JalraTo.ViewModels
{
    public class AssessmentWrittenQuestionListViewModel : AssessmentBaseViewModel
    {
        /// <summary>
        /// Resolved from the app's Ninject container when the view model is created, not injected
        /// through the constructor.
        /// </summary>
        private readonly IWrittenQuestionFormDataService _writtenQuestionFormDataService =
   App.Container.Get<IWrittenQuestionFormDataService>();

        private object _selectedQuestion;
        private List<WrittenQuestionUI> _writtenQuestionsList;
        /// <summary>
        /// Items are stored as object but are always WrittenQuestionUI here, which
        /// OnSelectionCommand relies on when it casts them back.
        /// </summary>
        private ObservableCollection<object> _writtenQuestionsUI;

        public async void OnSelectionCommand(object obj)
        {
            if (obj != null)
            {
                // The cast throws if the bound item is anything other than a WrittenQuestionUI.
                WrittenQuestionUI writtenQuestionUI = (WrittenQuestionUI)obj;
                await _navigationService.NavigateToAsync<AssessmentWrittenQuestionViewModel>(writtenQuestionUI.WrittenQuestionID, this);
            }
        }
        #region Commands
        public ICommand SelectedQuestionCommand
        {
            get
            {
                // Each read of the property builds a new Command instance.
                return new Command<object>(OnSelectionCommand);
            }
        }
        public ICommand BackButtonCommand { get { return new Command(OnBackButton); } }
        public ICommand NextButtonCommand { get { return new Command(OnNextButton); } }
        #endregion

        #region Public Properties
        public object SelectedQuestion
        {
            get { return _selectedQuestion; }
            set { SetProperty(ref _selectedQuestion, value); }
        }
        public List<WrittenQuestionUI> WrittenQuestionsList
        {
            get { return _writtenQuestionsList; }
            set { SetProperty(ref _writtenQuestionsList, value); }
        }
        public ObservableCollection<object> WrittenQuestionsUI
        {
            get { return _writtenQuestionsUI; }
            set { SetProperty(ref _writtenQuestionsUI, value); }
        }
        #endregion
        #region Constructor
        public AssessmentWrittenQuestionListViewModel()
        {
            Title = "Written Questions";
        }

        ~AssessmentWrittenQuestionListViewModel()
        {
        }
        #endregion

        #region Event Handlers
        private async void OnBackButton(object obj)
        {
             await _navigationService.GoBackAsync();
        }

        private async void OnNextButton(object obj)
        {
            await _navigationService.NavigateToAsync<AssessmentWrittenEvidenceViewModel>(this);
        }
        #endregion
        #region Recycle Methods
        // Delay saving until disappearing, which includes closing the app
        public void OnAppearing()
        {
            // When PoppingViews is set, the current Assessment and rows are kept as they are, with
            // no reload.
            if (!_appStateHolder.PoppingViews)
            {
                Assessment = _assessmentUtilService.LoadAssessment(0);
                SetUpUI();
            }
        }

        public void OnDisappearing()
        {
            // Uses the same PoppingViews guard as OnAppearing, so a pop neither loads nor saves.
            if (!_appStateHolder.PoppingViews)
                _assessmentUtilService.SaveAssessment(Assessment);
        }
        #endregion
        #region Helper Methods
        private void SetUpUI()
        {
            if (Assessment != null)
            {
                int? id = Assessment.FormID;
                // A null FormID makes the lifted comparison false, so a null or non-positive form
                // ID leaves WrittenQuestionsUI untouched.
                if (id > 0 && id != null)//Check if written answers is active and questions are available                
                {
                    WrittenQuestionForm writtenQuestionForm = _writtenQuestionFormDataService.GetWrittenQuestionFormByID((int)id);
                    // The collection is replaced before the form and Criteria checks, so a missing
                    // form or null Criteria shows an empty list rather than stale rows.
                    WrittenQuestionsUI = new ObservableCollection<object>();

                    if (writtenQuestionForm != null && Assessment.Criteria != null)
                    {
                        foreach (WrittenQuestion question in writtenQuestionForm.Questions)
                        {
                            // Only the first rule returned for the question is used. With no rule,
                            // RuleID becomes 0 and RuleName becomes an empty string; otherwise
                            // RuleName joins Ref and PlainText with a space, e.g. "1.2" and
                            // "Explain" give "1.2 Explain".
                            Rule rule = _writtenQuestionFormDataService.GetWrittenQuestionCriteriasByQuestionId((int)question.ID).FirstOrDefault();
                            if (question != null)
                            {
                                // Answer is null when the assessment has no answers list or none
                                // matches this question's ID.
                                WrittenQuestionsUI.Add(new WrittenQuestionUI
                                {
                                    Order = question.Order,
                                    WrittenQuestionMobileID = question.MobileID,
                                    WrittenQuestionID = (int)question.ID,
                                    Question = question.Question,
                                    Answer = Assessment.WrittenQuestionAnswers?.FirstOrDefault(a => a.WrittenQuestionID == question.ID)?.Answer,
                                    RuleID = rule?.ID ?? 0,
                                    RuleName = rule == null ? "" : rule.Ref + " " + rule.PlainText
                                });
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
