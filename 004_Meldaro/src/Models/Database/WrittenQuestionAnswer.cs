/*
 * Row type for an answer to a written question, tied to an assessment by that assessment's
 * MobileID.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.ComponentModel;

namespace Meldaro.Models.Database
{
    [Table("WrittenQuestionAnswer")]
    public class WrittenQuestionAnswer
    {
        [JsonProperty("MobileID")]
        [PrimaryKey]
        [AutoIncrement]
        public int MobileID { get; set; }

        /// <summary>
        /// As on WrittenQuestion, this is nullable with a Newtonsoft default of null.
        /// </summary>
        [JsonProperty("ID")]
        [DefaultValue(null)]
        public int? ID { get; set; }

        [JsonProperty("AssessmentMobileID")]
        public int AssessmentMobileID { get; set; }

        /// <summary>
        /// The JSON key is QuestionID, not the property name.
        /// </summary>
        [JsonProperty("QuestionID")]
        public int WrittenQuestionID { get; set; }

        [JsonProperty("Answer")]
        public string Answer { get; set; }

        [JsonProperty("ModifiedOn")]
        public DateTime ModifiedOn { get; set; }
    }
}
