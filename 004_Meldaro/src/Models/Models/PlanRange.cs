/*
 * Carries RangeStart and RangeEnd for a UserID. Unlike PlanTaskRange, it has no JSON attributes or
 * default.
 */
using Meldaro.Models.Models.Interfaces;

namespace Meldaro.Models.Models
{
    public class PlanRange : IPlanRange
    {
        public int UserID { get; set; }

        public int RangeStart { get; set; }

        public int RangeEnd { get; set; }
    }
}
