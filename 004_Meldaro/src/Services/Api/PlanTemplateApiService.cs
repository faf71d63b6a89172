/*
 * Fetches the plan templates for the organisation held in app state. Sync posts the organisation
 * ID to the template search endpoint. The reply reaches callers only through OnSyncSuccess or
 * OnSyncError, raised from the two private callbacks. The success callback deserialises the body
 * whatever the response's status code.
 */
using System;
using System.Collections.Generic;
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Configuration.Enums;
using Meldaro.Api.Requests;
using Meldaro.Api.Services;
using Newtonsoft.Json;

namespace Meldaro.Services.Api
{
    public class PlanTemplateApiService : IPlanTemplateApiService
    {
        private readonly IApiService _apiService;
        private readonly IAppStateHolder _appStateHolder;

        /// <summary>
        /// These are read at each request, so the current server and session are used.
        /// </summary>
        private ServerType SelectedServer => _appStateHolder.SelectedServer;
        private string SessionID => _appStateHolder.SessionID;

        public event EventHandler<List<PlanTemplate>> OnSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncError;

        public PlanTemplateApiService(IAppStateHolder appStateHolder, IApiService apiService)
        {
            _appStateHolder = appStateHolder;
            _apiService = apiService;
        }

        public void Sync()
        {
            var requestBody = new PlanTemplateRequest
            {
                OrganisationID = _appStateHolder.OrganisationID
            };
            var request = EportfolioApiRequest.ForPost("AssessmentPlanTemplate/Search/1/100", SessionID, SelectedServer);
            _apiService.Request(request, requestBody, OnSyncSuccessCallback, OnSyncErrorCallback);
        }

        private void OnSyncSuccessCallback(JsonResponseObject response)
        {
            try
            {
                // JsonConvert is applied directly to the body text. Malformed JSON is caught and
                // raised as OnSyncError, while exceptions of other types are not caught here.
                var templates = JsonConvert.DeserializeObject<List<PlanTemplate>>(response.Body);
                OnSyncSuccess?.Invoke(this, templates);
            }
            catch (JsonException ex)
            {
                OnSyncError?.Invoke(this, new ErrorEventArgs(ex));
            }
        }

        private void OnSyncErrorCallback(ErrorEventArgs obj)
        {
            OnSyncError?.Invoke(this, obj);
        }
    }
}
