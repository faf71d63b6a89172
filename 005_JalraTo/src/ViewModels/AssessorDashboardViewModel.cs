namespace JalraTo.ViewModels
{
    /// <summary>
    /// The assessor's own dashboard, the first tab of the learner dashboard.
    /// </summary>
    public class AssessorDashboardViewModel : BaseViewModel
    {
    }
}
