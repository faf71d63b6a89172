/*
 * Declares the plan store contract: reading a plan and its forms by mobile ID, saving plans,
 * linking plans to feedback, evidence and control data evidence, listing plans per user, trashing
 * or deleting them, and storing an ID against a plan mobile ID. Most calls are keyed by mobile ID.
 */
namespace Meldaro.Services.Database.Interfaces
{
    using System.Collections.Generic;

    using Meldaro.Models.Database;

    public interface IPlanDataService
    {
        #region Get

        Plan GetPlanByMobileID(int mobileId);

        int GetPlanVersionFor(int id);

        List<PlanForm> GetPlanFormsByPlanMobileID(int mobileId);

        #endregion

        #region Insert/Update

        Plan InsertUpdatePlan(Plan plan);

        void InsertPlanFeedback(int planMobileId, Feedback feedback);

        void InsertPlanEvidenceLink(int evidenceMobileId, int planMobileId);

        /// <summary>
        /// Makes the feedback link and the evidence link for one plan in a single call.
        /// </summary>
        void InsertPlanFeedbackAndEvidence(int planMobileId, Feedback feedback, int evidenceMobileId);

        #endregion

        #region List

        /// <summary>
        /// Each listing takes the user whose plans are wanted and the user asking as two separate
        /// User arguments.
        /// </summary>
        List<Plan> GetAllPlans(User forUser, User currentUser);

        List<Plan> GetAllPendingPlans(User forUser, User currentUser);

        List<Plan> GetAllSyncReadyPlans(User forUser, User currentUser);

        #endregion

        #region Delete

        void TrashPlan(Plan plan);

        void TrashPlans(List<Plan> plans);

        void DeletePlan(Plan plan);

        void DeletePlans(List<Plan> plans);

        void DeletePlanEvidenceLink(int planMobileId);

        void DeletePlanFeedbackLink(int planMobileId);

        void RemovePlanEvidenceLinksByMobileID(int reviewMobileId, List<Evidence> evidences);

        void RemovePlanCDFEvidenceLinksByMobileID(int controlDataMobileId, List<Evidence> evidences);

        List<ControlDataEvidence> GetControlDataEvidence(int controlDataMobileId);

        void InsertCDFEvidence(int evidenceMobileId, int controlDataMobileId);

        void RemoveCDFEvidenceLinks(int controlMobileId);

        /// <summary>
        /// Takes the plan mobile ID and the ID to store for it.
        /// </summary>
        void UpdatePlanID(int mobileId, int id);

        #endregion

        List<AssessmentCriteria> GetPlanCriteriaByPlanMobileIDRuleID(int mobileId, int ruleId);

        FeedbackEvidence GetFeedbackLinkForPlan(int mobileId);

        List<PlanFeedback> GetFeedbackLinksForPlan(int mobileId);

        List<Visit> GetExistingVisitsForPlan(int planId, int learnerId, int assessorId);
    }
}
