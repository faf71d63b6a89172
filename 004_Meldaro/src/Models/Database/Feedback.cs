using Newtonsoft.Json;
using SQLite;
using System;

namespace Meldaro.Models.Database
{
    /// <summary>
    /// This class is meant to correspond to a version of the Feedback table in the server database.
    /// It is a tailor made representation of a former feedback comment. it has all the properties of the current
    /// Feedback comment and a few other discrepancies for the ease of the application programmer.
    /// </summary>
    [Table("Feedback")]
    public class Feedback
    {
        /// <summary>
        /// Local autoincrement key; ID holds the server's key.
        /// </summary>
        [JsonProperty("MobileID"), PrimaryKey, AutoIncrement]
        public int MobileID { get; set; }

        /// <summary>
        /// The ID in the database for the entry,
        /// This property is used for reference purposes. Deleted entities are marked as Deleted = true in the database, therefore 
        /// should any need arise to refer to the entity, the ID should be used.
        /// </summary>
        [JsonProperty("ID")]
        public int ID { get; set; }

        /// <summary>
        /// A plain int with JsonProperty ServerID, unlike Error.ServerID, which is a ServerType.
        /// </summary>
        [JsonProperty("ServerID")]
        public int ServerID { get; set; }

        [JsonProperty("ToUserID")]
        public int ToUserID { get; set; }

        [JsonProperty("FromUserID")]
        public int FromUserID { get; set; }

        [JsonProperty("Subject")]
        public string Subject { get; set; }

        [JsonProperty("SentOn")]
        public DateTime SentOn { get; set; }

        /// <summary>
        /// The JSON name Content maps to the Text property.
        /// </summary>
        [JsonProperty("Content")]
        public string Text { get; set; }

        /// <summary>
        /// A bool here, while AssessmentTemplate.IsHTML is an int.
        /// </summary>
        [JsonProperty("IsHTML")]
        public bool IsHTML { get; set; }

        [JsonProperty("IsDraft")]
        public bool IsDraft { get; set; }

        /// <summary>
        /// Both are left out of SQLite and JSON, so they are only kept in memory for display.
        /// </summary>
        [Ignore, JsonIgnore]
        public FeedbackEvidence FeedbackEvidence { get; set; }

        [Ignore, JsonIgnore]
        public Evidence Evidence { get; set; }
    }
}
