/*
 * Serializes as a single EvidenceID field, so it names one evidence item by ID for
 * IReviewUploadAttachment rather than embedding the item.
 */
using Newtonsoft.Json;
using Meldaro.Models.Models.Interfaces;

namespace Meldaro.Models.Models
{
    public class ReviewUploadAttachment : IReviewUploadAttachment
    {
        [JsonProperty("EvidenceID")]
        public int EvidenceID { get; set; }
    }
}
