/*
 * Declares local storage for assessment templates: lookup by ID, a user's own templates, an
 * organisation's centre templates, a template's criteria, and single or batch insert-or-update.
 */
using Meldaro.Models.Database;
using System.Collections.Generic;

namespace Meldaro.Services.Database.Interfaces
{
    public interface IAssessmentTemplateDataService
    {
        AssessmentTemplate GetAssessmentTemplateById(int id);
        List<AssessmentTemplate> GetMyTemplatesByUserId(int userId);
        /// <summary>
        /// These overloads add a method ID to narrow the user or organisation template lists.
        /// </summary>
        List<AssessmentTemplate> GetMyTemplatesByUserId(int userId, int methodId);
        List<AssessmentTemplate> GetCentreTemplatesByOrganisationId(int organisationId);
        List<AssessmentTemplate> GetCentreTemplatesByOrganisationId(int organisationId, int methodId);
        List<AssessmentTemplateCriteria> GetAssessmentTemplateCriteriaById(int assessmentTemplateId);
        
        void InsertUpdateAssessmentTemplate(AssessmentTemplate assessmentTemplate);
        void InsertUpdateAssessmentTemplates(List<AssessmentTemplate> assessmentTemplates);
    }
}
