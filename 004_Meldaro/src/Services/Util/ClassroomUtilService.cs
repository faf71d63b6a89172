/*
 * Downloads classrooms through the API service, stores them with the classroom data service and
 * reports the outcome through its own two events. Sync subscribes both callbacks before it starts
 * the API sync. Whichever callback runs then removes both, so each Sync call handles one result. A
 * success with a null list skips the database write but still raises the success event. A failure
 * records a keyed error message and raises the error event with null arguments.
 */
using Meldaro.Api.Responses;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using System;
using System.Collections.Generic;
using static Meldaro.Database.ClassRoom.ClassRoomDtos;

namespace Meldaro.Services.Util
{
    public class ClassroomUtilService : IClassroomUtilService
    {
        private readonly IClassroomApiService _classroomApiService;
        private readonly IClassroomDataService _classroomDataService;
        private readonly IFirebaseAnalyticService _firebaseAnalyticService;
        private readonly IErrorUtilService _errorUtilService;
        private readonly IUtilService _utilService;

        /// <summary>
        /// Raised once per handled Sync result, with null event arguments in both cases.
        /// </summary>
        public event EventHandler<EventArgs> OnUtilSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUtilSyncError;

        public ClassroomUtilService(IClassroomApiService classroomApiService, IClassroomDataService classroomDataService, IFirebaseAnalyticService firebaseAnalyticService, IErrorUtilService errorUtilService, IUtilService utilService)
        {
            _classroomApiService = classroomApiService;
            _classroomDataService = classroomDataService;
            _firebaseAnalyticService = firebaseAnalyticService;
            _errorUtilService = errorUtilService;
            _utilService = utilService;
        }

        /// <summary>
        /// Calling Sync again before a result arrives subscribes the callbacks a second time, and
        /// both copies then run for that one result.
        /// </summary>
        public void Sync()
        {
            _classroomApiService.OnSyncSuccess += SyncClassroomSuccessFuncCallback;
            _classroomApiService.OnSyncError += SyncClassroomErrorFuncCallback;
            _classroomApiService.Sync();
        }

        private void SyncClassroomSuccessFuncCallback(object sender, List<Models.Database.Classroom> classroom)
        {
            _utilService.OutputObjectToConsole(classroom);
            // A null list skips the insert, but listeners are still told the sync succeeded.
            if (classroom != null) {
                _classroomDataService.InsertClassrooms(classroom);
            }
            OnUtilSyncSuccess?.Invoke(this, null);

            // Both handlers are removed here, so a later error event from the API service is not
            // handled by this call.
            _classroomApiService.OnSyncSuccess -= SyncClassroomSuccessFuncCallback;
            _classroomApiService.OnSyncError -= SyncClassroomErrorFuncCallback;
        }

        private void SyncClassroomErrorFuncCallback(object sender, ErrorEventArgs e)
        {
            _errorUtilService.AddErrorMessage(sender, e, "ErrorSyncClassroomDownFailed");
            // The caller gets null arguments, so error details are only available through the
            // message added to the error service.
            OnUtilSyncError?.Invoke(this, null);
            
            _classroomApiService.OnSyncSuccess -= SyncClassroomSuccessFuncCallback;
            _classroomApiService.OnSyncError -= SyncClassroomErrorFuncCallback;
        }
    }
}
