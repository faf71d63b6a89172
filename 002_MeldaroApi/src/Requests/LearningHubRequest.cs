/*
 * Describes a Learning Hub API call with the same shape as the e-portfolio request but its own
 * base URL and header set. The constructor is private, so ForGet and ForPost are the only ways to
 * create one, and both preset the session header.
 */
using Meldaro.Api.Enums;
using Meldaro.Api.Headers;
using Meldaro.Configuration.Enums;
using Meldaro.Configuration.Utils;

namespace Meldaro.Api.Requests
{
    public class LearningHubRequest : IApiRequest
    {
        public string BaseUrl
        {
            // Rebuilt on each read from the selected server's learning-journal base and path.
            get
            {
                var server = ServerUtil.GetServer(ServerSelected);
                return server.LearningJournalBase + server.LearningJournal;
            }
        }

        public string EndpointUrl { get; }
        public SyncMethods Method { get; }
        /// <summary>
        /// Get-only, so headers change only through their setters on this single instance.
        /// </summary>
        public LearningHubHeaders Headers { get; } = new LearningHubHeaders();
        public QueryParams.QueryParams QueryParams { get; } = new QueryParams.QueryParams();
        public ServerType ServerSelected {get;}

        private LearningHubRequest(string endpointUrl, SyncMethods method, ServerType serverType)
        {
            EndpointUrl = endpointUrl;
            Method = method;
            ServerSelected = serverType;
        }
         

        public static LearningHubRequest ForGet(string endpointUrl, string sessionId,ServerType serverType)
        {
            return new LearningHubRequest(endpointUrl, SyncMethods.GET,serverType)
            {
                Headers =
                {
                    SessionId = sessionId,
                }
            };
        }

        /// <summary>
        /// Unlike the e-portfolio POST factory, this sets no device id header.
        /// </summary>
        public static LearningHubRequest ForPost(string endpointUrl, string sessionId, ServerType serverType)
        {
            return new LearningHubRequest(endpointUrl, SyncMethods.POST, serverType)
            {
                Headers =
                {
                    SessionId = sessionId
                }
            };
        }
    }
}
