/*
 * Carries a raw byte response body with its status code and reason phrase.
 */
using System.Net;

namespace Meldaro.Api.Responses
{
    public class ByteArrayResponseObject
    {
        public byte[] Body { get; set; }
        public string Message { get; set; }
        public HttpStatusCode StatusCode { get; set; }
    }
}
