/*
 * Reads completed standards from local storage and downloads a user's standards into it.
 * Sync(userID) attaches callbacks to the standards API service and starts its download. The
 * success callback inserts the returned standards and the error callback records the failure; each
 * then raises this service's matching event and detaches both callbacks.
 */
using System;
using System.Collections.Generic;
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;

namespace Meldaro.Services.Util
{
    public class StandardUtilService : IStandardUtilService
    {
        private readonly IStandardDataService _standardDataService;
        private readonly IStandardApiService _standardApiService;
        private readonly IFirebaseAnalyticService _firebaseAnalyticService;
        private readonly IErrorUtilService _errorUtilService;

        public event EventHandler<EventArgs> OnUtilSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUtilSyncError;

        public StandardUtilService(
            IStandardDataService standardDataService,
            IStandardApiService standardApiService,
            IFirebaseAnalyticService firebaseAnalyticService, 
            IErrorUtilService errorUtilService)
        {
            _standardApiService = standardApiService;
            _standardDataService = standardDataService;
            _firebaseAnalyticService = firebaseAnalyticService;
            _errorUtilService = errorUtilService;
        }

        /// <summary>
        /// Reads from the local data store only; no API call is made.
        /// </summary>
        public List<Standard> GetAllCompleteStandards()
        {
            return _standardDataService.GetAllCompleteStandards();
        }

        public List<Standard> GetCompleteStandardByStandardId(int standardId)
        {
            return null;
        }

        public void Sync(int userID)
        {
            _standardApiService.OnSyncSuccess += SyncStandardsSuccessFuncCallback;
            _standardApiService.OnSyncError += SyncStandardsErrorFuncCallback;
            _standardApiService.Sync(userID);
        }

        private void SyncStandardsSuccessFuncCallback(object sender, IList<Standard> standards)
        {
            // A null result skips the insert but is still reported as success.
            if (standards != null)
            {
                _standardDataService.InsertStandards(standards);
            }
            OnUtilSyncSuccess?.Invoke(this, null);

            // Detaching happens after the event, so a listener that calls Sync again from inside
            // it adds a second subscription first. Removing a handler takes away only one copy, so
            // the new subscription stays attached.
            _standardApiService.OnSyncSuccess -= SyncStandardsSuccessFuncCallback;
            _standardApiService.OnSyncError -= SyncStandardsErrorFuncCallback;
        }

        private void SyncStandardsErrorFuncCallback(object sender, ErrorEventArgs e)
        {
            // The failure is stored under ErrorSyncStandardsDownFailed, and listeners then receive
            // the same args.
            _errorUtilService.AddErrorMessage(sender, e, "ErrorSyncStandardsDownFailed");
            OnUtilSyncError?.Invoke(this, e);

            _standardApiService.OnSyncSuccess -= SyncStandardsSuccessFuncCallback;
            _standardApiService.OnSyncError -= SyncStandardsErrorFuncCallback;
        }
    }
}
