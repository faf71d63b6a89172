/*
 * Visit sync for one user, whose success event carries the list of visits instead of empty event
 * data.
 */
using System;
using System.Collections.Generic;
using Meldaro.Api.Responses;
using Meldaro.Models.Database;

namespace Meldaro.Services.Util.Interfaces
{
    public interface IVisitUtilService
    {
        event EventHandler<List<Visit>> OnUtilSyncSuccess;
        event ErrorHandler<ErrorEventArgs> OnUtilSyncError;

        void Sync(int userID);
    }
}
