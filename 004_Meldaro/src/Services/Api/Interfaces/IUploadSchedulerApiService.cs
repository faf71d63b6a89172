/*
 * Declares running the upload jobs, with a payload-less success event and an error event for UI
 * updates.
 */
using Meldaro.Api.Responses;
using System;

namespace Meldaro.Services.Api.Interfaces
{
    public interface IUploadSchedulerApiService
    {
        void RunUploadJobs();

        event EventHandler UpdateUiOnSuccessCallback;
        event ErrorHandler<ErrorEventArgs> UpdateUiOnErrorCallback;
    }
}
