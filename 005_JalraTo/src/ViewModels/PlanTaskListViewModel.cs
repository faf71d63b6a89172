namespace JalraTo.ViewModels
{
    /// <summary>
    /// Lists the plan's activity and assessment tasks, the step after the plan overview.
    /// </summary>
    public class PlanTaskListViewModel : BaseViewModel
    {
    }
}
