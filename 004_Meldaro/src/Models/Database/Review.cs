/*
 * Maps a review and its satellite tables to SQLite and JSON. Review is keyed by an autoincrement
 * MobileID. ReviewCompletedAssessment, ReviewCompletedUnit, ReviewEvidence, ReviewFeedback,
 * ReviewForm and ReviewFormData each point back to it through ReviewMobileID, so a review must be
 * inserted before rows referring to it can be built. Lists marked Ignore ride in JSON only and
 * have to be rebuilt from separate rows after a load. A few columns, such as IsTrashed and
 * Version, are stored locally but never serialized. ReviewTemplate and ReviewType are standalone
 * rows with their own autoincrement keys.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Meldaro.Enums;
using Meldaro.Models.Models;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;

namespace Meldaro.Models.Database
{
  [Table("Review")]
  public class Review
  {
    /// <summary>
    /// 0 on a new review until SQLite assigns it on insert. ID is a separate column, stored and
    /// serialized, that keeps whatever value it is given.
    /// </summary>
    [PrimaryKey, AutoIncrement]
    [JsonProperty("MobileID")]
    public int MobileID { get; set; }

    [JsonProperty("ID")]
    public int ID { get; set; }

    [JsonProperty("Status")]
    public ReviewStatus Status { get; set; }

    /// <summary>
    /// Each timestamp is nullable, so an unset one is stored as NULL and serialized as null rather
    /// than as DateTime.MinValue.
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

    [JsonProperty("VisitID")]
    public int VisitID { get; set; }

    /// <summary>
    /// Stored beside VisitID as a separate column; nothing here derives one value from the other.
    /// </summary>
    [JsonProperty("VisitMobileID")]
    public int VisitMobileID { get; set; }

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

    [JsonProperty("SyncReady")]
    public bool SyncReady { get; set; }

    [JsonProperty("LearnerStatusID")]
    public int LearnerStatusID { get; set; }
    
    /// <summary>
    /// IsTrashed and DeletedOn are columns, but JsonIgnore keeps them out of every serialized
    /// review, so they exist only in the local table.
    /// </summary>
    [JsonIgnore]
    public bool IsTrashed { get; set; }
    
    [JsonIgnore]
    public DateTime? DeletedOn { get; set; }

    [JsonProperty("Started")]
    public bool Started { get; set; }

    [Ignore]
    [JsonProperty("Attachments")]
    public List<Evidence> Attachments { get; set; }

    /// <summary>
    /// Typed as the link class ReviewFeedback. In JSON each is therefore an object holding
    /// ReviewMobileID and FeedbackMobileID, not feedback text, and none of the three is a column.
    /// </summary>
    [Ignore]
    [JsonProperty("AssessorFeedback")]
    public ReviewFeedback AssessorFeedback { get; set; }
    
    [Ignore]
    [JsonProperty("LearnerFeedback")]
    public ReviewFeedback LearnerFeedback { get; set; }
    
    [Ignore]
    [JsonProperty("EmployerFeedback")]
    public ReviewFeedback EmployerFeedback { get; set; }

    /// <summary>
    /// Memory-only list of full Feedback objects, neither stored nor serialized.
    /// </summary>
    [Ignore,JsonIgnore]
    public List<Feedback> Feedbacks { get; set; }

    [Ignore]
    [JsonProperty("Messages")]
    public List<int> Messages { get; set; }
    
    [Ignore]
    [JsonProperty("ReviewUnits")]
    public List<ReviewUnit> ReviewUnits { get; set; }
    
    [Ignore]
    [JsonProperty("CompletedAssessments")]
    public List<ReviewCompletedAssessment> CompletedAssessments { get; set; }

    [Ignore]
    [JsonProperty("ReviewCompletedUnits")]
    public List<ReviewCompletedUnit> ReviewCompletedUnits { get; set; }

    [Ignore]
    [JsonProperty("Forms")]
    public List<int> Forms { get; set; }
    
    [Ignore]
    [JsonProperty("FormData")]
    public List<CustomFormData> FormData { get; set; }

    /// <summary>
    /// Memory-only; null after any load until code attaches the visit.
    /// </summary>
    [Ignore,JsonIgnore]
    public Visit Visit { get; set; }
    
    [JsonProperty("ReviewTypeID")]
    public int ReviewTypeID { get; set; }

    [JsonProperty("ReviewTypeDescription")]
    public string ReviewTypeDescription { get; set; }
    
    /// <summary>
    /// Version and SyncOnDate are stored but never serialized. ReviewTemplate.Version is different:
    /// it has no JsonIgnore and so is sent.
    /// </summary>
    [JsonIgnore]
    public int Version { get; set; }

    [JsonIgnore]
    public DateTime? SyncOnDate{ get; set; }
    
  }

  [Table("ReviewCompletedAssessment")]
  public class ReviewCompletedAssessment
  {
    [JsonProperty("ReviewMobileID")]
    public int ReviewMobileID { get; set; }
    
    [JsonProperty("Ref")]
    public string Ref { get; set; }
    
    [JsonProperty("Title")]
    public string Title { get; set; }
  }

  [Table("ReviewCompletedUnit")]
  public class ReviewCompletedUnit
  {
    [JsonProperty("ReviewMobileID")]
    public int ReviewMobileID { get; set; }

    [JsonProperty("CompletedUnitID")]
    public string CompletedUnitID { get; set; }

    /// <summary>
    /// Filled only in memory; the stored link is the text key CompletedUnitID.
    /// </summary>
    [JsonIgnore]
    [Ignore]
    public Unit Unit { get; set; }
  }
  
  /// <summary>
  /// With no JsonProperty names, JSON uses the property names as written. With no key column,
  /// duplicate pairs can be stored.
  /// </summary>
  [Table("ReviewEvidence")]
  public class ReviewEvidence
  {
    /// <summary>
    /// DefaultValue(0) equals int's own default, and Newtonsoft only consults it when
    /// DefaultValueHandling is set to skip or populate defaults.
    /// </summary>
    [DefaultValue(0)]
    public int ReviewMobileID { get; set; }
    
    [DefaultValue(0)]
    public int EvidenceMobileID { get; set; }
  }

  [Table("ReviewFeedback")]
  public class ReviewFeedback
  {
    [DefaultValue(0)]
    public int ReviewMobileID { get; set; }
    
    [DefaultValue(0)]
    public int FeedbackMobileID { get; set; }
  }

  [Table("ReviewForm")]
  public class ReviewForm
  {
    [DefaultValue(0)]
    public int ReviewMobileID { get; set; }
    
    [DefaultValue(0)]
    public int CustomFormID { get; set; }
  }

  [Table("ReviewFormData")]
  public class ReviewFormData
  {
    [DefaultValue(0)]
    public int ReviewMobileID { get; set; }
    
    [DefaultValue(0)]
    public int FormDataMobileID { get; set; }
  }

  [Table("ReviewTemplate")]
  public class ReviewTemplate
  {
    [JsonProperty("MobileID")]
    [PrimaryKey, AutoIncrement]
    public int MobileID { get; set; } //ID field used by Sqlite.NET, AutoIncremented

    [JsonProperty("ID")]
    public int ID { get; set; } //ID of the accompanying template data, this enables template details to be synced

    public int Version { get; set; }

    [JsonProperty("TemplateOrganisationID")]
    public int TemplateOrganisationID { get; set; }

    [JsonProperty("UserID")]
    public int UserID { get; set; }
    
    [JsonProperty("IsHTML")]
    public int IsHTML { get; set; }
    
    [JsonProperty("Evidence")]
    public string Evidence { get; set; }
    
    [JsonProperty("ReviewTitle")]
    public string ReviewTitle { get; set; }
    
    /// <summary>
    /// Non-nullable, so a JSON null throws during deserialization and an absent value leaves
    /// DateTime.MinValue.
    /// </summary>
    [JsonProperty("CreatedOn")]
    public DateTime CreatedOn { get; set; }
    
    [JsonProperty("Task")]
    public string Task { get; set; }
    
    [JsonProperty("EvidenceType")]
    public int EvidenceType { get; set; }
    
    [JsonProperty("Feedback")]
    public string Feedback { get; set; }
  }

  [Table("ReviewType")]
  public class ReviewType
  {
    [JsonProperty("MobileID")]
    [PrimaryKey, AutoIncrement]
    public int MobileID { get; set; } //ID field used by Sqlite.NET, AutoIncremented
    [JsonProperty("ID")]
    public int ID { get; set; }
    [JsonProperty("OrganisationID")]
    public int OrganisationID { get; set; }
    [JsonProperty("Description")]
    public string Description { get; set; }
    /// <summary>
    /// These are three independent flags; nothing here stops several types in one organisation all
    /// being IsDefault.
    /// </summary>
    [JsonProperty("IsDefault")]
    public bool IsDefault { get; set; }
    [JsonProperty("IsArchived")]
    public bool IsArchived { get; set; }
    [JsonProperty("InUse")]
    public bool InUse { get; set; }
  }

}
