/*
 * A learner status from the server, keyed locally by an auto-incremented MobileID while ID keeps
 * the server's number. With no Table attribute, SQLite names the table after the class.
 */
using Newtonsoft.Json;
using SQLite;
using Meldaro.Enums;
using SQLiteNetExtensions.Attributes;

namespace Meldaro.Models.Database
{
    public class LearnerStatus
    {
        [JsonProperty("MobileID")]
        [PrimaryKey]
        [AutoIncrement]
        public int MobileID { get; set; }

        [JsonProperty("ID")]
        public int ID { get; set; }

        [JsonProperty("Title")]
        public string Title { get; set; }

        [JsonProperty("DisplayToLearner")]
        public bool DisplayToLearner { get; set; }

        [JsonProperty("OrganisationID")]
        public int OrganisationID { get; set; }

        [JsonProperty("CategoryType")]
        public int CategoryType { get; set; }
    }
}
