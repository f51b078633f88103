using Microsoft.Win32;

namespace MediaSuite.Core.UI
{
    /// <summary>
    /// The kinds of file that the open-file dialog lists
    /// </summary>
    public enum OpenFilesButtonFilterType
    {
        /// <summary>
        /// Audio files
        /// </summary>
        AudioOnly,

        /// <summary>
        /// Pictures
        /// </summary>
        ImagesOnly
    }

    /// <summary>
    /// The open-file dialog
    /// </summary>
    public static class OpenFilesButton
    {
        /// <summary>
        /// Lets the user choose files; returns their paths, or null when the user cancels
        /// </summary>
        public static string[] OpenFiles(OpenFilesButtonFilterType filterType, bool multiselect)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Multiselect = multiselect;
            if (filterType == OpenFilesButtonFilterType.AudioOnly)
            {
                dlg.Filter = "Audio Files (*.mp3;*.wav;*.wma;*.m4a;*.aac)|*.mp3;*.wav;*.wma;*.m4a;*.aac";
                dlg.InitialDirectory = FileUtil.DefaultMusicPath;
            }
            else
            {
                dlg.Filter = "Pictures (*.jpg;*.jpeg;*.png;*.bmp;*.gif)|*.jpg;*.jpeg;*.png;*.bmp;*.gif";
                dlg.InitialDirectory = FileUtil.DefaultPicturePath;
            }

            return dlg.ShowDialog() == true ? dlg.FileNames : null;
        }
    }
}
