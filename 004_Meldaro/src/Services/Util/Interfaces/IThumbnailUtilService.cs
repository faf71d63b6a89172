/*
 * Declares no members, so it places no requirement on implementers.
 */
namespace Meldaro.Services.Util.Interfaces
{
    public interface IThumbnailUtilService
    {
    }
}
