using Xamarin.CommunityToolkit.Helpers;

namespace Xamarin.CommunityToolkit.Initializer
{
    /// <summary>
    /// Exposes the class with API which allows to initialize the library.
    /// </summary>
    /// <example>
    /// <code>Xamarin.CommunityToolkit.Initializer.XCTInitCaller init = new Xamarin.CommunityToolkit.Initializer.XCTInitCaller();</code>
    /// <code>CallInit();</code>
    /// </example>
    internal sealed class XCTInitCaller
    {
        /// <summary>
        /// Calls to the init method examplse.
        /// </summary>
        public void CallInit() 
        {
            // XCT.Init forces the toolkit assembly to load so its XAML types resolve; calling it
            // before any toolkit control is created avoids missing-type errors at runtime.
            XCT.Init();
        }
    }
}
