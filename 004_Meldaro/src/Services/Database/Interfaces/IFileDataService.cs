/*
 * Declares a contract for DeviceFile records queued for upload: adding them, listing them per
 * entry mobile ID, setting their DeviceFileStatus, and deleting one or many.
 */
namespace Meldaro.Services.Database.Interfaces
{
    using System.Collections.Generic;

    using Meldaro.Enums;
    using Meldaro.Models.Database;

    public interface IFileDataService
    {
        void InsertFileReadyForUpload(DeviceFile fileData);

        IList<DeviceFile> GetFilesForUpload(int entryMobileId);

        void UpdateStatus(DeviceFile file, DeviceFileStatus status);

        void Delete(DeviceFile file);

        bool AreAllAttachmentsUploaded(int entryId);

        void DeleteAll(IList<DeviceFile> files);
    }
}
