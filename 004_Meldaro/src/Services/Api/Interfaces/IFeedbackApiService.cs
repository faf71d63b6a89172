/*
 * Declares a sync of feedback for one user up to a range end, with the list reported through
 * OnSyncSuccess or a failure through OnSyncError.
 */
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using System;
using System.Collections.Generic;

namespace Meldaro.Services.Api.Interfaces
{
    public interface IFeedbackApiService
    {
        event EventHandler<List<Feedback>> OnSyncSuccess;
        event ErrorHandler<ErrorEventArgs> OnSyncError;

        void Sync(int userId, int rangeEnd);
    }
}
