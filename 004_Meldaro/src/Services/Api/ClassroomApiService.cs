/*
 * Fetches the classroom list with a GET built from the app state's session ID and selected server.
 * The deserialized list, or any failure, is delivered through the OnSyncSuccess and OnSyncError
 * events.
 */
using System;
using System.Collections.Generic;
using Meldaro.Api.Requests;
using Meldaro.Api.Responses;
using Meldaro.Api.Services;
using Meldaro.Models.Database;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Api.Interfaces;

namespace Meldaro.Services.Api
{
    public class ClassroomApiService : IClassroomApiService
    {
        private readonly IApiService _apiService;
        private readonly IAppStateHolder _appStateHolder;

        public event EventHandler<List<Classroom>> OnSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncError;

        public ClassroomApiService(IAppStateHolder appStateHolder, IApiService apiService)
        {
            _appStateHolder = appStateHolder;
            _apiService = apiService;
        }
        
        public void Sync()
        {
            EportfolioApiRequest request = EportfolioApiRequest.ForGet("Classroom", SessionID, Server);
            _apiService.Request(request, OnSyncSuccessCallback, OnSyncErrorCallback);
        }

        private void OnSyncSuccessCallback(JsonResponseObject response)
        {
            try
            {
                // No 204 check is made, so whatever the body deserializes to, including null, is
                // passed straight to subscribers.
                List<Classroom> classrooms = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Classroom>>(response.Body);
                OnSyncSuccess?.Invoke(this, classrooms);
            }
            catch (Exception ex)
            {
                // Any exception, not only a JSON one, is reported through OnSyncError, including
                // one thrown inside an OnSyncSuccess handler.
                OnSyncError?.Invoke(this, new ErrorEventArgs(ex));
            }
        }

        private void OnSyncErrorCallback(ErrorEventArgs obj)
        {
            OnSyncError?.Invoke(this, obj);
        }
        private string SessionID
        {
            get
            {
                return this._appStateHolder.SessionID;
            }
        }
        private Meldaro.Configuration.Enums.ServerType Server
        {
            get
            {
                return this._appStateHolder.SelectedServer;
            }
        }
    }
}
