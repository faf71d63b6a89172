// Stand-in for Xamarin.CommunityToolkit (not served): the members the app calls.
namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Keeps the toolkit's assembly referenced, as the generated initialiser expects.
        /// </summary>
        public static void Init()
        {
            IsInitialized = true;
        }
    }
}
