// Stand-in for Plugin.CurrentActivity (not served): keeps the application it is given.
using Android.App;

namespace Plugin.CurrentActivity
{
    /// <summary>
    /// Gives the app one shared object that stores the Application passed to Init; unlike the
    /// plug-in, it registers no lifecycle callbacks and tracks no current activity.
    /// </summary>
    public interface ICurrentActivity
    {
        Application Application { get; }

        void Init(Application application);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
    }

    internal class CurrentActivityImplementation : ICurrentActivity
    {
        public Application Application { get; private set; }

        public void Init(Application application)
        {
            Application = application;
        }
    }
}
