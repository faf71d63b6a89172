/*
 * Groups one Feedback and a list of Evidence with a ReviewMobileId, as a plain container with no
 * logic.
 */
using Meldaro.Models.Database;
using System.Collections.Generic;

namespace Meldaro.Models.Models
{
    public class ReviewFeedbackEvidence
    {
        public int ReviewMobileId { get; set; }
        public Feedback Feedback { get; set; }
        public List<Evidence> Evidence { get; set; }
    }
}
