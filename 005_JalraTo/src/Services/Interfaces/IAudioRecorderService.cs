using System;
using Meldaro.Models.Database;

namespace JalraTo.Services.Interfaces
{
    public interface IAudioRecorderService
    {
        /// <summary>
        /// Raised while recording with the size of the recording so far, in bytes.
        /// </summary>
        event EventHandler<ulong?> OnUpdateProgressUI;

        void InitializeRecorderService(string fileName);

        void Record(string fileName);

        /// <summary>
        /// Stops recording and returns the evidence saved for the recording.
        /// </summary>
        Evidence StopRecord();

        bool IsRecording();
    }
}
