using Meldaro.Api.Enums;
using Meldaro.Api.QueryParams;

namespace Meldaro.Api.Requests
{
    /// <summary>
    /// An interface that defines the minimum data required for an API request.
    /// </summary>
    public interface IApiRequest
    {
        /// <summary>
        /// The API base URL.
        /// </summary>
        string BaseUrl { get; }

        /// <summary>
        /// The endpoint path to come after the base URL.
        /// </summary>
        string EndpointUrl { get; }

        /// <summary>
        /// The method to be used for the request (get, put, post, delete)
        /// </summary>
        SyncMethods Method { get; }

        /// <summary>
        /// All the Query Parameters for the request.
        /// </summary>
        QueryParams.QueryParams QueryParams { get; }
    }
}
