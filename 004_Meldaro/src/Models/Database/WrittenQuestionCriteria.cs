/*
 * Row type pairing a WrittenQuestionID with a RuleID; it has no primary key attribute.
 */
using Newtonsoft.Json;
using SQLite;

namespace Meldaro.Models.Database
{
    [Table("WrittenQuestionCriteria")]
    public class WrittenQuestionCriteria
    {
        [JsonProperty("WrittenQuestionID")]
        public int WrittenQuestionID { get; set; }

        [JsonProperty("RuleID")]
        public int RuleID { get; set; }
    }
}
