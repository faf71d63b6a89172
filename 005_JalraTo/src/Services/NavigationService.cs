using System;
using System.Linq;
using System.Threading.Tasks;
using JalraTo.Services.Interfaces;
using JalraTo.ViewModels;
using Xamarin.Forms;

namespace JalraTo.Services
{
    /// <summary>
    /// Pushes and pops pages on the main navigation page. The page for XViewModel is the class
    /// JalraTo.Views.XView; a page that makes its own view model keeps it.
    /// </summary>
    public class NavigationService : INavigationService
    {
        private static INavigation Navigation => Application.Current.MainPage.Navigation;

        public Task NavigateToAsync<TViewModel>(object sender) where TViewModel : BaseViewModel
        {
            return NavigateToAsync<TViewModel>(null, sender);
        }

        public async Task NavigateToAsync<TViewModel>(object parameter, object sender) where TViewModel : BaseViewModel
        {
            var page = (Page)Activator.CreateInstance(GetPageType(typeof(TViewModel)));

            // Pages that build their view model in XAML or in their constructor keep it.
            if (!(page.BindingContext is TViewModel viewModel))
            {
                viewModel = (TViewModel)Activator.CreateInstance(typeof(TViewModel));
                page.BindingContext = viewModel;
            }
            viewModel.Parameter = parameter;

            await Navigation.PushAsync(page);
        }

        public async Task GoBackAsync()
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Pops back to the nearest page of the view model's type. The pages in between are
        /// removed without disappearing; PoppingViews is the caller's to set, and the list that
        /// appears at the end clears it.
        /// </summary>
        public async Task GoBackAsyncTo<TViewModel>() where TViewModel : BaseViewModel
        {
            var pageType = GetPageType(typeof(TViewModel));
            var stack = Navigation.NavigationStack.ToList();
            var target = stack.LastOrDefault(p => p.GetType() == pageType);
            if (target == null)
            {
                return;
            }

            foreach (var page in stack.Skip(stack.IndexOf(target) + 1).Take(stack.Count - stack.IndexOf(target) - 2))
            {
                Navigation.RemovePage(page);
            }
            if (Navigation.NavigationStack.Last() != target)
            {
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Leaves only the current page on the stack.
        /// </summary>
        public Task RemoveBackStackAsync()
        {
            var stack = Navigation.NavigationStack.ToList();
            foreach (var page in stack.Take(stack.Count - 1))
            {
                Navigation.RemovePage(page);
            }
            return Task.CompletedTask;
        }

        private static Type GetPageType(Type viewModelType)
        {
            var pageName = viewModelType.FullName.Replace(".ViewModels.", ".Views.").Replace("ViewModel", "View");
            return viewModelType.Assembly.GetType(pageName) ?? throw new InvalidOperationException($"No page {pageName} for {viewModelType.Name}");
        }
    }
}
