using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MediaSuite.Core.UI
{
    /// <summary>
    /// What the disc in an input drive holds
    /// </summary>
    public enum InputDriveDiscType
    {
        /// <summary>
        /// No disc, or a disc without audio tracks
        /// </summary>
        None,

        /// <summary>
        /// An audio CD
        /// </summary>
        AudioCd
    }

    /// <summary>
    /// A CD or DVD drive
    /// </summary>
    public class InputDrive
    {
        private readonly DriveInfo m_Drive;

        /// <summary>
        /// Creates the entry of a drive, or of no drive when drive is null
        /// </summary>
        public InputDrive(DriveInfo drive)
        {
            m_Drive = drive;
        }

        /// <summary>
        /// Gets what the drive's disc holds: Windows shows an audio CD's tracks as Track01.cda and so on in its root
        /// </summary>
        public InputDriveDiscType DiscType
        {
            get
            {
                if (m_Drive != null && m_Drive.IsReady && m_Drive.RootDirectory.GetFiles("*.cda").Length > 0)
                {
                    return InputDriveDiscType.AudioCd;
                }

                return InputDriveDiscType.None;
            }
        }

        /// <summary>
        /// Returns the drive's name and its disc's label
        /// </summary>
        public override string ToString()
        {
            return m_Drive.IsReady ? m_Drive.Name + " " + m_Drive.VolumeLabel : m_Drive.Name;
        }
    }

    /// <summary>
    /// A ComboBox that lists the computer's CD and DVD drives
    /// </summary>
    public class InputDriveComboBox : ComboBox
    {
        /// <summary>
        /// Creates the list, filled when the control has loaded
        /// </summary>
        public InputDriveComboBox()
        {
            Loaded += InputDriveComboBox_Loaded;
        }

        /// <summary>
        /// Gets the selected drive; with nothing selected, a drive that holds no disc
        /// </summary>
        public InputDrive SelectedInputDrive
        {
            get { return SelectedItem as InputDrive ?? new InputDrive(null); }
        }

        /// <summary>
        /// Reads the drives again and selects the first one
        /// </summary>
        public void Refresh()
        {
            ItemsSource = DriveInfo.GetDrives().Where(drive => drive.DriveType == DriveType.CDRom).Select(drive => new InputDrive(drive)).ToList();
            if (Items.Count > 0)
            {
                SelectedIndex = 0;
            }
            else
            {
                // no drive: tell the window, as a selection of nothing
                RaiseEvent(new SelectionChangedEventArgs(SelectionChangedEvent, new object[0], new object[0]));
            }
        }

        private void InputDriveComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            Refresh();
        }
    }
}
