/*
 * Holds the JSON reply for a review upload: the review's MobileID paired with its ServerID, plus
 * per-item results for messages, custom form data and the visit. It matches PlanUploadResponse
 * except that it has no Tasks list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Meldaro.Models.Models
{
    public class ReviewUploadResponse
    {
        [JsonProperty("Messages")]
        public List<FeedbackResponse> Messages { get; set; }

        [JsonProperty("CustomForm")]
        public CustomFormDataResponse CustomForm { get; set; }

        [JsonProperty("Visit")]
        public VisitResponse Visit { get; set; }

        [JsonProperty("MobileID")]
        public int MobileID { get; set; }

        [JsonProperty("ServerID")]
        public int ServerID { get; set; }
    }
}
