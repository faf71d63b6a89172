/*
 * Downloads terminology entries through the term API service and stores them with the term data
 * service. Sync attaches success and error callbacks and starts the request. The success callback
 * inserts any entries returned and the error callback records the failure; both raise this
 * service's event and then detach the two callbacks.
 */
using System;
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;

namespace Meldaro.Services.Util
{
    public class TermUtilService : ITermUtilService
    {
        private readonly ITermApiService _termApiService;
        private readonly ITermDataService _termDataService;
        private readonly IFirebaseAnalyticService _firebaseAnalyticService;
        private readonly IErrorUtilService _errorUtilService;


        public event EventHandler<EventArgs> OnUtilSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUtilSyncError;

        public TermUtilService(
            ITermApiService termApiService, 
            ITermDataService termDataService,
            IFirebaseAnalyticService firebaseAnalyticService,
            IErrorUtilService errorUtilService)
        {
            _termApiService = termApiService;
            _termDataService = termDataService;
            _firebaseAnalyticService = firebaseAnalyticService;
            _errorUtilService = errorUtilService;
        }

        public void Sync()
        {
            _termApiService.OnSyncSuccess += SyncTermSuccessFuncCallback;
            _termApiService.OnSyncError += SyncTermErrorFuncCallback;
            _termApiService.Sync();
        }

        private void SyncTermSuccessFuncCallback(object sender, System.Collections.Generic.List<Terminology> terminologies)
        {
            // A null list skips the insert and is still reported as success.
            if (terminologies != null)
            {
                _termDataService.InsertTerminologies(terminologies);
            }
            OnUtilSyncSuccess?.Invoke(this, null);

            // Both callbacks are removed together whichever one fired, so a later Sync starts with
            // neither callback attached.
            _termApiService.OnSyncSuccess -= SyncTermSuccessFuncCallback;
            _termApiService.OnSyncError -= SyncTermErrorFuncCallback;
        }

        private void SyncTermErrorFuncCallback(object sender, ErrorEventArgs e)
        {
            _errorUtilService.AddErrorMessage(sender, e, "ErrorSyncTermDownFailed");
            // Listeners receive null args here; the error details reach only the error service,
            // under ErrorSyncTermDownFailed.
            OnUtilSyncError?.Invoke(this, null);

            _termApiService.OnSyncSuccess -= SyncTermSuccessFuncCallback;
            _termApiService.OnSyncError -= SyncTermErrorFuncCallback;
        }
    }
}
