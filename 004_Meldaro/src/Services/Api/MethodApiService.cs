/*
 * Downloads the method list for the current session and passes it on as an event. Sync sends a GET
 * built from the server and session ID read from app state at call time, so a refreshed session is
 * picked up. A parsed list raises OnSyncSuccess, while request errors and JSON errors both raise
 * OnSyncError.
 */
using System;
using System.Collections.Generic;
using Meldaro.Api.Enums;
using Meldaro.Api.Responses;
using Meldaro.Api.Requests;
using Meldaro.Api.Services;
using Meldaro.Configuration.Enums;
using Meldaro.Models.Database;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Api.Interfaces;
using Newtonsoft.Json;

namespace Meldaro.Services.Api
{
    public class MethodApiService : IMethodApiService
    {
        private readonly IApiService _apiService;
        private readonly IAppStateHolder _appStateHolder;

        private ServerType Server => _appStateHolder.SelectedServer;
        private string SessionID => _appStateHolder.SessionID;
        public event EventHandler<List<Method>> OnSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncError;

        public MethodApiService(IAppStateHolder appStateHolder, IApiService apiService)
        {
            _appStateHolder = appStateHolder;
            _apiService = apiService;
        }

        public void Sync()
        {
            var request = EportfolioApiRequest.ForGet("Method", SessionID, Server);
            _apiService.Request(request, OnSyncSuccessCallback, OnSyncErrorCallback);
        }

        private void OnSyncSuccessCallback(JsonResponseObject response)
        {
            // Only JsonException is turned into OnSyncError. Any other exception from Deserialize
            // or from a subscriber leaves this callback.
            try
            {
                var methods = response.Deserialize<List<Method>>();
                OnSyncSuccess?.Invoke(this, methods);
            }
            catch (JsonException jsonException)
            {
                OnSyncError?.Invoke(this, new ErrorEventArgs(jsonException));
            }
        }

        private void OnSyncErrorCallback(ErrorEventArgs obj)
        {
            OnSyncError?.Invoke(this, obj);
        }
    }
}
