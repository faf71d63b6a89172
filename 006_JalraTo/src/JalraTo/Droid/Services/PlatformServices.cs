using JalraTo.Services.Interfaces;

namespace JalraTo.Droid.Services
{
    /// <summary>
    /// Android's side of the platform services registered with the DependencyService; no shared
    /// code calls them yet.
    /// </summary>
    public class DeviceOrientationService : IDeviceOrientationService
    {
    }

    public class ThumbnailService : IThumbnailService
    {
    }

    public class WebViewService : IWebViewService
    {
    }

    public class BioMetricService : IBioMetricService
    {
    }
}
