namespace JalraTo.ViewModels
{
    /// <summary>
    /// Lists the assessment templates a new assessment can start from; sends
    /// "AssessmentTemplatePicker_Selected" with the template, or "AssessmentTemplatePicker_Cancelled".
    /// </summary>
    public class AssessmentTemplateListViewModel : BaseViewModel
    {
    }
}
