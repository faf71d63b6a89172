/*
 * Declares a parameterless download of plan template tasks, reported as a list through
 * OnSyncPlanTemplateTaskSuccess or as an error through OnSyncPlanTemplateTaskError.
 */
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using System;
using System.Collections.Generic;

namespace Meldaro.Services.Api.Interfaces
{
    public interface IPlanTemplateTaskApiService
    {
        event EventHandler<List<PlanTemplateTask>> OnSyncPlanTemplateTaskSuccess;
        event ErrorHandler<ErrorEventArgs> OnSyncPlanTemplateTaskError;

        void SyncPlanTemplateTaskDown();
    }
}
