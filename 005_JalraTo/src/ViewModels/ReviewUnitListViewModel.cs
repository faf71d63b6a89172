namespace JalraTo.ViewModels
{
    /// <summary>
    /// Lists the learner's units to review one at a time, the step after the review overview.
    /// </summary>
    public class ReviewUnitListViewModel : BaseViewModel
    {
    }
}
