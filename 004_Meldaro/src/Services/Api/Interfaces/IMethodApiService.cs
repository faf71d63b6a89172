/*
 * Declares a parameterless sync that returns methods through OnSyncSuccess or reports failure
 * through OnSyncError.
 */
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using System;
using System.Collections.Generic;

namespace Meldaro.Services.Api.Interfaces
{
    public interface IMethodApiService
    {
        event EventHandler<List<Method>> OnSyncSuccess;
        event ErrorHandler<ErrorEventArgs> OnSyncError;

        void Sync();
    }
}
