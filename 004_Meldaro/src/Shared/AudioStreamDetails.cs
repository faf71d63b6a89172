/*
 * A plain, settable holder for an audio stream's sample rate, channels and bit depth.
 */
namespace Meldaro.Shared
{
    public class AudioStreamDetails
    {
        public int SampleRate { get; set; }

        public int ChannelCount { get; set; }

        public int BitsPerSample { get; set; }
        
    }
}
