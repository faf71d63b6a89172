/*
 * Declares organisation sync, which reports through events, plus synchronous lookups: a maximum
 * upload size in MB, and named settings read as flags or as ints.
 */
using Meldaro.Api.Responses;

namespace Meldaro.Services.Util.Interfaces
{
    using Api = Meldaro.Api;
	public interface IOrganisationUtilService
	{
		event System.EventHandler<System.EventArgs> OnUtilSyncSuccess;
		event ErrorHandler<Api.Responses.ErrorEventArgs> OnUtilSyncError;

		void Sync();
		int GetMaxUploadMB();
		bool GetOrganisationSettingFlag(string name);
		int GetOrganisationSettingValue(string name);
	}
}
