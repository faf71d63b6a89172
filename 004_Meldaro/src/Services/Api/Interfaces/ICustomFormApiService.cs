/*
 * Declares a parameterless sync that reports custom forms through OnSyncSuccess and failures
 * through OnSyncError.
 */
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using System;
using System.Collections.Generic;

namespace Meldaro.Services.Api.Interfaces
{
    public interface ICustomFormApiService
    {
        event EventHandler<List<CustomForm>> OnSyncSuccess;
        event ErrorHandler<ErrorEventArgs> OnSyncError;

        void Sync();
    }
}
