/*
 * Fetches one user's visits through the shared API service, using the server and session in app
 * state at call time. It reports the parsed list through OnSyncSuccess, or any failure through
 * OnSyncError.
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
    /// Downloads one user's visits.
    /// </summary>
    public class VisitApiService : IVisitApiService
    {
        private readonly IApiService _apiService;
        private readonly IAppStateHolder _appStateHolder;

        private ServerType Server => _appStateHolder.SelectedServer;
        private string SessionID => _appStateHolder.SessionID;

        public event EventHandler<List<Visit>> OnSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncError;

        public VisitApiService(IAppStateHolder appStateHolder, IApiService apiService)
        {
            _appStateHolder = appStateHolder;
            _apiService = apiService;
        }

        /// <summary>
        /// Example: user 42 requests "user/42/Visit".
        /// </summary>
        public void Sync(int userID)
        {
            // The user id is inserted into the path unchecked, so 0 or a negative id is requested
            // as given.
            var request = EportfolioApiRequest.ForGet($"user/{userID}/Visit", SessionID, Server);
            _apiService.Request(request, OnSyncSuccessCallback, OnSyncErrorCallback);
        }

        private void OnSyncSuccessCallback(JsonResponseObject response)
        {
            try
            {
                // An empty body (204) gives null, which the util service skips.
                var visits = response.Deserialize<List<Visit>>();
                OnSyncSuccess?.Invoke(this, visits);
            }
            catch (JsonException ex)
            {
                // Only JsonException is turned into an error event; a JsonException from a success
                // subscriber takes this path too.
                OnSyncError?.Invoke(this, new ErrorEventArgs(ex));
            }
        }

        private void OnSyncErrorCallback(ErrorEventArgs obj)
        {
            // API failures pass through unchanged, with this service as the sender.
            OnSyncError?.Invoke(this, obj);
        }
    }
}
