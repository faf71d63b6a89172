namespace JalraTo.ViewModels
{
    /// <summary>
    /// The assessor's visits, opened from Settings.
    /// </summary>
    public class VisitsViewModel : BaseViewModel
    {
    }
}
