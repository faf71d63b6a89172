/*
 * Downloads plan template tasks and saves them locally. SyncPlanTemplateTasksDown attaches
 * handlers to the template task API service and starts the download. The success callback fills in
 * missing assessment types, stores each task one by one and raises OnUtilSyncSuccess. The error
 * callback records the failure through the assessment error path and raises OnUtilSyncError. Both
 * callbacks detach the handlers afterwards.
 */
using System;
using System.Collections.Generic;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Meldaro.Api.Responses;

namespace Meldaro.Services.Util
{
    public class PlanTemplateTaskUtilService : IPlanTemplateTaskUtilService
    {
        private readonly IPlanTemplateTaskDataService _planTemplateTaskDataService;
        private readonly IPlanTemplateTaskApiService _planTemplateTaskApiService;
        private readonly IErrorUtilService _errorUtilService;
        private readonly IUtilService _utilService;

        public event EventHandler<EventArgs> OnUtilSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUtilSyncError;

        public PlanTemplateTaskUtilService(IPlanTemplateTaskDataService planTemplateTaskDataService, IPlanTemplateTaskApiService planTemplateTaskApiService, IErrorUtilService errorUtilService, IUtilService utilService)
        {
            _planTemplateTaskApiService = planTemplateTaskApiService;
            _planTemplateTaskDataService = planTemplateTaskDataService;
            _errorUtilService = errorUtilService;
            _utilService = utilService;
        }

        public void SyncPlanTemplateTasksDown()
        {
            // Handlers go on before the download starts, so a result raised before the call
            // returns is not missed.
            _planTemplateTaskApiService.OnSyncPlanTemplateTaskSuccess += SyncPlanTemplateTaskDownSuccessFuncCallback;
            _planTemplateTaskApiService.OnSyncPlanTemplateTaskError += SyncPlanTemplateTaskDownErrorFuncCallback;
            _planTemplateTaskApiService.SyncPlanTemplateTaskDown();
        }

        private void SyncPlanTemplateTaskDownSuccessFuncCallback(object sender, System.Collections.Generic.List<PlanTemplateTask> planTemplateTasks)
        {
            if (planTemplateTasks != null)
            {
                foreach (var planTemplateTask in planTemplateTasks)
                {
                    // Same rule as for plan tasks: an AssessmentType of 0 is replaced by the
                    // numeric value of EvidenceType, and a non-zero one is kept.
                    if (planTemplateTask != null && planTemplateTask.AssessmentType == 0)
                    {
                        planTemplateTask.AssessmentType = (AssessmentType)planTemplateTask.EvidenceType;
                    }
                }

                _utilService.OutputObjectToConsole(planTemplateTasks, null);

                InsertUpdatePlanTemplateTasks(planTemplateTasks);
            }

            // Success is reported even when the list was null and nothing was stored; listeners
            // get null arguments.
            OnUtilSyncSuccess?.Invoke(this, null);

            _planTemplateTaskApiService.OnSyncPlanTemplateTaskSuccess -= SyncPlanTemplateTaskDownSuccessFuncCallback;
            _planTemplateTaskApiService.OnSyncPlanTemplateTaskError -= SyncPlanTemplateTaskDownErrorFuncCallback;
        }

        private void SyncPlanTemplateTaskDownErrorFuncCallback(object sender, ErrorEventArgs e)
        {
            _errorUtilService.AddAssessmentErrorMessage(sender, e, "ErrorSyncPlanTemplateTaskDownFailed");

            OnUtilSyncError?.Invoke(this, e);

            // Removing both handlers after either outcome stops one download's result from
            // reaching this instance twice on a later sync.
            _planTemplateTaskApiService.OnSyncPlanTemplateTaskSuccess -= SyncPlanTemplateTaskDownSuccessFuncCallback;
            _planTemplateTaskApiService.OnSyncPlanTemplateTaskError -= SyncPlanTemplateTaskDownErrorFuncCallback;
        }

        /// <summary>
        /// Saves the tasks one at a time, skipping null entries; a null list does nothing.
        /// </summary>
        private void InsertUpdatePlanTemplateTasks(List<PlanTemplateTask> planTemplateTasks)
        {
            if (planTemplateTasks != null)
            {
                foreach (var planTemplateTask in planTemplateTasks)
                {
                    if (planTemplateTask != null)
                    {
                        _planTemplateTaskDataService.InsertUpdatePlanTemplateTask(planTemplateTask);
                    }
                }
            }
        }
    }
}
