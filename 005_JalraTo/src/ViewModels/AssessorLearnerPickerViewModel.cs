namespace JalraTo.ViewModels
{
    /// <summary>
    /// Lets the assessor pick one of their learners (for a new assessment, plan or review, or to move
    /// evidence); sends "LearnerPicker_Selected" with the learner, or "LearnerPicker_Cancelled".
    /// </summary>
    public class AssessorLearnerPickerViewModel : BaseViewModel
    {
    }
}
