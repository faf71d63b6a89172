using Newtonsoft.Json;
using SQLite;
using System;

namespace Meldaro.Models.Database
{
    [Table("AssessmentTemplateSecondaryMethods")]
    public class AssessmentTemplateSecondaryMethods
    {
        /// <summary>
        /// Local autoincrement key assigned on insert.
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
        /// Serialized under its own name even without JsonProperty.
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// A plain int here, while AssessmentTemplate.Type is an enum.
        /// </summary>
        [JsonProperty("Type")]
        public int Type { get; set; }

        [JsonProperty("TemplateOrganisationID")]
        public int TemplateOrganisationID { get; set; }
    }
}
