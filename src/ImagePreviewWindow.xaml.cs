/*
 * Shows an image in a window whose system menu is removed once the window has loaded, so the title
 * bar has no menu or close button. The image, its height and its width are exposed as properties
 * that read and write the inner image control directly.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace RingFactory
{
    /// <summary>
    /// Interaction logic for ImagePreviewWindow.xaml
    /// </summary>
    public partial class ImagePreviewWindow : Window
    {
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;

        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        public ImagePreviewWindow()
        {
            this.InitializeComponent();

            this.Loaded += ImagePreviewWindow_Loaded;
        }

        /// <summary>
        /// The window handle exists only after the window has been created, so the style change
        /// waits for Loaded. Clearing the WS_SYSMENU bit from the current style removes the system
        /// menu while keeping every other style bit.
        /// </summary>
        void ImagePreviewWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }

        public System.Windows.Media.ImageSource Source
        {
            get { return m_PreviewImage.Source; }
            set { m_PreviewImage.Source = value; }
        }

        public double ImageHeight
        {
            get { return m_PreviewImage.Height; }
            set { m_PreviewImage.Height = value; }
        }

        public double ImageWidth
        {
            get { return m_PreviewImage.Width; }
            set { m_PreviewImage.Width = value; }
        }
    }
}
