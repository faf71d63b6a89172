/*
 * Stores and reads the review units that belong to a review, keyed by the review's MobileID in the
 * local SQLite database. Units are either upserted one by one, through a lookup that matches on
 * MobileID when it is positive and otherwise on server ID, or replaced wholesale by deleting every
 * unit under a review and inserting the new list. Reads filter the ReviewUnit table by
 * ReviewMobileID, and one of them pairs each unit with its Unit row. All table access goes through
 * the shared connection's DbMain.
 */
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using Meldaro.Services.Database.Interfaces;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Meldaro.Services.Database
{
	public class ReviewUnitDataService : IReviewUnitDataService
	{
		private readonly IDatabaseConnectionService _connection;
		private readonly IUserDataService _userDataService;
        private readonly IWrittenQuestionFormDataService _writtenQuestionFormDataService;

		TableQuery<Review> Review => _connection.DbMain.Review;
        TableQuery<ReviewUnit> ReviewUnit => _connection.DbMain.ReviewUnit;
        TableQuery<ReviewEvidence> ReviewEvidence => _connection.DbMain.ReviewEvidence;
        TableQuery<DocumentVersion> DocumentVersion => _connection.DbMain.DocumentVersion;
        TableQuery<FeedbackEvidence> FeedbackEvidence => _connection.DbMain.FeedbackEvidence;
        TableQuery<Evidence> Evidence => _connection.DbMain.Evidence;

        public ReviewUnitDataService(
            IDatabaseConnectionService databaseConnectionService,
            IWrittenQuestionFormDataService writtenQuestionFormDataService,
            IUserDataService userDataService
        )
		{
			_connection = databaseConnectionService;
            _writtenQuestionFormDataService = writtenQuestionFormDataService;
            _userDataService = userDataService;
        }			

		/// <summary>
		/// Decides between update and insert for a unit within one review. A positive MobileID is
		/// matched directly; otherwise the server ID is matched and, on a hit, the stored MobileID
		/// is copied onto the incoming unit so the later Update targets that row. Example: incoming
		/// MobileID 0 and ID 7, with a stored row of MobileID 12 under the same review, gives
		/// MobileID 12 and true.
		/// </summary>
		private bool CheckReviewUnitExists(ReviewUnit reviewUnit, int reviewMobileId)
		{
            ReviewUnit existingReviewUnit = null;

            if (reviewUnit.MobileID > 0) {
                existingReviewUnit = _connection.DbMain.ReviewUnit.FirstOrDefault(
                    e => e.MobileID == reviewUnit.MobileID && e.ReviewMobileID == reviewMobileId);

                return existingReviewUnit != null && existingReviewUnit.MobileID > 0;
            } else {
                existingReviewUnit = _connection.DbMain.ReviewUnit.FirstOrDefault(
                    e => e.ID == reviewUnit.ID && e.ReviewMobileID == reviewMobileId);

                if (existingReviewUnit != null && existingReviewUnit.ID > 0) {
                    reviewUnit.MobileID = existingReviewUnit.MobileID;
                    return true;
                } else
                    return false;
            }			
		}

		/// <summary>
		/// A null or empty list does nothing. Update runs only when CheckReviewUnitExists reports a
		/// match, and that check may have just filled in the unit's MobileID.
		/// </summary>
		public void InsertUpdateReviewUnits(Review review)
		{
			if (review.ReviewUnits != null && review.ReviewUnits.Count > 0)
			{
				foreach (var ru in review.ReviewUnits)
				{                    
                    if (CheckReviewUnitExists(ru, review.MobileID))
					{
						_connection.DbMain.Update(ru);
					}
					else
					{						
						_connection.DbMain.Insert(ru);
					}      
				}
			}
		}

        public void InsertReviewUnit(int reviewMobileID, Review review)
        {
            // first delete all the review units that were already stored for the same review
            // otherwise the data will be duplicated.
            try
            {
                // Without a positive reviewMobileID there are no stored units to clear.
                if (reviewMobileID > 0)
                {
                    ReviewUnit.Delete(ru => ru.ReviewMobileID == reviewMobileID);
                }

            } catch(Exception ex)
            {
                // A failed delete is written to the console, and the method goes on to the
                // inserts.
                Console.WriteLine(ex);
            }

            // A null list leaves the review with no stored units once the delete has run.
            if (review.ReviewUnits != null)
            {
                foreach (var ru in review.ReviewUnits)
                {
                    // Units are attached to reviewMobileID, the same key used for the delete.
                    ru.ReviewMobileID = reviewMobileID;
                    _connection.DbMain.Insert(ru);
                }
            }
        }

        public void UpdateReviewUnit(ReviewUnit reviewUnit)
        {
            _connection.DbMain.Update(reviewUnit);
        }

        public List<ReviewUnit> GetReviewUnitsByReviewMobileID(int reviewMobileID)
        {
            var list = _connection.DbMain.ReviewUnit.Where(ru => ru.ReviewMobileID == reviewMobileID).ToList();
            return list;
        }

        /// <summary>
        /// Pairs each stored unit with its Unit row, looked up by UnitID; Unit is null when no row
        /// matches. A null PreviousProgress is set to "0" on the returned object only, and nothing
        /// is written back to the table.
        /// </summary>
        public List<UnitReviewUnit> GetUnitReviewUnitsByReviewMobileID(int reviewMobileID)
        {
            var list = _connection.DbMain.ReviewUnit.Where(ru => ru.ReviewMobileID == reviewMobileID).ToList();
            var unitReviewUnitList = new List<UnitReviewUnit>();

            foreach (var reviewUnit in list)
            {
                var unit = _connection.DbMain.Unit.FirstOrDefault(u => u.ID == reviewUnit.UnitID);

                if (reviewUnit.PreviousProgress == null)
                    reviewUnit.PreviousProgress = "0";

                var unitReviewUnit = new UnitReviewUnit {
                    Unit= unit,
                    ReviewUnit = reviewUnit,
                };

                unitReviewUnitList.Add(unitReviewUnit);
            }

            return unitReviewUnitList;
        }

        /// <summary>
        /// Returns the same rows as GetReviewUnitsByReviewMobileID.
        /// </summary>
        public List<ReviewUnit> GeReviewUnitsByReviewMobileID(int reviewMobileID)
		{
			var list = _connection.DbMain.ReviewUnit.Where(ru => ru.ReviewMobileID == reviewMobileID).ToList();
			return list;
		}
	}
}
