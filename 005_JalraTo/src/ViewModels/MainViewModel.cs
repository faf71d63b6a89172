/*
 * Adds nothing to BaseViewModel; its constructor is empty.
 */
using Xamarin.Essentials;

namespace JalraTo.ViewModels
{
    public class MainViewModel : BaseViewModel
    {
        public MainViewModel()
        {
        }
    }
}
