// Stand-in for the audio editing component (AudioSoundEditor): its waveform display, plain
// drawing of the sound's peaks on a Windows Forms control, with a range selected by dragging.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AudioSoundEditor
{
    /// <summary>
    /// Computes and draws the sound's waveform, zooms it and selects a range on it
    /// </summary>
    public class WaveformAnalyzer
    {
        #region Fields
        private readonly AudioSoundEditor m_Editor;
        private Control m_Control;
        private WAVEFORM_ANALYZER_SETTINGS m_Settings;
        private float[] m_PeakMin = new float[0];
        private float[] m_PeakMax = new float[0];
        private int m_FramesPerPeak = 1;
        private int m_DisplayBeginMs;
        private int m_DisplayEndMs;
        private bool m_HasSelection;
        private bool m_Selecting;
        private int m_SelectionAnchorMs;
        private int m_SelectionOtherMs;
        #endregion

        internal WaveformAnalyzer(AudioSoundEditor editor)
        {
            m_Editor = editor;
            m_Settings.nResolution = enumAnalyzerResolutions.enResolution_500Samples;
        }

        #region Methods
        /// <summary>
        /// Shows the waveform on a control, where a mouse drag selects a range
        /// </summary>
        public void Create(Control control)
        {
            m_Control = control;
            m_Control.Paint += Control_Paint;
            m_Control.MouseDown += Control_MouseDown;
            m_Control.MouseMove += Control_MouseMove;
            m_Control.MouseUp += Control_MouseUp;
        }

        /// <summary>
        /// Copies the graphical settings
        /// </summary>
        public void GetGraphicalSettings(ref WAVEFORM_ANALYZER_SETTINGS settings)
        {
            settings = m_Settings;
        }

        /// <summary>
        /// Sets the graphical settings, used by the next analysis
        /// </summary>
        public void SetGraphicalSettings(WAVEFORM_ANALYZER_SETTINGS settings)
        {
            m_Settings = settings;
        }

        /// <summary>
        /// Computes the peaks of the whole sound at the set resolution, then raises WaveAnalysisStop
        /// </summary>
        public void AnalyzeFullSound()
        {
            float[] samples = m_Editor.Samples;
            int channels = m_Editor.Format.Channels;
            m_FramesPerPeak = (int)m_Settings.nResolution;

            int peaks = (samples.Length / channels + m_FramesPerPeak - 1) / m_FramesPerPeak;
            m_PeakMin = new float[peaks];
            m_PeakMax = new float[peaks];
            for (int i = 0; i < samples.Length; i++)
            {
                int peak = i / channels / m_FramesPerPeak;
                m_PeakMin[peak] = Math.Min(m_PeakMin[peak], samples[i]);
                m_PeakMax[peak] = Math.Max(m_PeakMax[peak], samples[i]);
            }

            m_Editor.OnWaveAnalysisStop();
        }

        /// <summary>
        /// Returns the selected range in milliseconds; begin equals end after a click without a drag
        /// </summary>
        public void GetSelection(ref bool bSelectionAvailable, ref int nBeginMs, ref int nEndMs)
        {
            bSelectionAvailable = m_HasSelection;
            nBeginMs = Math.Min(m_SelectionAnchorMs, m_SelectionOtherMs);
            nEndMs = Math.Max(m_SelectionAnchorMs, m_SelectionOtherMs);
        }

        /// <summary>
        /// Shows the middle half of the shown range
        /// </summary>
        public void ZoomIn()
        {
            int quarter = (m_DisplayEndMs - m_DisplayBeginMs) / 4;
            SetDisplayRange(m_DisplayBeginMs + quarter, m_DisplayEndMs - quarter);
        }

        /// <summary>
        /// Shows twice the shown range
        /// </summary>
        public void ZoomOut()
        {
            int half = (m_DisplayEndMs - m_DisplayBeginMs) / 2;
            SetDisplayRange(m_DisplayBeginMs - half, m_DisplayEndMs + half);
        }

        /// <summary>
        /// Shows the whole sound
        /// </summary>
        public void ZoomToFullSound()
        {
            SetDisplayRange(0, m_Editor.GetSoundDuration());
        }

        /// <summary>
        /// Shows the selected range, with a tenth of its length on each side when bAddMargins is set
        /// </summary>
        public void ZoomToSelection(bool bAddMargins)
        {
            int begin = Math.Min(m_SelectionAnchorMs, m_SelectionOtherMs);
            int end = Math.Max(m_SelectionAnchorMs, m_SelectionOtherMs);
            if (m_HasSelection && end > begin)
            {
                int margin = bAddMargins ? (end - begin) / 10 : 0;
                SetDisplayRange(begin - margin, end + margin);
            }
        }

        internal void ClearSelection()
        {
            m_HasSelection = false;
            m_SelectionAnchorMs = 0;
            m_SelectionOtherMs = 0;
        }

        private void SetDisplayRange(int nBeginMs, int nEndMs)
        {
            m_DisplayBeginMs = Math.Max(0, nBeginMs);
            m_DisplayEndMs = Math.Min(m_Editor.GetSoundDuration(), nEndMs);
            m_Control.Invalidate();
            m_Editor.OnWaveAnalyzerDisplayRangeChange();
        }

        private int XToMs(int x)
        {
            int ms = m_DisplayBeginMs + (int)((long)x * (m_DisplayEndMs - m_DisplayBeginMs) / Math.Max(1, m_Control.ClientSize.Width));
            return Math.Max(0, Math.Min(m_Editor.GetSoundDuration(), ms));
        }

        private int MsToX(int ms)
        {
            return (int)((long)(ms - m_DisplayBeginMs) * m_Control.ClientSize.Width / Math.Max(1, m_DisplayEndMs - m_DisplayBeginMs));
        }

        private int MsToPeak(int ms)
        {
            return (int)((long)ms * m_Editor.Format.SampleRate / 1000 / m_FramesPerPeak);
        }
        #endregion

        #region Event Handlers
        private void Control_Paint(object sender, PaintEventArgs e)
        {
            float middle = m_Control.ClientSize.Height / 2f;
            e.Graphics.Clear(Color.Black);

            for (int x = 0; x < m_Control.ClientSize.Width; x++)
            {
                int first = MsToPeak(XToMs(x));
                int last = Math.Min(m_PeakMin.Length, Math.Max(first + 1, MsToPeak(XToMs(x + 1))));
                float min = 0;
                float max = 0;
                for (int peak = first; peak < last; peak++)
                {
                    min = Math.Min(min, m_PeakMin[peak]);
                    max = Math.Max(max, m_PeakMax[peak]);
                }

                e.Graphics.DrawLine(Pens.LimeGreen, x, middle - max * middle, x, middle - min * middle);
            }

            if (m_HasSelection)
            {
                int begin = MsToX(Math.Min(m_SelectionAnchorMs, m_SelectionOtherMs));
                int end = MsToX(Math.Max(m_SelectionAnchorMs, m_SelectionOtherMs));
                using (Brush brush = new SolidBrush(Color.FromArgb(80, Color.White)))
                {
                    e.Graphics.FillRectangle(brush, begin, 0, Math.Max(1, end - begin), m_Control.ClientSize.Height);
                }
            }
        }

        private void Control_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                m_Selecting = true;
                m_HasSelection = true;
                m_SelectionAnchorMs = XToMs(e.X);
                m_SelectionOtherMs = m_SelectionAnchorMs;
                m_Control.Invalidate();
            }
        }

        private void Control_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_Selecting)
            {
                m_SelectionOtherMs = XToMs(e.X);
                m_Control.Invalidate();
            }
        }

        private void Control_MouseUp(object sender, MouseEventArgs e)
        {
            if (m_Selecting)
            {
                m_Selecting = false;
                m_Editor.OnWaveAnalyzerSelectionChange();
            }
        }
        #endregion
    }
}
