/*
 * Exposes the single evidence ID that a review upload attachment refers to.
 */
namespace Meldaro.Models.Models.Interfaces
{
    public interface IReviewUploadAttachment
    {
        int EvidenceID { get; set; }
    }
}
