using System;
using System.IO;

namespace MediaSuite.Core
{
    /// <summary>
    /// Writes to the program's log file
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Adds a timestamped line to the log file
        /// </summary>
        public static void WriteLine(string text)
        {
            File.AppendAllText(Path.Combine(TempManager.GetTempFolder(), "log.txt"),
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
        }

        /// <summary>
        /// Adds an exception with its stack trace to the log file
        /// </summary>
        public static void WriteLine(Exception ex)
        {
            WriteLine(ex.ToString());
        }
    }
}
