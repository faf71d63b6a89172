/*
 * Pairs a ReviewUnit record with a Unit record in one object.
 */
using Meldaro.Models.Database;

namespace Meldaro.Models.Models.Interfaces
{
    public interface IUnitReviewUnit
    {
        ReviewUnit ReviewUnit { get; set; }
        Unit Unit { get; set; }
    }
}
