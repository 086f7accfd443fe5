using System;
using System.IO;
using System.Text;

namespace LicenseManager
{
    /// <summary>
    /// <para>Loggt GUI-Event-Log in eine Text-Datei im angegebenen Pfad</para>
    /// <para>Ist kein Pfad gesetzt, so tut der Logger effektiv gar nichts.</para>
    /// </summary>
    public class FileLogging
    {
        /// <summary>
        /// A null value turns off every write. An empty string still counts as enabled.
        /// </summary>
        private readonly string _baseLogPath;
        private readonly uint _firmCode;

        /// <summary>
        /// Example: 5 March 2024 at 09:07:03 for container X with extension "lic" gives
        /// "20240305-090703-X.lic". Two writes in the same second overwrite each other.
        /// </summary>
        private const string FILE_NAME_FORMAT = "{0,4:0000}{1,2:00}{2,2:00}-{3,2:00}{4,2:00}{5,2:00}-{6}.{7}";
        private const string LOG_ENTRY_FORMAT = "{0,4:0000}{1,2:00}{2,2:00}-{3,2:00}{4,2:00}{5,2:00}: {6}\r\n";
        private const string LOG_FILE_NAME = "events.log";

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="baseLogPath">Pfad des Log-Verzeichnisses</param>
        /// <param name="firmCode">DRAVOLIA Firm-Code</param>
        public FileLogging(string baseLogPath, uint firmCode)
        {
            _baseLogPath = baseLogPath;
            _firmCode = firmCode;
        }

        /// <summary>
        /// Schreibt eine Datei in den Log-Unterordner
        /// </summary>
        /// <param name="fileExtension">File-Extension</param>
        /// <param name="fileContent">Inhalt der Datei</param>
        /// <param name="cmContainer">Teil des Dateinamens</param>
        public void WriteFile(string fileExtension, byte[] fileContent, CmContainer cmContainer)
        {
            if (Enabled())
            {
                try
                {
                    string path = GetPathName();

                    DateTime time = DateTime.Now;
                    // The container goes into the name through its ToString output.
                    string fileName = string.Format(FILE_NAME_FORMAT, time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second, cmContainer, fileExtension);
                    File.WriteAllBytes(path + "\\" + fileName, fileContent);
                }
                catch (Exception) { } // Otherwise do nothing!
            }
        }

        /// <summary>
        /// Schreibt eine Message im Log-Datei
        /// </summary>
        /// <param name="message">Log-Message, Format egal</param>
        public void WriteEntry(string message)
        {
            if (Enabled())
            {
                try
                {
                    string path = GetPathName() + "\\" + LOG_FILE_NAME;

                    DateTime time = DateTime.Now;
                    string logEntry = string.Format(LOG_ENTRY_FORMAT, time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second, message);
                    // Entries are appended with a CRLF line end, and the file grows without limit.
                    File.AppendAllText(path, logEntry);
                }
                catch (Exception) { } // Otherwise do nothing!
            }
        }

        /// <summary>
        /// Prüft, ob logging aktiviert ist (ein Pfad gesetzt ist)
        /// </summary>
        /// <returns>true = logging ist aktiv</returns>
        private bool Enabled()
        {
            return _baseLogPath != null;
        }

        /// <summary>
        /// Produziert den Namen des Verzeichnisses im Log-Pfad und legt es bei Bedarf an
        /// </summary>
        /// <returns>Pfad</returns>
        private string GetPathName()
        {
            // Log files go into a subfolder named after the firm code, under the base path.
            string strPath = string.Format("{0}\\{1}", _baseLogPath, _firmCode);

            // Check if directory exist and create new one if needed
            if (!Directory.Exists(strPath))
            {
                Directory.CreateDirectory(strPath);
            }

            return strPath;
        }
    }
}
