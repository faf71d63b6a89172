/*
 * Declares a download of plan tasks for one user up to a range end, reported through
 * OnSyncPlanTaskSuccess or OnSyncPlanTaskError.
 */
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using System;
using System.Collections.Generic;

namespace Meldaro.Services.Api.Interfaces
{
    public interface IPlanTaskApiService
    {
        event EventHandler<List<PlanTask>> OnSyncPlanTaskSuccess;
        event ErrorHandler<ErrorEventArgs> OnSyncPlanTaskError;

        void SyncPlanTaskDown(int userId, int rangeEnd);
    }
}
