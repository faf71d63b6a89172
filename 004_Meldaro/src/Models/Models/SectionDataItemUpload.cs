/*
 * Upload shape for one form section: its ID, its name and its field items. The items are held as
 * IFieldDataItemUpload, so Newtonsoft writes each one using the properties of its runtime type.
 */
using Newtonsoft.Json;
using Meldaro.Models.Models.Interfaces;
using System.Collections.Generic;


namespace Meldaro.Models.Models
{
    public class SectionDataItemUpload : ISectionDataItemUpload
    {
        [JsonProperty("ID")]
        public int ID { get; set; }

        [JsonProperty("FieldDataItems")]
        public List<IFieldDataItemUpload> FieldDataItems { get; set; }

        [JsonProperty("SectionName")]
        public string SectionName { get; set; }
    }
}
