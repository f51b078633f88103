// Stand-in for the audio recorder component that reads audio CDs. The CD drive is a device: this
// stand-in reads the track files that Windows shows in an audio CD's root (TrackNN.cda), and rips
// a track as silence of the track's length, so that the program's ripping runs without the device.
using System;
using System.IO;
using System.Linq;
using NAudio.Wave;

namespace AudioSoundRecorder
{
    /// <summary>
    /// Reads and rips the tracks of audio CDs
    /// </summary>
    public class AudioSoundRecorder
    {
        private const int SECTORS_PER_SECOND = 75;
        private const int TRACK_SECTORS_OFFSET = 32;

        /// <summary>
        /// Returns the number of audio tracks in the drive, counted among the CD and DVD drives
        /// </summary>
        public short GetCdNumTracks(short drive)
        {
            return (short)GetTrackFiles(drive).Length;
        }

        /// <summary>
        /// Returns the length of a track (from 1) in milliseconds
        /// </summary>
        public int GetCdTrackDurationMs(short drive, short track)
        {
            using (BinaryReader reader = new BinaryReader(GetTrackFiles(drive)[track - 1].OpenRead()))
            {
                reader.BaseStream.Position = TRACK_SECTORS_OFFSET;
                return (int)(reader.ReadUInt32() * 1000L / SECTORS_PER_SECOND);
            }
        }

        /// <summary>
        /// Rips a track into a 16 bit stereo WAV file; progress is called with the percent done and
        /// returns false to stop. Returns false when stopped.
        /// </summary>
        public bool RipCdTrack(short drive, short track, string outputFile, int sampleRate, Func<int, bool> progress)
        {
            WaveFormat format = new WaveFormat(sampleRate, 16, 2);
            long total = (long)GetCdTrackDurationMs(drive, track) * format.AverageBytesPerSecond / 1000 / format.BlockAlign * format.BlockAlign;
            byte[] buffer = new byte[format.AverageBytesPerSecond];

            using (WaveFileWriter writer = new WaveFileWriter(outputFile, format))
            {
                for (long written = 0; written < total; )
                {
                    int count = (int)Math.Min(buffer.Length, total - written);
                    writer.Write(buffer, 0, count);
                    written += count;
                    if (!progress((int)(written * 100 / total)))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private static FileInfo[] GetTrackFiles(short drive)
        {
            DriveInfo cdDrive = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.CDRom).ElementAtOrDefault(drive);
            if (cdDrive == null || !cdDrive.IsReady)
            {
                return new FileInfo[0];
            }

            return cdDrive.RootDirectory.GetFiles("Track*.cda").OrderBy(file => file.Name).ToArray();
        }
    }
}
