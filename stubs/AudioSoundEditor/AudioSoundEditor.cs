// Stand-in for the audio editing component (AudioSoundEditor): a small working replacement that
// hands loading, playback, resampling and encoding on to NAudio and Media Foundation.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using NAudio.MediaFoundation;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace AudioSoundEditor
{
    /// <summary>
    /// Loads a sound into memory, plays, edits and exports it
    /// </summary>
    public class AudioSoundEditor
    {
        #region Delegates
        /// <summary>Handler of SoundLoadingDone</summary>
        public delegate void SoundLoadingDoneEventHandler(object sender, SoundLoadingDoneEventArgs e);
        /// <summary>Handler of SoundEditStarted</summary>
        public delegate void SoundEditStartedEventHandler(object sender, SoundEditStartedEventArgs e);
        /// <summary>Handler of SoundEditDone</summary>
        public delegate void SoundEditDoneEventHandler(object sender, SoundEditDoneEventArgs e);
        /// <summary>Handler of SoundExportDone</summary>
        public delegate void SoundExportDoneEventHandler(object sender, SoundExportDoneEventArgs e);
        /// <summary>Handler of WaveAnalysisStop</summary>
        public delegate void WaveAnalysisStopEventHandler(object sender, WaveAnalysisStopEventArgs e);
        /// <summary>Handler of WaveAnalyzerDisplayRangeChange</summary>
        public delegate void WaveAnalyzerDisplayRangeChangeEventHandler(object sender, WaveAnalyzerDisplayRangeChangeEventArgs e);
        /// <summary>Handler of WaveAnalyzerSelectionChange</summary>
        public delegate void WaveAnalyzerSelectionChangeEventHandler(object sender, WaveAnalyzerSelectionChangeEventArgs e);
        /// <summary>Handler of SoundPlaybackDone</summary>
        public delegate void EventHandler(object sender, EventArgs e);
        #endregion

        #region Events
        /// <summary>Raised when LoadSound has loaded a sound</summary>
        public event SoundLoadingDoneEventHandler SoundLoadingDone;
        /// <summary>Raised when an effect starts</summary>
        public event SoundEditStartedEventHandler SoundEditStarted;
        /// <summary>Raised when an effect is done</summary>
        public event SoundEditDoneEventHandler SoundEditDone;
        /// <summary>Raised on the calling thread when ExportToFile is done, on failure too</summary>
        public event SoundExportDoneEventHandler SoundExportDone;
        /// <summary>Raised when the waveform analysis is done</summary>
        public event WaveAnalysisStopEventHandler WaveAnalysisStop;
        /// <summary>Raised when the waveform's shown range changes</summary>
        public event WaveAnalyzerDisplayRangeChangeEventHandler WaveAnalyzerDisplayRangeChange;
        /// <summary>Raised when the user has selected a range on the waveform</summary>
        public event WaveAnalyzerSelectionChangeEventHandler WaveAnalyzerSelectionChange;
        /// <summary>Raised on the calling thread when playback reaches its end, not after StopSound</summary>
        public event EventHandler SoundPlaybackDone;
        #endregion

        #region Fields
        private float[] m_Samples = new float[0];
        private WaveFormat m_Format = WaveFormat.CreateIeeeFloatWaveFormat(44100, 2);
        private WaveOutEvent m_Player;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates an editor with no sound
        /// </summary>
        public AudioSoundEditor()
        {
            MediaFoundationApi.Startup();
            DisplayWaveformAnalyzer = new WaveformAnalyzer(this);
            Effects = new SoundEffects(this);
            EncodeFormats = new EncodeFormatsSettings();
        }
        #endregion

        #region Properties
        /// <summary>Gets the waveform display</summary>
        public WaveformAnalyzer DisplayWaveformAnalyzer { get; private set; }

        /// <summary>Gets the effects</summary>
        public SoundEffects Effects { get; private set; }

        /// <summary>Gets the export settings</summary>
        public EncodeFormatsSettings EncodeFormats { get; private set; }

        /// <summary>Gets the result of the last call</summary>
        public enumErrorCodes LastError { get; private set; }

        internal float[] Samples
        {
            get { return m_Samples; }
        }

        internal WaveFormat Format
        {
            get { return m_Format; }
        }
        #endregion

        #region Loading
        /// <summary>
        /// Sets where sounds are loaded; this stand-in loads them into memory
        /// </summary>
        public void SetLoadingMode(enumLoadingModes mode)
        {
            // in memory is the only mode
        }

        /// <summary>
        /// Loads a sound file into memory; LastError says whether it could be read
        /// </summary>
        public void LoadSound(string path)
        {
            try
            {
                using (MediaFoundationReader reader = new MediaFoundationReader(path))
                {
                    ISampleProvider provider = reader.ToSampleProvider();
                    List<float> samples = new List<float>((int)(reader.Length / (reader.WaveFormat.BitsPerSample / 8)));
                    float[] buffer = new float[provider.WaveFormat.AverageBytesPerSecond / 4];
                    int read;
                    while ((read = provider.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        for (int i = 0; i < read; i++)
                        {
                            samples.Add(buffer[i]);
                        }
                    }

                    m_Samples = samples.ToArray();
                    m_Format = provider.WaveFormat;
                }
            }
            catch (Exception)
            {
                LastError = enumErrorCodes.enErrorCode_CannotLoadSound;
                return;
            }

            LastError = enumErrorCodes.enErrorCode_Success;
            DisplayWaveformAnalyzer.ClearSelection();
            DisplayWaveformAnalyzer.ZoomToFullSound();
            SoundLoadingDone?.Invoke(this, new SoundLoadingDoneEventArgs());
        }

        /// <summary>
        /// Returns the length of the sound in milliseconds
        /// </summary>
        public int GetSoundDuration()
        {
            return (int)((long)m_Samples.Length * 1000 / m_Format.SampleRate / m_Format.Channels);
        }
        #endregion

        #region Playback
        /// <summary>
        /// Plays the whole sound
        /// </summary>
        public void PlaySound()
        {
            PlaySoundRange(0, -1);
        }

        /// <summary>
        /// Plays a range of the sound; -1 as its end plays to the end of the sound
        /// </summary>
        public void PlaySoundRange(int nBeginMs, int nEndMs)
        {
            StopSound();
            m_Player = new WaveOutEvent();
            m_Player.PlaybackStopped += Player_PlaybackStopped;
            m_Player.Init(CreateRangeProvider(nBeginMs, nEndMs), true);
            m_Player.Play();
        }

        /// <summary>
        /// Stops playback
        /// </summary>
        public void StopSound()
        {
            if (m_Player != null)
            {
                WaveOutEvent player = m_Player;
                m_Player = null;
                player.Dispose();
            }
        }

        private void Player_PlaybackStopped(object sender, StoppedEventArgs e)
        {
            // a player that StopSound has stopped is no longer m_Player
            if (sender != m_Player)
            {
                return;
            }

            StopSound();
            SoundPlaybackDone?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region Editing
        internal void ApplyVolume(int nBeginMs, int nEndMs, float factor)
        {
            SoundEditStarted?.Invoke(this, new SoundEditStartedEventArgs());

            int end = MsToSample(nEndMs);
            for (int i = MsToSample(nBeginMs); i < end; i++)
            {
                m_Samples[i] *= factor;
            }

            LastError = enumErrorCodes.enErrorCode_Success;
            SoundEditDone?.Invoke(this, new SoundEditDoneEventArgs());
        }
        #endregion

        #region Export
        /// <summary>
        /// Exports a range of the sound (-1 as its end: to the end of the sound) in the format of
        /// EncodeFormats, off the calling thread; SoundExportDone follows on the calling thread.
        /// nReserved is 0.
        /// </summary>
        public void ExportToFile(int nSampleRate, int nChannels, int nReserved, int nBeginMs, int nEndMs, string strOutputPath)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            ISampleProvider source = CreateRangeProvider(nBeginMs, nEndMs);

            ThreadPool.QueueUserWorkItem(state =>
            {
                enumErrorCodes result = enumErrorCodes.enErrorCode_Success;
                try
                {
                    Export(source, nSampleRate, nChannels, strOutputPath);
                }
                catch (Exception)
                {
                    result = enumErrorCodes.enErrorCode_CannotExportSound;
                }

                SendOrPostCallback done = unused =>
                {
                    LastError = result;
                    SoundExportDone?.Invoke(this, new SoundExportDoneEventArgs(result));
                };

                if (context != null)
                {
                    context.Post(done, null);
                }
                else
                {
                    done(null);
                }
            });
        }

        private void Export(ISampleProvider provider, int sampleRate, int channels, string path)
        {
            if (channels == 1 && provider.WaveFormat.Channels == 2)
            {
                provider = new StereoToMonoSampleProvider(provider);
            }
            else if (channels == 2 && provider.WaveFormat.Channels == 1)
            {
                provider = new MonoToStereoSampleProvider(provider);
            }

            if (provider.WaveFormat.SampleRate != sampleRate)
            {
                provider = new WdlResamplingSampleProvider(provider, sampleRate);
            }

            switch (EncodeFormats.FormatToUse)
            {
                case enumEncodingFormats.enEncodingFormat_MP3:
                    MediaFoundationEncoder.EncodeToMp3(provider.ToWaveProvider16(), path, EncodeFormats.MP3.CBR);
                    break;
                case enumEncodingFormats.enEncodingFormat_AAC:
                    // Media Foundation picks the container by the file's extension
                    string encoded = path + (EncodeFormats.AAC.WrapInMP4 ? ".mp4" : ".aac");
                    int kbps = int.Parse(Regex.Match(EncodeFormats.AAC.CustomString, @"-b\s*(\d+)").Groups[1].Value);
                    MediaFoundationEncoder.EncodeToAac(provider.ToWaveProvider16(), encoded, kbps * 1000);
                    File.Delete(path);
                    File.Move(encoded, path);
                    break;
                case enumEncodingFormats.enEncodingFormat_WAV:
                    WriteWav(provider, path, (int)EncodeFormats.WAV.EncodeMode);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        private static void WriteWav(ISampleProvider provider, string path, int bits)
        {
            int bytesPerSample = bits / 8;
            long fullScale = (1L << (bits - 1)) - 1;

            using (WaveFileWriter writer = new WaveFileWriter(path, new WaveFormat(provider.WaveFormat.SampleRate, bits, provider.WaveFormat.Channels)))
            {
                float[] buffer = new float[provider.WaveFormat.SampleRate * provider.WaveFormat.Channels];
                byte[] bytes = new byte[buffer.Length * bytesPerSample];
                int read;
                while ((read = provider.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < read; i++)
                    {
                        // 8 bit WAV samples are unsigned
                        long value = (long)(Math.Max(-1.0, Math.Min(1.0, buffer[i])) * fullScale) + (bits == 8 ? 128 : 0);
                        for (int b = 0; b < bytesPerSample; b++)
                        {
                            bytes[i * bytesPerSample + b] = (byte)(value >> (8 * b));
                        }
                    }

                    writer.Write(bytes, 0, read * bytesPerSample);
                }
            }
        }
        #endregion

        #region Helpers
        internal void OnWaveAnalysisStop()
        {
            WaveAnalysisStop?.Invoke(this, new WaveAnalysisStopEventArgs());
        }

        internal void OnWaveAnalyzerDisplayRangeChange()
        {
            WaveAnalyzerDisplayRangeChange?.Invoke(this, new WaveAnalyzerDisplayRangeChangeEventArgs());
        }

        internal void OnWaveAnalyzerSelectionChange()
        {
            WaveAnalyzerSelectionChange?.Invoke(this, new WaveAnalyzerSelectionChangeEventArgs());
        }

        private int MsToSample(int ms)
        {
            if (ms < 0)
            {
                return m_Samples.Length;
            }

            return (int)Math.Min(m_Samples.Length, (long)ms * m_Format.SampleRate / 1000 * m_Format.Channels);
        }

        private ISampleProvider CreateRangeProvider(int nBeginMs, int nEndMs)
        {
            return new SampleRangeProvider(m_Samples, m_Format, MsToSample(nBeginMs), MsToSample(nEndMs));
        }

        private class SampleRangeProvider : ISampleProvider
        {
            private readonly float[] m_Samples;
            private readonly int m_End;
            private int m_Position;

            public SampleRangeProvider(float[] samples, WaveFormat format, int begin, int end)
            {
                m_Samples = samples;
                WaveFormat = format;
                m_Position = begin;
                m_End = end;
            }

            public WaveFormat WaveFormat { get; private set; }

            public int Read(float[] buffer, int offset, int count)
            {
                int read = Math.Max(0, Math.Min(count, m_End - m_Position));
                Array.Copy(m_Samples, m_Position, buffer, offset, read);
                m_Position += read;
                return read;
            }
        }
        #endregion
    }

    /// <summary>
    /// The editor's effects
    /// </summary>
    public class SoundEffects
    {
        private readonly AudioSoundEditor m_Editor;

        internal SoundEffects(AudioSoundEditor editor)
        {
            m_Editor = editor;
        }

        /// <summary>
        /// Scales the volume of a range (-1 as its end: to the end of the sound) by a percentage
        /// </summary>
        public void VolumeFlatApply(int nBeginMs, int nEndMs, enumChannels nChannels, float fValue, enumVolumeScales nScale)
        {
            m_Editor.ApplyVolume(nBeginMs, nEndMs, fValue / 100f);
        }
    }
}
