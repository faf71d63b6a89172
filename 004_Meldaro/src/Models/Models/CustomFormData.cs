/*
 * Ties a list of ControlData records to a FormID, an ObjectID and a PublicationTypeID. All three
 * are plain ints, so a missing JSON key deserializes to 0 rather than null.
 */
using Newtonsoft.Json;
using Meldaro.Models.Database;
using Meldaro.Models.Models.Interfaces;
using System.Collections.Generic;

namespace Meldaro.Models.Models
{
    public class CustomFormData : ICustomFormData
    {
        [JsonProperty("FormID")]
        public int FormID { get; set; }
        [JsonProperty("ObjectID")]
        public int ObjectID { get; set; }
        [JsonProperty("PublicationTypeID")]
        public int PublicationTypeID { get; set; }
        [JsonProperty("ControlData")]
        public List<ControlData> ControlData { get; set; }
    }
}
