/*
 * Declares the plan contract: pulling plans down for a user, pushing one or many up, local
 * queries, a draft, visits, state changes, CDF validation, pass-around between users and feedback.
 * Most names match the assessment and review contracts. Sync methods return void and report
 * through events. A single plan upload, a batch upload and plan evidence each have their own
 * events, with progress given as both an int and a string.
 */
using System.Collections.Generic;
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using Meldaro.Models.Models;

namespace Meldaro.Services.Util.Interfaces
{
    using Api = Meldaro.Api;
	public interface IPlanUtilService
	{
		event System.EventHandler<System.EventArgs> OnUtilSyncSuccess;
		event ErrorHandler<Api.Responses.ErrorEventArgs> OnUtilSyncError;
		event System.EventHandler<System.EventArgs> OnUtilSyncPlanUpSuccess;
		event ErrorHandler<Api.Responses.ErrorEventArgs> OnUtilSyncPlanUpError;
		event System.EventHandler<int> OnUtilSyncPlanUpProgress;
		event System.EventHandler<string> OnUtilSyncPlanUpProgressString;
		event System.EventHandler<System.EventArgs> OnUtilSyncPlansUpSuccess;
		event ErrorHandler<Api.Responses.ErrorEventArgs> OnUtilSyncPlansUpError;
		event System.EventHandler<int> OnUtilSyncPlansUpProgress;
		event System.EventHandler<string> OnUtilSyncPlansUpProgressString;
		event System.EventHandler<int> OnUtilSyncPlanEvidenceProgress;
		event System.EventHandler<string> OnUtilSyncPlanEvidenceProgressString;

		void SyncPlansDown(int userID);
		void SyncPlanUp(Plan plan);
		void SyncPlansUp(List<Plan> plans);
		/// <summary>
		/// All three list queries take the user whose plans are wanted and the current user.
		/// </summary>
		List<Plan> GetAllPlans(User foruser, User currentUser);
		List<Plan> GetAllPendingPlans(User foruser, User currentUser);
		List<Plan> GetAllSyncReadyPlans(User foruser, User currentUser);
		List<Plan> LoadAllPlans(List<Plan> plans);
		Plan CreatePlan();
		/// <summary>
		/// CreatePlanVisit and FetchPlanVisit return a Plan, while CreateTempNewPlanVisit returns
		/// nothing.
		/// </summary>
		Plan CreatePlanVisit(Plan plan);
		void CreateTempNewPlanVisit(Plan plan);
		Plan FetchPlanVisit(Plan plan);
		/// <summary>
		/// StartPlan and SavePlan default to null and LoadPlan defaults to mobile id 0, so all
		/// three can be called with no arguments.
		/// </summary>
		Plan StartPlan(Plan plan = null);
		Plan SchedulePlan(Plan plan);
		Plan LoadPlan(int mobileId = 0);
		Plan SavePlan(Plan plan = null);
		void DeletePlan(Plan review);
		void ClearPlanDraft();
		Plan GetPlanDraft();
		System.Tuple<bool, string> CanShowUnlockOrEdit(Plan plan);
		/// <summary>
		/// These three state changes each return a Plan, so callers should carry on with the
		/// returned object.
		/// </summary>
		Plan UnlockAndSavePlan(Plan plan);
		Plan MakeEditableAndSavePlan(Plan plan);
		Plan MakeSyncReadySavePlan(Plan plan);
		void MoveEvidenceToPlan(Plan plan, List<Evidence> evidences);
		bool CDFValidateForPlan(Plan plan);
		bool CanSignPlan(Plan plan);
		bool CanEditPlanCDF(Plan plan);
		bool CanShowEmployer(Plan plan);
		bool PlanWithAssessor(Plan plan);
		bool PlanWithLearner(Plan plan);
		void ClearPassAround();
		bool CheckSetPassAround(Plan plan);
		bool CanPassAround(Plan plan);
		User WhosPlanWith(Plan plan);
		void PerformPassTo(Plan plan);
		bool CanEditPlan(Plan plan);
		bool WithAssessorCanEdit(Plan plan);
		/// <summary>
		/// Takes a PlanUploadResponse and returns a bool, like UpdateReviewUploaded in the review
		/// contract.
		/// </summary>
		bool UpdatePlanUploaded(PlanUploadResponse response);
		bool ValidatePlanForUpload(Plan plan);
		void ClearCDF();
		Feedback CreateBlankFeedback(int planMobileId, int fromUser, int toUser, string subject, string message);
		Feedback FindFeedbackForUser(Plan plan, int userId);
		Plan InsertUpdatePlan(Plan plan);

        /// <summary>
        /// Looks a plan up by mobile id with no default, unlike LoadPlan, whose mobileId defaults
        /// to 0.
        /// </summary>
        Plan GetPlanByMobileID(int mobileId);
    }
}
