/*
 * Turns any object into a request body by serializing it with Newtonsoft.Json into UTF-8 text
 * labelled as JSON.
 */
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Meldaro.Api.Constants;

namespace Meldaro.Api.Content
{
    public class JsonContent<T> : StringContent
    {
        public JsonContent(T body) : base(JsonConvert.SerializeObject(body), Encoding.UTF8, Constants.Constants.APPLICATION_JSON)
        {

        }
    }
}
