using System;
using System.Net.Http;
using System.Threading.Tasks;
using Meldaro.Api.Requests;
using Meldaro.Api.Responses;

namespace Meldaro.Api.Services
{
    /// <summary>
    /// Interface for API calls.
    /// </summary>
    public interface IApiService
    {
        /// <summary>
        /// Performs an API call.
        /// </summary>
        /// <param name="request">The built API request object.</param>
        /// <param name="obj">The object we will pass to Json.Serialize() so it get converted to Json.</param>
        /// <param name="successCallback">A callback to be run on successful response.</param>
        /// <param name="errorCallback">A callback to be run on failed response.</param>
        /// <typeparam name="T">The object to be passed and converted</typeparam>
        void Request<T>(LearningHubRequest request, T obj, Action<JsonResponseObject> successCallback,
            Action<ErrorEventArgs> errorCallback);

        /// <summary>
        /// Performs an API call.
        /// </summary>
        /// <param name="request">The built API request object.</param>        
        /// <param name="successCallback">A callback to be run on successful response.</param>
        /// <param name="errorCallback">A callback to be run on failed response.</param>
        void Request(LearningHubRequest request, Action<JsonResponseObject> successCallback,
            Action<ErrorEventArgs> errorCallback);

        /// <summary>
        /// Performs an API call.
        /// </summary>
        /// <param name="request">The built API request object.</param>
        /// <param name="obj">The object we will pass to Json.Serialize() so it get converted to Json.</param>
        /// <param name="successCallback">A callback to be run on successful response.</param>
        /// <param name="errorCallback">A callback to be run on failed response.</param>
        /// <typeparam name="T">The object to be passed and converted</typeparam>
        void Request<T>(EportfolioApiRequest request, T obj, Action<JsonResponseObject> successCallback,
            Action<ErrorEventArgs> errorCallback);

        /// <summary>
        /// Performs an API call.
        /// </summary>
        /// <param name="request">The built API request object.</param>        
        /// <param name="successCallback">A callback to be run on successful response.</param>
        /// <param name="errorCallback">A callback to be run on failed response.</param>
        void Request(EportfolioApiRequest request, Action<JsonResponseObject> successCallback,
            Action<ErrorEventArgs> errorCallback);


        /// <summary>
        /// Unlike the generic overload, the body is sent as already-built HttpContent, so the
        /// caller picks the content type and no JSON serialization of an object takes place here.
        /// </summary>
        void Request(EportfolioApiRequest request, HttpContent body, Action<JsonResponseObject> successCallback,
            Action<ErrorEventArgs> errorCallback);


        /// <summary>
        /// Performs an asynchronous API call
        /// </summary>
        /// <param name="request">The built API request object.</param>
        /// <returns>A string of content returned from the request</returns>
        Task<JsonResponseObject> RequestAsync(LearningHubRequest request, HttpContent? body);

        /// <summary>
        /// Performs an asynchronous API call
        /// </summary>
        /// <param name="request">The built API request object.</param>
        /// <returns>A Byte Array of content returned from the request</returns>
        Task<ByteArrayResponseObject> RequestBytesAsync(EportfolioApiRequest request);

        /// <summary>
        /// Gives the LearningHubRequest counterpart of the byte download; the response is returned
        /// as a ByteArrayResponseObject rather than as JSON, so non-JSON payloads such as files can
        /// be read without parsing.
        /// </summary>
        Task<ByteArrayResponseObject> RequestBytesAsync(LearningHubRequest request);

        /// <summary>
        /// Cancel any ongoing call
        /// </summary>
        void CancelSync();
    }
}
