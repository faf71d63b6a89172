/*
 * Link row pairing a template task's ID with a RuleID; nothing stops the same pair being stored
 * twice.
 */
using SQLite;
using Newtonsoft.Json;

namespace Meldaro.Models.Database
{
    [Table("PlanTemplateTaskCriteria")]
    public class PlanTemplateTaskCriteria
    {
      [JsonProperty("PlanTemplateTaskID")]
      public int PlanTemplateTaskID { get; set; }
      
      [JsonProperty("RuleID")]
      public int RuleID { get; set; }

    }
}
