/*
 * Progress on one rule of a learning aim: Needed and Covered are counts and IsCompleted is a flag,
 * each taken as sent rather than worked out here. LearningAimID is declared a foreign key to
 * LearningAim. The Rule object is kept in memory only and is neither stored nor serialized.
 */
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Meldaro.Models.Database
{
    [Table("LearningAimRule")]
    public class LearningAimRule
    {
        [JsonProperty("MobileID")]
        [PrimaryKey]
        [AutoIncrement]
        public int MobileID { get; set; }

        [JsonProperty("LearningAimID")]
        [ForeignKey(typeof(LearningAim))]
        [Column("LearningAimID")]
        public int LearningAimID { get; set; }

        [JsonProperty("RuleID")]
        public int RuleID { get; set; }

        [JsonProperty("Progress")]
        public string Progress { get; set; } 

        [JsonProperty("Needed")]
        public int Needed { get; set; }

        [JsonProperty("Covered")]
        public int Covered { get; set; }

        [JsonProperty("IsCompleted")]
        public bool IsCompleted { get; set; }

        [Ignore]
        [JsonIgnore]
        public Rule Rule { get; set; }
    }
}
