namespace JalraTo.ViewModels
{
    /// <summary>
    /// Lists the plan templates a new plan can start from; sends "PlanTemplatePicker_Selected" with
    /// the template, or "PlanTemplatePicker_Cancelled".
    /// </summary>
    public class PlanTemplateListViewModel : BaseViewModel
    {
    }
}
