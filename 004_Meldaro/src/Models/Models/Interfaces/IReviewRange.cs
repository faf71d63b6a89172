/*
 * Holds a user ID, a numeric start and end range, and a review-types inclusion flag.
 */
namespace Meldaro.Models.Models.Interfaces
{
    public interface IReviewRange
    {
        int UserID { get; set; }
        int RangeStart { get; set; }
        int RangeEnd { get; set; }

        bool WithReviewTypes { get; set; }
    }
}
