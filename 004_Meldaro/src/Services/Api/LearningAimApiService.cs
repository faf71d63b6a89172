/*
 * Downloads a user's learning aims with a GET through the shared API service. It reports the
 * parsed list, or an error, through two events.
 */
using Newtonsoft.Json;
using Meldaro.Api.Requests;
using Meldaro.Api.Responses;
using Meldaro.Api.Services;
using Meldaro.Configuration.Enums;
using Meldaro.Models.Database;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using System;
using System.Collections.Generic;

namespace Meldaro.Services.Api
{
    public class LearningAimApiService : ILearningAimApiService
    {
        public event EventHandler<List<LearningAim>> OnSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncError;

        private readonly IAppStateHolder _appStateHolder;
        private readonly IApiService _apiService;
        private readonly IUtilService _utilService;

        private string SessionID => _appStateHolder.SessionID;
        private ServerType SelectedServer => _appStateHolder.SelectedServer;

        public LearningAimApiService(IAppStateHolder appStateHolder, IErrorUtilService errorUtilService, IApiService apiService, IStandardDataService standardDataService, IUtilService utilService)
        {
            _appStateHolder = appStateHolder;
            _apiService = apiService;
            _utilService = utilService;
        }

        public void Sync(int userID)
        {
            // A user id of 0 or below sends nothing and raises no event, so subscribers must not
            // wait for a reply in that case. For example, Sync(15) requests user/15/LearningAim.
            if (userID > 0)
            {
                EportfolioApiRequest request = EportfolioApiRequest.ForGet($"user/{userID}/LearningAim", SessionID, SelectedServer);
                _apiService.Request(request, OnSyncSuccessCallback, OnSyncErrorCallback);
            }
        }

        private void OnSyncSuccessCallback(JsonResponseObject response)
        {
            try
            {
                // The parsed list is written to the console before subscribers receive it, and
                // only JSON errors are turned into OnSyncError.
                var learningAims = response.Deserialize<List<LearningAim>>();
                _utilService.OutputObjectToConsole(learningAims, null);
                OnSyncSuccess?.Invoke(this, learningAims);
            }
            catch (JsonException ex)
            {
                OnSyncError?.Invoke(this, new ErrorEventArgs(ex));
            }
        }

        private void OnSyncErrorCallback(ErrorEventArgs e)
        {
            // Request-level failures go to the same error event as parse failures, so subscribers
            // see both kinds through OnSyncError.
            OnSyncError?.Invoke(this, e);
        }
    }
}
