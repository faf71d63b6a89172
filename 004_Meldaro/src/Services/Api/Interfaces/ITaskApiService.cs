/*
 * Declares a parameterless task download. The alias makes Task mean the database model, so the
 * success event carries model tasks, not threading tasks.
 */
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using System;
using System.Collections.Generic;
using Task = Meldaro.Models.Database.Task;

namespace Meldaro.Services.Api.Interfaces
{
    public interface ITaskApiService
    {
        event EventHandler<List<Task>> OnSyncTaskSuccess;
        event ErrorHandler<ErrorEventArgs> OnSyncTaskError;

        void SyncTaskDown();
    }
}
