/*
 * Innermost upload entry, listed in the DataItems of both field and column entries. It names an
 * OptionID with its device MobileID, an optional server ID and the ControlType.
 */
using Newtonsoft.Json;
using Meldaro.Enums;
using Meldaro.Models.Models.Interfaces;

namespace Meldaro.Models.Models
{
    public class DataItemUpload : IDataItemUpload
    {
        [JsonProperty("ID")]
        public int? ID { get; set; }
        [JsonProperty("MobileID")]
        public int MobileID { get; set; }
        [JsonProperty("OptionID")]
        public int OptionID { get; set; }
        [JsonProperty("ControlTypeID")]
        public ControlType ControlTypeID { get; set; }
    }
}
