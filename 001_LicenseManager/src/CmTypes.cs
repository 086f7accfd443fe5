/*
 * Models CodeMeter containers and licenses for the license manager. CmContainer identifies a
 * container by a mask and serial pair, which comes from a "mask-serial" string, a blacklist entry,
 * a CmBoxInfo or explicit numbers, and its Is* properties sort containers by mask. CmLicense ties
 * one license's codes to its CmContainer. Its counts and users are filled in later by
 * SetLicenseStatus, and each expiration setter narrows EffectiveExpirationTime to the earliest
 * nonzero time. Once that time passes, TotalLicenses and AvailableLicenses report zero.
 */
using System;
using CodeMeter;
using System.Xml.Serialization;
using System.Net.Http;
using System.Security.Cryptography;

namespace LicenseManager
{
    #region BoxItem class.

    /// <summary>
    /// Used to display CodeMeter containers in list boxes.
    /// </summary>
    internal class BoxItem
    {
        public string Server { get; }

        public CmBoxInfo BoxInfo { get; }

        public BoxItem(string server, CmBoxInfo boxInfo)
        {
            Server = server;
            BoxInfo = boxInfo;
        }
    }

    #endregion

    #region CmContainer class.

    /// <summary>
    /// Provides information of a CodeMeter container.
    /// </summary>
    public class CmContainer
    {
        public uint Serial { get; }

        public uint ExtendedSerial { get; }

        public ushort Mask { get; }

        public bool FACIsNull { get; set; }

        public CmServer Server { get; }

        public bool CreateAutomatically { get; }

        public Version Version { get; }

        public uint Firmcode { get; set; }

        /// <summary>
        /// True only for masks 1 and 2.
        /// </summary>
        public bool IsOldGen => Mask == 1 || Mask == 2;

        public bool IsSoftContainer => Mask == Definitions.CmBoxMaskUFC;

        public bool IsCloudContainer => Mask == Definitions.CmBoxMaskCMCloud;

        /// <summary>
        /// Covers masks 1 through 4, so mask 4 is a stick but matches none of the first, second or
        /// third generation checks.
        /// </summary>
        public bool IsCmStick => Mask == 1 || Mask == 2 || Mask == 3 || Mask == 4;

        public bool IsFirstGenContainer => Mask == 1;

        public bool IsSecondGenContainer => Mask == 2;

        public bool IsThirdGenContainer => Mask == 3;

        /// <summary>
        /// Defined by exclusion, so any mask other than 1, 2, 3 and the two Definitions masks lands
        /// here. That includes the 0 left by a failed parse, as long as neither Definitions mask is
        /// 0.
        /// </summary>
        public bool IsForthGenOrNewerContainer => Mask != Definitions.CmBoxMaskUFC && Mask != Definitions.CmBoxMaskCMCloud && Mask != 1 && Mask != 2 && Mask != 3;

        public bool IsVisionWhateverCloudContainer { get; set; }

        public override string ToString()
        {
            // Produces the same "mask-serial" form the string constructors parse. For example,
            // mask 3 and serial 1234567 give "3-1234567".
            return $"{Mask.ToString()}-{Serial.ToString()}";
        }

        /// <summary>
        /// Parses No through the string constructor, then copies the firm code. Server, Version and
        /// BoxInfo stay null.
        /// </summary>
        public CmContainer(BlacklistSerial blacklistSerial) : this(blacklistSerial.No)
        {
            Firmcode = blacklistSerial.Firmcode;
        }

        /// <summary>
        /// CreateAutomatically stays false even for a null string. Null input leaves Mask and
        /// Serial at their default 0.
        /// </summary>
        public CmContainer(string serialString)
        {
            this.CreateAutomatically = false;

            // Retrieve serial number.
            try
            {
                if (null != serialString)
                {
                    // Exactly two parts are required. Both "3-12-5" and "312" end as mask 0 and
                    // serial 0.
                    string[] serialSplit = serialString.Split(new char[] { '-' });
                    if (2 == serialSplit.Length)
                    {
                        try
                        {
                            // If Mask parses but Serial fails, as with "3-abc", or a value
                            // overflows, as with "70000-1" for a ushort, the catch resets both to
                            // 0. No half-parsed pair survives.
                            this.Mask = UInt16.Parse(serialSplit[0]);
                            this.Serial = UInt32.Parse(serialSplit[1]);
                        }
                        catch (Exception)
                        {
                            this.Mask = 0;
                            this.Serial = 0;
                        }
                    }
                    else
                    {
                        this.Mask = 0;
                        this.Serial = 0;
                    }
                }
            }
            catch
            {
                this.Mask = 0;
                this.Serial = 0;
            }
            // ExtendedSerial is never set here and stays 0.
            this.Server = null;
            this.Version = null;
            this.BoxInfo = null;
        }

        /// <summary>
        /// Unlike the one-argument overload, a null string marks the container for automatic
        /// creation. A malformed non-null string still yields 0-0 with CreateAutomatically false.
        /// </summary>
        public CmContainer(string serialString, CmServer server, Version version)
        {
            this.CreateAutomatically = false;
            if (null == serialString)
            {
                this.CreateAutomatically = true;
            }

            // Retrieve serial number.
            try
            {
                if (null != serialString)
                {
                    string[] serialSplit = serialString.Split(new char[] { '-' });
                    if (2 == serialSplit.Length)
                    {
                        try
                        {
                            this.Mask = UInt16.Parse(serialSplit[0]);
                            this.Serial = UInt32.Parse(serialSplit[1]);
                        }
                        catch (Exception)
                        {
                            this.Mask = 0;
                            this.Serial = 0;
                        }
                    }
                    else
                    {
                        this.Mask = 0;
                        this.Serial = 0;
                    }
                }
            }
            catch
            {
                this.Mask = 0;
                this.Serial = 0;
            }
            this.Server = server;
            this.Version = version;
            this.BoxInfo = null;
        }

        public CmContainer(ushort mask, UInt32 serial, CmServer server = null, Version version = null)
        {
            this.Mask = mask;
            this.Serial = serial;
            this.Server = server;
            this.Version = version;
            // Only the pair 0 and 0 means create automatically. For example, (0, 5) gives false.
            // ExtendedSerial stays 0 in this overload.
            this.CreateAutomatically = (0 == mask) && (0 == serial);
            this.BoxInfo = null;
        }

        public CmContainer(ushort mask, UInt32 serial, CmServer server, Version version, UInt32 extendedSerial)
        {
            this.Mask = mask;
            this.Serial = serial;
            this.ExtendedSerial = extendedSerial;
            this.Server = server;
            this.Version = version;
            this.CreateAutomatically = (0 == mask) && (0 == serial);
            this.BoxInfo = null;
        }

        /// <summary>
        /// boxInfo is dereferenced at once, so it must not be null. CreateAutomatically is left
        /// false.
        /// </summary>
        public CmContainer(CmBoxInfo boxInfo, CmServer server, Version version)
        {
            this.BoxInfo = boxInfo;
            this.Mask = boxInfo.BoxMask;
            this.Serial = boxInfo.SerialNumber;
            this.ExtendedSerial = boxInfo.ExtendedSerial;
            this.Server = server;
            this.Version = version;
        }

        public CmBoxStatus Status { get; set; }

        public CmBoxInfo BoxInfo { get; set; }

    }

    #endregion

    #region CmLicense class.

    public class CmLicense
    {

        #region Members

        uint _totalLicenses;
        uint _availableLicenses;
        string[] _users;

        #endregion

        public CmContainer CmContainer { get; }

        public uint FirmCode { get; }

        public uint FeatureMap { get; }

        public uint ProductCode { get; }

        /// <summary>
        /// Reads 0 until SetLicenseStatus supplies counts, and 0 again whenever IsExpired holds,
        /// whatever count is stored.
        /// </summary>
        public uint TotalLicenses => IsExpired ? 0 : _totalLicenses;

        public uint BorrowedLicenses { get; }

        public uint UsedLicenses { get; private set; }

        public uint AvailableLicenses => IsExpired ? 0 : _availableLicenses;

        /// <summary>
        /// Joins the users with '|', so {"a","b"} gives "a|b". An empty first entry adds no
        /// separator: {"", "b"} gives "b". SetLicenseStatus stores the array as given, so a null
        /// array makes this getter throw.
        /// </summary>
        public string Users
        {
            get
            {
                string allUsers = "";
                foreach (string user in _users)
                {
                    if ("" != allUsers)
                        allUsers += "|";
                    allUsers += user;
                }
                return allUsers;
            }
        }

        public uint ProductItemReference { get; }

        public ushort Mask => this.CmContainer.Mask;

        public uint Serial => this.CmContainer.Serial;

        public uint LicenseQuantity { get; }

        public CmLicenseBorrowType LicenseBorrowType { get; }

        public CmTimeExtended EffectiveExpirationTime { get; private set; }

        public uint MaxBorrowSeconds { get; }

        public string Text { get; }

        public CmLicense(CmContainer cmContainer, uint firmCode, uint productCode, uint productItemReference, uint licenseQuantity, uint featureMap, CmLicenseBorrowType licenseBorrowType, uint maxBorrowSeconds, string text, uint borrowedLicenses)
        {
            this.FirmCode = firmCode;
            this.ProductItemReference = productItemReference;
            this.FeatureMap = featureMap;
            this.LicenseQuantity = licenseQuantity;
            this.LicenseBorrowType = licenseBorrowType;
            this.ProductCode = productCode;
            this.MaxBorrowSeconds = maxBorrowSeconds;
            this.CmContainer = cmContainer;
            this.Text = text;
            this.EffectiveExpirationTime = null;
            this._totalLicenses = 0;
            this._availableLicenses = 0;
            this.BorrowedLicenses = borrowedLicenses;
            this._users = new string[0];
        }

        /// <summary>
        /// Builds the container from license.Box. LicenseQuantity, LicenseBorrowType,
        /// MaxBorrowSeconds, Text and BorrowedLicenses keep their defaults.
        /// </summary>
        public CmLicense(License license)
        {
            this.FirmCode = license.FirmCode;
            this.ProductItemReference = license.ProductItemRef;
            this.FeatureMap = license.FeatureMap;
            this.ProductCode = license.ProductCode;
            this.CmContainer = new CmContainer(license.Box);
            this.EffectiveExpirationTime = null;
            this._totalLicenses = 0;
            this._availableLicenses = 0;
            this._users = new string[0];
        }

        /// <summary>
        /// Overwrites all four values at once. Total and available still pass through the IsExpired
        /// check when they are read.
        /// </summary>
        public void SetLicenseStatus(uint totalLicenses, uint availableLicenses, string[] users, uint usedLicenses)
        {
            this._totalLicenses = totalLicenses;
            this._availableLicenses = availableLicenses;
            this._users = users;
            this.UsedLicenses = usedLicenses;
        }

        /// <summary>
        /// Regular expiry and borrow expiry share SetEffectiveTime, so whichever ends first wins no
        /// matter the call order.
        /// </summary>
        public void SetExpirationTime(CodeMeter.CmTime expirationTime)
        {
            this.SetEffectiveTime(expirationTime);
        }

        public void SetUsagePeriod()
        {
            throw new Exception("TODO: Read Usage Period.");
        }

        public void SetBorrowExpirationTime(CodeMeter.CmTime borrowExpirationTime)
        {
            this.SetEffectiveTime(borrowExpirationTime);
        }

        // This function maintains the expiration date - i.e. it returns the earliest date.
        private void SetEffectiveTime(CodeMeter.CmTime cmTime)
        {
            if ((null != cmTime) && (0 != cmTime.SecondsSince01_01_2000))
            {
                if (null == this.EffectiveExpirationTime)
                {
                    this.EffectiveExpirationTime = new CmTimeExtended(cmTime);
                }
                else
                {
                    if (0 == this.EffectiveExpirationTime.SecondsSince01_01_2000)
                    {
                        this.EffectiveExpirationTime = new CmTimeExtended(cmTime);
                    }
                    else
                    {
                        if (this.EffectiveExpirationTime.SecondsSince01_01_2000 > cmTime.SecondsSince01_01_2000)
                        {
                            this.EffectiveExpirationTime = new CmTimeExtended(cmTime);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With no expiration time set, the lifted comparison gives null and 0 &gt;= null is false,
        /// so the license counts as unexpired. Otherwise it is expired when comparing the
        /// expiration with the current local time gives zero or less.
        /// </summary>
        public bool IsExpired => (0 >= this.EffectiveExpirationTime?.CompareTo(new CmTimeExtended(DateTime.Now)));

    #endregion

}
}
