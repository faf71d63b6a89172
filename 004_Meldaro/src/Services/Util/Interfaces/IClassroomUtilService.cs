/*
 * Declares a classroom sync contract. Its void Sync reports its outcome only through the success
 * and error events.
 */
using Meldaro.Api.Responses;

namespace Meldaro.Services.Util.Interfaces
{
    using Api = Meldaro.Api;
    public interface IClassroomUtilService
    {
        event System.EventHandler<System.EventArgs> OnUtilSyncSuccess;
        event ErrorHandler<Api.Responses.ErrorEventArgs> OnUtilSyncError;

        void Sync();
    }
}
