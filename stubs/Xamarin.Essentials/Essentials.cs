// Stand-in for Xamarin.Essentials: the served package is a reference build that throws on every
// device call. These are the members the app calls, answered by this machine where it can
// (network state, files) and as an ordinary phone elsewhere.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public static class Connectivity
    {
        /// <summary>
        /// This phone stays on the network it started on.
        /// </summary>
        public static event System.EventHandler<System.EventArgs> ConnectivityChanged;

        /// <summary>
        /// Internet while an interface other than loopback is up, as the phone reports it.
        /// </summary>
        public static NetworkAccess NetworkAccess =>
            NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                ? NetworkAccess.Internet
                : NetworkAccess.None;
    }

    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
        }

        public string FullPath { get; }
        public string FileName { get; set; }

        public Task<Stream> OpenReadAsync()
        {
            return Task.FromResult<Stream>(File.OpenRead(FullPath));
        }
    }

    public static class FilePicker
    {
        /// <summary>
        /// The phone's file chooser, on the app's screen: the user names a file of this machine by
        /// its path. Closing it, or a name that is no file, picks nothing, as a cancel does.
        /// </summary>
        public static async Task<FileResult> PickAsync()
        {
            var path = await Xamarin.Forms.Application.Current.MainPage.DisplayPromptAsync("Choose a file", "The path of the file to pick", "Pick", "Cancel");
            return string.IsNullOrWhiteSpace(path) || !File.Exists(path) ? null : new FileResult(Path.GetFullPath(path));
        }
    }

    public static class Clipboard
    {
        private static string _text;

        public static bool HasText => !string.IsNullOrEmpty(_text);

        public static Task SetTextAsync(string text)
        {
            _text = text;
            return Task.CompletedTask;
        }
    }

    public class Locale
    {
        public Locale(string language, string country, string name, string id)
        {
            Language = language;
            Country = country;
            Name = name;
            Id = id;
        }

        public string Language { get; }
        public string Country { get; }
        public string Name { get; }
        public string Id { get; }
    }

    public class SpeechOptions
    {
        public Locale Locale { get; set; }
        public float? Pitch { get; set; }
        public float? Volume { get; set; }
    }

    /// <summary>
    /// The phone's speech engine has one English voice; what it says is written to standard
    /// error.
    /// </summary>
    public static class TextToSpeech
    {
        public static Task<IEnumerable<Locale>> GetLocalesAsync()
        {
            return Task.FromResult<IEnumerable<Locale>>(new[] { new Locale("en", "GB", "English (United Kingdom)", "en-GB") });
        }

        public static Task SpeakAsync(string text, SpeechOptions options)
        {
            System.Console.Error.WriteLine($"(speaks) {text}");
            return Task.CompletedTask;
        }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    /// <summary>
    /// The phone's share sheet: what is offered for sharing is written to standard error.
    /// </summary>
    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request)
        {
            System.Console.Error.WriteLine($"(shares) {request.Title}: {request.File?.FullPath}");
            return Task.CompletedTask;
        }
    }

    public static class Platform
    {
        public static Android.App.Activity CurrentActivity { get; private set; }

        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
        {
            CurrentActivity = activity;
        }

        public static void OnResume(Android.App.Activity activity = null)
        {
        }
    }

    public static class DeviceDisplay
    {
        public static bool KeepScreenOn { get; set; }
    }

    /// <summary>
    /// The phone's secure storage: values kept in a file in the app's own folder.
    /// </summary>
    public static class SecureStorage
    {
        private static readonly object Lock = new object();

        private static string StoragePath => Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), ".securestorage");

        public static Task<string> GetAsync(string key)
        {
            lock (Lock)
            {
                return Task.FromResult(Read().TryGetValue(key, out var value) ? value : null);
            }
        }

        public static Task SetAsync(string key, string value)
        {
            lock (Lock)
            {
                var values = Read();
                values[key] = value;
                Write(values);
            }
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            lock (Lock)
            {
                var values = Read();
                var removed = values.Remove(key);
                Write(values);
                return removed;
            }
        }

        public static void RemoveAll()
        {
            lock (Lock)
            {
                File.Delete(StoragePath);
            }
        }

        private static Dictionary<string, string> Read()
        {
            var values = new Dictionary<string, string>();
            if (File.Exists(StoragePath))
            {
                foreach (var line in File.ReadAllLines(StoragePath))
                {
                    var parts = line.Split('\t');
                    values[Unescape(parts[0])] = Unescape(parts[1]);
                }
            }
            return values;
        }

        private static void Write(Dictionary<string, string> values)
        {
            File.WriteAllLines(StoragePath, values.Select(v => Escape(v.Key) + "\t" + Escape(v.Value)));
        }

        private static string Escape(string text) => System.Uri.EscapeDataString(text ?? "");

        private static string Unescape(string text) => System.Uri.UnescapeDataString(text);
    }

    /// <summary>
    /// The installed app: the assembly of the activity the app started with.
    /// </summary>
    public static class AppInfo
    {
        private static System.Reflection.AssemblyName App => Platform.CurrentActivity?.GetType().Assembly.GetName() ?? new System.Reflection.AssemblyName("app") { Version = new System.Version(1, 0, 0, 0) };

        public static string PackageName => App.Name.ToLowerInvariant();

        public static string VersionString => App.Version.ToString(3);

        public static string BuildString => App.Version.Revision.ToString();
    }
}
