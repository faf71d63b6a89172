using Android.Media;
using System;
using Android;

namespace Meldaro.Droid.Class
{
    public class AudioPlayer
    {
        private MediaPlayer mediaPlayer;
        private bool isStopped;
        public event EventHandler FinishedPlaying;
        public AudioPlayer()
        {
        }
        public void Play(string pathToAudioFile)
        {
            // Unhook completion before stopping, so the old track's end does not raise
            // FinishedPlaying.
            if (mediaPlayer != null)
            {
                mediaPlayer.Completion -= MediaPlayer_Completion;
                mediaPlayer.Stop();
                isStopped = true;
            }

            // A null path only stops current playback; the player is kept for later reuse.
            if (pathToAudioFile != null)
            {
                if (mediaPlayer == null)
                {
                    mediaPlayer = new MediaPlayer();
                    // The player is created once. Playback starts only after preparation finishes,
                    // and Completion is hooked again on each prepare to balance the unhook above.
                    mediaPlayer.Prepared += (sender, args) =>
                    {
                        mediaPlayer.Start();
                        mediaPlayer.Completion += MediaPlayer_Completion;
                    };
                }

                mediaPlayer.Reset(); // This function resets the player so that it can point to another source
                mediaPlayer.SetDataSource(pathToAudioFile); // Give the file's path to the player
                mediaPlayer.PrepareAsync(); // Using 'PrepareAsync' we resolve BLOCKING the UI until the file is fully loaded
                isStopped = false;
            }
        }

        private void MediaPlayer_Completion(object sender, EventArgs e)
        {
            FinishedPlaying?.Invoke(this, EventArgs.Empty);
        }

        public void Pause()
        {
            mediaPlayer?.Pause();
        }

        public void Play()
        {
            if (mediaPlayer != null && isStopped)
            {
                // A stopped player must be prepared again; the Prepared handler starts it.
                isStopped = false;
                mediaPlayer.PrepareAsync();
                return;
            }
            mediaPlayer?.Start();
        }
    }
}
