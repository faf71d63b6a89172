/*
 * Adds a local autoincrement MobileID to the inherited ClientConfiguration so it can be stored as
 * a Configuration row.
 */
using Meldaro.Models.Configuration;
using SQLite;
using Newtonsoft.Json;

namespace Meldaro.Models.Database
{
    [Table("Configuration")]
    public class Configuration : ClientConfiguration
    {
        [JsonProperty(PropertyName = "MobileID"), PrimaryKey, AutoIncrement]
        public int MobileID { get; set; }
    }
}
