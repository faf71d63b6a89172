/*
 * Row type for UserSettings: JSON UserID lands in MobileID and SettingID lands in ID, and there is
 * no primary key.
 */
using Newtonsoft.Json;
using SQLite;

namespace Meldaro.Models.Database
{
    [Table("UserSettings")]
    public class UserSettings
    {
        [JsonProperty("UserID")] public int MobileID { get; set; }
        [JsonProperty("SettingID")] public int ID { get; set; }
        [JsonProperty("Value")] public string Value { get; set; }
    }
}
