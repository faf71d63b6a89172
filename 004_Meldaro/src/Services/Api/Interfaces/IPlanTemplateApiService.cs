/*
 * Declares a parameterless sync that reports plan templates through OnSyncSuccess and failures
 * through OnSyncError.
 */
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using System;
using System.Collections.Generic;

namespace Meldaro.Services.Api.Interfaces
{
    public interface IPlanTemplateApiService
    {
        event EventHandler<List<PlanTemplate>> OnSyncSuccess;
        event ErrorHandler<ErrorEventArgs> OnSyncError;

        void Sync();
    }
}
