/*
 * Local row with an autoincrement MobileID and a server ID, plus Key and IV strings that are
 * stored in SQLite but left out of JSON by JsonIgnore.
 */
using Newtonsoft.Json;
using SQLite;
namespace Meldaro.Models.Database {

    [Table("ConfigStorage")]
    public class ConfigStorage
    {
        [JsonProperty("MobileID"), PrimaryKey, AutoIncrement]
        public int MobileID { get; set; }

        [JsonProperty("ID")]
        public int ID { get; set; }

        [JsonIgnore]
        public string Key { get; set; }

        [JsonIgnore]
        public string IV { get; set; }
    }
}
