/*
 * Holds two independent boolean flags, PassedToLearner and PassedToEmployer, both false after the
 * empty constructor.
 */
namespace Meldaro.Models.Models
{
    public class AssessmentPage
    {
        public AssessmentPage()
        {
        }

        public bool PassedToLearner { get; set; }

        public bool PassedToEmployer { get; set; }
    }
}
