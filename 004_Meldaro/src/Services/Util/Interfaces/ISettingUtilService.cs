/*
 * Declares settings sync. Its void Sync reports only through the success and error events.
 */
using Meldaro.Api.Responses;

namespace Meldaro.Services.Util.Interfaces
{
    using Api = Meldaro.Api;
	public interface ISettingUtilService
	{
		event System.EventHandler<System.EventArgs> OnUtilSyncSuccess;
		event ErrorHandler<Api.Responses.ErrorEventArgs> OnUtilSyncError;
		void Sync();
	}
}
