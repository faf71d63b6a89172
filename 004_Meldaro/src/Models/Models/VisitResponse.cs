/*
 * JSON shape pairing a visit's MobileID with its ServerID. Both are non-nullable ints, so a
 * missing field reads as 0.
 */
using Newtonsoft.Json;

namespace Meldaro.Models.Models
{
    public class VisitResponse
    {
        [JsonProperty("MobileID")]
        public int MobileID { get; set; }

        [JsonProperty("ServerID")]
        public int ServerID { get; set; }
    }
}
