/*
 * Downloads outcomes from the server into the local store. Sync attaches handlers to the outcome
 * API service and starts its sync. The success callback saves the list and raises
 * OnUtilSyncSuccess, while the error callback records the failure and raises OnUtilSyncError with
 * the original arguments; both then detach the handlers.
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
    public class OutcomeUtilService : IOutcomeUtilService
    {
        private readonly IOutcomeDataService _outcomeDataService;
        private readonly IOutcomeApiService _outcomeApiService;
        private readonly IErrorUtilService _errorUtilService;

        public event EventHandler<List<Models.Database.Outcome>> OnUtilSyncSuccess;
        public event ErrorHandler<ErrorEventArgs> OnUtilSyncError;

        public OutcomeUtilService(IOutcomeDataService outcomeDataService, IOutcomeApiService outcomeApiService, IErrorUtilService errorUtilService)
        {
            _outcomeApiService = outcomeApiService;
            _outcomeDataService = outcomeDataService;
            _errorUtilService = errorUtilService;
        }

        public void Sync()
        {
            _outcomeApiService.OnSyncSuccess += SyncDownSuccessFuncCallback;
            _outcomeApiService.OnSyncError += SyncDownErrorFuncCallback;
            _outcomeApiService.Sync();
        }

        /// <summary>
        /// The list goes to the data service without a null check, and listeners receive null
        /// instead of the list.
        /// </summary>
        private void SyncDownSuccessFuncCallback(object sender, System.Collections.Generic.List<Outcome> outcomes)
        {
            _outcomeDataService.InsertUpdateOutcomes(outcomes);

            OnUtilSyncSuccess?.Invoke(this, null);

            _outcomeApiService.OnSyncSuccess -= SyncDownSuccessFuncCallback;
            _outcomeApiService.OnSyncError -= SyncDownErrorFuncCallback;
        }

        private void SyncDownErrorFuncCallback(object sender, ErrorEventArgs e)
        {
            _errorUtilService.AddErrorMessage(sender, e, "ErrorSyncOutcomeDownFailed");

            OnUtilSyncError?.Invoke(this, e);

            // Detaching after either outcome keeps a later Sync call from running these callbacks
            // twice.
            _outcomeApiService.OnSyncSuccess -= SyncDownSuccessFuncCallback;
            _outcomeApiService.OnSyncError -= SyncDownErrorFuncCallback;
        }
    }
}
