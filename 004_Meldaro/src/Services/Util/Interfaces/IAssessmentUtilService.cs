/*
 * Declares the assessment contract: pulling a user's assessments down, pushing one or many up,
 * local list queries, a draft, state changes, evidence moves, pass-around between users and
 * feedback. The sync methods return void, so outcome and progress arrive only through events. A
 * single upload, a batch upload and evidence at assessment, criteria and feedback level each have
 * their own events, with progress given both as an int and as a string. Subscribe to the matching
 * events before starting a sync.
 */
using System;
using System.Collections.Generic;
using Meldaro.Api.Responses;
using Meldaro.Models.Database;

namespace Meldaro.Services.Util.Interfaces
{
    using Api = Meldaro.Api;
    public interface IAssessmentUtilService
    {
        event System.EventHandler<System.EventArgs> OnUtilSyncSuccess;
        event ErrorHandler<Api.Responses.ErrorEventArgs> OnUtilSyncError;
        event System.EventHandler<System.EventArgs> OnUtilSyncAssessmentUpSuccess;
        event ErrorHandler<Api.Responses.ErrorEventArgs> OnUtilSyncAssessmentUpError;
        /// <summary>
        /// Each progress stream here comes as an int event paired with a string event, so a caller
        /// can listen to either or both.
        /// </summary>
        event System.EventHandler<int> OnUtilSyncAssessmentUpProgress;
        event System.EventHandler<string> OnUtilSyncAssessmentUpProgressString;
        event System.EventHandler<System.EventArgs> OnUtilSyncAssessmentsUpSuccess;
        event ErrorHandler<Api.Responses.ErrorEventArgs> OnUtilSyncAssessmentsUpError;
        event System.EventHandler<int> OnUtilSyncAssessmentsUpProgress;
        event System.EventHandler<string> OnUtilSyncAssessmentsUpProgressString;
        event System.EventHandler<int> OnUtilSyncAssessmentEvidenceProgress;
        event System.EventHandler<int> OnUtilSyncAssessmentCriteriaEvidenceProgress;
        event System.EventHandler<int> OnUtilSyncAssessmentFeedbackEvidenceProgress;
        event System.EventHandler<string> OnUtilSyncAssessmentEvidenceProgressString;
        event System.EventHandler<string> OnUtilSyncAssessmentCriteriaEvidenceProgressString;
        event System.EventHandler<string> OnUtilSyncAssessmentFeedbackEvidenceProgressString;

        void SyncAssessmentsDown(int userID);
        void SyncAssessmentUp(Assessment assessment);
        void SyncAssessmentsUp(List<Assessment> assessments);
        /// <summary>
        /// All four list queries take the same pair of users, the one whose assessments are wanted
        /// and the current user. LoadAllAssessments instead takes a list and returns a list.
        /// </summary>
        List<Assessment> GetAllAssessments(User foruser, User currentUser);
        List<Assessment> GetAllPendingAssessments(User foruser, User currentUser);
        List<Assessment> GetAllUpcomingAssessments(User foruser, User currentUser);
        List<Assessment> GetAllSyncReadyAssessments(User foruser, User currentUser);
        List<Assessment> LoadAllAssessments(List<Assessment> assessments);
        Assessment CreateAssessment();
        Assessment StartAssessment(Assessment assessment);
        /// <summary>
        /// mobileId is optional and defaults to 0. SaveAssessment's argument likewise defaults to
        /// null, so both can be called with no arguments.
        /// </summary>
        Assessment LoadAssessment(int mobileId = 0);
        Assessment SaveAssessment(Assessment assessment = null);
        void DeleteDraftAssessment(Assessment assessment);
        void ClearAssessmentDraft();
        Assessment GetAssessmentDraft();
        bool CanSignAssessment(User user, Assessment assessment);
        bool CanEditAssessment(Assessment assessment);
        System.Tuple<bool, string> CanShowUnlockOrEdit(Assessment assessment);
        /// <summary>
        /// Each of these three state changes returns an Assessment, so callers should carry on with
        /// the returned object.
        /// </summary>
        Assessment UnlockAndSaveAssessment(Assessment assessment);
        Assessment MakeEditableAndSaveAssessment(Assessment assessment);
        Assessment MakeSyncReadySaveAssessment(Assessment assessment);
        void DeleteEvidenceAndLinks(int evidenceId);
        void MoveEvidenceToAssessment(Assessment assessment, List<Evidence> evidences);
        void MoveEvidenceToAssessmentCriteria(AssessmentCriteria criteria, List<Evidence> evidences);
        List<Evidence> GetEvidenceForAssessmentAttachments(int assessmentMobileId);
        List<Evidence> GetEvidenceForAssessmentCriteriaEvidence(int assessmentMobileId);
        bool CheckSetPassAround(Assessment assessment);
        bool CanPassAround(Assessment assessment);
        void ClearPassAround();
        User WhosAssessmentWith(Assessment assessment);
        void PerformPassTo(Assessment assessment);
        string SetPassToText(Assessment assessment);
        /// <summary>
        /// Sender and recipient are passed as user ids, not User objects, along with the subject
        /// and message text.
        /// </summary>
        Feedback CreateBlankFeedback(int assessmentMobileId, int fromUser, int toUser, string subject, string message);
        Feedback FindFeedbackForUser(Assessment assessment, int userId);
    }
}
