using Meldaro.Models.Database;
using Meldaro.Models.Models.Interfaces;
using System.Collections.Generic;

namespace Meldaro.Models.Models
{
    /// <summary>
    /// Groups the evidence linked to one criterion (rule) of an assessment, keyed by the
    /// assessment's device id.
    /// </summary>
    public class AssessmentCriteriaEvidence : IAssessmentCriteriaEvidence
    {
        public int AssessmentMobileId { get; set; }

        public int RuleId { get; set; }

        public List<Evidence> Evidences { get; set; }
    }
}
