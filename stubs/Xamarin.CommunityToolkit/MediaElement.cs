// Stand-in for Xamarin.CommunityToolkit (not served): the media element the app plays recordings
// with, and its sources. It plays through the device's media player, then stops.
using System;
using System.IO;
using Android.Media;
using Xamarin.CommunityToolkit.Core;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]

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

        public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(MediaElement), Aspect.AspectFit);

        private MediaPlayer _player;

        [TypeConverter(typeof(MediaSourceConverter))]
        public MediaSource Source
        {
            get => (MediaSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public Aspect Aspect
        {
            get => (Aspect)GetValue(AspectProperty);
            set => SetValue(AspectProperty, value);
        }

        /// <summary>
        /// Only stored in this stub, which draws no playback controls, unlike the toolkit's
        /// MediaElement, which shows them while this is true.
        /// </summary>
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

        /// <summary>
        /// Only a path to an existing file plays in this stub, so an http source just closes,
        /// unlike the toolkit, which streams remote URIs; setting Source starts nothing here
        /// either, while the toolkit plays it at once with AutoPlay on, its default.
        /// </summary>
        public void Play()
        {
            var path = (Source as FileMediaSource)?.File ?? (Source as UriMediaSource)?.Uri?.LocalPath;
            if (path == null || !File.Exists(path))
            {
                CurrentState = MediaElementState.Closed;
                return;
            }
            if (_player == null)
            {
                _player = new MediaPlayer();
                _player.Prepared += (sender, e) => _player.Start();
                _player.Completion += (sender, e) => Device.BeginInvokeOnMainThread(() => CurrentState = MediaElementState.Stopped);
            }
            _player.Reset();
            _player.SetDataSource(path);
            CurrentState = MediaElementState.Playing;
            _player.PrepareAsync();
        }

        public void Stop()
        {
            _player?.Stop();
            CurrentState = MediaElementState.Stopped;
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
