/*
 * Declares file handling for evidence. The three async pickers, MoveMediaFile and MoveFile all
 * return an AttachmentSelectionResult paired with an Evidence, so the result and the evidence
 * arrive together. Local device files are listed and removed by entry mobile id.
 */
using System;
using System.Collections.Generic;
using Meldaro.Models.Database;
using Meldaro.Enums;
using Plugin.Media.Abstractions;
using System.Threading.Tasks;

namespace Meldaro.Services.Util.Interfaces
{
    public interface IFileUtilService
    {
        Task<Tuple<AttachmentSelectionResult, Evidence>> OpenPicker();
        Task<Tuple<AttachmentSelectionResult, Evidence>> OpenPhotoCamera();
        Task<Tuple<AttachmentSelectionResult, Evidence>> OpenVideoCamera();

        IList<DeviceFile> GetLocalFiles(int entryMobileId);
        void DeleteLocalFile(DeviceFile file);
        void RemoveAllLocalFilesForUpload(int entryMobileId);

        string CreateAudioFilePathForLoggedInUser();
        string FetchEvidencePathForLoggedInUser();

        Evidence SaveAudioFile(string path);
        bool CreateEvidenceDirectory();

        Tuple<AttachmentSelectionResult, Evidence> MoveMediaFile(MediaFile file);
        Tuple<AttachmentSelectionResult, Evidence> MoveFile(string filePath);
    }
}
