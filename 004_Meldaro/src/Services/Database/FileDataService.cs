/*
 * Tracks DeviceFile records queued for upload in the local database. Files enter with status
 * ReadyToUpload through InsertFileReadyForUpload, are fetched per entry by GetFilesForUpload, and
 * leave either through a status change or deletion.
 */
using System.Collections.Generic;
using System.Linq;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using SQLite;
using Xamarin.Forms.Internals;

namespace Meldaro.Services.Database
{
    public class FileDataService : IFileDataService
    {
        private readonly IDatabaseConnectionService _connection;
        TableQuery<DeviceFile> DeviceFiles => _connection.DbMain.DeviceFile;

        public FileDataService(IDatabaseConnectionService connection)
        {
            _connection = connection;
        }

        public IList<DeviceFile> GetFilesForUpload(int entryMobileId)
        {
            return DeviceFiles.Where(file => file.Status == DeviceFileStatus.ReadyToUpload && file.EntryMobileId == entryMobileId)
                .ToList();
        }

        /// <summary>
        /// Returns true only when no DeviceFile row of any status exists for this author, so a row
        /// kept with a non-upload status still counts as outstanding.
        /// </summary>
        public bool AreAllAttachmentsUploaded(int userId)
        {
            var first = DeviceFiles.FirstOrDefault(file => file.AuthorId == userId);
            return first == null;
        }

        /// <summary>
        /// Overwrites any status the caller set before inserting.
        /// </summary>
        public void InsertFileReadyForUpload(DeviceFile fileData)
        {
            fileData.Status = DeviceFileStatus.ReadyToUpload;
            _connection.DbMain.Insert(fileData);
        }

        public void UpdateStatus(DeviceFile file, DeviceFileStatus status)
        {
            file.Status = status;
            _connection.DbMain.Update(file);
        }

        public void Delete(DeviceFile file)
        {
            _connection.DbMain.Delete(file);
        }

        public void DeleteAll(IList<DeviceFile> files)
        {
            // Deletes the files one at a time through Delete.
            files.ForEach(Delete);
        }
    }
}
