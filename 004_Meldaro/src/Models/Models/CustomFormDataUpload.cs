/*
 * Root of a custom form upload, carrying a FormName and a list of SectionDataItemUpload entries.
 * The ID is a plain int, so a missing key deserializes to 0.
 */
using Newtonsoft.Json;
using Meldaro.Models.Models.Interfaces;
using System.Collections.Generic;

namespace Meldaro.Models.Models
{
    public class CustomFormDataUpload : ICustomFormDataUpload
    {
        [JsonProperty("ID")]
        public int ID { get; set; }

        [JsonProperty("SectionDataItems")]
        public List<SectionDataItemUpload> SectionDataItems { get; set; }
        [JsonProperty("FormName")]
        public string FormName { get; set; }
    }
}
