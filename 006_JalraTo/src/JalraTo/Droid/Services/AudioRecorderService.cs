/*
 * Captures audio at 44100 Hz on a background thread and hands the finished file to the file
 * utility service. InitializeRecorderService must run before each Record, because StopRecord
 * stops, releases and clears the AudioRecord. The thread first writes a blank 44-byte header and
 * appends each buffer read. Once the volatile flag drops, it seeks back and fills the header in
 * from the final file length.
 */
using System;
using System.IO;
using System.Threading;
using Android.Media;
using JalraTo.Services.Interfaces;
using Meldaro.Models.Database;
using Meldaro.Services.Util.Interfaces;

namespace JalraTo.Droid.Services
{
    /// <summary>
    /// Records the microphone as 16-bit mono PCM into a WAV file, reporting the file's size as it
    /// grows. When recording stops the file is saved as evidence.
    /// </summary>
    public class AudioRecorderService : IAudioRecorderService
    {
        private const int SAMPLE_RATE = 44100;
        private const int HEADER_SIZE = 44;

        private readonly IFileUtilService _fileUtilService;

        private AudioRecord _audioRecord;
        private Thread _recordingThread;
        private string _fileName;
        private int _bufferSize;
        /// <summary>
        /// Volatile so the recording thread sees a stop set on the caller's thread and leaves its
        /// loop.
        /// </summary>
        private volatile bool _recording;

        public event EventHandler<ulong?> OnUpdateProgressUI;

        public AudioRecorderService(IFileUtilService fileUtilService)
        {
            _fileUtilService = fileUtilService;
        }

        public void InitializeRecorderService(string fileName)
        {
            _fileName = fileName;
            // The platform's minimum buffer size for this format; each Read returns at most this
            // many bytes.
            _bufferSize = AudioRecord.GetMinBufferSize(SAMPLE_RATE, ChannelIn.Mono, Encoding.Pcm16bit);
            _audioRecord = new AudioRecord(AudioSource.Mic, SAMPLE_RATE, ChannelIn.Mono, Encoding.Pcm16bit, _bufferSize);
        }

        public bool IsRecording()
        {
            return _recording;
        }

        public void Record(string fileName)
        {
            _fileName = fileName;
            Directory.CreateDirectory(Path.GetDirectoryName(_fileName));
            _recording = true;
            _audioRecord.StartRecording();
            _recordingThread = new Thread(WriteRecording) { IsBackground = true };
            _recordingThread.Start();
        }

        public Evidence StopRecord()
        {
            _recording = false;
            // Joining first lets the loop end and the header be written before the recorder is
            // stopped and released, so the saved file is complete.
            _recordingThread?.Join();
            _audioRecord?.Stop();
            _audioRecord?.Release();
            _audioRecord = null;

            return _fileUtilService.SaveAudioFile(_fileName);
        }

        private void WriteRecording()
        {
            var buffer = new byte[_bufferSize];
            using (var file = new FileStream(_fileName, FileMode.Create))
            {
                // Blank bytes reserve the header's place, since its sizes are known only once
                // recording ends.
                file.Write(new byte[HEADER_SIZE], 0, HEADER_SIZE);
                while (_recording)
                {
                    var read = _audioRecord.Read(buffer, 0, buffer.Length);
                    if (read > 0)
                    {
                        file.Write(buffer, 0, read);
                        // Raised on the recording thread, with a length that includes the 44
                        // header bytes.
                        OnUpdateProgressUI?.Invoke(this, (ulong)file.Length);
                    }
                }
                WriteWavHeader(file);
            }
        }

        private static void WriteWavHeader(FileStream file)
        {
            // The audio byte count is the whole file minus the reserved header.
            var dataSize = (int)file.Length - HEADER_SIZE;
            file.Seek(0, SeekOrigin.Begin);
            using (var writer = new BinaryWriter(file, System.Text.Encoding.ASCII, true))
            {
                writer.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
                // The RIFF size counts everything after its first 8 bytes: 10 seconds give 882000
                // data bytes, so this writes 882036.
                writer.Write(dataSize + HEADER_SIZE - 8);
                writer.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt "));
                // A 16-byte fmt chunk, format 1 (PCM), and 1 channel.
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(SAMPLE_RATE);
                // Byte rate is 44100 samples × 2 bytes = 88200 per second, and block align is 2
                // bytes per mono 16-bit frame.
                writer.Write(SAMPLE_RATE * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write(System.Text.Encoding.ASCII.GetBytes("data"));
                writer.Write(dataSize);
            }
        }
    }
}
