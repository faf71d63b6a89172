/*
 * One void method taking an int; callers get no result back.
 */
namespace Meldaro.Services.Util.Interfaces
{
    public interface IReviewUnitUtilService
    {
        void GetReviewUnits(int ReviewMobileID);
    }
}
