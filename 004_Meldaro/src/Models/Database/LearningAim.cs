/*
 * A learner's aim against a standard, stored with its server ID and StandardID under a local
 * MobileID key. Units and Rules move in JSON but are not columns, and their rows declare
 * LearningAimID as a foreign key to this type. Standard is attached in memory only.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;

namespace Meldaro.Models.Database
{
    [Table("LearningAim")]
    public class LearningAim
    {
        [JsonProperty("MobileID")]
        [PrimaryKey]
        [AutoIncrement]
        public int MobileID { get; set; }

        [JsonProperty("UserID")]
        public int UserID { get; set; }

        [JsonProperty("StandardID")]
        public int StandardID { get; set; }

        [JsonProperty("Progress")]
        public string Progress { get; set; }

        [JsonProperty("ID")]
        public int ID { get; set; }

        [Ignore]
        [JsonIgnore]
        public Standard Standard { get; set; }

        [Ignore]
        [JsonProperty("Units")]
        public List<LearningAimUnit> Units { get; set; }

        [Ignore]
        [JsonProperty("Rules")]
        public List<LearningAimRule> Rules { get; set; }
    }
}
