/*
 * Declares an empty view model whose only member is a do-nothing constructor.
 */
namespace JalraTo.ViewModels
{
    public class ReviewTemplateListViewModel
    {
		public ReviewTemplateListViewModel()
		{
		}
    }
}
