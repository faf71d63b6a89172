/*
 * Wraps a Plan with Dirty and ReadOnly flags, the same shape AssessmentDraft uses around an
 * Assessment.
 */
using Meldaro.Models.Database;
using Meldaro.Models.Models.Interfaces;

namespace Meldaro.Models.Models
{
    public class PlanDraft : IPlanDraft
    {
        public Plan Plan { get; set; }
        public bool Dirty { get; set; }
        public bool ReadOnly { get; set; }
    }
}
