/*
 * An organisation's wording for one term, matched by OrganisationID and TermID, with no primary
 * key declared.
 */
using Newtonsoft.Json;
using SQLite;

namespace Meldaro.Models.Database
{
    [Table("OrganisationTerminology")]
    public class OrganisationTerminology
    {
        [JsonProperty("OrganisationID")]
        public int OrganisationID { get; set; }

        [JsonProperty("TermID")]
        public int TermID { get; set; }

        [JsonProperty("Value")]
        public string Value { get; set; }
    }
}
