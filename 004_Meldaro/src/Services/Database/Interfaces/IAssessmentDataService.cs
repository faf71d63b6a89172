/*
 * Declares local database access for assessments: lookup by mobile or server ID, a version lookup,
 * inserts and updates, links from evidence to assessments, criteria and feedback, per-user
 * filtered lists, and trash, delete and link removal. Records are keyed by mobile ID locally, so
 * most link and lookup methods take mobile IDs rather than server IDs.
 */
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using System.Collections.Generic;

namespace Meldaro.Services.Database.Interfaces
{
    public interface IAssessmentDataService
    {
        Assessment GetAssessmentByMobileID(int mobileId);
        Assessment GetAssessmentByID(int id);
        int GetAssessmentVersionFor(int id);
        /// <summary>
        /// Returns an Assessment for the single record, while the batch version returns nothing.
        /// </summary>
        Assessment InsertUpdateAssessment(Assessment assessment);
        void InsertUpdateAssessments(List<Assessment> assessments);
        void InsertAssessmentCriteriaEvidence(int evidenceMobileId, int assessmentCriteriaMobileId);
        void InsertAssessmentEvidence(int evidenceMobileId, int assessmentMobileId);
        /// <summary>
        /// This InsertAssessmentFeedback overload also takes an evidence mobile ID; the overload at
        /// the end of the interface takes only the assessment mobile ID and the feedback.
        /// </summary>
        void InsertAssessmentFeedback(int assessmentMobileId, Feedback feedback, int evidenceMobileId);
        /// <summary>
        /// Each filtered list takes two users: the user whose assessments are listed and the
        /// current user.
        /// </summary>
        List<Assessment> GetAllAssessments(User forUser, User currentUser);
        List<Assessment> GetAllPendingAssessments(User forUser, User currentUser);
        List<Assessment> GetAllUpcomingAssessments(User forUser, User currentUser);
        List<Assessment> GetAllSyncReadyAssessments(User forUser, User currentUser);
        List<AssessmentCriteria> GetAssessmentCriteriaByAssessmentMobileID(int mobileId);
        List<AssessmentCriteria> GetAssessmentCriteriaByAssMobileIDRuleID(int mobileId, int ruleId);
        List<AssessmentCriteriaEvidence> GetAssessmentCriteriaEvidenceByAssessmentMobileID(int mobileId);
        List<Evidence> GetCriteriaEvidenceByCriteriaMobileID(int criteriaMobileId);
        List<Evidence> GetAssessmentEvidence(int mobileId);
        /// <summary>
        /// TrashAssessment and DeleteAssessment are separate operations on one assessment, and
        /// DeleteAssessments applies to a batch.
        /// </summary>
        void TrashAssessment(Assessment assessment);
        void DeleteAssessment(Assessment assessment);
        void DeleteAssessments(List<Assessment> assessments);
        List<AssessmentFeedbackEvidence> GetAssessmentFeedbackEvidence(int mobileId);
        List<Feedback> FetchFeedback(int mobileId);
        List<Evidence> GetAssessmentEvidenceByAssessmentMobileID(int mobileId);
        List<Evidence> GetAssessmentCriteriaEvidenceByCriteriaMobileID(int assessmentCriteriaMobileID);
        List<Evidence> GetEvidenceForRuleByRuleID(int assessmentMobileId, int ruleId);
        /// <summary>
        /// The first two removal methods take only an assessment mobile ID, while the ByMobileID
        /// and ByCriteriaMobileID variants also take an evidence list.
        /// </summary>
        void RemoveAssessmentEvidenceLinks(int assessmentMobileId);
        void RemoveAssessmentCriteriaEvidenceLinks(int assessmentMobileId);
        void RemoveAssessmentTaskEvidenceLinks(int evidenceMobileId);
        void RemoveAssessmentCriteriaEvidenceLinksByCriteriaMobileID(int criteriaMobileId, List<Evidence> evidences);
        void RemoveAssessmentEvidenceLinksByMobileID(int assessmentMobileId, List<Evidence> evidences);

        void InsertAssessmentFeedback(int assessmentMobileId, Feedback feedback);
    }
}
