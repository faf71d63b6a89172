/*
 * Link row pairing a task's MobileID with one ElementID; duplicate pairs are allowed.
 */
using SQLite;
using Newtonsoft.Json;

namespace Meldaro.Models.Database
{
    [Table("PlanTaskElements")]
    public class PlanTaskElements
    {
	    [JsonProperty("PlanTaskMobileID")]
	    public int PlanTaskMobileID { get; set; }
	    
	    [JsonProperty("ElementID")]
      public int ElementID { get; set; }

	}
}
