/*
 * Declares three server operations on learner statuses: fetching all of them, setting one user's
 * status to an integer code, and clearing one user's status. Each returns void and has its own
 * success and error events, and only the fetch's success event carries data.
 */
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using System;
using System.Collections.Generic;

namespace Meldaro.Services.Api.Interfaces
{
    public interface ILearnerStatusApiService
    {
        event EventHandler<List<LearnerStatus>> OnSyncLearnerStatusesSuccess;
        event ErrorHandler<ErrorEventArgs> OnSyncLearnerStatusesError;

        event EventHandler<EventArgs> OnUpdateLearnerStatusSuccess;
        event ErrorHandler<ErrorEventArgs> OnUpdateLearnerStatusError;

        event EventHandler<EventArgs> OnClearLearnerStatusSuccess;
        event ErrorHandler<ErrorEventArgs> OnClearLearnerStatusError;

        void SyncLearnerStatuses();
        void UpdateLearnerStatus(int userId, int status);
        void ClearLearnerStatus(int userId);
    }
}
