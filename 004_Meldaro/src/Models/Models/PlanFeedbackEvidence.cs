/*
 * Groups one Feedback with an Evidence list, annotated as possibly null, under a plan's
 * PlanMobileId.
 */
using Meldaro.Models.Database;
using System.Collections.Generic;

namespace Meldaro.Models.Models
{
    public class PlanFeedbackEvidence
    {
        public int PlanMobileId { get; set; }

        public Feedback Feedback { get; set; }

        public List<Evidence>? Evidence { get; set; }
    }
}
