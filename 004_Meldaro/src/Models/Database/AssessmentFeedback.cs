/*
 * Link row joining an assessment to a feedback entry, both by local MobileID, kept in the
 * AssessmentFeedback table.
 */
using Newtonsoft.Json;
using SQLite;

namespace Meldaro.Models.Database
{
    [Table("AssessmentFeedback")]
    public class AssessmentFeedback
    {
        [JsonProperty("AssessmentMobileID")]
        public int AssessmentMobileID { get; set; }

        [JsonProperty("FeedbackMobileID")]
        public int FeedbackMobileID { get; set; }
    }
}
