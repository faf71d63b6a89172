/*
 * Groups one Feedback and its Evidence list under the AssessmentMobileId of the assessment they
 * belong to.
 */
using Meldaro.Models.Database;
using Meldaro.Models.Models.Interfaces;
using System.Collections.Generic;

namespace Meldaro.Models.Models
{
    public class AssessmentFeedbackEvidence : IAssessmentFeedbackEvidence
    {
        public int AssessmentMobileId { get; set; }

        public Feedback Feedback { get; set; }

        public List<Evidence> Evidence { get; set; }
    }
}
