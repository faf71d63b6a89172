/*
 * Declares standards sync for a user id, which reports through events, plus local queries for
 * complete standards. The query by standard id still returns a list.
 */
using System;
using System.Collections.Generic;
using Meldaro.Api.Responses;
using Meldaro.Models.Database;

namespace Meldaro.Services.Util.Interfaces
{
    using Api = Meldaro.Api;
	public interface IStandardUtilService
	{
		event System.EventHandler<System.EventArgs> OnUtilSyncSuccess;
		event ErrorHandler<Api.Responses.ErrorEventArgs> OnUtilSyncError;
		void Sync(int userID);
		List<Standard> GetAllCompleteStandards();
		List<Standard> GetCompleteStandardByStandardId(int standardId);
    }
}
