/*
 * Declares the plan template task store contract: saving tasks, listing them per template, reading
 * their evidence, units, elements and criteria, and adding or removing those links. Calls take a
 * template task ID, though several read method names say mobile ID.
 */
namespace Meldaro.Services.Database.Interfaces
{
    using System.Collections.Generic;

    using Meldaro.Models.Database;

    public interface IPlanTemplateTaskDataService
    {
        #region Insert/Update

        PlanTemplateTask InsertUpdatePlanTemplateTask(PlanTemplateTask planTemplateTask);

        #endregion

        #region List

        List<PlanTemplateTask> GetAllPlanTemplateTasksByPlanTemplateID(int planTemplateId);

        List<Evidence> GetPlanTemplateTaskEvidenceByPlanTemplateTaskID(int planTemplateTaskID);

        List<PlanTemplateTaskUnit> GetUnitsPlanTemplateTaskMobileID(int planTemplateTaskId);

        List<PlanTemplateTaskElement> GetElementsPlanTemplateTaskMobileID(int planTemplateTaskId);

        List<PlanTemplateTaskCriteria> GetCriteriaPlanTemplateTaskMobileID(int planTemplateTaskId);

        #endregion

        int GetUnitsPlanTemplateTaskMobileID(int planTemplateTaskMobileId, Rule rule);

        /// <summary>
        /// Takes the template ID and a list of ints rather than task objects.
        /// </summary>
        void InsertUpdatePlanTemplateTasks(int planTemplateId, List<int> planTemplateTasks);

        #region AddEvidence

        void InsertPlanTemplateTaskEvidence(int planTemplateTaskId, int evidenceMobileId);

        void InsertPlanTemplateTaskUnit(int planTemplateTaskId, string unitId);

        /// <summary>
        /// Unlike the plan task versions, the unit, criteria and element deletes take only the task
        /// ID, with no unit, criteria or element key.
        /// </summary>
        void DeletePlanTemplateTaskUnit(int planTemplateTaskId);

        void InsertPlanTemplateTaskCriteria(int planTemplateTaskId, int criteriaId);

        void DeletePlanTemplateTaskCriteria(int planTemplateTaskId);

        void InsertPlanTemplateTaskElement(int planTemplateTaskId, int elementId);

        void DeletePlanTemplateTaskElement(int planTemplateTaskId);

        void RemovePlanTemplateTaskEvidenceLinks(int evidenceMobileId);

        void RemovePlanTemplateTaskEvidenceLinksByMobileID(int planTemplateTaskId, List<Evidence> evidences);

        void RemovePlanTemplateTasks(List<PlanTemplateTask> planTemplateTasks);

        #endregion
    }
}
