/*
 * A method category holding a server ID and a name; it declares no primary key.
 */
using Newtonsoft.Json;
using SQLite;


namespace Meldaro.Models.Database
{
    [Table("MethodCategory")]
    public class MethodCategory
    {
        [JsonProperty("ID")]
        public int ID { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }
    }
}
