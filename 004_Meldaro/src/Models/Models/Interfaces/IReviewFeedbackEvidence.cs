using Meldaro.Models.Database;

using System.Collections.Generic;

namespace Meldaro.Models.Models.Interfaces
{
    public interface IReviewFeedbackEvidence
    {
        /// <summary>
        /// Since this is for a local DB query on the review feedback evidence table.
        /// We use review mobile ID as the reference column.
        /// </summary>
        int ReviewMobileId { get; set; }
        Feedback Feedback { get; set; }
        List<Evidence> Evidence { get; set; }
    }
}
