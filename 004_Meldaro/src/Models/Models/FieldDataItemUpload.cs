/*
 * Field entry of a custom form upload. It holds the Data string, a list of DataItemUpload options
 * and optional ColumnDataItems, each of which is a ColumnDataItemUpload with its own RowPosition.
 */
using Newtonsoft.Json;
using Meldaro.Enums;
using Meldaro.Models.Models.Interfaces;
using System.Collections.Generic;

namespace Meldaro.Models.Models
{
    public class FieldDataItemUpload : IFieldDataItemUpload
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
        /// Annotated nullable, so a field without column entries may carry null here. Newtonsoft
        /// writes that as JSON null under default settings.
        /// </summary>
        [JsonProperty("ColumnDataItems")]
        public List<ColumnDataItemUpload>? ColumnDataItems { get; set; }
        [JsonProperty("ControlTypeID")]
        public ControlType ControlTypeID { get; set; }
    }
}
