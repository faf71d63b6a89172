/*
 * Downloads the outcome list for the current session and server and forwards it as events. Sync
 * sends the GET, and the success callback either parses the list or treats an empty response as
 * success. Request errors and JSON errors both raise OnSyncError.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Meldaro.Api.Enums;
using Meldaro.Api.Responses;
using Meldaro.Api.Requests;
using Meldaro.Api.Services;
using Meldaro.Configuration.Enums;
using Meldaro.Models.Database;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Newtonsoft.Json;

namespace Meldaro.Services.Api
{
    public class OutcomeApiService : IOutcomeApiService
    {
        private readonly IApiService _apiService;
        private readonly IAppStateHolder _appStateHolder;
        private readonly IErrorUtilService _errorUtilService;
        
        private ServerType Server => _appStateHolder.SelectedServer;
        private string SessionID => _appStateHolder.SessionID;
        public event EventHandler<List<Outcome>> OnSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncError;

        public OutcomeApiService(IAppStateHolder appStateHolder, IApiService apiService, IErrorUtilService errorUtilService)
        {
            _appStateHolder = appStateHolder;
            _apiService = apiService;
            _errorUtilService = errorUtilService;
        }

        public void Sync()
        {
            var request = EportfolioApiRequest.ForGet("Outcome", SessionID, Server);
            _apiService.Request(request, OnSyncSuccessCallback, OnSyncErrorCallback);
        }

        private void OnSyncSuccessCallback(JsonResponseObject response)
        {
            try
            {
                // A 204 No Content response still counts as success. It is logged to the database
                // with code 0, and OnSyncSuccess receives null rather than an empty list, so
                // subscribers must accept null.
                if (response.StatusCode != HttpStatusCode.NoContent)
                {
                    OnSyncSuccess?.Invoke(this, response.Deserialize<List<Outcome>>());
                }
                else
                {
                    _errorUtilService.AddMessageToDb(this, 0, "Outcome download - no content" );
                    OnSyncSuccess?.Invoke(this, null);
                }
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
