/*
 * View model whose appearing and disappearing hooks do nothing; it adds no state to BaseViewModel.
 */
namespace JalraTo.ViewModels
{
    public class ActivityViewModel : BaseViewModel
    {
        public ActivityViewModel()
        {
        }

        public void OnAppearing()
        {

        }


        public void OnDisappearing()
        {

        }
    }
}
