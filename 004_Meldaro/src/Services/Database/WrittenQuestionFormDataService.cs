using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using SQLite;
using System.Collections.Generic;
using System.Linq;

namespace Meldaro.Services.Database
{
    public class WrittenQuestionFormDataService : IWrittenQuestionFormDataService
    {
        private readonly IDatabaseConnectionService _connection;
        private readonly IRuleDataService _ruleDataService;

        /// <summary>
        /// Each read builds a new query over the main connection, so no query state is shared
        /// between calls.
        /// </summary>
        private TableQuery<WrittenQuestionForm> WrittenQuestionForm
        {
            get
            {
                return _connection.DbMain.WrittenQuestionForm;
            }
        }

        private TableQuery<WrittenQuestion> WrittenQuestion
        {
            get
            {
                return _connection.DbMain.WrittenQuestion;
            }
        }

        private TableQuery<WrittenQuestionCriteria> WrittenQuestionCriteria
        {
            get
            {
                return _connection.DbMain.WrittenQuestionCriteria;
            }
        }

        public WrittenQuestionFormDataService(IDatabaseConnectionService databaseConnectionService, IRuleDataService ruleDataService)
        {
            _connection = databaseConnectionService;
            _ruleDataService = ruleDataService;
        }

        /// <summary>
        /// Gets the saved written form by MobileID.
        /// </summary>
        /// <param name="mobileId">Mobile Identifier.</param>
        /// <returns>The Saved Writen Form requested.</returns>
        public WrittenQuestionForm GetWrittenQuestionFormByMobileID(int mobileId)
        {
            var writtenQuestionForm = _connection.DbMain.WrittenQuestionForm.FirstOrDefault(e => (e.MobileID == mobileId));

            if (writtenQuestionForm != null)
            {
                // Questions are loaded with their own query and set on the form, which the forms
                // table does not hold.
                writtenQuestionForm.Questions = GetWrittenQuestionsByFormID(writtenQuestionForm.ID);
            }

            return writtenQuestionForm;
        }

        /// <summary>
        /// Gets the saved written form.
        /// </summary>
        /// <param name="Id">Identifier.</param>
        /// <returns>The Saved Writen Form requested.</returns>
        public WrittenQuestionForm GetWrittenQuestionFormByID(int Id)
        {
            var writtenQuestionForm = _connection.DbMain.WrittenQuestionForm.FirstOrDefault(e => (e.ID == Id));

            if(writtenQuestionForm != null)
            {
                writtenQuestionForm.Questions = GetWrittenQuestionsByFormID(writtenQuestionForm.ID);
            }

            return writtenQuestionForm;
        }

        /// <summary>
        /// Gets the written forms by author identifier.
        /// </summary>
        /// <param name="AuthorId">Author identifier.</param>
        /// <returns>>The Saved Writen Forms requested.</returns>
        public List<WrittenQuestionForm> GetWrittenQuestionFormsByAuthorID(int AuthorId)
        {
            var writtenQuestionForms = WrittenQuestionForm.Where(e => (e.AuthorID == AuthorId)).ToList();

            // Each form runs its own question query, so N forms take N+1 queries.
            foreach (var form in writtenQuestionForms)
            {
                // Rows read with ToList are not null, so every form here gets its questions.
                if(form != null)
                {
                    form.Questions = GetWrittenQuestionsByFormID(form.ID);
                }
            }

            return writtenQuestionForms;
        }

        /// <summary>
        /// Gets the written forms by organisation identifier.
        /// </summary>
        /// <param name="Id">Identifier.</param>
        /// <returns>>The Saved Writen Forms requested.</returns>
        public List<WrittenQuestionForm> GetWrittenQuestionFormsByOrganisationID(int Id)
        {
            // Only forms with AuthorID 0 count as organisation forms. Forms with an author are
            // left to the author lookup.
            var writtenQuestionForms = WrittenQuestionForm.Where(e => (e.OrganisationID == Id && e.AuthorID == 0)).ToList();

            foreach (var form in writtenQuestionForms)
            {
                if (form != null)
                {
                    form.Questions = GetWrittenQuestionsByFormID(form.ID);
                }
            }

            return writtenQuestionForms;
        }

        /// <summary>
        /// Gets the written form Criteria by saved form.
        /// </summary>
        /// <param name="writtenQuestionFormId">Written question form identifier.</param>
        /// <returns>Written question form Criteria based upon the provided Form Id.</returns>
        public List<Rule> GetWrittenQuestionCriteriasByFormId(int writtenQuestionFormId)
        {
            // Rules are gathered per question and then per criteria row, in the order SQLite
            // returns them. A rule linked to more than one question appears once for each link.
            List<WrittenQuestion> writtenQuestions = _connection.DbMain.WrittenQuestion.Where(c => (c.WrittenQuestionFormID == writtenQuestionFormId)).ToList();
            var rules = new List<Rule>();
            foreach (var wq in writtenQuestions)
            {
                foreach (var wqc in _connection.DbMain.WrittenQuestionCriteria.Where(c => (c.WrittenQuestionID == wq.ID)).ToList()) {
                    // The list holds whatever the rule service returns for each rule ID, with no
                    // filtering.
                    Rule lac = _ruleDataService.GetLearningAimRuleByRuleID(wqc.RuleID);
                    rules.Add(lac);
                }
            }
            return rules;
        }

        /// <summary>
        /// Gets the written form Criteria by saved form.
        /// </summary>
        /// <param name="questionId">Written Question Id.</param>
        /// <returns>Written form Criteria based upon the provided Question Id.</returns>
        public List<Rule> GetWrittenQuestionCriteriasByQuestionId(int questionId)
        {
            // ID identifies a single question, so this loop runs at most once. An unknown ID gives
            // an empty list.
            List<WrittenQuestion> writtenQuestions = _connection.DbMain.WrittenQuestion.Where(c => (c.ID == questionId)).ToList();
            var rules = new List<Rule>();
            foreach (var wq in writtenQuestions)
            {
                foreach (var wqc in _connection.DbMain.WrittenQuestionCriteria.Where(c => (c.WrittenQuestionID == wq.ID)).ToList())
                {
                    Rule lac = _ruleDataService.GetLearningAimRuleByRuleID(wqc.RuleID);
                    rules.Add(lac);
                }
            }
            return rules;
        }


        /// <summary>
        /// Gets the written questions question text.
        /// </summary>
        /// <param name="formId">Written question form identifier.</param>
        /// <param name="questionId">Written question identifier.</param>
        /// <returns>Formatted string of Question Text.</returns>
        public string GetWrittenQuestionQuestion(int formId, int questionId)
        {
            // Both the form and the question id must match, so a question id from another form
            // finds nothing.
            return _connection.DbMain.WrittenQuestion.FirstOrDefault(wq => (wq.WrittenQuestionFormID == formId) && (wq.ID == questionId))?.Question;
        }

        /// <summary>
        /// Gets the written questions by form identifier.
        /// </summary>
        /// <param name="formId">Written question form identifier.</param>
        /// <returns>The requested written questions.</returns>
        public List<WrittenQuestion> GetWrittenQuestionsByFormID(int formId)
        {
            // Questions are sorted by Order, so the form shows them in the stored sequence.
            return _connection.DbMain.WrittenQuestion.Where(wq => (wq.WrittenQuestionFormID == formId)).OrderBy(o => o.Order).ToList();
        }

        /// <summary>
        /// Gets the written question answer by assessment mobile identifier and written question identifier.
        /// </summary>
        /// <param name="assessmentMobileID">Assessment mobile identifier.</param>
        /// <param name="wQID">Written question identifier.</param>
        /// <returns>The written question answer defined by it's assessment mobile identifier and written question identifier.</returns>
        public WrittenQuestionAnswer GetWrittenQuestionAnswerByAssMobIDWQID(int assessmentMobileID, int wQID)
        {
            // When several answers match, the first row returned is used.
            return _connection.DbMain.WrittenQuestionAnswer.FirstOrDefault(wq => (wq.AssessmentMobileID == assessmentMobileID) && (wq.WrittenQuestionID == wQID));
        }

        /// <summary>
        /// Gets the written question answers by assessment mobile identifier.
        /// </summary>
        /// <param name="assessmentMobileID">Assessment mobile identifier.</param>
        /// <returns>The written question answers defined by assessment mobile identifier.</returns>
        public List<WrittenQuestionAnswer> GetWrittenQuestionAnswersByAssMobID(int assessmentMobileID)
        {
            return _connection.DbMain.WrittenQuestionAnswer.Where(wq => (wq.AssessmentMobileID == assessmentMobileID)).ToList();
        }

        /// <summary>
        /// Checks whether the written question form exists.
        /// </summary>
        /// <param name="writtenQuestionForm">The written question form to check.</param>
        /// <returns>Whether or not the written question form exists.</returns>
        private bool CheckWrittenQuestionFormExists(WrittenQuestionForm writtenQuestionForm)
        {
            // A positive MobileID decides the match alone, and the ID is not looked at. Only when
            // MobileID is zero or negative is the form matched by ID.
            if (writtenQuestionForm.MobileID > 0)
            {
                var wqf = _connection.DbMain.WrittenQuestionForm.FirstOrDefault(e => (e.MobileID == writtenQuestionForm.MobileID));

                if (wqf != null && wqf.MobileID > 0)
                {
                    return true;
                }
            }
            else
            {
                var wqf = _connection.DbMain.WrittenQuestionForm.FirstOrDefault(e => (e.ID == writtenQuestionForm.ID));

                if (wqf != null && wqf.ID > 0)
                {
                    // The caller's form is changed here: it takes the stored row's MobileID, so a
                    // later update does not overwrite that value with zero.
                    writtenQuestionForm.MobileID = wqf.MobileID;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Updates or inserts a written question form.
        /// </summary>
        /// <param name="writtenQuestionForm">The written question form to update or insert.</param>
        /// <returns>The written question form that has been updated or inserted.</returns>
        public WrittenQuestionForm InsertUpdateWrittenQuestionForm(WrittenQuestionForm writtenQuestionForm)
        {
            // Chooses between update and insert. The check may also copy the stored MobileID onto
            // this form, so the update writes back the same mobile key.
            if (CheckWrittenQuestionFormExists(writtenQuestionForm))
            {
                _connection.DbMain.Update(writtenQuestionForm);
            }
            else
            {
                _connection.DbMain.Insert(writtenQuestionForm);
            }

            foreach (var wq in GetWrittenQuestionsByFormID(writtenQuestionForm.ID))
            {
                WrittenQuestionCriteria.Delete(wqc => (wqc.WrittenQuestionID == wq.ID));
            }

            if (writtenQuestionForm.Questions != null && writtenQuestionForm.Questions.Count > 0)
            {
                // Questions are saved after the form so that the form's ID, which sets each
                // question's WrittenQuestionFormID, is already known.
                InsertUpdateWrittenQuestions(writtenQuestionForm.ID, writtenQuestionForm.Questions);
            }

            return writtenQuestionForm;
        }

        /// <summary>
        /// Updates or inserts written question forms.
        /// </summary>
        /// <param name="writtenQuestionForms">The written question forms to update or insert.</param>
        public void InsertUpdateWrittenQuestionForms(List<WrittenQuestionForm> writtenQuestionForms)
        {
            // A null list is treated as nothing to save.
            if (writtenQuestionForms != null)
            {
                foreach (var wqf in writtenQuestionForms)
                {
                    InsertUpdateWrittenQuestionForm(wqf);
                }
            }
        }

        /// <summary>
        /// Checks whether the written question exists.
        /// </summary>
        /// <param name="writtenQuestion">The written question to check.</param>
        /// <returns>Whether or not the written question exists.</returns>
        private bool CheckWrittenQuestionExists(WrittenQuestion writtenQuestion)
        {
            // Same rule as for forms: a positive MobileID decides the match, otherwise the
            // question is matched by ID and takes the stored MobileID.
            if (writtenQuestion.MobileID > 0)
            {
                var existingQuestion = _connection.DbMain.WrittenQuestion.FirstOrDefault(e => (e.MobileID == writtenQuestion.MobileID));

                if (existingQuestion != null && existingQuestion.MobileID > 0)
                {
                    return true;
                }
            }
            else
            {
                var existingQuestion = _connection.DbMain.WrittenQuestion.FirstOrDefault(e => (e.ID == writtenQuestion.ID));

                if (existingQuestion != null && existingQuestion.ID > 0)
                {
                    writtenQuestion.MobileID = existingQuestion.MobileID;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Updates or inserts a written question.
        /// </summary>
        /// <param name="writtenQuestion">The written question to update or insert.</param>
        /// <returns>The written question that has been updated or inserted.</returns>
        public WrittenQuestion InsertUpdateWrittenQuestion(WrittenQuestion writtenQuestion)
        {
            if (CheckWrittenQuestionExists(writtenQuestion))
            {
                _connection.DbMain.Update(writtenQuestion);
            }
            else
            {
                _connection.DbMain.Insert(writtenQuestion);
            }

            return writtenQuestion;
        }

        /// <summary>
        /// Updates or inserts written questions.
        /// </summary>
        /// <param name="formId">Written question form identifier.</param>
        /// <param name="writtenQuestions">The written questions to update or insert.</param>
        public void InsertUpdateWrittenQuestions(int formId, List<WrittenQuestion> writtenQuestions)
        {
            if (writtenQuestions != null)
            {
                foreach(var wq in writtenQuestions)
                {
                    // Every question is tied to the given form before it is saved, whatever form
                    // ID it arrived with.
                    wq.WrittenQuestionFormID = formId;
                    InsertUpdateWrittenQuestion(wq);
                    // Criteria are keyed by the question's ID, so this runs only after the
                    // question has been inserted or updated. An ID still null at this point throws
                    // when read through Value.
                    InsertWrittenQuestionCriteria(wq.ID.Value, wq.Criteria);
                }
            }
        }

        /// <summary>
        /// Checks whether the written question answer exists.
        /// </summary>
        /// <param name="assessmentMobileID">Assessment mobile ID.</param>
        /// <param name="writtenQuestionAnswer">The written question answer to check.</param>
        /// <returns>Whether or not the written question answer exists.</returns>
        private bool CheckWrittenQuestionAnswerExists(int assessmentMobileID, WrittenQuestionAnswer writtenQuestionAnswer)
        {
            // Answers follow the same rule. When matching by ID, the row must also belong to the
            // given assessment, so the same ID under another assessment counts as new and is
            // inserted.
            if (writtenQuestionAnswer.MobileID > 0)
            {
                var wqa = _connection.DbMain.WrittenQuestionAnswer.FirstOrDefault(e => (e.MobileID == writtenQuestionAnswer.MobileID));

                if (wqa != null && wqa.MobileID > 0)
                {
                    return true;
                }
            }
            else
            {
                var wqa = _connection.DbMain.WrittenQuestionAnswer.FirstOrDefault(e => (e.ID == writtenQuestionAnswer.ID) && (e.AssessmentMobileID == assessmentMobileID));

                if (wqa != null && wqa.ID > 0)
                {
                    writtenQuestionAnswer.MobileID = wqa.MobileID;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Updates or inserts a written question answer.
        /// </summary>
        /// <param name="assessmentMobileID">Assessment mobile ID.</param>
        /// <param name="writtenQuestionAnswer">The written question answer to update or insert.</param>
        /// <returns>The written question answer that has been updated or inserted.</returns>
        public WrittenQuestionAnswer InsertUpdateWrittenQuestionAnswer(int assessmentMobileID, WrittenQuestionAnswer writtenQuestionAnswer)
        {
            // The assessment id is set before the existence check so the row that is saved always
            // carries the assessment it was matched against.
            writtenQuestionAnswer.AssessmentMobileID = assessmentMobileID;

            if (CheckWrittenQuestionAnswerExists(assessmentMobileID, writtenQuestionAnswer))
            {
                _connection.DbMain.Update(writtenQuestionAnswer);
            }
            else
            {
                _connection.DbMain.Insert(writtenQuestionAnswer);
            }

            return writtenQuestionAnswer;
        }

        /// <summary>
        /// Updates or inserts written question answers.
        /// </summary>
        /// <param name="assessmentMobileID">Assessment mobile ID.</param>
        /// <param name="writtenQuestionAnswers">The written question answers to update or insert.</param>
        public void InsertUpdateWrittenQuestionAnswers(int assessmentMobileID, List<WrittenQuestionAnswer> writtenQuestionAnswers)
        {
            // A null list is treated as nothing to save.
            if (writtenQuestionAnswers != null)
            {
                foreach (var wqa in writtenQuestionAnswers)
                {
                    InsertUpdateWrittenQuestionAnswer(assessmentMobileID, wqa);
                }
            }
        }

        /// <summary>
        /// Replaces the criteria of a written question.
        /// </summary>
        /// <param name="writtenQuestionID">Written question identifier.</param>
        /// <param name="writtenQuestionCriterias">Rule identifiers to insert as criteria.</param>
        public void InsertWrittenQuestionCriteria(int writtenQuestionID, List<int> writtenQuestionCriterias)
        {
            // Existing criteria for the question are always removed first, so the list passed in
            // replaces them. A null or empty list leaves the question with no criteria.
            WrittenQuestionCriteria.Delete(wqc => (wqc.WrittenQuestionID == writtenQuestionID));

            if (writtenQuestionCriterias != null)
            {
                // No duplicate check is done: a rule ID listed twice is stored as two rows.
                foreach (var criteria in writtenQuestionCriterias)
                {
                    WrittenQuestionCriteria wqc = new WrittenQuestionCriteria()
                    {
                        WrittenQuestionID = writtenQuestionID,
                        RuleID = criteria
                    };
                    _connection.DbMain.Insert(wqc);
                }
            }
        }

        /// <summary>
        /// Inserts all written Question Criteria's.
        /// </summary>
        /// <param name="writtenQuestions">Insert Criteria.</param>
        public void InsertWrittenQuestionCriteria(List<WrittenQuestion> writtenQuestions)
        {
            if (writtenQuestions != null)
            {
                foreach (var wq in writtenQuestions)
                {
                    // Questions with a null or empty criteria list are skipped and keep their
                    // stored criteria. The single-question overload would instead clear them.
                    if (wq.Criteria != null && wq.Criteria.Count > 0)
                    {
                        InsertWrittenQuestionCriteria(wq.ID.Value ,wq.Criteria);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes a written question form.
        /// </summary>
        /// <param name="writtenQuestionForm">The written question form to delete.</param>
        public void DeleteWrittenQuestionForm(WrittenQuestionForm writtenQuestionForm)
        {
            // Every form with the same MobileID is removed. Its questions and criteria are not
            // removed here.
            WrittenQuestionForm.Delete(wqf => (wqf.MobileID == writtenQuestionForm.MobileID));
        }

        /// <summary>
        /// Deletes a written question.
        /// </summary>
        /// <param name="writtenQuestion">The written question to delete.</param>
        public void DeleteWrittenQuestion(WrittenQuestion writtenQuestion)
        {
            // Every question with the same MobileID is removed. Its criteria rows are kept.
            WrittenQuestion.Delete(wq => (wq.MobileID == writtenQuestion.MobileID));
        }

        /// <summary>
        /// Deletes a written questions by FormID.
        /// </summary>
        /// <param name="formId">Form identifier.</param>
        public void DeleteWrittenQuestionByFormID(int formId)
        {
            // Removes all questions of the form in one statement. Their criteria rows are kept.
            WrittenQuestion.Delete(wq => (wq.WrittenQuestionFormID == formId));
        }

        /// <summary>
        /// Deletes a written question criteria.
        /// </summary>
        /// <param name="writtenQuestionCriteria">The written question criteria to delete.</param>
        public void DeleteWrittenQuestionCriteria(WrittenQuestionCriteria writtenQuestionCriteria)
        {
            // The whole criteria set of the question is removed, not only the row passed in.
            WrittenQuestionCriteria.Delete(wq => (wq.WrittenQuestionID == writtenQuestionCriteria.WrittenQuestionID));
        }

        /// <summary>
        /// Deletes a written question forms.
        /// </summary>
        /// <param name="writtenQuestionForms">The written question forms to delete.</param>
        public void DeleteWrittenQuestionForms(List<WrittenQuestionForm> writtenQuestionForms)
        {
            // A null or empty list does nothing.
            if (writtenQuestionForms != null && writtenQuestionForms.Count > 0)
            {
                foreach (var aq in writtenQuestionForms)
                {
                    DeleteWrittenQuestionForm(aq);
                }
            }
        }

        /// <summary>
        /// Deletes the written question form.
        /// </summary>
        /// <param name="writtenQuestionForm">The written question form.</param>
        public void DeleteAssessmentAndChildren(WrittenQuestionForm writtenQuestionForm)
        {
            // Deletes by the primary key of the form passed in. Its questions, criteria and
            // answers are kept.
            _connection.DbMain.Delete(writtenQuestionForm);
        }
    }
}
