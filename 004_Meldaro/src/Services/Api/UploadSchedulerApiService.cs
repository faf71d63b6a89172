using System;
using System.Collections.Generic;
using System.Threading;
using Meldaro.Api.Responses;
using Meldaro.Constants;
using Meldaro.Services.Api.Interfaces;

namespace Meldaro.Services.Api
{
    /// <summary>
    /// Runs queued upload jobs one after another, UPLOAD_SCHEDULER_INTERVAL apart, and tells the
    /// UI after each. Nothing queues a job yet, so the queue stays empty.
    /// </summary>
    public class UploadSchedulerApiService : IUploadSchedulerApiService
    {
        private readonly Queue<Action> _uploadJobs = new Queue<Action>();

        public event EventHandler UpdateUiOnSuccessCallback;
        public event ErrorHandler<ErrorEventArgs> UpdateUiOnErrorCallback;

        public void RunUploadJobs()
        {
            while (_uploadJobs.Count > 0)
            {
                var job = _uploadJobs.Dequeue();
                try
                {
                    job();
                    UpdateUiOnSuccessCallback?.Invoke(this, EventArgs.Empty);
                }
                catch (Exception e)
                {
                    UpdateUiOnErrorCallback?.Invoke(this, new ErrorEventArgs(e));
                }
                Thread.Sleep(TimeSpan.FromMilliseconds(AppConstants.UPLOAD_SCHEDULER_INTERVAL));
            }
        }
    }
}
