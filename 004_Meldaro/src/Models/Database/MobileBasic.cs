/*
 * Carries only an auto-incremented MobileID primary key, serialized under the same JSON name.
 */
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Meldaro.Models.Database
{
    public class MobileBasic
    {
        [JsonProperty("MobileID")]
        [PrimaryKey]
        [AutoIncrement]
        public int MobileID { get; set; }
    }
}
