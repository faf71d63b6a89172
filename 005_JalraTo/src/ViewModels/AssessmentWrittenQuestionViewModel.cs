namespace JalraTo.ViewModels
{
    /// <summary>
    /// One written question of the assessment (its parameter is the question's ID) and the answer to it.
    /// </summary>
    public class AssessmentWrittenQuestionViewModel : BaseViewModel
    {
    }
}
