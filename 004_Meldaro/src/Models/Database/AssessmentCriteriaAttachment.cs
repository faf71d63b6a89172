using Newtonsoft.Json;
using SQLite;

namespace Meldaro.Models.Database
{
    /// <summary>
    /// Maps to the AssessmentCriteriaEvidence table, not a table named after the class. Neither
    /// column is a primary key, so duplicate pairs are not rejected.
    /// </summary>
    [Table("AssessmentCriteriaEvidence")]
    public class AssessmentCriteriaAttachment
    {
        /// <summary>
        /// This is called AssessmentCriteriaMobileID but links to AssessmentCriteria.MobileID
        /// </summary>
        [JsonProperty("AssessmentCriteriaMobileID")]
        public int AssessmentCriteriaMobileID { get; set; }

        /// <summary>
        /// This is called EvidenceMobileID but links to Evidence.MobileID
        /// </summary>
        [JsonProperty("EvidenceMobileID")]
        public int EvidenceMobileID { get; set; }
    }
}
