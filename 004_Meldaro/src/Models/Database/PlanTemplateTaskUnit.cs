/*
 * Link row pairing a template task's ID with a unit ID held as text.
 */
using SQLite;
using Newtonsoft.Json;

namespace Meldaro.Models.Database
{
  [Table("PlanTemplateTaskUnit")]
  public class PlanTemplateTaskUnit
  {
    [JsonProperty("PlanTemplateTaskID")]
    public int PlanTemplateTaskID { get; set; }

    [JsonProperty("UnitID")]
    public string UnitID { get; set; }
  }
}
