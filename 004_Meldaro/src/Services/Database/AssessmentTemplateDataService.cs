/*
 * Reads and writes assessment templates and their criteria in the main local SQLite database,
 * using table queries taken from the connection service each time they are used. User templates
 * come back with their Criteria lists filled in, while centre templates come back without them.
 * Saving a template first sets a zero TemplateOrganisationID to the app state's organisation. It
 * then looks the template up by ID to choose between insert and update. Finally it replaces the
 * stored criteria rows with the template's Criteria list.
 */
using Meldaro.Models.Database;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Database.Interfaces;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using Meldaro.Enums;

namespace Meldaro.Services.Database
{
    public class AssessmentTemplateDataService : IAssessmentTemplateDataService
    {
        private readonly IDatabaseConnectionService _connection;
        private readonly IAppStateHolder _appStateHolder;
        /// <summary>
        /// These are expression-bodied properties, so each use reads DbMain from the connection
        /// service at that moment instead of keeping a query captured at construction.
        /// </summary>
        private TableQuery<AssessmentTemplate> AssessmentTemplate => _connection.DbMain.AssessmentTemplate;
        private TableQuery<AssessmentTemplateCriteria> AssessmentTemplateCriteria => _connection.DbMain.AssessmentTemplateCriteria;

        public AssessmentTemplateDataService(IDatabaseConnectionService databaseConnectionService, IAppStateHolder appStateHolder)
        {
            _connection = databaseConnectionService;
            _appStateHolder = appStateHolder;
        }

        public AssessmentTemplate GetAssessmentTemplateById(int id)
        {
            // FirstOrDefault yields null when no row has this ID, and the criteria lookup is then
            // skipped, so callers must handle a null result.
            AssessmentTemplate template = AssessmentTemplate.Where(at => at.ID == id).FirstOrDefault();

            if (template != null)
            {
                template.Criteria = GetAssessmentTemplateCriteriaById(template.ID);
            }

            return template;
        }

        public List<AssessmentTemplate> GetMyTemplatesByUserId(int userId)
        {
            // Only rows of type User owned by this user are returned, and each one then needs its
            // own criteria query, so N templates cost N+1 queries.
            List<AssessmentTemplate> myTemplates = AssessmentTemplate.Where(at => at.UserID == userId && at.Type == AssessmentTemplateType.User).ToList();

            foreach (var template in myTemplates)
            {
                if (template != null)
                {
                    template.Criteria = GetAssessmentTemplateCriteriaById(template.ID);
                }
            }

            return myTemplates;
        }

        public List<AssessmentTemplate> GetMyTemplatesByUserId(int userId, int methodId)
        {
            // Works like the overload above, narrowed further to one MethodID.
            List<AssessmentTemplate> myTemplates = AssessmentTemplate.Where(at => at.UserID == userId && at.Type == AssessmentTemplateType.User && at.MethodID == methodId).ToList();

            foreach (var template in myTemplates)
            {
                if (template != null)
                {
                    template.Criteria = GetAssessmentTemplateCriteriaById(template.ID);
                }
            }

            return myTemplates;
        }

        public List<AssessmentTemplateCriteria> GetAssessmentTemplateCriteriaById(int assessmentTemplateId)
        {
            // An ID with no criteria gives an empty list rather than null.
            return AssessmentTemplateCriteria.Where(atc => atc.AssessmentTemplateID == assessmentTemplateId).ToList();
        }

        public void DeleteAssessmentTemplateCriteria(int assessmentTemplateID)
        {
            // Removes every criteria row of the template in one delete, which
            // InsertUpdateTemplateCriteria relies on before it reinserts.
            AssessmentTemplateCriteria.Delete(atc => atc.AssessmentTemplateID == assessmentTemplateID);
        }

        public List<AssessmentTemplate> GetCentreTemplatesByOrganisationId(int organisationId)
        {
            // Centre templates are matched by TemplateOrganisationID and returned without their
            // Criteria loaded, unlike the user-template queries.
            return AssessmentTemplate.Where(at => at.TemplateOrganisationID == organisationId && at.Type == AssessmentTemplateType.Centre).ToList();
        }

        public List<AssessmentTemplate> GetCentreTemplatesByOrganisationId(int organisationId, int methodId)
        {
            return AssessmentTemplate.Where(at => at.TemplateOrganisationID == organisationId && at.Type == AssessmentTemplateType.Centre && at.MethodID == methodId).ToList();
        }

        public void InsertUpdateAssessmentTemplate(AssessmentTemplate assessmentTemplate)
        {
            // The default is applied before the insert or update so the stored row carries an
            // organisation; for example, a template with TemplateOrganisationID 0 saved while the
            // app state organisation is 7 is stored with 7.
            if (assessmentTemplate.TemplateOrganisationID == 0)
            {
                assessmentTemplate.TemplateOrganisationID = _appStateHolder.OrganisationID;
            }

            // An existing row with the same ID means update; no row means insert.
            AssessmentTemplate checkAssessmentTemplate = GetAssessmentTemplateById(assessmentTemplate.ID);

            if (checkAssessmentTemplate == null)
            {
                InsertAssessmentTemplate(assessmentTemplate);
            }
            else
            {
                // Copies the MobileID already stored locally onto the incoming object, so the
                // stored value replaces whatever the incoming object carried.
                assessmentTemplate.MobileID = checkAssessmentTemplate.MobileID;
                UpdateAssessmentTemplate(assessmentTemplate);
            }
        }

        public void InsertUpdateAssessmentTemplates(List<AssessmentTemplate> assessmentTemplates)
        {
            // A null list is ignored, and each item goes through the same default, lookup and
            // insert-or-update steps as the single-template method.
            if (assessmentTemplates != null)
            {
                foreach (var assessmentTemplate in assessmentTemplates)
                {
                    if (assessmentTemplate.TemplateOrganisationID == 0)
                    {
                        assessmentTemplate.TemplateOrganisationID = _appStateHolder.OrganisationID;
                    }

                    AssessmentTemplate checkAssessmentTemplate = GetAssessmentTemplateById(assessmentTemplate.ID);

                    if (checkAssessmentTemplate == null)
                    {
                        InsertAssessmentTemplate(assessmentTemplate);
                    }
                    else
                    {
                        assessmentTemplate.MobileID = checkAssessmentTemplate.MobileID;
                        UpdateAssessmentTemplate(assessmentTemplate);
                    }
                }
            }
        }

        private void InsertAssessmentTemplate(AssessmentTemplate assessmentTemplate)
        {
            _connection.DbMain.Insert(assessmentTemplate);
            // Criteria are written after the template row, so they are keyed by the template's ID
            // as it stands after the insert.
            InsertUpdateTemplateCriteria(assessmentTemplate);
        }

        private void UpdateAssessmentTemplate(AssessmentTemplate assessmentTemplate)
        {
            _connection.DbMain.Update(assessmentTemplate);
            InsertUpdateTemplateCriteria(assessmentTemplate);
        }

        private void InsertUpdateTemplateCriteria(AssessmentTemplate assessmentTemplate)
        {
            // A null Criteria leaves the stored criteria untouched, while an empty list deletes
            // them all; otherwise the existing rows are deleted and the whole list is inserted, so
            // the stored set mirrors the list.
            if (assessmentTemplate.Criteria != null)
            {
                DeleteAssessmentTemplateCriteria(assessmentTemplate.ID);

                foreach (var criteria in assessmentTemplate.Criteria)
                {
                    // Each criterion is pointed at this template before insert, whatever
                    // AssessmentTemplateID it carried.
                    criteria.AssessmentTemplateID = assessmentTemplate.ID;
                    _connection.DbMain.Insert(criteria);
                }
            }
        }
    }
}
