/*
 * Describes a review as uploaded in JSON. It carries the review's status and its scheduling and
 * sign-off times, and the three parties with their names, signatures and feedback. It also holds
 * progress and comment text, the review units, the completed assessments and units, custom form
 * data and the associated visit. Unlike Assessment and PlanUpload, ID is a plain int, and no
 * property is excluded from JSON, so every member is written under default serializer settings.
 */
using Newtonsoft.Json;
using Meldaro.Enums;
using Meldaro.Models.Database;
using SQLite;
using System;
using System.Collections.Generic;

namespace Meldaro.Models.Models
{
    public class ReviewUpload
    {
        /// <summary>
        /// MobileID becomes an auto-incremented primary key when SQLite-net stores this type; a new
        /// object holds 0 until it is inserted.
        /// </summary>
        [JsonProperty("MobileID")]
        [PrimaryKey, AutoIncrement]
        public int MobileID { get; set; }

        /// <summary>
        /// ID is non-nullable, so a review with no ID yet serializes as 0, and a missing JSON ID
        /// reads back as 0.
        /// </summary>
        [JsonProperty("ID")]
        public int ID { get; set; }

        /// <summary>
        /// Status is an enum, which default Newtonsoft settings write as a number.
        /// </summary>
        [JsonProperty("Status")]
        public ReviewStatus Status { get; set; }

        /// <summary>
        /// The five timestamps are nullable, so an unset time is written as null rather than
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty("CreatedOn")]
        public DateTime? CreatedOn { get; set; }

        [JsonProperty("ScheduledFor")]
        public DateTime? ScheduledFor { get; set; }

        [JsonProperty("StartedOn")]
        public DateTime? StartedOn { get; set; }

        [JsonProperty("AssessorSignedOn")]
        public DateTime? AssessorSignedOn { get; set; }

        [JsonProperty("LearnerSignedOn")]
        public DateTime? LearnerSignedOn { get; set; }

        [JsonProperty("EmployerSignedOn")]
        public DateTime? EmployerSignedOn { get; set; }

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

        [JsonProperty("EmployerName")]
        public string EmployerName { get; set; }

        /// <summary>
        /// Both visit identifiers are plain ints, so an unset one reads as 0 rather than null.
        /// </summary>
        [JsonProperty("VisitID")]
        public int VisitID { get; set; }

        [JsonProperty("VisitMobileID")]
        public int VisitMobileID { get; set; }

        /// <summary>
        /// Progress is a plain int, and no range is enforced here.
        /// </summary>
        [JsonProperty("Progress")]
        public int Progress { get; set; }

        [JsonProperty("Comments")]
        public string Comments { get; set; }

        [JsonProperty("Actions")]
        public string Actions { get; set; }

        [JsonProperty("UnitsComment")]
        public string UnitsComment { get; set; }

        [JsonProperty("LSF")]
        public bool LSF { get; set; }

        [JsonProperty("AssessorSignature")]
        public string AssessorSignature { get; set; }

        [JsonProperty("LearnerSignature")]
        public string LearnerSignature { get; set; }

        [JsonProperty("EmployerSignature")]
        public string EmployerSignature { get; set; }

        [JsonProperty("LearnerStatusID")]
        public int LearnerStatusID { get; set; }

        [JsonProperty("Started")]
        public bool Started { get; set; }

        /// <summary>
        /// Attachments carries full Evidence objects, whereas ReviewUploadAttachment carries only
        /// an EvidenceID.
        /// </summary>
        [JsonProperty("Attachments")]
        public List<Evidence> Attachments { get; set; }

        /// <summary>
        /// Each party has its own ReviewFeedback slot. Any slot may be null, in which case it is
        /// serialized as null.
        /// </summary>
        [JsonProperty("AssessorFeedback")]
        public ReviewFeedback AssessorFeedback { get; set; }

        [JsonProperty("LearnerFeedback")]
        public ReviewFeedback LearnerFeedback { get; set; }

        [JsonProperty("EmployerFeedback")]
        public ReviewFeedback EmployerFeedback { get; set; }

        [JsonProperty("Messages")]
        public List<Feedback> Messages { get; set; }

        [JsonProperty("ReviewUnits")]
        public List<ReviewUnit> ReviewUnits { get; set; }

        [JsonProperty("CompletedAssessments")]
        public List<ReviewCompletedAssessment> CompletedAssessments { get; set; }

        [JsonProperty("ReviewCompletedUnits")]
        public List<ReviewCompletedUnit> ReviewCompletedUnits { get; set; }

        [JsonProperty("CustomFormData")]
        public List<CustomFormDataUpload> CustomFormData { get; set; }

        /// <summary>
        /// AssociatedVisit embeds a whole Visit alongside the VisitID and VisitMobileID fields, and
        /// nothing here keeps them consistent.
        /// </summary>
        [JsonProperty("AssociatedVisit")]
        public Visit AssociatedVisit { get; set; }

        /// <summary>
        /// ReviewTypeID and its description are sent side by side, and the class does not derive
        /// one from the other.
        /// </summary>
        [JsonProperty("ReviewTypeID")]
        public int ReviewTypeID { get; set; }

        [JsonProperty("ReviewTypeDescription")]
        public string ReviewTypeDescription { get; set; }
    }
}
