/*
 * Row type for a written question form, holding its name, author and organisation.
 */
using Newtonsoft.Json;
using SQLite;
using System.Collections.Generic;

namespace Meldaro.Models.Database
{
    [Table("WrittenQuestionForm")]
    public class WrittenQuestionForm
    {
        [JsonProperty("MobileID")]
        [PrimaryKey]
        [AutoIncrement]
        public int MobileID { get; set; }

        [JsonProperty("ID")]
        public int ID { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("AuthorID")]
        public int AuthorID { get; set; }

        [JsonProperty("OrganisationID")]
        public int OrganisationID { get; set; }

        /// <summary>
        /// Questions arrive nested in the form's JSON but are left out of the table, so inserting a
        /// form doesn't save them.
        /// </summary>
        [JsonProperty("Questions")]
        [Ignore]
        public List<WrittenQuestion> Questions { get; set; }
    }
}
