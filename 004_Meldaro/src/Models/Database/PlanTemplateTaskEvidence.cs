/*
 * Joins a template task by its ID to an evidence row by that row's MobileID, so each side uses a
 * different kind of key.
 */
using SQLite;
using Newtonsoft.Json;

namespace Meldaro.Models.Database
{
    [Table("PlanTemplateTaskEvidence")]
    public class PlanTemplateTaskEvidence
    {
        [JsonProperty("PlanTemplateTaskID")]
        public int PlanTemplateTaskID { get; set; }
        
        [JsonProperty("EvidenceMobileID")]
        public int EvidenceMobileID { get; set; }

    }
}
