/*
 * Holds an error's numeric code, message text and raw Body, which Deserialize parses on demand.
 */
using Newtonsoft.Json;

namespace Meldaro.Models.Models
{
    public class ErrorMessageBody
    {
        public string Body { get; set; }
        public int Code { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Parses Body afresh with Newtonsoft on every call. A null Body throws
        /// ArgumentNullException, and malformed JSON throws a Newtonsoft exception.
        /// </summary>
        public T Deserialize<T>()
        {
            return JsonConvert.DeserializeObject<T>(Body);
        }
    }
}
