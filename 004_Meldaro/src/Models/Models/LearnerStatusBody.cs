/*
 * Wraps a single integer ID behind ILearnerStatusBody.
 */
using Meldaro.Models.Models.Interfaces;

namespace Meldaro.Models.Models
{
    public class LearnerStatusBody : ILearnerStatusBody
    {
        public int ID { get; set; }
    }
}
