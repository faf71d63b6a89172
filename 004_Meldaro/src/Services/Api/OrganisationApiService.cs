/*
 * Fetches the current organisation with a GET that uses the session and server from app state, and
 * raises OnSyncSuccess with the parsed object or OnSyncError with the request error.
 */
using System;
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
    public class OrganisationApiService : IOrganisationApiService
    {
        private readonly IApiService _apiService;
        private readonly IAppStateHolder _appStateHolder;

        private ServerType Server => _appStateHolder.SelectedServer;
        private string SessionID => _appStateHolder.SessionID;
        public event EventHandler<Organisation> OnSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncError;

        public OrganisationApiService(IAppStateHolder appStateHolder, IApiService apiService)
        {
            _appStateHolder = appStateHolder;
            _apiService = apiService;
        }

        public void Sync()
        {
            var request = EportfolioApiRequest.ForGet("Organisation", SessionID, Server);
            _apiService.Request(request, OnSyncSuccessCallback, OnSyncErrorCallback);
        }

        private void OnSyncSuccessCallback(JsonResponseObject response)
        {
            // No try block here, so a JSON exception leaves the callback instead of raising
            // OnSyncError. A body of "null" yields a null organisation.
            var organisation = JsonConvert.DeserializeObject<Organisation>(response.Body);
            OnSyncSuccess?.Invoke(this, organisation);
        }

        private void OnSyncErrorCallback(ErrorEventArgs e)
        {
            OnSyncError?.Invoke(this, e);
        }
    }
}
