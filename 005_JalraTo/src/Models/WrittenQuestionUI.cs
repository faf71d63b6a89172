namespace JalraTo.Models
{
    /// <summary>
    /// A written question of an assessment with its answer and the criterion it covers.
    /// </summary>
    public class WrittenQuestionUI
    {
        public int Order { get; set; }

        public int WrittenQuestionMobileID { get; set; }

        public int WrittenQuestionID { get; set; }

        public int RuleID { get; set; }

        public string Question { get; set; }

        public string Answer { get; set; }

        public string RuleName { get; set; }
    }
}
