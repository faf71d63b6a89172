/*
 * Declares learning aim sync for a given user id. The void Sync reports only through the success
 * and error events.
 */
using Meldaro.Api.Responses;

namespace Meldaro.Services.Util.Interfaces
{
    using Api = Meldaro.Api;
    public interface ILearningAimUtilService
    {
        event System.EventHandler<System.EventArgs> OnUtilSyncSuccess;
        event ErrorHandler<Api.Responses.ErrorEventArgs> OnUtilSyncError;

        void Sync(int userID);
    }
}
