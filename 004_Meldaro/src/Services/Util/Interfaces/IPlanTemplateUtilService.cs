/*
 * Declares plan template sync, which reports through events, plus creating a Plan from a template
 * id and looking a template up by id.
 */
using Meldaro.Api.Responses;
using Meldaro.Models.Database;

namespace Meldaro.Services.Util.Interfaces
{
    using Api = Meldaro.Api;
	public interface IPlanTemplateUtilService
	{
		event System.EventHandler<System.EventArgs> OnUtilSyncSuccess;
		event Api.Responses.ErrorHandler<Api.Responses.ErrorEventArgs> OnUtilSyncError;

		void Sync();
		Plan CreatePlanWithTemplate(int templateId);
		PlanTemplate GetPlanTemplateByID(int id);
	}
}
