// Stand-in for the audio editing component (AudioSoundEditor): the enumerations, settings and
// event arguments that the program uses.
using System;

namespace AudioSoundEditor
{
    /// <summary>
    /// Result of an editor call
    /// </summary>
    public enum enumErrorCodes
    {
        /// <summary>Success</summary>
        enErrorCode_Success = 0,
        /// <summary>Another edit is running</summary>
        enErrorCode_ActiveSoundEdit,
        /// <summary>The sound could not be loaded</summary>
        enErrorCode_CannotLoadSound,
        /// <summary>The sound could not be exported</summary>
        enErrorCode_CannotExportSound
    }

    /// <summary>
    /// Where a loaded sound is kept
    /// </summary>
    public enum enumLoadingModes
    {
        /// <summary>In memory</summary>
        enLoadingMode_InMemory
    }

    /// <summary>
    /// Export formats
    /// </summary>
    public enum enumEncodingFormats
    {
        /// <summary>MP3</summary>
        enEncodingFormat_MP3,
        /// <summary>Wave</summary>
        enEncodingFormat_WAV,
        /// <summary>AAC</summary>
        enEncodingFormat_AAC,
        /// <summary>Ogg Vorbis, not supported by this stand-in</summary>
        enEncodingFormat_OGG
    }

    /// <summary>
    /// MP3 encode modes
    /// </summary>
    public enum enumMp3EncodeModes
    {
        /// <summary>Constant bitrate</summary>
        enMp3EncodeMode_CBR
    }

    /// <summary>
    /// WAV sample formats, by bits per sample
    /// </summary>
    public enum enumWavEncodeModes
    {
        /// <summary>8 bit PCM</summary>
        enWavEncodeMode_PCM8 = 8,
        /// <summary>16 bit PCM</summary>
        enWavEncodeMode_PCM16 = 16,
        /// <summary>32 bit PCM</summary>
        enWavEncodeMode_PCM32 = 32
    }

    /// <summary>
    /// AAC encode modes
    /// </summary>
    public enum enumAacEncodeModes
    {
        /// <summary>Bitrate given by the custom string</summary>
        enAacEncodeCompressionMode
    }

    /// <summary>
    /// Waveform resolutions, in sample frames per peak
    /// </summary>
    public enum enumAnalyzerResolutions
    {
        /// <summary>50 frames a peak</summary>
        enResolution_50Samples = 50,
        /// <summary>100 frames a peak</summary>
        enResolution_100Samples = 100,
        /// <summary>500 frames a peak</summary>
        enResolution_500Samples = 500,
        /// <summary>1000 frames a peak</summary>
        enResolution_1000Samples = 1000
    }

    /// <summary>
    /// Channels an effect applies to
    /// </summary>
    public enum enumChannels
    {
        /// <summary>All channels</summary>
        enChannels_All
    }

    /// <summary>
    /// Volume scales
    /// </summary>
    public enum enumVolumeScales
    {
        /// <summary>Percent of the current volume</summary>
        enVolumeScale_Percents
    }

    /// <summary>
    /// Settings of the waveform analyzer
    /// </summary>
    public struct WAVEFORM_ANALYZER_SETTINGS
    {
        /// <summary>Sample frames per peak</summary>
        public enumAnalyzerResolutions nResolution;
    }

    /// <summary>
    /// Export settings
    /// </summary>
    public class EncodeFormatsSettings
    {
        /// <summary>Gets or sets the export format</summary>
        public enumEncodingFormats FormatToUse { get; set; }

        /// <summary>Gets the MP3 settings</summary>
        public Mp3EncodeSettings MP3 { get; } = new Mp3EncodeSettings();

        /// <summary>Gets the WAV settings</summary>
        public WavEncodeSettings WAV { get; } = new WavEncodeSettings();

        /// <summary>Gets the AAC settings</summary>
        public AacEncodeSettings AAC { get; } = new AacEncodeSettings();
    }

    /// <summary>
    /// MP3 export settings
    /// </summary>
    public class Mp3EncodeSettings
    {
        /// <summary>Gets or sets the encode mode</summary>
        public enumMp3EncodeModes EncodeMode { get; set; }

        /// <summary>Gets or sets the constant bitrate in bits per second</summary>
        public int CBR { get; set; }
    }

    /// <summary>
    /// WAV export settings
    /// </summary>
    public class WavEncodeSettings
    {
        /// <summary>Gets or sets the sample format</summary>
        public enumWavEncodeModes EncodeMode { get; set; }
    }

    /// <summary>
    /// AAC export settings
    /// </summary>
    public class AacEncodeSettings
    {
        /// <summary>Gets or sets the encode mode</summary>
        public enumAacEncodeModes EncodeMode { get; set; }

        /// <summary>Gets or sets the encoder options: "-b 192" is 192 kbps</summary>
        public string CustomString { get; set; }

        /// <summary>Gets or sets whether the AAC stream is written in an MP4 file</summary>
        public bool WrapInMP4 { get; set; }
    }

    /// <summary>Arguments of SoundLoadingDone</summary>
    public class SoundLoadingDoneEventArgs : EventArgs
    {
    }

    /// <summary>Arguments of SoundEditStarted</summary>
    public class SoundEditStartedEventArgs : EventArgs
    {
    }

    /// <summary>Arguments of SoundEditDone</summary>
    public class SoundEditDoneEventArgs : EventArgs
    {
    }

    /// <summary>Arguments of WaveAnalysisStop</summary>
    public class WaveAnalysisStopEventArgs : EventArgs
    {
    }

    /// <summary>Arguments of WaveAnalyzerDisplayRangeChange</summary>
    public class WaveAnalyzerDisplayRangeChangeEventArgs : EventArgs
    {
    }

    /// <summary>Arguments of WaveAnalyzerSelectionChange</summary>
    public class WaveAnalyzerSelectionChangeEventArgs : EventArgs
    {
    }

    /// <summary>Arguments of SoundExportDone</summary>
    public class SoundExportDoneEventArgs : EventArgs
    {
        /// <summary>The export's result</summary>
        public readonly enumErrorCodes nResult;

        /// <summary>Creates the arguments of an export's result</summary>
        public SoundExportDoneEventArgs(enumErrorCodes result)
        {
            nResult = result;
        }
    }
}
