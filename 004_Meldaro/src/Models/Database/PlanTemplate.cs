/*
 * Maps a plan template and three link tables to SQLite and to JSON. PlanTemplate has no primary
 * key attribute, so sqlite-net neither assigns a key on insert nor can update or delete a template
 * by object. Rows are told apart only by ID. The link classes refer to a template by that ID, so
 * it must be set before any link row is written.
 */
using System.Collections.Generic;
using Meldaro.Enums;
using Meldaro.Models.Models;
using SQLite;
using Newtonsoft.Json;

namespace Meldaro.Models.Database
{
	[Table("PlanTemplate")]
	public class PlanTemplate
	{

    [JsonProperty("ID")]
    public int ID { get; set; }

	  [JsonProperty("ModeID")]
		public PlanMode ModeID { get; set; }

		[JsonProperty("Type")]
		public PlanTemplateType Type { get; set; }

		[JsonProperty("TemplateOrganisationID")]
		public int TemplateOrganisationID { get; set; }

		[JsonProperty("UserID")]
		public int UserID { get; set; }

		[JsonProperty("Mode")]
		public int Mode { get; set; }

		[JsonProperty("Name")]
		public string Name { get; set; }

		[JsonProperty("Title")]
		public string Title { get; set; }

		[JsonProperty("PlannedComments")]
		public string PlannedComments { get; set; }

		[JsonProperty("Message")]
		public string Message { get; set; }

		[Ignore, JsonProperty("Tasks")]
		public List<int> Tasks { get; set; }

    [Ignore]
		[JsonProperty("PlanTasks")]
		public List<PlanTemplateTask> PlanTasks { get; set; }

		[Ignore]
		[JsonProperty("Forms")]
		public List<int> Forms { get; set; }

		[Ignore]
		[JsonProperty("FormData")]
		public List<CustomFormData> FormData { get; set; }

		[JsonProperty("AssessorFeedback"), Ignore]
		public Feedback AssessorFeedback { get; set; }
    
		[JsonProperty("LearnerFeedback"), Ignore]
		public Feedback LearnerFeedback { get; set; }
    
		/// <summary>
		/// LearnerID and AssessorID travel in JSON but are not columns, so a template read back
		/// from SQLite has both at 0.
		/// </summary>
		[Ignore, JsonProperty("LearnerID")]
		public int LearnerID { get; set; }

    [Ignore, JsonProperty("AssessorID")]
		public int AssessorID { get; set; }
		
    [Ignore, JsonProperty("Attachments")]
    public List<Evidence> Attachments { get; set; }

    [Ignore, JsonProperty("Messages")]
    public List<int> Messages { get; set; }

    /// <summary>
    /// Memory-only: neither stored nor serialized, so these stay null after any load until code
    /// fills them.
    /// </summary>
    [Ignore,JsonIgnore]
    public List<PlanTemplateTaskUnit> PlanTaskUnits { get; set; }

    [Ignore,JsonIgnore]
    public List<Feedback> Feedbacks { get; set; }
    
    [Ignore,JsonIgnore]
    public Visit Visit { get; set; }
    
    [Ignore,JsonIgnore]
    public string TaskCount { get; set; }

  }

  /// <summary>
  /// A template can have any number of rows here, and identical pairs are not rejected.
  /// </summary>
  [Table("PlanTemplateEvidence")]
	public class PlanTemplateEvidence
	{
		[JsonProperty("PlanTemplateID")]
		public int PlanTemplateID { get; set; }
    [JsonProperty("EvidenceMobileID")]
    public int EvidenceMobileID { get; set; }

	}

  [Table("PlanTemplateForm")]
  public class PlanTemplateForm
  {
	  [JsonProperty("PlanTemplateID")]
	  public int PlanTemplateID { get; set; } 
	  [JsonProperty("CustomFormID")]
    public int CustomFormID { get; set; } 
  }

	[Table("PlanTemplateFormData")]
	public class PlanTemplateFormData
	{
		[JsonProperty("PlanTemplateID")]
		public int PlanTemplateID { get; set; }
		[JsonProperty("FormDataMobileID")]
		public int FormDataMobileID { get; set; } 
	}


}
