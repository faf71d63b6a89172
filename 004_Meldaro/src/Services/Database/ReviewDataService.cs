/*
 * Stores and loads reviews in the local SQLite database, along with the link rows that tie each
 * review to evidence, feedback, completed assessments, completed units and control data. It also
 * stores and loads the review types of an organisation. Reviews carry both a MobileID and a server
 * ID; a save first works out which of the two points at an existing row, then writes the review
 * and rebuilds its link rows from the object's collections. The feedback, evidence, unit and
 * review-unit records themselves are written and read through the injected data services, while
 * this class handles the link tables and the review queries. Review reads skip trashed rows, and
 * the per-user list methods pick the assessor or learner columns from the roles of the two users
 * passed in.
 */
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using Meldaro.Services.Database.Interfaces;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Meldaro.Services.Database
{
    /// <summary>
    /// Holds no state beyond the injected services; every query goes through the connection's
    /// DbMain.
    /// </summary>
    public class ReviewDataService : IReviewDataService
    {
        /// <summary>
        /// Source of DbMain; the table properties below read it again on every access.
        /// </summary>
        private readonly IDatabaseConnectionService _connection;
        private readonly IEvidenceDataService _evidenceDataService;
        private readonly IFeedbackDataService _feedbackDataService;
        private readonly IReviewUnitDataService _reviewUnitDataService;
        private readonly IUnitDataService _unitDataService;

        #region Database Tables

        /// <summary>
        /// Each property is evaluated on every use, so this class keeps no TableQuery of its own
        /// and every query starts from the connection's current DbMain.
        /// </summary>
        TableQuery<Review> Review => _connection.DbMain.Review;
        TableQuery<ReviewFeedback> ReviewFeedback => _connection.DbMain.ReviewFeedback;
        TableQuery<ReviewEvidence> ReviewEvidence => _connection.DbMain.ReviewEvidence;
        TableQuery<FeedbackEvidence> FeedbackEvidence => _connection.DbMain.FeedbackEvidence;
        TableQuery<ReviewCompletedAssessment> ReviewCompletedAssessment => _connection.DbMain.ReviewCompletedAssessment;
        TableQuery<ReviewCompletedUnit> ReviewCompletedUnit => _connection.DbMain.ReviewCompletedUnit;
        TableQuery<ReviewForm> ReviewForm => _connection.DbMain.ReviewForm;
        TableQuery<ControlDataEvidence> ControlDataEvidence => _connection.DbMain.ControlDataEvidence;
        TableQuery<ReviewType> ReviewType => _connection.DbMain.ReviewType;
        #endregion

        public ReviewDataService(IDatabaseConnectionService databaseConnectionService, IEvidenceDataService evidenceDataService, IFeedbackDataService feedbackDataService, IReviewUnitDataService reviewUnitDataService, IUnitDataService unitDataService)
        {
            _connection = databaseConnectionService;
            _evidenceDataService = evidenceDataService;
            _feedbackDataService = feedbackDataService;
            _reviewUnitDataService = reviewUnitDataService;
            _unitDataService = unitDataService;
        }

        /// <summary>
        /// Returns the highest Version among rows with this server ID. When nothing matches,
        /// FirstOrDefault on an int gives 0, so 0 also means no row was found.
        /// </summary>
        public int GetReviewVersionFor(int id)
        {
            return Review.Where(e => e.ID == id).OrderByDescending(o => o.Version).Select(o => o.Version).FirstOrDefault();
        }

        /// <summary>
        /// Returns the first non-trashed row with this MobileID, or null; a trashed row is treated
        /// as if it were missing.
        /// </summary>
        public Review GetReviewByMobileID(int mobileId)
        {
            return Review.FirstOrDefault(e => e.MobileID == mobileId && !e.IsTrashed);
        }
        /// <summary>
        /// For each ReviewFeedback link it loads the feedback, then at most one evidence through
        /// the first FeedbackEvidence link. Feedback is kept even when it has no evidence; links
        /// whose feedback can't be found are skipped.
        /// </summary>
        public List<Feedback> FetchFeedback(int mobileId)
        {
            var reviewFeedback = GetFeedbackLinksForReview(mobileId);
            var feedbackList = new List<Feedback>();
            foreach (var item in reviewFeedback)
            {
                // Get FeedbackItem and nested FeedbackEvidence
                var feedback = _feedbackDataService.GetFeedbackByMobileID(item.FeedbackMobileID);

                if (feedback != null)
                {
                    feedback.FeedbackEvidence = GetFeedbackEvidenceLinkForReview(feedback.MobileID);
                    if (feedback.FeedbackEvidence != null)
                    {
                        feedback.Evidence = _evidenceDataService.GetEvidenceByMobileIDExcludeTrashed(feedback.FeedbackEvidence.EvidenceMobileID);
                        // If the linked evidence is trashed or gone, the link is dropped too, so a
                        // returned feedback never holds a FeedbackEvidence without its Evidence.
                        if (feedback.Evidence == null)
                            feedback.FeedbackEvidence = null;
                    }
                    feedbackList.Add(feedback);
                }
            }
            return feedbackList;
        }
        /// <summary>
        /// Takes a feedback MobileID, not a review ID, and returns only the first matching link, so
        /// a feedback with several evidence links yields just one of them; null when there is none.
        /// </summary>
        public FeedbackEvidence GetFeedbackEvidenceLinkForReview(int mobileId)
        {
            return FeedbackEvidence.FirstOrDefault(af => af.FeedbackMobileID == mobileId);
        }
        /// <summary>
        /// Gives an empty list, not null, when the review has no feedback links.
        /// </summary>
        public List<ReviewFeedback> GetFeedbackLinksForReview(int mobileId)
        {
            return ReviewFeedback.Where(af => af.ReviewMobileID == mobileId).ToList();
        }
        public List<ReviewForm> GetReviewFormsByReviewMobileID(int mobileId)
        {
            return ReviewForm.Where(af => af.ReviewMobileID == mobileId).ToList();
        }
        public List<Evidence> GetReviewEvidenceByReviewMobileID(int mobileID)
        {
            return new List<Evidence>();
        }

        /// <summary>
        /// Decides whether a save is an update. A positive MobileID is looked up directly;
        /// otherwise the server ID is used, and on a match the stored MobileID is copied onto the
        /// passed review so later writes target that row. Trashed rows count as absent in both
        /// branches. Example: MobileID 0 and ID 57, with a stored row of MobileID 12 →
        /// review.MobileID becomes 12 and the method returns true.
        /// </summary>
        public bool CheckReviewExists(Review review)
        {
            if (review.MobileID > 0)
            {
                var t = Review.FirstOrDefault(e => e.MobileID == review.MobileID && !e.IsTrashed);
                return t != null && t.MobileID > 0;
            }
            else
            {
                var t = Review.FirstOrDefault(e => e.ID == review.ID && !e.IsTrashed);
                if (t != null && t.ID > 0)
                {
                    review.MobileID = t.MobileID;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Saves the review, then rebuilds its links. The order matters: CheckReviewExists may fill
        /// in MobileID, and every later step keys link rows by review.MobileID as it stands after
        /// the insert or update. Evidence and feedback links are fully replaced, so an item left
        /// out of Attachments or Feedbacks loses its link, while its own row stays. Returns the
        /// same instance it was given.
        /// </summary>
        public Review InsertUpdateReview(Review review)
        {
            if (CheckReviewExists(review))
            {
                _connection.DbMain.Update(review);
            }
            else
            {
                _connection.DbMain.Insert(review);
            }


            // remove Evidence links for Review
            ReviewEvidence.Delete(a => a.ReviewMobileID == review.MobileID);

            // link any attachments with review
            var evidences = review.Attachments;
            // Old evidence links were removed just above, so only the current attachments end up
            // linked; a null or empty list leaves the review with none.
            if (evidences != null && evidences.Count > 0)
            {
                foreach (var evidence in evidences)
                {
                    // Evidence with no owner and no file path is assigned to the review's learner
                    // before it is saved.
                    if (evidence.UserID == 0 && evidence.FullPath == null)
                    {
                        evidence.UserID = review.LearnerID;
                    }

                    // The evidence is saved before the link is written, so the link uses
                    // evidence.MobileID after the save; InsertReviewEvidence writes nothing if
                    // either ID is not positive.
                    _evidenceDataService.InsertUpdateEvidence(evidence);
                    InsertReviewEvidence(evidence.MobileID, review.MobileID);
                }
            }

            // link any feedbacks with the item
            DeleteReviewFeedbackLink(review.MobileID);
            // Feedback links were just deleted, so each call below saves the feedback again and
            // adds one new link.
            if (review.Feedbacks != null && review.Feedbacks.Count > 0)
            {
                foreach (var feedback in review.Feedbacks)
                    InsertReviewFeedback(review.MobileID, feedback);
            }

            // Review units are handed to the review-unit service together with the whole review
            // object.
            _reviewUnitDataService.InsertUpdateReviewUnits(review);

            return review;

        }

        /// <summary>
        /// Saves the feedback first, so the link is written with feedback.MobileID as it stands
        /// after the save.
        /// </summary>
        public void InsertReviewFeedback(int reviewMobileId, Feedback feedback)
        {
            _feedbackDataService.InsertUpdateFeedback(feedback);
            InsertReviewFeedbackLink(reviewMobileId, feedback.MobileID);
        }
        /// <summary>
        /// Adds one ReviewEvidence row; a zero or negative ID on either side writes nothing. There
        /// is no duplicate check, and InsertUpdateReview clears the old links before it calls this.
        /// </summary>
        public void InsertReviewEvidence(int evidenceMobileId, int reviewMobileId)
        {
            if (evidenceMobileId > 0 && reviewMobileId > 0)
            {
                var link = new ReviewEvidence() { ReviewMobileID = reviewMobileId, EvidenceMobileID = evidenceMobileId };
                _connection.DbMain.Insert(link);
            }
        }
        /// <summary>
        /// Does the same as InsertReviewFeedback, then attaches one FeedbackEvidence to the
        /// feedback and passes it to the feedback service to store that link. The evidence ID is
        /// not checked here.
        /// </summary>
        public void InsertReviewFeedbackAndEvidence(int reviewMobileId, Feedback feedback, int evidenceMobileId)
        {
            _feedbackDataService.InsertUpdateFeedback(feedback);
            InsertReviewFeedbackLink(reviewMobileId, feedback.MobileID);

            feedback.FeedbackEvidence = new FeedbackEvidence()
            {
                FeedbackMobileID = feedback.MobileID,
                EvidenceMobileID = evidenceMobileId
            };
            _feedbackDataService.InsertFeedbackEvidenceLink(feedback);
        }

        public void DeleteReviewEvidenceLink(int reviewMobileId)
        {
            ReviewEvidence.Delete(pe => pe.ReviewMobileID == reviewMobileId);
        }
        public void DeleteReviewFeedbackLink(int reviewMobileId)
        {
            ReviewFeedback.Delete(pe => pe.ReviewMobileID == reviewMobileId);
        }
        /// <summary>
        /// Unlike InsertReviewEvidence, this does not check that the IDs are positive.
        /// </summary>
        public void InsertReviewFeedbackLink(int reviewMobileId, int feedbackMobileId)
        {
            var link = new ReviewFeedback() { ReviewMobileID = reviewMobileId, FeedbackMobileID = feedbackMobileId };
            _connection.DbMain.Insert(link);
        }

        /// <summary>
        /// Replaces the review's completed-assessment rows. All existing rows for the review are
        /// deleted first, then one new row is written per item, copying only Ref and Title. An
        /// empty list therefore clears them, and the list must not be null.
        /// </summary>
        public void InsertReviewAssessmentCompleted(int reviewMobileId, List<ReviewCompletedAssessment> reviewCompletedAssessments)
        {
            ReviewCompletedAssessment.Delete(f => f.ReviewMobileID == reviewMobileId);
            foreach (var reviewCompletedAssessment in reviewCompletedAssessments)
            {
                var link = new ReviewCompletedAssessment()
                {
                    ReviewMobileID = reviewMobileId,
                    Ref = reviewCompletedAssessment.Ref,
                    Title = reviewCompletedAssessment.Title
                };
                _connection.DbMain.Insert(link);
            }
        }

        /// <summary>
        /// Uses the same replace-all steps as the assessments, copying only CompletedUnitID; the
        /// Unit is loaded again by GetReviewCompletedUnitsByReviewMobileID.
        /// </summary>
        public void InsertReviewCompletedUnit(int reviewMobileId, List<ReviewCompletedUnit> reviewCompletedUnits)
        {
            ReviewCompletedUnit.Delete(f => f.ReviewMobileID == reviewMobileId);
            foreach (var reviewCompletedUnit in reviewCompletedUnits)
            {
                var link = new ReviewCompletedUnit()
                {
                    ReviewMobileID = reviewMobileId,
                    CompletedUnitID = reviewCompletedUnit.CompletedUnitID
                };
                _connection.DbMain.Insert(link);
            }
        }

        /// <summary>
        /// All non-trashed reviews for every user, newest CreatedOn first.
        /// </summary>
        public List<Review> GetAllReviews()
        {
            var reviews = _connection.DbMain.Review.Where(k => !k.IsTrashed).OrderByDescending(o => o.CreatedOn).ToList();
            return reviews;
        }

        /// <summary>
        /// An assessor or trainee assessor viewing themselves gets the reviews they assess, and a
        /// learner viewing themselves gets their own. Any other pairing returns reviews where
        /// forUser is the assessor and currentUser the learner. Example: forUser 5 as assessor
        /// viewed by currentUser 9 → AssessorID 5 and LearnerID 9. If either user is null it
        /// returns null, not an empty list.
        /// </summary>
        public List<Review> GetAllReviews(User forUser, User currentUser)
        {
            if (forUser != null && currentUser != null)
            {
                var isCurrentUser = forUser.ID == currentUser.ID;
                if ((forUser.Role == RoleType.Assessor || forUser.Role == RoleType.TraineeAssessor) && isCurrentUser)
                {
                    var reviews = _connection.DbMain.Review
						.Where(k => k.AssessorID == forUser.ID && !k.IsTrashed).OrderByDescending(o => o.CreatedOn).ToList();
                    return reviews;
                }
                else if (forUser.Role == RoleType.Learner && isCurrentUser)
                {
                    var reviews = _connection.DbMain.Review
                        .Where(k => k.LearnerID == forUser.ID && !k.IsTrashed).OrderByDescending(o => o.CreatedOn).ToList();
                    return reviews;
                }
                else
                {
                    var reviews = _connection.DbMain.Review
						.Where(k => k.AssessorID == forUser.ID && k.LearnerID == currentUser.ID && !k.IsTrashed).OrderByDescending(o => o.CreatedOn).ToList();
                    return reviews;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same role branches as GetAllReviews, limited to Scheduled reviews not yet
        /// marked SyncReady and ordered by ScheduledFor, latest first.
        /// </summary>
        public List<Review> GetAllScheduledReviews(User forUser, User currentUser)
        {
            if (forUser != null && currentUser != null)
            {
                var isCurrentUser = forUser.ID == currentUser.ID;
                if ((forUser.Role == RoleType.Assessor || forUser.Role == RoleType.TraineeAssessor) && isCurrentUser)
                {
                    var reviews = Review.Where(k => k.AssessorID == forUser.ID && k.Status == ReviewStatus.Scheduled && !k.SyncReady && !k.IsTrashed).OrderByDescending(o => o.ScheduledFor).ToList();
                    return reviews;
                }
                else if (forUser.Role == RoleType.Learner && isCurrentUser)
                {
                    var reviews = Review.Where(k => k.LearnerID == forUser.ID && k.Status == ReviewStatus.Scheduled && !k.SyncReady && !k.IsTrashed).OrderByDescending(o => o.ScheduledFor).ToList();
                    return reviews;
                }
                else
                {
                    var reviews = Review.Where(k => k.AssessorID == forUser.ID && k.LearnerID == currentUser.ID && k.Status == ReviewStatus.Scheduled && !k.SyncReady && !k.IsTrashed).OrderByDescending(o => o.ScheduledFor).ToList();
                    return reviews;
                }
            }
            return null;
        }

        /// <summary>
        /// In the assessor branches this returns Started or LearnerSigned reviews; a learner
        /// viewing themselves gets AssessorSigned ones. SyncReady rows are left out.
        /// </summary>
        public List<Review> GetAllStartedReviews(User forUser, User currentUser)
        {
            if (forUser != null && currentUser != null)
            {
                var isCurrentUser = forUser.ID == currentUser.ID;
                if ((forUser.Role == RoleType.Assessor || forUser.Role == RoleType.TraineeAssessor) && isCurrentUser)
                {
                    var reviews = Review.Where(k => k.AssessorID == forUser.ID && (k.Status == ReviewStatus.Started || k.Status == ReviewStatus.LearnerSigned) && !k.SyncReady && !k.IsTrashed).OrderByDescending(o => o.ScheduledFor).ToList();
                    return reviews;
                }
                else if (forUser.Role == RoleType.Learner && isCurrentUser)
                {
                    var reviews = Review.Where(k => k.LearnerID == forUser.ID && k.Status == ReviewStatus.AssessorSigned && !k.SyncReady && !k.IsTrashed).OrderByDescending(o => o.ScheduledFor).ToList();
                    return reviews;
                }
                else
                {
                    var reviews = Review.Where(k => k.AssessorID == forUser.ID && k.LearnerID == currentUser.ID && (k.Status == ReviewStatus.Started || k.Status == ReviewStatus.LearnerSigned) && !k.SyncReady && !k.IsTrashed).OrderByDescending(o => o.ScheduledFor).ToList();
                    return reviews;
                }
            }
            return null;
        }

        /// <summary>
        /// Mirrors the scheduled and started lists, but for rows already marked SyncReady. Assessor
        /// branches include Scheduled, Started and LearnerSigned, and the learner branch only
        /// AssessorSigned.
        /// </summary>
        public List<Review> GetAllSyncReadyReviews(User forUser, User currentUser)
        {
            if (forUser != null && currentUser != null)
            {
                var isCurrentUser = forUser.ID == currentUser.ID;
                if ((forUser.Role == RoleType.Assessor || forUser.Role == RoleType.TraineeAssessor) && isCurrentUser)
                {
                    var reviews = Review.Where(k => k.AssessorID == forUser.ID && (k.Status == ReviewStatus.Scheduled || k.Status == ReviewStatus.Started || k.Status == ReviewStatus.LearnerSigned) && k.SyncReady && !k.IsTrashed).OrderByDescending(o => o.ScheduledFor).ToList();
                    return reviews;
                }
                else if (forUser.Role == RoleType.Learner && isCurrentUser)
                {
                    var reviews = Review.Where(k => k.LearnerID == forUser.ID && k.Status == ReviewStatus.AssessorSigned && k.SyncReady && !k.IsTrashed).OrderByDescending(o => o.ScheduledFor).ToList();
                    return reviews;
                }
                else
                {
                    var reviews = Review.Where(k => k.AssessorID == forUser.ID && k.LearnerID == currentUser.ID && (k.Status == ReviewStatus.Scheduled || k.Status == ReviewStatus.Started || k.Status == ReviewStatus.LearnerSigned) && k.SyncReady && !k.IsTrashed).OrderByDescending(o => o.ScheduledFor).ToList();
                    return reviews;
                }
            }
            return null;
        }

        public List<ReviewCompletedAssessment> GetReviewCompletedAssessmentsByReviewMobileID(int reviewMobileId)
        {
            return ReviewCompletedAssessment.Where(af => af.ReviewMobileID == reviewMobileId).ToList();
        }

        /// <summary>
        /// Loads the completed-unit rows and attaches each one's Unit through the unit service,
        /// looked up by CompletedUnitID.
        /// </summary>
        public List<ReviewCompletedUnit> GetReviewCompletedUnitsByReviewMobileID(int reviewMobileId)
        {
            var ru = ReviewCompletedUnit.Where(af => af.ReviewMobileID == reviewMobileId).ToList();
            foreach (var r in ru)
            {
                if (r != null)
                {
                    r.Unit = _unitDataService.GetUnitById(r.CompletedUnitID);
                }
            }
            return ru;
        }
        /// <summary>
        /// Adds a link row without deleting any existing ones, so calling it twice with the same
        /// pair writes two rows.
        /// </summary>
        public void InsertUpdateReviewFeedbackLink(Feedback feedback, Review review)
        {
            _connection.DbMain.Insert(new ReviewFeedback() { ReviewMobileID = review.MobileID, FeedbackMobileID = feedback.MobileID });
        }


        /// <summary>
        /// Deletes every review row with this MobileID, trashed or not, then its evidence and
        /// feedback links. Completed-assessment, completed-unit and form rows are left as they are.
        /// </summary>
        public void DeleteReview(Review review)
        {
            Review.Delete(a => a.MobileID == review.MobileID);

            // remove evidence links as well
            DeleteReviewEvidenceLink(review.MobileID);
            DeleteReviewFeedbackLink(review.MobileID);
        }

        /// <summary>
        /// A null or empty list does nothing.
        /// </summary>
        public void DeleteReviews(List<Review> reviews)
        {
            if (reviews != null && reviews.Count > 0)
            {
                foreach (var review in reviews)
                    DeleteReview(review);
            }
        }

        public void DeleteReviewAndChildren(Review review)
        {
            _connection.DbMain.Delete(review);
        }

        /// <summary>
        /// Removes every feedback-evidence link that points to this evidence and then trashes the
        /// evidence. ReviewEvidence links are not touched here.
        /// </summary>
        public void TrashReviewEvidence(Evidence evidence)
        {
            if (evidence != null)
            {
                FeedbackEvidence.Delete(f => f.EvidenceMobileID == evidence.MobileID);
                _evidenceDataService.Trash(evidence);
            }
        }

        /// <summary>
        /// Unlinks this evidence from every review at once; a non-positive ID does nothing.
        /// </summary>
        public void RemoveReviewEvidenceLinks(int evidenceMobileId)
        {
            if (evidenceMobileId > 0)
            {
                ReviewEvidence.Delete(a => a.EvidenceMobileID == evidenceMobileId);
            }
        }

        /// <summary>
        /// Unlike FetchFeedback, feedback without live evidence is left out entirely. Each result
        /// wraps one feedback and a one-item evidence list, tagged with the review's MobileID.
        /// </summary>
        public List<ReviewFeedbackEvidence> GetReviewFeedbackEvidence(int mobileId)
        {
            var results = new List<ReviewFeedbackEvidence>();
            var links = GetFeedbackLinksForReview(mobileId);
            if (links != null)
            {
                foreach (var link in links)
                {
                    var resultsItem = new ReviewFeedbackEvidence();
                    var feedback = _feedbackDataService.GetFeedbackByMobileID(link.FeedbackMobileID);
                    if (feedback != null)
                    {
                        feedback.FeedbackEvidence = GetFeedbackEvidenceLinkForReview(feedback.MobileID);
                        if (feedback.FeedbackEvidence != null)
                        {
                            feedback.Evidence = _evidenceDataService.GetEvidenceByMobileIDExcludeTrashed(feedback.FeedbackEvidence.EvidenceMobileID);
                            if (feedback.Evidence != null)
                            {
                                resultsItem.ReviewMobileId = mobileId;
                                resultsItem.Feedback = feedback;
                                resultsItem.Evidence = new List<Evidence>() { feedback.Evidence };
                                results.Add(resultsItem);
                            }
                        }
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Unlinks only the listed evidence from this review, one delete per item; other links for
        /// the review stay.
        /// </summary>
        public void RemoveReviewEvidenceLinksByMobileID(int reviewMobileId, List<Evidence> evidences)
        {
            if (evidences != null && evidences.Count > 0 && reviewMobileId > 0)
            {
                foreach (var evidence in evidences)
                {
                    ReviewEvidence.Delete(a => a.ReviewMobileID == reviewMobileId && a.EvidenceMobileID == evidence.MobileID);
                }
            }
        }

        /// <summary>
        /// Does the same as the method above for control-data evidence links, keyed by the control
        /// data's MobileID.
        /// </summary>
        public void RemoveReviewCDFEvidenceLinksByMobileID(int controlDataMobileId, List<Evidence> evidences)
        {
            if (evidences != null && evidences.Count > 0 && controlDataMobileId > 0)
            {
                foreach (var evidence in evidences)
                {
                    ControlDataEvidence.Delete(a => a.ControlDataMobileID == controlDataMobileId && a.EvidenceMobileID == evidence.MobileID);
                }
            }
        }

        public List<ControlDataEvidence> GetControlDataEvidence(int mobileId)
        {
            return new List<ControlDataEvidence>();
        }

        /// <summary>
        /// Mirrors InsertReviewEvidence for control data: both IDs must be positive or nothing is
        /// written.
        /// </summary>
        public void InsertCDFEvidence(int evidenceMobileId, int controlDataMobileId)
        {
            if (evidenceMobileId > 0 && controlDataMobileId > 0)
            {
                var link = new ControlDataEvidence() { ControlDataMobileID = controlDataMobileId, EvidenceMobileID = evidenceMobileId };
                _connection.DbMain.Insert(link);
            }
        }

        /// <summary>
        /// Clears all evidence links of one control-data record; a non-positive ID does nothing.
        /// </summary>
        public void RemoveCDFEvidenceLinks(int controlMobileId)
        {
            if (controlMobileId > 0)
            {
                ControlDataEvidence.Delete(a => a.ControlDataMobileID == controlMobileId);
            }
        }

        /// <summary>
        /// Writes the object as it is, without the existence check or the link rebuilding that
        /// InsertUpdateReview does.
        /// </summary>
        public void UpdateReview(Review review)
        {
            _connection.DbMain.Update(review);
        }

        /// <summary>
        /// GetReviewByMobileID excludes trashed reviews, so the review is looked up directly here.
        /// </summary>
        public void UpdateReviewID(int mobileId, int id)
        {
            var review = Review.FirstOrDefault(e => e.MobileID == mobileId);
            // An unknown MobileID is ignored without any error.
            if (review == null)
            {
                return;
            }
            // Stores the server ID on the row, so a later CheckReviewExists can match it by ID.
            review.ID = id;
            _connection.DbMain.Update(review);
        }

        /// <summary>
        /// Uses the same lookup as CheckReviewExists, but trashed state is not considered. A match
        /// by server ID copies the stored MobileID onto the passed type.
        /// </summary>
        public bool CheckReviewTypeExists(ReviewType reviewType, int OrganisationID)
        {
            if (reviewType.MobileID > 0)
            {
                var t = ReviewType.FirstOrDefault(e => e.MobileID == reviewType.MobileID);
                return t != null && t.MobileID > 0;
            }
            else
            {
                var t = ReviewType.FirstOrDefault(e => e.ID == reviewType.ID);
                if (t != null && t.ID > 0)
                {
                    reviewType.MobileID = t.MobileID;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// A type arriving with OrganisationID 0 is given the passed organisation before the save;
        /// a non-zero value is kept. Example: a type with OrganisationID 0 saved with 3 → stored
        /// under 3.
        /// </summary>
        public ReviewType InsertUpdateReviewType(ReviewType reviewType, int OrganisationID)
        {
            if (reviewType.OrganisationID == 0)
            {
                reviewType.OrganisationID = OrganisationID;
            }

            if (CheckReviewTypeExists(reviewType, OrganisationID))
            {
                _connection.DbMain.Update(reviewType);
            }
            else
            {
                _connection.DbMain.Insert(reviewType);
            }

            return reviewType;
        }

        public List<ReviewType> GetReviewTypesByOrganisationID(int organisationId)
        {
            return ReviewType.Where(rt => rt.OrganisationID == organisationId).ToList();
        }

        /// <summary>
        /// Returns the first row flagged IsDefault for the organisation, or null when there is
        /// none.
        /// </summary>
        public ReviewType GetDefaultReviewTypeByOrganisationID(int organisationId)
        {
            return ReviewType.FirstOrDefault(rt => rt.OrganisationID == organisationId && rt.IsDefault);
        }

        /// <summary>
        /// Removes every review type of the organisation, default included.
        /// </summary>
        public void DeleteReviewTypesByOrganisationID(int organisationId)
        {
            ReviewType.Delete(rt => rt.OrganisationID == organisationId);
        }
    }
}
