/*
 * Stores one setting of a control as an integer Value keyed by the Settings enum, linked to the
 * control by both server ID and local MobileID.
 */
using Newtonsoft.Json;
using Meldaro.Enums;
using SQLite;

namespace Meldaro.Models.Database
{
    [Table("ControlSetting")]
    public class ControlSetting
    {
        [JsonProperty("SettingID")]
        public Settings SettingID { get; set; }

        [JsonProperty("Value")]
        public int Value { get; set; }

        [JsonProperty("ControlID")]
        public int ControlID { get; set; }

        [JsonProperty("ControlMobileID")]
        public int ControlMobileID { get; set; }
    }
}
