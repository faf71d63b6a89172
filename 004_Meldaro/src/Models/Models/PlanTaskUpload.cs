/*
 * Describes one plan task both as a JSON upload body and, through sqlite-net attributes, as a
 * local table row keyed by MobileID. It names the method, evidence type, assessment type and task
 * type. It also holds optional template and form links, optional start and due dates, and lists of
 * units, elements, attachments and criteria.
 */
using Newtonsoft.Json;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Models.Models.Interfaces;
using SQLite;
using System;
using System.Collections.Generic;

namespace Meldaro.Models.Models
{
    public class PlanTaskUpload : IPlanTaskUpload
    {
        /// <summary>
        /// Unique ID on the mobile or tablet device
        /// </summary>
        [JsonProperty("MobileID")]
        [PrimaryKey, AutoIncrement]
        public int MobileID { get; set; }

        /// <summary>
        /// Server generated ID
        /// </summary>
        [JsonProperty("ID")]
        public int ID { get; set; }

        [JsonProperty("MethodID")]
        public int MethodID { get; set; }

        [JsonProperty("EvidenceType")]
        public EvidenceType EvidenceType { get; set; }

        /// <summary>
        /// Nullable like the template IDs and the two dates, so these serialize as JSON null when
        /// unset. ID and MethodID are plain ints and send 0 instead.
        /// </summary>
        [JsonProperty("WrittenQuestionFormID")]
        public int? WrittenQuestionFormID { get; set; }

        [JsonProperty("AssessmentType")]
        public AssessmentType AssessmentType { get; set; }

        [JsonProperty("Type")]
        public PlanTaskType Type { get; set; }

        [JsonProperty("AssessmentTemplateID")]
        public int? AssessmentTemplateID { get; set; }

        [JsonProperty("TemplateLearningAimID")]
        public int? TemplateLearningAimID { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }

        [JsonProperty("StartedBy")]
        public PlanTaskStartBy StartedBy { get; set; }

        [JsonProperty("StartOn")]
        public DateTime? StartOn { get; set; }

        [JsonProperty("DueOn")]
        public DateTime? DueOn { get; set; }

        [JsonProperty("Units")]
        public List<string> Units { get; set; }

        /// <summary>
        /// Elements holds bare integer IDs and ElementObjects holds full Element objects. Both are
        /// serialized, and nothing in this class keeps them in step.
        /// </summary>
        [JsonProperty("Elements")]
        public List<int> Elements { get; set; }
        [JsonProperty("ElementObjects")]
        public List<Element> ElementObjects { get; set; }

        [JsonProperty("TaskAttachments")]
        public List<Evidence> TaskAttachments { get; set; }

        /// <summary>
        /// Database.Rule resolves to the Rule type in Meldaro.Models.Database.
        /// </summary>
        [JsonProperty("Criteria")]
        public List<Database.Rule> Criteria { get; set; }
    }
}
