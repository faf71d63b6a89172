/*
 * Declares learner status sync and updates, each as a void call paired with success and error
 * events. Both sync success events carry a List<LearnerStatus>, so subscribers receive the data
 * through the event rather than a return value. The update and clear calls report only success or
 * failure.
 */
using System.Collections.Generic;
using Meldaro.Api.Responses;
using Meldaro.Models.Database;

namespace Meldaro.Services.Util.Interfaces
{
    using Api = Meldaro.Api;
	public interface ILearnerStatusUtilService
	{
		event System.EventHandler<List<Models.Database.LearnerStatus>> OnSyncLearnerStatusesSuccess;
		event ErrorHandler<Api.Responses.ErrorEventArgs> OnSyncLearnerStatusesError;

		event System.EventHandler<System.EventArgs> OnUpdateLearnerStatusSuccess;
		event ErrorHandler<Api.Responses.ErrorEventArgs> OnUpdateLearnerStatusError;

		event System.EventHandler<System.EventArgs> OnClearLearnerStatusSuccess;
		event ErrorHandler<Api.Responses.ErrorEventArgs> OnClearLearnerStatusError;

		event System.EventHandler<List<Models.Database.LearnerStatus>> OnSyncAllLearnerStatusesSuccess;
		event ErrorHandler<Api.Responses.ErrorEventArgs> OnSyncAllLearnerStatusesError;

		void SyncLearnerStatuses();
		void UpdateLearnerStatus(int userId, int status);
		void ClearLearnerStatus(int userId);
		void UpdateAllLearnerStatus(List<User> users);
	}
}
