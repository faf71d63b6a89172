/*
 * Row types for settings. Setting keeps JSON key Type in an enum property. SettingType has no
 * Table attribute, so its table name defaults to its class name.
 */
using Newtonsoft.Json;
using SQLite;
using Meldaro.Enums;

namespace Meldaro.Models.Database
{
    [Table("Setting")]
    public class Setting
    {
        [JsonProperty("MobileID")]
        [PrimaryKey]
        [AutoIncrement]
        public int MobileID { get; set; }
        [JsonProperty("ID")] public int ID { get; set; }
        [JsonProperty("Name")] public string Name { get; set; }
        /// <summary>
        /// Newtonsoft reads the enum from a number or a member name; sqlite-net stores it as an
        /// integer.
        /// </summary>
        [JsonProperty("Type")] public SettingTypeEnum SettingType { get; set; }
        [JsonProperty("DefaultValue")] public string DefaultValue { get; set; }
    }

    public class SettingType
    {
        [JsonProperty("MobileID")]
        [PrimaryKey]
        [AutoIncrement]
        public int MobileID { get; set; }
        [JsonProperty("ID")] public int ID { get; set; }
        [JsonProperty("Name")] public string Name { get; set; }
    }
}
