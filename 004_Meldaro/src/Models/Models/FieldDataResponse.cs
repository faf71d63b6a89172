/*
 * One JSON pair mapping a field data record's device MobileID to its ServerID.
 */
using Newtonsoft.Json;

namespace Meldaro.Models.Models
{
    public class FieldDataResponse
    {
        [JsonProperty("MobileID")]
        public int MobileID { get; set; }

        [JsonProperty("ServerID")]
        public int ServerID { get; set; }
    }
}
