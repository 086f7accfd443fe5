/*
 * Holds the license manager's fixed identifiers and the static lookups that classify or derive
 * them. These cover language codes, activation IDs, container names, numeric container types,
 * product codes and product variants. Every lookup compares with ordinal string or numeric
 * equality and returns an empty string or false for anything it does not recognise, so callers
 * treat "" as "no mapping". Product lookups key on the ProductIntName values of
 * StaticProductInformation, plus a student flag, to pick an activation ID or product variant.
 * Container predicates group the contiguous type numbers 0 to 19 into dongle, soft-container,
 * borrowing and cloud families.
 */
using System;
using System.Collections.Generic;


namespace LicenseManager
{
    /// <summary>
    /// Every member is a constant or static, so the class is used without instances.
    /// AvailableLanguages builds a new 14-entry list on each read, so changes to a returned list
    /// never persist. CiNameMapping is a shared, writable dictionary that also holds GRE and MAG,
    /// which AvailableLanguages does not offer; MAG and HUN both map to "hu-HU".
    /// </summary>
    public static class Definitions
    {
        /// <summary>
        ///   Im absoluten Notfall wird diese Sprache aus der ResourceDatei verwendet.
        /// </summary>
        public const string FALLBACK_THREE_LETTER_WINDOWS_LANGUAGE_NAME = "ENG";

        /// <summary>
        /// Name des License Managers wie es im Titel angezeigt wird.
        /// </summary>
        public const string LicenseManagerName = "DRAVOLIA License Manager";

        /// <summary>
        /// Webseite im Internet wo Downloads angezeigt werden.
        /// </summary>
        public const string DownloadPage = "https://setups.example/visionSetups/en/";

        /// <summary>
        /// Webseite im Internet wo Downloads angezeigt werden (DEU).
        /// </summary>
        public const string DownloadPageDeu = "https://setups.example/visionSetups/de/";

        ///<summary>
        ///Name des LocalHost
        ///</summary>
        public const string LOCAL_HOST_NAME = "local host";

        ///<summary>
        ///Sichtbarer Name des LocalHost
        ///</summary>
        public const string LOCAL_HOST_NAME_VISIBLE = "localhost";

        ///<summary>
        ///Sichtbarer Name des CM-Cloud
        ///</summary>
        public const string CM_CLOUD_NAME_VISIBLE = "CmCloud";

        ///<summary>
        ///minimal benötigte Version des CM-Runtime
        ///</summary>
        public const uint CMRuntimeMinMajorVersion = 6;
        /// <summary>
        /// With CMRuntimeMinMajorVersion this gives a minimum of major 6, minor 80. Compare the
        /// major number first, because the minor bound applies only when the majors are equal: 7.0
        /// passes while 6.79 does not.
        /// </summary>
        public const uint CMRuntimeMinMinorVersion = 80;

        ///<summary>
        /// DRAVOLIA Gmbh's Firm Code. Identifiziert uns in den Lizenzen.
        ///</summary>
        public const uint FIRM_CODE_2015 = 100321;
        /// <summary>
        /// Distinct from FIRM_CODE_2015, and no lookup in this class reads either value;
        /// CalculateLifFileName takes its firm code as a parameter instead.
        /// </summary>
        public const uint FIRM_CODE = 6000459;

        /// <summary>
        /// DRAVOLIA Testsystem ProductCode
        /// </summary>
        public const uint DRAVOLIATestsyslicensenProductCode = 777777777;

        /// <summary>
        /// Verfügbare Sprachen: dreibuchstabiges Kürzel und angezeigter Name
        /// </summary>
        public static List<Tuple<string, string>> AvailableLanguages => new List<Tuple<string, string>> {new Tuple<string, string>(FALLBACK_THREE_LETTER_WINDOWS_LANGUAGE_NAME, "English"),new Tuple<string, string>("DEU", "Deutsch"),new Tuple<string, string>("FRA", "Français"),new Tuple<string, string>("ESP", "Español"),new Tuple<string, string>("POL", "Polski"),new Tuple<string, string>("ITA", "Italiano"),new Tuple<string, string>("RUS", "Русский"),new Tuple<string, string>("HUN", "Magyar"),new Tuple<string, string>("POR", "Português"),new Tuple<string, string>("HRV", "Hrvatski"),new Tuple<string, string>("ARA", "العربية"),new Tuple<string, string>("CHI", "Chinesisch"),new Tuple<string, string>("JAP", "日本語"),new Tuple<string, string>("TUR","Türkçe")};

        ///<summary>
        /// Activation Ids
        ///</summary>
        public const string CMActIdCmDongle = "1000";
        /// <summary>
        /// Has the same value "2001" as CMActIdActLicense, so an equality test against either
        /// constant matches the same IDs. IsBorrowClientActId tests only CMActIdBorrowClient,
        /// "2003", not this one.
        /// </summary>
        public const string CMActIdBorrowClient_Legacy = "2001";
        public const string CMActIdActLicense = "2001";
        /// <summary>
        /// CalculateLifFileName switches to its VM file name only for this ID.
        /// </summary>
        public const string CMActIdActLicenseVM = "2002";
        public const string CMActIdBorrowClient = "2003";
        /// <summary>
        /// IsDemoActId recognises 2010 to 2013 and IsUniActId recognises 2014 to 2017. GetActId
        /// returns values from these two ranges depending on its isUni flag.
        /// </summary>
        public const string CMActIdVisumDemo = "2010";
        public const string CMActIdVissimDemo = "2011";
        public const string CMActIdViswalkDemo = "2012";
        public const string CMActIdVistroDemo = "2013";
        public const string CMActIdVisumStudent = "2014";
        public const string CMActIdVissimStudent = "2015";
        public const string CMActIdViswalkStudent = "2016";
        public const string CMActIdVistroStudent = "2017";
        /// <summary>
        /// IsSpecialActId counts this ID through IsVissimViewerActId, but it is neither a demo nor
        /// a student ID.
        /// </summary>
        public const string CMActIdVissimViewer = "2018";
        /// <summary>
        /// No predicate in this class matches this ID, so IsSpecialActId returns false for it.
        /// </summary>
        public const string CMActIdVisionTestsystem = "2019";
        /// <summary>
        /// This is the only ID that IsCmCloudActId accepts.
        /// </summary>
        public const string CMActIdCloud = "3000";

        ///<summary>
        /// Tr ... das Container-Zertifikat System das wir nutzen
        ///</summary>
        public const string CmActContainerName = "DRAVOLIA Vision Licenses";
        public const string CmCloudContainerName = "DRAVOLIA Cloud Licenses";
        public const string CmStickContainerName = "CmStick";




        ///<summary>
        /// Tr ... Man muss noch die Containerart unterscheiden
        /// 130 für UFC, 1..4 für CmDonlges der letten Genration
        ///</summary>
        public const uint CmBoxMaskCMCloud = 140;
        /// <summary>
        /// These mask values are a different scale from the ContainerType numbers below. For
        /// example, the UFC mask is 130 while ContainerTypeUFC is 2, so a mask must never be passed
        /// to the IsContainerType* predicates.
        /// </summary>
        public const uint CmBoxMaskUFC = 130;
        public const uint CmBoxMaskCMDongleFirstGen = 1; // first generation.
        public const uint CmBoxMaskCMDongleSecondGen = 2; // second generation
        public const uint CmBoxMaskCMDongleThirdGen = 3; // third generation.
        public const uint CmBoxMaskCMDongleForthGen = 4; // fourth generation.

        /// <summary>
        /// Containertypen
        /// </summary>
        public const uint ContainerTypeCmDongle1 = 0;
        public const uint ContainerTypeCmDongle2 = 1;
        /// <summary>
        /// The UFC types continue in contiguous blocks of five: 4-8 borrowing on dongle, 9-13
        /// UFC-only borrowing, 14-18 UFC-VM-only borrowing. Each block is ordered by the Bor suffix
        /// 30, 60, 120, 180, 365, and the borrowing predicates below rely on these exact values.
        /// </summary>
        public const uint ContainerTypeUFC = 2;
        public const uint ContainerTypeUFCVM = 3;
        public const uint ContainerTypeUFCOnDongleBor30 = 4;
        public const uint ContainerTypeUFCOnDongleBor60 = 5;
        public const uint ContainerTypeUFCOnDongleBor120 = 6;
        public const uint ContainerTypeUFCOnDongleBor180 = 7;
        public const uint ContainerTypeUFCOnDongleBor365 = 8; 
        public const uint ContainerTypeUFCOnlyBor30 = 9;
        public const uint ContainerTypeUFCOnlyBor60 = 10;
        public const uint ContainerTypeUFCOnlyBor120 = 11;
        public const uint ContainerTypeUFCOnlyBor180 = 12;
        public const uint ContainerTypeUFCOnlyBor365 = 13;
        public const uint ContainerTypeUFCVMOnlyBor30 = 14;
        public const uint ContainerTypeUFCVMOnlyBor60 = 15;
        public const uint ContainerTypeUFCVMOnlyBor120 = 16;
        public const uint ContainerTypeUFCVMOnlyBor180 = 17;
        public const uint ContainerTypeUFCVMOnlyBor365 = 18;
        public const uint ContainerTypeCmCloud = 19;

        /// <summary>
        /// Aliases the highest type number, 19. If a type is appended after ContainerTypeCmCloud,
        /// move this alias to it so that 0..ContainerTypeLast still covers every type.
        /// </summary>
        public const uint ContainerTypeLast = ContainerTypeCmCloud;

        ///<summary>
        /// Tr Konstaten die immer verwendet werden ...
        ///</summary>
        public const string BindingFilename = "license.binding";
        /// <summary>
        /// The value 900000000 appears three times: here and in the next two constants, once as a
        /// string for string-keyed comparisons and twice as uint.
        /// </summary>
        public const uint FileBindingProductCode = 900000000;
        public const string DRAVOLIABaseLicense = "900000000";
        public const uint DRAVOLIABaseLicenseUInt = 900000000;

        /// <summary>
        /// Product Variants
        /// </summary>
        public const string VisumDemoProductVariant = "160"; 
        public const string VisumUniProductVariant = "162";

        /// <summary>
        /// Variants are strings: 160/162, 204/205/207, 301/302 and 401/402. GetProductVariant hands
        /// them out, and it also returns 207 for every previewer and viewer name.
        /// </summary>
        public const string VissimDemoProductVariant = "204";
        public const string VissimUniProductVariant = "205";
        public const string VissimPreviewerProductVariant = "207";

        public const string ViswalkDemoProductVariant = "301";
        public const string ViswalkUniProductVariant = "302";

        public const string VistroDemoProductVariant = "401";
        public const string VistroUniProductVariant = "402";

        /// <summary>
        /// Product Codes
        /// </summary>
        public const uint VisumProductCode = 10000;
        /// <summary>
        /// Product codes step by 10000 per product. SuiteProductCode, 70000, is not used by any
        /// lookup in this class.
        /// </summary>
        public const uint VissimProductCode = 20000;
        public const uint ViswalkProductCode = 30000;
        public const uint VistroProductCode = 40000;
        public const uint SuiteProductCode = 70000;


        /// <summary>
        /// Prüft den Containertyp
        /// </summary>
        /// <param name="containerType"></param>
        /// <returns></returns>
        public static bool IsContainerTypeUFC(int containerType)
        {
            // The parameter is int while the constants are uint, so both sides are widened to
            // long. A negative argument therefore never matches, and only 2 returns true here.
            return (ContainerTypeUFC == containerType);
        }
        /// <summary>
        /// True only for 3. The VM borrowing types 14-18 are not included.
        /// </summary>
        public static bool IsContainerTypeUFCVM(int containerType)
        {
            return (ContainerTypeUFCVM == containerType);
        }
        public static bool IsContainerTypeCmDongle(int containerType)
        {
            // True for 0 or 1 only. An argument of 2 is plain UFC and returns false, even though
            // the CmBoxMask scale uses 2 for a dongle generation.
            return ((ContainerTypeCmDongle1 == containerType) || (ContainerTypeCmDongle2 == containerType));
        }

        /// <summary>
        /// True only for 19, which is also ContainerTypeLast.
        /// </summary>
        public static bool IsContainerTypeCmCloud(int containerType)
        {
            return (ContainerTypeCmCloud == containerType);
        }

        /// <summary>
        /// True for 14 through 18. For example, 16 (ContainerTypeUFCVMOnlyBor120) returns true and
        /// 3 (plain UFC-VM) returns false.
        /// </summary>
        public static bool IsContainerTypeFromTypeBorrowingOnUFCVMOnly(int containerType)
        {
            return (
                (ContainerTypeUFCVMOnlyBor30 == containerType) ||
                (ContainerTypeUFCVMOnlyBor60 == containerType) ||
                (ContainerTypeUFCVMOnlyBor120 == containerType) ||
                (ContainerTypeUFCVMOnlyBor180 == containerType) ||
                (ContainerTypeUFCVMOnlyBor365 == containerType));
        }
        /// <summary>
        /// True for 9 through 13.
        /// </summary>
        public static bool IsContainerTypeFromTypeBorrowingOnUFCOnly(int containerType)
        {
            return (
                (ContainerTypeUFCOnlyBor30 == containerType) ||
                (ContainerTypeUFCOnlyBor60 == containerType) ||
                (ContainerTypeUFCOnlyBor120 == containerType) ||
                (ContainerTypeUFCOnlyBor180 == containerType) ||
                (ContainerTypeUFCOnlyBor365 == containerType));
        }
        /// <summary>
        /// True for 4 through 8, the UFC types borrowed onto a dongle.
        /// </summary>
        public static bool IsContainerTypeFromTypeBorrowingOnDongle(int containerType)
        {
            return (
                (ContainerTypeUFCOnDongleBor30 == containerType) ||
                (ContainerTypeUFCOnDongleBor60 == containerType) ||
                (ContainerTypeUFCOnDongleBor120 == containerType) ||
                (ContainerTypeUFCOnDongleBor180 == containerType) ||
                (ContainerTypeUFCOnDongleBor365 == containerType));
        }
        /// <summary>
        /// The union of the three borrowing groups, which is exactly 4 through 18. For example, 11
        /// fails the VM-only test, passes the UFC-only test and returns true, while 2 (plain UFC)
        /// and 19 (cloud) return false.
        /// </summary>
        public static bool IsContainerTypeFromTypeBorrowing(int containerType)
        {
            if ((IsContainerTypeFromTypeBorrowingOnUFCVMOnly(containerType)) ||
                (IsContainerTypeFromTypeBorrowingOnUFCOnly(containerType)) ||
                (IsContainerTypeFromTypeBorrowingOnDongle(containerType)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Produziert den Namen der LIF-Datei die zum Erzeugen der Softcontainer verwendet wird
        /// </summary>
        /// <param name="firmCode"></param>
        /// <param name="actId"></param>
        public static string CalculateLifFileName(uint firmCode, string actId)
        {
            string fileName = "SoftContainerCreator";

            // Only the exact ordinal string "2002" selects the VM name. Any other value, including
            // null or the plain activation "2001", keeps the default.
            if (actId == CMActIdActLicenseVM)
            {
                fileName = "SoftContainerCreator (VM)";
            }

            // The same extension is appended in both cases, so "2002" yields the base name with "
            // (VM)" inserted before the extension.
            return fileName + ".WibuCmLif";
        }


        /// <summary>
        /// Previewer and viewer names are checked before isUni, so they map to "207" whether or not
        /// the student flag is set. The four main product names then pick their student or demo
        /// variant; for example, StaticProductInformation.Vistro's name with isUni false gives
        /// "401".
        /// </summary>
        public static string GetProductVariant(string productIntName, bool isUni)
        {
            if (productIntName == StaticProductInformation.Previewer.ProductIntName ||
                productIntName == StaticProductInformation.PreviewerForVisum.ProductIntName ||
                productIntName == StaticProductInformation.PreviewerForVistro.ProductIntName ||
                productIntName == StaticProductInformation.Viewer.ProductIntName)
            {
                return VissimPreviewerProductVariant;
            }
            
            if (isUni)
            {
                if (productIntName == StaticProductInformation.Visum.ProductIntName)
                {
                    return VisumUniProductVariant;
                }
                if (productIntName == StaticProductInformation.Vissim.ProductIntName)
                {
                    return VissimUniProductVariant;
                }
                if (productIntName == StaticProductInformation.Viswalk.ProductIntName)
                {
                    return ViswalkUniProductVariant;
                }
                if (productIntName == StaticProductInformation.Vistro.ProductIntName)
                {
                    return VistroUniProductVariant;
                }
            }
            else
            {
                if (productIntName == StaticProductInformation.Visum.ProductIntName)
                {
                    return VisumDemoProductVariant;
                }
                if (productIntName == StaticProductInformation.Vissim.ProductIntName)
                {
                    return VissimDemoProductVariant;
                }
                if (productIntName == StaticProductInformation.Viswalk.ProductIntName)
                {
                    return ViswalkDemoProductVariant;
                }
                if (productIntName == StaticProductInformation.Vistro.ProductIntName)
                {
                    return VistroDemoProductVariant;
                }
            }

            // An unknown name, including null, ends here with an empty string rather than null, so
            // callers check for "".
            return "";
        }

        /// <summary>
        /// Maps a product name and a student flag to an activation ID. previewerFromVisum affects
        /// only StaticProductInformation.Previewer, where it chooses the Visum ID over the Vistro
        /// one; for example, Previewer with isUni true and previewerFromVisum false gives "2017".
        /// </summary>
        public static string GetActId(string productIntName, bool isUni, bool previewerFromVisum)
        {
            if (isUni)
            {
                if (productIntName == StaticProductInformation.Visum.ProductIntName)
                {
                    return CMActIdVisumStudent;
                }
                if (productIntName == StaticProductInformation.Vissim.ProductIntName)
                {
                    return CMActIdVissimStudent;
                }
                if (productIntName == StaticProductInformation.Viswalk.ProductIntName)
                {
                    return CMActIdViswalkStudent;
                }
                if (productIntName == StaticProductInformation.Vistro.ProductIntName)
                {
                    return CMActIdVistroStudent;
                }
                // In the student branch Previewer is the only previewer-type name handled.
                // PreviewerForVisum, PreviewerForVistro and Viewer fall through to "".
                if (productIntName == StaticProductInformation.Previewer.ProductIntName)
                {
                    if (previewerFromVisum)
                    {
                        return CMActIdVisumStudent;
                    }

                    return CMActIdVistroStudent;
                }
            }
            else
            {
                if (productIntName == StaticProductInformation.Visum.ProductIntName)
                {
                    return CMActIdVisumDemo;
                }
                if (productIntName == StaticProductInformation.Vissim.ProductIntName)
                {
                    return CMActIdVissimDemo;
                }
                if (productIntName == StaticProductInformation.Viswalk.ProductIntName)
                {
                    return CMActIdViswalkDemo;
                }
                if (productIntName == StaticProductInformation.Vistro.ProductIntName)
                {
                    return CMActIdVistroDemo;
                }
                if (productIntName == StaticProductInformation.Previewer.ProductIntName)
                {
                    if (previewerFromVisum)
                    {
                        return CMActIdVisumDemo;
                    }

                    return CMActIdVistroDemo;
                }
                // The dedicated previewer entries ignore previewerFromVisum, because the name
                // itself fixes the target product.
                if (productIntName == StaticProductInformation.PreviewerForVisum.ProductIntName)
                {
                    return CMActIdVisumDemo;
                }
                if (productIntName == StaticProductInformation.PreviewerForVistro.ProductIntName)
                {
                    return CMActIdVistroDemo;
                }
                // Viewer gets its own ID, "2018", which lies outside the demo and student ranges.
                if (productIntName == StaticProductInformation.Viewer.ProductIntName)
                {
                    return CMActIdVissimViewer;
                }


            }

            return "";
        }
        /// <summary>
        /// True for "2010" through "2017"; "2018" and "2019" return false.
        /// </summary>
        public static bool IsDemoOrUniActId( string actId)
        {
            return IsDemoActId(actId) || IsUniActId(actId);
        }
        /// <summary>
        /// Only exact ordinal matches count, so " 2010", "2010 " or null return false.
        /// </summary>
        public static bool IsDemoActId(string actId)
        {
            if (actId == CMActIdVisumDemo)
            {
                return true;
            }
            if (actId == CMActIdVissimDemo)
            {
                return true;
            }
            if (actId == CMActIdViswalkDemo)
            {
                return true;
            }
            if (actId == CMActIdVistroDemo)
            {
                return true;
            }
            return false;
        }
        public static bool IsUniActId(string actId)
        {
            if (actId == CMActIdVisumStudent)
            {
                return true;
            }
            if (actId == CMActIdVissimStudent)
            {
                return true;
            }
            if (actId == CMActIdViswalkStudent)
            {
                return true;
            }
            if (actId == CMActIdVistroStudent)
            {
                return true;
            }

            return false;
        }
        public static bool IsVissimViewerActId(string actId)
        {
            if (actId == CMActIdVissimViewer)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True for "2010" through "2018". For example, "2019", "1000" or "3000" return false.
        /// </summary>
        public static bool IsSpecialActId(string actId)
        {
            if (IsVissimViewerActId(actId) || IsDemoOrUniActId(actId))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// True only for "3000". A cloud container type number such as 19 must be checked with
        /// IsContainerTypeCmCloud instead.
        /// </summary>
        public static bool IsCmCloudActId(string actId)
        {
            if (actId == CMActIdCloud)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Matches "2003" only; CMActIdBorrowClient_Legacy ("2001") returns false.
        /// </summary>
        public static bool IsBorrowClientActId(string actId)
        {
            if (actId == CMActIdBorrowClient)
            {
                return true;
            }

            return false;
        }


        ///<summary>
        /// Abbildung der dreibuchstabigen Sprachkürzel auf Culture-Namen
        ///</summary>
        public static Dictionary<string, string> CiNameMapping = new Dictionary<string, string>
        {
            { "ARA", "ar" },
            { "CHI", "zh-CN" },
            { "DEU", "de-DE" },
            { "ENG", "en-US" },
            { "ESP", "es-ES" },
            { "FRA", "fr-FR" },
            { "GRE", "el-GR" },
            { "HRV", "hr-HR" },
            { "HUN", "hu-HU" },
            { "ITA", "it-IT" },
            { "JAP", "ja-JP" },
            { "MAG", "hu-HU" },
            { "POL", "pl-PL" },
            { "POR", "pt-BR" },
            { "RUS", "ru-RU" },
            { "TUR", "tr-TR" }
        };
    }
}
