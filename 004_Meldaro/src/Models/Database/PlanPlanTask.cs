/*
 * A link row pairing PlanMobileID with PlanTaskMobileID, with JSON names matching the properties
 * and no key declared.
 */
using Newtonsoft.Json;
using SQLite;

namespace Meldaro.Models.Database
{
    [Table("PlanPlanTask")]
    public class PlanPlanTask
    {
        [JsonProperty("PlanMobileID")]
        public int PlanMobileID { get; set; }

        [JsonProperty("PlanTaskMobileID")]
        public int PlanTaskMobileID { get; set; }
    }
}
