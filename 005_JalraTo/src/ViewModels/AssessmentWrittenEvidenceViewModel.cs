namespace JalraTo.ViewModels
{
    /// <summary>
    /// The assessment's written evidence, edited as rich text; its page is AssessmentWrittenEvidenceView.
    /// </summary>
    public class AssessmentWrittenEvidenceViewModel : BaseViewModel
    {
    }
}
