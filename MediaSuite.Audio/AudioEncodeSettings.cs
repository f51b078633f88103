namespace MediaSuite.Audio
{
    /// <summary>
    /// The audio formats to encode to
    /// </summary>
    public enum AudioFormat
    {
        /// <summary>
        /// Wave file
        /// </summary>
        Wav
    }

    /// <summary>
    /// How WAV samples are written
    /// </summary>
    public enum WavMode
    {
        /// <summary>
        /// The source's own samples, unconverted
        /// </summary>
        Copy
    }

    /// <summary>
    /// How audio is encoded
    /// </summary>
    public class AudioEncodeSettings
    {
        /// <summary>
        /// Gets or sets the format
        /// </summary>
        public AudioFormat Format { get; set; }

        /// <summary>
        /// Gets or sets how WAV samples are written
        /// </summary>
        public WavMode WavMode { get; set; }

        /// <summary>
        /// Gets or sets the sample rate in Hz
        /// </summary>
        public int SamplingRate { get; set; }
    }
}
