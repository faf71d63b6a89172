/*
 * Shows one written question of the draft assessment and saves its answer. OnAppearing reads the
 * question text from the assessment's form, using the int question ID passed as the parameter, and
 * reads any answer already stored under the assessment's MobileID. OnDisappearing writes that same
 * answer object back. It only has something to save after OnAppearing has loaded a question.
 */
using System;
using System.Windows.Input;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using Ninject;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// One written question of the assessment (its parameter is the question's ID) and the answer to it.
    /// The answer is saved whenever the page is left.
    /// </summary>
    public class AssessmentWrittenQuestionViewModel : AssessmentBaseViewModel
    {
        private readonly IWrittenQuestionFormDataService _writtenQuestionFormDataService = App.Container.Get<IWrittenQuestionFormDataService>();

        /// <summary>
        /// Stays null until OnAppearing finds an assessment that has a form and an int parameter.
        /// While it is null, OnDisappearing saves nothing.
        /// </summary>
        private WrittenQuestionAnswer _writtenQuestionAnswer;

        public ICommand BackButtonCommand => new Command(OnBackButton);

        private string _question;
        public string Question
        {
            get { return _question; }
            set { SetProperty(ref _question, value); }
        }

        private string _answer;
        public string Answer
        {
            get { return _answer; }
            set { SetProperty(ref _answer, value); }
        }

        public AssessmentWrittenQuestionViewModel()
        {
            Title = "Written Question";
        }

        private async void OnBackButton(object obj)
        {
            await _navigationService.GoBackAsync();
        }

        /// <summary>
        /// Loads the question from the assessment's form and the answer given so far, or starts a
        /// blank one.
        /// </summary>
        public void OnAppearing()
        {
            Assessment = _assessmentUtilService.LoadAssessment(0);
            // A parameter of any other type, such as null, leaves the page blank.
            if (Assessment != null && Assessment.FormID.HasValue && Parameter is int questionId)
            {
                Question = _writtenQuestionFormDataService.GetWrittenQuestionQuestion(Assessment.FormID.Value, questionId);
                // A blank answer carries only the question ID, so the later save links it to this
                // question.
                _writtenQuestionAnswer = _writtenQuestionFormDataService.GetWrittenQuestionAnswerByAssMobIDWQID(Assessment.MobileID, questionId)
                    ?? new WrittenQuestionAnswer { WrittenQuestionID = questionId };
                Answer = _writtenQuestionAnswer.Answer;
                Enabled = _assessmentUtilService.CanEditAssessment(Assessment);
                UpdatePanelAndButtons();
            }
        }

        public void OnDisappearing()
        {
            // An unchanged answer is not written again. A locked assessment (Enabled false) writes
            // nothing, even if the text was edited.
            if (_writtenQuestionAnswer != null && Enabled && _writtenQuestionAnswer.Answer != Answer)
            {
                _writtenQuestionAnswer.Answer = Answer;
                // The modified time is recorded in UTC.
                _writtenQuestionAnswer.ModifiedOn = DateTime.UtcNow;
                _writtenQuestionFormDataService.InsertUpdateWrittenQuestionAnswer(Assessment.MobileID, _writtenQuestionAnswer);
            }
        }
    }
}
