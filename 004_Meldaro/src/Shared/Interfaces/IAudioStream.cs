using System;
using System.Threading.Tasks;

namespace Meldaro.Shared.Interfaces
{
    public interface IAudioStream
    {
        /// <summary>
        /// This event emits a byte array for every sample.
        /// </summary>
        event EventHandler<byte[]> OnBroadcast;

        /// <summary>
        /// This event emits a boolean whenever the active state has changed.
        /// </summary>
        event EventHandler<bool> OnActiveChanged;

        /// <summary>
        /// This event emits any exceptions that occured since the stream is started.
        /// </summary>
        event EventHandler<Exception> OnException;

        /// <summary>
        /// Sample rate in Hz.
        /// </summary>
        int SampleRate { get; }

        /// <summary>
        /// Channel count.
        /// </summary>
        int ChannelCount { get; }

        /// <summary>
        /// Per-sample bit depth.
        /// </summary>
        int BitsPerSample { get; }

        /// <summary>
        /// True when the stream is active.
        /// </summary>
        bool Active { get; }

        /// <summary>
        /// Starts the audio stream.
        /// </summary>
        Task Start();

        /// <summary>
        /// Stops the audio stream.
        /// </summary>
        Task Stop();

        /// <summary>
        /// Flushes the stream to the OnBroadcast event.
        /// </summary>
        void Flush();
    }
}
