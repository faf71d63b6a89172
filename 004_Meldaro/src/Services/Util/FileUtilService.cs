/*
 * Turns a file from the picker, the camera or an audio recording into an Evidence record for the
 * selected learner. Each file is copied or moved into a per-organisation, per-logged-in-user,
 * per-selected-user folder under the Documents folder. The record gets MIME data and its on-disk
 * size and is handed to the evidence data service, ready for upload. The folder paths are read
 * from the app state holder on every access, so the organisation, logged-in user and selected user
 * must be set first. CreateEvidenceDirectory must run before files are written into the folder.
 * Most methods return a tuple of an AttachmentSelectionResult code and the Evidence, which is null
 * on most failure paths, and the DeviceFile methods list or delete files queued for an entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Plugin.Media;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;

namespace Meldaro.Services.Util
{
    /// <summary>
    /// Service to handle local files and uploading
    /// </summary>
    public class FileUtilService : IFileUtilService
    {
        private readonly IFileDataService _fileDataService;
        private readonly IAppStateHolder _appStateHolder;
        private readonly IEvidenceDataService _evidenceDataService;
        private readonly IMimeHelperUtilService _mimeHelperUtilService;
        private readonly IFirebaseAnalyticService _firebaseAnalyticService;
        private readonly IPermissionsUtilService _permissionsUtilService;

        /// <summary>
        /// Absolute folder for the selected learner's evidence: for organisation 7, logged-in user
        /// 12 and selected user 40 it is &lt;Documents&gt;/Evidence/7/12/40. It is rebuilt on every
        /// read, so changing SelectedUser changes where later files land.
        /// </summary>
        private string OrganisationUserEvidenceFullDirectory => Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments),
                "Evidence", _appStateHolder.OrganisationID.ToString(), _appStateHolder.LoggedInUser.ID.ToString(), _appStateHolder.SelectedUser.ID.ToString());

        /// <summary>
        /// The same folder relative to Documents, e.g. Evidence/7/12/40, and stored as
        /// Evidence.Path while FullPath holds the absolute form.
        /// </summary>
        private string OrganisationUserEvidenceShortDirectory => Path.Combine("Evidence", _appStateHolder.OrganisationID.ToString(), _appStateHolder.LoggedInUser.ID.ToString(), _appStateHolder.SelectedUser.ID.ToString());

        /// <summary>
        /// Constructor
        /// </summary>
        public FileUtilService(IFileDataService fileDataService, IEvidenceDataService evidenceDataService, IAppStateHolder appStateHolder, IMimeHelperUtilService mimeHelperUtilService, IFirebaseAnalyticService firebaseAnalyticService, IPermissionsUtilService permissionsUtilService)
        {
            _fileDataService = fileDataService;
            _evidenceDataService = evidenceDataService;
            _appStateHolder = appStateHolder;
            _mimeHelperUtilService = mimeHelperUtilService;
            _firebaseAnalyticService = firebaseAnalyticService;
            _permissionsUtilService = permissionsUtilService;
        }

        /// <summary>
        /// File Picker - allows multiple types
        /// </summary>
        /// <returns></returns>
        public async Task<Tuple<AttachmentSelectionResult, Evidence>> OpenPicker()
        {
            // Permission is checked before the picker opens; when it is refused the picker is
            // never shown and no Evidence is returned.
            if (!await _permissionsUtilService.CheckPhotosPermissions())
            {
                return new Tuple<AttachmentSelectionResult, Evidence>(AttachmentSelectionResult.PermissionsDenied, null);
            }

            FileResult file;
            try
            {
                // A cancelled pick (null) and an exception from the picker both give Unknown with
                // a null Evidence.
                file = await CameraUtilService.PickFile();
                if (file == null) //cancelled
                {
                    return new Tuple<AttachmentSelectionResult, Evidence>(AttachmentSelectionResult.Unknown, null);
                }
            }
            catch (Exception e)
            {
                return new Tuple<AttachmentSelectionResult, Evidence>(AttachmentSelectionResult.Unknown, null);
            }
   
            if (file != null)
            {
                // A name already used in the learner's directory gets a GUID suffix, so the earlier
                // evidence file is kept and this pick is still added.
                string fileName = file.FileName;
                if (File.Exists(Path.Combine(OrganisationUserEvidenceFullDirectory, fileName)))
                {
                    // For example "report.pdf" already present becomes "report_<guid>.pdf",
                    // keeping the extension so the MIME lookup below still matches.
                    fileName = Path.GetFileNameWithoutExtension(fileName) + "_" + Guid.NewGuid() + Path.GetExtension(fileName);
                }
                // Every field is built from the final, possibly renamed, file name, so FullPath,
                // FileName, Extension and the MIME values agree with the copy written below.
                var localPicture = new Evidence
                {
                    ID = 0,
                    CreatorID = _appStateHolder.LoggedInUser.ID,
                    UserID = _appStateHolder.SelectedUser.ID,
                    FullPath = Path.Combine(OrganisationUserEvidenceFullDirectory, fileName),
                    Path = OrganisationUserEvidenceShortDirectory,
                    FileName = fileName,
                    Extension = Path.GetExtension(fileName),
                    MimeType = _mimeHelperUtilService.GetMimeType(fileName),
                    MimeCategory = _mimeHelperUtilService.GetMimeCategoryFromFilename(fileName),
                    CreatedOn = DateTime.UtcNow
                };
                try
                {
                    // The picked file is copied rather than moved, because the source belongs to
                    // the picker. Creation fails if the learner's directory has not been created.
                    using var stream = await file.OpenReadAsync();
                    // FileMode.CreateNew throws if the target already exists, for example one
                    // created after the existence check above; the catch then returns Unknown.
                    using var newStream = File.Open(localPicture.FullPath, FileMode.CreateNew);
                    // Both using declarations end with the try block, so the copy is flushed and
                    // the target closed before its existence and length are read below.
                    await stream.CopyToAsync(newStream);
                }
                catch (Exception e)
                {
                    return new Tuple<AttachmentSelectionResult, Evidence>(AttachmentSelectionResult.Unknown, null);
                }
                if (localPicture != null)
                {
                    // Size is taken from the copied file on disk, and the record is stored only
                    // when that file exists; otherwise FilenameNotFound comes back with the
                    // unsaved Evidence.
                    if (localPicture.FullPath != null && File.Exists(localPicture.FullPath))
                    {
                        var localDeviceFileInfo = new FileInfo(localPicture.FullPath);
                        localPicture.Size = localDeviceFileInfo.Length;
                        // The record is stored before returning, so the caller receives Evidence
                        // already queued for upload.
                        _evidenceDataService.InsertUpdateEvidenceReadyForUpload(localPicture);
                        return new Tuple<AttachmentSelectionResult, Evidence>(AttachmentSelectionResult.Success, localPicture);
                    }
                    else
                    {
                        return new Tuple<AttachmentSelectionResult, Evidence>(AttachmentSelectionResult.FilenameNotFound, localPicture);
                    }
                }
                else
                {
                    return new Tuple<AttachmentSelectionResult, Evidence>(AttachmentSelectionResult.Unknown, null);
                }
            }
            else
            {
                return new Tuple<AttachmentSelectionResult, Evidence>(AttachmentSelectionResult.Unknown, null);
            }
        }

        /// <summary>
        /// Called when you select 'Create' and then 'Take Photo'
        /// </summary>
        /// <returns></returns>
        [Obsolete]
        public async Task<Tuple<AttachmentSelectionResult, Evidence>> OpenPhotoCamera()
        {
            // The media plugin is initialised before its capture support flag is read.
            await CrossMedia.Current.Initialize();

            // Devices without photo capture get HardwareNotCompatible before any permission
            // prompt.
            if (!CameraUtilService.IsTakePhotoSupported)
            {
                return new Tuple<AttachmentSelectionResult, Evidence>(AttachmentSelectionResult.HardwareNotCompatible, null);
            }

            // Photo capture needs the photos permission, and the result is PermissionsDenied
            // without opening the camera.
            if (!await _permissionsUtilService.CheckPhotosPermissions())
            {
                return new Tuple<AttachmentSelectionResult, Evidence>(AttachmentSelectionResult.PermissionsDenied, null);
            }

            // The captured file, or null if none was returned, goes straight to MoveMediaFile,
            // which reports a null file as FilenameNotFound.
            Plugin.Media.Abstractions.MediaFile file = await CameraUtilService.TakePhoto();

            return MoveMediaFile(file);
        }

        /// <summary>
        /// Called when you select 'Create' and then 'Take Video'
        /// </summary>
        /// <returns></returns>
        [Obsolete]
        public async Task<Tuple<AttachmentSelectionResult, Evidence>> OpenVideoCamera()
        {
            await CrossMedia.Current.Initialize();

            // Same order as photo capture: initialise, check hardware, check permission, capture,
            // then move.
            if (!CameraUtilService.IsTakeVideoSupported)
            {
                return new Tuple<AttachmentSelectionResult, Evidence>(AttachmentSelectionResult.HardwareNotCompatible, null);
            }

            // The same photos permission check guards video capture.
            if (!await _permissionsUtilService.CheckPhotosPermissions())
            {
                return new Tuple<AttachmentSelectionResult, Evidence>(AttachmentSelectionResult.PermissionsDenied, null);
            }

            Plugin.Media.Abstractions.MediaFile file = await CameraUtilService.TakeVideo();

            return MoveMediaFile(file);
        }

        /// <summary>
        /// Fetch all local files linked to the specified entryMobileId
        /// </summary>
        /// <param name="entryMobileId"></param>
        /// <returns></returns>
        public IList<DeviceFile> GetLocalFiles(int entryMobileId)
        {
            // Records queued for the entry are returned with the highest MobileID first, as a new
            // list.
            return _fileDataService.GetFilesForUpload(entryMobileId).OrderByDescending(file => file.MobileID).ToList();
        }

        /// <summary>
        /// Delete the local file
        /// </summary>
        /// <param name="file"></param>
        public void DeleteLocalFile(DeviceFile file)
        {
            // The disk file is removed before its record, so if File.Delete throws, the record
            // stays and still points at the file.
            File.Delete(Path.Combine(file.Path, file.Name));
            _fileDataService.Delete(file);
        }

        /// <summary>
        /// Removes all local files linked to the specified entryMobileId
        /// </summary>
        /// <param name="entryMobileId"></param>
        public void RemoveAllLocalFilesForUpload(int entryMobileId)
        {
            // ForEach runs over the list built by GetLocalFiles, not the data store, so deleting
            // records while iterating does not change the collection being walked.
            GetLocalFiles(entryMobileId).ForEach(DeleteLocalFile);
        }

        /// <summary>
        /// Moves the captured media file into the evidence directory and stores it ready for upload.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public Tuple<AttachmentSelectionResult, Evidence> MoveMediaFile(Plugin.Media.Abstractions.MediaFile file)
        {
            // A null MediaFile or null Path leaves filename null, and the method returns
            // FilenameNotFound before touching the disk.
            string filename = Path.GetFileName(file?.Path);
            if (filename == null)
            {
                return new Tuple<AttachmentSelectionResult, Evidence>(AttachmentSelectionResult.FilenameNotFound, null);
            }

            // The captured name is used as is, with no clash check; File.Move throws when the
            // target already exists, and that lands in the catch below.
            var localPicture = new Evidence
            {
                ID = 0,
                CreatorID = _appStateHolder.LoggedInUser.ID,
                UserID = _appStateHolder.SelectedUser.ID,
                FullPath = Path.Combine(OrganisationUserEvidenceFullDirectory, filename),
                Path = OrganisationUserEvidenceShortDirectory,
                FileName = filename,
                Extension = Path.GetExtension(filename),
                MimeType = _mimeHelperUtilService.GetMimeType(filename),
                MimeCategory = _mimeHelperUtilService.GetMimeCategoryFromFilename(filename),
                CreatedOn = DateTime.UtcNow
            };

            try
            {
                // Moving, not copying, takes the capture out of its original location, so after
                // success only the evidence-folder copy exists.
                File.Move(file.Path, localPicture.FullPath);
            }
            catch
            {
                // Any failure to move, such as a missing evidence folder or an existing target, is
                // reported as CantMoveToLocalDirectory with no Evidence.
                return new Tuple<AttachmentSelectionResult, Evidence>(AttachmentSelectionResult.CantMoveToLocalDirectory, null);
            }

            if (localPicture != null)
            {
                // Size comes from the moved file, and the record is stored only when it is found
                // at FullPath.
                if (localPicture.FullPath != null && File.Exists(localPicture.FullPath))
                {
                    var localDeviceFileInfo = new FileInfo(localPicture.FullPath);
                    localPicture.Size = localDeviceFileInfo.Length;
                    _evidenceDataService.InsertUpdateEvidenceReadyForUpload(localPicture);
                    return new Tuple<AttachmentSelectionResult, Evidence>(AttachmentSelectionResult.Success, localPicture);
                }
                else
                {
                    return new Tuple<AttachmentSelectionResult, Evidence>(AttachmentSelectionResult.FilenameNotFound, localPicture);
                }
            }
            else
            {
                return new Tuple<AttachmentSelectionResult, Evidence>(AttachmentSelectionResult.FilenameNotFound, localPicture);
            }
        }

        /// <summary>
        /// Moves the file at the given path into the evidence directory and stores it ready for upload.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public Tuple<AttachmentSelectionResult, Evidence> MoveFile(string filePath)
        {
            // Works like MoveMediaFile but takes a plain path; a null path gives a null filename
            // and FilenameNotFound.
            string filename = Path.GetFileName(filePath);
            if (filename == null)
            {
                return new Tuple<AttachmentSelectionResult, Evidence>(AttachmentSelectionResult.FilenameNotFound, null);
            }

            var localPicture = new Evidence
            {
                ID = 0,
                CreatorID = _appStateHolder.LoggedInUser.ID,
                UserID = _appStateHolder.SelectedUser.ID,
                FullPath = Path.Combine(OrganisationUserEvidenceFullDirectory, filename),
                Path = OrganisationUserEvidenceShortDirectory,
                FileName = filename,
                Extension = Path.GetExtension(filename),
                MimeType = _mimeHelperUtilService.GetMimeType(filename),
                MimeCategory = _mimeHelperUtilService.GetMimeCategoryFromFilename(filename),
                CreatedOn = DateTime.UtcNow
            };
            
            try
            {
                // The source file at filePath no longer exists there after a successful move.
                File.Move(filePath, localPicture.FullPath);
            }
            catch
            {
                return new Tuple<AttachmentSelectionResult, Evidence>(AttachmentSelectionResult.CantMoveToLocalDirectory, null);
            }

            if (localPicture != null)
            {
                if (localPicture.FullPath != null && File.Exists(localPicture.FullPath))
                {
                    var localDeviceFileInfo = new FileInfo(localPicture.FullPath);
                    localPicture.Size = localDeviceFileInfo.Length;
                    _evidenceDataService.InsertUpdateEvidenceReadyForUpload(localPicture);
                    return new Tuple<AttachmentSelectionResult, Evidence>(AttachmentSelectionResult.Success, localPicture);
                }
                else
                {
                    return new Tuple<AttachmentSelectionResult, Evidence>(AttachmentSelectionResult.FilenameNotFound, localPicture);
                }
            }
            else
            {
                return new Tuple<AttachmentSelectionResult, Evidence>(AttachmentSelectionResult.FilenameNotFound, localPicture);
            }
        }

        /// <summary>
        /// Builds a unique WAV path in the selected learner's folder, e.g.
        /// &lt;Documents&gt;/Evidence/7/12/40/&lt;guid&gt;.wav; nothing is created on disk, so the
        /// folder must already exist before anything writes there.
        /// </summary>
        public string CreateAudioFilePathForLoggedInUser()
        {
            Guid guid = Guid.NewGuid();
            string filenameWithoutPath = guid.ToString() + ".wav";
            return Path.Combine(OrganisationUserEvidenceFullDirectory, filenameWithoutPath);
        }

        /// <summary>
        /// Only the file name is taken from path, and FullPath is rebuilt under the current
        /// evidence folder, so the audio must already be there. Nothing is moved, and null is
        /// returned when the file is not found.
        /// </summary>
        public Models.Database.Evidence SaveAudioFile(string path)
        {
            string filename = Path.GetFileName(path);
            var localPicture = new Evidence
            {
                ID = 0,
                CreatorID = _appStateHolder.LoggedInUser.ID,
                UserID = _appStateHolder.SelectedUser.ID,
                FullPath = Path.Combine(OrganisationUserEvidenceFullDirectory, filename),
                Path = OrganisationUserEvidenceShortDirectory,
                FileName = filename,
                Extension = Path.GetExtension(filename),
                MimeType = _mimeHelperUtilService.GetMimeType(filename),
                MimeCategory = _mimeHelperUtilService.GetMimeCategoryFromFilename(filename),
                CreatedOn = DateTime.UtcNow
            };

            if (localPicture != null)
            {
                if (localPicture.FullPath != null && File.Exists(localPicture.FullPath))
                {
                    var localDeviceFileInfo = new FileInfo(localPicture.FullPath);
                    localPicture.Size = localDeviceFileInfo.Length;
                    _evidenceDataService.InsertUpdateEvidenceReadyForUpload(localPicture);
                    return localPicture;
                }
            }
            return null;
        }

        /// <summary>
        /// One level above the per-learner folder, with no selected user, e.g.
        /// &lt;Documents&gt;/Evidence/7/12, so it spans every learner of the logged-in user.
        /// </summary>
        public string FetchEvidencePathForLoggedInUser()
        {
            return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments),
                "Evidence", _appStateHolder.OrganisationID.ToString(), _appStateHolder.LoggedInUser.ID.ToString());
        }

        public bool CreateEvidenceDirectory()
        {
            var path = OrganisationUserEvidenceFullDirectory;
            // GetDirectoryName returns the parent of the learner folder; a null or empty parent
            // returns false without creating anything.
            if (string.IsNullOrEmpty(System.IO.Path.GetDirectoryName(path)))
                return false;

            // CreateDirectory creates every missing level of the path and does nothing when the
            // folder already exists.
            Directory.CreateDirectory(path);

            System.IO.Path.GetDirectoryName(path);

            if (string.IsNullOrEmpty(path))
                return false;

            return true;
        }
    }
}
