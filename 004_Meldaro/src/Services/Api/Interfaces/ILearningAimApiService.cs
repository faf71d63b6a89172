/*
 * Declares a per-user sync of learning aims that delivers the list through OnSyncSuccess or an
 * error through OnSyncError.
 */
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using System;
using System.Collections.Generic;

namespace Meldaro.Services.Api.Interfaces
{
    public interface ILearningAimApiService
    {
        event EventHandler<List<LearningAim>> OnSyncSuccess;
        event ErrorHandler<ErrorEventArgs> OnSyncError;

        void Sync(int userID);
    }
}
