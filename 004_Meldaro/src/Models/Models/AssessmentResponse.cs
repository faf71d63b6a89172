/*
 * Extends ResponseServer with a Feedback list that is read from and written to the JSON key
 * Messages, not Feedback.
 */
using Newtonsoft.Json;
using Meldaro.Models.Database;
using System.Collections.Generic;

namespace Meldaro.Models.Models
{
    public class AssessmentResponse : ResponseServer
    {
        [JsonProperty("Messages")]
        public List<Feedback> Feedback { get; set; }
    }
}
