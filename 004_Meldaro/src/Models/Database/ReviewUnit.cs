/*
 * Row type for the ReviewUnit table, with each property mapped to a JSON key of the same name.
 */
using Newtonsoft.Json;
using SQLite;

namespace Meldaro.Models.Database
{
    [Table("ReviewUnit")]
    public class ReviewUnit
    {
        /// <summary>
        /// SQLite assigns this local key on insert; ID is a separate value carried in JSON.
        /// </summary>
        [JsonProperty("MobileID")]
        [PrimaryKey]
        [AutoIncrement]
        public int MobileID { get; set; }
        [JsonProperty("ID")] public int ID { get; set; }
        [JsonProperty("ReviewMobileID")] public int ReviewMobileID { get; set; }
        [JsonProperty("UnitID")] public string UnitID { get; set; }
        [JsonProperty("Comment")] public string Comment { get; set; }
        [JsonProperty("Progress")] public string Progress { get; set; }
        [JsonProperty("Grade")] public string Grade { get; set; }
        [JsonProperty("PreviousProgress")] public string PreviousProgress { get; set; }
        [JsonProperty("PreviousGrade")] public string PreviousGrade { get; set; }
        /// <summary>
        /// Nullable, so a missing JSON value or a NULL column stays null rather than false.
        /// </summary>
        [JsonProperty("IsBTEC")] public bool? IsBTEC { get; set; }
    }
}
