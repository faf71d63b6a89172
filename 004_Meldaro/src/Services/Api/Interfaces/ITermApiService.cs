/*
 * Declares a parameterless sync that delivers terminology entries through OnSyncSuccess, or errors
 * through OnSyncError.
 */
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using System;
using System.Collections.Generic;

namespace Meldaro.Services.Api.Interfaces
{
    public interface ITermApiService
    {
        event EventHandler<List<Terminology>> OnSyncSuccess;
        event ErrorHandler<ErrorEventArgs> OnSyncError;

        void Sync();
    }
}
