/*
 * Stores one serial number, firm code, ActID and license key as XML in LicenseKeyConfig.xml beside
 * the running executable, using XmlSerializer in both directions. Neither method catches
 * exceptions, so a missing file or malformed XML throws to the caller.
 */
using System.IO;
using System.Xml.Serialization;

namespace LicenseManager
{
    /// <summary>
    ///   Licensekeys and config informations
    /// </summary>
    public class LicensekeyInformation
    {
        private const string LICENSEKEY_INFORMATION_FILENAME = "LicenseKeyConfig.xml";
        
        public string SerialNumber { get; set; }
        public uint Firmcode { get; set; }
        public string ActID { get; set; }
        public string Licensekey { get; set; }

        public static void WriteLicensekeyInformation(LicensekeyInformation config)
        {
            // When the executable path has no directory, combining with an empty string leaves
            // just the file name, which resolves against the current directory. StreamWriter
            // overwrites any existing file.
            string filepath = Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) ?? string.Empty, LICENSEKEY_INFORMATION_FILENAME);
            XmlSerializer serializer = new XmlSerializer(typeof(LicensekeyInformation));
            using (TextWriter writer = new StreamWriter(filepath))
            {
                serializer.Serialize(writer, config);
            }
        }

        public static LicensekeyInformation ReadLicensekeyInformation()
        {
            string filepath = Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) ?? string.Empty, LICENSEKEY_INFORMATION_FILENAME);
            using (StreamReader reader = new StreamReader(filepath))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(LicensekeyInformation));
                return (LicensekeyInformation)serializer.Deserialize(reader);
            }
        }
    }
}
