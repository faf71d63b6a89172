/*
 * Defines the assessment record that is both a SQLite-net table row and a JSON payload, and its
 * attributes decide where each property goes. Plain scalar properties are both stored and
 * serialized. Properties marked [Ignore] with a JsonProperty, such as Attachments, Criteria and
 * the three feedback objects, travel only in JSON. Properties marked both [Ignore] and
 * [JsonIgnore] exist only on the in-memory object. IsTrashed, DeletedOn, Version and SyncOnDate
 * are stored locally but never written to JSON.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using Meldaro.Enums;
using SQLite;

namespace Meldaro.Models.Database
{
    /// <summary>
    /// SQLite-net maps this class to a table named Assessment. Each property sets its JSON name
    /// explicitly, so renaming a C# property does not change the wire format.
    /// </summary>
    [Table("Assessment")]
    public class Assessment
    {
        /// <summary>
        /// MobileID is the local auto-incremented key. SQLite-net assigns it on insert, so a new
        /// object holds 0 until it is inserted.
        /// </summary>
        [JsonProperty("MobileID")]
        [PrimaryKey, AutoIncrement]
        public int MobileID { get; set; }

        /// <summary>
        /// Unlike MobileID, ID is nullable, so a record can be stored and serialized with ID set to
        /// null.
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

        [JsonProperty("AssessmentPlanTaskID")]
        public int? AssessmentPlanTaskID { get; set; }

        [JsonProperty("Ref")]
        public string Ref { get; set; }

        [JsonProperty("Title")]
        public string Title { get; set; }

        /// <summary>
        /// NotNull makes SQLite-net create the column as NOT NULL. Newtonsoft reads DefaultValue
        /// only when DefaultValueHandling is set to Ignore or Populate; with the default Include
        /// setting it changes nothing.
        /// </summary>
        [JsonProperty("Started"), NotNull]
        [DefaultValue(false)]
        public bool Started { get; set; }

        [JsonProperty("CreatedOn"), DefaultValue(null)]
        public DateTime CreatedOn { get; set; }

        [JsonProperty("MethodID")]
        public int MethodID { get; set; }

        [JsonProperty("Status")]
        public int Status { get; set; }

        [JsonProperty("LearnerSignedOn"), DefaultValue(null)]
        public DateTime? LearnerSignedOn { get; set; }

        [JsonProperty("AssessorSignedOn"), DefaultValue(null)]
        public DateTime? AssessorSignedOn { get; set; }

        [JsonProperty("EmployerSignedOn"), DefaultValue(null)]
        public DateTime? EmployerSignedOn { get; set; }

        /// <summary>
        /// Deadline is a non-nullable DateTime, so when JSON omits it the property keeps
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty("Deadline")]
        public DateTime Deadline { get; set; }

        [JsonProperty("TravelTime")]
        public int TravelTime { get; set; }

        [JsonProperty("AssessorTime")]
        public int AssessorTime { get; set; }

        [JsonProperty("LearnerTime")]
        public int LearnerTime { get; set; }

        /// <summary>
        /// AssessmentType is an enum, which Newtonsoft writes as its numeric value unless a string
        /// enum converter is configured.
        /// </summary>
        [JsonProperty("AssessmentType")]
        public AssessmentType AssessmentType { get; set; }

        [JsonProperty("UseHtmlEditor")]
        public bool UseHtmlEditor { get; set; }

        [JsonProperty("VisitID")]
        public int VisitID { get; set; }

        /// <summary>
        /// SyncReady follows the same NOT NULL column and default pattern as Started.
        /// </summary>
        [JsonProperty("SyncReady"), NotNull]
        [DefaultValue(false)]
        public bool SyncReady { get; set; }

        [JsonProperty("ReportAssessorID")]
        public int ReportAssessorID { get; set; }

        [JsonProperty("StartOn"), DefaultValue(null)]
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
        /// [Ignore] keeps this list out of the SQLite table while JsonProperty still sends it.
        /// After a database read it is therefore null unless something sets it.
        /// </summary>
        [Ignore]
        [JsonProperty("Attachments")]
        public List<Evidence> Attachments { get; set; }

        [Ignore]
        [JsonProperty("WrittenQuestions")]
        public List<WrittenQuestion> WrittenQuestions { get; set; }

        [Ignore]
        [JsonProperty("WrittenQuestionAnswers")]
        public List<WrittenQuestionAnswer> WrittenQuestionAnswers { get; set; }

        [Ignore]
        [JsonProperty("Criteria")]
        public List<AssessmentCriteria> Criteria { get; set; }
        /// <summary>
        /// FeedbackIDs carries both [Ignore] and [JsonIgnore], so it is neither stored nor
        /// serialized and exists only in memory.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public List<int> FeedbackIDs { get; set; }

        [Ignore]
        [JsonProperty("Messages")]
        public List<Feedback> Messages { get; set; }

        [Ignore]
        [JsonProperty("Feedbacks")]
        public List<Feedback> Feedbacks { get; set; }

        [Ignore]
        [JsonIgnore]
        public string Fullname { get; set; }

        [Ignore]
        [JsonIgnore]
        public string DisplayDate { get; set; }

        [Ignore]
        [JsonProperty("AssessorFeedback")]
        public AssessmentFeedback AssessorFeedback { get; set; }

        [Ignore]
        [JsonProperty("LearnerFeedback")]
        public AssessmentFeedback LearnerFeedback { get; set; }

        [Ignore]
        [JsonProperty("EmployerFeedback")]
        public AssessmentFeedback EmployerFeedback { get; set; }

        /// <summary>
        /// SecondaryMethods travels as a list of integer IDs. The matching Method objects and
        /// display string further down are in-memory only, and nothing here keeps them in step with
        /// the IDs. The same holds for the SupportMethods group.
        /// </summary>
        [Ignore]
        [JsonProperty("SecondaryMethods")]
        public List<int> SecondaryMethods { get; set; }

        [Ignore]
        [JsonIgnore]
        public List<Method> SecondaryMethodObjects { get; set; }

        [Ignore]
        [JsonProperty("SupportMethods")]
        public List<int> SupportMethods { get; set; }

        [Ignore]
        [JsonIgnore]
        public List<Method> SupportMethodObjects { get; set; }

        [Ignore]
        [JsonIgnore]
        public string SecondaryMethodsString { get; set; }

        [Ignore]
        [JsonIgnore]
        public string SupportMethodsString { get; set; }

        [Ignore]
        [JsonProperty("DocumentVersions")]
        public List<DocumentVersion> DocumentVersions { get; set; }

        /// <summary>
        /// IsTrashed and DeletedOn are columns in the local table but are excluded from JSON.
        /// </summary>
        [JsonIgnore]
        public bool IsTrashed {
            get; set;
        }
        [JsonIgnore]
        public DateTime DeletedOn { get; set; }

        [JsonProperty("IsOffTheJob")]
        public bool IsOffTheJob { get; set; }

        /// <summary>
        /// Version and SyncOnDate are likewise stored but never serialized. SyncOnDate is nullable,
        /// so an unset value is stored as NULL.
        /// </summary>
        [JsonIgnore]
        public int Version { get; set; }

        [JsonIgnore]
        public DateTime? SyncOnDate { get; set; }
    }
}
