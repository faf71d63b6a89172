using System.Threading.Tasks;
using JalraTo.ViewModels;

namespace JalraTo.Services.Interfaces
{
    /// <summary>
    /// Moves between pages by view model: XViewModel is shown by the page JalraTo.Views.XView.
    /// </summary>
    public interface INavigationService
    {
        Task NavigateToAsync<TViewModel>(object sender) where TViewModel : BaseViewModel;

        /// <summary>
        /// The parameter reaches the view model as BaseViewModel.Parameter before its page appears.
        /// </summary>
        Task NavigateToAsync<TViewModel>(object parameter, object sender) where TViewModel : BaseViewModel;

        Task GoBackAsync();

        Task GoBackAsyncTo<TViewModel>() where TViewModel : BaseViewModel;

        Task RemoveBackStackAsync();
    }
}
