/*
 * Row type for one question of a written question form; the Criteria list comes from JSON but
 * isn't stored with the row.
 */
using Newtonsoft.Json;
using SQLite;
using System.Collections.Generic;
using System.ComponentModel;

namespace Meldaro.Models.Database
{
    [Table("WrittenQuestion")]
    public class WrittenQuestion
    {
        [JsonProperty("MobileID")]
        [PrimaryKey]
        [AutoIncrement]
        public int MobileID { get; set; }

        /// <summary>
        /// Nullable, so a question can exist locally with no ID. DefaultValue(null) matters only
        /// when a serializer uses Newtonsoft's DefaultValueHandling.
        /// </summary>
        [JsonProperty("ID")]
        [DefaultValue(null)]
        public int? ID { get; set; }

        [JsonProperty("Question")]
        public string Question { get; set; }

        [JsonProperty("SanitisedQuestion")]
        public string SanitisedQuestion { get; set; }

        [JsonProperty("WrittenQuestionFormID")]
        public int WrittenQuestionFormID { get; set; }

        [JsonProperty("Order")]
        public int Order { get; set; }

        [JsonProperty("Criteria")]
        [Ignore]
        public List<int> Criteria { get; set; }
    }
}
