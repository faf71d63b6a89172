/*
 * Entry placed in FieldDataItemUpload.ColumnDataItems. It carries its own Data string, a list of
 * DataItemUpload entries, a ControlType and a RowPosition.
 */
using Newtonsoft.Json;
using Meldaro.Enums;
using Meldaro.Models.Models.Interfaces;
using System.Collections.Generic;

namespace Meldaro.Models.Models
{
    public class ColumnDataItemUpload : IColumnDataItemUpload
    {
        [JsonProperty("ID")]
        public int? ID { get; set; }
        [JsonProperty("MobileDataID")]
        public int MobileDataID { get; set; }
        [JsonProperty("DataID")]
        public int? DataID { get; set; }
        [JsonProperty("DataItems")]
        public List<DataItemUpload> DataItems { get; set; }
        [JsonProperty("Data")]
        public string Data { get; set; }
        /// <summary>
        /// RowPosition takes the place of the ColumnDataItems list in FieldDataItemUpload, so
        /// column entries nest no further. The other keys match.
        /// </summary>
        [JsonProperty("RowPosition")]
        public int RowPosition { get; set; }
        [JsonProperty("ControlTypeID")]
        public ControlType ControlTypeID { get; set; }
    }
}
