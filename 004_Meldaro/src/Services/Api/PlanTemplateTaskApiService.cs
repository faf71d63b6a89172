/*
 * Downloads all plan template tasks with a GET that has no body, using the server and session from
 * app state at call time. The success callback sends 204 No Content on as a success event with
 * null and otherwise deserialises the body into the task list, turning JSON failures into the
 * error event. A failed request is logged, raised as the error event, and then also handed to the
 * error utility service.
 */
using System;
using System.Collections.Generic;
using Meldaro.Api.Responses;
using Meldaro.Api.Requests;
using Meldaro.Api.Services;
using Meldaro.Models.Database;
using Newtonsoft.Json;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Util.Interfaces;
using System.Net;

namespace Meldaro.Services.Api
{
    public class PlanTemplateTaskApiService : IPlanTemplateTaskApiService
    {
        private readonly IApiService _apiService;
        private readonly IAppStateHolder _appStateHolder;
        private readonly IUtilService _utilService;
        private readonly IErrorUtilService _errorUtilService;

        public event EventHandler<List<PlanTemplateTask>> OnSyncPlanTemplateTaskSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncPlanTemplateTaskError;

        private Configuration.Enums.ServerType Server => _appStateHolder.SelectedServer;

        private string SessionID => _appStateHolder.SessionID;

        public PlanTemplateTaskApiService(IAppStateHolder appStateHolder, IApiService apiService, IUtilService utilService, IErrorUtilService errorUtilService)
        {
            _appStateHolder = appStateHolder;
            _apiService = apiService;
            _utilService = utilService;
            _errorUtilService = errorUtilService;
        }

        /// <summary>
        /// No user ID or range is sent, so the request is the same for every caller.
        /// </summary>
        public void SyncPlanTemplateTaskDown()
        {

            var request = EportfolioApiRequest.ForGet("AssessmentPlanTemplateTask", SessionID, Server);
            _apiService.Request(request, OnSyncSuccessCallback, OnSyncErrorCallback);
        }

        private void OnSyncSuccessCallback(JsonResponseObject response)
        {
            try
            {
                // Passing null on 204 lets subscribers tell "no content" apart from an empty list.
                if (response.StatusCode != HttpStatusCode.NoContent)
                {
                    var planTemplateTasks = response.Deserialize<List<PlanTemplateTask>>();

                    OnSyncPlanTemplateTaskSuccess?.Invoke(this, planTemplateTasks);
                }
                else
                {
                    OnSyncPlanTemplateTaskSuccess?.Invoke(this, null);
                }
            }
            catch (JsonException ex)
            {
                OnSyncPlanTemplateTaskError?.Invoke(this, new ErrorEventArgs(ex));
            }
        }

        /// <summary>
        /// Subscribers to OnSyncPlanTemplateTaskError run before AddPlanErrorMessage is called;
        /// that call gets this service as sender and an empty string as its last argument.
        /// </summary>
        private void OnSyncErrorCallback(ErrorEventArgs obj)
        {
            _utilService.OutputObjectToConsole(obj);
            OnSyncPlanTemplateTaskError?.Invoke(this, obj);
            _errorUtilService.AddPlanErrorMessage(this, obj, "");
        }

    }
}
