namespace JalraTo.ViewModels
{
    /// <summary>
    /// Syncs the learners chosen on the learner list (AppStateHolder.SelectedUsers); its page is
    /// AssessorLearnersSyncView.
    /// </summary>
    public class AssessorLearnersSyncViewModel : BaseViewModel
    {
    }
}
