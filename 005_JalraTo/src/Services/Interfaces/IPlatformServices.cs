namespace JalraTo.Services.Interfaces
{
    /// <summary>
    /// Platform services that each platform registers with the DependencyService; no shared code
    /// calls them yet.
    /// </summary>
    public interface IStatusBarService
    {
    }

    public interface IDeviceOrientationService
    {
    }

    public interface IThumbnailService
    {
    }

    public interface IWebViewService
    {
    }

    public interface IBioMetricService
    {
    }
}
