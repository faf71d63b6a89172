using Newtonsoft.Json;
using Meldaro.Enums;
using Meldaro.Models.Models;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Meldaro.Models.Database
{
    /// <summary>
    /// An assessment plan. MobileID is local, and ID stays null until the server assigns one, so a
    /// null ID means a plan that has only ever existed locally.
    /// </summary>
    [Table("Plan")]
    public class Plan
    {
        [JsonProperty("MobileID")]
        [PrimaryKey]
        [AutoIncrement]
        public int MobileID { get; set; }

        [JsonProperty("ID")]
        public int? ID { get; set; }

        [JsonProperty("ModeID")]
        public PlanMode ModeID { get; set; }

        [JsonProperty("Title")]
        public string Title { get; set; }

        [JsonProperty("Issues")]
        public string Issues { get; set; }

        /// <summary>
        /// The JSON name "AssessmentPlanOn" is mapped to PlanOn, so the two names must stay
        /// matched.
        /// </summary>
        [JsonProperty("AssessmentPlanOn")]
        [DefaultValue(null)]
        public DateTime? PlanOn { get; set; } = null;

        [JsonProperty("NextAssessmentPlanOn")]
        [DefaultValue(null)]
        public DateTime? NextAssessmentPlanOn { get; set; } = null;

        /// <summary>
        /// Feedback objects are sent in JSON but not stored as columns; locally they are linked
        /// through PlanFeedback.
        /// </summary>
        [JsonProperty("AssessorFeedback")]
        [Ignore]
        public Feedback AssessorFeedback { get; set; }

        [JsonProperty("LearnerFeedback")]
        [Ignore]
        public Feedback LearnerFeedback { get; set; }

        [JsonProperty("LearnerID")]
        public int LearnerID { get; set; }

        [JsonProperty("AssessorID")]
        public int AssessorID { get; set; }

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
        public DateTime? LearnerSignedOn { get; set; } = null;

        [JsonProperty("AssessorSignedOn")]
        [DefaultValue(null)]
        public DateTime? AssessorSignedOn { get; set; } = null;

        [JsonProperty("Status")]
        public PlanStatus Status { get; set; }

        /// <summary>
        /// Flag to set visits as individual, group or external
        /// </summary>
        [JsonProperty("VisitType")]
        public VisitType VisitType { get; set; }

        /// <summary>
        /// Deprecated - Use VisitMobileID Instead
        /// </summary>
        [JsonProperty("VisitID")]
        public int VisitID { get; set; }

        /// <summary>
        /// Preferably the VisitID that the plan is assigned to
        /// </summary>
        [JsonProperty("VisitMobileID")]
        public int VisitMobileID { get; set; }

        [JsonProperty("OutcomeID")]
        public int? OutcomeID { get; set; }

        [JsonProperty("TemplateID")]
        public int? TemplateID { get; set; }

        [JsonProperty("LearnerStatusID")]
        public int LearnerStatusID { get; set; }

        /// <summary>
        /// SyncReady is stored and sent. NotNull with a default of false means plans are not ready
        /// to sync until this is set.
        /// </summary>
        [JsonProperty("SyncReady")]
        [NotNull]
        [DefaultValue(false)]
        public bool SyncReady { get; set; }

        [JsonProperty("AssessmentType")]
        public AssessmentType AssessmentType { get; set; }

        /// <summary>
        /// Criteria, Attachments, Forms, CustomFormData, Messages and Tasks travel only in JSON.
        /// Locally they are held in the Plan link tables keyed by MobileID.
        /// </summary>
        [Ignore]
        [JsonProperty("Criteria")]
        public List<AssessmentCriteria> Criteria { get; set; }

        [Ignore]
        [JsonProperty("Attachments")]
        public List<Evidence> Attachments { get; set; }

        [Ignore]
        [JsonProperty("Forms")]
        public List<int> Forms { get; set; }

        /// <summary>
        /// Unlinking dependencies from library is preferred and will prevent the library being altered by application errors
        /// </summary>
        [Ignore]
        [JsonProperty("CustomFormData")]
        public List<CustomFormData> CustomFormData { get; set; }
        
        [Ignore]
        [JsonProperty("Messages")]
        public List<int> Messages { get; set; }

        [Ignore]
        [JsonProperty("Tasks")]
        public List<int> Tasks { get; set; }

        /// <summary>
        /// PlanTasks, PlanTaskUnits, Feedbacks and Visit are loaded objects for local use only;
        /// they are neither stored nor sent.
        /// </summary>
        [JsonIgnore]
        [Ignore]
        public List<PlanTask> PlanTasks { get; set; }

        /// <summary>
        /// IsTrashed and DeletedOn are stored locally but never sent. DeletedOn is not nullable, so
        /// a plan that is not trashed holds DateTime.MinValue.
        /// </summary>
        [JsonIgnore]
        public bool IsTrashed { get; set; }

        [JsonIgnore]
        public DateTime DeletedOn { get; set; }

        [Ignore]
        [JsonIgnore]
        public List<PlanTaskUnits> PlanTaskUnits { get; set; } 

        [Ignore]
        [JsonIgnore]
        public List<Feedback> Feedbacks { get; set; }
        
        [Ignore]
        [JsonIgnore]
        public Visit Visit { get; set; }
            
        /// <summary>
        /// When accessed from SPManager, this will return '1' if there are tasks associated
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string TaskCount { get; set; }

        /// <summary>
        /// Supports letting the plan know if the visit card was clicked on in place of the main plan
        /// </summary>
        [JsonIgnore]
        public NextPlanVisitType NextVisitType { get; set; }

        /// <summary>
        /// Version property - used to determine whether this needs to be updated in the app
        /// </summary>
        [JsonIgnore]
        public int Version { get; set; }

        /// <summary>
        /// Sync On Date property - if In Progress, we check if device date is on or after this date to sync
        /// </summary>
        [JsonIgnore]
        public DateTime? SyncOnDate { get; set; } = null;

        /// <summary>
        /// HasVisit property - used to determine wther plan has Visit associated with it
        /// </summary>
        [JsonIgnore]
        [Ignore]
        public bool HasVisit { get; set; }
    }
}
