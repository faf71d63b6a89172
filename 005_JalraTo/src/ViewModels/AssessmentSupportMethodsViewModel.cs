namespace JalraTo.ViewModels
{
    /// <summary>
    /// Lets the assessor choose the draft assessment's support methods; sends "RefreshAssessmentUI"
    /// when they change.
    /// </summary>
    public class AssessmentSupportMethodsViewModel : BaseViewModel
    {
    }
}
