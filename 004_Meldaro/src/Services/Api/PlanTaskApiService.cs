using System;
using System.Collections.Generic;
using System.Linq;
using Meldaro.Api.Responses;
using Meldaro.Api.Requests;
using Meldaro.Api.Services;
using Meldaro.Models.Database;
using Newtonsoft.Json;
using Meldaro.Models.Models;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Util.Interfaces;
using System.Net;

namespace Meldaro.Services.Api
{
    /// <summary>
    /// Downloads plan tasks for a user and converts their dates to local time before raising the
    /// success event.
    /// </summary>
    public class PlanTaskApiService : IPlanTaskApiService
    {
        private readonly IApiService _apiService;
        private readonly IAppStateHolder _appStateHolder;
        private readonly IUtilService _utilService;

        public event EventHandler<List<PlanTask>> OnSyncPlanTaskSuccess;
        public event ErrorHandler<ErrorEventArgs> OnSyncPlanTaskError;

        private Configuration.Enums.ServerType Server => _appStateHolder.SelectedServer;

        private string SessionID => _appStateHolder.SessionID;

        public PlanTaskApiService(IAppStateHolder appStateHolder, IApiService apiService, IUtilService utilService)
        {
            _appStateHolder = appStateHolder;
            _apiService = apiService;
            _utilService = utilService;
        }

        public void SyncPlanTaskDown(int userId, int rangeEnd)
        {
            // overwriting the range end to handle the circumstance where a user logs in from a new device
            //        and has no plan tasks on their devive, I thought it would be better to only expose some
            //        kind of setting after this is rectfied and I feel sure that this will cover all users of tasks.
            rangeEnd = 300;

            var requestBody = new PlanTaskRange
            {
                UserID = userId,
                RangeEnd = rangeEnd
            };

            var request = EportfolioApiRequest.ForPost("AssessmentPlanTask/Search", SessionID, Server);
            _apiService.Request<PlanTaskRange>(request, requestBody, OnSyncSuccessCallback, OnSyncErrorCallback);
        }

        private void OnSyncSuccessCallback(JsonResponseObject response)
        {
            try
            {
                if (response.StatusCode != HttpStatusCode.NoContent)
                {
                    var planTasks = response.Deserialize<List<PlanTask>>();

                    // A null list from Deserialize is treated as an empty list, so no tasks are
                    // added.
                    foreach (var task in planTasks ?? new List<PlanTask>())
                    {
                        if (task.StartOn.HasValue)
                        {
                            // ToLocalTime treats a value of Unspecified kind as UTC, so a time the
                            // server sends without an offset is shifted by the device's UTC
                            // offset.
                            var localTime = task.StartOn.Value.ToLocalTime();
                            task.StartOn = localTime;
                        }

                        if (task.DueOn.HasValue)
                        {
                            var localTime = task.DueOn.Value.ToLocalTime();
                            task.DueOn = localTime;
                        }
                    }

                    OnSyncPlanTaskSuccess?.Invoke(this, planTasks);
                }
                else
                {
                    // 204 No Content is reported as success with null, not an empty list.
                    OnSyncPlanTaskSuccess?.Invoke(this, null);
                }
            }
            catch (JsonException ex)
            {
                OnSyncPlanTaskError?.Invoke(this, new ErrorEventArgs(ex));
            }
        }

        private void OnSyncErrorCallback(ErrorEventArgs obj)
        {
            _utilService.OutputObjectToConsole(obj);
            OnSyncPlanTaskError?.Invoke(this, obj);
        }

    }
}
