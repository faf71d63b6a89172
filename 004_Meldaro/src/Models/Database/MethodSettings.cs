/*
 * One setting value for a method, matched by MethodID and SettingID and keyed locally by MobileID.
 * The value is held as a string.
 */
using Newtonsoft.Json;
using SQLite;


namespace Meldaro.Models.Database
{
    [Table("MethodSettings")]
    public class MethodSettings
    {
        [JsonProperty("MobileID")]
        [PrimaryKey]
        [AutoIncrement]
        public int MobileID { get; set; }

        [JsonProperty("MethodID")]
        public int MethodID { get; set; }

        [JsonProperty("Value")]
        public string Value { get; set; }

        [JsonProperty("SettingID")]
        public int SettingID { get; set; }
    }
}
