/*
 * Fetches the terminology list through the shared API service with the current server and session.
 * It then raises OnSyncSuccess with the parsed list, or OnSyncError with the failure, including a
 * body that does not parse.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Meldaro.Api.Requests;
using Meldaro.Api.Responses;
using Meldaro.Api.Services;
using Meldaro.Configuration.Enums;
using Meldaro.Models.Database;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Api.Interfaces;

namespace Meldaro.Services.Api
{
    /// <summary>
    /// Downloads the terminology for the current session.
    /// </summary>
    public class TermApiService : ITermApiService
    {
        private readonly IApiService _apiService;
        private readonly IAppStateHolder _appStateHolder;

        /// <summary>
        /// Evaluated per call, so Sync always uses the server and session held in app state at that
        /// moment.
        /// </summary>
        private ServerType Server => _appStateHolder.SelectedServer;
        private string SessionID => _appStateHolder.SessionID;

        public event EventHandler<List<Terminology>> OnSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncError;

        public TermApiService(IAppStateHolder appStateHolder, IApiService apiService)
        {
            _appStateHolder = appStateHolder;
            _apiService = apiService;
        }

        /// <summary>
        /// Each call issues its own request with its own pair of callbacks.
        /// </summary>
        public void Sync()
        {
            var request = EportfolioApiRequest.ForGet("Term", SessionID, Server);
            _apiService.Request(request, OnSyncSuccessCallback, OnSyncErrorCallback);
        }

        private void OnSyncSuccessCallback(JsonResponseObject response)
        {
            try
            {
                // An empty body (204) gives null, which the util service skips.
                var terminologies = response.Deserialize<List<Terminology>>();
                OnSyncSuccess?.Invoke(this, terminologies);
            }
            catch (JsonException ex)
            {
                OnSyncError?.Invoke(this, new ErrorEventArgs(ex));
            }
        }

        /// <summary>
        /// Errors from the API service reach subscribers unchanged, with this service as the
        /// sender.
        /// </summary>
        private void OnSyncErrorCallback(ErrorEventArgs obj)
        {
            OnSyncError?.Invoke(this, obj);
        }
    }
}
