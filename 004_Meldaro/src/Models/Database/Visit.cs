/*
 * Row type for the Visit table, describing a visit's learner, assessor, employer, organisation,
 * time span, type, location and reminder flag.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using Meldaro.Enums;

namespace Meldaro.Models.Database
{
    [Table("Visit")]
    public class Visit
    {
        [JsonProperty("MobileID")]
        [PrimaryKey]
        [AutoIncrement]
        public int MobileID { get; set; }
        [JsonProperty("ID")] public int ID { get; set; }
        [JsonProperty("LearnerID")] public int LearnerID { get; set; }
        [JsonProperty("AssessorID")] public int AssessorID { get; set; }
        [JsonProperty("EmployerID")] public int EmployerID { get; set; }
        /// <summary>
        /// Nullable, so a visit may lack either end of its span, and SQLite stores NULL for it.
        /// </summary>
        [JsonProperty("DateFrom")] public DateTime? DateFrom { get; set; }
        [JsonProperty("DateTo")] public DateTime? DateTo { get; set; }
        /// <summary>
        /// Enum property that sqlite-net stores as its integer value.
        /// </summary>
        [JsonProperty("VisitTypeID")] public VisitType VisitTypeID { get; set; }
        [JsonProperty("Location")] public string Location { get; set; }
        [JsonProperty("SMSReminder")] public bool SMSReminder { get; set; }
        [JsonProperty("OrganisationID")] public int OrganisationID { get; set; }
        /// <summary>
        /// Neither stored nor serialized, so it is false on every loaded or parsed Visit until code
        /// sets it.
        /// </summary>
        [JsonIgnore] [Ignore] public bool IsEditable { get; set; }
    }
}
