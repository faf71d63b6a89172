/*
 * Sends API requests in two ways. The callback-based Request overloads check for a network, put
 * the request on a queue shared by all instances, and let ProcessQueue start at most
 * SYNC_THREAD_COUNT of them at once. RunRequest reports each outcome to the success or error
 * callback, frees its slot and starts the next request. The awaitable RequestAsync and
 * RequestBytesAsync calls skip the queue, the network check and the callbacks, and return the
 * response directly. Both paths end in SendHttpRequest, which lets one send run at a time because
 * headers are written onto the shared client defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Meldaro.Api.Client.Interfaces;
using Meldaro.Api.Content;
using Meldaro.Api.Enums;
using Meldaro.Api.Requests;
using Meldaro.Api.Responses;

namespace Meldaro.Api.Services
{
    public class ApiService : IApiService
    {
        /// <summary>
        /// Static, so every ApiService instance shares one queue and one running count. Callers
        /// and request continuations run on different threads, so both are used under its lock.
        /// </summary>
        private static readonly Queue<ApiRequestDataModel> _syncQueue = new Queue<ApiRequestDataModel>();
        /// <summary>
        /// Upper bound on queued requests in flight; with 1, each queued request finishes before
        /// the next one starts.
        /// </summary>
        private const int SYNC_THREAD_COUNT = 1;
        /// <summary>
        /// Counts queued requests taken off the queue whose RunRequest has not yet finished.
        /// </summary>
        private static int _runningRequestCount;
        /// <summary>
        /// Held from setting the shared default headers until the response arrives.
        /// </summary>
        private static readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);

        private readonly IHttpClientWrapper _client;

        public ApiService(IHttpClientWrapper client)
        {
            _client = client;
        }

        /// <summary>
        /// Serializes obj on the caller's thread before queueing, so a serialization failure throws
        /// to the caller and no callback runs.
        /// </summary>
        public void Request<T>(LearningHubRequest request, T obj, Action<JsonResponseObject> successCallback,
            Action<ErrorEventArgs> errorCallback)
        {
            Request(request, request.Headers, new JsonContent<T>(obj), successCallback, errorCallback);
        }
        
        /// <summary>
        /// Queues the request with no body, so a POST goes out with null content.
        /// </summary>
        public void Request(LearningHubRequest request, Action<JsonResponseObject> successCallback, Action<ErrorEventArgs> errorCallback)
        {
            Request(request, request.Headers, null, successCallback, errorCallback);
        }

        public void Request<T>(EportfolioApiRequest request, T obj, Action<JsonResponseObject> successCallback, Action<ErrorEventArgs> errorCallback)
        {
            Request(request, request.Headers, new JsonContent<T>(obj), successCallback, errorCallback);
        }
        
        public void Request(EportfolioApiRequest request, Action<JsonResponseObject> successCallback, Action<ErrorEventArgs> errorCallback)
        {
            Request(request, request.Headers, null, successCallback, errorCallback);
        }

        /// <summary>
        /// Sends the given headers in place of request.Headers.
        /// </summary>
        public void Request(EportfolioApiRequest request, Headers.IApiHeaders headers, Action<JsonResponseObject> successCallback,
            Action<ErrorEventArgs> errorCallback)
        {
            Request(request, headers, null, successCallback, errorCallback);
        }

        public void Request(EportfolioApiRequest request, HttpContent body, Action<JsonResponseObject> successCallback, Action<ErrorEventArgs> errorCallback)
        {
            Request(request, request.Headers, body, successCallback, errorCallback);
        }

        public async Task<JsonResponseObject> RequestAsync(LearningHubRequest request, HttpContent body)
        {
            return await RequestAsync(request, request.Headers, body);
        }

        public async Task<ByteArrayResponseObject> RequestBytesAsync(EportfolioApiRequest request)
        {
            return await RequestBytesAsync(request, request.Headers, null);
        }

        public async Task<ByteArrayResponseObject> RequestBytesAsync(LearningHubRequest request)
        {
            return await RequestBytesAsync(request, request.Headers, null);
        }

        /// <summary>
        /// Fails every waiting request with a 400 "User cancelled request" error callback and
        /// empties the queue. A request RunRequest has already started is not in the queue, so it
        /// still reports its own result. Callbacks run while the queue lock is held.
        /// </summary>
        public void CancelSync()
        {
            lock (_syncQueue)
            {
                while (_syncQueue.Count > 0)
                {
                    _runningRequestCount++;

                    var apiRequest = _syncQueue.Dequeue();
                    var response = new JsonResponseObject
                    {
                        Body = "User cancelled request",
                        Message = "User cancelled request",
                        StatusCode = HttpStatusCode.BadRequest
                    };
                    apiRequest.ErrorCallback?.Invoke(new ErrorEventArgs(response));

                    if (_runningRequestCount > 0)
                    {
                        _runningRequestCount--;
                    }
                }
            }
        }

        /// <summary>
        /// Drops every waiting request without calling any callback; runs after the no-network
        /// error.
        /// </summary>
        private void ClearSyncWithNoResponse()
        {
            lock (_syncQueue)
            {
                while (_syncQueue.Count > 0)
                {
                    _runningRequestCount++;

                    _syncQueue.Dequeue();

                    if (_runningRequestCount > 0)
                    {
                        _runningRequestCount--;
                    }
                }
            }
        }

        /// <summary>
        /// Starts queued requests until the queue is empty or the running count reaches the limit.
        /// RunRequest is async void, so it returns here at its first pending await and the loop
        /// goes on. With a limit of 1, the next pass sees the count at 1 and returns, and the
        /// finishing RunRequest calls back here to start the next item, so three queued requests
        /// run strictly one after another.
        /// </summary>
        private void ProcessQueue()
        {
            while (true)
            {
                ApiRequestDataModel apiRequest;
                lock (_syncQueue)
                {
                    if (_syncQueue.Count == 0 || _runningRequestCount >= SYNC_THREAD_COUNT)
                    {
                        return;
                    }
                    // Taken before starting so the next check already sees the slot as used.
                    _runningRequestCount++;
                    apiRequest = _syncQueue.Dequeue();
                }
                RunRequest(apiRequest);
                // Blocks the current thread for 100 ms after each start, whether that is the
                // caller's thread or the one a finishing RunRequest resumed on.
                System.Threading.Thread.Sleep(100);
            }
        }

        private void Request(IApiRequest request, Headers.IApiHeaders headers, HttpContent body, Action<JsonResponseObject> successCallback,
            Action<ErrorEventArgs> errorCallback)
        {
            // Only the queued path checks connectivity. Without a network the request is never
            // queued, its error callback gets 503 "No network connection", and all other waiting
            // requests are dropped without callbacks.
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                var apiRequest = new ApiRequestDataModel(request, headers, body, successCallback, errorCallback);
                lock (_syncQueue)
                {
                    _syncQueue.Enqueue(apiRequest);
                }
                // Runs on the caller's thread, so if a slot is free the send starts before this
                // returns; otherwise the request waits for the running one to finish.
                ProcessQueue();
            }
            else
            {
                var response = new JsonResponseObject
                {
                    Body = "",
                    StatusCode = HttpStatusCode.ServiceUnavailable,
                    Message = "No network connection"
                };
                errorCallback?.Invoke(new ErrorEventArgs(response));
                ClearSyncWithNoResponse();
            }
        }

        /// <summary>
        /// Builds the URL and headers like the queued path but returns every status as is, with no
        /// success check, and exceptions reach the awaiting caller. The body is read before the
        /// response is disposed.
        /// </summary>
        private async Task<JsonResponseObject> RequestAsync(IApiRequest request, Headers.IApiHeaders headers, HttpContent body)
        {
            var apiRequest = new ApiRequestDataModel(request, headers, body);
            using (var httpResponse = await SendHttpRequest(apiRequest))
            {
                return new JsonResponseObject
                {
                    Body = await httpResponse.Content.ReadAsStringAsync(),
                    Message = httpResponse.ReasonPhrase,
                    StatusCode = httpResponse.StatusCode
                };
            }
        }

        /// <summary>
        /// Same as RequestAsync, but reads the body as bytes.
        /// </summary>
        private async Task<ByteArrayResponseObject> RequestBytesAsync(IApiRequest request, Headers.IApiHeaders headers, HttpContent body)
        {
            var apiRequest = new ApiRequestDataModel(request, headers, body);
            using (var httpResponse = await SendHttpRequest(apiRequest))
            {
                return new ByteArrayResponseObject
                {
                    Body = await httpResponse.Content.ReadAsByteArrayAsync(),
                    Message = httpResponse.ReasonPhrase,
                    StatusCode = httpResponse.StatusCode
                };
            }
        }

        /// <summary>
        /// async void, so ProcessQueue cannot await it and every exception has to be handled here;
        /// the catch turns it into an error callback with status 500.
        /// </summary>
        private async void RunRequest(ApiRequestDataModel apiRequest)
        {
            try
            {
                using (var httpResponseMessage = await SendHttpRequest(apiRequest))
                {
                    // TryGetValues leaves linkValues null when there is no Link header, so
                    // firstHeader is null too.
                    httpResponseMessage.Headers.TryGetValues("Link", out var linkValues);
                    var firstHeader = linkValues?.FirstOrDefault();

                    var linkHeader = LinkHeader.LinksFromHeader(firstHeader);

                    var responseObject = new JsonResponseObject
                    {
                        Body = await httpResponseMessage.Content.ReadAsStringAsync(),
                        StatusCode = httpResponseMessage.StatusCode,
                        Message = httpResponseMessage.ReasonPhrase,
                        Links = linkHeader
                    };
                    // Only 200, 201 and 204 count as success; any other status, other 2xx codes
                    // included, goes to the error callback with its numeric code.
                    if (responseObject.StatusCode == HttpStatusCode.OK ||
                        responseObject.StatusCode == HttpStatusCode.NoContent ||
                        responseObject.StatusCode == HttpStatusCode.Created)
                    {
                        apiRequest.SuccessCallback?.Invoke(responseObject);
                    }
                    else
                    {
                        apiRequest.ErrorCallback?.Invoke(new ErrorEventArgs(responseObject));
                    }

                    // The slot is freed only after the callback returns, so the next queued
                    // request starts after the callback has finished.
                    lock (_syncQueue)
                    {
                        _runningRequestCount--;
                    }
                    ProcessQueue();
                }
            }
            catch (Exception e)
            {
                // Logs the inner exception and one level below it to the console; the caller sees
                // only the outer exception's message through ErrorEventArgs.
                if (e.InnerException != null)
                {
                    var innerEx = e.InnerException;
                    if (innerEx != null)
                    {
                        Console.WriteLine(@"INNER EXCEPTION ERROR MESSAGES AND DATA");
                        Console.WriteLine($"{innerEx.Data}");
                        Console.WriteLine(innerEx.Message ?? "");
                        Console.WriteLine(innerEx.StackTrace ?? "");
                        if (innerEx.InnerException != null)
                        {
                            if (innerEx.InnerException.Message != null)
                                Console.WriteLine(innerEx.InnerException.Message ?? "");

                            if (innerEx.InnerException.Data != null)
                                Console.WriteLine($"{innerEx.InnerException.Data}");
                        }
                    }
                }
                else
                {
                    Console.WriteLine(@"NO INNER EXCEPTION DETECTED!!");
                }

                // A throwing success or error callback also lands here before the slot was freed
                // above, so the slot is freed here and the error callback runs as well, even after
                // a success callback.
                lock (_syncQueue)
                {
                    if (_runningRequestCount > 0)
                    {
                        _runningRequestCount--;
                    }
                }

                apiRequest.ErrorCallback?.Invoke(new ErrorEventArgs(e));

                // Keeps the queue moving after a failure, as the success path does.
                ProcessQueue();
            }
        }

        private async Task<HttpResponseMessage> SendHttpRequest(ApiRequestDataModel requestData)
        {
            // Plain concatenation, e.g. base B, endpoint /items and params page=2 give
            // B/items?page=2; a null QueryParams adds nothing.
            var uri = new Uri(requestData.Request.BaseUrl + requestData.Request.EndpointUrl + requestData.Request.QueryParams?.ToString());
            // Headers live on the client's defaults, so each send replaces the previous send's
            // headers. Awaitable and queued sends run on different threads, so one at a time
            // sets the headers and sends.
            HttpResponseMessage httpResponse;
            await _sendLock.WaitAsync();
            try
            {
                // Clears the previous send's headers before this request's are added, so none
                // carry over.
                _client.DefaultRequestHeaders.Clear();

                if (requestData.Headers.HasHeaders())
                {
                    requestData.Headers.All.ForEach(header => { _client.DefaultRequestHeaders.Add(header.Key, header.Value); });
                }

                switch (requestData.Request.Method)
                {
                    case SyncMethods.POST:
                        // The body is disposed once the POST completes, so a model's content can
                        // be sent only once; a null body is allowed here.
                        using (requestData.Body)
                        {
                            httpResponse = await _client.PostAsync(uri, requestData.Body);
                        }
                        break;
                    case SyncMethods.GET:
                        httpResponse = await _client.GetAsync(uri);
                        break;
                    default:
                        // Any other Method value throws; on the queued path this becomes a 500
                        // error callback.
                        throw new ArgumentOutOfRangeException();
                }
            }
            finally
            {
                // Released in finally so a failed send doesn't leave later sends waiting forever.
                _sendLock.Release();
            }

            return httpResponse;
        }
    }
}
