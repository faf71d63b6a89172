/*
 * An outcome with a server ID, name, code and owning OrganisationID; ID is a plain column, not a
 * declared primary key.
 */
using Newtonsoft.Json;
using SQLite;

namespace Meldaro.Models.Database
{
    [Table("Outcome")]
    public class Outcome
    {
        [JsonProperty("ID")]
        public int ID { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Code")]
        public string Code { get; set; }

        [JsonProperty("OrganisationID")]
        public int OrganisationID { get; set; }
    }
}
