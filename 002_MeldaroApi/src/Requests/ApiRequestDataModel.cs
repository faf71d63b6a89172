/*
 * Bundles one request, its headers, an optional body and optional result callbacks into the unit
 * that ApiService queues and hands to SendHttpRequest.
 */
using System;
using System.Net.Http;
using Meldaro.Api.Headers;
using Meldaro.Api.Responses;

namespace Meldaro.Api.Requests
{
    internal class ApiRequestDataModel
    {
        public HttpContent Body { get; }
        public Action<ErrorEventArgs> ErrorCallback { get; }
        public IApiHeaders Headers { get; }
        public IApiRequest Request { get; }
        public Action<JsonResponseObject> SuccessCallback { get; }


        /// <summary>
        /// Used by the awaitable paths, which return results directly and leave both callbacks
        /// null.
        /// </summary>
        public ApiRequestDataModel(IApiRequest request, IApiHeaders headers, HttpContent body)
        {
            Body = body;
            Request = request;
            Headers = headers;
        }

        /// <summary>
        /// Used by the queued path; RunRequest later calls one of these callbacks with the outcome.
        /// </summary>
        public ApiRequestDataModel(IApiRequest request, IApiHeaders headers, HttpContent body, Action<JsonResponseObject> successCallback,
            Action<ErrorEventArgs> errorCallback) : this(request, headers, body)
        {
            SuccessCallback = successCallback;
            ErrorCallback = errorCallback;
        }
    }
}
