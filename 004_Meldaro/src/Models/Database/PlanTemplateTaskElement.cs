/*
 * Link row pairing a template task's ID, not a MobileID, with an ElementID; several rows per task
 * are allowed.
 */
using SQLite;
using Newtonsoft.Json;

namespace Meldaro.Models.Database
{
    [Table("PlanTemplateTaskElement")]
    public class PlanTemplateTaskElement
    {
        [JsonProperty("PlanTemplateTaskID")]
        public int PlanTemplateTaskID { get; set; }
        
        [JsonProperty("ElementID")]
        public int ElementID { get; set; }

    }
}
