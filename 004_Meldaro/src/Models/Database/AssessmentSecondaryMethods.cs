/*
 * Link row naming one secondary method for an assessment: the assessment by local MobileID, the
 * method by MethodID.
 */
using Newtonsoft.Json;
using SQLite;

namespace Meldaro.Models.Database
{
    [Table("AssessmentSecondaryMethods")]
    public class AssessmentSecondaryMethods
    {
        [JsonProperty("AssessmentMobileID")]
        public int AssessmentMobileID { get; set; }

        [JsonProperty("MethodID")]
        public int MethodID { get; set; }
    }
}
