using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using System;
using System.Collections.Generic;

namespace Meldaro.Services.Api.Interfaces
{
    /// <summary>
    /// Downloads a user's visits and reports the result through events.
    /// </summary>
    public interface IVisitApiService
    {
        event EventHandler<List<Visit>> OnSyncSuccess;
        event ErrorHandler<ErrorEventArgs> OnSyncError;

        void Sync(int userID);
    }
}
