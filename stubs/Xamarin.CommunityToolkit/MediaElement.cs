// Stand-in for Xamarin.CommunityToolkit (not served): the media element the app plays recordings
// with, and its sources. There is no speaker here: a file plays, silently, for the length its WAV
// header gives (other files for a moment), then the element stops.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Core;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    public enum MediaElementState
    {
        Closed,
        Opening,
        Buffering,
        Playing,
        Paused,
        Stopped
    }

    public class MediaElement : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(MediaSource), typeof(MediaElement));

        public static readonly BindableProperty ShowsPlaybackControlsProperty = BindableProperty.Create(nameof(ShowsPlaybackControls), typeof(bool), typeof(MediaElement), false);

        public static readonly BindableProperty CurrentStateProperty = BindableProperty.Create(nameof(CurrentState), typeof(MediaElementState), typeof(MediaElement), MediaElementState.Closed);

        private CancellationTokenSource _playing;

        [TypeConverter(typeof(MediaSourceConverter))]
        public MediaSource Source
        {
            get => (MediaSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public bool ShowsPlaybackControls
        {
            get => (bool)GetValue(ShowsPlaybackControlsProperty);
            set => SetValue(ShowsPlaybackControlsProperty, value);
        }

        public MediaElementState CurrentState
        {
            get => (MediaElementState)GetValue(CurrentStateProperty);
            private set => SetValue(CurrentStateProperty, value);
        }

        public void Play()
        {
            var path = (Source as FileMediaSource)?.File ?? (Source as UriMediaSource)?.Uri?.LocalPath;
            if (path == null || !File.Exists(path))
            {
                CurrentState = MediaElementState.Closed;
                return;
            }
            _playing?.Cancel();
            _playing = new CancellationTokenSource();
            var token = _playing.Token;
            CurrentState = MediaElementState.Playing;
            Task.Delay(Duration(path), token).ContinueWith(t =>
            {
                if (!t.IsCanceled)
                {
                    Device.BeginInvokeOnMainThread(() => CurrentState = MediaElementState.Stopped);
                }
            });
        }

        public void Stop()
        {
            _playing?.Cancel();
            CurrentState = MediaElementState.Stopped;
        }

        /// <summary>
        /// A WAV file plays for the length its header gives; other files for a moment.
        /// </summary>
        private static TimeSpan Duration(string path)
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                if (reader.BaseStream.Length > 44 && new string(reader.ReadChars(4)) == "RIFF")
                {
                    reader.BaseStream.Position = 28;
                    var byteRate = reader.ReadInt32();
                    return TimeSpan.FromSeconds((double)(reader.BaseStream.Length - 44) / Math.Max(1, byteRate));
                }
            }
            return TimeSpan.FromMilliseconds(100);
        }
    }
}

namespace Xamarin.CommunityToolkit.Core
{
    public abstract class MediaSource : Element
    {
        public static MediaSource FromFile(string file) => new FileMediaSource { File = file };

        public static MediaSource FromUri(Uri uri) => uri.IsAbsoluteUri && !uri.IsFile ? new UriMediaSource { Uri = uri } : FromFile(uri.IsAbsoluteUri ? uri.LocalPath : uri.OriginalString);

        public static implicit operator MediaSource(string source) => source == null ? null : FromUri(new Uri(source, UriKind.RelativeOrAbsolute));
    }

    public class FileMediaSource : MediaSource
    {
        public string File { get; set; }
    }

    public class UriMediaSource : MediaSource
    {
        public Uri Uri { get; set; }
    }

    [Xamarin.Forms.Xaml.TypeConversion(typeof(MediaSource))]
    public class MediaSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => (MediaSource)value;
    }
}
