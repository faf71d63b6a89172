/*
 * Pairs a ReviewUnit with a Unit for IUnitReviewUnit; nothing here checks that the two match.
 */
using Meldaro.Models.Database;
using Meldaro.Models.Models.Interfaces;

namespace Meldaro.Models.Models
{
    public class UnitReviewUnit : IUnitReviewUnit
    {
        public ReviewUnit ReviewUnit { get; set; }
        public Unit Unit { get; set; }
    }
}
