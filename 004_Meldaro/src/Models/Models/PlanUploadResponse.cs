/*
 * Holds the JSON reply for a plan upload. It pairs the plan's MobileID with a ServerID and carries
 * per-item results for messages, custom form data, the visit and each task.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Meldaro.Models.Models
{
    public class PlanUploadResponse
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

        [JsonProperty("Tasks")]
        public List<PlanTaskResponse> Tasks { get; set; }
    }
}
