/*
 * Carries a text response body with status, reason phrase and parsed Link header, and can
 * deserialize the body as JSON.
 */
using System.Net;
using Newtonsoft.Json;
using Meldaro.Api.Services;

namespace Meldaro.Api.Responses
{
    public class JsonResponseObject
    {
        public string Body { get; set; }
        public string Message { get; set; }
        public HttpStatusCode StatusCode { get; set; }
        /// <summary>
        /// Only the queued path fills this; the awaitable path leaves it null.
        /// </summary>
        public LinkHeader Links { get; set; }

        public T Deserialize<T>()
        {
            return JsonConvert.DeserializeObject<T>(Body);
        }
    }
}
