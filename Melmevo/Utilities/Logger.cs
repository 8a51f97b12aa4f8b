using System;
using System.IO;

namespace Melmevo.Utilities
{
    /// <summary>
    /// Writes exceptions and messages to a log file in the user's local application data folder. Never throws.
    /// </summary>
    public static class Logger
    {
        private static readonly object logLock = new object();

        /// <summary>
        /// The log file: %LocalAppData%\Melmevo\Logs\log.txt.
        /// </summary>
        public static string LogFilePath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Melmevo", "Logs", "log.txt");

        /// <summary>
        /// Records the details of an exception.
        /// </summary>
        public static void LogException(Exception exception)
        {
            if (exception != null)
                LogMessage(exception.ToString());
        }

        /// <summary>
        /// Records a line of text.
        /// </summary>
        public static void LogMessage(string message)
        {
            try
            {
                lock (logLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                    File.AppendAllText(LogFilePath, string.Format("{0:O} {1}{2}", DateTime.Now, message, Environment.NewLine));
                }
            }
            catch (Exception)
            {
                // Logging must never break the caller.
            }
        }
    }
}
