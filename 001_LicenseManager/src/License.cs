/*
 * Holds one licence row for a licence table. A product row is built from a CmProduct of BaseItem
 * type, and a module row is built from a CmProduct or a DRAVOLIAEntryModule and linked to its
 * product through BaseProduct. Module constructors raise the product's ModuleCount and switch its
 * marker glyph, which ToggleShowHideModules later flips between plus and minus. Most other members
 * turn raw fields into text for grid columns and tooltips: product text, licence type, server,
 * expiry, and the versions covered by maintenance. Instances can be written to XML with
 * XmlSerializer, and rows are compared by box data, product code and feature map.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using SharedResources.Properties;

namespace LicenseManager
{
	public class License
	{
		// Zeichen + für ausgeblendete Nodes
		[XmlIgnore]
		private static readonly string StrShow = Convert.ToChar(0x2795).ToString();

		// Zeichen - für eingeblendete Nodes
		[XmlIgnore]
		private static readonly string StrHide = Convert.ToChar(0x2796).ToString();

		// Zeichen • für Nodes ohne childs
		[XmlIgnore]
		private static readonly string StrNoChilds = Convert.ToChar(0x2022).ToString();

		// Leere String für Childs
		[XmlIgnore]
		private static readonly string StrIsChild = string.Empty;

		/// <summary>
		/// Maps product names to their filter. The viewer and previewer names all share the Vissim
		/// filter, so a lookup by any of them gives the same ProductFilter.
		/// </summary>
		[XmlIgnore]
		public static readonly Dictionary<string, ProductFilter> DRAVOLIAProductFilters =
			new Dictionary<string, ProductFilter>
			{
				{"VISUM", StaticProductInformation.Visum},
				{"VISSIM", StaticProductInformation.Vissim},
				{"VISWALK", StaticProductInformation.Viswalk},
				{"VISTRO", StaticProductInformation.Vistro},
				{"VIEWER", StaticProductInformation.Vissim},
				{"PREVIEWER", StaticProductInformation.Vissim},
				{"PREVIEWERFORVISUM", StaticProductInformation.Vissim},
				{"PREVIEWERFORVISTRO", StaticProductInformation.Vissim},
				{"SAW", StaticProductInformation.SAW}
			};

		/// <summary>
		/// Backing field for LicenseName. BoundLicenseName falls back to it when no user-defined
		/// name is set.
		/// </summary>
		private	string	licenseName;

		/// <summary>
		/// For product rows and CmProduct modules this is copied from the CmProduct. For DRAVOLIA
		/// module rows it holds the module's ProductItemId instead, so version and identity logic
		/// reads the base product's code for modules.
		/// </summary>
		public uint ProductCode;

		/// <summary>
		/// Shown as the licence number column and stripped from the product column text. It is also
		/// one of the keys used for equality and hashing.
		/// </summary>
		public uint FeatureMap;

		public uint ProductItemRef;

		/// <summary>
		/// The parameterless constructor is what XmlSerializer needs to create instances. Unlike
		/// the CmProduct product constructor, it starts with the plus glyph rather than the
		/// no-children bullet.
		/// </summary>
		public	License ()
		{
			BaseProduct = null;
			IsProduct = false;
			ModuleCount = 0;
			ProductCode = 0;
			FeatureMap = 0;
			ProductItemRef = 0;
			Product = null;
			ProductName = null;
			ShowHideModules = StrShow;
			LicenseName = null;
			LicenseTypeName = null;
			LicenseType = 0;
			TotalCount = 0;
			Expiration = null;
			NetworkSize = null;
			NetworksizeName = null;
			Languages = null;
			Server = null;
			BoxSerial = 0;
			BoxMask = 0;
			FirmUpdateCounter = 0;
			Usable = false;
			CmStatus = LicenseStatus.NotChecked;
			CMRuntimeVersionMajor = 0;
			CMRuntimeVersionMinor = 0;
			ProductVariant = null;
			ProductDisplayName = null;
			Activation			= null;
			MaintenancePeriodStart = null;
			MaintenancePeriodEnd	= null;
			UsagePeriodStartTime	= null;
			UsagePeriodLifeTime		= 0;
			UnitCounter				= 0;
			FutureData				= new List<string>();
			ActivationKeys			= new List<string>();
			DowngradeRight			= null;
			TicketId				= null;
			MaintenanceAgreement	= null;
			NumberInstances			= null;
			SupportInfo				= null;
			SuiteLicenseNo			= null;
			SuiteLicProductItemRef	= 0;
			FileBinding = null;
			FileBindingLiNo = 0;
			ModuleGroup				= null;
			CertifiedTimePeriod		= null;
			VISUM_SPLLName			= null;
			VISSIM_EMILevel			= null;
			VISSIM_RBCLevel			= null;
			VISSIM_Pedestrians		= null;
			VISUM_LicenseGroups		= null;
			LiNo					= null;
			PackageLiNo				= null;
			ActId					= null;
		}

		/// <summary>
		/// Builds a product row; the box, server and activation id come from the caller rather than
		/// from cmProduct.
		/// </summary>
		public License(CmProduct cmProduct, string server, uint boxSerial, ushort boxMask,
			uint firmupdateCounter, string actId)
		{
			FirmCode = cmProduct.FirmCode;
			BaseProduct = null;
			IsProduct = true;

			// FirmCode and IsProduct are already set when this check throws, but the object is
			// never returned in that case.
			if (cmProduct.LicenseEntryType != CmProductType.BaseItem)
				throw new InvalidDataException("LicenseEntryType must be BaseItem when using this contructor.");
			ModuleCount = 0;
			Product = cmProduct.ProductName;
			LicenseName = cmProduct.CustomerOwnedLicenseInfo;
			// A product starts with the bullet glyph. Each module constructed against it later
			// replaces this with the plus glyph.
			ShowHideModules = StrNoChilds;

			TotalCount = cmProduct.LicenseQuantity;
			NetworkSize = cmProduct.NetworkSize;
			Languages = cmProduct.Languages;

			Server = server;
			BoxSerial = boxSerial;
			BoxMask = boxMask;
			FirmUpdateCounter = firmupdateCounter;
			Usable = false;
			CmStatus = LicenseStatus.Verified;

			VISSIM_Pedestrians = cmProduct.VISSIM_Pedestrians;
			VISUM_LicenseGroups = cmProduct.VISUM_LicenseGroups;
			VISSIM_RBCLevel = cmProduct.VISSIM_RBCLevel;
			VISSIM_EMILevel = cmProduct.VISSIM_EMILevel;
			LicenseStructureVersion = cmProduct.LicenseStructureVersion;
			TicketId = cmProduct.TicketId;
			// Order matters here. SetLicenseTypeValues reads ActAsBorrowServerOnly, which
			// SetCommonValues sets, and for a borrowed licence it replaces the Expiration that
			// SetCommonValues chose.
			SetCommonValues(cmProduct);
			SetLicenseTypeValues(cmProduct);

		    CMRuntimeVersionMajor = cmProduct.LicenseTransferData.CMRuntimeVersionMajor;
			CMRuntimeVersionMinor = cmProduct.LicenseTransferData.CMRuntimeVersionMinor;

			LiNo = cmProduct.LiNo;
			PackageLiNo = cmProduct.PackageLiNo;
			ActId = actId;
		}

		/// <summary>
		/// Builds a module row under baseProduct and changes baseProduct as a side effect. The
		/// product is marked collapsed with children, and its module count is raised by one.
		/// </summary>
		public License (License baseProduct, CmProduct cmModule)
		{
			BaseProduct = baseProduct;
			IsProduct = false;
			baseProduct.ShowHideModules = StrShow;
			baseProduct.ModuleCount += 1;
			// The leading spaces indent the module's label under its product in the table.
			Product = "    " + Resources.Module;
			LicenseName = cmModule.ProductName;
			ShowHideModules = string.Empty;
			TotalCount = 0;
			NetworkSize = string.Empty;
			Languages = string.Empty;
			Server = string.Empty;
			// Box data is inherited from the product. Box still returns an empty string for
			// modules because IsProduct is false.
			BoxSerial = baseProduct.BoxSerial;
			BoxMask = baseProduct.BoxMask;
			FirmUpdateCounter = baseProduct.FirmUpdateCounter;
			Usable = false;
			CmStatus = LicenseStatus.Verified;
			VISSIM_EMILevel = baseProduct.VISSIM_EMILevel;
			VISSIM_RBCLevel = baseProduct.VISSIM_RBCLevel;
			VISUM_SPLLName = cmModule.VISUM_SPLLName;
			SetCommonValues(cmModule);
			SetLicenseTypeValues(cmModule);
			LiNo = string.Empty;
			PackageLiNo = string.Empty;
		}

		/// <summary>
		/// Builds a DRAVOLIA module row. The module name and code come from a lookup keyed by the
		/// base product's code and the module's item id.
		/// </summary>
		public License (License baseProduct, DRAVOLIAEntryModule cmModule)
		{
			ModulDescription moduleName = StaticProductInformation.GetModuleDescription(baseProduct.ProductCode, cmModule.ProductItemId);
			
			BaseProduct = baseProduct;
			IsProduct = false;
			baseProduct.ShowHideModules = StrShow;
			baseProduct.ModuleCount += 1;
			// Example: a module code of "X1" gives the text "    " + Resources.Module + " (X1)".
			Product						= "    " + Resources.Module +" (" + moduleName.Code + ")";
			LicenseName					= moduleName.Name;
			LicenseTypeName				="---";
			ShowHideModules				= string.Empty;
			TotalCount					= 0;
			NetworkSize					= string.Empty;
			Languages					= string.Empty;
			Server						= string.Empty;

			Usable						= false;
			CmStatus					= LicenseStatus.Verified;
			LiNo						= string.Empty;
			PackageLiNo					= string.Empty;

			ProductCode					= cmModule.ProductItemId;
			Expiration					= new DRAVOLIATime();
			// A zero-second expiration from the module counts as unset, so the fresh DRAVOLIATime
			// created above stays.
			if (cmModule.ExpirationDate.SecondsSince01_01_2000 > 0)
			{
				Expiration = cmModule.ExpirationDate;
			}

			MaintenancePeriodStart			= new DRAVOLIATime();
			MaintenancePeriodEnd			= new DRAVOLIATime();
			UsagePeriodStartTime			= new DRAVOLIATime();
			UsagePeriodLifeTime				= 0;
			if (cmModule.MaintenancePeriodStart.SecondsSince01_01_2000 > 0)
			{
				MaintenancePeriodStart	= cmModule.MaintenancePeriodStart;
			}
			if (cmModule.MaintenancePeriodEnd.SecondsSince01_01_2000 > 0)
			{
				MaintenancePeriodEnd	= cmModule.MaintenancePeriodEnd;
			}

			// Only FeatureMap is inherited here. Box serial, mask and firm update counter keep
			// their defaults on this path.
			FeatureMap		= baseProduct.FeatureMap;

			if (baseProduct.LicenseStructureVersion == "1.0")	// Attribut in Baseproduct
			{
				// Only these three item ids take an attribute from the base product, and only when
				// the product uses structure version "1.0". Other ids leave the level fields null.
				switch (cmModule.ProductItemId) {
					case 21070:
						VISSIM_RBCLevel	= baseProduct.VISSIM_RBCLevel;
						break;
					case 20080:
						VISSIM_EMILevel	= baseProduct.VISSIM_EMILevel;
						break;
					case 11480:
						VISUM_SPLLName	= baseProduct.VISUM_SPLLName;
						break;
				}
			}
		}

		/// <summary>
		/// Copies the borrow data and derives LicenseTypeName. The strings it assigns are the ones
		/// LicenseTypeNameAsString and IsBorrowableLicenseType later compare against, so they must
		/// stay identical.
		/// </summary>
		private void SetLicenseTypeValues(CmProduct cmItem)
		{
			LicenseType = (int)cmItem.LicenseTransferData.LicenseType;
			LicenseTypeMaxBorrowSeconds = cmItem.LicenseTransferData.MaxBorrowSeconds;
			LicenseTypeBorrowedLicenses = cmItem.LicenseTransferData.BorrowedLicenses;
			LicenseTypeTransferBorrowExpirationSeconds = cmItem.LicenseTransferData.TransferBorrowExpirationSeconds;
			if (cmItem.LicenseTransferData.LicenseType == CmLicenseBorrowType.BorrowClient)
			{
				LicenseTypeName = "Borrowed";
				// For a borrowed licence the expiry is the end of the borrow period, built from
				// TransferBorrowExpirationSeconds.
				Expiration = new DRAVOLIATime(LicenseTypeTransferBorrowExpirationSeconds);
			}
			else if (cmItem.LicenseTransferData.LicenseType == CmLicenseBorrowType.BorrowServer)
			{
				// Depends on ActAsBorrowServerOnly having been set by SetCommonValues first.
				LicenseTypeName = ActAsBorrowServerOnly ? "Borrowing only" : "Standard & borrowing";
			}
			else
			{
				LicenseTypeName = "Standard";
			}

		}

		/// <summary>
		/// A time with zero seconds counts as unset. The dates then get a fresh DRAVOLIATime, while
		/// UsagePeriodStartTime keeps its previous value, which is null on a new object.
		/// </summary>
		private void SetCommonValues(CmProduct cmItem)
		{
			// Called once per constructor, so every CmProduct-based row gets these values.
			// ProductCode, FeatureMap and the dates set here are what equality, ProductColumnText
			// and FindVersionString read.
			ProductCode = cmItem.ProductCode;
			ProductName = cmItem.ProductName;
			FeatureMap = cmItem.FeatureMap;
			ProductItemRef = cmItem.ProductItemRef;
			NetworkSize = cmItem.NetworkSize;
			NetworksizeName = cmItem.NetworksizeName;
			Expiration = new DRAVOLIATime();
			if (cmItem.Expiration.SecondsSince01_01_2000 > 0)
			{
				Expiration	= cmItem.Expiration;
			}
			ProductVariant						= cmItem.ProductVariant;
			ProductDisplayName					= cmItem.ProductDisplayName;
			Activation							= cmItem.Activation;
			MaintenancePeriodStart				= new DRAVOLIATime();
			MaintenancePeriodEnd				= new DRAVOLIATime();
			if (cmItem.MaintenancePeriodStart.SecondsSince01_01_2000 > 0)
			{
				MaintenancePeriodStart=	cmItem.MaintenancePeriodStart;
			}
			if (cmItem.MaintenancePeriodEnd.SecondsSince01_01_2000 > 0)
			{
				MaintenancePeriodEnd	= cmItem.MaintenancePeriodEnd;
			}
			if (cmItem.UsagePeriodStartTime.SecondsSince01_01_2000 > 0)
			{
				UsagePeriodStartTime	= cmItem.UsagePeriodStartTime;
			}
			UsagePeriodLifeTime						= cmItem.UsagePeriodLifeTime;
			UnitCounter								= cmItem.UnitCounter;
			FutureData								= cmItem.FutureData;
			ActivationKeys							= cmItem.ActivationKeys;
			LicenseIsUnprepared						= cmItem.LicenseIsVirgin;
			AdministrationPassword					= cmItem.AdministrationPassword;
			UserDataUpdateCounter					= cmItem.UserDataUpdateCounter;
			UseActivationKeys						= cmItem.UseActivationKeys;
			ActAsBorrowServerOnly					= cmItem.ActAsBorrowServerOnly;
			DowngradeRight							= cmItem.DowngradeRight;
			TicketId								= cmItem.TicketId;
			MaintenanceAgreement					= cmItem.MaintenanceAgreement;
			NumberInstances							= cmItem.NumberInstances;
			SupportInfo								= cmItem.SupportInfoKey;

			// if Attribut Suite bilden
			if (SuiteLicenseNo == null && cmItem.ProductCode == StaticProductInformation.Suite.ProductCode)
				SuiteLicenseNo						= cmItem.FeatureMap.ToString(CultureInfo.InvariantCulture);

			SuiteLicProductItemRef					= 0;

			FileBinding								= cmItem.FileBinding;
			FileBindingLiNo							= 0;

			CertifiedTimePeriod						= cmItem.CertifiedTimePeriod;
			LicenseKind								= cmItem.LicenseKind;
		}

		[XmlIgnore]
		public string UserDefinedLicenseName { get; set; }

		/// <summary>
		/// Setter rule: a non-empty value equal to LicenseName clears the override, so the getter
		/// falls back to LicenseName. Any other value is stored; an empty string is stored too, so
		/// the getter then returns "" rather than LicenseName.
		/// </summary>
		[XmlIgnore]
		public string BoundLicenseName
		{ 
			get { return UserDefinedLicenseName ?? LicenseName; } 
			set // only write to user defined
			{
				if (string.IsNullOrEmpty(value) || value != LicenseName)
					UserDefinedLicenseName = value;
				else
					UserDefinedLicenseName = null;
			}
		}

		public string				LicenseName
		{
			get { return licenseName; }
			set { licenseName = value; } 
		}

		public string				LicenseTypeName { get; set; }

		public string				Status { get; set; }

		public int LicenseType { get; set; }

		public uint LicenseTypeTransferBorrowExpirationSeconds { get; set; }

		public uint LicenseTypeMaxBorrowSeconds { get; set; }

		/// <summary>
		/// Integer division truncates partial days, e.g. 200000 seconds gives 2 days.
		/// </summary>
		public uint LicenseTypeMaxBorrowDays
		{
			get { return LicenseTypeMaxBorrowSeconds / 24 / 60 / 60; }
		}

		public uint LicenseTypeBorrowedLicenses { get; set; }

		public bool IsProduct { get; set; }

		/// <summary>
		/// Delegates the address test on Server to CmManager.IsLocalIpAddress.
		/// </summary>
		public bool IsFromLocalhost
		{
			get
			{
				return CmManager.IsLocalIpAddress(Server);
			}
		}

		/// <summary>
		/// Counted up by the module constructors and SetBaseProduct, and down when SetBaseProduct
		/// moves a module away. It is not serialized.
		/// </summary>
		[XmlIgnore]
		public int ModuleCount { get; set; }

		public bool Usable { get; set; }

		/// <summary>
		/// Holds one of the glyph strings above. ShowModules, the tooltip and ToggleShowHideModules
		/// all compare against these exact values.
		/// </summary>
		[XmlIgnore]
		public string ShowHideModules { get; set; }

		public uint	TotalCount { get; set; }

		public DRAVOLIATime Expiration {get; set;}

		public string ProductVariant { get; set; }

		public string ProductDisplayName { get; set; }

		/// <summary>
		/// Example: Product "Visum 4711" with FeatureMap 4711 becomes "DRAVOLIA Visum". Only the
		/// first occurrence of the FeatureMap digits is removed, wherever it stands, even inside a
		/// longer number.
		/// </summary>
		public string ProductColumnText
		{
			get
			{				
				string res = Product;
				if (string.IsNullOrEmpty(res))
					return string.Empty;
				string remove;
				int idx;

				// Suite rows get the " [≡]" suffix. When "Suite" then appears twice, the first
				// "Suite - " is cut out, so "Suite - Suite X" becomes "Suite X [≡]".
				if (!string.IsNullOrEmpty(SuiteLicenseNo) || ProductCode == StaticProductInformation.Suite.ProductCode)
				{
					res = String.Format("{0} [≡]", Product);
					if (Regex.Matches(res, "Suite").Count > 1)
					{
						remove = "Suite - ";
						idx = res.IndexOf(remove);
						res = idx < 0 ? res : res.Remove(idx, remove.Length).Trim();
					}
				}

				// This removal runs for every row, suite or not.
				remove = FeatureMap.ToString(CultureInfo.InvariantCulture);
				idx = res.IndexOf(remove);
				res = idx < 0 ? res : res.Remove(idx, remove.Length).Trim();

				if(!res.Contains("DRAVOLIA"))
					res = "DRAVOLIA " + res;

				return res.Trim();
			}
		}

		public string LicenseNoColumnText
		{
			get
			{
				return String.Format("{0}", FeatureMap);
			}
		}


		public bool	IsUsableAndAvailable { get { return IsUsable && IsAvailable; } }

		public bool IsUsable { get { return Usable; } }

		/// <summary>
		/// Only NotAvailable counts as unavailable; Blocked and NotChecked rows still count as
		/// available.
		/// </summary>
		public bool IsAvailable { get { return CmStatus != LicenseStatus.NotAvailable; } }

		public string CMStatusAsString
		{
			get
			{
				// Each known status maps to a resource text, and an unknown value falls back to
				// the enum name.
				if(CmStatus == LicenseStatus.Verified)
					return Resources.CMStatusAvailable;
				if (CmStatus == LicenseStatus.NotAvailable)
					return Resources.CMStatusNotAvailable;
				if (CmStatus == LicenseStatus.NotChecked)
					return Resources.CMStatusNotChecked;
				if (CmStatus == LicenseStatus.Blocked)
					return Resources.CMStatusBlocked;
				return CmStatus.ToString();
			}
		}

		public string LicenseTypeNameAsString
		{
			get
			{
				// The checks run in this order. A cloud box wins over everything, and a borrowed
				// licence is reported before the TotalCount test, so a borrowed row with count 0
				// is not shown as single-user.
				if (BoxMask == Definitions.CmBoxMaskCMCloud)
					return Resources.LicenseTypeName_Cloud;
				if (LicenseTypeName == "Borrowed")
					return Resources.LicenseTypeName_Borrowed;
				if(TotalCount == 0)
					return Resources.LicenseTypeName_SingleUser;
				if(LicenseTypeName=="Borrowing only")
					return Resources.LicenseTypeName_BorrowingOnly;
				// The TotalCount > 0 guards only matter for readability here, since TotalCount ==
				// 0 has already returned above.
				if(TotalCount > 0 && LicenseTypeName == "Standard")
					return Resources.LicenseTypeName_FloatingWithoutBorrowing;
				if(TotalCount > 0 && LicenseTypeName == "Standard & borrowing")
					return Resources.LicenseTypeName_FloatingWithBorrowing;
				return LicenseTypeName;
			}
		}

		/// <summary>
		/// These properties turn the string attributes into numbers through Misc.ConvertToUInt for
		/// the grid and for comparisons.
		/// </summary>
		public uint NumberOfInstancesAsUInt
		{
			get
			{
				return Misc.ConvertToUInt(NumberInstances);
			}
		}
		public uint SuppInfoAsUInt
		{
			get
			{
				return Misc.ConvertToUInt(SupportInfo);
			}
		}
		public uint SuiteLiNoAsUInt
		{
			get
			{
				return Misc.ConvertToUInt(SuiteLicenseNo);
			}
		}
		public uint CertifiedTimePeriodAsUInt
		{
			get
			{
				return Misc.ConvertToUInt(CertifiedTimePeriod);
			}
		}
		public uint VISSIM_EmiLevel_AsUInt
		{
			get
			{
				return Misc.ConvertToUInt(VISSIM_EMILevel);
			}
		}
		public uint VISSIM_RBCLevel_AsUInt
		{
			get
			{
				return Misc.ConvertToUInt(VISSIM_RBCLevel);
			}
		}
		public uint VISSIM_Pedestrians_AsUInt
		{
			get
			{
				return Misc.ConvertToUInt(VISSIM_Pedestrians);
			}
		}

		/// <summary>
		/// Returns the server name as string. If line does not contain parameter a none empty string will be returned.
		/// </summary>
		/// <param name="server">If none empty server name will be returned otherwise adapted "local host" nome empty string will be returned.</param>
		public static string GetNotNullServerName(string server)
		{
			return string.IsNullOrEmpty(server) ? "local host" : server;
		}

		public string ServerNameString()
		{
			// Cloud boxes ignore Server entirely. Both spellings of the local host are normalised
			// to "localhost", while a null or empty Server yields "local host" with a space
			// through GetNotNullServerName.
			if (BoxMask == Definitions.CmBoxMaskCMCloud)
			    return "CmCloud";

			if (Server == "local host")
				return "localhost";
			if (Server == "localhost")
				return "localhost";

			return GetNotNullServerName(Server);
		}

		/// <summary>
		/// Modules report the identity of their base product. Example: mask 3, serial 1234, product
		/// code 10, feature map 4711 and firm code 5 give "B3-1234-PC10-FM4711-FC5".
		/// </summary>
		public string ProductLicenseId
		{
			get
			{
				License bp = IsProduct ? this : BaseProduct;
				return String.Format("B{0}-PC{1}-FM{2}-FC{3}",
					bp.Box, bp.ProductCode, bp.FeatureMap, bp.FirmCode);
			}
		}

		public bool IsModule
		{
			get { return !IsProduct; }
		}

		public string FreeAndTotal { get; set; }

		public uint BoxSerial { get; set; }

		public ushort BoxMask { get; set; }

		public uint FirmUpdateCounter { get; set; }

		public string Server { get; set; }

		public string Product { get; set; }

		public string ProductName { get; set; }

		public string ExpiryDateString
		{
			get
			{
				// A zero-second expiry and any expiry in the year 2099 are both shown as having no
				// expiry date.
				if (Expiration == null || Expiration.SecondsSince01_01_2000 == 0 || Expiration.DateAndTime.Year == 2099)
					return Resources.LicenseTypeWithoutExpiryDate;
				return Expiration.DateAndTime.ToShortDateString();
			}
		}


		public string LicenseVersionString()
		{
			// A missing structure version is reported as "0.9".
			return string.IsNullOrEmpty(LicenseStructureVersion) ? "0.9" : LicenseStructureVersion; 
		}

		/// <summary>
		/// Without a NetworksizeName the raw NetworkSize is returned. For Vistro, a leading
		/// two-digit number below 20 is raised: diff is 20 - n + 1, so n always becomes 21. For
		/// example, "10-ABC" becomes "21-ABC", with the text kept from the first "-".
		/// </summary>
		public string NetworksizeNameString()
		{
			if(string.IsNullOrEmpty(NetworksizeName))
				return NetworkSize;
			if (ProductCode == Definitions.VistroProductCode && NetworksizeName.Length >= 4)
			{
				int curInt;
				if (Int32.TryParse(NetworksizeName.Substring(0, 2), 
					NumberStyles.Integer, CultureInfo.InvariantCulture, out curInt))
				{
					if (curInt < 20)
					{
						int diff = 20 - curInt + 1;
						curInt += diff;

						// der Rest hinter den ersten beiden Zeichen bis zum -
						string remainings = NetworksizeName.Substring(NetworksizeName.IndexOf("-"));
						return string.Format("{0}{1}", curInt, remainings);
					}

				}
			}
			return NetworksizeName;
		}

		public string WellFormatedNetworksizeName
		{
			get { return NetworksizeNameString(); }
		}
		public string WellFormatedServerName
		{
			get { return ServerNameString(); }
		}

		public string FindCMRuntimeString()
		{
			return string.Format("{0}.{1}", CMRuntimeVersionMajor, CMRuntimeVersionMinor);
		}


		/// <summary>
		/// Builds a comma-separated list of the versions the licence covers, one per year from a
		/// start year up to the maintenance end year. Worked example for Visum with a structure
		/// version and maintenance ending in 2021: the years 2018 to 2021 yield 18, then 19 bumped
		/// to 20, then 21 and 22. The result is "18,2020,2021,2022".
		/// </summary>
		public string FindVersionString()
		{
			string	res = "";
			int		yearValue;
			uint	productCode;

			// Modules take the product code from their base product, because a DRAVOLIA module's
			// own ProductCode holds its item id.
			productCode = IsProduct ? ProductCode : BaseProduct.ProductCode;

			// A suite licence is resolved to the product currently chosen in LicenseSelector. If
			// none of the four names match, the suite code stays and the method returns "not set".
			if (productCode == StaticProductInformation.Suite.ProductCode)
			{
				if (LicenseSelector.ProductIntName == StaticProductInformation.Visum.ProductIntName)
					productCode = StaticProductInformation.Visum.ProductCode;
				if (LicenseSelector.ProductIntName == StaticProductInformation.Vissim.ProductIntName)
					productCode = StaticProductInformation.Vissim.ProductCode;
				if (LicenseSelector.ProductIntName == StaticProductInformation.Viswalk.ProductIntName)
					productCode = StaticProductInformation.Viswalk.ProductCode;
				if (LicenseSelector.ProductIntName == StaticProductInformation.Vistro.ProductIntName)
					productCode = StaticProductInformation.Vistro.ProductCode;
			}

			// The starting version depends on the product and on whether a structure version is
			// present. The listed product variants start at 22 instead.
			if (productCode == StaticProductInformation.Visum.ProductCode)
			{
				if (LicenseStructureVersion == null) 
					yearValue = 15;
				else
					yearValue = 18;

				if (ProductVariant == "164" || ProductVariant == "165")
					yearValue = 22;

			}			
			else if (productCode == StaticProductInformation.Vissim.ProductCode || productCode == StaticProductInformation.Viswalk.ProductCode) // Vissim, Viswalk
			{
				if (LicenseStructureVersion == null)
					yearValue = 8;
				else
					yearValue = 11;

				if (ProductVariant == "208" || ProductVariant == "209")
					yearValue = 22;

			}
			else if (productCode == StaticProductInformation.Vistro.ProductCode) // Vistro
			{
				if (LicenseStructureVersion == null)
					yearValue = 4;
				else
					yearValue = 7;
	
				if (ProductVariant == "403" || ProductVariant == "404")
					yearValue = 22;

			}
			else
				return "not set";

			// The loop's upper bound is the calendar year of the maintenance end.
			int maintenanceEndYear = MaintenancePeriodEnd.DateAndTime.Year;

			int firstYearValue;
			// FIRM_CODE_2015 starts counting in 2015 and any other firm code in 2018. A start
			// version of 18 or 22 then forces 2018 or 2021, overriding the firm code choice.
			if (FirmCode == Definitions.FIRM_CODE_2015)
				firstYearValue = 2015;
			else
				firstYearValue = 2018;

			if (yearValue == 18)
				firstYearValue = 2018;
			if (yearValue == 22)
				firstYearValue = 2021;

			while (firstYearValue <= maintenanceEndYear)
			{
				// These jumps skip version numbers: Visum goes from 19 to 20, Vissim and Viswalk
				// from 12 to 20, and Vistro from 8 to 20.
				if (productCode == StaticProductInformation.Visum.ProductCode && yearValue == 19)
					yearValue++;

				if (((productCode == StaticProductInformation.Vissim.ProductCode) || (productCode == StaticProductInformation.Viswalk.ProductCode)) && yearValue == 12)
					yearValue += 8;

				// Wie Vissim
				if (productCode == StaticProductInformation.Vistro.ProductCode && yearValue == 8)
					yearValue += 12;

				if (MaintenancePeriodStart.SecondsSince01_01_2000 == 0 && MaintenancePeriodEnd.SecondsSince01_01_2000 == 0)
				{
					// Versions from 20 upwards are written as four-digit years, e.g. 22 becomes
					// 2022, while lower ones stay as short numbers.
					int tmpYearValue = (yearValue >= 20 ? 2000 + yearValue : yearValue);
					res += tmpYearValue + ",";
				}
				else
				{
					int tmpYearValue = (yearValue >= 20 ? 2000 + yearValue : yearValue);
					res += tmpYearValue + ",";
				}

				yearValue++;
				firstYearValue++;
			}
			// remove last ","
			if (res.Length > 0)
				return res.Substring(0, res.Length - 1);
			// Reached when the start year already lies after the maintenance end year, so nothing
			// was listed.
			return Resources.License_FindVersionString_AddOnModuleInMaintenance;
		}

		public string AvailableInVersionString
		{
			get
			{
				return FindVersionString();
			}
		}
		public string CMRuntime
		{
			get { return FindCMRuntimeString(); }
		}

		public string LicenseVersion
		{
			get { return LicenseVersionString(); }
		}

		/// <summary>
		/// Returns the format text unchanged when string.Format throws, e.g. for a malformed
		/// placeholder.
		/// </summary>
		private string TryFormat(string format, string arg)
		{
			try
			{
				return string.Format(format, arg);
			}
			catch (Exception)
			{
				return format;
			}
		}

		/// <summary>
		/// ToolTipText when mouse over license table.
		/// </summary>
		/// <param name="dialog"></param>
		/// <returns></returns>
		public string GetToolTipText(LicenseManager.GUI.FrmLicenseDialog dialog)
		{
			string ticketId = "---";
			if (!string.IsNullOrEmpty(TicketId))
				ticketId = "\n" + TicketId;

			// Only the part before the first '_' is shown, so "123_4" is displayed as "123".
			string	licNo = LiNo;
			if (!string.IsNullOrEmpty(licNo))
			{
				var li_components = licNo.Split('_');
				if (li_components.Length > 0)
					licNo = li_components[0];
			}

			string	res = "";
			res += Resources.LicenseKeyShort + ": " + ticketId + "\n";
			res += Resources.LicenseNoShort + ": " + licNo + "\n";
			res += Resources.NetwerkSizeShort + ": " + WellFormatedNetworksizeName + "\n";
			res += Resources.CMRuntimeShort + ": " + CMRuntime + "\n";
			res += string.Format("{0}: {1}", Resources.FirmcodeShort, FirmCode);

			return res;
		}

		/// <summary>
		/// ToolTipText when mouse over license table for freeandtotal.
		/// </summary>
		public string GetToolTipTextFreeAndTotal(LicenseManager.GUI.FrmLicenseDialog dialog)
		{
			// Single-user rows skip the statistics query and show a fixed text.
			if (TotalCount == 0)
				return Resources.DataGridView_Tooltip_SingleUser??"";

			int free = 0; uint inuse = 0;
			// Asks the dialog's CmManager for the free and borrowed counts. When the query fails,
			// the tooltip is empty.
			if (dialog.CMMgr.QuickValidateLicenseAndGetStatistics(this, ref free, ref inuse))
			{   
				var	totalString = string.Format(Resources.DataGridview_Tooltip_TotalCount, TotalCount);
				if(TotalCount == 1 ) totalString = Resources.DataGridview_Tooltip_TotalCount_Singular;

				var	freeString = string.Format(Resources.DataGridview_Tooltip_Free, free);
				if(TotalCount == 1 ) freeString = Resources.DataGridview_Tooltip_Free_Singular;

				// The in-use figure is the remainder after free and borrowed, e.g. total 5, free 2
				// and borrowed 1 give 2 in use.
				var inUseString = string.Format(Resources.DataGridview_Tooltip_InUse, TotalCount - inuse - free);
				if (TotalCount - inuse - free == 1) inUseString = Resources.DataGridview_Tooltip_InUse_Singular;

				var borrowstring = Resources.DataGridview_Tooltip_NotAvailable;
				// The borrowed line is only filled in for the two borrowing licence types.
				// Otherwise it shows the not-available text.
				if (IsBorrowableLicenseType())
				{
					borrowstring = string.Format(Resources.DataGridview_Tooltip_Borrowed, inuse);
					if (inuse == 1) borrowstring = Resources.DataGridview_Tooltip_Borrowed_Singular;
				}

				return totalString + "\n" + freeString	+ "\n" + inUseString + "\n" + borrowstring;
			}

			return string.Empty;
		}

		/// <summary>
		/// Only product rows expose a box string; module rows give "", which operator == relies on.
		/// </summary>
		public string Box
		{
			get { return IsProduct ? GetBoxSerial(BoxMask, BoxSerial) : string.Empty; }
		}

		public bool IsBorrowableLicenseType()
		{
			if (LicenseTypeName=="Borrowing only" || LicenseTypeName == "Standard & borrowing")
				return true;
			return false;
		}

		public static bool operator !=(License l1, License l2)
		{
			return !(l1 == l2);
		}

		/// <summary>
		/// Two nulls are equal, and one null is unequal to anything. Otherwise rows match on Box
		/// text, FeatureMap and ProductCode. Because Box is empty for modules, two modules with the
		/// same FeatureMap and ProductCode compare equal whatever box they came from.
		/// </summary>
		public static bool operator ==(License l1, License l2)
		{
			if (ReferenceEquals(l1, null) || ReferenceEquals(l2, null))
				return ReferenceEquals(l1, null) == ReferenceEquals(l2, null);
			return l1.Box.Equals(l2.Box) && l1.FeatureMap == l2.FeatureMap && l1.ProductCode == l2.ProductCode;

		}

		/// <summary>
		/// Sets new BaseProduct. Adapts ShowHideModul attribut and ModuleCounter.
		/// </summary>
		public void SetBaseProduct(License baseProduct)
		{
			// Moves the module from its old product to the new one and keeps both ModuleCount
			// values in step. The new product's glyph is left as it is.
			if (BaseProduct != null)
				BaseProduct.ModuleCount -= 1;
			BaseProduct = baseProduct;
			BaseProduct.ModuleCount += 1;
			// Marks this row as a child, so ShowModules returns false and toggling it does
			// nothing.
			ShowHideModules = StrIsChild;
		}

		public int DaysUntilExpiry
		{
			get
			{
				// Bug #3926 Lic expiry date shows as 01.01.2900 in License Manager
				if (Expiration == null || Expiration.SecondsSince01_01_2000 == 0)
					return int.MaxValue;
				// TimeSpan.Days truncates toward zero, e.g. 36 hours ahead gives 1. A date in the
				// past gives a negative number, while an unset date gives int.MaxValue.
				TimeSpan diff = Expiration.DateAndTime - DateTime.Now;
				return diff.Days;
			}
		}

		public bool ShowModules
		{
			// True only for the minus glyph, i.e. a product whose modules are currently expanded.
			get { return ShowHideModules.Equals(StrHide); }
		}

		public bool CanBeFavorite
		{
			get { return this.IsProduct; }
		}

		public string ShowHideModulesToolTip
		{
			get
			{
				if (ShowHideModules.Equals(StrShow)) 
					return Resources.ToolTip_ShowModules;
				if (ShowHideModules.Equals(StrHide)) 
					return Resources.ToolTip_HideModules;
				return Resources.ToolTip_NoModules;
			}
		}

		/// <summary>
		/// Changes "+" to "-" wrt the Nodes of table.
		/// </summary>
		/// <returns>null if node is childNode, else true if ShowModules otherwise false.</returns>
		public bool? ToggleShowHideModules()
		{
			// Only the plus and minus glyphs toggle. The bullet and the empty child marker return
			// null and stay unchanged.
			if (ShowHideModules.Equals(StrShow)) 
			{
				ShowHideModules = StrHide;
				return true;
			}
			if (ShowHideModules.Equals(StrHide)) 
			{
				ShowHideModules = StrShow;
				return false;
			}
			return null;
		}

		public static string GetBoxSerial(uint boxMask, uint boxSerial) 
		{
			// Example: mask 3 and serial 1234 give "3-1234". The same text feeds Box and
			// ProductLicenseId.
			return string.Format("{0}-{1}", boxMask, boxSerial);
		}

		public string GetXml()
		{
			string xmlString;
			using (var stream = new MemoryStream())
			{
				// XmlSerializer writes public read/write properties and fields that are not marked
				// XmlIgnore, so computed get-only properties such as the column texts are left
				// out.
				var serializer = new XmlSerializer(this.GetType());
				serializer.Serialize(stream, this);
				xmlString = Encoding.UTF8.GetString(stream.ToArray());
			} 
			return xmlString;
		}

		public string FileBinding { get; set; }

		public uint FileBindingLiNo { get; set; }

		public uint SuiteLicProductItemRef { get; set; }

		public string SuiteLicenseNo { get; set; }

		public uint BaseProductCodeForSuite { get; set; }


		public string SupportInfo { get; set; }

		public string NetworkSize { get; set; }

		public string Languages { get; set; }

		public string DowngradeRight { get; set; }

		public string TicketId { get; set; }

		public string MaintenanceAgreement { get; set; }

		public string NumberInstances { get; set; }

		public DRAVOLIATime Activation { get; set; }

		public DRAVOLIATime MaintenancePeriodStart { get; set; }

		public DRAVOLIATime MaintenancePeriodEnd { get; set; }

		public string NetworksizeName { get; set; }

		[XmlIgnore]
		public License BaseProduct { get; private set; }

		[XmlIgnore]
		public LicenseStatus CmStatus { get; set; }

		[XmlIgnore]
		public bool Selected { get; set; }

		public string ModuleGroup { get; set; }

		//Suite
		public string CertifiedTimePeriod { get; set; }

		public LicenseKindEnum LicenseKind { get; set; }

		public string VISUM_SPLLName { get; set; }

		public string VISSIM_EMILevel { get; set; }

		public string VISSIM_RBCLevel { get; set; }

		public string VISSIM_Pedestrians { get; set; }

		public string VISUM_LicenseGroups { get; set; }

		public DRAVOLIATime UsagePeriodStartTime { get; set; }

		public uint UsagePeriodLifeTime { get; set; }

		public uint UnitCounter { get; set; }

		public List<string> FutureData { get; set; }

		public List<string> ActivationKeys { get; set; }

		public string AdministrationPassword { get; set; }

		public bool LicenseIsUnprepared { get; set; }

		public ushort UserDataUpdateCounter { get; set; }

		public bool UseActivationKeys { get; set; }

		public bool ActAsBorrowServerOnly { get; set; }

		public string LiNo { get; set; }

		public string PackageLiNo { get; set; }

		public string ActId { get; set; }

		public uint FirmCode { get; set; }

		public string LicenseStructureVersion { get; set; }

		public int CMRuntimeVersionMajor { get; set; }

		public int CMRuntimeVersionMinor { get; set; }

		/// <summary>
		/// Unlike operator ==, this also compares BoxSerial, BoxMask and FirmCode directly rather
		/// than through the Box text.
		/// </summary>
		protected bool Equals(License other)
		{
			return ProductCode == other.ProductCode && FeatureMap == other.FeatureMap && BoxSerial == other.BoxSerial && BoxMask == other.BoxMask && FirmCode == other.FirmCode;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			// An exact type match is required, so an instance of a derived type never equals a
			// License.
			if (obj.GetType() != this.GetType()) return false;
			return Equals((License)obj);
		}

		public override int GetHashCode()
		{
			// Combines the same fields Equals uses except FirmCode, so equal objects always hash
			// alike. The uint products wrap around instead of throwing in the default unchecked
			// context.
			return (int)(((ProductCode * 397u ^ FeatureMap) * 397u ^ BoxSerial) * 397u) ^ BoxMask.GetHashCode();
		}
	}
}
