/*
 * Declares two uploads: a support ticket sync that can attach databases and evidence, and a
 * disaster recovery sync. Each has success, error, float progress and text progress events. Only
 * the support sync is awaitable and has a cancel call.
 */
using Meldaro.Api.Responses;
using System;
using System.Threading.Tasks;

namespace Meldaro.Services.Api.Interfaces
{
    public interface ISupportApiService
    {
        event EventHandler<JsonResponseObject> OnSyncSupportSuccess;
        event EventHandler<float> OnSyncSupportProgress;
        event ErrorHandler<ErrorEventArgs> OnSyncSupportError;
        event EventHandler<string> OnSyncSupportTextProgress;

        event EventHandler<JsonResponseObject> OnSyncDisasterSuccess;
        event EventHandler<float> OnSyncDisasterProgress;
        event ErrorHandler<ErrorEventArgs> OnSyncDisasterError;
        event EventHandler<string> OnSyncDisasterTextProgress;

        Task SyncSupport(string ticketDescription, string ticketId, string contactDetails, bool attachDatabases, bool attachEvidence);
        void CancelSupportUpload();
        void SyncDisasterRecovery();
    }
}
