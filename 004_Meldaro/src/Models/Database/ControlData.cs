/*
 * Stores one control value: the Data text, the owning control by both local MobileID and server
 * ID, the form instance through FormDataMobileID, and a RowPosition. DataItems and Attachments are
 * JSON-only; their stored forms are ControlDataItem and ControlDataEvidence rows pointing back
 * through ControlDataMobileID.
 */
using Newtonsoft.Json;
using SQLite;
using System.Collections.Generic;

namespace Meldaro.Models.Database
{
    [Table("ControlData")]
    public class ControlData
    {
        [JsonProperty("MobileID"), PrimaryKey, AutoIncrement]
        public int MobileID { get; set; }

        /// <summary>
        /// ID is nullable, so a row can be saved with no server ID while MobileID still identifies
        /// it locally.
        /// </summary>
        [JsonProperty("ID")]
        public int? ID { get; set; }

        [JsonProperty("Data")]
        public string Data { get; set; }

        [JsonProperty("ControlMobileID")]
        public int ControlMobileID { get; set; }

        [JsonProperty("ControlID")]
        public int ControlID { get; set; } 

        [JsonProperty("RowPosition")]
        public int RowPosition { get; set; }

        [JsonProperty("FormDataMobileID")]
        public int FormDataMobileID { get; set; }

        /// <summary>
        /// Ignore keeps these lists out of the table; sqlite-net neither writes nor fills them.
        /// </summary>
        [Ignore, JsonProperty("DataItems")]
        public List<ControlDataItem> DataItems { get; set; }

        [Ignore, JsonProperty("Attachments")]
        public List<Evidence> Attachments { get; set; }

        [JsonProperty("IsAvailableToAllReviewTypes")]
        public bool IsAvailableToAllReviewTypes { get; set; }
    }
}
