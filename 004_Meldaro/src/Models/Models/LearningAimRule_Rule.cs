/*
 * Three strings, Progress, Ref and Text, exposed through ILearningAimRule_Rule. Progress is stored
 * as text, not a number.
 */
using Meldaro.Models.Models.Interfaces;

namespace Meldaro.Models.Models
{
    public class LearningAimRule_Rule : ILearningAimRule_Rule
    {
        public string Progress { get; set; }
        public string Ref { get; set; }
        public string Text { get; set; }
    }
}
