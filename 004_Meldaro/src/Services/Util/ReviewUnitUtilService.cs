/*
 * Implements IReviewUnitUtilService as a class with no fields, so instances keep and share no
 * state.
 */
using Xamarin.Forms;
using Meldaro.Services.Util.Interfaces;

namespace Meldaro.Services.Util
{
    public class ReviewUnitUtilService : IReviewUnitUtilService
    {
        public ReviewUnitUtilService()
        {

        }
        public void GetReviewUnits(int ReviewMobileID)
        {
            
        }
    }
}
