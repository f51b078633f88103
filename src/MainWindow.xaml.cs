/*
 * Opens the ringtone editor as a modal dialog owned by this window, and shows one chosen picture
 * in a modeless preview sized to fit the screen. The preview closes itself when it loses focus,
 * and its Closing handler removes that Deactivated handler so a deactivation during closing
 * doesn't call Close again.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;
using MediaSuite.Core.UI;

namespace RingFactory
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
        }

        private void RingtoneButton_Click(object sender, RoutedEventArgs e)
        {
            AudioEditorWindow window = new AudioEditorWindow();
            window.Owner = this;
            window.ShowDialog();
        }

        private void PictureButton_Click(object sender, RoutedEventArgs e)
        {
            string[] files = OpenFilesButton.OpenFiles(OpenFilesButtonFilterType.ImagesOnly, false);
            // Null means the user cancelled; with multiselect off, files[0] is the only path.
            if (files == null)
                return;

            BitmapImage image = new BitmapImage(new Uri(files[0]));

            // Fit a large picture on the screen
            double scale = Math.Min(1.0, Math.Min(SystemParameters.WorkArea.Width * 0.9 / image.PixelWidth,
                SystemParameters.WorkArea.Height * 0.9 / image.PixelHeight));

            ImagePreviewWindow window = new ImagePreviewWindow();
            window.Owner = this;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.Source = image;
            // Example: a 4000 by 3000 picture on a 1920 by 1040 work area gives min(1728/4000,
            // 936/3000) = 0.312, so 1248 by 936; smaller pictures keep scale 1.
            window.ImageWidth = image.PixelWidth * scale;
            window.ImageHeight = image.PixelHeight * scale;

            // The preview has no system menu: it closes when it loses the focus
            window.Deactivated += PreviewWindow_Deactivated;
            window.Closing += PreviewWindow_Closing;
            window.Show();
        }

        private void PreviewWindow_Deactivated(object sender, EventArgs e)
        {
            ((Window)sender).Close();
        }

        private void PreviewWindow_Closing(object sender, CancelEventArgs e)
        {
            ((Window)sender).Deactivated -= PreviewWindow_Deactivated;
        }
    }
}
