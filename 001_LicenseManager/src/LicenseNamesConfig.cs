/*
 * Maps a product's feature map and box serial to a display license name, stored with XmlSerializer
 * in LicenseNamesConfig.xml. Both reading and writing swallow every exception: a failed read
 * yields null, which FindLicenseName treats as having no name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace LicenseManager
{
    public class LicenseNamesConfig
    {
        public const string LICENSE_NAMES_CONFIG_FILE_NAME = "LicenseNamesConfig.xml";
        public List<ProductNameItem> ProductNameItems { get; set; }

        /// <summary>
        /// Any I/O or serialization error is ignored, so the caller cannot tell whether the file
        /// was written.
        /// </summary>
        public static void WriteConfig(string filePath, LicenseNamesConfig config)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(LicenseNamesConfig));
                TextWriter writer = new StreamWriter(filePath);
                serializer.Serialize(writer, config);
                writer.Close();
                writer.Dispose();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns null for a missing, unreadable or malformed file instead of throwing.
        /// </summary>
        public static LicenseNamesConfig ReadConfig(string filePath)
        {
            try
            {
                using (StreamReader reader = new StreamReader(filePath))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(LicenseNamesConfig));
                    return (LicenseNamesConfig)serializer.Deserialize(reader);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the LicenseName of the first item whose FeatureMap and Serial equal the
        /// product's FeatureMap and BoxSerial. A null config or no match gives an empty string.
        /// </summary>
        public static string FindLicenseName(LicenseNamesConfig config, ProductLicense pl)
        {
            if (config == null)
            {
                return string.Empty;
            }
            foreach (ProductNameItem pni in config.ProductNameItems)
            {
                if (pni.FeatureMap == pl.Product.FeatureMap &&
                    pni.Serial == pl.Product.BoxSerial)
                {
                    return pni.LicenseName;
                }
            }
            return string.Empty;
        }
    }
}
