/*
 * Declares a parameterless sync that reports a list of outcomes through OnSyncSuccess, or errors
 * through OnSyncError.
 */
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using System;
using System.Collections.Generic;

namespace Meldaro.Services.Api.Interfaces
{
    public interface IOutcomeApiService
    {
        event EventHandler<List<Outcome>> OnSyncSuccess;
        event ErrorHandler<ErrorEventArgs> OnSyncError;

        void Sync();
    }
}
