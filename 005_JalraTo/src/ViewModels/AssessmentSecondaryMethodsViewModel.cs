namespace JalraTo.ViewModels
{
    /// <summary>
    /// Lets the assessor choose the draft assessment's secondary methods; sends "RefreshAssessmentUI"
    /// when they change.
    /// </summary>
    public class AssessmentSecondaryMethodsViewModel : BaseViewModel
    {
    }
}
