/*
 * Wraps the Plugin.Media camera and the Xamarin.Essentials file picker in static helpers that
 * capture a full-size photo or a high-quality video into a "Temp" directory under a fresh GUID
 * name, or let the user pick a file. No state is kept between calls.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Meldaro.Services.Util
{
    public class CameraUtilService
    {
        /// <summary>
        /// Both properties need a camera to be present and the matching capture mode to be
        /// supported, so check them before calling TakePhoto or TakeVideo.
        /// </summary>
        public static bool IsTakePhotoSupported => CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported;

        public static bool IsTakeVideoSupported => CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakeVideoSupported;

        /// <summary>
        /// A new GUID string per call gives each capture a distinct file name, so captures in the
        /// "Temp" directory do not overwrite each other.
        /// </summary>
        private static string GetGuid()
        {
            Guid newGuid = Guid.NewGuid();
            return newGuid.ToString();
        }

        /// <summary>
        /// The rear camera is the default and the photo is not copied to the device album.
        /// </summary>
        public static Task<MediaFile> TakePhoto()
        {
            return CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
            {
                Directory = "Temp",
                Name = $"{GetGuid()}",
                SaveToAlbum = false,
                PhotoSize = PhotoSize.Full,
                DefaultCamera = CameraDevice.Rear,
                SaveMetaData = true
            });
        }

        public static Task<MediaFile> TakeVideo()
        {
            string fileName = $"{GetGuid()}";

            return CrossMedia.Current.TakeVideoAsync(new StoreVideoOptions
            {
                Directory = "Temp",
                Name = $"{fileName}",
                SaveToAlbum = false,
                PhotoSize = PhotoSize.Full,
                Quality = VideoQuality.High,
                DefaultCamera = CameraDevice.Rear,
                AllowCropping = true,
                SaveMetaData = true
            });
        }

        /// <summary>
        /// Uses the picker's default options, which allow one file of any type.
        /// </summary>
        public static Task<FileResult> PickFile()
        {
            return FilePicker.PickAsync();
        }
    }
}
