/*
 * Keeps the local organisation data in step with the server and reads organisation-level settings
 * on top of global defaults. Sync attaches two handlers to the organisation API service and starts
 * its sync. Whichever callback the API raises stores the result or records the error, re-raises it
 * as OnUtilSyncSuccess or OnUtilSyncError, and detaches both handlers. The three getters share one
 * lookup rule: the global setting must exist, its DefaultValue is parsed first, and a row for the
 * current OrganisationID in the app state replaces it when present.
 */
using System;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Meldaro.Api.Responses;

namespace Meldaro.Services.Util
{
    public class OrganisationUtilService : IOrganisationUtilService
    {
        private readonly IOrganisationApiService _organisationApiService;
        private readonly IOrganisationDataService _organisationDataService;
        private readonly IUtilService _utilService;
        private readonly IAppStateHolder _appStateHolder;
        private readonly ISettingDataService _settingDataService;
        private readonly IFirebaseAnalyticService _firebaseAnalyticService;
        private readonly IErrorUtilService _errorUtilService;

        public event EventHandler<EventArgs> OnUtilSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUtilSyncError;

        public OrganisationUtilService(IOrganisationApiService organisationApiService, IOrganisationDataService organisationDataService, IUtilService utilService, IAppStateHolder appStateHolder,
            ISettingDataService settingDataService, IFirebaseAnalyticService firebaseAnalyticService, IErrorUtilService errorUtilService)
        {
            _organisationApiService = organisationApiService;
            _organisationDataService = organisationDataService;
            _utilService = utilService;
            _appStateHolder = appStateHolder;
            _settingDataService = settingDataService;
            _firebaseAnalyticService = firebaseAnalyticService;
            _errorUtilService = errorUtilService;
        }

        public void Sync()
        {
            // Handlers are attached before Sync is called, so a result raised before Sync returns
            // is still caught.
            _organisationApiService.OnSyncSuccess += SyncOrganisationSuccessFuncCallback;
            _organisationApiService.OnSyncError += SyncOrganisationErrorFuncCallback;
            _organisationApiService.Sync();
        }

        /// <summary>
        /// A null organisation is not stored, but success is still reported to listeners, with null
        /// event arguments.
        /// </summary>
        private void SyncOrganisationSuccessFuncCallback(object sender, Models.Database.Organisation organisation)
        {
            _utilService.OutputObjectToConsole(organisation, null);
            if (organisation != null)
            {
                _organisationDataService.InsertOrganisation(organisation);
            }

            OnUtilSyncSuccess?.Invoke(this, null);

            // Both handlers are removed after either outcome, so the next Sync call starts with a
            // single fresh pair and this instance stops reacting to later API events.
            _organisationApiService.OnSyncSuccess -= SyncOrganisationSuccessFuncCallback;
            _organisationApiService.OnSyncError -= SyncOrganisationErrorFuncCallback;
        }

        private void SyncOrganisationErrorFuncCallback(object sender, ErrorEventArgs e)
        {
            _errorUtilService.AddErrorMessage(sender, e, "ErrorSyncOrganisationDownFailed");

            // Listeners get null arguments here; the error details go only to the error service.
            OnUtilSyncError?.Invoke(this, null);

            _organisationApiService.OnSyncSuccess -= SyncOrganisationSuccessFuncCallback;
            _organisationApiService.OnSyncError -= SyncOrganisationErrorFuncCallback;
        }

        /// <summary>
        /// Returns the global MaxUploadMB default, or the current organisation's value when one is
        /// stored, multiplied by Constants.MegaByte. Without a global setting the organisation
        /// value is not consulted, and Constants.DefaultMaxUpload is returned as it is. For
        /// example, a default of "30" and an organisation value of "50" return 50 * MegaByte. A
        /// value that is not an integer makes int.Parse throw.
        /// </summary>
        public int GetMaxUploadMB()
        {
            int maxUploadMB = 30;

            var setting = _settingDataService.GetSetting("MaxUploadMB");

            if (setting != null)
            {
                maxUploadMB = int.Parse(setting.DefaultValue);
                var organisationSetting = _organisationDataService.GetSetting("MaxUploadMB", _appStateHolder.OrganisationID);

                if (organisationSetting != null)
                {
                    maxUploadMB = int.Parse(organisationSetting.Value);
                    return maxUploadMB * Constants.Constants.MegaByte;
                }
                    
                return maxUploadMB * Constants.Constants.MegaByte;
            }

            return Constants.Constants.DefaultMaxUpload;
        }

        /// <summary>
        /// Uses the same lookup as GetMaxUploadMB. It returns false when the named global setting
        /// is missing, otherwise the organisation value if present, else the global default.
        /// bool.Parse accepts "true" or "false" in any case and throws on anything else.
        /// </summary>
        public bool GetOrganisationSettingFlag(string name)
        {
            bool flag = false;

            var setting = _settingDataService.GetSetting(name);

            if (setting != null)
            {
                flag = bool.Parse(setting.DefaultValue);
                var organisationSetting = _organisationDataService.GetSetting(name, _appStateHolder.OrganisationID);

                if (organisationSetting != null)
                {
                    flag = bool.Parse(organisationSetting.Value);
                }

                return flag;
            }

            return false;
        }

        /// <summary>
        /// Integer version of the same lookup. A missing global setting gives 0, which callers
        /// cannot tell apart from a stored 0, and a non-numeric value makes int.Parse throw.
        /// </summary>
        public int GetOrganisationSettingValue(string name)
        {
            int value = 0;

            var setting = _settingDataService.GetSetting(name);

            if (setting != null)
            {
                value = int.Parse(setting.DefaultValue);
                var organisationSetting = _organisationDataService.GetSetting(name, _appStateHolder.OrganisationID);

                if (organisationSetting != null)
                {
                    value = int.Parse(organisationSetting.Value);
                }

                return value;
            }

            return 0;
        }
    }
}
