/*
 * Pairs a review with flags marking it as changed and read-only.
 */
using Meldaro.Models.Database;

namespace Meldaro.Models.Models.Interfaces
{
    public interface IReviewDraft
    {
        Review Review { get; set; }
        bool Dirty { get; set; }
        bool ReadOnly { get; set; }
    }
}
