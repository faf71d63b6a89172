/*
 * A flattened view of a review: the Review object alongside its MobileID, nullable creation,
 * scheduling and start times, learner name and location. All of these are set from outside, and
 * nothing here derives one of them from the Review.
 */
using Meldaro.Models.Database;
using System;

namespace Meldaro.Models.Models
{
    public class ReviewUI
    {
        public int MobileID { get; set; }
        public Review Review { get; set; }
        public DateTime? CreatedOn { get; set; }
        public DateTime? ScheduledFor { get; set; }
        public DateTime? StartedOn { get; set; }
        public string LearnerName { get; set; }
        public string Location { get; set; }
    }
}
