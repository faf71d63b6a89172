/*
 * Downloads tasks through the task API service and writes them to local storage, reporting the
 * outcome through this service's own events. SyncTasksDown attaches success and error callbacks
 * before starting the download. Each callback handles the result, raises the matching event and
 * then detaches both callbacks, so a later call starts with a fresh pair.
 */
using System;
using System.Collections.Generic;
using Meldaro.Api.Responses;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;

namespace Meldaro.Services.Util
{
    public class TaskUtilService : ITaskUtilService
    {
        private readonly ITaskDataService _taskDataService;
        private readonly ITaskApiService _taskApiService;
        private readonly IErrorUtilService _errorUtilService;


        public event EventHandler<EventArgs> OnUtilSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUtilSyncError;

        public TaskUtilService(
            ITaskDataService taskDataService,
            ITaskApiService taskApiService, 
            IErrorUtilService errorUtilService)
        {
            _taskApiService = taskApiService;
            _taskDataService = taskDataService;
            _errorUtilService = errorUtilService;
        }

        public void SyncTasksDown()
        {
            _taskApiService.OnSyncTaskSuccess += SyncTaskDownSuccessFuncCallback;
            _taskApiService.OnSyncTaskError += SyncTaskDownErrorFuncCallback;
            // The callbacks are attached first, so a result raised during SyncTaskDown itself is
            // not missed.
            _taskApiService.SyncTaskDown();
        }

        private void SyncTaskDownSuccessFuncCallback(object sender, List<Models.Database.Task> tasks)
        {
            _taskDataService.InsertUpdateTasks(tasks);
            OnUtilSyncSuccess?.Invoke(this, null);

            _taskApiService.OnSyncTaskSuccess -= SyncTaskDownSuccessFuncCallback;
            _taskApiService.OnSyncTaskError -= SyncTaskDownErrorFuncCallback;
        }

        private void SyncTaskDownErrorFuncCallback(object sender, ErrorEventArgs e)
        {
            // Task download failures go through the error service's assessment error path under
            // ErrorSyncTasksDown, and listeners receive the same args.
            _errorUtilService.AddAssessmentErrorMessage(sender, e, "ErrorSyncTasksDown");
            OnUtilSyncError?.Invoke(this, e);
            
            _taskApiService.OnSyncTaskSuccess -= SyncTaskDownSuccessFuncCallback;
            _taskApiService.OnSyncTaskError -= SyncTaskDownErrorFuncCallback;
        }
    }
}
