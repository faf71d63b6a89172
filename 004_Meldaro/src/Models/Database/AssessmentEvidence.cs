/*
 * Link row joining an assessment to an evidence item by their local MobileIDs.
 */
using Newtonsoft.Json;
using SQLite;

namespace Meldaro.Models.Database
{
    [Table("AssessmentEvidence")]
    public class AssessmentEvidence
    {
        /// <summary>
        /// DefaultValue(0) tells Json.NET that 0 is the default, so its default-value handling can
        /// omit or fill these ids.
        /// </summary>
        [JsonProperty("AssessmentMobileID"), System.ComponentModel.DefaultValue(0)]
        public int AssessmentMobileID { get; set; }

        [JsonProperty("EvidenceMobileID"), System.ComponentModel.DefaultValue(0)]
        public int EvidenceMobileID { get; set; }
    }
}
