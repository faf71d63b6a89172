/*
 * Downloads the organisation's learner statuses and sets or clears a user's learner status on the
 * server. All of this goes through the shared API service, with callbacks that turn replies into
 * events. Each request first needs a positive organisation id from the app state. When that id is
 * missing, the download and the update write a message through the error service instead, and the
 * clear sends nothing. A 204 No Content reply counts as success in each success callback, with no
 * body parsed.
 */
using Newtonsoft.Json;
using Meldaro.Api.Requests;
using Meldaro.Api.Responses;
using Meldaro.Api.Services;
using Meldaro.Configuration.Enums;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Util.Interfaces;
using System;
using System.Collections.Generic;
using System.Net;

namespace Meldaro.Services.Api
{
    public class LearnerStatusApiService : ILearnerStatusApiService
    {
        public event EventHandler<List<LearnerStatus>> OnSyncLearnerStatusesSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncLearnerStatusesError;

        public event EventHandler<EventArgs> OnUpdateLearnerStatusSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUpdateLearnerStatusError;

        public event EventHandler<EventArgs> OnClearLearnerStatusSuccess;
        public event ErrorHandler<ErrorEventArgs> OnClearLearnerStatusError;

        private readonly IApiService _apiService;
        private readonly IAppStateHolder _appStateHolder;
        private readonly IUtilService _utilService;
        private readonly IErrorUtilService _errorUtilService;

        private int UserID;

        private ServerType Server => _appStateHolder.SelectedServer;
        private string SessionId => _appStateHolder.SessionID;

        public LearnerStatusApiService(IAppStateHolder appStateHolder, IApiService apiService, IUtilService utilService, IErrorUtilService errorUtilService)
        {
            _appStateHolder = appStateHolder;
            _apiService = apiService;
            _utilService = utilService;
            _errorUtilService = errorUtilService;
        }

        public void SyncLearnerStatuses()
        {
            // An organisation id of 0 or below means no request and no event at all, only a stored
            // message, so a caller waiting on an event gets none.
            var orgId = _appStateHolder.OrganisationID;

            if (orgId > 0)
            {
                // For example, organisation 6 gives a GET of Organisation/6/LearnerStatuses.
                EportfolioApiRequest request = EportfolioApiRequest.ForGet($"Organisation/{orgId.ToString()}/LearnerStatuses", SessionId, Server);
                _apiService.Request(request, OnSyncSuccessCallback, OnSyncErrorCallback);
            }
            else
            {
                _errorUtilService.AddMessageToDb(this, UserID, "Learner status download - Invalid organisation");
            }
        }

        private void OnSyncSuccessCallback(JsonResponseObject response)
        {
            // A 204 reply reports success with a null list, so subscribers must handle null as
            // well as a filled list; any other reply is parsed as a list of statuses.
            if (response.StatusCode != HttpStatusCode.NoContent)
            {
                try
                {
                    var learnerStatus = response.Deserialize<List<LearnerStatus>>();
                    _utilService.OutputObjectToConsole(learnerStatus, null);

                    OnSyncLearnerStatusesSuccess?.Invoke(this, learnerStatus);
                }
                catch (JsonException ex)
                {
                    // Only JSON errors are mapped to the error event here.
                    OnSyncLearnerStatusesError?.Invoke(this, new ErrorEventArgs(ex));
                }
            }
            else
            {
                _errorUtilService.AddMessageToDb(this, UserID, "Learner status download - no content");
                OnSyncLearnerStatusesSuccess?.Invoke(this, null);
            }
        }

        private void OnSyncErrorCallback(ErrorEventArgs obj)
        {
            OnSyncLearnerStatusesError?.Invoke(this, obj);
        }

        public void UpdateLearnerStatus(int userId, int learnerStatus)
        {            
            // learnerStatus is the id of the status to set, and it is sent as the body's ID.
            var body = new LearnerStatusBody
            {
                ID = learnerStatus
            };

            var orgId = _appStateHolder.OrganisationID;

            // The organisation id gates the request even though the URL uses only the user id; for
            // example, user 12 posts to /user/12/LearnerStatus.
            if (orgId > 0)
            {
                EportfolioApiRequest apiRequest = EportfolioApiRequest.ForPost($"/user/{ userId.ToString() }/LearnerStatus", SessionId, Server);
                _apiService.Request(apiRequest, body, OnUpdateLearnerStatusSuccessCallback, OnUpdateLearnerStatusErrorCallback);
            }
            else
            {
                _errorUtilService.AddMessageToDb(this, UserID, "Learner status update - Invalid organisation");
            }
        }

        private void OnUpdateLearnerStatusSuccessCallback(JsonResponseObject response)
        {
            if (response.StatusCode != HttpStatusCode.NoContent)
            {
                try
                {
                    // The reply is parsed only to write it to the console, and subscribers receive
                    // a null EventArgs with no data. A body that does not parse as a status list
                    // is reported through the error event.
                    var learnerStatus = response.Deserialize<List<LearnerStatus>>();
                    _utilService.OutputObjectToConsole(learnerStatus, null);

                    OnUpdateLearnerStatusSuccess?.Invoke(this, null);
                }
                catch (JsonException ex)
                {
                    OnUpdateLearnerStatusError?.Invoke(this, new ErrorEventArgs(ex));
                }
            }
            else
            {
                _errorUtilService.AddMessageToDb(this, UserID, "Learner status update - No content");
                OnUpdateLearnerStatusSuccess?.Invoke(this, null);
            }
        }

        private void OnUpdateLearnerStatusErrorCallback(ErrorEventArgs obj)
        {
            OnUpdateLearnerStatusError?.Invoke(this, obj);
        }

        /// <summary>
        /// Sends a post with no body to /user/{id}/LearnerStatus/Clear; without a positive
        /// organisation id nothing is sent and nothing is recorded.
        /// </summary>
        public void ClearLearnerStatus(int userId)
        {
            var orgId = _appStateHolder.OrganisationID;

            if (orgId > 0)
            {
                EportfolioApiRequest apiRequest = EportfolioApiRequest.ForPost($"/user/{ userId.ToString() }/LearnerStatus/Clear", SessionId, Server);
                _apiService.Request(apiRequest, OnClearLearnerStatusSuccessCallback, OnClearLearnerStatusErrorCallback);
            }
        }

        private void OnClearLearnerStatusSuccessCallback(JsonResponseObject response)
        {
            // A 204 reply is success outright; otherwise the body is parsed only for console
            // output before success is reported.
            if (response.StatusCode != HttpStatusCode.NoContent)
            {
                try
                {
                    var learnerStatus = response.Deserialize<List<LearnerStatus>>();
                    _utilService.OutputObjectToConsole(learnerStatus, null);

                    OnUpdateLearnerStatusSuccess?.Invoke(this, null);
                }
                catch (JsonException ex)
                {
                    OnUpdateLearnerStatusError?.Invoke(this, new ErrorEventArgs(ex));
                }
            }
            else
            {
                OnUpdateLearnerStatusSuccess?.Invoke(this, null);
            }
        }

        private void OnClearLearnerStatusErrorCallback(ErrorEventArgs obj)
        {
            OnUpdateLearnerStatusError?.Invoke(this, obj);
        }
    }
}
