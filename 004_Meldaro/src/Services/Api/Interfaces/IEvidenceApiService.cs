/*
 * Declares uploads of one evidence item against different owners: a user, an assessment, an
 * assessment rule, assessment feedback, a review, a plan, a plan task, and review or plan
 * custom-form controls. It also declares cancellation and two server checks on plan evidence.
 * Upload methods return Task so callers can await them, while the two check methods return void
 * and report a bool through their own success and error events.
 */
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Task = System.Threading.Tasks.Task;

namespace Meldaro.Services.Api.Interfaces
{
    public interface IEvidenceApiService
    {
        event EventHandler<Evidence> OnSyncSuccess;
        event ErrorHandler<ErrorEventArgs> OnSyncError;

        event EventHandler<int> OnSyncProgress;

        event EventHandler<bool> OnSyncPlanCheckTemplateEvidenceSuccess;
        event ErrorHandler<ErrorEventArgs> OnSyncPlanCheckTemplateEvidenceError;

        event EventHandler<bool> OnSyncPlanCheckAttachedEvidenceSuccess;
        event ErrorHandler<ErrorEventArgs> OnSyncPlanCheckAttachedEvidenceError;

        Task SyncUserEvidence(Evidence evidence);
        Task SyncAssessmentEvidence(Evidence evidence, int assessmentId);
        Task SyncAssessmentCriteriaEvidence(Evidence evidence, int assessmentId, int ruleId);
        Task SyncAssessmentFeedbackEvidence(Evidence evidence, int feedbackId);
        Task SyncReviewEvidence(Evidence evidence, int reviewId);
        Task SyncReviewCDFEvidence(Evidence evidence, int reviewId, int rowPosition, int controlId);
        Task SyncPlanEvidence(Evidence evidence, int planId);
        /// <summary>
        /// Takes both the plan task's mobile ID and its server ID, so the caller must hold both
        /// before uploading.
        /// </summary>
        Task SyncPlanTaskEvidence(Evidence evidence, int planServerId, int planTaskMobileId, int planTaskServerId);
        Task SyncPlanCDFEvidence(Evidence evidence, int planId, int rowPosition, int controlId);

        void CancelUpload();

        Task SyncUploadPlanTaskEvidence(Evidence evidence, int taskId);
        void SyncCheckPlanTemplateEvidence(Evidence evidence, int planId);
        void SyncCheckPlanTaskAttachedEvidence(Evidence evidence, int taskId);
    }
}
