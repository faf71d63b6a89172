/*
 * Maps a task inside a plan template to the SQLite table PlanTemplateTask and to JSON, with
 * PlanTemplateID pointing at its template. There is no primary key attribute, so rows are matched
 * by ID. The link tables keyed by PlanTemplateTaskID depend on that ID being set first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SQLite;
using Newtonsoft.Json;
using Meldaro.Enums;

namespace Meldaro.Models.Database
{
  [Table("PlanTemplateTask")]
  public class PlanTemplateTask
  {
   
    [JsonProperty("ID")]
    public int ID { get; set; }

    [JsonProperty("PlanTemplateID")]
    public int PlanTemplateID { get; set; }
    
    [JsonProperty("EvidenceType")]
    public int EvidenceType { get; set; }

    [JsonProperty("MethodID")]
    public int MethodID { get; set; }

    /// <summary>
    /// Non-nullable here, unlike in PlanTask, so a JSON null throws during deserialization and a
    /// missing value reads as 0.
    /// </summary>
    [JsonProperty("WrittenQuestionFormID")]
    public int WrittenQuestionFormID { get; set; }

    [JsonProperty("AssessmentType")]
    public AssessmentType AssessmentType { get; set; }

    [JsonProperty("Type")]
    public int Type { get; set; }

    [JsonProperty("AssessmentTemplateID")]
    public int AssessmentTemplateID { get; set; }

    [JsonProperty("TemplateLearningAimID")]
    public int TemplateLearningAimID { get; set; }

    [JsonProperty("Description")]
    public string Description { get; set; }

    [JsonProperty("StartOn")]
    [DefaultValue(null)]
    public DateTime? StartOn { get; set; }

    [JsonProperty("DueOn")]
    [DefaultValue(null)]
    public DateTime? DueOn { get; set; }

    [JsonProperty("StartedBy")]
    public int StartedBy { get; set; }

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

    /// <summary>
    /// Unlike in PlanTask, ElementObjects is sent in JSON, though like the other lists here it is
    /// never a column.
    /// </summary>
    [Ignore]
    [JsonProperty("ElementObjects")]
    public List<Element> ElementObjects { get; set; }

    [Ignore]
    [JsonProperty("Criteria")]
    public List<Rule> Criteria { get; set; }

    [Ignore]
    [JsonProperty("TaskAttachments")]
    public List<Evidence> TaskAttachments { get; set; }

    /// <summary>
    /// These display strings are neither stored nor serialized, so they must be refilled after each
    /// load.
    /// </summary>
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
