/*
 * Describes a plan as uploaded in JSON, gathering the plan's own fields, signatures and sign-off
 * times together with its custom form data, messages, associated visit and tasks in one object.
 * Most properties carry explicit JSON names. Version has none, so Newtonsoft writes it under its
 * own name. IsTrashed and DeletedOn are left out of JSON entirely.
 */
using Newtonsoft.Json;
using Meldaro.Enums;
using Meldaro.Models.Database;
using SQLite;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Meldaro.Models.Models
{
    public class PlanUpload
    {
        /// <summary>
        /// The SQLite-net attributes make MobileID an auto-incremented primary key if this type is
        /// used as a table. There is no Table attribute, so the table name would follow the class
        /// name.
        /// </summary>
        [JsonProperty("MobileID")]
        [PrimaryKey, AutoIncrement]
        public int MobileID { get; set; }

        [JsonProperty("ID")]
        public int? ID { get; set; }

        /// <summary>
        /// ModeID, Status and VisitType are enums, which default Newtonsoft settings write as
        /// numbers.
        /// </summary>
        [JsonProperty("ModeID")]
        public PlanMode ModeID { get; set; }

        [JsonProperty("Title")]
        public string Title { get; set; }

        [JsonProperty("Issues")]
        public string Issues { get; set; }

        /// <summary>
        /// The C# name PlanOn differs from its JSON name AssessmentPlanOn, so anything reading the
        /// payload must use the JSON name.
        /// </summary>
        [JsonProperty("AssessmentPlanOn")]
        [DefaultValue(null)]
        public DateTime? PlanOn { get; set; }

        [JsonProperty("NextAssessmentPlanOn")]
        [DefaultValue(null)]
        public DateTime? NextAssessmentPlanOn { get; set; }

        [JsonProperty("LearnerID")]
        public int LearnerID { get; set; }

        [JsonProperty("AssessorID")]
        public int AssessorID { get; set; }

        [JsonProperty("EmployerID")]
        public int EmployerID { get; set; }

        [JsonProperty("LearnerName")]
        public string LearnerName { get; set; }

        [JsonProperty("AssessorName")]
        public string AssessorName { get; set; }

        [JsonProperty("AssessorSignature")]
        public string AssessorSignature { get; set; }

        [JsonProperty("LearnerSignature")]
        public string LearnerSignature { get; set; }

        [JsonProperty("LearnerSignedOn")]
        [DefaultValue(null)]
        public DateTime? LearnerSignedOn { get; set; }

        [JsonProperty("AssessorSignedOn")]
        [DefaultValue(null)]
        public DateTime? AssessorSignedOn { get; set; }

        [JsonProperty("Status")]
        public PlanStatus Status { get; set; }

        [JsonProperty("VisitType")]
        public VisitType VisitType { get; set; }

        [JsonProperty("VisitMobileID")]
        public int VisitMobileID { get; set; }

        /// <summary>
        /// OutcomeID and TemplateID are nullable and serialize as null when unset, whereas
        /// LearnerStatusID defaults to 0.
        /// </summary>
        [JsonProperty("OutcomeID")]
        public int? OutcomeID { get; set; }

        [JsonProperty("TemplateID")]
        public int? TemplateID { get; set; }

        [JsonProperty("LearnerStatusID")]
        public int LearnerStatusID { get; set; }

        [JsonProperty("SyncReady"), NotNull]
        [DefaultValue(false)]
        public bool SyncReady { get; set; }

        /// <summary>
        /// Version has no attribute, so it is serialized under the key "Version".
        /// </summary>
        public int Version { get; set; }

        [JsonIgnore]
        public bool IsTrashed { get; set; }

        /// <summary>
        /// DeletedOn is nullable here, unlike Assessment's DeletedOn, so null means no deletion
        /// time is set.
        /// </summary>
        [JsonIgnore]
        public DateTime? DeletedOn { get; set; }

        [JsonProperty("CustomFormData")]
        public List<CustomFormDataUpload> CustomFormData { get; set; }

        [JsonProperty("Messages")]
        public List<Feedback> Messages { get; set; }

        [JsonProperty("AssociatedVisit")]
        public Visit AssociatedVisit { get; set; }

        [JsonProperty("Tasks")]
        public List<PlanTaskUpload> Tasks { get; set; }

        [JsonProperty("AssessmentType")]
        public AssessmentType AssessmentType { get; set; }
    }
}
