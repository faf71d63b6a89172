/*
 * Describes one e-portfolio API call: the target server, endpoint path, HTTP verb, headers and
 * query parameters. The static factories preset the headers each kind of call needs and are the
 * usual way to create one. ApiService then reads BaseUrl, EndpointUrl, QueryParams and Method to
 * build the URL and send it.
 */
using System.Net.Http;
using Meldaro.Api.Enums;
using Meldaro.Api.Headers;
using Meldaro.Configuration.Enums;
using Meldaro.Configuration.Utils;

namespace Meldaro.Api.Requests
{
    public class EportfolioApiRequest : IApiRequest
    {
        public string BaseUrl
        {
            // Looked up again on each read, so it follows whatever ServerUtil returns for
            // ServerSelected at send time, with the mobile path appended to the server's base.
            get
            {
                var server = ServerUtil.GetServer(ServerSelected);

                return  server.BaseUrl + server.Mobile;
            }
        }

        public string EndpointUrl { get; }
        public SyncMethods Method { get; }
        /// <summary>
        /// Settable, so a caller can swap in a whole header set; the factories instead fill the
        /// instance already held here.
        /// </summary>
        public EportfolioApiHeader Headers { get; set; } = new EportfolioApiHeader();
        public QueryParams.QueryParams QueryParams { get; } = new QueryParams.QueryParams();
        public ServerType ServerSelected {get;}

        public EportfolioApiRequest(string endpointUrl, SyncMethods method,ServerType serverType)
        {
            EndpointUrl = endpointUrl;
            Method = method;
            ServerSelected = serverType;
        }

        public EportfolioApiRequest(string endpointUrl, SyncMethods method, HttpContent content, ServerType serverType)
        {
            EndpointUrl = endpointUrl;
            Method = method;
            ServerSelected = serverType;
        }

        public static EportfolioApiRequest ForGet(string endpointUrl, string SessionId,ServerType serverType)
        {
            // The nested initializer sets properties on the existing Headers instance rather than
            // assigning a new one; a null or empty session id leaves the header out.
            return new EportfolioApiRequest(endpointUrl, SyncMethods.GET,serverType)
            {
                Headers = { SessionId = SessionId}
            };
        }

        public static EportfolioApiRequest ForPost(string endpointUrl, string SessionId, ServerType serverType)
        {
            return new EportfolioApiRequest(endpointUrl, SyncMethods.POST, serverType)
            {
                Headers =
                {
                    DeviceId = "1",
                    SessionId = SessionId
                }
            };
        }

        public static EportfolioApiRequest ForPostWithBody(string endpointUrl, string SessionId, HttpContent content, ServerType serverType)
        {
             return new EportfolioApiRequest(endpointUrl, SyncMethods.POST, content, serverType)
            {
                Headers =
                {
                    DeviceId = "1",
                    SessionId = SessionId
                }
                
            };
        }

      
         public static EportfolioApiRequest ForPostSupport(string endpointUrl, string SessionId,HttpContent content,  ServerType serverType)
         {
           return new EportfolioApiRequest(endpointUrl, SyncMethods.POST, content, serverType)
            {
                Headers =
                {
                    DeviceId = "1",
                    SessionId = SessionId,
                }
            };
        }
    }
}
