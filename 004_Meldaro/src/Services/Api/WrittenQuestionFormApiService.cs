/*
 * Downloads the written question forms for the current session. Sync builds a GET with the server
 * and session from app state, and the API service calls back. The result surfaces as
 * OnSyncWrittenQuestionFormSuccess with the parsed list, or as OnSyncWrittenQuestionFormError.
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
    /// Downloads the written question forms, with their questions, for the current session.
    /// </summary>
    public class WrittenQuestionFormApiService : IWrittenQuestionFormApiService
    {
        private readonly IApiService _apiService;
        private readonly IAppStateHolder _appStateHolder;

        /// <summary>
        /// Looked up on each access, so a session change between syncs is picked up without
        /// recreating the service.
        /// </summary>
        private ServerType Server => _appStateHolder.SelectedServer;
        private string SessionID => _appStateHolder.SessionID;

        public event EventHandler<List<WrittenQuestionForm>> OnSyncWrittenQuestionFormSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncWrittenQuestionFormError;

        public WrittenQuestionFormApiService(IAppStateHolder appStateHolder, IApiService apiService)
        {
            _appStateHolder = appStateHolder;
            _apiService = apiService;
        }

        public void Sync()
        {
            var request = EportfolioApiRequest.ForGet("writtenQuestionForm", SessionID, Server);
            _apiService.Request(request, OnSyncSuccessCallback, OnSyncErrorCallback);
        }

        private void OnSyncSuccessCallback(JsonResponseObject response)
        {
            try
            {
                // A parse failure that surfaces as JsonException is turned into the error event
                // instead of escaping the callback.
                var writtenQuestionForms = response.Deserialize<List<WrittenQuestionForm>>();
                OnSyncWrittenQuestionFormSuccess?.Invoke(this, writtenQuestionForms);
            }
            catch (JsonException ex)
            {
                OnSyncWrittenQuestionFormError?.Invoke(this, new ErrorEventArgs(ex));
            }
        }

        /// <summary>
        /// API errors are relayed as they come.
        /// </summary>
        private void OnSyncErrorCallback(ErrorEventArgs obj)
        {
            OnSyncWrittenQuestionFormError?.Invoke(this, obj);
        }
    }
}
