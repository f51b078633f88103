using System;
using System.IO;

namespace MediaSuite.Core
{
    /// <summary>
    /// File and folder helpers
    /// </summary>
    public static class FileUtil
    {
        private static readonly string[] m_SizeUnits = { "bytes", "KB", "MB", "GB", "TB" };

        /// <summary>
        /// Gets the user's music folder
        /// </summary>
        public static string DefaultMusicPath
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.MyMusic); }
        }

        /// <summary>
        /// Gets the user's pictures folder
        /// </summary>
        public static string DefaultPicturePath
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.MyPictures); }
        }

        /// <summary>
        /// Returns the folder path with one trailing directory separator
        /// </summary>
        public static string FixFolderPath(string path)
        {
            // Every trailing separator of either kind is trimmed before one is added, so on
            // Windows "C:\a\/" gives "C:\a\"; a null path throws.
            return path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Returns a size in bytes in the largest unit that keeps it at 1 or more, such as "1.5 MB"
        /// </summary>
        public static string UpConvertBytes(long bytes, bool showDecimals)
        {
            double size = bytes;
            int unit = 0;
            // Division stops at the last unit, so sizes past 1024 TB stay in TB, and negative
            // sizes stay in bytes. Example: 1600 gives "1.6 KB", or "2 KB" without decimals.
            while (size >= 1024 && unit < m_SizeUnits.Length - 1)
            {
                size /= 1024;
                unit++;
            }

            return size.ToString(showDecimals ? "0.#" : "0") + " " + m_SizeUnits[unit];
        }
    }
}
