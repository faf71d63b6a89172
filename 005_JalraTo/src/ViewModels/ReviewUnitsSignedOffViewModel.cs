namespace JalraTo.ViewModels
{
    /// <summary>
    /// Lists the units signed off for the review's learner.
    /// </summary>
    public class ReviewUnitsSignedOffViewModel : BaseViewModel
    {
    }
}
