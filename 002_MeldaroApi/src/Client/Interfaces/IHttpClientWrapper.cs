/*
 * Declares the part of HttpClient that ApiService uses: shared default headers plus GET and POST
 * sends.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;


namespace Meldaro.Api.Client.Interfaces
{
    public interface IHttpClientWrapper
    {
        HttpRequestHeaders DefaultRequestHeaders { get; }
        Task<HttpResponseMessage> GetAsync(Uri uri);

        Task<HttpResponseMessage> PostAsync(Uri uri, HttpContent content);
    }
}
