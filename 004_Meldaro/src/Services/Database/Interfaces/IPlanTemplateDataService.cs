/*
 * Declares the plan template store contract: batch saving, lookup by template or ID, listing per
 * user or organisation, and reading a template's evidence and form IDs.
 */
namespace Meldaro.Services.Database.Interfaces
{
    using System.Collections.Generic;

    using Meldaro.Models.Database;

    public interface IPlanTemplateDataService
    {
        #region Get

        /// <summary>
        /// Takes a whole PlanTemplate as the lookup key, unlike GetPlanTemplateByID, which takes an
        /// int.
        /// </summary>
        PlanTemplate GetPlanTemplateById(PlanTemplate planTemplate);

        #endregion

        #region List

        List<PlanTemplate> GetMyTemplatesByUserId(int userId);

        List<PlanTemplate> GetCentreTemplatesByOrganisationId(int organisationId);

        #endregion

        void InsertUpdatePlanTemplates(List<PlanTemplate> planTemplates);
        PlanTemplate GetPlanTemplateByID(int templateId);
        List<Evidence> GetPlanTemplateEvidenceByTemplateID(int templateId);
        List<int> GetTemplateFormsByTemplateId(int templateId);
    }
}
