/*
 * Asks the shared API service for the session user's tasks and relays the outcome through this
 * class's events: a parsed list on success, or an ErrorEventArgs on failure.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Meldaro.Api.Requests;
using Meldaro.Api.Responses;
using Meldaro.Api.Services;
using Meldaro.Configuration.Enums;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Api.Interfaces;
using Task = Meldaro.Models.Database.Task;

namespace Meldaro.Services.Api
{
    /// <summary>
    /// Downloads the tasks set for the current session's user.
    /// </summary>
    public class TaskApiService : ITaskApiService
    {
        private readonly IApiService _apiService;
        private readonly IAppStateHolder _appStateHolder;

        /// <summary>
        /// Read from the shared app state on every request, so a change of server or session
        /// applies to the next sync.
        /// </summary>
        private ServerType Server => _appStateHolder.SelectedServer;
        private string SessionID => _appStateHolder.SessionID;

        public event EventHandler<List<Task>> OnSyncTaskSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncTaskError;

        public TaskApiService(IAppStateHolder appStateHolder, IApiService apiService)
        {
            _appStateHolder = appStateHolder;
            _apiService = apiService;
        }

        public void SyncTaskDown()
        {
            var request = EportfolioApiRequest.ForGet("Task", SessionID, Server);
            _apiService.Request(request, OnSyncTaskSuccessCallback, OnSyncTaskErrorCallback);
        }

        private void OnSyncTaskSuccessCallback(JsonResponseObject response)
        {
            try
            {
                // Only JsonException is caught here. A parse error, or a JsonException thrown by a
                // success subscriber, becomes an error event; any other exception goes back to
                // whoever invoked this callback.
                var tasks = response.Deserialize<List<Task>>();
                OnSyncTaskSuccess?.Invoke(this, tasks);
            }
            catch (JsonException ex)
            {
                OnSyncTaskError?.Invoke(this, new ErrorEventArgs(ex));
            }
        }

        private void OnSyncTaskErrorCallback(ErrorEventArgs obj)
        {
            OnSyncTaskError?.Invoke(this, obj);
        }
    }
}
