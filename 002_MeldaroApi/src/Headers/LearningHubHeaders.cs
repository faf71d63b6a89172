/*
 * Holds the session and filename headers for Learning Hub requests; names are public constants and
 * empty values drop the header.
 */
namespace Meldaro.Api.Headers
{
    public class LearningHubHeaders : BaseApiHeader, IApiHeaders
    {
        public const string HeaderSessionId = "X-SessionId";
        public const string HeaderFileName = "X-Filename";

        public string SessionId
        {
            set => Add(HeaderSessionId, value);
        }

        public string FileName
        {
            set => Add(HeaderFileName, value);
        }
    }
}
