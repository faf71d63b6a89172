namespace JalraTo.ViewModels
{
    /// <summary>
    /// The assessor's tasks, opened from Settings.
    /// </summary>
    public class TaskViewModel : BaseViewModel
    {
    }
}
