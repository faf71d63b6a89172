// Stand-in for Mono.Android: android.media. The microphone hears silence and the player plays the
// file it is given for as long as the recording lasts.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Android.Media
{
    public class MediaPlayer
    {
        private string _path;
        private CancellationTokenSource _playing;

        public event EventHandler Prepared;
        public event EventHandler Completion;

        public void Reset()
        {
            Stop();
            _path = null;
        }

        public void SetDataSource(string path)
        {
            if (!File.Exists(path))
            {
                throw new IOException($"setDataSource failed: {path}");
            }
            _path = path;
        }

        public void PrepareAsync()
        {
            // In this stub, Prepared is raised on a thread-pool thread, whereas Android delivers
            // it on the looper of the thread that created the player.
            Task.Run(() => Prepared?.Invoke(this, EventArgs.Empty));
        }

        public void Start()
        {
            _playing = new CancellationTokenSource();
            var token = _playing.Token;
            Task.Delay(Duration(_path), token).ContinueWith(t =>
            {
                if (!t.IsCanceled)
                {
                    Completion?.Invoke(this, EventArgs.Empty);
                }
            });
        }

        /// <summary>
        /// Pause only cancels the completion timer, so a later Start waits the full duration again;
        /// a real MediaPlayer resumes from the paused position.
        /// </summary>
        public void Pause() => _playing?.Cancel();

        public void Stop() => _playing?.Cancel();

        /// <summary>
        /// A WAV file plays for the length its header gives; other files for a moment.
        /// </summary>
        private static TimeSpan Duration(string path)
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                if (reader.BaseStream.Length > 44 && System.Text.Encoding.ASCII.GetString(reader.ReadBytes(4)) == "RIFF")
                {
                    reader.BaseStream.Position = 28;
                    var byteRate = reader.ReadInt32();
                    return TimeSpan.FromSeconds((double)(reader.BaseStream.Length - 44) / Math.Max(1, byteRate));
                }
            }
            return TimeSpan.FromMilliseconds(100);
        }
    }

    public enum AudioSource
    {
        Default = 0,
        Mic = 1
    }

    public enum ChannelIn
    {
        Mono = 16,
        Stereo = 12
    }

    public enum Encoding
    {
        Pcm16bit = 2
    }

    public enum RecordState
    {
        Stopped = 1,
        Recording = 3
    }

    /// <summary>
    /// Records 16-bit PCM from the microphone. The phone here is in a quiet room: every sample is
    /// silence, delivered at the rate it would be recorded.
    /// </summary>
    public class AudioRecord
    {
        private readonly int _bytesPerSecond;

        public AudioRecord(AudioSource audioSource, int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat, int bufferSizeInBytes)
        {
            _bytesPerSecond = sampleRateInHz * (channelConfig == ChannelIn.Stereo ? 2 : 1) * 2;
        }

        public RecordState RecordingState { get; private set; } = RecordState.Stopped;

        /// <summary>
        /// This stub always gives a tenth of a second of samples, so 44100 Hz mono gives 8820
        /// bytes; on a device the minimum comes from its audio hardware.
        /// </summary>
        public static int GetMinBufferSize(int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat) => sampleRateInHz / 10 * (channelConfig == ChannelIn.Stereo ? 2 : 1) * 2;

        public void StartRecording() => RecordingState = RecordState.Recording;

        public int Read(byte[] audioData, int offsetInBytes, int sizeInBytes)
        {
            if (RecordingState != RecordState.Recording)
            {
                return -3;
            }
            Thread.Sleep(TimeSpan.FromSeconds((double)sizeInBytes / _bytesPerSecond));
            Array.Clear(audioData, offsetInBytes, sizeInBytes);
            return sizeInBytes;
        }

        public void Stop() => RecordingState = RecordState.Stopped;

        public void Release() => Stop();
    }
}
