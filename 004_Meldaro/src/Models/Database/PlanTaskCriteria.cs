/*
 * Link row pairing a task's MobileID with a RuleID; with no key column, duplicate pairs are not
 * prevented.
 */
using SQLite;
using Newtonsoft.Json;

namespace Meldaro.Models.Database
{
    [Table("PlanTaskCriteria")]
    public class PlanTaskCriteria
    {
        [JsonProperty("PlanTaskMobileID")]
        public int PlanTaskMobileID { get; set; }
        
        [JsonProperty("RuleID")]
        public int RuleID { get; set; }

    }
}
