/*
 * Declares the review store contract: reads by mobile ID with linked forms, feedback, evidence,
 * completed assessments and units; saves and links; listings per user and state; deletion of
 * reviews and their links; control data evidence links; ID updates and existence checks; and
 * review types scoped by organisation ID.
 */
namespace Meldaro.Services.Database.Interfaces
{
    using System.Collections.Generic;

    using Meldaro.Models.Database;
    using Meldaro.Models.Models;

    public interface IReviewDataService
    {
        #region Get

        /// <summary>
        /// Returns an int version for the given ID, the same shape as GetPlanVersionFor on plans.
        /// </summary>
        int GetReviewVersionFor(int id);

        Review GetReviewByMobileID(int mobileId);
        
        FeedbackEvidence GetFeedbackEvidenceLinkForReview(int mobileId);

        List<ReviewFeedback> GetFeedbackLinksForReview(int mobileId);

        List<ReviewForm> GetReviewFormsByReviewMobileID(int mobileId);

        List<ReviewCompletedAssessment> GetReviewCompletedAssessmentsByReviewMobileID(int reviewMobileId);

        List<ReviewCompletedUnit> GetReviewCompletedUnitsByReviewMobileID(int reviewMobileId);

        #endregion

        #region Insert/Update

        /// <summary>
        /// InsertUpdateReview returns a Review, while UpdateReview further down returns nothing.
        /// </summary>
        Review InsertUpdateReview(Review review);

        void InsertReviewFeedback(int reviewMobileId, Feedback feedback);

        void InsertReviewEvidence(int evidenceMobileId, int reviewMobileId);

        void InsertReviewFeedbackAndEvidence(int reviewMobileId, Feedback feedback, int evidenceMobileId);

        void InsertReviewAssessmentCompleted(int reviewMobileId, List<ReviewCompletedAssessment> reviewCompletedAssessments);

        void InsertReviewCompletedUnit(int reviewMobileId, List<ReviewCompletedUnit> reviewCompletedUnits);

        #endregion

        #region List

        /// <summary>
        /// Two overloads: this one takes no users, while the next takes the user whose reviews are
        /// listed and the user asking.
        /// </summary>
        List<Review> GetAllReviews();

        List<Review> GetAllReviews(User forUser, User currentUser);

        List<Review> GetAllScheduledReviews(User forUser, User currentUser);

        List<Review> GetAllStartedReviews(User forUser, User currentUser);

        List<Review> GetAllSyncReadyReviews(User forUser, User currentUser);

        #endregion

        #region Delete

        void DeleteReview(Review review);

        void DeleteReviews(List<Review> reviews);

        void DeleteReviewEvidenceLink(int reviewMobileId);

        void DeleteReviewFeedbackLink(int reviewMobileId);

        #endregion

        /// <summary>
        /// Both take a mobile ID; this returns ReviewFeedbackEvidence link rows, while
        /// FetchFeedback returns Feedback objects.
        /// </summary>
        List<ReviewFeedbackEvidence> GetReviewFeedbackEvidence(int mobileId);
        List<Feedback> FetchFeedback(int mobileId);

        List<Evidence> GetReviewEvidenceByReviewMobileID(int mobileId);

		void RemoveReviewEvidenceLinksByMobileID(int reviewMobileId, List<Evidence> evidences);

        void RemoveReviewCDFEvidenceLinksByMobileID(int controlDataMobileId, List<Evidence> evidences);

        List<ControlDataEvidence> GetControlDataEvidence(int controlDataMobileId);

        void InsertCDFEvidence(int evidenceMobileId, int controlDataMobileId);

        void RemoveCDFEvidenceLinks(int controlMobileId);

        void UpdateReview(Review review);

        void UpdateReviewID(int mobileId, int id);

        bool CheckReviewExists(Review review);

        bool CheckReviewTypeExists(ReviewType reviewType, int OrganisationID);

        /// <summary>
        /// Saves a review type under an organisation ID and returns a ReviewType.
        /// </summary>
        ReviewType InsertUpdateReviewType(ReviewType reviewType, int OrganisationID);

        List<ReviewType> GetReviewTypesByOrganisationID(int organisationId);

        void DeleteReviewTypesByOrganisationID(int organisationId);

        /// <summary>
        /// Returns a single ReviewType for the organisation, where GetReviewTypesByOrganisationID
        /// returns a list.
        /// </summary>
        ReviewType GetDefaultReviewTypeByOrganisationID(int organisationId);
    }
}
