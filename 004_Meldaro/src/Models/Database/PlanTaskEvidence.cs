/*
 * Link row pairing a task's MobileID with an evidence row's MobileID, both autoincrement keys.
 */
using SQLite;
using Newtonsoft.Json;

namespace Meldaro.Models.Database
{
    [Table("PlanTaskEvidence")]
    public class PlanTaskEvidence
    {
	    [JsonProperty("PlanTaskMobileID")]
	    public int PlanTaskMobileID { get; set; }
	    
	    [JsonProperty("EvidenceMobileID")]
      public int EvidenceMobileID { get; set; }

    }
}
