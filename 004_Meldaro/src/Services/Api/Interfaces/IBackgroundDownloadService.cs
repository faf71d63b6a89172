/*
 * Declares one operation that downloads a given file onto the device.
 */
using Meldaro.Models.Models;

namespace Meldaro.Services.Api.Interfaces
{
    public interface IBackgroundDownloadService
    {
        void DownloadFileToDevice(File file);
    }
}
