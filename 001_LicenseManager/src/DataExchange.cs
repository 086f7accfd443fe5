/*
 * Plain data holders for license information, built on CodeMeter types such as CmTime, CmContainer
 * and CmLicenseBorrowType, plus a time type that keeps a seconds count alongside a DateTime.
 * DRAVOLIALicensePath is built from one ProductLicense. It copies server, box and product fields
 * into a DRAVOLIABox and a DRAVOLIAProduct and turns each source module into a DRAVOLIAModule, so
 * ToString and IsBlacklisted work only on the copied fields. DRAVOLIAProduct and DRAVOLIAModule
 * share the fields of DRAVOLIAProductItem, and their dates, like those in DRAVOLIAEntryModule, are
 * DRAVOLIATime instances. DRAVOLIAEntryData is a separate flat record whose strings start as null
 * and whose collections start empty.
 */
using System.Collections.Generic;
using CodeMeter;

namespace LicenseManager
{
    public class DRAVOLIAEntryData
    {
        #region Properties

        public string ProductName { get; set; }
        public string ProductVariant { get; set; }
        public string ProductDisplayName { get; set; }
        public DRAVOLIALicenseTransferData LicenseTransferData { get; set; }
        public uint LicenseQuantity { get; set; }
        public string DowngradeRight { get; set; }
        public string Languages { get; set; }
        public string NetworkSize { get; set; }
        public string NetworksizeName { get; set; }
        public string MaintenanceAgreement { get; set; }
        public string NumberInstances { get; set; }
        public string SupportInfoKey { get; set; }
        public string SuiteLiNo { get; set; }
        public string FileBinding { get; set; }
        public string FileBindingLiNo { get; set; }
        public string ModuleGroup { get; set; }
        public string CertifiedTimePeriod { get; set; }
        public LicenseKindEnum LicenseKind { get; set; }
        public string LiNo { get; set; }
        public string PackageLiNo { get; set; }
        public string LicenseStructureVersion { get; set; }
        public string TicketId { get; set; }
        public string CustomerOwnedLicenseInfo { get; set; }
        public List<string> FutureData { get; set; }
        public List<string> ActivationKeys { get; set; }
        public string AdministrationPassword { get; set; }
        public string UserDataStatus { get; set; }
        public ushort UserDataUpdateCounter { get; set; }
        /// <summary>
        /// Modules keyed by a uint. Keys are unique, so calling Add a second time with the same key
        /// throws.
        /// </summary>
        public Dictionary<uint, DRAVOLIAEntryModule> Modules { get; set; }
        public string VISUM_SPLLName { get; set; }
        public string VISSIM_EMILevel { get; set; }
        public string VISSIM_RBCLevel { get; set; }
        public string VISSIM_Pedestrians { get; set; }
        public string VISUM_LicenseGroups { get; set; }
        public string VISUM_ProductVariantSuite { get; set; }
        public string VISSIM_ProductVariantSuite { get; set; }
        public string VISWALK_ProductVariantSuite { get; set; }
        public string VISTRO_ProductVariantSuite { get; set; }
        public string VISUM_ProductDisplayNameSuite { get; set; }
        public string VISSIM_ProductDisplayNameSuite { get; set; }
        public string VISWALK_ProductDisplayNameSuite { get; set; }
        public string VISTRO_ProductDisplayNameSuite { get; set; }
        public string VISUM_LanguagesSuite { get; set; }
        public string VISSIM_LanguagesSuite { get; set; }
        public string VISWALK_LanguagesSuite { get; set; }
        public string VISTRO_LanguagesSuite { get; set; }
        public string VISUM_NetworkSizeSuite { get; set; }
        public string VISSIM_NetworkSizeSuite { get; set; }
        public string VISWALK_NetworkSizeSuite { get; set; }
        public string VISTRO_NetworkSizeSuite { get; set; }
        public string VISUM_NetworksizeNameSuite { get; set; }
        public string VISSIM_NetworksizeNameSuite { get; set; }
        public string VISWALK_NetworksizeNameSuite { get; set; }
        public string VISTRO_NetworksizeNameSuite { get; set; }
        public string VISUM_NumberOfInstancesSuite { get; set; }
        public string VISSIM_NumberOfInstancesSuite { get; set; }
        public string VISWALK_NumberOfInstancesSuite { get; set; }
        public string VISTRO_NumberOfInstancesSuite { get; set; }
        public string VISUM_SupportInfoSuite { get; set; }
        public string VISSIM_SupportInfoSuite { get; set; }
        public string VISWALK_SupportInfoSuite { get; set; }
        public string VISTRO_SupportInfoSuite { get; set; }
        #endregion

        /// <summary>
        /// Every string, including all prefixed Suite fields, starts as null, so null means not
        /// set. LicenseQuantity and UserDataUpdateCounter start at zero, LicenseKind at Standard,
        /// and LicenseTransferData stays null. Only FutureData, ActivationKeys and Modules are
        /// created here, empty, so callers can add to them without a null check.
        /// </summary>
        public DRAVOLIAEntryData()
        {
            ProductName = null;
            ProductVariant = null;
            ProductDisplayName = null;
            LicenseQuantity = 0;
            DowngradeRight = null;
            Languages = null;
            NetworkSize = null;
            NetworksizeName = null;
            MaintenanceAgreement = null;
            NumberInstances = null;
            SupportInfoKey = null;
            SuiteLiNo = null;
            FileBinding = null;
            FileBindingLiNo = null;
            ModuleGroup = null;
            CertifiedTimePeriod = null;
            LicenseKind = LicenseKindEnum.Standard;
            CustomerOwnedLicenseInfo = null;
            FutureData = new List<string>();
            ActivationKeys = new List<string>();
            TicketId = null;
            LiNo = null;
            PackageLiNo = null;
            VISUM_LicenseGroups = null;
            VISUM_SPLLName = null;
            VISSIM_EMILevel = null;
            VISSIM_RBCLevel = null;
            VISSIM_Pedestrians = null;
            Modules = new Dictionary<uint, DRAVOLIAEntryModule>();
            VISUM_ProductVariantSuite = null;
            VISSIM_ProductVariantSuite = null;
            VISWALK_ProductVariantSuite = null;
            VISTRO_ProductVariantSuite = null;
            VISUM_ProductDisplayNameSuite = null;
            VISSIM_ProductDisplayNameSuite = null;
            VISWALK_ProductDisplayNameSuite = null;
            VISTRO_ProductDisplayNameSuite = null;
            VISUM_LanguagesSuite = null;
            VISSIM_LanguagesSuite = null;
            VISWALK_LanguagesSuite = null;
            VISTRO_LanguagesSuite = null;
            VISUM_NetworkSizeSuite = null;
            VISSIM_NetworkSizeSuite = null;
            VISWALK_NetworkSizeSuite = null;
            VISTRO_NetworkSizeSuite = null;
            VISUM_NetworksizeNameSuite = null;
            VISSIM_NetworksizeNameSuite = null;
            VISWALK_NetworksizeNameSuite = null;
            VISTRO_NetworksizeNameSuite = null;
            VISUM_NumberOfInstancesSuite = null;
            VISSIM_NumberOfInstancesSuite = null;
            VISWALK_NumberOfInstancesSuite = null;
            VISTRO_NumberOfInstancesSuite = null;
            VISUM_SupportInfoSuite = null;
            VISSIM_SupportInfoSuite = null;
            VISWALK_SupportInfoSuite = null;
            VISTRO_SupportInfoSuite = null;
        }
    }

    public class DRAVOLIAEntryModule
    {
        public uint ProductItemId { get; set; }
        public DRAVOLIATime ExpirationDate { get; set; }

        public DRAVOLIATime MaintenancePeriodStart { get; set; }

        public DRAVOLIATime MaintenancePeriodEnd { get; set; }

        /// <summary>
        /// All three dates start as default DRAVOLIATime objects (zero seconds, base date) rather
        /// than null, so they can be read without a null check. ProductItemId starts at 0.
        /// </summary>
        public DRAVOLIAEntryModule()
        {
            ProductItemId = 0;
            ExpirationDate = new DRAVOLIATime();
            MaintenancePeriodStart= new DRAVOLIATime();
            MaintenancePeriodEnd = new DRAVOLIATime();
    }
    }

    /// <summary>
    /// Snapshot of one product license with its server, container box and modules. The constructor
    /// fills every field.
    /// </summary>
    public class DRAVOLIALicensePath
    {
        public string Server;
        public DRAVOLIABox Box;
        public DRAVOLIAProduct Product;
        public List<DRAVOLIAModule> Modules;

        /// <summary>
        /// Copies the source's product data field by field. Several numeric fields come from the
        /// source's AsUInt properties. CustomerOwnedLicenseInfo is taken from LicenseName,
        /// LicenseIsVirgin from LicenseIsUnprepared and LicenseQuantity from TotalCount.
        /// FileBindingLiNo is set to 0 instead of being read.
        /// </summary>
        public DRAVOLIALicensePath(ProductLicense prodLic)
        {
            var prod = prodLic.Product;
            Server = prod.Server;
            Box = new DRAVOLIABox
            {
                SerialNumber = prod.BoxSerial,
                BoxMask = prod.BoxMask,
                FirmUpdateCounter = prod.FirmUpdateCounter,
            };

            Product = new DRAVOLIAProduct
            {
                Code = prod.ProductCode,
                ProductName = prod.ProductName,
                FeatureMap = prod.FeatureMap,
                ProductItemRef = prod.ProductItemRef,
                MaintenancePeriodStart = prod.MaintenancePeriodStart,
                MaintenancePeriodEnd = prod.MaintenancePeriodEnd,
                UsagePeriodStartTime = prod.UsagePeriodStartTime,
                UsagePeriodLifeTime = prod.UsagePeriodLifeTime,
                UnitCounter = prod.UnitCounter,
                ExpirationTime = prod.Expiration,
                ActivationTime = prod.Activation,
                LicenseQuantity = prod.TotalCount,
                FutureData = prod.FutureData,
                ActivationKeys = prod.ActivationKeys,
                AdministrationPassword = prod.AdministrationPassword,
                LicenseIsVirgin = prod.LicenseIsUnprepared,
                UserDataUpdateCounter = prod.UserDataUpdateCounter,
                UseActivationKeys = prod.UseActivationKeys,
                ActAsBorrowServerOnly = prod.ActAsBorrowServerOnly,
                CustomerOwnedLicenseInfo = prod.LicenseName,
                LicenseTypeName = prod.LicenseTypeName,
                ProductVariant = prod.ProductVariant,
                ProductDisplayName = prod.ProductDisplayName,
                DowngradeRight = prod.DowngradeRight,
                Languages = prod.Languages,
                NetworkSize = prod.NetworkSize,
                NetworksizeName = prod.NetworksizeName,
                MaintenanceAgreement = prod.MaintenanceAgreement,
                NumberOfInstances = prod.NumberOfInstancesAsUInt,
                SupportInfo = prod.SuppInfoAsUInt,
                SuiteLiNo = prod.SuiteLiNoAsUInt,
                SuiteLicProductItemRef = prod.SuiteLicProductItemRef,
                FileBinding = prod.FileBinding,
                FileBindingLiNo = 0,
                CertifiedTimePeriod = prod.CertifiedTimePeriodAsUInt,
                LicenseKind = prod.LicenseKind,
                VISSIM_Pedestrians = prod.VISSIM_Pedestrians_AsUInt,
                VISUM_LicenseGroups = prod.VISUM_LicenseGroups,
                FirmCode = prod.FirmCode,
                TicketID = prod.TicketId,
                LiNo = prod.LiNo,
                PackageLiNo = prod.PackageLiNo
            };

            // Adds one DRAVOLIAModule per source module, in the source's order. A module's
            // ProductName comes from its LicenseName and its LicenseTypeName from the parent
            // product. The usage-period fields are not set, so they keep null and zero.
            Modules = new List<DRAVOLIAModule>();
            foreach (var module in prodLic.Modules)
            {
                Modules.Add(new DRAVOLIAModule
                {
                    Code = module.ProductCode,
                    ProductName = module.LicenseName,
                    LicenseTypeName = prodLic.Product.LicenseTypeName,
                    FeatureMap = module.FeatureMap,
                    ProductItemRef = module.ProductItemRef,
                    MaintenancePeriodStart = module.MaintenancePeriodStart,
                    MaintenancePeriodEnd = module.MaintenancePeriodEnd,
                    UnitCounter = module.UnitCounter,
                    ExpirationTime = module.Expiration,
                    ActivationTime = module.Activation,
                    LicenseQuantity = module.TotalCount,
                    FutureData = module.FutureData,
                    ActivationKeys = module.ActivationKeys,
                    LicenseIsVirgin = module.LicenseIsUnprepared,
                    AdministrationPassword = module.AdministrationPassword,
                    UseActivationKeys = module.UseActivationKeys,
                    UserDataUpdateCounter = module.UserDataUpdateCounter,
                    ActAsBorrowServerOnly = module.ActAsBorrowServerOnly,
                    ModuleGroup = module.ModuleGroup,
                    VISUM_SPLLName = module.VISUM_SPLLName,
                    VISSIM_EmiLevel = module.VISSIM_EmiLevel_AsUInt,
                    VISSIM_RBCLevel = module.VISSIM_RBCLevel_AsUInt
                });
            }
        }

        /// <summary>
        /// Builds multi-line text: a product line, two indented detail lines, then one tab-indented
        /// line per module. Modules are joined with the same CRLF, spaces and tab, so each starts
        /// on its own line. With no modules the text ends with an empty indented line.
        /// </summary>
        public override string ToString()
        {
            var modulesAsString = string.Join("\r\n  \t", Modules);
            return
                $"{Server} ({Box.SerialNumber}): Product '{Product.ProductName}' (LiNo {Product.LiNo}, PLiNo {Product.PackageLiNo}, {Product.Code} V{Product.ProductVariant} {Product.LicenseKind})\r\n  FM={Product.FeatureMap} Ref={Product.ProductItemRef} Inst={Product.NumberOfInstances} FUC={Box.FirmUpdateCounter}\r\n  LG={Product.VISUM_LicenseGroups} Ped={Product.VISSIM_Pedestrians}\r\n  \t{modulesAsString}";
        }

        /// <summary>
        /// Returns true only when the list holds a container whose Mask and Serial both equal this
        /// license's box. A null or empty list gives false, and a matching serial under a different
        /// mask does not count.
        /// </summary>
        public bool IsBlacklisted(List<CmContainer> blacklistedContainer)
        { 
            if (blacklistedContainer != null)
            {
                if (blacklistedContainer.Find((s) => { return s.Mask == Box.BoxMask && s.Serial == Box.SerialNumber; }) != null)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Borrow and transfer values. The constructor sets the type to standard and the counters to
    /// zero, and the runtime version fields keep their default of zero.
    /// </summary>
    public class DRAVOLIALicenseTransferData
    {
        public CmLicenseBorrowType LicenseType { get; set; }
        public uint TransferBorrowExpirationSeconds { get; set; }
        public uint MaxBorrowSeconds { get; set; }
        public uint BorrowedLicenses { get; set; }
        public int CMRuntimeVersionMajor { get; set; }
        public int CMRuntimeVersionMinor { get; set; }

        public DRAVOLIALicenseTransferData()
        {
            LicenseType = CmLicenseBorrowType.StandardLicense;
            MaxBorrowSeconds = 0;
            BorrowedLicenses = 0;
            TransferBorrowExpirationSeconds = 0;
        }
    }

    /// <summary>
    /// Module entry of a license path, filled by DRAVOLIALicensePath. That constructor does not set
    /// VISUM_LicenseGroup, so it stays null.
    /// </summary>
    public class DRAVOLIAModule : DRAVOLIAProductItem
    {
        public string ModuleGroup;
        public string VISUM_LicenseGroup;
        public string VISUM_SPLLName;
        public uint VISSIM_EmiLevel;
        public uint VISSIM_RBCLevel;

        /// <summary>
        /// Single-line text used by DRAVOLIALicensePath.ToString for each module. A null string
        /// field prints as empty.
        /// </summary>
        public override string ToString()
        {
            return $"Module '{ProductName}' ({Code}):" +
                $"  LQ={LicenseQuantity}" +
                $"  MG={ModuleGroup} LG={VISUM_LicenseGroup} SPLL={VISUM_SPLLName} EL={VISSIM_EmiLevel} RL={VISSIM_RBCLevel} Exp={ExpirationTime}";
        }
    }

    /// <summary>
    /// Product entry of a license path. NumberOfInstances, SupportInfo, SuiteLiNo and
    /// CertifiedTimePeriod hold the uint forms copied by DRAVOLIALicensePath.
    /// </summary>
    public class DRAVOLIAProduct : DRAVOLIAProductItem
    {
        public string CustomerOwnedLicenseInfo;
        public string ProductVariant;
        public string ProductDisplayName;
        public string DowngradeRight;
        public string Languages;
        public string NetworkSize;
        public string NetworksizeName;
        public string MaintenanceAgreement;
        public uint NumberOfInstances;
        public uint SupportInfo;
        public uint SuiteLiNo;
        public uint SuiteLicProductItemRef;

        public string FileBinding;
        public uint FileBindingLiNo;
        public uint CertifiedTimePeriod;
        public LicenseKindEnum LicenseKind;

        public uint VISSIM_Pedestrians;
        public string VISUM_LicenseGroups;
        public string TicketID;
        public string LiNo;
        public string PackageLiNo;
    }

    /// <summary>
    /// Fields shared by products and modules. These are plain public fields with no defaults, so
    /// reference fields stay null until code such as DRAVOLIALicensePath sets them.
    /// </summary>
    public class DRAVOLIAProductItem
    {
        public uint Code;
        public string ProductName;
        public string LicenseTypeName;
        public uint FeatureMap;
        public uint ProductItemRef;
        public DRAVOLIATime MaintenancePeriodStart;
        public DRAVOLIATime MaintenancePeriodEnd;
        public DRAVOLIATime UsagePeriodStartTime;
        public uint UsagePeriodLifeTime;
        public uint UnitCounter;
        public DRAVOLIATime ExpirationTime;
        public DRAVOLIATime ActivationTime;
        public uint LicenseQuantity;
        public List<string> FutureData;
        public List<string> ActivationKeys;
        public string AdministrationPassword;
        public bool LicenseIsVirgin;
        public bool UseActivationKeys;
        public bool ActAsBorrowServerOnly;
        public ushort UserDataUpdateCounter;

        public uint FirmCode;
    }

    /// <summary>
    /// Keeps one instant in two forms: seconds counted from the base date DateTime(2000, 1, 1), and
    /// a DateTime. Each constructor sets both, and the default, CmTime and ulong constructors map a
    /// zero count to the base date itself.
    /// </summary>
    public class DRAVOLIATime
    {
        public ulong SecondsSince01_01_2000;
        public System.DateTime DateAndTime;

        public DRAVOLIATime()
        {
            SecondsSince01_01_2000 = 0;
            DateAndTime = new System.DateTime(2000, 1, 1);
        }

        /// <summary>
        /// Keeps the CmTime's seconds unchanged but builds DateAndTime from its calendar fields and
        /// applies ToLocalTime, which treats the new unspecified DateTime as UTC. Unlike the ulong
        /// constructor, DateAndTime here is in local time. A zero count skips the calendar fields
        /// and gives the base date.
        /// </summary>
        public DRAVOLIATime(CmTime cmTime)
        {
            SecondsSince01_01_2000 = cmTime.SecondsSince01_01_2000;
            DateAndTime = SecondsSince01_01_2000 > 0
                ? new System.DateTime((int) cmTime.Year, (int) cmTime.Month, (int) cmTime.Day, (int) cmTime.Hours, (int) cmTime.Minutes, (int) cmTime.Seconds).ToLocalTime()
                : new System.DateTime(2000, 1, 1);
        }

        /// <summary>
        /// Adds the seconds to the base date without a time-zone change, so 86400 gives midnight
        /// one day after the base date. Counts beyond the range of TimeSpan or DateTime make the
        /// constructor throw.
        /// </summary>
        public DRAVOLIATime(ulong secondsSince01_01_2000)
        {
            SecondsSince01_01_2000 = secondsSince01_01_2000;
            DateAndTime = new System.DateTime(2000, 1, 1) + System.TimeSpan.FromSeconds(SecondsSince01_01_2000);
        }

        /// <summary>
        /// Parses an eight-digit year-month-day string with the invariant culture, giving midnight
        /// of that day. The seconds are then whole days since the base date times 86400.
        /// </summary>
        public DRAVOLIATime(string dateStr)
        {
            string[] formats = { "yyyyMMdd" };
            System.DateTime.TryParseExact(dateStr, formats, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateAndTime);
            var span = (DateAndTime - new System.DateTime(2000, 1, 1));
            SecondsSince01_01_2000 = (ulong)span.TotalSeconds;
        }

        /// <summary>
        /// Takes the DateTime as given, ignoring its Kind, and derives the seconds from its
        /// difference to the base date. The cast to ulong drops fractional seconds.
        /// </summary>
        public DRAVOLIATime(System.DateTime dtTime)
        {
            DateAndTime = dtTime;
            var span = (DateAndTime - new System.DateTime(2000, 1, 1));
            SecondsSince01_01_2000 = (ulong)span.TotalSeconds;
        }

        /// <summary>
        /// Formats with the current culture, so the text differs between machines. ToStringShort
        /// instead uses a fixed day.month.year pattern with dots.
        /// </summary>
        public override string ToString()
        {
            return DateAndTime.ToString(System.Globalization.CultureInfo.CurrentCulture);
        }

        public string ToStringShort()
        {
            return DateAndTime.ToString("dd.MM.yyyy");
        }
    }
}
