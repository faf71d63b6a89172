/*
 * Wraps one HttpClient behind IHttpClientWrapper so callers can send GET and POST requests and
 * edit its default headers through an interface. The proxy is read once from the provider at
 * construction and stays fixed for the client's lifetime.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Meldaro.Api.Client.Interfaces;
using Meldaro.Api.Proxy;

namespace Meldaro.Api.Client
{
    public class HttpClientWrapper : IHttpClientWrapper
    {
        private readonly HttpClient _realClient;

        public HttpRequestHeaders DefaultRequestHeaders => _realClient.DefaultRequestHeaders;

        public HttpClientWrapper(IProxyInfoProvider proxyProvider)
        {
            HttpClientHandler handler = new HttpClientHandler();
            handler.Proxy = proxyProvider.GetProxySettings();
            // Passing false means disposing the HttpClient would not also dispose this handler.
            _realClient = new HttpClient(handler, false);
        }

        public Task<HttpResponseMessage> GetAsync(Uri uri)
        {
            return _realClient.GetAsync(uri);
        }

        public Task<HttpResponseMessage> PostAsync(Uri uri, HttpContent content)
        {
            return _realClient.PostAsync(uri, content);
        }
    }
}
