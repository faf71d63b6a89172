using Meldaro.Models.Database;

namespace JalraTo.Models
{
    /// <summary>
    /// A criterion (rule) of an assessment or plan task as listed, with the criteria row it came from.
    /// </summary>
    public class CriteriaRule
    {
        public int RuleID { get; set; }

        public string RuleName { get; set; }

        public AssessmentCriteria AssessmentCriteria { get; set; }
    }
}
