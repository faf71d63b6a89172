/*
 * Fetches feedback for a user by posting a search range to the server through the shared API
 * service. It reports the parsed list, or an error, through two events.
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
using System;
using System.Collections.Generic;

namespace Meldaro.Services.Api
{
    public class FeedbackApiService : IFeedbackApiService
    {
        public event EventHandler<List<Feedback>> OnSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncError;

        private readonly IApiService _apiService;
        private readonly IAppStateHolder _appStateHolder;

        private ServerType Server => _appStateHolder.SelectedServer;
        private string SessionID => _appStateHolder.SessionID;

        public FeedbackApiService(IAppStateHolder appStateHolder, IApiService apiService)
        {
            _appStateHolder = appStateHolder;
            _apiService = apiService;
        }

        /// <summary>
        /// The body carries the user id and the RangeEnd bound. The method returns before any
        /// result, which arrives later through the callbacks.
        /// </summary>
        public void Sync(int userId, int rangeEnd)
        {
            var body = new AssessmentRange
            {
                RangeEnd = rangeEnd,
                UserID = userId
            };

            EportfolioApiRequest request = EportfolioApiRequest.ForPost("assessment/search/Feedback", SessionID, Server);
            _apiService.Request(request, body, OnSyncSuccessCallback, OnSyncErrorCallback);
        }

        private void OnSyncSuccessCallback(JsonResponseObject response)
        {
            try
            {
                // Only JSON errors are caught here and turned into OnSyncError; subscribers
                // receive the list just as it was deserialized.
                var feedback = response.Deserialize<List<Feedback>>();
                OnSyncSuccess?.Invoke(this, feedback);
            }
            catch (JsonException ex)
            {
                OnSyncError?.Invoke(this, new ErrorEventArgs(ex));
            }
        }

        private void OnSyncErrorCallback(ErrorEventArgs obj)
        {
            // Request-level failures reach subscribers through the same error event as parse
            // failures.
            OnSyncError?.Invoke(this, obj);
        }
    }
}
