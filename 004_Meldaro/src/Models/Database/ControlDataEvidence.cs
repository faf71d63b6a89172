/*
 * Link row joining a ControlData row to an Evidence item, both by local MobileID, backing
 * ControlData.Attachments.
 */
using Newtonsoft.Json;
using SQLite;

namespace Meldaro.Models.Database
{
    [Table("ControlDataEvidence")]
    public class ControlDataEvidence
    {
        [JsonProperty("EvidenceMobileID")]
        public int EvidenceMobileID { get; set; }

        [JsonProperty("ControlDataMobileID")]
        public int ControlDataMobileID { get; set; }
    }
}
