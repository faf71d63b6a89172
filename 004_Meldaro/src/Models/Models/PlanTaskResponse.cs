/*
 * One JSON pair mapping a plan task's device MobileID to its ServerID.
 */
using Newtonsoft.Json;

namespace Meldaro.Models.Models
{
    public class PlanTaskResponse
    {
        [JsonProperty("MobileID")]
        public int MobileID { get; set; }

        [JsonProperty("ServerID")]
        public int ServerID { get; set; }
    }
}
