/*
 * Declares a plan template task download whose outcome arrives only through the success and error
 * events.
 */
using Meldaro.Api.Responses;

namespace Meldaro.Services.Util.Interfaces
{
    using Api = Meldaro.Api;
	public interface IPlanTemplateTaskUtilService
	{
		event System.EventHandler<System.EventArgs> OnUtilSyncSuccess;
		event ErrorHandler<Api.Responses.ErrorEventArgs> OnUtilSyncError;

		void SyncPlanTemplateTasksDown();
	}
}
