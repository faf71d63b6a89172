/*
 * Returns two ID mapping lists, one for field data and one for field items, with each entry
 * pairing a MobileID with a ServerID.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Meldaro.Models.Models
{
    public class CustomFormDataResponse
    {
        [JsonProperty("FieldData")]
        public List<FieldDataResponse> FieldData { get; set; }
        [JsonProperty("FieldItems")]
        public List<FieldItemResponse> FieldItems { get; set; }
    }
}
