namespace JalraTo.ViewModels
{
    /// <summary>
    /// Lets the user choose existing evidence to link to a review or a review form control; sends the
    /// chosen evidence to the screen that opened it.
    /// </summary>
    public class ReviewSelectEvidenceViewModel : BaseViewModel
    {
    }
}
