/*
 * Declares a parameterless sync that reports settings through OnSyncSuccess or failure through
 * OnSyncError.
 */
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using System;
using System.Collections.Generic;

namespace Meldaro.Services.Api.Interfaces
{
    public interface ISettingApiService
    {
        event EventHandler<List<Setting>> OnSyncSuccess;
        event ErrorHandler<ErrorEventArgs> OnSyncError;

        void Sync();
    }
}
