/*
 * Row type for UserAppSettings: JSON UserID lands in MobileID and AppSettingID lands in ID, and
 * there is no primary key.
 */
using Newtonsoft.Json;
using SQLite;

namespace Meldaro.Models.Database
{
    [Table("UserAppSettings")]
    public class UserAppSettings
    {
        [JsonProperty("UserID")] public int MobileID { get; set; }
        [JsonProperty("AppSettingID")] public int ID { get; set; }
        [JsonProperty("Value")] public string Value { get; set; }
    }
}
