using System;
using System.IO;

namespace LicenseManager
{
    /// <summary>
    /// Writes a per-product log file under %TEMP%\VisionLicenseManager, one line per entry in the
    /// FileLogging line format. Instances of all products share one lock, so pool threads can log.
    /// </summary>
    public class Logger
    {
        private const string LOG_ENTRY_FORMAT = "{0,4:0000}{1,2:00}{2,2:00}-{3,2:00}{4,2:00}{5,2:00}: {6}\r\n";
        private static readonly object LockObject = new object();

        /// <summary>
        /// The product may be a short, mixed-case or "DRAVOLIA ..." name, or null; all names of one
        /// product share its file. The constructor creates the log folder.
        /// </summary>
        public Logger(string product)
        {
            string name = new ProductName(product).InternName;
            string folder = Path.Combine(Path.GetTempPath(), CmManager.BASE_LOG_PATH);
            LogPath = Path.Combine(folder, (name.Length > 0 ? name : "LicenseManager") + ".log");
            try
            {
                Directory.CreateDirectory(folder);
                Enabled = true;
            }
            catch (Exception) { } // Without a folder nothing is written.
        }

        public bool Enabled { get; }

        public string LogPath { get; }

        /// <summary>
        /// The message is a format string only when args are given; otherwise it is written as is.
        /// </summary>
        public void Info(string message, params object[] args)
        {
            if (!Enabled)
            {
                return;
            }
            try
            {
                string text = args != null && args.Length > 0 ? string.Format(message, args) : message;
                DateTime time = DateTime.Now;
                string logEntry = string.Format(LOG_ENTRY_FORMAT, time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second, text);
                lock (LockObject)
                {
                    File.AppendAllText(LogPath, logEntry);
                }
            }
            catch (Exception) { } // Logging never disturbs the caller.
        }
    }
}
