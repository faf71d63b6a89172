/*
 * Combines a LearningAim and a Standard database record with a progress string and an integer
 * Count.
 */
using Meldaro.Models.Database;

namespace Meldaro.Models.Models
{
    public class LearningAimStandard
    {
        public LearningAim LearningAim { get; set; }

        public Standard Standard { get; set; }
        public string LearningAimProgressString { get; set; }
        public int Count { get; set; }
    }
}
