/*
 * Builds an in-memory description of one CodeMeter license entry. The constructor first copies the
 * plain fields of a CmBoxEntry2 (codes, counters, quantity, time points) and sets defaults. It
 * then calls CollectExtendedProtectedData, which asks a CmManager for the extended entry data and
 * overwrites most string, list and flag properties from it. Which product variant is chosen, and
 * which suite-specific values replace the general ones, depends on the shared static
 * LicenseSelector.ProductIntName, so the same entry can yield different values depending on the
 * product selected at construction time. Derived properties classify the entry as a base or module
 * item from ProductCode alone.
 */
using System.Collections.Generic;
using System.Linq;
using CodeMeter;
namespace LicenseManager
{
    /// <summary>
    /// Class to hold CodeMeter product information
    /// </summary>
    public class CmProduct
    {
        /// <summary>
        /// Null unless a space-separated variant token matches the class of the selected product,
        /// or a non-empty suite variant for that product overrides it; see
        /// CollectExtendedProtectedData.
        /// </summary>
        public string ProductVariant { get; private set; }
        public string ProductDisplayName { get; private set; }
        public string DowngradeRight { get; private set; }
        public string Languages { get; private set; }
        public string NetworkSize { get; private set; }
        public string NetworksizeName { get; private set; }
        public string MaintenanceAgreement { get; private set; }
        public string NumberInstances { get; private set; }
        public string SupportInfoKey { get; private set; }
        /// <summary>
        /// The only property here with a public setter. For suite entries it starts as the
        /// FeatureMap text, and the extended data replaces it only when that data holds a non-null
        /// value.
        /// </summary>
        public string SuiteLiNo { get; set; }
        public string FileBinding { get; private set; }
        public string FileBindingLiNo { get; private set; }
        public string ModuleGroup { get; private set; }
        public string CertifiedTimePeriod { get; private set; }
        /// <summary>
        /// Taken as-is from the extended entry data; the constructor sets no default for it, so it
        /// keeps the enum's default value only until CollectExtendedProtectedData runs.
        /// </summary>
        public LicenseKindEnum LicenseKind { get; private set; }
        public string LicenseStructureVersion { get; private set; }
        public string TicketId { get; private set; }
        public string LiNo { get; private set; }
        public string PackageLiNo { get; private set; }
        public string VISUM_SPLLName { get; private set; }
        public string VISSIM_EMILevel { get; private set; }
        public string VISSIM_RBCLevel { get; private set; }
        public string VISSIM_Pedestrians { get; private set; }
        public string VISUM_LicenseGroups { get; private set; }
        public string CustomerOwnedLicenseInfo { get; private set; }
        public DRAVOLIALicenseTransferData LicenseTransferData { get; private set; }
        public string ProductName { get; private set; }
        /// <summary>
        /// This and the other get-only properties are assigned only in the constructor from the box
        /// entry, so CollectExtendedProtectedData never changes them.
        /// </summary>
        public uint FeatureMap { get; }
        public DRAVOLIATime Activation { get; }
        public DRAVOLIATime Expiration { get; }
        public DRAVOLIATime MaintenancePeriodStart { get; }
        public DRAVOLIATime MaintenancePeriodEnd { get; }
        public DRAVOLIATime UsagePeriodStartTime { get; }
        public uint UsagePeriodLifeTime { get; }
        /// <summary>
        /// Both lists start empty in the constructor but are then replaced by whatever lists the
        /// extended data holds.
        /// </summary>
        public List<string> FutureData { get; private set; }
        public List<string> ActivationKeys { get; private set; }
        public string AdministrationPassword { get; private set; }
        /// <summary>
        /// Defaults to true in the constructor, then is set from the LicenseIsUnprepared bit of the
        /// extended data's user data status.
        /// </summary>
        public bool LicenseIsVirgin { get; private set; }
        /// <summary>
        /// Read from the UseActivation bit of the same status value as LicenseIsVirgin.
        /// </summary>
        public bool UseActivationKeys { get; private set; }
        public bool ActAsBorrowServerOnly { get; private set; }
        public ushort UserDataUpdateCounter { get; private set; }
        public uint ProductCode { get; }
        public uint ProductItemRef { get; }
        /// <summary>
        /// Copied from the box entry, but forced to 0 when LicenseQuantityFlags equals exactly
        /// 0x400.
        /// </summary>
        public uint LicenseQuantity { get; }
        public uint UnitCounter { get; }
        public uint FirmUpdateCounter { get; }
        public uint FirmCode { get; }
        /// <summary>
        /// A new list built from the values of the extended data's module dictionary, in that
        /// dictionary's enumeration order.
        /// </summary>
        public List<DRAVOLIAEntryModule> Modules { get; private set; }
        /// <summary>
        /// Suite license number as unsigned integer type
        /// </summary>
        public uint SuiteLiNoAsUInt
        {
            // Converted on every read, so it follows any later change made to SuiteLiNo through
            // its public setter.
            get { return Misc.ConvertToUInt(SuiteLiNo); }
        }
        /// <summary>
        /// Convenience property to determine the license entry type of a 
        /// vision product
        /// </summary>
        public CmProductType LicenseEntryType
        {
            get
            {
                // A product code that is a whole multiple of 10000 marks a base item. For example,
                // 120000 % 10000 = 0 gives BaseItem, while 120005 leaves 5 and gives ModuleItem.
                if (ProductCode % 10000 == 0)
                {
                    return CmProductType.BaseItem;
                }
                else
                {
                    return CmProductType.ModuleItem;
                }
            }
        }
        /// <summary>
        /// Convenience property to detect a visiondummy 
        /// entry this is a module item but only has wrong 
        /// parent information
        /// </summary>
        public bool IsVisionProductItemTyp
        {
            get
            {
                // LicenseEntryType only yields BaseItem or ModuleItem, so this is true exactly
                // when IsModuleItemTyp is, that is, when ProductCode is not a multiple of 10000.
                return LicenseEntryType == CmProductType.VisionDummy || LicenseEntryType == CmProductType.ModuleItem;
            }
        }
        /// <summary>
        /// Convenience property to detect a base product entry
        /// </summary>
        public bool IsBaseItemTyp
        {
            get
            {
                return LicenseEntryType == CmProductType.BaseItem;
            }
        }
        /// <summary>
        /// Convenience property to detect a module product entry
        /// </summary>
        public bool IsModuleItemTyp
        {
            get
            {
                return LicenseEntryType == CmProductType.ModuleItem;
            }
        }
        /// <summary>
        /// Collect rights data in np121156.dll of entry
        /// </summary>
        private void CollectExtendedProtectedData(CmBoxEntry2 boxEntry, CmBoxInfo boxInfo, CmManager cmMgr)
        {
            //  Collect the extended protected product data from CodeMeter
            var entryData = cmMgr.GetDRAVOLIAEntryData(boxEntry, boxInfo);
            // Every property assigned in this method overwrites what the constructor set. Box
            // entry fields it does not touch keep the constructor's values.
            LicenseTransferData = entryData.LicenseTransferData;
            // Branding of product
            // But we might have different product variants e.g. Suite-license on Vision this would overlay base productname
            // So this can only be used if LicenseSelector.ProdcutIntName is a base product NOT Suite or Viewer
            ProductName = entryData.ProductName;
            //  Read product variant from rights content if the rights contain product variant
            //  information; i.e. use a product variant which fits to the product (Visum) we
            // are currently interested in. 
            if (entryData.ProductVariant != null)
            {
                // Tokens are checked in order and the first one whose class fits the selected
                // product wins. If none fits, ProductVariant stays null unless a suite override
                // below sets it. An empty token from doubled spaces, or any non-numeric token,
                // makes int.Parse throw, and that exception leaves the constructor.
                var variants = new List<string>(entryData.ProductVariant.Split(' '));
                foreach (string v in variants)
                {
                    // Integer division drops the last two digits. For tokens "150 230" the classes
                    // are 1 and 2, so a product selecting class 2 skips 150 and takes 230. A token
                    // like "1234" gives class 12, which matches none of the branches.
                    int productClass = int.Parse(v) / 100; // first two digits coding the product class, like 1 for Visum, 2 for  Vissim/Viewer/.....
                    // Class 1 serves one selectable product, class 2 serves five, and classes 3
                    // and 4 serve one each; the break keeps the first matching token.
                    if (LicenseSelector.ProductIntName == StaticProductInformation.Visum.ProductIntName && productClass == 1)
                    {
                        ProductVariant = v;
                        break;
                    }
                    else if (LicenseSelector.ProductIntName == StaticProductInformation.Vissim.ProductIntName && productClass == 2)
                    {
                        ProductVariant = v;
                        break;
                    }
                    else if (LicenseSelector.ProductIntName == StaticProductInformation.Viewer.ProductIntName && productClass == 2)
                    {
                        ProductVariant = v;
                        break;
                    }
                    else if (LicenseSelector.ProductIntName == StaticProductInformation.Previewer.ProductIntName && productClass == 2)
                    {
                        ProductVariant = v;
                        break;
                    }
                    else if (LicenseSelector.ProductIntName == StaticProductInformation.PreviewerForVisum.ProductIntName && productClass == 2)
                    {
                        ProductVariant = v;
                        break;
                    }
                    else if (LicenseSelector.ProductIntName == StaticProductInformation.PreviewerForVistro.ProductIntName && productClass == 2)
                    {
                        ProductVariant = v;
                        break;
                    }
                    else if (LicenseSelector.ProductIntName == StaticProductInformation.Viswalk.ProductIntName && productClass == 3)
                    {
                        ProductVariant = v;
                        break;
                    }
                    else if (LicenseSelector.ProductIntName == StaticProductInformation.Vistro.ProductIntName && productClass == 4)
                    {
                        ProductVariant = v;
                        break;
                    }

                }
            }
            // These plain copies run after the variant search and before the suite overrides. That
            // order lets the blocks below replace Languages, NetworkSize, NumberInstances,
            // SupportInfoKey, NetworksizeName and ProductDisplayName.
            DowngradeRight = entryData.DowngradeRight;
            TicketId = entryData.TicketId;
            Languages = entryData.Languages;
            NetworkSize = entryData.NetworkSize;
            MaintenanceAgreement = entryData.MaintenanceAgreement;
            NumberInstances = entryData.NumberInstances;
            SupportInfoKey = entryData.SupportInfoKey;
            // A null value keeps the FeatureMap-based suite number set in the constructor.
            if (entryData.SuiteLiNo != null)
            {
                SuiteLiNo = entryData.SuiteLiNo;
            }
            FileBinding = entryData.FileBinding;
            FileBindingLiNo = entryData.FileBindingLiNo;
            ModuleGroup = entryData.ModuleGroup;
            CertifiedTimePeriod = entryData.CertifiedTimePeriod;
            LicenseKind = entryData.LicenseKind;
            LicenseStructureVersion = entryData.LicenseStructureVersion;
            NetworksizeName = entryData.NetworksizeName;
            ProductDisplayName = entryData.ProductDisplayName;
            CustomerOwnedLicenseInfo = entryData.CustomerOwnedLicenseInfo;
            FutureData = entryData.FutureData;
            ActivationKeys = entryData.ActivationKeys;
            LiNo = entryData.LiNo;
            PackageLiNo = entryData.PackageLiNo;
            // The three flags are bits of one status value, decoded by
            // CmManager.GetValueFromStatus. They replace the defaults set in the constructor.
            LicenseIsVirgin = CmManager.GetValueFromStatus(entryData.UserDataStatus, UserDataStatusKindEnum.LicenseIsUnprepared);
            UseActivationKeys = CmManager.GetValueFromStatus(entryData.UserDataStatus, UserDataStatusKindEnum.UseActivation);
            ActAsBorrowServerOnly = CmManager.GetValueFromStatus(entryData.UserDataStatus, UserDataStatusKindEnum.ActAsBorrowServerOnly);
            UserDataUpdateCounter = entryData.UserDataUpdateCounter;
            AdministrationPassword = entryData.AdministrationPassword;
            Modules = entryData.Modules.Values.ToList();
            VISUM_LicenseGroups = entryData.VISUM_LicenseGroups;
            VISUM_SPLLName = entryData.VISUM_SPLLName;
            VISSIM_EMILevel = entryData.VISSIM_EMILevel;
            VISSIM_RBCLevel = entryData.VISSIM_RBCLevel;
            VISSIM_Pedestrians = entryData.VISSIM_Pedestrians;
            // Take properties from visionsuite-product if they are available and we are reading a visionproduct entry here

            if (LicenseSelector.ProductIntName == StaticProductInformation.Visum.ProductIntName)
            {

                // For this selected product, each non-empty suite value replaces the value copied
                // above. A null or empty suite value leaves it unchanged, so missing suite fields
                // fall back to the entry's own data.
                if (!string.IsNullOrEmpty(entryData.VISUM_ProductVariantSuite)) ProductVariant = entryData.VISUM_ProductVariantSuite;
                if (!string.IsNullOrEmpty(entryData.VISUM_LanguagesSuite)) Languages = entryData.VISUM_LanguagesSuite;
                if (!string.IsNullOrEmpty(entryData.VISUM_NetworkSizeSuite)) NetworkSize = entryData.VISUM_NetworkSizeSuite;
                if (!string.IsNullOrEmpty(entryData.VISUM_NumberOfInstancesSuite)) NumberInstances = entryData.VISUM_NumberOfInstancesSuite;
                if (!string.IsNullOrEmpty(entryData.VISUM_SupportInfoSuite)) SupportInfoKey = entryData.VISUM_SupportInfoSuite;
                if (!string.IsNullOrEmpty(entryData.VISUM_NetworksizeNameSuite)) NetworksizeName = entryData.VISUM_NetworksizeNameSuite;
                if (!string.IsNullOrEmpty(entryData.VISUM_ProductDisplayNameSuite))
                    ProductDisplayName = entryData.VISUM_ProductDisplayNameSuite; // sales calalog name
            }
                
            // Same override pattern, tested against a different StaticProductInformation entry.
            if (LicenseSelector.ProductIntName == StaticProductInformation.Vissim.ProductIntName)
            {
                
                if (!string.IsNullOrEmpty(entryData.VISSIM_ProductVariantSuite)) ProductVariant = entryData.VISSIM_ProductVariantSuite;
                if (!string.IsNullOrEmpty(entryData.VISSIM_LanguagesSuite)) Languages = entryData.VISSIM_LanguagesSuite;
                if (!string.IsNullOrEmpty(entryData.VISSIM_NetworkSizeSuite)) NetworkSize = entryData.VISSIM_NetworkSizeSuite;
                if (!string.IsNullOrEmpty(entryData.VISSIM_NumberOfInstancesSuite)) NumberInstances = entryData.VISSIM_NumberOfInstancesSuite;
                if (!string.IsNullOrEmpty(entryData.VISSIM_SupportInfoSuite)) SupportInfoKey = entryData.VISSIM_SupportInfoSuite;
                if (!string.IsNullOrEmpty(entryData.VISSIM_NetworksizeNameSuite)) NetworksizeName = entryData.VISSIM_NetworksizeNameSuite;
                if (!string.IsNullOrEmpty(entryData.VISSIM_ProductDisplayNameSuite))
                    ProductDisplayName = entryData.VISSIM_ProductDisplayNameSuite; // sales calalog name
            }

            if (LicenseSelector.ProductIntName == StaticProductInformation.Viswalk.ProductIntName)
            {

                if (!string.IsNullOrEmpty(entryData.VISWALK_ProductVariantSuite)) ProductVariant = entryData.VISWALK_ProductVariantSuite;
                if (!string.IsNullOrEmpty(entryData.VISWALK_LanguagesSuite)) Languages = entryData.VISWALK_LanguagesSuite;
                if (!string.IsNullOrEmpty(entryData.VISWALK_NetworkSizeSuite)) NetworkSize = entryData.VISWALK_NetworkSizeSuite;
                if (!string.IsNullOrEmpty(entryData.VISWALK_NumberOfInstancesSuite)) NumberInstances = entryData.VISWALK_NumberOfInstancesSuite;
                if (!string.IsNullOrEmpty(entryData.VISWALK_SupportInfoSuite)) SupportInfoKey = entryData.VISWALK_SupportInfoSuite;
                if (!string.IsNullOrEmpty(entryData.VISWALK_NetworksizeNameSuite)) NetworksizeName = entryData.VISWALK_NetworksizeNameSuite;
                if (!string.IsNullOrEmpty(entryData.VISWALK_ProductDisplayNameSuite))
                    ProductDisplayName = entryData.VISWALK_ProductDisplayNameSuite; // sales calalog name
            }

            // Selected products without a block here, such as the viewer-type ones, keep the
            // values copied above.
            if (LicenseSelector.ProductIntName == StaticProductInformation.Vistro.ProductIntName)
            {

                if (!string.IsNullOrEmpty(entryData.VISTRO_ProductVariantSuite)) ProductVariant = entryData.VISTRO_ProductVariantSuite;
                if (!string.IsNullOrEmpty(entryData.VISTRO_LanguagesSuite)) Languages = entryData.VISTRO_LanguagesSuite;
                if (!string.IsNullOrEmpty(entryData.VISTRO_NetworkSizeSuite)) NetworkSize = entryData.VISTRO_NetworkSizeSuite;
                if (!string.IsNullOrEmpty(entryData.VISTRO_NumberOfInstancesSuite)) NumberInstances = entryData.VISTRO_NumberOfInstancesSuite;
                if (!string.IsNullOrEmpty(entryData.VISTRO_SupportInfoSuite)) SupportInfoKey = entryData.VISTRO_SupportInfoSuite;
                if (!string.IsNullOrEmpty(entryData.VISTRO_NetworksizeNameSuite)) NetworksizeName = entryData.VISTRO_NetworksizeNameSuite;
                if (!string.IsNullOrEmpty(entryData.VISTRO_ProductDisplayNameSuite))
                    ProductDisplayName = entryData.VISTRO_ProductDisplayNameSuite; // sales calalog name
            }
        }

        /// <summary>
        /// Contruct CmProduct using CodeMeter constructs
        /// </summary>
        /// <param name="boxEntry"></param>
        /// <param name="boxInfo"></param>
        /// <param name="cmMgr"></param>
        public CmProduct(CmBoxEntry2 boxEntry, CmBoxInfo boxInfo, CmManager cmMgr)
        {
            // Box entry fields are copied first. The list, password and flag defaults that follow
            // are replaced by CollectExtendedProtectedData at the end of the constructor.
            FirmCode = boxEntry.FirmCode;
            FirmUpdateCounter = boxEntry.FirmUpdateCounter;
            FutureData = new List<string>();
            ActivationKeys = new List<string>();
            AdministrationPassword = "";
            LicenseIsVirgin = true;
            UseActivationKeys = false;
            UserDataUpdateCounter = 0;
            ActAsBorrowServerOnly = false;
            ProductCode = boxEntry.ProductCode;
            ProductItemRef = boxEntry.ProductItemRef;
            FeatureMap = boxEntry.FeatureMap;

            // SuiteLiNo is still null in a new object, so this only tests whether the entry is the
            // suite product. For example, FeatureMap 305 makes SuiteLiNo "305".
            if (SuiteLiNo == null && boxEntry.ProductCode == StaticProductInformation.Suite.ProductCode)
            {
                SuiteLiNo = FeatureMap.ToString();
            }

            UnitCounter = boxEntry.UnitCounter;
            Activation = new DRAVOLIATime(boxEntry.ActivationTime);
            Expiration = new DRAVOLIATime(boxEntry.ExpirationTime);
            MaintenancePeriodStart = new DRAVOLIATime(boxEntry.MaintenancePeriodStart);
            MaintenancePeriodEnd = new DRAVOLIATime(boxEntry.MaintenancePeriodEnd);
            UsagePeriodStartTime = new DRAVOLIATime(boxEntry.UsagePeriodStartTime);
            UsagePeriodLifeTime = boxEntry.UsagePeriodLifeTime;
            LicenseQuantity = boxEntry.LicenseQuantity;
            // For unused licenses CM returns 0xFFFF... Thus we will set it to 0 per default (early activation demand)
            if ((int)boxEntry.LicenseQuantityFlags == (int)0x400)
            {
                // The test is an equality with 0x400, not a bit test, so any other flag bit set
                // alongside it leaves the copied quantity in place.
                LicenseQuantity = 0;
            }

            // ask cm manager for extended data as these are directly coming from codemeter-api
            // no cm manager given here then we have to create one
            // the old way of importing np php np121157.dll in this file at top is no longer possible
            // due to c++ dll is not high level
            if (cmMgr == null)
            {
                // A null manager is allowed; a new CmManager is then created just for this
                // product's extended data query.
                cmMgr = new CmManager();
            }
            // Runs last so it can overwrite the defaults above. Its results depend on
            // LicenseSelector.ProductIntName being set to the product of interest before the
            // constructor is called.
            CollectExtendedProtectedData(boxEntry, boxInfo, cmMgr);
        }

    }
}
