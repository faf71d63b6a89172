/*
 * Link row pairing an assessment with a document version, both by local MobileID, stored in the
 * AssessmentDocumentVersion table.
 */
using Newtonsoft.Json;
using SQLite;

namespace Meldaro.Models.Database
{
    [Table("AssessmentDocumentVersion")]
    public class AssessmentDocumentVersion
    {
        [JsonProperty("AssessmentMobileID")]
        public int AssessmentMobileID { get; set; }

        [JsonProperty("DocumentVersionMobileID")]
        public int DocumentVersionMobileID { get; set; }
    }
}
