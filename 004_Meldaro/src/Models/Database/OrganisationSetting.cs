/*
 * One setting value for an organisation, matched by OrganisationID and SettingID. The value is
 * text, and the table declares no primary key.
 */
using SQLite;
using Newtonsoft.Json;
using Meldaro.Configuration.Enums;

namespace Meldaro.Models.Database
{
    [Table("OrganisationSetting")]
    public class OrganisationSetting
    {
        [JsonProperty("OrganisationID")]
        public int OrganisationID { get; set; }

        [JsonProperty("SettingID")]
        public int SettingID { get; set; }

        [JsonProperty("Value")]
        public string Value { get; set; }
    }
}
