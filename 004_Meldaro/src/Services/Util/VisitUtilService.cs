/*
 * Sync hooks two private callbacks onto the API service's success and error events and then starts
 * the download for the user. Whichever callback the API service raises either stores the visits or
 * logs an error, passes the result on through this class's own event, and then removes both
 * callbacks. The subscription therefore lasts for one reply, and the API service's events are the
 * only state the two sides share.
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
    /// <summary>
    /// Downloads a user's visits and stores them through InsertUpdateVisits. It raises one success
    /// or error event per Sync call.
    /// </summary>
    public class VisitUtilService : IVisitUtilService
    {
        /// <summary>
        /// Source of the download, and of the success or error event that ends each sync.
        /// </summary>
        private readonly IVisitApiService _visitApiService;
        private readonly IVisitDataService _visitDataService;
        private readonly IErrorUtilService _errorUtilService;

        public event EventHandler<List<Visit>> OnUtilSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUtilSyncError;

        public VisitUtilService(
            IVisitApiService visitApiService,
            IVisitDataService visitDataService,
            IErrorUtilService errorUtilService)
        {
            _visitApiService = visitApiService;
            _visitDataService = visitDataService;
            _errorUtilService = errorUtilService;
        }

        public void Sync(int userID)
        {
            // The handlers are attached before the download starts, so a reply raised during the
            // Sync call below still reaches them.
            _visitApiService.OnSyncSuccess += SyncVisitSuccessFuncCallback;
            _visitApiService.OnSyncError += SyncVisitErrorFuncCallback;
            _visitApiService.Sync(userID);
        }

        private void SyncVisitSuccessFuncCallback(object sender, List<Visit> visits)
        {
            // An empty reply stores nothing but still counts as success.
            if (visits != null)
            {
                _visitDataService.InsertUpdateVisits(visits);
            }
            // Listeners get the same list the API sent, which may be null, with this service as
            // the sender.
            OnUtilSyncSuccess?.Invoke(this, visits);

            // Both handlers come off whichever one ran, so the next Sync attaches them afresh and
            // they don't pile up over repeated calls.
            _visitApiService.OnSyncSuccess -= SyncVisitSuccessFuncCallback;
            _visitApiService.OnSyncError -= SyncVisitErrorFuncCallback;
        }

        private void SyncVisitErrorFuncCallback(object sender, ErrorEventArgs e)
        {
            // The API service's sender and event args are recorded with this message key before
            // the failure is passed on.
            _errorUtilService.AddErrorMessage(sender, e, "ErrorSyncVisitsDownFailed");
            // The API's error args are forwarded unchanged, but the sender becomes this service.
            OnUtilSyncError?.Invoke(this, e);

            _visitApiService.OnSyncSuccess -= SyncVisitSuccessFuncCallback;
            _visitApiService.OnSyncError -= SyncVisitErrorFuncCallback;
        }
    }
}
