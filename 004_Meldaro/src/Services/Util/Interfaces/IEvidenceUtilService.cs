/*
 * Declares evidence uploads for a user, for an assessment and its criteria and feedback, for a
 * review and its CDF data, and for a plan, its CDF data and plan tasks. Each upload returns void
 * and has its own success, error and int progress events, so a caller watches the events that
 * match the upload it started. CDF uploads take UploadCDFEvidence items instead of plain Evidence.
 */
using System.Collections.Generic;
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using Meldaro.Models.Models;

namespace Meldaro.Services.Util.Interfaces
{
    using Api = Meldaro.Api;
	public interface IEvidenceUtilService
	{
		event System.EventHandler<System.EventArgs> OnUtilUserSyncSuccess;
		event ErrorHandler<Api.Responses.ErrorEventArgs> OnUtilUserSyncError;
		/// <summary>
		/// Progress is only an int here; unlike the assessment, plan and review services, these
		/// uploads have no string progress events.
		/// </summary>
		event System.EventHandler<int> OnUtilUserSyncProgress;
		event System.EventHandler<System.EventArgs> OnUtilReviewEvidenceSyncSuccess;
		event ErrorHandler<Api.Responses.ErrorEventArgs> OnUtilReviewEvidenceSyncError;
		event System.EventHandler<int> OnUtilReviewEvidenceSyncProgress;
		event System.EventHandler<System.EventArgs> OnUtilReviewCDFEvidenceSyncSuccess;
		event ErrorHandler<Api.Responses.ErrorEventArgs> OnUtilReviewCDFEvidenceSyncError;
		event System.EventHandler<int> OnUtilReviewCDFEvidenceSyncProgress;

		/// <summary>
		/// The assessment uploads split into plain evidence, criteria evidence and feedback
		/// evidence, each with its own set of events.
		/// </summary>
		event System.EventHandler<System.EventArgs> OnUtilAssessmentEvidenceSyncSuccess;
		event ErrorHandler<Api.Responses.ErrorEventArgs> OnUtilAssessmentEvidenceSyncError;
		event System.EventHandler<int> OnUtilAssessmentEvidenceSyncProgress;
		event System.EventHandler<System.EventArgs> OnUtilCriteriaSyncSuccess;
		event ErrorHandler<Api.Responses.ErrorEventArgs> OnUtilCriteriaSyncError;
		event System.EventHandler<int> OnUtilCriteriaSyncProgress;
		event System.EventHandler<System.EventArgs> OnUtilFeedbackSyncSuccess;
		event ErrorHandler<Api.Responses.ErrorEventArgs> OnUtilFeedbackSyncError;
		event System.EventHandler<int> OnUtilFeedbackSyncProgress;

		event System.EventHandler<System.EventArgs> OnUtilPlanEvidenceSyncSuccess;
		event ErrorHandler<Api.Responses.ErrorEventArgs> OnUtilPlanEvidenceSyncError;
		event System.EventHandler<int> OnUtilPlanEvidenceSyncProgress;
		event System.EventHandler<System.EventArgs> OnUtilPlanCDFEvidenceSyncSuccess;
		event ErrorHandler<Api.Responses.ErrorEventArgs> OnUtilPlanCDFEvidenceSyncError;
		event System.EventHandler<int> OnUtilPlanCDFEvidenceSyncProgress;
		event System.EventHandler<System.EventArgs> OnUtilPlanTaskEvidenceSyncSuccess;
		event ErrorHandler<Api.Responses.ErrorEventArgs> OnUtilPlanTaskEvidenceSyncError;
		event System.EventHandler<int> OnUtilPlanTaskEvidenceSyncProgress;

		/// <summary>
		/// UploadUserEvidences is the only upload without an owning id. Every other upload passes
		/// the id of the assessment, review, plan or task the files belong to.
		/// </summary>
		void UploadUserEvidences(List<Evidence> evidences);
		void UploadAssessmentEvidences(List<Evidence> evidences, int assessmentId);
		/// <summary>
		/// Criteria uploads need both the assessment id and a rule id.
		/// </summary>
		void UploadAssessmentCriteriaEvidences(List<Evidence> evidences, int assessmentId, int ruleId);
		/// <summary>
		/// Feedback uploads need both the assessment id and a feedback id.
		/// </summary>
		void UploadAssessmentFeedbackEvidences(List<Evidence> evidences, int assessmentId, int feedbackId);
		void UploadReviewEvidences(List<Evidence> evidences, int reviewId);
		void UploadReviewCDFEvidences(List<UploadCDFEvidence> uploadCDFEvidences, int reviewId);
		void UploadPlanEvidences(List<Evidence> evidences, int planId);
		void UploadPlanCDFEvidences(List<UploadCDFEvidence> uploadCDFEvidences, int planId);
		void UploadPlanTaskEvidences(List<Evidence> evidences, int taskId);
	}
}
