/*
 * Downloads settings through the settings API service and stores them with the settings data
 * service, reporting the outcome through this service's own success and error events. Sync
 * attaches a pair of handlers to the API service's events and then starts the download. Whichever
 * callback fires stores or logs the result, detaches both handlers and then raises the matching
 * event, so one API outcome ends the run.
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
    public class SettingUtilService : ISettingUtilService
    {
        private readonly ISettingApiService _settingApiService;
        private readonly ISettingDataService _settingDataService;
        private readonly IUtilService _utilService;
        private readonly IFirebaseAnalyticService _firebaseAnalyticService;
        private readonly IErrorUtilService _errorUtilService;


        public event EventHandler<EventArgs> OnUtilSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUtilSyncError;

        public SettingUtilService(
            ISettingApiService settingApiService,
            ISettingDataService settingDataService, 
            IUtilService utilService,
            IFirebaseAnalyticService firebaseAnalyticService,
            IErrorUtilService errorUtilService)
        {
            _settingApiService = settingApiService;
            _settingDataService = settingDataService;
            _utilService = utilService;
            _firebaseAnalyticService = firebaseAnalyticService;
            _errorUtilService = errorUtilService;
        }

        /// <summary>
        /// The handlers are attached before the API call starts, so a result raised before Sync
        /// returns is still received.
        /// </summary>
        public void Sync()
        {
            _settingApiService.OnSyncSuccess += SyncSettingSuccessCallback;
            _settingApiService.OnSyncError += SyncSettingErrorCallback;
            _settingApiService.Sync();
        }

        private void SyncSettingSuccessCallback(object sender, List<Setting> settings)
        {
            _utilService.OutputObjectToConsole(settings);

            // A null list still counts as success: nothing is written, but OnUtilSyncSuccess is
            // raised.
            if (settings != null)
            {
                _settingDataService.InsertUpdateSettings(settings);
            }

            // Detaching before raising success lets a listener start the next sync without this
            // instance reacting twice.
            _settingApiService.OnSyncSuccess -= SyncSettingSuccessCallback;
            _settingApiService.OnSyncError -= SyncSettingErrorCallback;

            OnUtilSyncSuccess?.Invoke(this, null);
        }

        private void SyncSettingErrorCallback(object sender, ErrorEventArgs e)
        {
            // The failure is recorded under the ErrorSyncSettingsDownFailed key, then the handlers
            // are removed and the original error args are passed on to listeners.
            _errorUtilService.AddErrorMessage(sender, e, "ErrorSyncSettingsDownFailed");

            _settingApiService.OnSyncSuccess -= SyncSettingSuccessCallback;
            _settingApiService.OnSyncError -= SyncSettingErrorCallback;

            OnUtilSyncError?.Invoke(this, e);
        }
    }
}
