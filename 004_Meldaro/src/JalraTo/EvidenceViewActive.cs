/*
 * Identifies which kind of attachment view is active, with Unset as the zero default value.
 */
namespace JalraTo
{
    public enum EvidenceViewActive
    {
        Unset = 0,
        EvidenceGalleryAttachment = 1,
        AssessmentAttachment = 2,
        AssessmentCriteriaAttachment = 3,
        AssessmentFeedbackAttachment = 4,
        /// <summary>
        /// Review values start at 8 and plan values at 16, leaving gaps after each group.
        /// </summary>
        ReviewAttachment = 8,
        ReviewCriteriaAttachment = 9,
        ReviewFeedbackAttachment = 10,
        ReviewCDFAttachment = 11,
        PlanAttachment = 16,
        PlanActivityTaskAttachment = 17,
        PlanAssessmentTaskAttachment = 18,
        PlanFeedbackAttachment = 19,
        PlanCDFAttachment = 20
    }
}
