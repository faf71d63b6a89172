/*
 * Term sync contract; Sync returns nothing, so callers subscribe to the success and error events
 * before calling it.
 */
using System;
using Meldaro.Api.Responses;
using Meldaro.Models.Database;

namespace Meldaro.Services.Util.Interfaces
{
    public interface ITermUtilService
    {
        event EventHandler<EventArgs> OnUtilSyncSuccess;
        event ErrorHandler<ErrorEventArgs> OnUtilSyncError;

        void Sync();
    }
}
