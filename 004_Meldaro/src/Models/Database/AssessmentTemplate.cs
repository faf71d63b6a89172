/*
 * Stores an assessment template as one row: its type, owning organisation and user, title, task,
 * evidence and feedback text, and method. Criteria travel nested in JSON but are kept out of this
 * table by Ignore, so they persist as AssessmentTemplateCriteria rows keyed by
 * AssessmentTemplateID.
 */
using Newtonsoft.Json;
using Meldaro.Enums;
using SQLite;
using System;
using System.Collections.Generic;

namespace Meldaro.Models.Database
{
    [Table("AssessmentTemplate")]
    public class AssessmentTemplate
    {
        /// <summary>
        /// sqlite-net assigns MobileID on insert as the local key, while ID holds the value carried
        /// under the JSON key ID.
        /// </summary>
        [JsonProperty("MobileID"), PrimaryKey, AutoIncrement]
        public int MobileID { get; set; }

        [JsonProperty("ID")]
        public int ID { get; set; }

        /// <summary>
        /// Version has no JsonProperty, but Json.NET still serializes public properties by default,
        /// so it travels as Version.
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// The enum is stored in SQLite as its integer value.
        /// </summary>
        [JsonProperty("Type")]
        public AssessmentTemplateType Type { get; set; }

        [JsonProperty("TemplateOrganisationID")]
        public int TemplateOrganisationID { get; set; }

        [JsonProperty("UserID")]
        public int UserID { get; set; }

        [JsonProperty("IsHTML")]
        public int IsHTML { get; set; }

        [JsonProperty("Evidence")]
        public string Evidence { get; set; }

        [JsonProperty("AssessmentTitle")]
        public string AssessmentTitle { get; set; }

        [JsonProperty("CreatedOn")]
        public DateTime CreatedOn { get; set; }

        [JsonProperty("MethodID")]
        public int MethodID { get; set; }

        [JsonProperty("Task")]
        public string Task { get; set; }

        [JsonProperty("EvidenceType")]
        public int EvidenceType { get; set; }

        [JsonProperty("Feedback")]
        public string Feedback { get; set; }

        /// <summary>
        /// This will contain criteria associated with the template
        /// </summary>
        [JsonProperty("Criteria"), Ignore]
        public List<AssessmentTemplateCriteria> Criteria { get; set; }
    }
}
