namespace Meldaro.Models.Models
{
    /// <summary>
    /// Who may start an assessment by a method, and the feedback it takes.
    /// </summary>
    public class MethodStartSettings
    {
        public bool StartedByAssessor { get; set; }

        public bool StartedByLearner { get; set; }

        public bool StartedByEmployer { get; set; }

        public bool HolisticFeedback { get; set; }

        public bool FeedbackCriteriaBased { get; set; }
    }
}
