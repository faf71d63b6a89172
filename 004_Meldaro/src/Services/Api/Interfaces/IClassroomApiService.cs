/*
 * Declares a parameterless sync that reports its classroom list through OnSyncSuccess and failures
 * through OnSyncError.
 */
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using System;
using System.Collections.Generic;

namespace Meldaro.Services.Api.Interfaces
{
    public interface IClassroomApiService
    {
        event EventHandler<List<Classroom>> OnSyncSuccess;
        event ErrorHandler<ErrorEventArgs> OnSyncError;

        void Sync();
    }
}
