namespace JalraTo.ViewModels
{
    /// <summary>
    /// Lets the user choose existing evidence to link to an assessment, a criterion or a plan task;
    /// sends the chosen evidence to the screen that opened it.
    /// </summary>
    public class AssessmentSelectEvidenceViewModel : BaseViewModel
    {
    }
}
