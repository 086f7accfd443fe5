/*
 * Holds a license list and a few view and selection flags, and moves them to and from an encrypted
 * XML file. Writing serializes the whole object with XmlSerializer and passes the bytes to
 * CmManager.CmEncrypt. Reading reverses this with CmDecrypt and copies the deserialized fields
 * onto the current instance. It then drops entries whose ActId Definitions.IsSpecialActId flags,
 * rejects a version mismatch, keeps only licenses that match the product filter or the suite, and
 * re-links each module to its product. A separate reader loads an older layout that holds only a
 * bare ProductLicense list, decrypted with FIRM_CODE_2015 and the caller's base product code.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace LicenseManager
{
    public class LicenseData
    {
        /// <summary>
        /// Every save stamps this value into Version, and a decrypted file whose Version differs is
        /// rejected with its licenses cleared.
        /// </summary>
        internal const string FILE_FORMAT_VERSION = "2016-01";

        public string Version { get; set; }
        public List<ProductLicense> ProdLicenses { get; set; }
        public bool AutoBook { get; set; }
        public bool LicenseDetailView { get; set; }
        public bool DemoSelected { get; set; }
        public bool UniSelected { get; set; }

        public LicenseData()
        {
            Version = FILE_FORMAT_VERSION;
            ProdLicenses = new List<ProductLicense>();
            AutoBook = true;
            DemoSelected = false;
            UniSelected = false;
        }

        public bool ReadLicensesFromEncryptedFile(CmManager cmMgr, ProductFilter prodFilter, string filePath)
        {
            // A null or empty path counts as success and leaves the current state untouched.
            if (string.IsNullOrEmpty(filePath))
            {
                return true;
            }
            byte[] fileContent = File.ReadAllBytes(filePath);
            // Decryption works in place on fileContent; on failure false is returned before any
            // property changes.
            if (!cmMgr.CmDecrypt(900000000, Definitions.FIRM_CODE, ref fileContent))
            {
                return false;
            }
            // A malformed payload makes Deserialize throw before any property is overwritten, and
            // the catch turns that into false.
            try
            {
                using (MemoryStream memStream = new MemoryStream(fileContent))
                {
                    XmlSerializer deserializer = new XmlSerializer(typeof(LicenseData));
                    LicenseData ld = (LicenseData)deserializer.Deserialize(memStream);
                    Version = ld.Version;
                    ProdLicenses = ld.ProdLicenses;
                    LicenseDetailView = ld.LicenseDetailView;
                    AutoBook = ld.AutoBook;
                    DemoSelected = ld.DemoSelected;
                    UniSelected = ld.UniSelected;
                    // Entries with a special ActId are filtered out here, so such licenses never
                    // reach callers through a file.
                    List<ProductLicense> licenses = new List<ProductLicense>();
                    foreach (ProductLicense prodLic in ProdLicenses)
                    {
                        if (!Definitions.IsSpecialActId(prodLic.ActId))
                        {
                            licenses.Add(prodLic);
                        }
                    }
                    ProdLicenses = licenses;
                }
            }
            catch
            {
                return false;
            }
            // The version check runs after the copy, so on a mismatch the loaded list is emptied
            // and false returned, while the flags read from the file remain set.
            if (Version != FILE_FORMAT_VERSION)
            {
                ProdLicenses.Clear();
                return false;
            }
            // Keeps licenses whose product passes the filter's file-binding match, plus any suite
            // license whatever the filter says.
            ProdLicenses = ProdLicenses.Where(prodLic => prodFilter.MatchesWithFileBinding(prodLic.Product) ||
                                                         prodLic.Product.ProductCode == StaticProductInformation.Suite.ProductCode).ToList();
            // Rebuild parent-child references after deserialization
            foreach (ProductLicense prl in ProdLicenses)
            {
                foreach (License mod in prl.Modules)
                {
                    mod.SetBaseProduct(prl.Product);
                }
            }
            return true;
        }

        /// <summary>
        /// Writes licenses to the file specified in the parameter <code>filePath</code>.
        /// If a directory structure does not exist, then it will automatically be created.
        /// </summary>
        /// <param name="cmMgr">CmManager instance</param>
        /// <param name="baseProductCode">ProductCode of base product</param>
        /// <param name="filePath">File path to save license to</param>
        /// <param name="xmlPath">Path to XML db save license information to (optional)</param>
        /// <returns> Message string (null if no error occured)</returns>
        public string WriteLicensesToEncryptedFile(CmManager cmMgr, uint baseProductCode, string filePath, string xmlPath)
        {
            // Stamping the current version before serializing lets the next read pass its version
            // check.
            Version = FILE_FORMAT_VERSION;
            // GetDirectoryName returns null for a root path, hence the null check; CreateDirectory
            // also builds any missing parent folders.
            string directory = Path.GetDirectoryName(filePath);
            if (directory != null && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            byte[] fileContent;
            using (MemoryStream memStream = new MemoryStream())
            {
                XmlSerializer serializer = new XmlSerializer(typeof(LicenseData));
                // The XmlWriter is disposed before ToArray so that all buffered XML is flushed
                // into the memory stream; Indent false keeps the payload compact.
                using (XmlWriter writer = XmlWriter.Create(memStream, new XmlWriterSettings { Indent = false }))
                {
                    serializer.Serialize(writer, this);
                }
                fileContent = memStream.ToArray();
            }
            // When encryption fails, any existing file is deleted rather than left stale. The
            // error text is returned only when there were licenses to save, so an empty list fails
            // without a message.
            if (cmMgr.CmEncrypt(900000000, Definitions.FIRM_CODE, ref fileContent))
            {
                File.WriteAllBytes(filePath, fileContent);
            }
            else
            {
                File.Delete(filePath);
                if (ProdLicenses.Count > 0)
                {
                    return SharedResources.Properties.Resources.MsgBoxText_cannot_encrypt;
                }
            }
            return null;
        }

        /// <summary>
        /// Loads the earlier layout, a bare List&lt;ProductLicense&gt; decrypted with
        /// FIRM_CODE_2015 and the given base product code. A decryption failure returns quietly and
        /// leaves the object unchanged. No special-ActId, version or product filtering is applied,
        /// and exceptions from reading or deserializing reach the caller.
        /// </summary>
        public void ReadLicensesFromCryptedFile_2015_01(CmManager cmMgr, uint baseProductCode, string filePath)
        {
            byte[] fileContent = File.ReadAllBytes(filePath);
            if (!cmMgr.CmDecrypt(baseProductCode, Definitions.FIRM_CODE_2015, ref fileContent))
            {
                return;
            }
            using (MemoryStream memStream = new MemoryStream(fileContent))
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(List<ProductLicense>));
                ProdLicenses = (List<ProductLicense>)deserializer.Deserialize(memStream);
                // A later WriteLicensesToEncryptedFile restamps Version and saves this list in the
                // current layout.
                Version = "2015-01";
            }

            // Rebuild parent-child references after deserialization
            foreach (ProductLicense prl in ProdLicenses)
            {
                foreach (License mod in prl.Modules)
                {
                    mod.SetBaseProduct(prl.Product);
                }
            }
        }
    }
}
