/*
 * Carries one assessment as Newtonsoft JSON. Every serialized property is bound by JsonProperty to
 * a key of the same name, so renaming a C# property leaves the wire format unchanged. Scalar
 * members hold identifiers, dates, times and flags. The lists and feedback objects nest
 * attachments, written questions and answers, criteria and document versions inside the same
 * payload. The last two properties are excluded from JSON, so they only hold values assigned in
 * code. No member carries logic: the serializer and its callers fill and read everything.
 */
using Newtonsoft.Json;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Models.Models.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace Meldaro.Models.Models
{
    public class AssessmentDownload
    {
        /// <summary>
        /// Unique ID on the mobile or tablet device
        /// </summary>
        [JsonProperty("MobileID")]
        public int MobileID { get; set; }

        /// <summary>
        /// Server generated Assessment ID
        /// </summary>
        [JsonProperty("ID")]
        public int? ID { get; set; }

        [JsonProperty("LearnerID")]
        public int LearnerID { get; set; }

        [JsonProperty("AssessorID")]
        public int AssessorID { get; set; }

        [JsonProperty("EmployerID")]
        public int EmployerID { get; set; }

        [JsonProperty("TraineeID")]
        public int TraineeID { get; set; }

        /// <summary>
        /// Nullable like ID, FormID and TemplateID. The other ID fields are plain ints and
        /// deserialize to 0 when their key is absent.
        /// </summary>
        [JsonProperty("AssessmentPlanTaskID")]
        public int? AssessmentPlanTaskID { get; set; }

        [JsonProperty("Ref")]
        public string Ref { get; set; }

        [JsonProperty("Title")]
        public string Title { get; set; }

        /// <summary>
        /// DefaultValue does not change the property itself: a new instance starts false anyway.
        /// Newtonsoft only consults the attribute when a DefaultValueHandling option other than the
        /// default is set.
        /// </summary>
        [JsonProperty("Started")]
        [DefaultValue(false)]
        public bool Started { [return: NotNull] get; set; }

        [JsonProperty("CreatedOn")]
        [DefaultValue(null)]
        public DateTime CreatedOn { get; set; }

        [JsonProperty("MethodID")]
        public int MethodID { get; set; }

        [JsonProperty("Status")]
        public int Status { get; set; }

        /// <summary>
        /// The three signed-on dates are nullable, so a missing or null key leaves them null.
        /// Deadline, CreatedOn and StartOn instead stay at DateTime.MinValue.
        /// </summary>
        [JsonProperty("LearnerSignedOn")]
        [DefaultValue(null)]
        public DateTime? LearnerSignedOn { get; set; }

        [JsonProperty("AssessorSignedOn")]
        [DefaultValue(null)]
        public DateTime? AssessorSignedOn { get; set; }

        [JsonProperty("EmployerSignedOn")]
        [DefaultValue(null)]
        public DateTime? EmployerSignedOn { get; set; }

        [JsonProperty("Deadline")]
        public DateTime Deadline { get; set; }

        [JsonProperty("TravelTime")]
        public int TravelTime { get; set; }

        [JsonProperty("AssessorTime")]
        public int AssessorTime { get; set; }

        [JsonProperty("LearnerTime")]
        public int LearnerTime { get; set; }

        /// <summary>
        /// Newtonsoft writes enum values as their numbers unless a string enum converter is
        /// configured.
        /// </summary>
        [JsonProperty("AssessmentType")]
        public AssessmentType AssessmentType { get; set; }

        [JsonProperty("UseHtmlEditor")]
        public bool UseHtmlEditor { get; set; }

        [JsonProperty("VisitID")]
        public int VisitID { get; set; }

        [JsonProperty("SyncReady")]
        [DefaultValue(false)]
        public bool SyncReady { [return: NotNull] get; set; }

        [JsonProperty("ReportAssessorID")]
        public int ReportAssessorID { get; set; }

        [JsonProperty("StartOn")]
        [DefaultValue(null)]
        public DateTime StartOn { get; set; }

        [JsonProperty("FormID")]
        public int? FormID { get; set; }

        [JsonProperty("AuthorID")]
        public int AuthorID { get; set; }

        [JsonProperty("LearnerSignature")]
        public string LearnerSignature { get; set; }

        [JsonProperty("AssessorSignature")]
        public string AssessorSignature { get; set; }

        [JsonProperty("EmployerSignature")]
        public string EmployerSignature { get; set; }

        [JsonProperty("TaskDescription")]
        public string TaskDescription { get; set; }

        [JsonProperty("TemplateID")]
        public int? TemplateID { get; set; }

        [JsonProperty("VisitType")]
        public int VisitType { get; set; }

        /// <summary>
        /// The lists and feedback objects have no initializer, so a key missing from the JSON
        /// leaves them null. Callers must check before iterating.
        /// </summary>
        [JsonProperty("Attachments")]
        public List<Evidence> Attachments { get; set; }

        [JsonProperty("WrittenQuestions")]
        public List<WrittenQuestion> WrittenQuestions { get; set; }

        [JsonProperty("WrittenQuestionAnswers")]
        public List<WrittenQuestionAnswer> WrittenQuestionAnswers { get; set; }

        [JsonProperty("Criteria")]
        public List<AssessmentCriteria> Criteria { get; set; }

        /// <summary>
        /// Holds only integers here, unlike AssessmentResponse, which maps its Messages key to
        /// Feedback objects.
        /// </summary>
        [JsonProperty("Messages")]
        public List<int> Messages { get; set; }

        [JsonProperty("AssessorFeedback")]
        public AssessmentFeedback AssessorFeedback { get; set; }

        [JsonProperty("LearnerFeedback")]
        public AssessmentFeedback LearnerFeedback { get; set; }

        [JsonProperty("EmployerFeedback")]
        public AssessmentFeedback EmployerFeedback { get; set; }

        [JsonProperty("SecondaryMethods")]
        public List<int> SecondaryMethods { get; set; }

        [JsonProperty("SupportMethods")]
        public List<int> SupportMethods { get; set; }

        [JsonProperty("DocumentVersions")]
        public List<DocumentVersion> DocumentVersions { get; set; }

        [JsonProperty("IsOffTheJob")]
        public bool IsOffTheJob { get; set; }


        // Ignore for JSON serialisation.
        [JsonIgnore]
        public int Version { get; set; }
        /// <summary>
        /// Newtonsoft neither writes nor reads Version or SyncOnDate, so a freshly deserialized
        /// instance has Version 0 and SyncOnDate null.
        /// </summary>
        [JsonIgnore]
        public DateTime? SyncOnDate { get; set; }

    }
}
