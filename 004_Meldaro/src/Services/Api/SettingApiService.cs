/*
 * Downloads the server's settings with a GET to Setting, using the session and server current in
 * the app state holder, and reports the result through OnSyncSuccess or OnSyncError. Sync starts
 * the request. The success callback deserializes the list, keeps it in _settings and raises the
 * event with it. A JsonException, or an error from the transport, goes to OnSyncError.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Meldaro.Api.Requests;
using Meldaro.Api.Responses;
using Meldaro.Api.Services;
using Meldaro.Configuration.Enums;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Models.Database;
using Meldaro.Services.Api.Interfaces;

namespace Meldaro.Services.Api
{
    public class SettingApiService : ISettingApiService
    {
        private readonly IApiService _apiService;
        private readonly IAppStateHolder _appStateHolder;

        private ServerType Server => _appStateHolder.SelectedServer;
        private string SessionID => _appStateHolder.SessionID;

        public event EventHandler<List<Setting>> OnSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncError;

        /// <summary>
        /// Starts empty and is replaced, not merged, by each successful sync.
        /// </summary>
        private List<Setting> _settings = new List<Setting>();

        public SettingApiService(
            IAppStateHolder appStateHolder,
            IApiService apiService)
        {
            _appStateHolder = appStateHolder;
            _apiService = apiService;
        }

        public void Sync()
        {
            var request = EportfolioApiRequest.ForGet("Setting", SessionID, Server);

            _apiService.Request(request, OnSyncSuccessCallback, OnSyncErrorCallback);
        }

        private void OnSyncSuccessCallback(JsonResponseObject response)
        {
            try
            {
                // There is no 204 check here, so an empty reply goes straight to deserializing.
                _settings = response.Deserialize<List<Setting>>();

                OnSyncSuccess?.Invoke(this, _settings);
            }
            catch (JsonException ex)
            {
                OnSyncError?.Invoke(this, new ErrorEventArgs(ex));
            }
        }

        private void OnSyncErrorCallback(ErrorEventArgs obj)
        {
            OnSyncError?.Invoke(this, obj);
        }

    }
}
