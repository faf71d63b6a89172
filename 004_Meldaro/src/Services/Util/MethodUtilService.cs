/*
 * Downloads the list of methods through the API service and replaces the locally stored methods
 * with it. Sync attaches two handlers to the API service's events before it starts the request.
 * Whichever handler runs detaches both, so each subscription covers one result. On success, the
 * stored methods for organisation 0 and for the current organisation are deleted, the downloaded
 * methods are stamped with the current organisation and saved, and OnUtilSyncSuccess is raised. On
 * failure, an error message is recorded and OnUtilSyncError is raised with the same arguments.
 */
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Api.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using System;
using System.Collections.Generic;

namespace Meldaro.Services.Util
{
    public class MethodUtilService : IMethodUtilService
    {
        private readonly IMethodApiService _methodApiService;
        private readonly IMethodDataService _methodDataService;
        private readonly IAppStateHolder _appStateHolder;
        private readonly IUtilService _utilService;
        private readonly IFirebaseAnalyticService _firebaseAnalyticService;
        private readonly IErrorUtilService _errorUtilService;

        public event EventHandler<EventArgs> OnUtilSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUtilSyncError;

        public MethodUtilService(IMethodApiService methodApiService,
                                    IMethodDataService methodDataService,
                                    IAppStateHolder appStateHolder,
                                    IUtilService utilService,
                                    IFirebaseAnalyticService firebaseAnalyticService,
                                    IErrorUtilService errorUtilService)
        {
            _methodApiService = methodApiService;
            _methodDataService = methodDataService;
            _appStateHolder = appStateHolder;
            _utilService = utilService;
            _firebaseAnalyticService = firebaseAnalyticService;
            _errorUtilService = errorUtilService;
        }

        public void Sync()
        {
            // The handlers are attached before the request starts, so a result raised during the
            // Sync call itself is still received.
            _methodApiService.OnSyncSuccess += SyncMethodSuccessCallback;
            _methodApiService.OnSyncError += SyncMethodErrorCallback;
            _methodApiService.Sync();
        }

        private void SyncMethodSuccessCallback(object sender, List<Method> methods)
        {
            // Both deletions run even when methods is null, so a null result leaves no stored
            // methods for organisation 0 or for the current organisation.
            _methodDataService.DeleteMethodsForOrganisation(0);
            _methodDataService.DeleteMethodsForOrganisation(_appStateHolder.OrganisationID);

            if (methods != null)
            {
                _utilService.OutputObjectToConsole(methods, null);

                foreach (Method method in methods)
                {
                    // Every downloaded method is reassigned to the current organisation, whatever
                    // OrganisationID the API returned.
                    method.OrganisationID = _appStateHolder.OrganisationID;
                }

                _methodDataService.InsertUpdateMethods(methods);

                _utilService.OutputObjectToConsole(methods, null);
            }            

            // Listeners receive null rather than EventArgs.Empty as the event arguments.
            OnUtilSyncSuccess?.Invoke(this, null);
            _methodApiService.OnSyncSuccess -= SyncMethodSuccessCallback;
            _methodApiService.OnSyncError -= SyncMethodErrorCallback;
        }

        private void SyncMethodErrorCallback(object sender, ErrorEventArgs e)
        {
            // The error is recorded under this key before listeners are told.
            _errorUtilService.AddErrorMessage(sender, e, "ErrorSyncMethodDownFailed");

            OnUtilSyncError?.Invoke(this, e);
            _methodApiService.OnSyncSuccess -= SyncMethodSuccessCallback;
            _methodApiService.OnSyncError -= SyncMethodErrorCallback;
        }
    }
}
