/*
 * Row type for the Terminology table, pairing a Key with its DefaultValue; it has no primary key
 * attribute.
 */
using Newtonsoft.Json;
using SQLite;

namespace Meldaro.Models.Database
{
    [Table("Terminology")]
    public class Terminology
    {
        [JsonProperty("Key")] public string Key { get; set; }
        [JsonProperty("DefaultValue")] public string DefaultValue { get; set; }
        [JsonProperty("ID")] public int ID { get; set; }
    }
}
