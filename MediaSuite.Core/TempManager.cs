using System;
using System.IO;
using System.Reflection;

namespace MediaSuite.Core
{
    /// <summary>
    /// The program's folder for temporary files
    /// </summary>
    public static class TempManager
    {
        /// <summary>
        /// Returns the program's temporary folder, created when missing
        /// </summary>
        public static string GetTempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Assembly.GetEntryAssembly().GetName().Name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Returns a new, unused file path in the temporary folder
        /// </summary>
        public static string GetTempFile(string extension)
        {
            return Path.Combine(GetTempFolder(), Guid.NewGuid().ToString("N") + "." + extension);
        }
    }
}
