/*
 * Loads an audio file or a ripped CD track into a hosted waveform editor. The user can play the
 * whole sound or a selection, zoom, and amplify, then export the sound or selection as MP3, WAV or
 * AAC to save it, send it, or pass it to the system file transfer tool. Routed commands drive
 * handlers that check HasAudio and then call into m_AudioWaveform.AudioEditor. Each export handler
 * disables the window, starts a loading status and subscribes its own SoundExportDone callback
 * before exporting, and that callback undoes all three steps and reports the result. Loading
 * status events swap the waveform host for a status overlay, and SoundPlaybackDone either restarts
 * playback from the stored selection fields or clears IsPlaying.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Forms.Integration;
using Microsoft.Win32;
using AudioSoundEditor;
using MediaSuite.Audio;
using MediaSuite.Core;
using MediaSuite.Core.UI;
using System.Threading;

namespace RingFactory
{
	public partial class AudioEditorWindow : Window
	{
		/// <summary>
		/// Set true when playback starts, and cleared on stop or when playback ends with looping
		/// off; it is registered without metadata, so it starts false.
		/// </summary>
		public static readonly DependencyProperty IsPlayingProperty = DependencyProperty.Register("IsPlaying", typeof(bool), typeof(AudioEditorWindow));

		public bool IsPlaying
		{
			get { return (bool)GetValue(IsPlayingProperty); }
			set { SetValue(IsPlayingProperty, value); }
		}

		/// <summary>
		/// Gates nearly every command handler; Open sets it true only when the load reports
		/// success, and after the constructor nothing in this class sets it false again.
		/// </summary>
		public static readonly DependencyProperty HasAudioProperty = DependencyProperty.Register("HasAudio", typeof(bool), typeof(AudioEditorWindow));
		public bool HasAudio
		{
			get { return (bool)GetValue(HasAudioProperty); }
			set { SetValue(HasAudioProperty, value); }
		}

		/// <summary>
		/// Flipped by the Loop command and read only when playback finishes, to decide whether to
		/// restart.
		/// </summary>
		public static readonly DependencyProperty IsLoopingPlaybackProperty = DependencyProperty.Register("IsLoopingPlayback", typeof(bool), typeof(AudioEditorWindow));
		public bool IsLoopingPlayback
		{
			get { return (bool)GetValue(IsLoopingPlaybackProperty); }
			set { SetValue(IsLoopingPlaybackProperty, value); }
		}

		/// <summary>
		/// Shown while a load or export runs; the constructor sets it to Hidden before
		/// InitializeComponent so the overlay starts hidden.
		/// </summary>
		public static readonly DependencyProperty LoadingStatusVisibilityProperty = DependencyProperty.Register("LoadingStatusVisibility", typeof(Visibility), typeof(AudioEditorWindow));
		public Visibility LoadingStatusVisibility
		{
			get { return (Visibility)GetValue(LoadingStatusVisibilityProperty); }
			set { SetValue(LoadingStatusVisibilityProperty, value); }
		}

		/// <summary>
		/// Registered without metadata, so it starts at Visibility.Visible until the close button
		/// collapses it; the help menu item shows it again.
		/// </summary>
		public static readonly DependencyProperty HelpVisibilityProperty = DependencyProperty.Register("HelpVisibility", typeof(Visibility), typeof(AudioEditorWindow));
		public Visibility HelpVisibility
		{
			get { return (Visibility)GetValue(HelpVisibilityProperty); }
			set { SetValue(HelpVisibilityProperty, value); }
		}

		/// <summary>
		/// Shift+Space plays the whole sound, while plain Space plays the current selection.
		/// </summary>
		public static readonly RoutedUICommand Play = new RoutedUICommand("Play", "Play", typeof(AudioEditorWindow), new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.Space, ModifierKeys.Shift) }));
		public static readonly RoutedUICommand PlaySelected = new RoutedUICommand("Play Selected", "PlaySelected", typeof(AudioEditorWindow), new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.Space) }));
		/// <summary>
		/// Loop accepts two gestures, Ctrl+L and F8.
		/// </summary>
		public static readonly RoutedUICommand LoopPlayback = new RoutedUICommand("Loop", "Loop", typeof(AudioEditorWindow), new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.L, ModifierKeys.Control), new KeyGesture(Key.F8) }));
		public static readonly RoutedUICommand ShowAll = new RoutedUICommand("Show All", "ShowAll", typeof(AudioEditorWindow), new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.F5) }));
		/// <summary>
		/// Key.Add and Key.Subtract are the numeric keypad plus and minus keys.
		/// </summary>
		public static readonly RoutedUICommand ZoomIn = new RoutedUICommand("Zoom In", "ZoomIn", typeof(AudioEditorWindow), new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.Add) }));
		public static readonly RoutedUICommand ZoomOut = new RoutedUICommand("Zoom Out", "ZoomOut", typeof(AudioEditorWindow), new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.Subtract) }));
		public static readonly RoutedUICommand ZoomSelection = new RoutedUICommand("Zoom Selection", "ZoomSelection", typeof(AudioEditorWindow), new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.F4) }));
		public static readonly RoutedUICommand SendRingtone = new RoutedUICommand("Send Ringtone", "SendRingtone", typeof(AudioEditorWindow), new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.W, ModifierKeys.Control) }));
		public static readonly RoutedUICommand InfraredRingtone = new RoutedUICommand("Infrared Ringtone", "InfraredRingtone", typeof(AudioEditorWindow), new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.I, ModifierKeys.Control) }));
		public static readonly RoutedUICommand BluetoothRingtone = new RoutedUICommand("Bluetooth Ringtone", "BluetoothRingtone", typeof(AudioEditorWindow), new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.W, ModifierKeys.Control) }));
        public static readonly RoutedUICommand OpenCDTrack = new RoutedUICommand("Open CD Track", "OpenCDTrack", typeof(AudioEditorWindow), new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.R, ModifierKeys.Control) }));

		/// <summary>
		/// Raises the begin, change and end events handled below, which swap the status overlay in
		/// and out.
		/// </summary>
		private LoadingStatus m_LoadingStatus = new LoadingStatus();
		/// <summary>
		/// Holds the ID from the latest BeginLoadingStatus call so the matching EndLoadingStatus
		/// can be issued later, possibly from an export callback; starting a new operation
		/// overwrites it.
		/// </summary>
		private Guid m_LoadingStatusID = Guid.Empty;

		#region Fields

        private const string BASE_TITLE = "Ring Factory Audio Converter";

        /// <summary>
        /// Name of the loaded file without its folder or extension; it is used in the title and as
        /// the file name for sent ringtones.
        /// </summary>
        private string m_DefaultFilename;
        bool m_IsCreatingRingtone;
        /// <summary>
        /// Volume percentage the audio currently carries relative to the loaded file, kept equal to
        /// the amplify slider; each load resets it to 100.
        /// </summary>
        double m_CurrentAmplifyVolume = 100.0;
        /// <summary>
        /// Full path of the latest export target, as returned by SaveTo and read by the export
        /// callbacks.
        /// </summary>
        string m_SendPath;

        /// <summary>
        /// Range used by PlayAudio. PlaySelected fills it from the analyzer selection and Play
        /// zeroes it; it is kept between calls so a looped restart replays the same range.
        /// </summary>
        int m_BeginSelectionInMs;
        int m_EndSelectionInMs;
        bool m_SelectionAvailable;

        #endregion Fields 

        #region Constructors (1) 

		/// <summary>
		/// Constructor
		/// </summary>
		public AudioEditorWindow()
		{
			LoadingStatusVisibility = Visibility.Hidden;
			HasAudio = false;

			InitializeComponent();

			// Load the editor
			m_AudioWaveform.LoadEditor();

			// Subscribe for editor messages
			m_AudioWaveform.AudioEditor.SoundLoadingDone += new AudioSoundEditor.AudioSoundEditor.SoundLoadingDoneEventHandler(AudioEditor_SoundLoadingDone);
			// After an edit such as the amplify effect, the handler reanalyzes the full sound so
			// the waveform shows the changed samples.
			m_AudioWaveform.AudioEditor.SoundEditDone += new AudioSoundEditor.AudioSoundEditor.SoundEditDoneEventHandler(AudioEditor_SoundEditDone);
			m_AudioWaveform.AudioEditor.SoundEditStarted += new AudioSoundEditor.AudioSoundEditor.SoundEditStartedEventHandler(AudioEditor_SoundEditStarted);

			// When analysis stops, the waveform control is refreshed to draw the new data.
			m_AudioWaveform.AudioEditor.WaveAnalysisStop += new AudioSoundEditor.AudioSoundEditor.WaveAnalysisStopEventHandler(AudioEditor_WaveAnalysisStop);
			m_AudioWaveform.AudioEditor.WaveAnalyzerDisplayRangeChange += new AudioSoundEditor.AudioSoundEditor.WaveAnalyzerDisplayRangeChangeEventHandler(AudioEditor_WaveAnalyzerDisplayRangeChange);
			m_AudioWaveform.AudioEditor.WaveAnalyzerSelectionChange += new AudioSoundEditor.AudioSoundEditor.WaveAnalyzerSelectionChangeEventHandler(AudioEditor_WaveAnalyzerSelectionChange);

			// Playback completion drives looping and the IsPlaying flag.
			m_AudioWaveform.AudioEditor.SoundPlaybackDone += new AudioSoundEditor.AudioSoundEditor.EventHandler(AudioEditor_SoundPlaybackDone);

			m_LoadingStatus.BeginStatus += new BeginLoadingStatusEvent(LoadingStatus_BeginStatus);
			m_LoadingStatus.ChangeStatus += new ChangeLoadingStatusEvent(LoadingStatus_ChangeStatus);
			m_LoadingStatus.EndStatus += new EndLoadingStatusEvent(LoadingStatus_EndStatus);
		}

		/// <summary>
		/// With looping on, it waits 100 ms on the calling thread and calls PlayAudio, which
		/// replays the range held in the selection fields; otherwise it only clears IsPlaying.
		/// </summary>
		private void AudioEditor_SoundPlaybackDone(object sender, EventArgs e)
		{
			if (IsLoopingPlayback == true)
			{
				System.Threading.Thread.Sleep(100);
				PlayAudio();
			}
			else
			{
				IsPlaying = false;
			}
		}

		#endregion Constructors 

		#region Methods

		/// <summary>
		/// Hides the overlay and shows the waveform host again.
		/// </summary>
		private void LoadingStatus_EndStatus(object sender, LoadingStatusEventArgs args)
		{
			LoadingStatusVisibility = Visibility.Hidden;
			m_WindowsFormHost.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Updates the overlay text without changing any visibility.
		/// </summary>
		private void LoadingStatus_ChangeStatus(object sender, LoadingStatusEventArgs args)
		{
			m_LoadingStatusText.Text = args.Text;
		}

		/// <summary>
		/// Hosted Windows Forms content draws over WPF elements in the same area, so the host is
		/// hidden while the overlay is shown.
		/// </summary>
		private void LoadingStatus_BeginStatus(object sender, LoadingStatusEventArgs args)
		{
			m_LoadingStatusText.Text = args.Text;
			LoadingStatusVisibility = Visibility.Visible;
			m_WindowsFormHost.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Stops playback first; the Stop handler ignores its arguments, so nulls are passed. Only
		/// the first returned path is opened, and a null result opens nothing.
		/// </summary>
		private void OpenCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			StopCommandBinding_Executed(null, null);

			string[] files = OpenFilesButton.OpenFiles(OpenFilesButtonFilterType.AudioOnly, false);
			if (files != null)
			{
				string filename = files[0];
				Open(filename);
			}
		}

        /// <summary>
        /// Same pattern for a CD track: the dialog's RippedTrack path is loaded only when
        /// ShowDialog returns true.
        /// </summary>
        private void OpenCDTrackCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
			StopCommandBinding_Executed(null, null);

			AudioCDWindow window = new AudioCDWindow();
			if(window.ShowDialog() == true)
			{
				Open(window.RippedTrack);
			}
        }

		/// <summary>
		/// Starts a loading status and resets the amplify state to 100, so later slider ratios are
		/// measured against the fresh audio. It then loads the file in memory mode and checks
		/// LastError right after the call. The status is ended whether or not the load succeeded.
		/// </summary>
		public void Open(string path)
		{
			m_LoadingStatusID = LoadingStatus.BeginLoadingStatus("Loading Audio Data");
			m_DefaultFilename = System.IO.Path.GetFileNameWithoutExtension(path);
			m_CurrentAmplifyVolume = 100.0;
			m_AmplifySlider.Value = 100;

			m_AudioWaveform.AudioEditor.SetLoadingMode(AudioSoundEditor.enumLoadingModes.enLoadingMode_InMemory);
			m_AudioWaveform.AudioEditor.LoadSound(path);

			if (m_AudioWaveform.AudioEditor.LastError != AudioSoundEditor.enumErrorCodes.enErrorCode_Success)
			{
				HandleAudioError("Unable to load the audio the audio file.");
			}
			else
			{
				HasAudio = true;
				// m_DefaultFilename already lacks its folder and extension, so GetFileName returns
				// it unchanged; for example, C:\Music\song.mp3 gives a title of "song - " followed
				// by BASE_TITLE.
				Title = System.IO.Path.GetFileName(m_DefaultFilename) + " - " + BASE_TITLE;
			}

			LoadingStatus.EndLoadingStatus(m_LoadingStatusID);
		}

		/// <summary>
		/// Clears the stored selection so that PlayAudio plays the whole sound.
		/// </summary>
		private void PlayCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (HasAudio == false)
				return;

			m_SelectionAvailable = false;
			m_BeginSelectionInMs = 0;
			m_EndSelectionInMs = 0;
			PlayAudio();
		}

		/// <summary>
		/// Copies the analyzer's current selection into the shared fields, which PlayAudio and
		/// looped restarts then use; if GetSelection reports no selection, the whole sound plays.
		/// </summary>
		private void PlaySelectedCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (HasAudio == false)
				return;

			IsPlaying = true;

			m_SelectionAvailable = false;
			m_BeginSelectionInMs = 0;
			m_EndSelectionInMs = 0;
			m_AudioWaveform.AudioEditor.DisplayWaveformAnalyzer.GetSelection(ref m_SelectionAvailable, ref m_BeginSelectionInMs, ref m_EndSelectionInMs);
			PlayAudio();
		}

		/// <summary>
		/// Handles three cases. With no selection it plays everything. A selection whose begin
		/// equals its end is a cursor position, played from there to the end (-1). Otherwise it
		/// plays only begin to end: begin 2000 and end 2000 plays from 2 s to the end, while begin
		/// 2000 and end 5000 plays 3 s.
		/// </summary>
		private void PlayAudio()
		{
			if (HasAudio == false)
				return;

			IsPlaying = true;
			if (m_SelectionAvailable == false)
			{
				m_AudioWaveform.AudioEditor.PlaySound();
				return;
			}
			else
			{
				if (m_BeginSelectionInMs == m_EndSelectionInMs)
				{
					// Play till end of sound
					m_AudioWaveform.AudioEditor.PlaySoundRange(m_BeginSelectionInMs, -1);
				}
				else
				{
					// Play only the selection
					m_AudioWaveform.AudioEditor.PlaySoundRange(m_BeginSelectionInMs, m_EndSelectionInMs);
				}
			}
		}

		/// <summary>
		/// Also called directly, with null arguments, from the open handlers, the amplify slider
		/// and window closing; it does nothing before any audio is loaded.
		/// </summary>
		private void StopCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (HasAudio == false)
				return;

			IsPlaying = false;
			if(m_AudioWaveform != null)
				m_AudioWaveform.AudioEditor.StopSound();
		}

		/// <summary>
		/// Each zoom handler returns when no audio is loaded and otherwise delegates to the
		/// waveform analyzer.
		/// </summary>
		private void ZoomInCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (HasAudio == false)
				return;

			m_AudioWaveform.AudioEditor.DisplayWaveformAnalyzer.ZoomIn();
		}

		private void ZoomOutCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (HasAudio == false)
				return;

			m_AudioWaveform.AudioEditor.DisplayWaveformAnalyzer.ZoomOut();
		}

		private void ShowAllCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (HasAudio == false)
				return;

			m_AudioWaveform.AudioEditor.DisplayWaveformAnalyzer.ZoomToFullSound();		
		}

		private void ZoomSelectionCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (HasAudio == false)
				return;

			m_AudioWaveform.AudioEditor.DisplayWaveformAnalyzer.ZoomToSelection(false);
		}

		/// <summary>
		/// The filter order matches the format tabs (MP3, WAV, Apple ringtone), so tab index + 1
		/// preselects the active format, since FilterIndex is 1-based. After the user confirms, it
		/// disables the window, starts a status, subscribes the save callback and starts the
		/// export; the callback restores everything.
		/// </summary>
		private void SaveCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (HasAudio == false)
				return;

			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Title = "Save Ringtone";
			dlg.InitialDirectory = FileUtil.DefaultMusicPath;
			dlg.Filter = "MP3 (*.mp3)|*.mp3|Wave (*.wav)|*.wav|Apple Ringtone (*.m4r)|*.m4r";
			dlg.FilterIndex = m_FormatTabs.SelectedIndex + 1;

			if (dlg.ShowDialog() != true)
				return;

			this.IsEnabled = false;

			m_LoadingStatusID = LoadingStatus.BeginLoadingStatus("Saving Ringtone Data");

			m_AudioWaveform.AudioEditor.SoundExportDone += new AudioSoundEditor.AudioSoundEditor.SoundExportDoneEventHandler(AudioEditor_SaveRingtoneExportDone);

			// Maps the filter the user ended on, which can differ from the tab, to an encoding
			// format; any other index keeps MP3.
			enumEncodingFormats format = enumEncodingFormats.enEncodingFormat_MP3;
			switch (dlg.FilterIndex)
			{
				case 1: format = enumEncodingFormats.enEncodingFormat_MP3; break;
				case 2: format = enumEncodingFormats.enEncodingFormat_WAV; break;
				case 3: format = enumEncodingFormats.enEncodingFormat_AAC; break;
			}
			// SaveTo returns the path it exports to; the callback reads that path from m_SendPath.
			m_SendPath = SaveTo(System.IO.Path.GetDirectoryName(dlg.FileName),
				System.IO.Path.GetFileNameWithoutExtension(dlg.FileName),
				format);
		}

		/// <summary>
		/// Re-enables the window, ends the status and unsubscribes itself, so a later export's
		/// completion does not also run this handler. Removing a newly created delegate works
		/// because delegates for the same method and target compare equal.
		/// </summary>
		private void AudioEditor_SaveRingtoneExportDone(object sender, SoundExportDoneEventArgs e)
		{
			this.IsEnabled = true;

			LoadingStatus.EndLoadingStatus(m_LoadingStatusID);

			m_AudioWaveform.AudioEditor.SoundExportDone -= new AudioSoundEditor.AudioSoundEditor.SoundExportDoneEventHandler(AudioEditor_SaveRingtoneExportDone);

			if (e.nResult != AudioSoundEditor.enumErrorCodes.enErrorCode_Success)
			{
				HandleAudioError("An error occurred while trying to save the audio file.");
				return;
			}
			else
			{
				MessageBox.Show("The ringtone was saved successfully.", "- Ring Factory -");
			}
		}

		/// <summary>
		/// Exports to the temp folder in the active tab's format, named after the loaded file; the
		/// callback then opens SendFileWindow with that path. It does nothing while tab index 2
		/// (AAC) is active.
		/// </summary>
		private void SendRingtoneCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (HasAudio == false)
				return;

			if (m_FormatTabs.SelectedIndex == 2)
				return;

			this.IsEnabled = false;

			m_LoadingStatusID = LoadingStatus.BeginLoadingStatus("Saving Ringtone Data");

			m_AudioWaveform.AudioEditor.SoundExportDone += new AudioSoundEditor.AudioSoundEditor.SoundExportDoneEventHandler(AudioEditor_SendRingtoneExportDone);

			// Save to temp folder
			m_SendPath = SaveTo(TempManager.GetTempFolder(),
				System.IO.Path.GetFileNameWithoutExtension(m_DefaultFilename),
				GetSelectedFormat());
		}

		/// <summary>
		/// After a successful export, shows the send window modally with the exported file; on
		/// failure it shows the error instead.
		/// </summary>
		private void AudioEditor_SendRingtoneExportDone(object sender, SoundExportDoneEventArgs e)
		{
			this.IsEnabled = true;

			LoadingStatus.EndLoadingStatus(m_LoadingStatusID);

			m_AudioWaveform.AudioEditor.SoundExportDone -= new AudioSoundEditor.AudioSoundEditor.SoundExportDoneEventHandler(AudioEditor_SendRingtoneExportDone);

			if (e.nResult != AudioSoundEditor.enumErrorCodes.enErrorCode_Success)
			{
				HandleAudioError("An error occurred while trying to save the audio file.");
				return;
			}
			else
			{
				// Send file to target
				SendFileWindow wnd = new SendFileWindow();
				wnd.UploadFile = m_SendPath;
				wnd.ShowDialog();
			}
		}

		/// <summary>
		/// Works like Save, but the filter offers only MP3 and WAV, and the callback hands the file
		/// to the system file transfer tool. It does nothing while tab index 2 is active.
		/// </summary>
		private void BluetoothCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (HasAudio == false)
				return;

			if (m_FormatTabs.SelectedIndex == 2)
				return;

			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Title = "Save Ringtone";
			dlg.InitialDirectory = FileUtil.DefaultPicturePath;
			dlg.Filter = "MP3 (*.mp3)|*.mp3|Wave (*.wav)|*.wav";
			dlg.FilterIndex = m_FormatTabs.SelectedIndex + 1;

			if (dlg.ShowDialog() != true)
				return;

			this.IsEnabled = false;

			m_LoadingStatusID = LoadingStatus.BeginLoadingStatus("Saving Ringtone Data");

			m_AudioWaveform.AudioEditor.SoundExportDone += new AudioSoundEditor.AudioSoundEditor.SoundExportDoneEventHandler(AudioEditor_FSQUIRTExportDone);

			enumEncodingFormats format = enumEncodingFormats.enEncodingFormat_MP3;
			switch (dlg.FilterIndex)
			{
				case 1: format = enumEncodingFormats.enEncodingFormat_MP3; break;
				case 2: format = enumEncodingFormats.enEncodingFormat_WAV; break;
				case 3: format = enumEncodingFormats.enEncodingFormat_AAC; break;
			}
			m_SendPath = SaveTo(System.IO.Path.GetDirectoryName(dlg.FileName),
				System.IO.Path.GetFileNameWithoutExtension(dlg.FileName),
				format);
		}

		/// <summary>
		/// Infrared reuses the Bluetooth path unchanged, including its callback.
		/// </summary>
		private void InfraredCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			BluetoothCommandBinding_Executed(sender, e);
		}

		/// <summary>
		/// On success, starts the file transfer tool with the exported path in quotes, so spaces
		/// survive as one argument. Any failure to launch shows a message instead.
		/// </summary>
		private void AudioEditor_FSQUIRTExportDone(object sender, SoundExportDoneEventArgs e)
		{
			this.IsEnabled = true;

			LoadingStatus.EndLoadingStatus(m_LoadingStatusID);

			m_AudioWaveform.AudioEditor.SoundExportDone -= new AudioSoundEditor.AudioSoundEditor.SoundExportDoneEventHandler(AudioEditor_FSQUIRTExportDone);

			if (e.nResult != AudioSoundEditor.enumErrorCodes.enErrorCode_Success)
			{
				HandleAudioError("An error occurred while trying to save the audio file.");
				return;
			}
			else
			{
				try
				{
					// On 64-bit Windows it uses windir\Sysnative, the alias through which a 32-bit
					// process reaches the native system folder; otherwise it uses the system
					// directory.
					if (Environment.Is64BitOperatingSystem)
						System.Diagnostics.Process.Start(FileUtil.FixFolderPath(System.Environment.GetEnvironmentVariable("windir")) + "Sysnative\\fsquirt.exe", "\"" + m_SendPath + "\"");
					else
						System.Diagnostics.Process.Start(FileUtil.FixFolderPath(Environment.SystemDirectory) + "fsquirt.exe", "\"" + m_SendPath + "\"");
				}
				catch
				{
					MessageBox.Show("Unable to launch file transfer tool", "Error");
				}
			}
		}

		/// <summary>
		/// Maps tab index to format: 0 is MP3, 1 is WAV, 2 is AAC, and any other index, including
		/// -1 for no selected tab, falls back to MP3.
		/// </summary>
		private AudioSoundEditor.enumEncodingFormats GetSelectedFormat()
		{
			switch (m_FormatTabs.SelectedIndex)
			{
				case 0: return enumEncodingFormats.enEncodingFormat_MP3;
				case 1: return enumEncodingFormats.enEncodingFormat_WAV;
				case 2: return enumEncodingFormats.enEncodingFormat_AAC;
				default: return enumEncodingFormats.enEncodingFormat_MP3;
			}
		}

		/// <summary>
		/// Configures the editor's encoder for the format and starts exporting the current
		/// selection to folder, name and extension, then returns that target path. The result is
		/// reported through SoundExportDone, which the caller subscribes before calling.
		/// </summary>
		private string SaveTo(string folder, string filename, enumEncodingFormats format)
		{
			// Selection
			bool bSelection = false;
			int nBeginSelectionInMs = 0;
			int nEndSelectionInMs = 0;
			m_AudioWaveform.AudioEditor.DisplayWaveformAnalyzer.GetSelection(ref bSelection, ref nBeginSelectionInMs, ref nEndSelectionInMs);
			// Uses the same rules as playback: no selection exports the whole sound, and a begin
			// equal to the end exports from that point to the end.
			if (bSelection == false)
			{
				nBeginSelectionInMs = 0;
				nEndSelectionInMs = -1;	// -1 means until end of sound
			}
			else if (nBeginSelectionInMs == nEndSelectionInMs)
			{
				nEndSelectionInMs = -1; // -1 means until end of sound
			}

			// Save with new filename
			string extension = GetExtension(format);
			// The extension comes from GetExtension, so AAC exports get .m4r.
			string filerep = FileUtil.FixFolderPath(folder) + filename + "." + extension;
			// MP3 and AAC use 44.1 kHz stereo; only WAV overrides these from its own combo boxes.
			int nSampleRate = 44100;
			int nChannels = 2;
			switch (format)
			{
				case enumEncodingFormats.enEncodingFormat_AAC:
					m_AudioWaveform.AudioEditor.EncodeFormats.FormatToUse = enumEncodingFormats.enEncodingFormat_AAC;
					m_AudioWaveform.AudioEditor.EncodeFormats.AAC.EncodeMode = enumAacEncodeModes.enAacEncodeCompressionMode;
					// AAC uses a fixed bitrate string and is wrapped in an MP4 container.
					m_AudioWaveform.AudioEditor.EncodeFormats.AAC.CustomString = "-b " + "192";
					m_AudioWaveform.AudioEditor.EncodeFormats.AAC.WrapInMP4 = true;
					break;
				case enumEncodingFormats.enEncodingFormat_MP3:
					m_AudioWaveform.AudioEditor.EncodeFormats.FormatToUse = enumEncodingFormats.enEncodingFormat_MP3;
					m_AudioWaveform.AudioEditor.EncodeFormats.MP3.EncodeMode = enumMp3EncodeModes.enMp3EncodeMode_CBR;
					// The combo shows kbps, so a selection of 128 becomes 128000.
					m_AudioWaveform.AudioEditor.EncodeFormats.MP3.CBR = GetComboBoxInt(m_BitrateCombo) * 1000;
					break;
				case enumEncodingFormats.enEncodingFormat_WAV:
					m_AudioWaveform.AudioEditor.EncodeFormats.FormatToUse = enumEncodingFormats.enEncodingFormat_WAV;
					// Channel index 0 gives 1 (mono) and index 1 gives 2 (stereo).
					nChannels = m_WavChannels.SelectedIndex + 1;
					// If no case matches, the WAV mode stays at whatever the editor last held.
					switch (m_WavBitsPerSample.SelectedIndex)
					{
						case 0: m_AudioWaveform.AudioEditor.EncodeFormats.WAV.EncodeMode = enumWavEncodeModes.enWavEncodeMode_PCM8; break;
						case 1: m_AudioWaveform.AudioEditor.EncodeFormats.WAV.EncodeMode = enumWavEncodeModes.enWavEncodeMode_PCM16; break;
						case 2: m_AudioWaveform.AudioEditor.EncodeFormats.WAV.EncodeMode = enumWavEncodeModes.enWavEncodeMode_PCM32; break;
					}
					nSampleRate = GetComboBoxInt(m_WavSampleRate);
					break;
			}

			m_AudioWaveform.AudioEditor.ExportToFile(
				nSampleRate,
				nChannels,
				0,
				nBeginSelectionInMs,
				nEndSelectionInMs,
				filerep);

			return filerep;
		}

		/// <summary>
		/// Parses the selected item's text after removing commas, so "44,100" becomes 44100. If no
		/// item is selected, item is null and reading Content throws; non-numeric text makes
		/// int.Parse throw.
		/// </summary>
		private int GetComboBoxInt(ComboBox box)
		{
			ComboBoxItem item = box.SelectedItem as ComboBoxItem;

			string strRet = item.Content.ToString();
			strRet = strRet.Replace(",", "");
			return int.Parse(strRet);
		}

		/// <summary>
		/// Formats not listed get the extension dat.
		/// </summary>
		private string GetExtension(AudioSoundEditor.enumEncodingFormats format)
		{
			switch (format)
			{
				case enumEncodingFormats.enEncodingFormat_AAC: return "m4r";
				case enumEncodingFormats.enEncodingFormat_MP3: return "mp3";
				case enumEncodingFormats.enEncodingFormat_OGG: return "ogg";
				case enumEncodingFormats.enEncodingFormat_WAV: return "wav";
				default: return "dat";
			}
		}
		private void AudioEditor_WaveAnalyzerSelectionChange(object sender, WaveAnalyzerSelectionChangeEventArgs e)
		{
		}

		private void AudioEditor_WaveAnalyzerDisplayRangeChange(object sender, WaveAnalyzerDisplayRangeChangeEventArgs e)
		{
		}

		private void AudioEditor_WaveAnalysisStop(object sender, WaveAnalysisStopEventArgs e)
		{
			m_AudioWaveform.RefreshWaveForm();
		}

        private void AudioEditor_SoundEditStarted(object sender, AudioSoundEditor.SoundEditStartedEventArgs e)
        {
        }

        private void AudioEditor_SoundEditDone(object sender, AudioSoundEditor.SoundEditDoneEventArgs e)
        {
            m_AudioWaveform.AudioEditor.DisplayWaveformAnalyzer.AnalyzeFullSound();
        }

        /// <summary>
        /// Runs after the editor finishes loading: it clears the wait cursor and picks a coarser
        /// resolution for longer sounds before analyzing. For example, 7000 ms gives 100 samples
        /// and 240000 ms gives 500; a duration of 0 or less fails the first test and falls through
        /// to 1000.
        /// </summary>
        private void AudioEditor_SoundLoadingDone(object sender, AudioSoundEditor.SoundLoadingDoneEventArgs e)
        {
            // Remove wait cursor
            System.Windows.Input.Mouse.OverrideCursor = null;

            // Set the waveform resolution according to the sound duration
            int nDuration = m_AudioWaveform.AudioEditor.GetSoundDuration();
            enumAnalyzerResolutions nRes;

            if (nDuration <= 5000 && nDuration > 0) // smaller than / equal 5 sec
            {
                nRes = enumAnalyzerResolutions.enResolution_50Samples;
            }
            else if (nDuration > 5000 && nDuration <= 10000) // 5..10 sec
            {
                nRes = enumAnalyzerResolutions.enResolution_100Samples;
            }
            else if (nDuration > 10000 && nDuration <= 5 * 60000) // 10 sec..5 min
            {
                nRes = enumAnalyzerResolutions.enResolution_500Samples;
            }
            else // more than 5 min
            {
                nRes = enumAnalyzerResolutions.enResolution_1000Samples;
            }

            // Reads the current settings and changes only the resolution before writing them back,
            // so the other graphical settings are kept.
            WAVEFORM_ANALYZER_SETTINGS graphSettings = new WAVEFORM_ANALYZER_SETTINGS();
            m_AudioWaveform.AudioEditor.DisplayWaveformAnalyzer.GetGraphicalSettings(ref graphSettings);
            graphSettings.nResolution = nRes;
            m_AudioWaveform.AudioEditor.DisplayWaveformAnalyzer.SetGraphicalSettings(graphSettings);

            // Analyze sound
            m_AudioWaveform.AudioEditor.DisplayWaveformAnalyzer.AnalyzeFullSound();
		}

		#region Sound saving

		private void AudioEditor_SoundExportDone(object sender, SoundExportDoneEventArgs e)
		{
			if (e.nResult != enumErrorCodes.enErrorCode_Success)
			{
				HandleAudioError("An error occurred while trying to save the audio file.");
				return;
			}
		}
		#endregion Sound saving

        #region Errors

		/// <summary>
		/// Error handling
		/// </summary>
		private void HandleAudioError(string message)
		{
			// The dialog text comes from the editor's LastError, not from the caller. Success
			// shows nothing, a busy editor shows only a fixed message, and any other code shows
			// the caller's message with the error code's name.
			String errorText = "";

			switch (m_AudioWaveform.AudioEditor.LastError)
			{
				case AudioSoundEditor.enumErrorCodes.enErrorCode_Success:
					return;

				case AudioSoundEditor.enumErrorCodes.enErrorCode_ActiveSoundEdit:
					errorText = "The editor is busy, please wait a moment and try again";
					MediaSuite.Core.MessageBoxEx.Show(errorText);
					return;

				default:
					errorText = string.Format("Editor Error: {0}", m_AudioWaveform.AudioEditor.LastError.ToString());
					break;
			}

			MediaSuite.Core.MessageBoxEx.Show(this, message, errorText);
		}

        #endregion Errors 

        #endregion Methods 

		private void CloseCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Setting DialogResult closes the window; it is only valid when the window was opened
			// with ShowDialog.
			this.DialogResult = true;
		}

		/// <summary>
		/// Stops playback, then applies the ratio of the new slider value to the previous one
		/// across the whole sound (0 to -1) on all channels. For example, moving from 100 to 150
		/// applies 150%, and moving back from 150 to 100 applies about 66.7%, which restores the
		/// original level.
		/// </summary>
		private void AplificationSlider_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (HasAudio == false)
				return;

			StopCommandBinding_Executed(null, null);

			Slider slider = sender as Slider;
			if ((slider != null) && (m_AudioWaveform != null) && (m_AudioWaveform.AudioEditor != null))
			{
				double newVolume = slider.Value / m_CurrentAmplifyVolume;
				m_CurrentAmplifyVolume = slider.Value;

				m_AudioWaveform.AudioEditor.Effects.VolumeFlatApply(0, -1, AudioSoundEditor.enumChannels.enChannels_All, (float)newVolume * 100f,
					AudioSoundEditor.enumVolumeScales.enVolumeScale_Percents);
			}
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Stops playback as the window closes.
			StopCommandBinding_Executed(null, null);
		}

		private void LoopCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Only flips the flag; it takes effect the next time playback ends.
			IsLoopingPlayback = !IsLoopingPlayback;
		}

		private void CloseHelpButton_Click(object sender, RoutedEventArgs e)
		{
			// Hides the help panel; the help menu item shows it again.
			HelpVisibility = Visibility.Collapsed;
		}

		private void HelpMenuItem_Click(object sender, RoutedEventArgs e)
		{
			HelpVisibility = Visibility.Visible;
		}

		private void WebsiteMenuItem_Click(object sender, RoutedEventArgs e)
		{
			// Opens the product website with the system's default handler.
			System.Diagnostics.Process.Start("http://www.product-site.example");
		}

		private void SupportMenuItem_Click(object sender, RoutedEventArgs e)
		{
			// Opens the support knowledge base page with the system's default handler.
			System.Diagnostics.Process.Start("http://support.vendor.example/index.php?_m=knowledgebase&_a=view&parentcategoryid=14&pcid=0&nav=0");
		}

		private void SupportButton_Click(object sender, RoutedEventArgs e)
		{
			System.Diagnostics.Process.Start("http://support.vendor.example/index.php?_m=knowledgebase&_a=view&parentcategoryid=14&pcid=0&nav=0");
		}

		private void WebsiteButton_Click(object sender, RoutedEventArgs e)
		{
			System.Diagnostics.Process.Start("http://www.product-site.example");
		}

		private void UserGuideButton_Click(object sender, RoutedEventArgs e)
		{
			// Switches the help panel to the user guide tab; the back button returns to tab 0.
			m_HelpTabs.SelectedIndex = 1;
		}

		/// <summary>
		/// Each toggle shows its extra panel when checked and collapses it otherwise, so the hidden
		/// panel takes no layout space; the sender must be a ToggleButton.
		/// </summary>
		private void OpenToggleButton_Click(object sender, RoutedEventArgs e)
		{
			ToggleButton tgl = sender as ToggleButton;
			if (tgl.IsChecked == true)
				m_OpenExtra.Visibility = Visibility.Visible;
			else
				m_OpenExtra.Visibility = Visibility.Collapsed;
		}

		private void PreviewToggleButton_Click(object sender, RoutedEventArgs e)
		{
			ToggleButton tgl = sender as ToggleButton;
			if (tgl.IsChecked == true)
				m_PreviewExtra.Visibility = Visibility.Visible;
			else
				m_PreviewExtra.Visibility = Visibility.Collapsed;
		}

		private void SaveToggleButton_Click(object sender, RoutedEventArgs e)
		{
			ToggleButton tgl = sender as ToggleButton;
			if (tgl.IsChecked == true)
				m_SaveExtra.Visibility = Visibility.Visible;
			else
				m_SaveExtra.Visibility = Visibility.Collapsed;
		}

		private void SelectToggleButton_Click(object sender, RoutedEventArgs e)
		{
			ToggleButton tgl = sender as ToggleButton;
			if (tgl.IsChecked == true)
				m_SelectExtra.Visibility = Visibility.Visible;
			else
				m_SelectExtra.Visibility = Visibility.Collapsed;
		}

		private void TransferToggleButton_Click(object sender, RoutedEventArgs e)
		{
			ToggleButton tgl = sender as ToggleButton;
			if (tgl.IsChecked == true)
				m_TransferExtra.Visibility = Visibility.Visible;
			else
				m_TransferExtra.Visibility = Visibility.Collapsed;
		}

		private void UserGuideBackButton_Click(object sender, RoutedEventArgs e)
		{
			// Returns the help panel to its first tab.
			m_HelpTabs.SelectedIndex = 0;
		}
	}
}
