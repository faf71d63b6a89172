/*
 * Declares storage of review units: inserting or saving them from a Review, updating one
 * ReviewUnit, and reading ReviewUnit or UnitReviewUnit lists by review mobile ID.
 */
namespace Meldaro.Services.Database.Interfaces
{
    using System.Collections.Generic;

    using Meldaro.Models.Database;
    using Meldaro.Models.Models;

    public interface IReviewUnitDataService
    {
        void InsertReviewUnit(int reviewMobileID, Review review);
		
        void InsertUpdateReviewUnits(Review review);

        void UpdateReviewUnit(ReviewUnit reviewUnit);

        List<ReviewUnit> GetReviewUnitsByReviewMobileID(int reviewMobileId);

        List<UnitReviewUnit> GetUnitReviewUnitsByReviewMobileID(int reviewMobileID);
    }
}
