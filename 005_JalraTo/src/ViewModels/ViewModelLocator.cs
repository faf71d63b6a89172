using Ninject;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// Resolves services from the app's container.
    /// </summary>
    public static class ViewModelLocator
    {
        public static T Resolve<T>()
        {
            return App.Container.Get<T>();
        }
    }
}
