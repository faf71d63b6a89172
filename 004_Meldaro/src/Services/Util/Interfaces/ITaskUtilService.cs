/*
 * Task sync whose outcome arrives through a success or error event, not a return value.
 */
using System;
using Meldaro.Api.Responses;

namespace Meldaro.Services.Util.Interfaces
{
    public interface ITaskUtilService
    {
        event EventHandler<EventArgs> OnUtilSyncSuccess;
        event ErrorHandler<ErrorEventArgs> OnUtilSyncError;

        void SyncTasksDown();
    }
}
