/*
 * Pairs a UserID with a RangeEnd for JSON. DefaultValue(30) does not initialise the property, so a
 * new instance holds 0 until a caller assigns it or Newtonsoft populates defaults.
 */
using Newtonsoft.Json;
using Meldaro.Models.Models.Interfaces;
using System.ComponentModel;

namespace Meldaro.Models.Models
{
    public class AssessmentRange : IAssessmentRange
    {
        [JsonProperty("UserID")]
        public int UserID { get; set; }

        [JsonProperty("RangeEnd")]
        [DefaultValue(30)]
        public int RangeEnd { get; set; }
    }
}
