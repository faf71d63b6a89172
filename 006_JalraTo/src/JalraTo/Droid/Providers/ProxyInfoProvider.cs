using System.Net;
using Java.Lang;
using Meldaro.Api.Proxy;

namespace JalraTo.Droid.Providers
{
    /// <summary>
    /// The proxy set in the device's network settings, if any.
    /// </summary>
    public class ProxyInfoProvider : IProxyInfoProvider
    {
        public WebProxy? GetProxySettings()
        {
            var host = JavaSystem.GetProperty("http.proxyHost");
            if (string.IsNullOrEmpty(host))
            {
                return null;
            }

            var port = JavaSystem.GetProperty("http.proxyPort");
            return new WebProxy(host, int.TryParse(port, out var number) ? number : 80);
        }
    }
}
