/*
 * Stores one criterion of an assessment template, the table form of AssessmentTemplate.Criteria,
 * keyed by AssessmentTemplateID.
 */
using Newtonsoft.Json;
using SQLite;

namespace Meldaro.Models.Database
{
    [Table("AssessmentTemplateCriteria")]
    public class AssessmentTemplateCriteria
    {
        [JsonProperty("AssessmentTemplateID")]
        public int AssessmentTemplateID { get; set; }

        /// <summary>
        /// The JSON key ID is read into RuleID, so the column and C# name differ from the wire
        /// name.
        /// </summary>
        [JsonProperty("ID")]
        public int RuleID { get; set; }

        [JsonProperty("Evidence")]
        public string Evidence { get; set; }
    }
}
