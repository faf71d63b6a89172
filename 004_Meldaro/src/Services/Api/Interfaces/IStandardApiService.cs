/*
 * Declares a per-user sync of standards, whose success event carries an IList rather than the List
 * used by the other sync contracts.
 */
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using System;
using System.Collections.Generic;

namespace Meldaro.Services.Api.Interfaces
{
    public interface IStandardApiService
    {
        event EventHandler<IList<Standard>> OnSyncSuccess;
        event ErrorHandler<ErrorEventArgs> OnSyncError;

        void Sync(int userID);
    }
}
