/*
 * Holds a user ID, a RangeStart and RangeEnd pair and a WithReviewTypes flag for IReviewRange.
 * Nothing here checks that the start comes before the end.
 */
using Meldaro.Models.Models.Interfaces;

namespace Meldaro.Models.Models
{
    public class ReviewRange : IReviewRange
    {
        public int UserID { get; set; }
        public int RangeStart { get; set; }
        public int RangeEnd { get; set; }
        public bool WithReviewTypes { get; set; }
    }
}
