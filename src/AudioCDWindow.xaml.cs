/*
 * Lets the user pick an input drive and one of its audio CD tracks, then rips that track to a
 * temporary WAV file. Choosing a drive refills TrackList with one entry per track, read through
 * the waveform control's recorder. The select button builds a one-item progress queue and starts
 * it, and the queue's events drive the progress bar and the final outcome. Only a rip with no
 * error and no cancel sets DialogResult to true, leaving RippedTrack holding the WAV path; on
 * error or cancel RippedTrack is cleared and the window stays open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

using MediaSuite.Core.UI;
using MediaSuite.Core;
using MediaSuite.Audio;
using System.Windows.Threading;

namespace RingFactory
{
    /// <summary>
    /// Interaction logic for AudioCDWindow.xaml
    /// </summary>
    public partial class AudioCDWindow : Window
    {
        #region Dependency Properties

        /// <summary>
        /// Holds display strings in track order, so combo index i stands for CD track i + 1; when
        /// no tracks are found it holds a single placeholder entry instead.
        /// </summary>
        public static readonly DependencyProperty TrackListProperty = DependencyProperty.Register("TrackList", typeof(ThreadSafeObservableCollection<string>), typeof(AudioCDWindow));

        /// <summary>
        /// Gets or sets the list of audio tracks
        /// </summary>
        public ThreadSafeObservableCollection<string> TrackList
        {
            get { return (ThreadSafeObservableCollection<string>)GetValue(TrackListProperty); }
            set { SetValue(TrackListProperty, value); }
        }

        /// <summary>
        /// False whenever TrackList holds the placeholder rather than real tracks.
        /// </summary>
        public static readonly DependencyProperty HasTracksProperty = DependencyProperty.Register("HasTracks", typeof(bool), typeof(AudioCDWindow));

        /// <summary>
        /// Gets or sets whether the selected drive holds audio tracks
        /// </summary>
        public bool HasTracks
        {
            get { return (bool)GetValue(HasTracksProperty); }
            set { SetValue(HasTracksProperty, value); }
        }

        public static readonly DependencyProperty IsAvailableProperty = DependencyProperty.Register("IsAvailable", typeof(bool), typeof(AudioCDWindow));

        /// <summary>
        /// Gets or sets whether the controls are available
        /// </summary>
        public bool IsAvailable
        {
            get { return (bool)GetValue(IsAvailableProperty); }
            set { SetValue(IsAvailableProperty, value); }
        }
        #endregion 

        #region Fields
        /// <summary>
        /// Non-null only from the start of a rip until its completion handler runs;
        /// CancelButton_Click relies on this to tell a running rip from an idle dialog.
        /// </summary>
        private ProgressItemQueue m_RipCDQueue;
        #endregion
         
        #region Constructor
        /// <summary>
        /// Creates a new instance of the AudioCdWindow class.
        /// </summary>
        public AudioCDWindow()
        {           
            // Assigned before InitializeComponent so that TrackList is already a live collection
            // while the XAML loads.
            this.TrackList = new ThreadSafeObservableCollection<string>();
            this.HasTracks = false;
            this.IsAvailable = true;
            InitializeComponent();                        
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the path of the ripped track
        /// </summary>
        public string RippedTrack { get; set; }
        #endregion

        #region Event Handlers
        private void InputDriveComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //set trackcombobox items
            this.TrackList.Clear();
            if (m_InputDriveComboBox.SelectedInputDrive.DiscType == InputDriveDiscType.AudioCd)
            {
                // The recorder is loaded lazily, the first time an audio disc is selected.
                if (m_AudioWaveform.AudioRecorder == null)
                {
                    m_AudioWaveform.LoadRecorder();
                }

                // The combo's SelectedIndex is used directly as the recorder's drive number, so
                // both must list drives in the same order.
                int trackCount = m_AudioWaveform.AudioRecorder.GetCdNumTracks((short)m_InputDriveComboBox.SelectedIndex);
                if (trackCount == 0)
                {
                    this.HasTracks = false;
                    this.TrackList.Add("Audio Tracks not found");
                    this.m_AudioTrackComboBox.SelectedIndex = 0;
                }
                else
                {
                    this.HasTracks = true;
                    // Tracks are numbered from 1. A track lasting 245000 ms becomes "Audio Track 1
                    // - 04:05"; mm shows only the minutes component, so a track of an hour or more
                    // loses its hours.
                    for (int i = 1; i <= trackCount; i++)
                    {
                        TimeSpan duration = TimeSpan.FromMilliseconds(m_AudioWaveform.AudioRecorder.GetCdTrackDurationMs((short)m_InputDriveComboBox.SelectedIndex, (short)i));
                        this.TrackList.Add(String.Format("Audio Track {0} - {1:mm\\:ss}", i, duration));
                    }

                    this.m_AudioTrackComboBox.SelectedIndex = 0;
                }
            }
            else
            {
                this.HasTracks = false;
                this.TrackList.Add("Audio Tracks not found");
                this.m_AudioTrackComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// While a rip runs, Cancel stops it and the dialog stays open; otherwise Cancel closes it
        /// with a false result.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_RipCDQueue != null)
            {
                m_RipCDQueue.StopCurrentItem();
            }
            else
            {
                this.DialogResult = false;
            }
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            m_InputDriveComboBox.Refresh();
        }

        private void SelectAudioButton_Click(object sender, RoutedEventArgs e)
        {
            //hide the select button and disable the controls
            m_SelectAudioButton.Visibility = Visibility.Hidden;
            // Locks the controls so the drive and track cannot change during the rip.
            this.IsAvailable = false;

            //instantiate and attach progress event to audio track queue
            m_RipCDQueue = new ProgressItemQueue();
            // A fresh queue and fresh handlers are used for each rip; the completion handler
            // detaches them.
            m_RipCDQueue.ProgressQueueCompleted += new ProgressQueueCompletedEventHandler(RipCDQueue_ProgressQueueCompleted);
            m_RipCDQueue.UpdateDisplay += new EventHandler(RipCDQueue_UpdateDisplay);

            //define the AudioEncodeSettings for all the audio tracks
            AudioEncodeSettings audioEncodeSettings = new AudioEncodeSettings();
            // Every rip copies to WAV at 44100 Hz.
            audioEncodeSettings.WavMode = WavMode.Copy;
            audioEncodeSettings.Format = MediaSuite.Audio.AudioFormat.Wav;
            audioEncodeSettings.SamplingRate = 44100;

            //get the cd track
            short cdTrack = (short)(m_AudioTrackComboBox.SelectedIndex + 1);

            //create the track output file
            RippedTrack = TempManager.GetTempFile("wav");
            // Relies on AudioRecorder having been loaded when an audio disc was selected.
            TimeSpan duration = TimeSpan.FromMilliseconds(m_AudioWaveform.AudioRecorder.GetCdTrackDurationMs((short)m_InputDriveComboBox.SelectedIndex, cdTrack));

            //create the new Cd track
            RipCdTrackProgressItem item = new RipCdTrackProgressItem();
            // Progress size estimate at 24000 per second of audio: a 245 s track gives 5,880,000.
            item.TotalBytes = duration.TotalSeconds * 24000.0;
            item.SoundRecorder = m_AudioWaveform.AudioRecorder;
            item.EncodeSettings = audioEncodeSettings;
            item.OutputFile = RippedTrack;
            item.CDTrack = cdTrack;

            // Same drive index used when the track list was built, so the track number refers to
            // the listed disc.
            item.CDDrive = (short)m_InputDriveComboBox.SelectedIndex;

            // The title is just the file name of the temporary output path.
            item.Title = System.IO.Path.GetFileName(item.OutputFile);

            //show that the progress bar is entering some progress
            m_ProgressBar.Visibility = Visibility.Visible;

            //add to the progress queue
            m_RipCDQueue.Add(item);

            //start the ripping
            m_RipCDQueue.StartCurrentItem();
        }

        private void RipCDQueue_UpdateDisplay(object sender, EventArgs e)
        {
            // Mirrors the queue's percentage onto the progress bar on each display update.
            m_ProgressBar.Value = m_RipCDQueue.PercentComplete;
        }

        private void RipCDQueue_ProgressQueueCompleted(object sender, EventArgs e)
        {
            this.IsAvailable = true;
            m_SelectAudioButton.Visibility = Visibility.Visible;
            m_ProgressBar.Visibility = Visibility.Hidden;

            // Handlers are detached before the queue reference is dropped below.
            m_RipCDQueue.ProgressQueueCompleted -= new ProgressQueueCompletedEventHandler(RipCDQueue_ProgressQueueCompleted);
            m_RipCDQueue.UpdateDisplay -= new EventHandler(RipCDQueue_UpdateDisplay);

            // An error takes precedence over a cancel; setting DialogResult only on clean success
            // closes the dialog with RippedTrack pointing at the new file.
            if (m_RipCDQueue.ErrorMessage != null)
            {
                this.RippedTrack = null;
                MessageBox.Show("Failed to copy the audio cd track: " + m_RipCDQueue.ErrorMessage, "Error");
            }
            else if (m_RipCDQueue.Canceled)
            {
                this.RippedTrack = null;
            }
            else
            {
                this.DialogResult = true;
            }

            // Clearing the field returns the dialog to idle, so Cancel closes it again and a new
            // rip can start.
            m_RipCDQueue = null;
        }
        #endregion
    }
}
