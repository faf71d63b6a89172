/*
 * Declares a template sync contract. Sync returns nothing, so its outcome reaches callers only
 * through the success and error events.
 */
using Meldaro.Models.Database;

namespace Meldaro.Services.Util.Interfaces
{
    using Api = Meldaro.Api;
    public interface IAssessmentTemplateUtilService
    {
        event System.EventHandler<System.EventArgs> OnUtilSyncSuccess;
        event Api.Responses.ErrorHandler<Api.Responses.ErrorEventArgs> OnUtilSyncError;

        void Sync();
    }
}
