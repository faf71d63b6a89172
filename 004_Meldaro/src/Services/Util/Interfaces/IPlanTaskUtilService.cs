/*
 * Declares plan task sync and local storage. SyncPlanTasksDown reports through the success and
 * error events, while create, load and save return the PlanTask directly. The units, outcomes and
 * criteria linked to a task are each fetched by the task's mobile id as PlanTaskRuleUnitElement
 * lists.
 */
using System;
using System.Collections.Generic;
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using Meldaro.Models.Models;

namespace Meldaro.Services.Util.Interfaces
{
    using Api = Meldaro.Api;
	public interface IPlanTaskUtilService
	{
		event System.EventHandler<System.EventArgs> OnUtilSyncSuccess;
		event ErrorHandler<Api.Responses.ErrorEventArgs> OnUtilSyncError;

		void SyncPlanTasksDown(int userId);
		PlanTask CreatePlanTask(PlanTask planTask);
		PlanTask LoadPlanTask(int planTaskMobileId);
		PlanTask SavePlanTask(PlanTask planTask);
		List<PlanTaskRuleUnitElement> GetUnitsPlanTaskMobileID(int planTaskMobileId);
		List<PlanTaskRuleUnitElement> GetOutcomesPlanTaskMobileID(int planTaskMobileId);
		List<PlanTaskRuleUnitElement> GetCriteriaPlanTaskMobileID(int planTaskMobileId);
	}
}
