/*
 * Progress on one unit of a learning aim, tied to it by LearningAimID. UnitID is text, not a
 * number, and the Unit object is attached in memory only.
 */
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Meldaro.Models.Database
{
    [Table("LearningAimUnit")]
    public class LearningAimUnit
    {
        [JsonProperty("MobileID")]
        [PrimaryKey]
        [AutoIncrement]
        public int MobileID { get; set; }

        [JsonProperty("LearningAimID")]
        [ForeignKey(typeof(LearningAim))]
        [Column("LearningAimID")]
        public int LearningAimID { get; set; }

        [JsonProperty("UnitID")]
        public string UnitID { get; set; }

        [JsonProperty("Progress")]
        public string Progress { get; set; }

        [Ignore]
        [JsonIgnore]
        public Unit Unit { get; set; }
    }
}
