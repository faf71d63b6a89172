/*
 * Supplies the template for each learner list item.
 */
using Xamarin.Forms;

namespace JalraTo.ViewTemplateSelectors
{
  public class LearnerViewCellSelector : DataTemplateSelector
  {
    public DataTemplate BasicItemTemplate { get; set; }
    public DataTemplate ItemWithPropertiesTemplate { get; set; }

    /// <summary>
    /// Returns BasicItemTemplate for every item and container.
    /// </summary>
    protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
    {
      return BasicItemTemplate;
    }
  }
}
