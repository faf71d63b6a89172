/*
 * Holds a thumbnail data service and the shared app state holder, both supplied to its
 * constructor, and defines no other members.
 */
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;

namespace Meldaro.Services.Util
{
    public class ThumbnailUtilService : IThumbnailUtilService
    {
        private readonly IThumbnailDataService _thumbnailDataService;
        private readonly IAppStateHolder _appStateHolder;

        public ThumbnailUtilService(IThumbnailDataService thumbnailDataService, IAppStateHolder appStateHolder)
        {
            _thumbnailDataService = thumbnailDataService;
            _appStateHolder = appStateHolder;
        }
    }
}
