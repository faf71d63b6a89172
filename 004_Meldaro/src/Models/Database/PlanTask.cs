/*
 * Describes one task both as a row of the local SQLite table PlanTask and as the JSON object
 * exchanged for it. Each property's attributes decide whether it is a column, a JSON field, both,
 * or held in memory only. The key, MobileID, is assigned by SQLite on insert. The link tables
 * keyed by PlanTaskMobileID can only point at a task once that insert has filled the key in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SQLite;
using Newtonsoft.Json;
using Meldaro.Enums;

namespace Meldaro.Models.Database
{
  [Table("PlanTask")]
  public class PlanTask
  {
    /// <summary>
    /// Stays 0 on a new object until the insert returns. ID is a separate stored column that keeps
    /// whatever value it is given.
    /// </summary>
    [PrimaryKey, AutoIncrement]
	  [JsonProperty("MobileID")]
		public int MobileID{ get; set; }
    
	  [JsonProperty("ID")]
    public int ID { get; set; }
    
	  [JsonProperty("PlanMobileID")]
	  public int PlanMobileID { get; set; }

    [JsonProperty("EvidenceType")]
    public EvidenceType EvidenceType { get; set; }

		[JsonProperty("MethodID")]
		public int MethodID { get; set; }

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

    [JsonProperty("StartOn")]
    [DefaultValue(null)]
    public DateTime? StartOn { get; set; }

    [JsonProperty("DueOn")]
    [DefaultValue(null)]
    public DateTime? DueOn { get; set; }

    [JsonProperty("StartedBy")]
    public PlanTaskStartBy StartedBy { get; set; }

    /// <summary>
    /// Lists marked Ignore are not columns, so a reload from SQLite leaves them null. Their
    /// contents have to be written to, and read back from, separate rows.
    /// </summary>
    [Ignore]
		[JsonProperty("Units")]
		public List<string> Units { get; set; }

    [Ignore]
    [JsonProperty("UnitObjects")]
    public List<Unit> UnitObjects { get; set; }

    [JsonProperty("UnitOutcomes")]
    public string UnitOutcomes { get; set; }

    [Ignore]
    [JsonProperty("Elements")]
    public List<int> Elements { get; set; }

    [Ignore, JsonIgnore]
    public List<Element> ElementObjects { get; set; }

    [Ignore]
    [JsonProperty("Criteria")]
    public List<Rule> Criteria { get; set; }

    [Ignore]
    [JsonProperty("TaskAttachments")]
    public List<Evidence> TaskAttachments { get; set; }

    [Ignore, JsonIgnore]
    public string TypeString { get; set; }
    
    [Ignore, JsonIgnore]
    public string StartedByString { get; set; }

    [Ignore, JsonIgnore]
    public string MethodString { get; set; }

    [Ignore, JsonIgnore]
    public string DateString { get; set; }

  }
}
