using System.Windows;

namespace MediaSuite.Core
{
    /// <summary>
    /// The program's message box
    /// </summary>
    public static class MessageBoxEx
    {
        /// <summary>
        /// Shows a message
        /// </summary>
        public static MessageBoxResult Show(string text)
        {
            return MessageBox.Show(text);
        }

        /// <summary>
        /// Shows a message with a caption
        /// </summary>
        public static MessageBoxResult Show(string text, string caption)
        {
            return MessageBox.Show(text, caption);
        }

        /// <summary>
        /// Shows a message with a caption in front of its owner
        /// </summary>
        public static MessageBoxResult Show(Window owner, string text, string caption)
        {
            return MessageBox.Show(owner, text, caption);
        }
    }
}
