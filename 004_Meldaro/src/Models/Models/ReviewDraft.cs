/*
 * Wraps a Review with Dirty and ReadOnly flags for IReviewDraft. The class only holds data and
 * sets neither flag itself.
 */
using Meldaro.Models.Database;
using Meldaro.Models.Models.Interfaces;

namespace Meldaro.Models.Models
{
    public class ReviewDraft : IReviewDraft
    {
        public Review Review { get; set; }
        public bool Dirty { get; set; }
        public bool ReadOnly { get; set; }
    }
}
