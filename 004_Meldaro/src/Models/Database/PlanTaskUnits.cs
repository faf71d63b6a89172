/*
 * Link row pairing a task's MobileID with a unit ID held as text, not an integer.
 */
using SQLite;
using Newtonsoft.Json;

namespace Meldaro.Models.Database
{
  [Table("PlanTaskUnits")]
  public class PlanTaskUnits
  {
    [JsonProperty("PlanTaskMobileID")]
    public int PlanTaskMobileID { get; set; }

    [JsonProperty("UnitID")]
    public string UnitID { get; set; }

  }
}
