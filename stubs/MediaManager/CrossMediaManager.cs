// Stand-in for Plugin.MediaManager (not served): the app only initialises it.
namespace MediaManager
{
    public interface IMediaManager
    {
        bool IsInitialized { get; }

        void Init();
    }

    public static class CrossMediaManager
    {
        public static IMediaManager Current { get; } = new MediaManagerImplementation();
    }

    internal class MediaManagerImplementation : IMediaManager
    {
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// This stub only sets the flag, while the real plugin also sets up its player here.
        /// </summary>
        public void Init()
        {
            IsInitialized = true;
        }
    }
}
