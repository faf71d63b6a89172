/*
 * Link row joining a feedback entry to an evidence item, both by local MobileID.
 */
using Newtonsoft.Json;
using SQLite;

namespace Meldaro.Models.Database
{
    [Table("FeedbackEvidence")]
    public class FeedbackEvidence
    {
        [JsonProperty("FeedbackMobileID")]
        public int FeedbackMobileID { get; set; }

        [JsonProperty("EvidenceMobileID")]
        public int EvidenceMobileID { get; set; }
    }
}
