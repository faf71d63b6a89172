/*
 * Downloads one user's standards with a GET to user/{userID}/Standard and hands them to
 * OnSyncSuccess subscribers, reporting failures through OnSyncError. Sync builds the request from
 * the session and server current in the app state holder. The success callback deserializes the
 * body into _standards, writes it to the console and raises the event. A JsonException thrown
 * while deserializing or by a subscriber becomes an OnSyncError event, and transport errors are
 * forwarded unchanged.
 */
using Meldaro.Api.Requests;
using Meldaro.Api.Responses;
using Meldaro.Api.Services;
using Meldaro.Configuration.Enums;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Models.Database;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using System;
using System.Collections.Generic;

namespace Meldaro.Services.Api
{
    public class StandardApiService : IStandardApiService
    {
        private readonly IAppStateHolder _appStateHolder;
        private readonly IErrorUtilService _errorUtilService;
        private readonly IApiService _apiService;
        private readonly IUtilService _utilService;
        public event EventHandler<IList<Standard>> OnSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncError;

        private string SessionID => _appStateHolder.SessionID;
        private ServerType SelectedServer => _appStateHolder.SelectedServer;

        /// <summary>
        /// Starts empty and is replaced by each successful sync.
        /// </summary>
        private IList<Standard> _standards = new List<Standard>();

        public StandardApiService(
            IAppStateHolder appStateHolder,
            IErrorUtilService errorUtilService,
            IApiService apiService,
            IStandardDataService standardDataService,
            IUtilService utilService)
        {
            _appStateHolder = appStateHolder;
            _apiService = apiService;
            _errorUtilService = errorUtilService;
            _utilService = utilService;
        }

        public void Sync(int userID)
        {
            // A userID of zero or less sends nothing and raises no event, so a caller waiting on
            // either event hears nothing back.
            if (userID > 0)
            {
                // For example, userID 7 gives the path user/7/Standard.
                var request = EportfolioApiRequest.ForGet($"user/{userID}/Standard", SessionID, SelectedServer);

                _apiService.Request(request, OnSyncSuccessCallback, OnSyncErrorCallback);
            }
        }

        private void OnSyncSuccessCallback(JsonResponseObject response)
        {
            try
            {
                _standards = response.Deserialize<IList<Standard>>();
                _utilService.OutputObjectToConsole(_standards);
                // notify service proper
                OnSyncSuccess?.Invoke(this, _standards);
            }
            catch (Newtonsoft.Json.JsonException ex)
            {
                OnSyncError?.Invoke(this, new ErrorEventArgs(ex));
            }
        }

        private void OnSyncErrorCallback(ErrorEventArgs e)
        {
            OnSyncError?.Invoke(this, e);
        }
    }
}
