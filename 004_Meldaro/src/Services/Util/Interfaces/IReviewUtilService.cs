/*
 * Declares the review contract: pulling reviews and review types down, pushing one or many up,
 * scheduled, started and sync-ready queries, a draft, edit and sign checks, CDF validation,
 * pass-around and feedback. Sync calls return void and report through events. Review types have
 * their own success and error pair. Uploads have separate int and string progress events for a
 * single review, a batch and review evidence.
 */
using System.Collections.Generic;
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using Meldaro.Models.Models;

namespace Meldaro.Services.Util.Interfaces
{
    using Api = Meldaro.Api;
	public interface IReviewUtilService
	{
		event System.EventHandler<System.EventArgs> OnUtilSyncSuccess;
		event ErrorHandler<Api.Responses.ErrorEventArgs> OnUtilSyncError;
		event System.EventHandler<System.EventArgs> OnUtilSyncReviewUpSuccess;
		event ErrorHandler<Api.Responses.ErrorEventArgs> OnUtilSyncReviewUpError;
		event System.EventHandler<int> OnUtilSyncReviewUpProgress;
		event System.EventHandler<string> OnUtilSyncReviewUpProgressString;
		event System.EventHandler<System.EventArgs> OnUtilSyncReviewsUpSuccess;
		event ErrorHandler<Api.Responses.ErrorEventArgs> OnUtilSyncReviewsUpError;
		event System.EventHandler<int> OnUtilSyncReviewsUpProgress;
		event System.EventHandler<string> OnUtilSyncReviewsUpProgressString;
		event System.EventHandler<int> OnUtilSyncReviewEvidenceProgress;
		event System.EventHandler<string> OnUtilSyncReviewEvidenceProgressString;
		event System.EventHandler<System.EventArgs> OnUtilSyncReviewTypesSuccess;
		event ErrorHandler<Api.Responses.ErrorEventArgs> OnUtilSyncReviewTypesError;

		void SyncReviewsDown(int userID);
		void SyncReviewUp(Review review);
		void SyncReviewsUp(List<Review> reviews);
		/// <summary>
		/// Review types are pulled without a user id, unlike SyncReviewsDown.
		/// </summary>
		void SyncReviewTypesDown();
		/// <summary>
		/// All four list queries take the user whose reviews are wanted and the current user.
		/// </summary>
		List<Review> GetAllReviews(User foruser, User currentUser);
		List<Review> GetAllScheduledReviews(User foruser, User currentUser);
		List<Review> GetAllStartedReviews(User foruser, User currentUser);
		List<Review> GetAllSyncReadyReviews(User foruser, User currentUser);
		List<Review> LoadAllReviews(List<Review> reviews);
		Review CreateReview();
		/// <summary>
		/// StartReview and SaveReview default to null and LoadReview defaults to mobile id 0, so
		/// all three can be called with no arguments.
		/// </summary>
		Review StartReview(Review review = null);
		Review ScheduleReview(Review review);
		Review LoadReview(int mobileId = 0);
		Review SaveReview(Review review = null);
		void DeleteReview(Review review);
		void ClearReviewDraft();
		Review GetReviewDraft();
		bool CanStartReview(Review review);
		bool CanEditReviewCDF(Review review);
		bool CanEditReview(Review review);
		bool WithAssessorCanEdit(Review review);
		bool ReviewWithAssessor(Review review);
		bool ReviewWithLearner(Review review);
		bool CDFValidateForReview(Review review);
		bool CanSignReview(User user, Review review);
		/// <summary>
		/// This overload of CanEditReviewCDF also takes a User. CanSignReview exists only in a form
		/// that takes a User.
		/// </summary>
		bool CanEditReviewCDF(User user, Review review);
		bool CanShowEmployer(Review review);
		System.Tuple<bool, string> CanShowUnlockOrEdit(Review review);
		/// <summary>
		/// These three state changes each return a Review, so callers should carry on with the
		/// returned object.
		/// </summary>
		Review UnlockAndSaveReview(Review review);
		Review MakeEditableAndSaveReview(Review review);
		Review MakeSyncReadySaveReview(Review review);
		void MoveEvidenceToReview(Review review, List<Evidence> evidences);
		void ClearPassAround();
		bool CheckSetPassAround(Review review);
		bool CanPassAround(Review review);
		User WhosReviewWith(Review review);
		void PerformPassTo(Review review);
		/// <summary>
		/// Takes a ReviewUploadResponse and returns a bool, like UpdatePlanUploaded in the plan
		/// contract.
		/// </summary>
		bool UpdateReviewUploaded(ReviewUploadResponse response);
		void ClearCDF();
		/// <summary>
		/// Sender and recipient are passed as user ids along with the subject and message text.
		/// </summary>
		Feedback CreateBlankFeedback(int reviewMobileId, int fromUser, int toUser, string subject, string message);
		Feedback FindFeedbackForUser(Review review, int userId);
	}
}
