using Newtonsoft.Json;
using SQLite;
using System.Collections.Generic;

namespace Meldaro.Models.Database {
    /// <summary>
    /// This entity wraps a criteria element, which could be on any level T1-T4;
    /// </summary>
    [Table("Element")]
    public class Element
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

        [JsonProperty("Ref")]
        public string Ref { get; set; }

        [JsonProperty("Title")]
        public string Title { get; set; }

        /// <summary>
        /// Kept alongside Title as a separate field.
        /// </summary>
        [JsonProperty("PlainTitle")]
        public string PlainTitle { get; set; }

        /// <summary>
        /// Local link to the parent unit; never sent or read as JSON.
        /// </summary>
        [JsonIgnore]
        public int UnitMobileID { get; set; }

        /// <summary>
        /// Both lists come from JSON only and are not stored in this table.
        /// </summary>
        [Ignore, JsonProperty("Rules")]
        public List<Rule> Rules { get; set; }

        [Ignore, JsonProperty("RuleCategory")]
        public List<RuleCategory> RuleCategory { get; set; }
    }
}
