namespace JalraTo.ViewModels
{
    /// <summary>
    /// Lets the user choose existing evidence to link to a plan or a plan form control; sends the
    /// chosen evidence to the screen that opened it.
    /// </summary>
    public class PlanSelectEvidenceViewModel : BaseViewModel
    {
    }
}
