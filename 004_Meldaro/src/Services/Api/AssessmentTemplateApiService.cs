/*
 * Downloads assessment templates with a GET to the assessmentTemplate path and reports them
 * through OnSyncSuccess or OnSyncError. The session ID and server are read from the app state for
 * each request, and the reply is deserialized in the success callback.
 */
using System;
using System.Collections.Generic;
using Meldaro.Api.Requests;
using Meldaro.Api.Responses;
using Meldaro.Api.Services;
using Meldaro.Models.Database;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Util.Interfaces;

namespace Meldaro.Services.Api
{
    public class AssessmentTemplateApiService : IAssessmentTemplateApiService
    {
        private readonly IApiService _apiService;
        private readonly IAppStateHolder _appStateHolder;
        private readonly IUtilService _utilService;
        public event EventHandler<List<AssessmentTemplate>> OnSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncError;

        public AssessmentTemplateApiService(IAppStateHolder appStateHolder, IApiService apiService, IUtilService utilService)
        {
            _appStateHolder = appStateHolder;
            _apiService = apiService;
            _utilService = utilService;
        }
        public void Sync()
        {
            EportfolioApiRequest request = EportfolioApiRequest.ForGet("assessmentTemplate", SessionID, SelectedServer);
            _apiService.Request(request, OnSyncSuccessCallback, OnSyncErrorCallback);
        }

        /// <summary>
        /// Unlike the assessment and custom form services, there is no 204 check: the body is
        /// deserialized directly. The resulting list, which is null for a JSON null body, is logged
        /// to the console before the success event is raised.
        /// </summary>
        private void OnSyncSuccessCallback(JsonResponseObject response)
        {
            try
            {
                List<AssessmentTemplate> templates = Newtonsoft.Json.JsonConvert.DeserializeObject<List<AssessmentTemplate>>(response.Body);
                _utilService.OutputObjectToConsole(templates);
                OnSyncSuccess?.Invoke(this, templates);
            }
            catch (Newtonsoft.Json.JsonException ex)
            {
                // Only JSON errors are caught here; an exception of another type, whether from
                // deserializing or from a subscriber, propagates out of the callback.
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
        private Meldaro.Configuration.Enums.ServerType SelectedServer
        {
            get
            {
                return this._appStateHolder.SelectedServer;
            }
        }
    }
}
