namespace JalraTo.ViewModels
{
    /// <summary>
    /// The sync settings screen opened from Settings; sends "UpdateAssessmentCountsMessage" so the
    /// dashboard counts again.
    /// </summary>
    public class SyncViewModel : BaseViewModel
    {
    }
}
