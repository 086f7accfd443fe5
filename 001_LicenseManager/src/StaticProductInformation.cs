/*
 * Maps numeric license product codes and module codes to display information. Read-only
 * ProductFilter fields describe the products, and two switch tables turn a module code into a
 * ModulDescription. That description takes its Code and Name from a pair of resource strings and
 * its Product from the owning filter. GetModuleDescription is the entry point that ties these
 * together. It first turns a Suite product code into the concrete product selected in
 * LicenseSelector, checks that the product and module codes lie in the same ten-thousand block,
 * and only then picks the matching table. Unknown modules come back with Product cleared by a
 * table, or not assigned by the fallback.
 */
namespace LicenseManager
{
    using SharedResources.Properties;

    /// <summary>
    /// The filters are static readonly fields. They are set once when the class is first used, so
    /// the field references never change after that and every method here reads the same instances.
    /// </summary>
    public static class StaticProductInformation
    {
        /// <summary>
        /// Every filter in this class passes null as its second constructor argument and
        /// CheckTypeEnum.Equal as its last. MapSuiteProductItemCode compares
        /// LicenseSelector.ProductIntName against the ProductIntName of this filter and of the
        /// Vissim, Viswalk and Vistro filters.
        /// </summary>
        public static readonly ProductFilter Visum =
            new ProductFilter(Definitions.VisumProductCode, null, "VISUM", "DRAVOLIA Visum", CheckTypeEnum.Equal);

        /// <summary>
        /// This filter is assigned as Product for every module that GetModuleDescriptionForVissim
        /// recognises. That includes requests made for Viswalk, because GetModuleDescription routes
        /// both products through that method.
        /// </summary>
        public static readonly ProductFilter Vissim =
            new ProductFilter(Definitions.VissimProductCode, null, "VISSIM", "DRAVOLIA Vissim", CheckTypeEnum.Equal);

        /// <summary>
        /// Previewer, PreviewerForVisum, PreviewerForVistro and Viewer all use the literal code
        /// 20000 and differ only in the third string argument. Anything that compares just the
        /// product code cannot tell the four apart, and all of them leave the fourth argument null.
        /// </summary>
        public static readonly ProductFilter
            Previewer = new ProductFilter(20000, null, "PREVIEWER", null,
                CheckTypeEnum.Equal);

        public static readonly ProductFilter PreviewerForVisum = new ProductFilter(20000, null, "PREVIEWERFORVISUM", null,
            CheckTypeEnum.Equal);

        public static readonly ProductFilter PreviewerForVistro = new ProductFilter(20000, null, "PREVIEWERFORVISTRO",
            null, CheckTypeEnum.Equal);

        public static readonly ProductFilter
            Viewer = new ProductFilter(20000, null, "VIEWER", null, CheckTypeEnum.Equal);

        /// <summary>
        /// GetModuleDescription sends Viswalk codes to the Vissim module table, so descriptions
        /// produced for it carry the Vissim filter, not this one, as Product.
        /// </summary>
        public static readonly ProductFilter Viswalk =
            new ProductFilter(Definitions.ViswalkProductCode, null, "VISWALK", "DRAVOLIA Viswalk", CheckTypeEnum.Equal);

        /// <summary>
        /// GetModuleDescription sends Vistro codes to the Visum module table, so descriptions
        /// produced for it carry the Visum filter as Product.
        /// </summary>
        public static readonly ProductFilter Vistro =
            new ProductFilter(Definitions.VistroProductCode, null, "VISTRO", "DRAVOLIA Vistro", CheckTypeEnum.Equal);

        //used in Visum due to migration-logic
        public static readonly ProductFilter Suite = new ProductFilter(Definitions.SuiteProductCode, null, "SUITE", null, CheckTypeEnum.Equal);

        /// <summary>
        /// SAW is identified only by the literal code 100000, and all three of its string arguments
        /// are null; every other filter here sets at least the third. None of the methods in this
        /// class refer to it.
        /// </summary>
        public static readonly ProductFilter SAW = new ProductFilter(100000, null, null, null, CheckTypeEnum.Equal);

        /// <summary>
        /// Builds a description by first tagging it with the Vissim filter, then letting the switch
        /// fill Code and Name from the resource pair for the given code. Each module appears under
        /// two codes exactly 10000 apart, so 20050 and 30050, for example, yield the same pair. Any
        /// other code, including one from the Visum table such as 11020, reaches the default
        /// branch, which clears Product to mark the module as unknown.
        /// </summary>
        public static ModulDescription GetModuleDescriptionForVissim(ulong productItemCode)
        {
            // Product is set before the switch so that each matched case only has to fill Code and
            // Name; the default branch undoes this for unknown codes.
            var md = new ModulDescription(productItemCode) { Product = Vissim };
            // The parameter is a ulong, so GetModuleDescription can pass its uint module code by
            // implicit widening. Values above the uint range match no case and go to default.
            switch (productItemCode)
            {
                case 20010:
                // The listed 2xxxx codes are 20010 to 20180 in steps of 10, 21000 to 21140, 22000
                // alone, and 23000 to 23090, each mirrored in the 3xxxx block. Codes in the gaps,
                // such as 20190, 21150 or 22010, go to default. Stacking two labels on one body
                // works because the first label has no statements of its own.
                case 30010:
                {
                    // Code and Name always come from a matching pair of resource entries, so a new
                    // module needs both keys added together. Each block ends with break, because
                    // C# does not allow falling through into the next case.
                    md.Code = Resources.License_GetModuleDescriptionCode_3D;
                    md.Name = Resources.License_GetModuleDescriptionName_3D;
                    break;
                }
                case 20020:
                case 30020:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_3DSMAX;
                    md.Name = Resources.License_GetModuleDescriptionName_3DSMAX;
                    break;
                }
                case 20030:
                case 30030:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_BING;
                    md.Name = Resources.License_GetModuleDescriptionName_BING;
                    break;
                }
                case 20040:
                case 30040:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_COM;
                    md.Name = Resources.License_GetModuleDescriptionName_COM;
                    break;
                }
                case 20050:
                case 30050:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_ExtDM;
                    md.Name = Resources.License_GetModuleDescriptionName_ExtDM;
                    break;
                }
                case 20060:
                case 30060:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_FaSi;
                    md.Name = Resources.License_GetModuleDescriptionName_FaSi;
                    break;
                }
                case 20070:
                case 30070:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_DynUml;
                    md.Name = Resources.License_GetModuleDescriptionName_DynUml;
                    break;
                }
                case 20080:
                case 30080:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_Emi;
                    md.Name = Resources.License_GetModuleDescriptionName_Emi;
                    break;
                }
                case 20090:
                case 30090:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_STyp;
                    md.Name = Resources.License_GetModuleDescriptionName_STyp;
                    break;
                }
                case 20100:
                case 30100:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_Maut;
                    md.Name = Resources.License_GetModuleDescriptionName_Maut;
                    break;
                }
                case 20110:
                case 30110:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_OeV;
                    md.Name = Resources.License_GetModuleDescriptionName_OeV;
                    break;
                }
                case 20120:
                case 30120:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_Synchro;
                    md.Name = Resources.License_GetModuleDescriptionName_Synchro;
                    break;
                }
                case 20130:
                case 30130:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_Test;
                    md.Name = Resources.License_GetModuleDescriptionName_Test;
                    break;
                }
                case 20140:
                case 30140:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_V3DM;
                    md.Name = Resources.License_GetModuleDescriptionName_V3DM;
                    break;
                }
                case 20150:
                case 30150:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_Fz;
                    md.Name = Resources.License_GetModuleDescriptionName_Fz;
                    break;
                }
                case 20160:
                case 30160:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_VisVAP;
                    md.Name = Resources.License_GetModuleDescriptionName_VisVAP;
                    break;
                }
                case 20170:
                case 30170:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_Meso;
                    md.Name = Resources.License_GetModuleDescriptionName_Meso;
                    break;
                }
                case 20180:
                case 30180:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_BIM;
                    md.Name = Resources.License_GetModuleDescriptionName_BIM;
                    break;
                }
                // This group starts at 21000 rather than 21010, so 21000 and 31000 form a valid
                // module of their own.
                case 21000:
                case 31000:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_ExtLSA;
                    md.Name = Resources.License_GetModuleDescriptionName_ExtLSA;
                    break;
                }
                case 21010:
                case 31010:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_ASC;
                    md.Name = Resources.License_GetModuleDescriptionName_ASC;
                    break;
                }
                case 21020:
                case 31020:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_Balance;
                    md.Name = Resources.License_GetModuleDescriptionName_Balance;
                    break;
                }
                case 21030:
                case 31030:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_Epics;
                    md.Name = Resources.License_GetModuleDescriptionName_Epics;
                    break;
                }
                case 21040:
                case 31040:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_FDD4;
                    md.Name = Resources.License_GetModuleDescriptionName_FDD4;
                    break;
                }
                case 21050:
                case 31050:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_Lisa;
                    md.Name = Resources.License_GetModuleDescriptionName_Lisa;
                    break;
                }
                case 21060:
                case 31060:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_McCain;
                    md.Name = Resources.License_GetModuleDescriptionName_McCain;
                    break;
                }
                case 21070:
                case 31070:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_RBC;
                    md.Name = Resources.License_GetModuleDescriptionName_RBC;
                    break;
                }
                case 21080:
                case 31080:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_SCATS;
                    md.Name = Resources.License_GetModuleDescriptionName_SCATS;
                    break;
                }
                case 21090:
                case 31090:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_SCOOT;
                    md.Name = Resources.License_GetModuleDescriptionName_SCOOT;
                    break;
                }
                case 21100:
                case 31100:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_Siemens;
                    md.Name = Resources.License_GetModuleDescriptionName_Siemens;
                    break;
                }
                case 21110:
                case 31110:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_TRENDS;
                    md.Name = Resources.License_GetModuleDescriptionName_TRENDS;
                    break;
                }
                case 21120:
                case 31120:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_VAP;
                    md.Name = Resources.License_GetModuleDescriptionName_VAP;
                    break;
                }
                case 21130:
                case 31130:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_VISSIG;
                    md.Name = Resources.License_GetModuleDescriptionName_VISSIG;
                    break;
                }
                case 21140:
                case 31140:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_VSPLUS;
                    md.Name = Resources.License_GetModuleDescriptionName_VSPLUS;
                    break;
                }
                // This is the only module in the 22xxx and 32xxx group.
                case 22000:
                case 32000:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_LandsideDemGen;
                    md.Name = Resources.License_GetModuleDescriptionName_LandsideDemGen;
                    break;
                }
                // Several pairs in this group are the same ones the Visum table uses. For example,
                // 23000 shares its pair with Visum's 11430, and 23010 shares its pair with 11510
                // and 40030.
                case 23000:
                case 33000:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_INTERNAL;
                    md.Name = Resources.License_GetModuleDescriptionName_INTERNAL;
                    break;
                }
                case 23010:
                case 33010:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_MAPBOX;
                    md.Name = Resources.License_GetModuleDescriptionName_MAPBOX;
                    break;
                }
                case 23020:
                case 33020:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_PUBLISH;
                    md.Name = Resources.License_GetModuleDescriptionName_PUBLISH;
                    break;
                }
                case 23030:
                case 33030:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_BOSCH;
                    md.Name = Resources.License_GetModuleDescriptionName_BOSCH;
                    break;
                }
                case 23040:
                case 33040:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_RBC1;
                    md.Name = Resources.License_GetModuleDescriptionName_RBC1;
                    break;
                }
                case 23050:
                case 33050:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_RBC3;
                    md.Name = Resources.License_GetModuleDescriptionName_RBC3;
                    break;
                }
                case 23060:
                case 33060:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_CLOUDMODEL;
                    md.Name = Resources.License_GetModuleDescriptionName_CLOUDMODEL;
                    break;
                }
                case 23070:
                case 33070:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_EOS;
                    md.Name = Resources.License_GetModuleDescriptionName_EOS;
                    break;
                }
                case 23080:
                case 33080:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_NOPTVMAPS;
                    md.Name = Resources.License_GetModuleDescriptionName_NOPTVMAPS;
                    break;
                }
                case 23090:
                case 33090:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_Automotive;
                    md.Name = Resources.License_GetModuleDescriptionName_Automotive;
                    break;
                }
                // An unknown code keeps the module code given to the constructor but loses
                // Product. Code and Name are left at whatever ModulDescription sets by default, so
                // a null Product is the signal that the lookup failed.
                default:
                {
                    md.Product = null;
                    break;
                }
            }

            // A new instance is created on every call and returned for matched and unmatched codes
            // alike.
            return md;
        }

        /// <summary>
        /// Follows the same pattern as GetModuleDescriptionForVissim, but each module has only one
        /// code, with no mirrored second block. The listed codes run from 11010 to 11550 in steps
        /// of 10, plus 40020 to 40050. The codes 11050, 11120, 11160, 11210, 11240, 11260, 11270
        /// and 11380 to 11410 are absent, so they go to default.
        /// </summary>
        public static ModulDescription GetModuleDescriptionForVisum(ulong productItemCode)
        {
            // Product starts as the Visum filter even when GetModuleDescription was asked about
            // Vistro.
            var md = new ModulDescription(productItemCode) { Product = Visum };
            // Some pairs here also appear in the Vissim table. For example, 11020 uses the same
            // pair as 20030 and 30030, and 11170 uses the same pair as 21070 and 31070.
            switch (productItemCode)
            {
                case 11010:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_OP;
                    md.Name = Resources.License_GetModuleDescriptionName_OP;
                    break;
                }
                case 11020:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_BING;
                    md.Name = Resources.License_GetModuleDescriptionName_BING;
                    break;
                }
                case 11030:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_CAL;
                    md.Name = Resources.License_GetModuleDescriptionName_CAL;
                    break;
                }
                case 11040:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_DC;
                    md.Name = Resources.License_GetModuleDescriptionName_DC;
                    break;
                }
                case 11060:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_EVA;
                    md.Name = Resources.License_GetModuleDescriptionName_EVA;
                    break;
                }
                case 11070:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_PASS;
                    md.Name = Resources.License_GetModuleDescriptionName_PASS;
                    break;
                }
                case 11080:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_HAF;
                    md.Name = Resources.License_GetModuleDescriptionName_HAF;
                    break;
                }
                case 11090:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_HBEFA;
                    md.Name = Resources.License_GetModuleDescriptionName_HBEFA;
                    break;
                }
                case 11100:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_ICA;
                    md.Name = Resources.License_GetModuleDescriptionName_ICA;
                    break;
                }
                case 11110:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_IP;
                    md.Name = Resources.License_GetModuleDescriptionName_IP;
                    break;
                }
                case 11130:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_JEDI;
                    md.Name = Resources.License_GetModuleDescriptionName_JEDI;
                    break;
                }
                case 11140:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_LBVI;
                    md.Name = Resources.License_GetModuleDescriptionName_LBVI;
                    break;
                }
                case 11150:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_N255;
                    md.Name = Resources.License_GetModuleDescriptionName_N255;
                    break;
                }
                case 11170:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_RBC;
                    md.Name = Resources.License_GetModuleDescriptionName_RBC;
                    break;
                }
                case 11180:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_RAILML;
                    md.Name = Resources.License_GetModuleDescriptionName_RAILML;
                    break;
                }
                case 11190:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_RAILMLE;
                    md.Name = Resources.License_GetModuleDescriptionName_RAILMLE;
                    break;
                }
                case 11200:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_SAF;
                    md.Name = Resources.License_GetModuleDescriptionName_SAF;
                    break;
                }
                case 11220:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_SCCO;
                    md.Name = Resources.License_GetModuleDescriptionName_SCCO;
                    break;
                }
                case 11230:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_SDB;
                    md.Name = Resources.License_GetModuleDescriptionName_SDB;
                    break;
                }
                case 11250:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_SVG;
                    md.Name = Resources.License_GetModuleDescriptionName_SVG;
                    break;
                }
                case 11280:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_TRIB;
                    md.Name = Resources.License_GetModuleDescriptionName_TRIB;
                    break;
                }
                case 11290:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_TTNG;
                    md.Name = Resources.License_GetModuleDescriptionName_TTNG;
                    break;
                }
                case 11300:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_ENVI;
                    md.Name = Resources.License_GetModuleDescriptionName_ENVI;
                    break;
                }
                case 11310:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_VDVI;
                    md.Name = Resources.License_GetModuleDescriptionName_VDVI;
                    break;
                }
                case 11320:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_VDVE;
                    md.Name = Resources.License_GetModuleDescriptionName_VDVE;
                    break;
                }
                case 11330:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_VSF;
                    md.Name = Resources.License_GetModuleDescriptionName_VSF;
                    break;
                }
                case 11340:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_VISSIG;
                    md.Name = Resources.License_GetModuleDescriptionName_VISSIG;
                    break;
                }
                case 11350:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_VISEM;
                    md.Name = Resources.License_GetModuleDescriptionName_VISEM;
                    break;
                }
                case 11360:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_TBFREIGHT;
                    md.Name = Resources.License_GetModuleDescriptionName_TBFREIGHT;
                    break;
                }
                case 11370:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_ABM;
                    md.Name = Resources.License_GetModuleDescriptionName_ABM;
                    break;
                }
                case 11420:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_EWS;
                    md.Name = Resources.License_GetModuleDescriptionName_EWS;
                    break;
                }
                case 11440:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_MODB;
                    md.Name = Resources.License_GetModuleDescriptionName_MODB;
                    break;
                }
                case 11450:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_SHA;
                    md.Name = Resources.License_GetModuleDescriptionName_SHA;
                    break;
                }
                case 11460:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_TGEN;
                    md.Name = Resources.License_GetModuleDescriptionName_TGEN;
                    break;
                }
                case 11470:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_VSIM;
                    md.Name = Resources.License_GetModuleDescriptionName_VSIM;
                    break;
                }
                case 11480:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_SPLL;
                    md.Name = Resources.License_GetModuleDescriptionName_SPLL;
                    break;
                }
                case 11490:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_SHARING;
                    md.Name = Resources.License_GetModuleDescriptionName_SHARING;
                    break;
                }
                case 11500:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_SBA;
                    md.Name = Resources.License_GetModuleDescriptionName_SBA;
                    break;
                }
                case 11510:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_MAPBOX;
                    md.Name = Resources.License_GetModuleDescriptionName_MAPBOX;
                    break;
                }
                case 11520:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_PUBLISH;
                    md.Name = Resources.License_GetModuleDescriptionName_PUBLISH;
                    break;
                }
                case 11530:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_DRT;
                    md.Name = Resources.License_GetModuleDescriptionName_DRT;
                    break;
                }
                case 11540:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_CLOUDMODEL;
                    md.Name = Resources.License_GetModuleDescriptionName_CLOUDMODEL;
                    break;
                }
                case 11550:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_NOPTVMAPS;
                    md.Name = Resources.License_GetModuleDescriptionName_NOPTVMAPS;
                    break;
                }
                // The 40xxx cases reuse pairs from the 11xxx block: 40030 matches 11510, 40020
                // matches 11020, 40040 matches 11540 and 40050 matches 11550, so these codes
                // produce identical text. Because of the ten-thousand check, GetModuleDescription
                // only reaches them when the mapped product code also lies between 40000 and
                // 49999. Direct callers of this method can reach them with no product check at
                // all.
                case 40030:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_MAPBOX;
                    md.Name = Resources.License_GetModuleDescriptionName_MAPBOX;
                    break;
                }
                case 40020:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_BING;
                    md.Name = Resources.License_GetModuleDescriptionName_BING;
                    break;
                }
                case 40040:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_CLOUDMODEL;
                    md.Name = Resources.License_GetModuleDescriptionName_CLOUDMODEL;
                    break;
                }
                case 40050:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_NOPTVMAPS;
                    md.Name = Resources.License_GetModuleDescriptionName_NOPTVMAPS;
                    break;
                }
                // 11430 is listed last, but the order of cases in a switch has no effect on
                // matching, so it behaves like any other entry.
                case 11430:
                {
                    md.Code = Resources.License_GetModuleDescriptionCode_INTERNAL;
                    md.Name = Resources.License_GetModuleDescriptionName_INTERNAL;
                    break;
                }
                // As in the Vissim table, this clears Product so that callers can tell the code
                // was not recognised.
                default:
                {
                    md.Product = null;
                    break;
                }
            }

            return md;
        }

        /// <summary>
        /// Chooses the table from the product code. Visum and Vistro share the Visum table, while
        /// Vissim and Viswalk share the Vissim table. Before either table is used,
        /// ModuleItemCodeBelongsToProductItemCode must confirm that both codes lie in the same
        /// ten-thousand block, so a module code from another product's range is not looked up. If
        /// no branch returns, the result is a description built from the module code alone, with no
        /// Product assigned here.
        /// </summary>
        public static ModulDescription GetModuleDescription(uint productItemCode, uint moduleItemCode)
        {
            // Mapping happens first so that a Suite code is compared as the concrete product
            // currently selected in LicenseSelector. An unmapped Suite code would only reach a
            // table if it happened to equal one of the four codes checked below.
            var suiteProductItemCode = MapSuiteProductItemCode(productItemCode);

            //note, for GlobalLicenseInformation.ModuleNames SUITE ist mapped to their productItemCode (sowie Viswalk --> Vissim und Vistro --> Visum)
            if (suiteProductItemCode == Visum.ProductCode || suiteProductItemCode == Vistro.ProductCode)
                if (ModuleItemCodeBelongsToProductItemCode(suiteProductItemCode, moduleItemCode))
                {
                    // The uint module code widens to ulong implicitly. For a mapped product code
                    // between 10000 and 19999, module 11020 passes the block check because both
                    // codes divide to 1, and the Visum table returns its entry for 11020.
                    return GetModuleDescriptionForVisum(moduleItemCode);
                }

            // This branch is reached when the Visum and Vistro branch did not return, either
            // because the product code is different or because the module failed the block check.
            if (suiteProductItemCode == Vissim.ProductCode || suiteProductItemCode == Viswalk.ProductCode)
                if (ModuleItemCodeBelongsToProductItemCode(suiteProductItemCode, moduleItemCode))
                {
                    // The block check admits only one block, so for a given product code only one
                    // half of each mirrored pair in the Vissim table is reachable. For example,
                    // with a product code between 20000 and 29999, module 30010 gives 3 against 2
                    // and is never looked up.
                    return GetModuleDescriptionForVissim(moduleItemCode);
                }

            // This fallback covers products other than the four checked above and modules from a
            // different block. Unlike the tables' default branches, it never assigns Product at
            // all.
            return new ModulDescription(moduleItemCode);
        }

        /// <summary>
        /// Turns the Suite product code into the code of the product named by
        /// LicenseSelector.ProductIntName. It tests Visum, Vissim, Viswalk and Vistro in that order
        /// and takes the first whose ProductIntName is equal. Any other input code is returned
        /// untouched, and so is the Suite code itself when none of the four names matches.
        /// </summary>
        public static uint MapSuiteProductItemCode(uint baseProductItemCode)
        {
            if (baseProductItemCode == Suite.ProductCode)
            {
                // LicenseSelector.ProductIntName is static state read on every call, so the same
                // Suite code can map to different products depending on what the selector holds at
                // that moment.
                if (LicenseSelector.ProductIntName == Visum.ProductIntName) return Visum.ProductCode;
                if (LicenseSelector.ProductIntName == Vissim.ProductIntName) return Vissim.ProductCode;
                if (LicenseSelector.ProductIntName == Viswalk.ProductIntName) return Viswalk.ProductCode;
                if (LicenseSelector.ProductIntName == Vistro.ProductIntName) return Vistro.ProductCode;
            }

            // Codes other than Suite pass through unchanged; for example, the Vissim product code
            // comes back as itself.
            return baseProductItemCode;
        }

        /// <summary>
        /// Two codes belong together when integer division by 10000 gives the same quotient. For
        /// example, 20000 and 20170 both give 2 and match, while 30170 gives 3 and does not.
        /// Division truncates, so 10000 and 19999 fall in one block, and any two codes below 10000
        /// match each other.
        /// </summary>
        public static bool ModuleItemCodeBelongsToProductItemCode(uint productItemCode, uint moduleItemCode)
        {
            return productItemCode / 10000 == moduleItemCode / 10000;
        }
    }
}
