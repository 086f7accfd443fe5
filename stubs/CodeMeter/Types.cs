// Stand-in for the CodeMeter runtime's .NET API that always refuses: the data types its calls would fill; the stand-in never fills them.
using System;

namespace CodeMeter
{
    public class CmAccess
    {
        [Flags] public enum Option { Force = 1, NoUserLimit = 2, SubSystem = 4, CM_ACCESS_SUBSYSTEM = SubSystem, GetProductItemList = 8, StationShare = 0x10,
            EnumNetFilterPerTransport = 0x20, AdvancedParams = 0x40, AccessCached = 0x80, CM_ACCESS_WINLM = 0x100, CM_ACCESS_BLOCK = 0x200 }
    }

    public class CmAccess2
    {
        public CmAccess.Option Ctrl;
        public ushort BoxMask;
        public uint SerialNumber, FirmCode, ProductCode, FeatureCode, ProductItemReference;
        public string Servername;
        public CmCredential Credential;
    }

    public class CmCredential { public string Username; }

    public class CmBoxInfo { public ushort BoxMask, MajorVersion, MinorVersion; public uint SerialNumber, ExtendedSerial; }

    public class CmBoxEntry { public uint FirmUpdateCounter; }

    public class CmBoxEntry2
    {
        public enum Status { CM_BOX_ENTRY_TRANSFER_STATUS_BORROW_LICENSE_EXPIRED = 1, CM_BOX_ENTRY_TRANSFER_STATUS_BORROW_LICENSE_RETURNED = 2 }
        public Status TransferStatus;
        public uint FirmCode, ProductCode, FeatureMap, ProductItemRef, ModuleRef, FirmUpdateCounter, UnitCounter, LicenseQuantity, UsagePeriodLifeTime, LicenseQuantityFlags, TransferSerialNumber;
        public ushort TransferBoxMask;
        public string FirmItemText;
        public CmTime ActivationTime, ExpirationTime, MaintenancePeriodStart, MaintenancePeriodEnd, UsagePeriodStartTime, TransferBorrowExpirationTime;
        public byte[] TransferId;
    }

    public class CmEntryData { public ulong Ctrl; public byte[] Data; public uint DataLen; }

    public enum GlobalEntryOption : ulong { UserData = 0x1, ProductName = 0x2, AdminData = 0x40, MaxGlobalOption = 0xFFFF }

    public static class CmConvert
    {
        public enum GlobalEntryOption { CM_ACCESS_LONG_NAME = 0x2 }
        public static ulong Cast(CodeMeter.GlobalEntryOption option) => (ulong)option;
        public static CodeMeter.GlobalEntryOption ToGlobalEntryOption(this ulong ctrl) => (CodeMeter.GlobalEntryOption)ctrl;
    }

    public class CmBoxStatus { [Flags] public enum Flags { CM_BOX_STATUS_HAS_ERROR = 0x1 } public Flags Status; }

    [Flags] public enum CmBoxStatusFlags { BoxManipulated = 0x8000, BoxExpired = 0x200000 }

    public class CmBoxTime { public CmTime CertifiedTime, BoxTime, SystemTime; }

    public class CmActLicenseInfo2 { public uint FirmCode; public string CmActId; }
    public class CmCloudLicenseInfo { public uint FirmCode, SerialNumber, ExtendedSerial; public string CmActId; }
    public class CmNetInfoCluster { public uint FirmCode, Serial, ProductItemRef, TotalLicenses, UsedLicenses, FreeLicenses; public ushort Mask; }
    public class CmNetInfoUserExt { public uint FirmCode, Serial, ProductItemRef; public ushort Mask; public CmCredential Credential; public string ClientAddress; }
    public class CmFas { public ushort Mask; public uint Serial; }
    public class CmInternalEntryInfo { public uint FirmItemReference; }
    public class CmProgramUpdateProductItem { public uint Ctrl, FirmItemReference; public ushort ProductItemReference; }

    public static class Serializer
    {
        public static int SizeOf(CmProgramUpdateProductItem item) => ToByteArray(item).Length;
        public static byte[] ToByteArray(CmProgramUpdateProductItem item)
        {
            var bytes = new byte[10];
            BitConverter.GetBytes(item.Ctrl).CopyTo(bytes, 0);
            BitConverter.GetBytes(item.FirmItemReference).CopyTo(bytes, 4);
            BitConverter.GetBytes(item.ProductItemReference).CopyTo(bytes, 8);
            return bytes;
        }
    }

    public class CmCrypt
    {
        [Flags] public enum EncryptionCode { EiBox = 1, EiFirm = 2, EpiPi = 4, EpiFi = 8 }
        [Flags] public enum BaseEiBox { TransferProfile = 0x10 }
        [Flags] public enum BaseEiDongle { EiBox = 1, UserLimitCheck = 0x20, ActivationTimeCheck = 0x40 }
    }
    public class CmBaseCrypt { [Flags] public enum Option { Config = 1, EncryptTransfer = 2, ConfigCrypt = 4 } }
    public class CmBaseCrypt2 { public CmBaseCrypt.Option Ctrl; public uint EncryptionCodeOptions; }
    public class CmCrypt2 { public CmBaseCrypt2 BaseCrypt; public byte[] InitKey; }

    public class CmLtRequest { public uint FirmCode; }
    public class CmLtTransfer { [Flags] public enum Option { LT_TRANSFER_NO_TRANSFEX_FORCED = 1 } public Option Ctrl; public CmTime BorrowExpirationTime; }
    public class CmLtTransferOptions
    {
        public enum eTransferType { ServerFeatureBorrowing = 1, LT_TRANSFER_TYPE_BORROW_SERVER = ServerFeatureBorrowing }
        public eTransferType TransferType;
        public uint TransferDepth, MaxBorrowPeriod;
    }
    public class CmLtHistory { public enum HistoryStatus { BorrowOut = 1 } public HistoryStatus Status; public byte[] TransferId; }

    public static class CmLicenseBorrowType { public const int StandardLicense = 0; }

    public class CmTime
    {
        private static readonly DateTime Base = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        public ushort Year, Month, Day, Hours, Minutes, Seconds;
        public uint SecondsSince01_01_2000;

        public CmTime() { SetTime(0); }
        public CmTime(uint seconds) { SetTime(seconds); }
        public CmTime(CmTime other) { SetTime(other.GetTime()); }

        public void SetTime(uint secondsSince2000)
        {
            var t = Base.AddSeconds(secondsSince2000);
            SecondsSince01_01_2000 = secondsSince2000;
            Year = (ushort)t.Year; Month = (ushort)t.Month; Day = (ushort)t.Day;
            Hours = (ushort)t.Hour; Minutes = (ushort)t.Minute; Seconds = (ushort)t.Second;
        }

        public uint GetTime() => SecondsSince01_01_2000 = (uint)Math.Min(uint.MaxValue, Math.Max(0, (GetDateTime() - Base).TotalSeconds));
        public DateTime GetDateTime() => new DateTime(Year, Month, Day, Hours, Minutes, Seconds, DateTimeKind.Utc);
    }
}

public enum WibuCmStatus { CMACTLICENSE = 0x2 }
