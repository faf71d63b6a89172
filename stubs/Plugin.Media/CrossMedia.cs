// Stand-in for Xam.Plugin.Media (not served): the camera calls the app makes. The camera here is
// a plain device camera that captures a small blank frame (or a short clip) into the file the
// options name, as the plug-in stores it under the app's documents.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    /// <summary>
    /// Answers the app's camera calls without a camera: each photo or video request at once writes
    /// the same fixed bytes to a file under the personal folder's Pictures or Movies, the options'
    /// Directory and Name (or a new GUID), and returns its path.
    /// </summary>
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaImplementation();
    }

    internal class MediaImplementation : IMedia
    {
        // A 2x2 white JPEG, the frame this camera sees.
        private static readonly byte[] Frame = Convert.FromBase64String(
            "/9j/4AAQSkZJRgABAQAAAQABAAD/2wBDABALDA4MChAODQ4SERATGCgaGBYWGDEjJR0oOjM9PDkzODdASFxOQERXRTc4UG1RV19iZ2hnPk1xeXBkeFxlZ2P/wAALCAACAAIBAREA/8QAFAABAAAAAAAAAAAAAAAAAAAAB//EABQQAQAAAAAAAAAAAAAAAAAAAAD/2gAIAQEAAD8AQH//2Q==");

        /// <summary>
        /// True on every device here, whereas the plug-in reports whether the device has a camera.
        /// </summary>
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsTakeVideoSupported => true;

        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            return Task.FromResult(Capture(options, "Pictures", ".jpg"));
        }

        public Task<MediaFile> TakeVideoAsync(StoreVideoOptions options)
        {
            return Task.FromResult(Capture(options, "Movies", ".mp4"));
        }

        private static MediaFile Capture(StoreCameraMediaOptions options, string folder, string extension)
        {
            var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), folder, options.Directory ?? "");
            Directory.CreateDirectory(directory);
            var name = string.IsNullOrEmpty(options.Name) ? Guid.NewGuid().ToString() : options.Name;
            if (!Path.HasExtension(name))
            {
                name += extension;
            }
            var path = Path.Combine(directory, name);
            File.WriteAllBytes(path, Frame);
            return new MediaFile(path);
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsTakeVideoSupported { get; }
        Task<bool> Initialize();
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> TakeVideoAsync(StoreVideoOptions options);
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public void Dispose()
        {
        }
    }

    public enum PhotoSize { Small, Medium, Large, Full, Custom, MaxWidthHeight }

    public enum CameraDevice { Rear, Front }

    public enum VideoQuality { Low, Medium, High }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public bool SaveToAlbum { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public CameraDevice DefaultCamera { get; set; }
        public bool SaveMetaData { get; set; }
    }

    public class StoreVideoOptions : StoreCameraMediaOptions
    {
        public VideoQuality Quality { get; set; }
        public bool AllowCropping { get; set; }
    }
}
