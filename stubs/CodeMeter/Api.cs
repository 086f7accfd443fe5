// Stand-in for the CodeMeter runtime's .NET API that always refuses: it holds no containers, opens no handle and grants nothing.
using System;

namespace CodeMeter
{
    public class HCMSysEntry { internal HCMSysEntry() { } }

    public class Api
    {
        [ThreadStatic] private static ErrorCodes2 _lastError;

        /// <summary>
        /// Every call of this stub records AccessRefused (200) as the calling thread's last error
        /// and returns a fixed failure value, whatever the arguments; the CodeMeter runtime answers
        /// from the containers it can reach.
        /// </summary>
        private static T Fail<T>(T result) { _lastError = ErrorCodes2.AccessRefused; return result; }

        /// <summary>
        /// Gives null for every request in this stub, so no handle ever exists and each later call
        /// fails as well; the runtime returns a handle when a matching container is reachable.
        /// </summary>
        public HCMSysEntry CmAccess2(CmAccessOption mode, CmAccess2 access) => Fail<HCMSysEntry>(null);
        public bool CmRelease(HCMSysEntry h) => Fail(false);
        public object CmGetInfo(HCMSysEntry h, CmGetInfoOption option) => Fail<object>(null);
        public CmBoxInfo[] CmGetBoxes(HCMSysEntry h, CmGetBoxesOption option) => Fail(new CmBoxInfo[0]);
        public CmBoxEntry2[] CmGetBoxContents2(HCMSysEntry h, CmGetBoxContentsOption option, uint firmCode, CmBoxInfo box) => Fail(new CmBoxEntry2[0]);
        public string[] CmGetServers(CmGetServersOption option) => Fail(new string[0]);
        public string[] CmGetServers(CmGetServersOption option, out ErrorCodes2 error) { error = ErrorCodes2.AccessRefused; return Fail(new string[0]); }
        /// <summary>
        /// Gives 0.0 in this stub; the runtime reports its own installed version.
        /// </summary>
        public Version CmGetVersion(HCMSysEntry h) => Fail(new Version(0, 0));
        public bool CmSetCertifiedTimeUpdate(HCMSysEntry h, string server) => Fail(false);
        public bool CmCrypt2(HCMSysEntry h, CmCryptOption option, CmCrypt2 parameters, byte[] data) => Fail(false);
        public bool CmProgram(HCMSysEntry h, GlobalProgrammingOption option, byte[] data) => Fail(false);
        public bool CmExecuteRemoteUpdate(HCMSysEntry h, CmExecuteRemoteUpdateOption option, byte[] data, byte[] reserved, out CmFas[] fas) { fas = new CmFas[0]; return Fail(false); }
        public bool CmGetRemoteContextBuffer(HCMSysEntry h, CmGetContextFileOption option, uint[] firmCodes, out string context) { context = ""; return Fail(false); }
        public bool CmLtCreateContext(HCMSysEntry h, CmLtFlags flags, CmLtRequest request, byte[] reserved, out byte[] context) { context = new byte[0]; return Fail(false); }
        public bool CmLtCreateReceipt(HCMSysEntry h, CmLtFlags flags, CmLtRequest request, out byte[] receipt) { receipt = new byte[0]; return Fail(false); }
        public bool CmLtImportUpdate(HCMSysEntry h, CmLtFlags flags, byte[] update) => Fail(false);
        public bool CmLtDoTransfer(HCMSysEntry h, CmLtFlags flags, CmLtTransfer transfer, byte[] request, out byte[] update) { update = new byte[0]; return Fail(false); }
        public bool CmLtConfirmTransfer(HCMSysEntry h, CmLtFlags flags, byte[] receipt) => Fail(false);
        public bool CmLtCleanup(HCMSysEntry h, CmLtCleanupOption option) => Fail(false);
        public ErrorCodes2 CmGetLastErrorCode2() => _lastError;
        public string CmGetLastErrorText() => _lastError == ErrorCodes2.None ? "" : "Access refused: the runtime stand-in holds no containers or licences.";
    }

    public enum ErrorCodes2 : uint
    {
        None = 0, ERR_OKAY = 0, FatalError = 1, AccessRefused = 200, NoUsbDeviceFound = 201, InvalidProfile = 202,
        FunctionNotSupported = 203, StoredValueReachedDefaultVal = 204, ERR_COMM_UNKNOWNDEVICE = 301, ERR_COMM_WRONGPROTOCOL = 302
    }

    public enum CmAccessOption { None, Local, LocalLan, Lan, LanLocal, CM_ACCESS_LOCAL = Local, CM_ACCESS_NETWORK = Lan, CM_ACCESS_LOCALLMADD2 }
    public enum CmGetInfoOption
    {
        CmAccessInfoEx = 1, CM_GET_INFO_OPTION_BOXINFO = CmAccessInfoEx, CmBoxTimeInfo, AllActLicenses, CmCloudInfo,
        BorrowHistory, CM_GET_INFO_OPTION_TRANSFER_HISTORY = BorrowHistory, NetworkCluster, CM_GET_INFO_OPTION_NETINFO_CLUSTER = NetworkCluster,
        NetInfoUnit, CM_GET_INFO_OPTION_NETINFO_USEREXT = NetInfoUnit, AllVendorCodes, CM_GET_INFO_OPTION_LONG_NAME,
        TransferOptions, CM_GET_INFO_OPTION_TRANSFER_OPTIONS = TransferOptions, ActiveProductItem, CM_GET_INFO_OPTION_BOXENTRY2 = ActiveProductItem,
        EntryInfo, AccessInfoEpiData, CM_GET_INFO_OPTION_BOXSTATUS, CM_GET_INFO_OPTION_BOXSTATUSEX3,
        RenewalInfo = 0x10000, Timeinfo = 0x20000, MaintenanceExpirationTime = 0x40000
    }
    public enum CmGetBoxesOption { None, All }
    [Flags] public enum CmGetBoxContentsOption { AvoidDouble = 1, WithEpi = 2, CM_GET_BOX_CONTENTS_HAS_FIRMITEMS = 4, CM_GET_BOX_CONTENTS_MOD_ZERO = 8 }
    [Flags] public enum CmGetServersOption { BroadcastOnly = 1, HttpBroadcastOnly = 2, CM_GETSERVERS_LOCAL_AND_NET_BROADCAST_MULTICAST = 4 }
    public enum CmGetContextFileOption { None }
    public enum CmExecuteRemoteUpdateOption { UpdateCredentialData, VerifyAllData, CM_IMPORTLIF_AUTOCHECK_AND_SEQUENCE }
    public enum GlobalProgrammingOption { Call }
    public enum CmCryptOption { Encrypt, Decrypt, WriteGenericData }
    public enum CmLtFlags { LT_CREATE_PUSH_REQUEST, LT_CREATE_RETURN_REQUEST, LT_CREATE_FSB_REQUEST }
    public enum CmLtCleanupOption { LT_CLEANUP_OPTION_EXPIRED, LT_CLEANUP_OPTION_CLEARALL }
}
