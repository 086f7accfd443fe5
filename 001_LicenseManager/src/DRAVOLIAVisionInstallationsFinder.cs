/*
 * Counts the installations of a given version recorded under the Windows Uninstall registry key,
 * separately for three products. It then builds a LicenseAdminConfig that lists only the products
 * found and all available languages, with the requested language first. The constructor runs the
 * registry scan before building the config, because CreateConfig reads the counters the scan fills
 * and the stored language code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace LicenseManager
{
    public class DRAVOLIAVisionInstallationsFinder
    {
        /// <summary>
        /// Number of matching uninstall entries per product. The config only checks whether each
        /// counter is above zero, so two matching entries still give one product entry.
        /// </summary>
        public int ItemCounterVisum { get; set; }
        public int ItemCounterVissim { get; set; }
        public int ItemCounterVistro { get; set; }
        string versionStr { get; set; }
        string languageStr { get; set; }

        public LicenseAdminConfig Config { get; set; }

        public DRAVOLIAVisionInstallationsFinder(string version, string language)
        {
            versionStr = version;
            languageStr = language;
            FindInstallations();
            CreateConfig();
        }

        /// <summary>
        /// Scans the 64-bit registry view even from a 32-bit process, so entries written by 64-bit
        /// installers are seen. An entry counts only if its Publisher equals one of two fixed names
        /// and its DisplayIcon is non-empty.
        /// </summary>
        void FindInstallations()
        {
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                string key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
                using (RegistryKey rk = hklm.OpenSubKey(key))
                {
                    // A missing Uninstall key (no Windows registry) finds no installations.
                    foreach (string subkey_name in rk?.GetSubKeyNames() ?? new string[0])
                    {
                        using (RegistryKey subkey = rk.OpenSubKey(subkey_name))
                        {
                            string subkey_value = (string)subkey.GetValue("DisplayIcon");
                            string publisher = (string)subkey.GetValue("Publisher");
                            if (publisher != null)
                            {
                                if (publisher == "DRAVOLIA AG" || publisher == "DRAVOLIA GROUP")
                                {
                                    if (!String.IsNullOrEmpty(subkey_value))
                                    {
                                        // The icon file name is upper-cased but versionStr is not,
                                        // so a version containing letters only matches if it is
                                        // given in upper case. For an icon file ending in
                                        // "240.exe", a version of "240" matches because the
                                        // upper-cased name contains it.
                                        var exeName = Path.GetFileNameWithoutExtension(subkey_value).ToUpperInvariant();
                                        if (exeName.Contains(versionStr))
                                        {
                                            // The three product checks are independent, so a name
                                            // containing two product tokens raises both counters.
                                            if (exeName.Contains("VISUM"))
                                            {
                                                ItemCounterVisum++;
                                            }

                                            if (exeName.Contains("VISSIM"))
                                            {
                                                ItemCounterVissim++;
                                            }

                                            if (exeName.Contains("VISTRO"))
                                            {
                                                ItemCounterVistro++;
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets fixed defaults first. Products are then added in the order below, one per counter
        /// above zero, with Item1 as the code and Item2 as the display name.
        /// </summary>
        void CreateConfig()
        {
            Config = new LicenseAdminConfig
            {
                InhouseUser = false,
                DefaultCustomer = true,
                ServerUser = false,
                DefaultNetworkPort = 22350,
                Languages = new List<LanguageItem>(),
                Products = new List<ProductItem>(),
            };

            var productList = new List<Tuple<string, string>>();
            if (ItemCounterVisum > 0)
            {
                productList.Add(new Tuple<string, string>("Visum", "DRAVOLIA Visum"));
            }

            if (ItemCounterVissim > 0)
            {
                productList.Add(new Tuple<string, string>("Vissim", "DRAVOLIA Vissim"));
            }

            if (ItemCounterVistro > 0)
            {
                productList.Add(new Tuple<string, string>("Vistro", "DRAVOLIA Vistro"));
            }

            foreach (var product in productList)
            {
                var newProd = new ProductItem
                {
                    Name = product.Item2,
                    CommonDialogsCode = product.Item1
                };
                Config.Products.Add(newProd);
            }

            // Languages are copied in the order of Definitions.AvailableLanguages, with the code
            // from Item1 and the name from Item2.
            foreach (var language in Definitions.AvailableLanguages)
            {
                var newLanguage = new LanguageItem
                {
                    Name = language.Item2,
                    CommonDialogsCode = language.Item1
                };
                Config.Languages.Add(newLanguage);
            }

            // Moves the requested language to the front: with available codes A, B, C and language
            // C, the list becomes C, A, B. RemoveAll drops every entry with that code and only the
            // first one found is reinserted, so duplicates collapse to one. An unknown code leaves
            // the order unchanged.
            var lngItem = Config.Languages.Find((l) => { return l.CommonDialogsCode == languageStr; });
            if (lngItem != null)
            {
                Config.Languages.RemoveAll((l) => { return l.CommonDialogsCode == languageStr; });
                Config.Languages.Insert(0, lngItem);
            }
        }
    }
}
