using System.Windows.Forms;

namespace MediaSuite.Audio
{
    /// <summary>
    /// The control that shows the audio editor's waveform and holds its CD recorder
    /// </summary>
    public class AudioWaveform : UserControl
    {
        private AudioSoundEditor.AudioSoundEditor m_AudioEditor;
        private AudioSoundRecorder.AudioSoundRecorder m_AudioRecorder;

        /// <summary>
        /// Creates the control
        /// </summary>
        public AudioWaveform()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
        }

        /// <summary>
        /// Gets the audio editor, once LoadEditor has created it
        /// </summary>
        public AudioSoundEditor.AudioSoundEditor AudioEditor
        {
            get { return m_AudioEditor; }
        }

        /// <summary>
        /// Gets the CD recorder, null until LoadRecorder creates it
        /// </summary>
        public AudioSoundRecorder.AudioSoundRecorder AudioRecorder
        {
            get { return m_AudioRecorder; }
        }

        /// <summary>
        /// Creates the audio editor and shows its waveform in this control
        /// </summary>
        public void LoadEditor()
        {
            m_AudioEditor = new AudioSoundEditor.AudioSoundEditor();
            m_AudioEditor.DisplayWaveformAnalyzer.Create(this);
        }

        /// <summary>
        /// Creates the CD recorder
        /// </summary>
        public void LoadRecorder()
        {
            m_AudioRecorder = new AudioSoundRecorder.AudioSoundRecorder();
        }

        /// <summary>
        /// Redraws the waveform
        /// </summary>
        public void RefreshWaveForm()
        {
            Invalidate();
        }
    }
}
