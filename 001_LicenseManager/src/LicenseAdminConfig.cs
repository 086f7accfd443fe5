/*
 * Keeps administration settings (user-type flags, offline mode, default network port, and
 * language, product and user lists) in an XML file named LicenseAdminConfig.xml beside the running
 * executable. WriteConfig serializes an instance over that file and ReadConfig deserializes it,
 * with XmlSerializer handling both directions.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace LicenseManager
{
    public class LicenseAdminConfig
    {
        private const string LICENSE_ADMIN_CONFIG_FILE_NAME = "LicenseAdminConfig.xml";

        public bool DefaultCustomer { get; set; }

        public bool ServerUser { get; set; }

        public bool InhouseUser { get; set; }

        public bool HostingUser { get; set; }

        public bool OfflineMode { get; set; }

        public int DefaultNetworkPort { get; set; }

        public List<LanguageItem> Languages { get; set; }

        public List<ProductItem> Products { get; set; }

        public List<UserItem> Users { get; set; }

        public static void WriteConfig(LicenseAdminConfig config)
        {
            // If GetDirectoryName returns null, the path is the bare file name, which resolves
            // against the current working directory; StreamWriter replaces any existing file.
            string path = Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) ?? string.Empty, LICENSE_ADMIN_CONFIG_FILE_NAME);
            XmlSerializer serializer = new XmlSerializer(typeof(LicenseAdminConfig));
            using (TextWriter fileStream = new StreamWriter(path))
            {
                serializer.Serialize(fileStream, config);
            }
        }

        public static LicenseAdminConfig ReadConfig()

        {
            // A missing or unreadable file raises an exception from StreamReader, and malformed
            // XML raises one from Deserialize; neither is caught here, so callers must handle
            // them.
            using (StreamReader textReader = new StreamReader(Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) ?? string.Empty, LICENSE_ADMIN_CONFIG_FILE_NAME)))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(LicenseAdminConfig));
                return (LicenseAdminConfig)serializer.Deserialize(textReader);
            }
        }
    }
}
