/*
 * An empty contract: implementing it requires no members.
 */
namespace Meldaro.Services.Database.Interfaces
{
    public interface IThumbnailDataService
    {
    }
}
