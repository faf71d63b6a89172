/*
 * Declares the plan task store contract: saving tasks, reading them by ID, mobile ID or parent
 * plan mobile ID, and adding or removing the evidence, units, criteria and elements linked to a
 * task. Units are keyed by a string ID, while criteria and elements take ints.
 */
namespace Meldaro.Services.Database.Interfaces
{
    using System.Collections.Generic;

    using Meldaro.Models.Database;
    using Meldaro.Models.Models;
    using Rule = Meldaro.Models.Database.Rule;

    public interface IPlanTaskDataService
    {
        #region Insert/Update

        PlanTask InsertUpdatePlanTask(PlanTask planTask);

        void InsertUpdatePlanTasks(List<PlanTask> planTasks);

        #endregion

        #region List

        List<PlanTaskUpload> GetAllPlanTaskUploadsByPlanMobileID(int planMobileId);

        PlanTask GetPlanTaskByID(int id);

        PlanTask GetPlanTaskByMobileID(int mobileId);

        List<PlanTask> GetAllPlanTasksByPlanMobileID(int mobileId);

        List<Evidence> GetPlanTaskEvidenceByPlanTaskMobileID(int planTaskMobileID);

        /// <summary>
        /// Two overloads share this name: this one lists unit links, while the one taking a Rule
        /// returns an int.
        /// </summary>
        List<PlanTaskUnits> GetUnitsPlanTaskMobileID(int planTaskMobileId);

        List<PlanTaskElements> GetElementsPlanTaskMobileID(int planTaskMobileId);

        List<PlanTaskCriteria> GetCriteriaPlanTaskMobileID(int planTaskMobileId);

        #endregion

        #region AddEvidence

        void InsertPlanTaskEvidence(int planTaskMobileId, int evidenceMobileId);

        void InsertPlanTaskUnit(int planTaskMobileId, string unitId);

        void DeletePlanTaskUnit(int planTaskMobileId, string unitId);

        void InsertPlanTaskCriteria(int planTaskMobileId, int criteriaId);

        void DeletePlanTaskCriteria(int planTaskMobileId, int criteriaId);

        void InsertPlanTaskElement(int planTaskMobileId, int elementId);

        /// <summary>
        /// Takes an element mobile ID, whereas InsertPlanTaskElement takes an element ID.
        /// </summary>
        void DeletePlanTaskElement(int planTaskMobileId, int elementMobileId);

        void DeleteAllPlanTaskCriterias(int planTaskMobileId);

        void RemovePlanTaskEvidenceLinks(int evidenceMobileId);

        void RemovePlanTaskEvidenceLinksByMobileID(int planTaskMobileId, List<Evidence> evidences);

        void RemovePlanTasks(List<PlanTask> planTasks);

        #endregion

        /// <summary>
        /// Rule here is the alias for Meldaro.Models.Database.Rule declared in the usings.
        /// </summary>
        int GetUnitsPlanTaskMobileID(int planTaskMobileId, Rule rule);

        void UpdatePlanTask(PlanTaskResponse planTaskResponse);
    }
}
