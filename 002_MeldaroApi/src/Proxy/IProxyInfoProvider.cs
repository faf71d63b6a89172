using System.Net;

namespace Meldaro.Api.Proxy
{
    /// <summary>
    /// An interface providing access to proxy settings.
    /// </summary>
    public interface IProxyInfoProvider
    {
        /// <summary>
        /// Get and manage proxy settings
        /// </summary>
        WebProxy? GetProxySettings();
    }
}
