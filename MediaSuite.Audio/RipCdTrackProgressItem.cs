using System.IO;
using MediaSuite.Core;

namespace MediaSuite.Audio
{
    /// <summary>
    /// Rips an audio CD track into a file
    /// </summary>
    public class RipCdTrackProgressItem : ProgressItem
    {
        /// <summary>
        /// Gets or sets the recorder that reads the CD
        /// </summary>
        public AudioSoundRecorder.AudioSoundRecorder SoundRecorder { get; set; }

        /// <summary>
        /// Gets or sets how the track is encoded
        /// </summary>
        public AudioEncodeSettings EncodeSettings { get; set; }

        /// <summary>
        /// Gets or sets the path of the ripped file
        /// </summary>
        public string OutputFile { get; set; }

        /// <summary>
        /// Gets or sets the CD drive's index among the CD and DVD drives
        /// </summary>
        public short CDDrive { get; set; }

        /// <summary>
        /// Gets or sets the track number, from 1
        /// </summary>
        public short CDTrack { get; set; }

        /// <summary>
        /// Rips the track; when stopped, the partial file is removed
        /// </summary>
        protected override void Process()
        {
            bool ripped = SoundRecorder.RipCdTrack(CDDrive, CDTrack, OutputFile, EncodeSettings.SamplingRate, percent =>
            {
                CompletedBytes = TotalBytes * percent / 100.0;
                return !IsStopped;
            });

            if (!ripped)
            {
                File.Delete(OutputFile);
            }
        }
    }
}
