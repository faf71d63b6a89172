/*
 * Declares outcome sync. Its success event carries a List<Outcome>, so the data arrives through
 * the event rather than from Sync.
 */
using System.Collections.Generic;
using Meldaro.Api.Responses;
using Meldaro.Models.Database;

namespace Meldaro.Services.Util.Interfaces
{
    using Api = Meldaro.Api;
	public interface IOutcomeUtilService
	{
		event System.EventHandler<List<Outcome>> OnUtilSyncSuccess;
		event Api.Responses.ErrorHandler<Api.Responses.ErrorEventArgs> OnUtilSyncError;

		void Sync();
	}
}
