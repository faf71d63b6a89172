/*
 * Declares the written question form store contract: forms read by ID, mobile ID, author or
 * organisation; their questions, criteria rules and question text; answers keyed by assessment
 * mobile ID; and single or batch saves for forms, questions, answers and criteria.
 */
namespace Meldaro.Services.Database.Interfaces
{
    using System.Collections.Generic;

    using Meldaro.Models.Database;

    public interface IWrittenQuestionFormDataService
    {
        WrittenQuestionForm GetWrittenQuestionFormByMobileID(int mobileId);

        WrittenQuestionForm GetWrittenQuestionFormByID(int id);

        List<WrittenQuestionForm> GetWrittenQuestionFormsByAuthorID(int AuthorId);

        List<WrittenQuestionForm> GetWrittenQuestionFormsByOrganisationID(int Id);

        List<Rule> GetWrittenQuestionCriteriasByFormId(int writtenQuestionFormId);

        List<Rule> GetWrittenQuestionCriteriasByQuestionId(int questionId);

        List<WrittenQuestion> GetWrittenQuestionsByFormID(int formId);

        /// <summary>
        /// Returns one answer matched on an assessment mobile ID and a second mobile ID, where the
        /// next call lists all answers for that assessment.
        /// </summary>
        WrittenQuestionAnswer GetWrittenQuestionAnswerByAssMobIDWQID(int assessmentMobileID, int mobileID);

        List<WrittenQuestionAnswer> GetWrittenQuestionAnswersByAssMobID(int assessmentMobileID);

        string GetWrittenQuestionQuestion(int formId, int questionId);

        WrittenQuestionForm InsertUpdateWrittenQuestionForm(WrittenQuestionForm writtenQuestionForm);

        WrittenQuestion InsertUpdateWrittenQuestion(WrittenQuestion writtenQuestion);

        void InsertUpdateWrittenQuestionForms(List<WrittenQuestionForm> writtenQuestionForms);

        void InsertUpdateWrittenQuestions(int formId, List<WrittenQuestion> writtenQuestions);

        WrittenQuestionAnswer InsertUpdateWrittenQuestionAnswer(int assessmentMobileID, WrittenQuestionAnswer writtenQuestionAnswer);

        void InsertUpdateWrittenQuestionAnswers(int assessmentMobileID, List<WrittenQuestionAnswer> writtenQuestionAnswers);

        /// <summary>
        /// Two overloads: this one takes a question ID with criteria IDs as ints, while the next
        /// takes whole WrittenQuestion objects.
        /// </summary>
        void InsertWrittenQuestionCriteria(int WrittenQuestionID, List<int> writtenQuestionCriteria);

        void InsertWrittenQuestionCriteria(List<WrittenQuestion> writtenQuestion);
    }
}
