/*
 * Link row joining an assessment to an evidence item by their local MobileIDs, kept in the
 * AssessmentTaskEvidence table.
 */
using Newtonsoft.Json;
using SQLite;

namespace Meldaro.Models.Database
{
    [Table("AssessmentTaskEvidence")]
    public class AssessmentTaskEvidence
    {
        [JsonProperty("AssessmentMobileID")]
        public int AssessmentMobileID { get; set; }

        [JsonProperty("EvidenceMobilID")]
        public int EvidenceMobileID { get; set; }
    }
}
