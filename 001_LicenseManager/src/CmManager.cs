/*
 * Wraps the CodeMeter API for the license manager. It finds license servers through the registry
 * and the network, opens access handles to containers (boxes) either locally or over the LAN,
 * reads box contents and the vendor data of each entry, and writes encrypted user data back to a
 * product item. Most methods follow the same pattern: open a handle with CmAccess2, query or
 * program it, then release it, usually in a finally block, with InitCmAccess adding the Force flag
 * to every access it opens. Reloading a license runs through GetBox, GetActId, GetBoxEntries,
 * GetDRAVOLIAEntryData and GetBaseProductLicense, and UpdateSingleLicense chains all of them. The
 * block list and version info are downloaded as XML over HTTP, and a blocklisted container can
 * have its firm access counter driven down, be blocked or be deleted. State shared between calls
 * is the single Api instance, the init key for crypt calls, the Timeout property and the static
 * user-data encryption switch and password.
 */
using CodeMeter;
using LicenseManager.GUI;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace LicenseManager
{
    public class CmManager
    {
        public static readonly byte[] FileBindingKey        = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        // be careful to change the license data encryption as this
        // will invalidate all current licenses
        public static readonly byte[] LicensesDataKey = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// Number of digits of the duration field that follows the activation counter in each
        /// stored activation key. CalculateUserData copies these characters unchanged. For example,
        /// key text "AB" followed by "05" and "030" gives count 05 and duration 030.
        /// </summary>
        public static int DurationLength  = 3;
        /// <summary>
        /// Number of digits of the activation counter that follows the key text. CalculateUserData
        /// parses it, decrements it, and writes it back padded to at least two digits.
        /// </summary>
        public static int NumberOfActivationLength  = 2;

        /// <summary>
        /// The Api instance used by every instance method. GetActId, GetCmBoxList and WriteUserData
        /// create their own Api instead.
        /// </summary>
        private readonly Api _cm;
        public const string BASE_LOG_PATH = @"VisionLicenseManager";
        /// <summary>
        /// Download addresses of the block list and the version info; the program may point them elsewhere.
        /// </summary>
        public static string BlacklistUrl = "https://downloads.example/blacklist/Blacklist.xml";
        public static string VersionInfoUrl = "https://downloads.example/visionSetups/Setups/LICENSEMANAGER/VersionInfo.xml";
        /// <summary>
        /// Init key for every CmCrypt2 call. Each call passes a clone, so any change the call makes
        /// to the array never reaches this field.
        /// </summary>
        private readonly byte[] _cryptInitKey;
        /// <summary>
        /// When true, user data is encrypted with EncryptWithoutCodeMeter before it is written and
        /// decrypted with DecryptWithoutCodeMeter after it is read. Reader and writer must use the
        /// same setting, or the stored bytes will not decode into status, counter and password.
        /// </summary>
        public static bool UseUserDataEncryption = true;
        /// <summary>
        /// Password that, together with Salt, is fed to Rfc2898DeriveBytes to produce the AES key
        /// and IV for user data. Changing it prevents reading user data written with the old value.
        /// </summary>
        public static string UserDataEncryptionPwd = "USER_DATA_PASSWORD_PLACEHOLDER";
        /// <summary>
        /// Fixed 16-byte salt shared by encryption and decryption, so for a given password the
        /// derived key and IV are always the same.
        /// </summary>
        private static readonly byte[] Salt =
            {
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00, 0x00
            };
        /// <summary>
        /// Wait limit for GetBoxes and GetBoxesAsync, and the number of seconds quoted in the
        /// timeout messages. The constructor sets it from the size of the server search list.
        /// </summary>
        public TimeSpan Timeout { get; set; }
        /// <summary>
        /// Text of the most recent CodeMeter error. AllocateHandle refreshes it after every access;
        /// CmCrypt clears it before each crypt call and sets it only when the call fails.
        /// </summary>
        public string LastErrorText { get; private set; }

        public CmManager(byte[] cryptInitKey = default(byte[]))
        {
            _cm = new Api();
            // Allows 100 seconds per server in the search list, with 100 seconds when the list is
            // empty. For example, three servers give 300 seconds. The registry is read twice here.
            Timeout = GetServerSearchList().Count > 0 ? TimeSpan.FromSeconds(GetServerSearchList().Count * 100) : TimeSpan.FromSeconds(100);
            // A null argument, which is the default, selects LicensesDataKey.
            _cryptInitKey = cryptInitKey ?? LicensesDataKey;
        }

        /// <summary>
        /// Reads the first four bytes as a little-endian UInt32, so {0x0A, 0x00, 0x00, 0x00} gives
        /// 10. On a big-endian machine the caller's array is reversed in place first, so callers
        /// pass exactly four bytes, as the quantity case in GetDRAVOLIAEntryData does.
        /// </summary>
        public static UInt32 BytesToUint(byte[] littleEndianBytes)
        {
            //Try to mimic the endian behaviour of little endian bitconverter in case that littleEndianBytes is using big endian data
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(littleEndianBytes);
            //Convert the little endian byte array to an unsigned integer 32

            return BitConverter.ToUInt32(littleEndianBytes, 0);
        }
        

        /// <summary>
        /// Collects the Address value of each subkey under the CodeMeter server search list key, in
        /// case-insensitive name order. The result is an empty list when the key is missing. A
        /// subkey that cannot be opened or read is skipped; a subkey that has no Address value adds
        /// null.
        /// </summary>
        public static List<string> GetServerSearchList()
        {
            List<string> list = new List<string>();
            // The 64-bit view is requested explicitly, so a 32-bit process reads the same key as
            // the 64-bit service. Each key is closed after reading, so a later call sees changes
            // made by the command-line tool.
            using var localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            using var serverSearchListKey =
                localMachineKey.OpenSubKey("SOFTWARE\\WIBU-SYSTEMS\\CodeMeter\\Server\\CurrentVersion\\ServerSearchList");
            if (serverSearchListKey != null)
            {
                string[] subKeyNames = serverSearchListKey.GetSubKeyNames();
                // In name order, as Windows gives them (Mono's registry does not sort them).
                Array.Sort(subKeyNames, StringComparer.OrdinalIgnoreCase);
                foreach (string name in subKeyNames)
                {
                    try
                    {
                        using var serverKey = serverSearchListKey.OpenSubKey(name);
                        list.Add((string)serverKey.GetValue("Address"));
                    }
                    catch (Exception)
                    { }
                }
            }
            return list;
        }

        /// <summary>
        /// Decides whether host names this machine. It is true if the text equals a unicast address
        /// of any network interface, or if any address host resolves to is loopback or one of the
        /// addresses of this machine's own host name. Any exception, such as a failed DNS lookup or
        /// a null host, gives false.
        /// </summary>
        public static bool IsLocalIpAddress(string host)
        {
            string checkHost = host;
            // "local host" with a space is the spelling that AllocateHandle and GetAccessMode also
            // treat as local; DNS needs "localhost".
            if (host == "local host")
            {
                checkHost = "localhost";
            }

            try
            {
                IPAddress[] hostIPs = Dns.GetHostAddresses(checkHost);
                IPAddress[] localIPs = Dns.GetHostAddresses(Dns.GetHostName());

                // check all network interface for matching ip addresses
                foreach (NetworkInterface netInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    IPInterfaceProperties netInterfaceProps= netInterface.GetIPProperties();
                    // check all unicast ip address (both v4 and v6) for matches
                    foreach (UnicastIPAddressInformation unicastIp in netInterfaceProps.UnicastAddresses)
                    {
                        // Exact text comparison, so IPv6 text has to match the form ToString
                        // produces, including any scope id.
                        if (host == unicastIp.Address.ToString())
                            return true;
                    }
                }
                // compare hostIP with localhost
                foreach (IPAddress hostAddress in hostIPs)
                {
                    // is loopback adress?
                    if (IPAddress.IsLoopback(hostAddress))
                    {
                        return true;
                    }

                    // compare hostIP with every localIP
                    foreach (IPAddress localAddress in localIPs)
                    {
                        if (hostAddress.Equals(localAddress))
                        {
                            return true;
                        }
                    }
                }
            }
            catch
            {}
            return false;
        }


        /// <summary>
        /// True for "localhost" in any letter case, or for any text IPAddress.TryParse accepts;
        /// host names give false. Unlike IsLocalIpAddress, "local host" with a space is not
        /// accepted.
        /// </summary>
        public static bool IsIpAddressOrLocalhost(string server)
        {
            if (server.ToLowerInvariant() == "localhost")
            {
                return true;
            }
            return IPAddress.TryParse(server, out _);
        }

        /// <summary>
        /// True only when the search list is non-empty and every entry is an IP address or
        /// localhost. _GetServerNamesFromCmManager uses this to decide whether to set
        /// BroadcastOnly.
        /// </summary>
        public static bool ServerSearchListContainsOnlyIpAdresses() 
        {
            List<string> list = GetServerSearchList();
            if (list.Count == 0)
            {
                return false;
            }
            return list.All(IsIpAddressOrLocalhost);
        }
        
        /// <summary>
        /// Asks CodeMeter for reachable servers, always with HttpBroadcastOnly and with
        /// BroadcastOnly added when the search list is empty or holds a host name. Spaces are
        /// stripped from every returned name. Any exception yields an empty array, the same result
        /// as finding no servers.
        /// </summary>
        private string[] _GetServerNamesFromCmManager()
        {
            try
            {
                ulong opt = ServerSearchListContainsOnlyIpAdresses() ? 0UL : (ulong)CmGetServersOption.BroadcastOnly;
                // HTTP broadcast is always used, broadcast only if the list contains not only ip addresses
                opt |= (ulong)CmGetServersOption.HttpBroadcastOnly;
                // discard whitespaces: internal host names might be returned with whitespaces
                return _cm.CmGetServers((CmGetServersOption)opt, out _).Select(
                    s => s.Replace(" ", string.Empty)).ToArray();
            }
            catch(Exception)
            {
                return new string[0];
            }
        }

        /// <summary>
        /// Synchronous search with no time limit of its own; GetServerNamesAsync runs
        /// GetServerNamesWorker instead so that it can add a timeout.
        /// </summary>
        public string[] GetServerNames()
        {
            return _GetServerNamesFromCmManager();
        }

        private string[] GetServerNamesWorker()
        {
            return _GetServerNamesFromCmManager();
        }

        /// <summary>
        /// Opens a handle to one product code in the given container for firm-item work, with Force
        /// and NoUserLimit added to the access. Returns null and writes a log line when the
        /// container's firm code is 0 or when CodeMeter refuses the access.
        /// </summary>
        private HCMSysEntry GetHandleProductFirmItem(CmContainer container, uint productCode, Logger logger)
        {
            if (container.Firmcode == 0)
            {
                logger.Info($"  Info: Invalid entry (firmcode) in blacklist {container.Mask}-{container.Serial}");
                return null;
            }

            var accessData = new CmAccess2
            {
                BoxMask = container.Mask,
                SerialNumber = container.Serial,
                FirmCode = container.Firmcode,
                ProductCode = productCode
            };
            accessData.Ctrl |= CmAccess.Option.Force;
            accessData.Ctrl |= CmAccess.Option.NoUserLimit;

            // Choice of mode: a container without a server gives LocalLan; a server whose address
            // IsLocalIpAddress rejects gives Lan with that address as server name; a local server
            // keeps Local.
            var accessMode = CmAccessOption.Local;
            if (container.Server == null)
            {
                accessMode = CmAccessOption.LocalLan;
            }
            else if (!IsLocalIpAddress(container.Server.IpAddress))
            {
                accessMode = CmAccessOption.Lan;          // remote
                accessData.Servername = container.Server.IpAddress;
                accessData.FirmCode = container.Firmcode;
            }
            var hcmse= _cm.CmAccess2(accessMode, accessData);
            if (hcmse == null)
            {
                logger.Info($"  Info: GetHandleProductFirmItem: No CmAccess with Container {container.Mask}-{container.Serial} and ProductCode: {container.Firmcode}:{productCode}");
            }
            return hcmse;
        }

        /// <summary>
        /// Tries product codes 900000000, 10000, 20000, 30000 and 70000 in that order and returns
        /// the first handle that opens, or null if none does. Each failed attempt logs its own
        /// line, so a complete miss writes five lines after the header.
        /// </summary>
        private HCMSysEntry GetHandleForFirmItemLocking(CmContainer container, Logger logger)
        {
            logger.Info("GetHandleForFirmItemLocking");
            var hcmse = GetHandleProductFirmItem(container, 900000000, logger);
            if (hcmse != null)
            {
                return hcmse;
            }
            hcmse = GetHandleProductFirmItem(container, 10000, logger);
            if (hcmse != null)
            {
                return hcmse;
            }
            hcmse = GetHandleProductFirmItem(container, 20000, logger);
            if (hcmse != null)
            {
                return hcmse;
            }
            hcmse = GetHandleProductFirmItem(container, 30000, logger);
            if (hcmse != null)
            {
                return hcmse;
            }
            hcmse = GetHandleProductFirmItem(container, 70000, logger);
            if (hcmse != null)
            {
                return hcmse;
            }

            return null;
        }

        /// <summary>
        /// Downloads BlacklistUrl in a thread-pool task and deserializes the body as a Blacklist.
        /// The body is parsed whatever the HTTP status. Network and XML errors surface as a faulted
        /// task. logger may be null here, unlike in ProcessBlacklist.
        /// </summary>
        public Task<Blacklist> ReadBlacklistFromServer(Logger logger)
        {
            logger?.Info("ReadBlacklistFromServer");
            // A new HttpClient is created for each call and disposed when it is done.
            return Task.Run(async () =>
            {
                    using HttpClient client = new HttpClient();
                    using var response = await client.GetAsync(BlacklistUrl);
                    var mytext = await response.Content.ReadAsStringAsync();

                    // Ignore skips DTD declarations, whereas the default Prohibit setting would
                    // throw an XmlException on them.
                    XmlReaderSettings xmlReaderSettings = new XmlReaderSettings
                    {
                        DtdProcessing = DtdProcessing.Ignore
                    };
                    using var textReader = XmlReader.Create(new StringReader(mytext), xmlReaderSettings);

                    XmlSerializer serializer = new XmlSerializer(typeof(Blacklist));
                    var blacklist=(Blacklist)serializer.Deserialize(textReader);
                    return blacklist;
            });
        }

        /// <summary>
        /// Makes one CmCrypt2 WriteGenericData call on a firm-item handle with the options set
        /// below, a 16-byte buffer and a clone of the init key. Returns the last CodeMeter error
        /// code after the call, or FatalError if an exception is thrown. ResetFirmAccessCounter
        /// stops as soon as this returns StoredValueReachedDefaultVal.
        /// </summary>
        private ErrorCodes2 DecrementFirmAccessCounter(HCMSysEntry hcmse, CmContainer container, Logger logger)
        {
            logger.Info($"DecrementFirmAccessCounter: Serial {container.Mask}-{container.Serial}@{container.Firmcode}");
            try
            {
                var cryptData = new CmBaseCrypt2();
                cryptData.Ctrl |= CmBaseCrypt.Option.Config;
                cryptData.Ctrl |= CmBaseCrypt.Option.EncryptTransfer;
                cryptData.EncryptionCodeOptions |= (uint)CodeMeter.CmCrypt.EncryptionCode.EiBox;  // unique code!, the box itself contains a modifier (0)
                cryptData.EncryptionCodeOptions |= (uint)CodeMeter.CmCrypt.EncryptionCode.EiFirm;
                cryptData.EncryptionCodeOptions |= (uint)CodeMeter.CmCrypt.EncryptionCode.EpiPi;  // the stored productItem
                cryptData.EncryptionCodeOptions |= (uint)CodeMeter.CmCrypt.EncryptionCode.EpiFi;
                cryptData.EncryptionCodeOptions |= (uint)CodeMeter.CmCrypt.BaseEiBox.TransferProfile;
                var cryptParm = new CmCrypt2
                {
                    BaseCrypt = cryptData,
                    InitKey = (byte[])_cryptInitKey.Clone(),
                };

                var byteArray = new byte[16];
                var result = _cm.CmCrypt2(hcmse, CmCryptOption.WriteGenericData, cryptParm, byteArray);

                // Read directly after the call, so the logged code belongs to this CmCrypt2 call
                // and not to a later one.
                var errorCode = _cm.CmGetLastErrorCode2();
                logger.Info($"  Info: DecrementFirmAccessCounter -> ErrorCode: {(uint)errorCode}: {errorCode.ToString()}");
                if (result)
                {
                    return errorCode;
                }
                else
                {
                    return _cm.CmGetLastErrorCode2();
                }
            }
            catch (System.Exception)
            {
                return ErrorCodes2.FatalError;
            }
        }

        /// <summary>
        /// Opens a firm-item handle through GetHandleForFirmItemLocking, then calls
        /// DecrementFirmAccessCounter until it reports StoredValueReachedDefaultVal, which returns
        /// true. Returns false when no handle opens or after the loop runs out. Elapsed time is
        /// logged on both paths.
        /// </summary>
        private bool ResetFirmAccessCounter(CmContainer container, Logger logger)
        {
            logger.Info($"ResetFirmAccessCounter: Serial {container.Mask}-{container.Serial}@{container.Firmcode}");
            var sw = System.Diagnostics.Stopwatch.StartNew();
            var hcmse = GetHandleForFirmItemLocking(container, logger);
            if (hcmse != null)
            {
                // The loop is capped at 200 attempts, each one a CodeMeter round trip, so a
                // container that never reaches the default value costs 200 calls.
                for (int i = 0; i < 200; i += 1)
                {
                    var result = DecrementFirmAccessCounter(hcmse, container, logger);
                    if (result == ErrorCodes2.StoredValueReachedDefaultVal)
                    {
                        logger.Info($"ResetFirmAccessCounter returns in {sw.ElapsedMilliseconds} Milliseconds");
                        return true;
                    }
                }
            }
            logger.Info($"ResetFirmAccessCounter returns in {sw.ElapsedMilliseconds} Milliseconds after {200} tries");
            return false;
        }
        /// <summary>
        /// Lets WibuLicenseManager fill in the container status for FIRM_CODE, then records whether
        /// the container grants product code 87 under that firm code.
        /// </summary>
        public void FillBoxStatus(ref CmContainer cmContainer)
        {
            var wibu = new WibuLicenseManager(Definitions.FIRM_CODE);

            wibu.FillBoxStatus(ref cmContainer);
            // IsVisonWhateverContainer opens its access in Local mode, so this probe only finds
            // product 87 in containers reachable through the local CodeMeter.
            cmContainer.IsVisionWhateverCloudContainer = IsVisonWhateverContainer(cmContainer.BoxInfo, Definitions.FIRM_CODE, 87);
        }

        /// <summary>
        /// Listing and status come entirely from WibuLicenseManager for FIRM_CODE.
        /// </summary>
        public CmContainer[] ListAllLocalCmContainers()
        {
            var wibu = new WibuLicenseManager(Definitions.FIRM_CODE);
            return wibu.ListAllLocalCmContainersWithStatus();
        }

        /// <summary>
        /// Matches every container WibuLicenseManager reports against the block list, then applies
        /// each action enabled both on the list as a whole and on the entry: reset the firm access
        /// counter, block, or, for firm code 6000459 only, delete. containerToBlock gets one item
        /// per applied action, so a container with two actions appears twice.
        /// </summary>
        public void ProcessBlacklist(Blacklist blacklist, out List<CmContainer> containerToBlock, Logger logger)
        {
            logger.Info("ProcessBlacklist...");
            var sw = System.Diagnostics.Stopwatch.StartNew();
            containerToBlock = new List<CmContainer>();

            var wibu = new WibuLicenseManager(6000459);
            var availableContainers = wibu.ListAllPotentialContainersWithFirmcodes();
            foreach (var availableContainer in availableContainers)
            {
                // Matching compares availableContainer.ToString() with No, and the firm codes as
                // well, so No must be written in the same text form.
                var blackListEntry =
                    blacklist.Container.FirstOrDefault(
                        c => c.No == availableContainer.ToString() && c.Firmcode == availableContainer.Firmcode);
                if (blackListEntry != null)
                {
                    // The container that is reset, listed and deleted is this new object built
                    // from the block list entry, not the discovered one.
                    var blockedContainer = new CmContainer(blackListEntry);
                    if (blacklist.ResetFirmAccessCounter && blackListEntry.ResetFirmAccessCounter)
                    {
                        containerToBlock.Add(blockedContainer);
                        logger.Info($"   Added to local blocklist: {blockedContainer.Serial}");
                        if(ResetFirmAccessCounter(blockedContainer, logger))
                        {
                            // Set on the discovered container only after a reset that reached the
                            // default value; a false result leaves it unchanged.
                            availableContainer.FACIsNull = true;
                        }
                    }
                    if (blacklist.BlockContainer && blackListEntry.BlockContainer)
                    {
                        containerToBlock.Add(blockedContainer);
                        logger.Info($"   Added to local blocklist: {blockedContainer.Serial}");
                    }
                    if (blacklist.RemoveContainer && blackListEntry.RemoveContainer && blackListEntry.Firmcode == 6000459)
                    {
                        containerToBlock.Add(blockedContainer);
                        logger.Info($"   Added to local blocklist: {blockedContainer.Serial}");
                        // The delete results are discarded, and the following log line is written
                        // whether or not the delete succeeded.
                        LicenseAdminDialog.DeleteUFCContainer(blockedContainer, out _, out _);
                        logger.Info($"   Try to delete container: {blockedContainer.Serial}");
                    }
                }
            }
            logger.Info($"ProcessBlacklist... SUCCEEDED in {sw.ElapsedMilliseconds}ms");
        }

        /// <summary>
        /// Races the server search in the thread pool against a fixed 10-second delay. If the delay
        /// finishes first, a TimeoutException is thrown and the search keeps running in the
        /// background. Cancelling ct ends the delay early, and that also takes the timeout branch.
        /// </summary>
        public async Task<string[]> GetServerNamesAsync(CancellationToken ct)
        {
            
            Task timeout = Task.Delay(10 * 1000, ct);
            Task<string[]> cmTask = Task.Run(GetServerNamesWorker, ct);
            if (await Task.WhenAny(timeout, cmTask) == timeout)
            {
                throw new TimeoutException(SharedResources.Properties.Resources.MsgBoxText_cannot_find_cm_servers + " " + string.Format(SharedResources.Properties.Resources.MsgBoxText_network_timeout, Timeout.TotalSeconds));
            }
            // cmTask has completed at this point, so Result does not block.
            return cmTask.Result;
        }

        /// <summary>
        /// Opens a SubSystem access to one box, with Force added by InitCmAccess. Addresses
        /// IsLocalIpAddress accepts use Local; any other name, including one that fails to resolve,
        /// uses Lan with the server name set. Callers treat a null result as failure.
        /// </summary>
        private HCMSysEntry GetBoxHCMSysEntry(string serverName, UInt16 boxMask, UInt32 serialNumber, uint firmCode)
        {
            var accessData = new CmAccess2 {  
                                Ctrl = CmAccess.Option.SubSystem,
                                BoxMask = boxMask,
                                SerialNumber = serialNumber,
                                FirmCode = firmCode
            };

            var accessMode = CmAccessOption.Local;
            // only set servername if we have to connect to a remote codemeter.exe
            if(!IsLocalIpAddress(serverName))
            {
                accessData.Servername = serverName;
                accessMode = CmAccessOption.Lan;            // remote
            }

            return InitCmAccess(accessMode, accessData);            
        }

        /// <summary>
        /// Returns the box's CmAccessInfoEx information as CmBoxInfo, or null when the box cannot
        /// be opened. The handle is released even when the query throws.
        /// </summary>
        public CmBoxInfo GetBox(string serverName, UInt16 boxMask, UInt32 serialNumber, UInt32 firmCode)
        {
            var hcmse = GetBoxHCMSysEntry(serverName, boxMask, serialNumber, firmCode);
            if (hcmse != null)
            {
                try
                {
                    return (CmBoxInfo)_cm.CmGetInfo(hcmse, CmGetInfoOption.CmAccessInfoEx);
                }
                finally
                {
                    _cm.CmRelease(hcmse);
                }
            }
            return null;
        }

        /// <summary>
        /// Same pattern as GetBox, reading the box's time information instead.
        /// </summary>
        public CmBoxTime GetBoxTimes(string serverName, UInt16 boxMask, UInt32 serialNumber, UInt32 firmCode)
        {
            var hcmse = GetBoxHCMSysEntry(serverName, boxMask, serialNumber, firmCode);
            if (hcmse != null)
            {
                try
                {
                    return (CmBoxTime)_cm.CmGetInfo(hcmse, CmGetInfoOption.CmBoxTimeInfo);
                }
                finally
                {
                    _cm.CmRelease(hcmse);
                }
            }
            return null;
        }

        /// <summary>
        /// Requests a certified time update for the box and returns the API's result; false when
        /// the box cannot be opened.
        /// </summary>
        public bool UpdateCertifiedTime(string serverName, UInt16 boxMask, UInt32 serialNumber, UInt32 firmCode)
        {
            var hcmse = GetBoxHCMSysEntry(serverName, boxMask, serialNumber, firmCode);
            if (hcmse != null)
            {
                try
                {
                    return _cm.CmSetCertifiedTimeUpdate(hcmse, "cmtime.codemeter.com");
                }
                finally
                {
                    _cm.CmRelease(hcmse);
                }
            }
            return false;
        }

        /// <summary>
        /// The update runs in the thread pool, and its handle comes from a first attempt under
        /// FIRM_CODE_2015 with a second attempt under FIRM_CODE.
        /// </summary>
        public async Task<bool> UpdateCertifiedTimeAsync(string serverName, CmBoxInfo boxInfo, Logger logger)
        {
            logger.Info($"***UpdateCertifiedTime for {boxInfo.BoxMask}-{boxInfo.SerialNumber} on server {serverName}");
            var hcmse = GetBoxHCMSysEntry(serverName, boxInfo.BoxMask, boxInfo.SerialNumber, Definitions.FIRM_CODE_2015);
            if (hcmse == null)
            { // HACK: if fc 100321 fails, use 6000459
                hcmse = GetBoxHCMSysEntry(serverName, boxInfo.BoxMask, boxInfo.SerialNumber, Definitions.FIRM_CODE);

            }
            if (hcmse != null)
            {
                try
                {
                    // finally runs only after the awaited task completes, so the handle stays open
                    // for the whole update.
                    return await Task.Run(() => _cm.CmSetCertifiedTimeUpdate(hcmse, "cmtime.codemeter.com"));
                }
                finally
                {
                    _cm.CmRelease(hcmse);
                }
            }
            return false;
        }

        
        /// <summary>
        /// Uses its own Api and a LanLocal access with empty credentials, Force and NoUserLimit to
        /// read every activation license of the box under firm code 6000459. Returns CmActId only
        /// when the information is non-null and reports firm code 6000459, otherwise null. The
        /// handle is released before the result is checked, and the elapsed time goes to Trace.
        /// </summary>
        public static string GetActId(CmBoxInfo boxInfo)
        {
            var sw = Stopwatch.StartNew();
            
            Api cm = new Api();
            var cred = new CmCredential();  // empty credentials -- operator rights
            var access = new CmAccess2 { Credential = cred, Ctrl = CmAccess.Option.NoUserLimit | CmAccess.Option.Force, FirmCode = 6000459, BoxMask = boxInfo.BoxMask, SerialNumber = boxInfo.SerialNumber };
            var hcmse = cm.CmAccess2(CmAccessOption.LanLocal, access);
            var actLicInfo = (CmActLicenseInfo2)cm.CmGetInfo(hcmse, CmGetInfoOption.AllActLicenses);
            cm.CmRelease(hcmse);

            

            if (actLicInfo != null && actLicInfo.FirmCode == 6000459)
            {
                Trace.WriteLine($"***GetActId {boxInfo.SerialNumber}  result {actLicInfo.CmActId} in {sw.ElapsedMilliseconds}ms");
                return actLicInfo.CmActId;
            }
            Trace.WriteLine($"***GetActId {boxInfo.SerialNumber} result null in {sw.ElapsedMilliseconds}ms");
            return null;
        }

        /// <summary>
        /// Same race as GetServerNamesAsync, but the limit is the Timeout property. On timeout the
        /// box search continues in the thread pool and its result is dropped.
        /// </summary>
        public async Task<CmBoxInfo[]> GetBoxesAsync(string serverName, CancellationToken ct)
        {
            var boxes = new CmBoxInfo[0];

            // The TimeSpan is truncated to whole milliseconds as an int; 300 seconds becomes
            // 300000.
            Task timeout = Task.Delay((int)Timeout.TotalMilliseconds, ct);
            Task<CmBoxInfo[]> cmTask = Task.Run(() => GetBoxesThread(serverName), ct);
            if (await Task.WhenAny(timeout, cmTask) == timeout)
            {
                throw new TimeoutException($"{string.Format(SharedResources.Properties.Resources.MsgBoxText_cannot_find_cm_boxes_on_host, License.GetNotNullServerName(serverName))} {string.Format(SharedResources.Properties.Resources.MsgBoxText_network_timeout, Timeout.TotalSeconds)}");
            }
            return cmTask.Result;
        }

        /// <summary>
        /// Get all containers from the given host server
        /// </summary>
        /// <param name="serverName">Host, where the containers are stored</param>
        public CmBoxInfo[] GetBoxes(string serverName)
        {
            // GetBoxesThread runs on a dedicated thread that is given at most Timeout to finish;
            // the captured variable keeps this empty default unless the thread completes in time.
            var boxes = new CmBoxInfo[0];

            var t = new Thread(delegate()
            {
                boxes = GetBoxesThread(serverName);
            });
            t.Start();
            t.Join(Timeout);
            if (t.IsAlive)
            {
                t.Abort();
                throw new TimeoutException($"{string.Format(SharedResources.Properties.Resources.MsgBoxText_cannot_find_cm_boxes_on_host, License.GetNotNullServerName(serverName))} {string.Format(SharedResources.Properties.Resources.MsgBoxText_network_timeout, Timeout.TotalSeconds)}");
            }
            return boxes;
        }

        /// <summary>
        /// True when a Local access with operator credentials and NoUserLimit (Force is added by
        /// InitCmAccess) opens for this firm and product code on the box. The handle is released at
        /// once, so the result only reports that the product is present.
        /// </summary>
        public bool IsVisonWhateverContainer(CmBoxInfo boxInfo, uint firmCode, uint productCode)
        {
            var cmc = new CmCredential();// credential for operator
            var cmacc = new CmAccess2 { Credential = cmc, Ctrl = CmAccess.Option.NoUserLimit, FirmCode = firmCode, ProductCode = productCode, BoxMask = boxInfo.BoxMask, SerialNumber = boxInfo.SerialNumber };
            var hcmse = InitCmAccess(CmAccessOption.Local, cmacc);
            if(hcmse != null)
            {
                _cm.CmRelease(hcmse);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Static variant with its own Api that lists every box visible to the local CodeMeter
        /// subsystem; unlike GetBoxesThread it has no choice of server.
        /// </summary>
        public static CmBoxInfo[] GetCmBoxList()
        {
            Api cm = new Api();
            var cmasso = CmAccessOption.Local;
            var cmacc = new CmAccess2 { Ctrl = CmAccess.Option.SubSystem };
            var hcmse = cm.CmAccess2(cmasso, cmacc);

            var boxList = cm.CmGetBoxes(hcmse, CmGetBoxesOption.All);
            cm.CmRelease(hcmse);
            return boxList;
        }

        /// <summary>
        /// Thread worker needed for the timeout
        /// </summary>
        /// <param name="serverName"></param>
        /// <returns></returns>
        public CmBoxInfo[] GetBoxesThread(string serverName)
        {
            // An empty or null server name means the local subsystem, and any other name means
            // Lan. Any exception leaves this empty array as the result.
            var boxList = new CmBoxInfo[0];
            try
            {
                var cmacc = new CmAccess2 { Ctrl = CmAccess.Option.SubSystem };   // mustn't set fc, pc or ei - discover all
                var cmasso = CmAccessOption.Local;
                if (!String.IsNullOrEmpty(serverName))
                {
                    cmacc.Servername = serverName;
                    cmasso = CmAccessOption.Lan;
                }

                var hcmse = InitCmAccess(cmasso, cmacc);

                if (hcmse != null)
                {
                    try
                    {
                        boxList = _cm.CmGetBoxes(hcmse, CmGetBoxesOption.All);
                    }
                    finally
                    {
                        _cm.CmRelease(hcmse);
                    }
                }
            }
            catch (System.Exception)
            {
                // ignore
            }
            return boxList;
        }

        /// <summary>
        /// Opens a GetProductItemList access (LocalLan, with Force) to the box under firmCode and
        /// reads its contents with AvoidDouble and WithEpi. The result is empty when the access
        /// fails. Timings for each step go to Trace.
        /// </summary>
        public CmBoxEntry2[] GetAllBoxEntriesByFirmCode(CmBoxInfo boxInfo, string server, uint firmCode)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            // Create handle and TCP connection between Vision Client and the found License box
            var cmacc2 = new CmAccess2
            {
                Ctrl = CmAccess.Option.GetProductItemList,
                BoxMask = boxInfo.BoxMask,
                SerialNumber = boxInfo.SerialNumber,
                FirmCode = firmCode,
                Servername = server
            };

            var hcmse = InitCmAccess(CmAccessOption.LocalLan, cmacc2);
            CmBoxEntry2[] allProductBoxEntries = new CmBoxEntry2[0];
            if (hcmse != null)
            {
                var swcmget = System.Diagnostics.Stopwatch.StartNew();
                try
                {
                    allProductBoxEntries = _cm.CmGetBoxContents2(hcmse, CmGetBoxContentsOption.AvoidDouble | CmGetBoxContentsOption.WithEpi, cmacc2.FirmCode, boxInfo);
                    Trace.WriteLine($" Box {boxInfo.SerialNumber}:  CmGetBoxContents2 took {swcmget.ElapsedMilliseconds}ms");
                }
                finally
                {
                    _cm.CmRelease(hcmse);
                }
            }
            {
                var swllnf = System.Diagnostics.Stopwatch.StartNew();
                var validFeatureMaps =
                    allProductBoxEntries.Select((boxEntry) => boxEntry.FeatureMap).ToArray();
                Trace.WriteLine($" Box {boxInfo.SerialNumber}: {allProductBoxEntries.Length} boxEntries before license number filter: {swllnf.ElapsedMilliseconds}ms");
                // Sorting groups entries by feature map with product codes ascending inside each
                // group. For example, (FM 5, PC 20010), (FM 3, PC 20000) and (FM 5, PC 20000)
                // become (3, 20000), (5, 20000), (5, 20010).
                allProductBoxEntries =
                    allProductBoxEntries.Where((boxEntry) => validFeatureMaps.Contains(boxEntry.FeatureMap))
                        .OrderBy(be => be.FeatureMap).ThenBy((be) => be.ProductCode).ToArray();

                Trace.WriteLine($" Box {boxInfo.SerialNumber}: {allProductBoxEntries.Length} boxEntries after license number filter: {swllnf.ElapsedMilliseconds}ms");
            }
            Trace.WriteLine($"**GetAllBoxEntriesByFirmCode Box {boxInfo.SerialNumber}: {allProductBoxEntries.Length} boxEntries in {sw.ElapsedMilliseconds}ms");
            return allProductBoxEntries;
        }

        /// <summary>
        /// Accepts only base product codes, which are multiples of 10000: 20000 passes, while 20010
        /// throws ArgumentException before the box is read.
        /// </summary>
        public CmBoxEntry2[] GetBoxEntries(CmBoxInfo boxInfo, string server, ProductFilter baseProductFilter, uint firmCode)
        {
            if (baseProductFilter.ProductCode % 10000 != 0)
            {
                throw new ArgumentException($"baseProductCode ({baseProductFilter}) must end with '0000'");
            }
            return this.GetBoxEntriesFiltered(boxInfo, server, baseProductFilter, firmCode);
        }

        /// <summary>
        /// Reads every entry under the firm code, then narrows them with
        /// FilterCMBoxEntriesByProduct.
        /// </summary>
        private CmBoxEntry2[] GetBoxEntriesFiltered(CmBoxInfo boxInfo, string server, ProductFilter baseProductFilter, uint firmCode)
        {
            CmBoxEntry2[] allProductBoxEntries = GetAllBoxEntriesByFirmCode(boxInfo, server, firmCode);
            allProductBoxEntries = FilterCMBoxEntriesByProduct(allProductBoxEntries, boxInfo, baseProductFilter);
            return allProductBoxEntries;
        }

        /// <summary>
        /// Filters in two passes. The first collects the feature maps of entries whose product code
        /// equals the base code and that pass the filter's file-binding check; because of the
        /// &amp;&amp; short-circuit, only those base entries have their vendor data read through
        /// GetDRAVOLIAEntryData, one access each. The second keeps every entry whose feature map is
        /// in that set and whose product code the filter accepts as in range. For example, with
        /// base 20000, (FM 9, 20010) is dropped when FM 9 has no 20000 entry. The output is sorted
        /// by feature map, then product code.
        /// </summary>
        public CmBoxEntry2[] FilterCMBoxEntriesByProduct(CmBoxEntry2[] cmBoxEntriesIn, CmBoxInfo boxInfo, ProductFilter baseProductFilter)
        {
            Stopwatch sw= Stopwatch.StartNew();
            if (baseProductFilter.ProductCode % 10000 != 0)
            {
                throw new ArgumentException($"baseProductCode ({baseProductFilter}) must end with '0000'");
            }

            var validFeatureMaps =
                cmBoxEntriesIn.Where((boxEntry) => boxEntry.ProductCode == baseProductFilter.ProductCode && baseProductFilter.MatchesWithFileBinding(boxEntry.ProductCode, boxEntry.FeatureMap, GetDRAVOLIAEntryData(boxEntry, boxInfo))).Select((boxEntry) => boxEntry.FeatureMap).ToArray();
            var filteredBoxEntries =
              cmBoxEntriesIn.Where((boxEntry) => validFeatureMaps.Contains(boxEntry.FeatureMap) && baseProductFilter.InProductCodeRange(boxEntry.ProductCode)).OrderBy(be => be.FeatureMap).ThenBy((be) => be.ProductCode).ToArray();
            Trace.WriteLine($"**FilterCMBoxEntriesByProduct by {baseProductFilter} before  Filter {cmBoxEntriesIn.Length} boxEntries after Filter {filteredBoxEntries.Length} boxEntries in {sw.ElapsedMilliseconds}ms");
            return filteredBoxEntries;
        }

        /// <summary>
        /// Builds a License from a base entry and registers it in baseLicenses under the feature
        /// map text followed by the product code text. Returns null with a message when that pair
        /// is already registered or when a required suite is missing, and null without a message
        /// when the filter rejects the license. For suites, quantity, dates, borrow expiry and file
        /// binding are copied from the suite entry.
        /// </summary>
        public License GetBaseProductLicense(CmProduct curProduct, string server, CmBoxInfo boxInfo, uint firmUpdateCounter, Dictionary<string, License> baseLicenses, ProductFilter productFilter, ref string message, string actId)
        {
            License product = new License(curProduct, server, boxInfo.SerialNumber, boxInfo.BoxMask, firmUpdateCounter, actId);

            // A second base entry with the same feature map and product code is rejected, so each
            // license number is registered once per product code.
            foreach (KeyValuePair<string, License> licensePair in baseLicenses)
            {
                if (licensePair.Value.FeatureMap == product.FeatureMap &&
                    licensePair.Value.ProductCode == product.ProductCode)
                {
                    message = $"License number {product.FeatureMap} is used more than once.";
                    return null;
                }
            }

            // backward compatibility for suite licenses wo/ suite license data
            if (curProduct.ProductCode == StaticProductInformation.Suite.ProductCode)
            {
                // A suite entry uses its own feature map as its suite number, so the lookup below
                // finds that same entry.
                curProduct.SuiteLiNo = curProduct.FeatureMap.ToString();
            }

            if (!String.IsNullOrEmpty(curProduct.SuiteLiNo))
            {
                // A suite number that no suite entry on the box carries ends the method with the
                // suite-not-found message.
                var suite = GetSuiteProdLicense(boxInfo, server, curProduct.SuiteLiNoAsUInt, product.FirmCode);
                if (suite == null)
                {
                    message = string.Format(SharedResources.Properties.Resources.MsgBoxText_suite_not_found, curProduct.SuiteLiNoAsUInt, boxInfo.BoxMask, boxInfo.SerialNumber);
                    return null;
                }
                else
                {
                    product.SuiteLicenseNo = suite.SuiteLiNo;
                    product.SuiteLicProductItemRef = suite.ProductItemRef;
                    product.TotalCount = suite.LicenseQuantity;
                    product.Activation = suite.Activation;
                    product.Expiration = suite.Expiration;
                    // For a suite borrowed onto this box, the borrow end replaces the suite's own
                    // expiration.
                    if (suite.LicenseTransferData.LicenseType == CmLicenseBorrowType.BorrowClient)
                    {
                        product.Expiration =
                            new DRAVOLIATime(
                                (ulong)suite.LicenseTransferData.TransferBorrowExpirationSeconds);
                    }
                    product.MaintenancePeriodStart = suite.MaintenancePeriodStart;
                    product.MaintenancePeriodEnd = suite.MaintenancePeriodEnd;
                    product.FileBinding = suite.FileBinding;
                    product.FileBindingLiNo = 0;
                    // Without a file binding the suite license is accepted directly, bypassing
                    // productFilter; with one, it falls through to the filter check below, which
                    // now sees the suite's binding.
                    if (product.FileBinding == null)
                    {
                        string key = product.FeatureMap + product.ProductCode.ToString();
                        baseLicenses.Add(key, product);
                        return product;
                    }
                }
            }
            // Non-suite products, and suite products that have a file binding, are kept only if
            // the filter accepts them. Rejected ones are not registered, and message stays as it
            // was.
            if (productFilter.MatchesWithFileBinding(product))
            {
                var key = product.FeatureMap + product.ProductCode.ToString();
                baseLicenses.Add(key, product);
                return product;
            }

            return null;
        }

        /// <summary>
        /// Scans the suite base entries of the box, obtained through GetBoxEntries with the suite
        /// filter, for those whose feature map equals suiteLiNo, and builds a CmProduct for each.
        /// Keeps the one with the latest maintenance end, or the first one on a tie. Returns null
        /// when none match. Each call reads the box contents again.
        /// </summary>
        private CmProduct GetSuiteProdLicense(CmBoxInfo boxInfo, string server, uint suiteLiNo, uint firmCode)
        {
            CmProduct suite = null;
            foreach (var suiteBoxEntry in GetBoxEntries(boxInfo, server,
                StaticProductInformation.Suite, firmCode))
            {
                if (suiteBoxEntry.FeatureMap == suiteLiNo)
                {
                    var cmSuite =
                        new CmProduct(suiteBoxEntry, boxInfo, this);
                    if (suite == null || cmSuite.MaintenancePeriodEnd.SecondsSince01_01_2000 > suite.MaintenancePeriodEnd.SecondsSince01_01_2000)
                    {
                        suite = cmSuite;
                    }
                }
            }
            return suite;
        }

        /// <summary>
        /// These public overloads unpack the identifying fields and forward to the private
        /// UpdateSingleLicense.
        /// </summary>
        public ProductLicense UpdateSingleLicense(ProductLicense productLicense, bool ignoreProductItemRef)
        {
            return UpdateSingleLicense(productLicense.Product.Server, productLicense.Product.BoxSerial, productLicense.Product.BoxMask, productLicense.Product.FirmCode, productLicense.Product.ProductCode, productLicense.Product.ProductItemRef, productLicense.Product.Usable, productLicense.Product.FeatureMap, ignoreProductItemRef);
        }

        public ProductLicense UpdateSingleLicense(License license, bool ignoreProductItemRef)
        {
            return UpdateSingleLicense(license.Server, license.BoxSerial, license.BoxMask, license.FirmCode, license.ProductCode, license.ProductItemRef, license.Usable, license.FeatureMap, ignoreProductItemRef);
        }

        /// <summary>
        /// The usable flag for the result comes from currentUsableState.
        /// </summary>
        public ProductLicense UpdateSingleLicense(DRAVOLIALicensePath licPath, bool currentUsableState, bool ignoreProductItemRef)
        {
            return UpdateSingleLicense(licPath.Server, licPath.Box.SerialNumber, licPath.Box.BoxMask, licPath.Product.FirmCode, licPath.Product.Code, licPath.Product.ProductItemRef, currentUsableState, licPath.Product.FeatureMap, ignoreProductItemRef);
        }

        /// <summary>
        /// Reads one license again from its box. It fetches the box, its activation id and the
        /// entries with this product code, then, for each base entry with the right feature map
        /// (and item reference unless that is ignored), builds the base license and attaches its
        /// modules. Returns an empty ProductLicense when the box is not found. An ArgumentException
        /// from any step is swallowed, and whatever was built so far is returned.
        /// </summary>
        private ProductLicense UpdateSingleLicense(string server, UInt32 boxSerial, UInt16 boxMask, UInt32 firmCode, UInt32 productCode, UInt32 productItemRef, bool currentUsableState, uint featureMap, bool ignoreProductItemRef)
        {
            var refreshedProduct = new ProductLicense();
            try
            {
                var baseLicenses = new Dictionary<string, License>();

                var boxInfo = GetBox(server, boxMask, boxSerial, firmCode);

                if (boxInfo == null)
                {
                    return refreshedProduct;
                }

                var actId = GetActId(boxInfo);
                var hostServer = License.GetNotNullServerName(server);
                // Filters with CheckTypeEnum.Equal on the exact product code. GetBoxEntries throws
                // ArgumentException for a non-base code, and the catch below turns that into an
                // empty result.
                var licenseEntries = GetBoxEntries(boxInfo, 
                    server, 
                    new ProductFilter(productCode, null, null, null, CheckTypeEnum.Equal), 
                    firmCode);

                foreach (var boxEntry in licenseEntries)
                {
                    var curProduct = new CmProduct(boxEntry, boxInfo, this);

                    // With ignoreProductItemRef set, any item reference is accepted and only the
                    // feature map has to match.
                    if (ignoreProductItemRef || curProduct.ProductItemRef == productItemRef)
                    {
                        // get the product the user is currently refreshing ...
                        if (curProduct.FeatureMap == featureMap && curProduct.IsBaseItemTyp)
                        {
                            var message = "";
                            var baseLicense = GetBaseProductLicense(curProduct, hostServer, boxInfo, boxEntry.FirmUpdateCounter,
                                baseLicenses, new ProductFilter(productCode, null, null, null, CheckTypeEnum.Equal),
                                ref message, actId);
                            if (baseLicense != null)
                            {
                                refreshedProduct = new ProductLicense(baseLicense, actId);

                                foreach (var module in curProduct.Modules)
                                {
                                    // Integer division rounds the code down to its base: 20037 /
                                    // 10000 * 10000 = 20000. parentKey is therefore the feature
                                    // map text followed by 20000, the key GetBaseProductLicense
                                    // has just added.
                                    uint parentPc = curProduct.ProductCode / 10000 * 10000;
                                    string parentKey = curProduct.FeatureMap + parentPc.ToString();
                                    refreshedProduct.AddModule(new License(baseLicenses[parentKey], module));
                                }
                            }
                        }
                    }
                }
            }
            catch (ArgumentException)
            {
            }

            // Product stays null when nothing matched, so Usable is only set on a license that was
            // found.
            if (refreshedProduct.Product != null)
            {
                refreshedProduct.Product.Usable = currentUsableState;
            }
            return refreshedProduct;
        }

        /// <summary>
        /// Counts the borrow history records of the license handle whose status is BorrowOut; 0
        /// when there are none.
        /// </summary>
        private uint GetAmountOfBorrowedLicenses(HCMSysEntry hcmseLicense)
        {
            var history = (CmLtHistory[])_cm.CmGetInfo(hcmseLicense, CmGetInfoOption.BorrowHistory);
            uint borrowedLicense = 0;
            foreach (var lh in history)
            {
                if (lh.Status == CmLtHistory.HistoryStatus.BorrowOut)
                {
                    borrowedLicense++;
                }
            }
            return borrowedLicense;
        }

        /// <summary>
        /// gets the amount of free license on this product
        /// </summary>
        /// <param name="hcmseLicense"></param>
        /// <param name="_license"></param>
        /// <returns></returns>
        private int GetAmountOfFreeLicenses(HCMSysEntry hcmseLicense, License _license)
        {
            // -1 means no network cluster matched the license's item reference, serial, mask and
            // firm code. When several clusters match, the last one wins.
            int freeLicense = -1;
            var productItem = new CmLicense(_license);

            // Netinfocluster needed for Consumption statistics
            var netClusterArray = (CmNetInfoCluster[])_cm.CmGetInfo(hcmseLicense, CmGetInfoOption.NetworkCluster);
            _ = (CmNetInfoUserExt[])_cm.CmGetInfo(hcmseLicense, CmGetInfoOption.NetInfoUnit);

            foreach (CmNetInfoCluster cluster in netClusterArray)
            {
                if (productItem.ProductItemReference == cluster.ProductItemRef &&
                    productItem.Serial == cluster.Serial &&
                    productItem.Mask == cluster.Mask &&
                    productItem.FirmCode == cluster.FirmCode)
                {
                    _ = cluster.TotalLicenses;
                    _ = cluster.UsedLicenses;
                    freeLicense = (int)cluster.FreeLicenses;
                }
            }
            return freeLicense;
        }
        /// <summary>
        /// Opens exactly one product item (firm, product, feature code and item reference; Force
        /// and NoUserLimit; LocalLan) and returns all of its vendor data entries.
        /// licenseTransferData is filled with the runtime version and the borrow state. Returns an
        /// empty array when the access fails, and the handle is released in finally.
        /// </summary>
        public CmEntryData[] GetEntryData(CmBoxEntry2 mBoxEntry, CmBoxInfo mBoxInfo, out DRAVOLIALicenseTransferData licenseTransferData)
        {
            licenseTransferData = new DRAVOLIALicenseTransferData();
            var cmacc2 = new CmAccess2
            {
                Ctrl = CmAccess.Option.Force |
                       CmAccess.Option.NoUserLimit,
                SerialNumber = mBoxInfo.SerialNumber,
                BoxMask = mBoxInfo.BoxMask,
                FirmCode = mBoxEntry.FirmCode,
                ProductCode = mBoxEntry.ProductCode,
                FeatureCode = mBoxEntry.FeatureMap,
                ProductItemReference = mBoxEntry.ProductItemRef
            };
            Trace.WriteLine($"GetEntryData(BM={cmacc2.BoxMask}, SN={cmacc2.SerialNumber}, PC={cmacc2.ProductCode}, FM={cmacc2.FeatureCode})");
            var hcmse = InitCmAccess(CmAccessOption.LocalLan, cmacc2);
            CmEntryData[] allEntryData = new CmEntryData[0];
            if (hcmse != null)
            try
            {
                var runtimeVersion = _cm.CmGetVersion(hcmse);
                licenseTransferData.CMRuntimeVersionMajor = runtimeVersion.Major;
                licenseTransferData.CMRuntimeVersionMinor = runtimeVersion.Minor;
                allEntryData = (CmEntryData[])_cm.CmGetInfo(hcmse, CmGetInfoOption.AllVendorCodes);
                var transferInfo =
                  (CmLtTransferOptions)_cm.CmGetInfo(hcmse, CmGetInfoOption.TransferOptions);
                var transferBorrowInfo = (CmBoxEntry2)_cm.CmGetInfo(hcmse, CmGetInfoOption.ActiveProductItem);

                // Starts from a standard license. Server borrowing, then client borrowing,
                // override these values in that order, so an item that has a borrow expiration is
                // reported as BorrowClient even when its transfer options allow server borrowing.
                licenseTransferData.LicenseType = CmLicenseBorrowType.StandardLicense;
                licenseTransferData.MaxBorrowSeconds = 0;
                licenseTransferData.TransferBorrowExpirationSeconds = 0;
                if (transferInfo != null)
                {
                    // Server borrowing needs both the ServerFeatureBorrowing type and a transfer
                    // depth above 0; a depth of 0 leaves the license standard.
                    if (transferInfo.TransferType == CmLtTransferOptions.eTransferType.ServerFeatureBorrowing &&
                        transferInfo.TransferDepth > 0)
                    {
                        licenseTransferData.LicenseType = CmLicenseBorrowType.BorrowServer;
                        licenseTransferData.MaxBorrowSeconds = transferInfo.MaxBorrowPeriod;
                    }
                }

                // A nonzero borrow expiration marks an item borrowed onto this box, and its
                // seconds value becomes the transfer expiration.
                if (transferBorrowInfo.TransferBorrowExpirationTime.SecondsSince01_01_2000 != 0)
                {
                    licenseTransferData.LicenseType = CmLicenseBorrowType.BorrowClient;
                    licenseTransferData.TransferBorrowExpirationSeconds = transferBorrowInfo.TransferBorrowExpirationTime.SecondsSince01_01_2000;
                }

                licenseTransferData.BorrowedLicenses = 0;
                // Borrow history is only counted for BorrowServer items; all others report 0.
                if (licenseTransferData.LicenseType == CmLicenseBorrowType.BorrowServer)
                {
                    licenseTransferData.BorrowedLicenses = GetAmountOfBorrowedLicenses(hcmse);
                }
            }
            finally
            {
                _cm.CmRelease(hcmse);
            }
            return allEntryData;

        }

        /// <summary>
        /// Decodes the bytes as UTF-8 and keeps DataLen characters, which lines up with the byte
        /// count for the ASCII digits of module records.
        /// </summary>
        private List<DRAVOLIAEntryModule> CollectAddOnModules(CmEntryData entryData, bool withMaintenance)
        {
            var dataString =
                Encoding.UTF8.GetString(entryData.Data).Substring(0, (int) entryData.DataLen);
            return CollectAddOnModules(dataString, withMaintenance);
        }

        /// <summary>
        /// Each module record starts with this many digits of product item id, which are parsed
        /// with uint.Parse.
        /// </summary>
        public static int ModuleLength = 5;
        /// <summary>
        /// Characters per date field in a module record, passed to DRAVOLIATime's string
        /// constructor.
        /// </summary>
        public static int DateLength = 8;

        /// <summary>
        /// Splits a string into fixed-length records: id (5) plus date (8) is 13 characters, or 21
        /// with a second date when withMaintenance is set. Without maintenance the date is the
        /// expiration; with it, the two dates are maintenance start and end and the expiration
        /// stays 0. An id that is not a number throws FormatException.
        /// </summary>
        public static List<DRAVOLIAEntryModule> CollectAddOnModules(string entryDataAsString, bool withMaintenance)
        {
            var moduleList = new List<DRAVOLIAEntryModule>();
            int startPos = 0;
            int idLength;
            int dateLength;

            idLength = ModuleLength;
            dateLength = DateLength;

            int recordLength = idLength + dateLength;
            if (withMaintenance)
            {
                // second date field for maintenance date.
                recordLength += dateLength;
            }
            // Integer division drops any incomplete trailing record. For example, 30 / 13 = 2
            // modules, and the last 4 characters are ignored.
            int numOfModules = entryDataAsString.Length / recordLength;
            for (var i = 0; i < numOfModules; i++)
            {
                var mod = new DRAVOLIAEntryModule();
                var prodItemStr = entryDataAsString.Substring(startPos, idLength);
                startPos += idLength;
                mod.ProductItemId = uint.Parse(prodItemStr);
                // All three dates start at 0, so the fields a record kind does not supply stay 0.
                mod.ExpirationDate = new DRAVOLIATime((ulong)0);
                mod.MaintenancePeriodStart = new DRAVOLIATime((ulong)0);
                mod.MaintenancePeriodEnd = new DRAVOLIATime((ulong)0);
                var expDateStr = entryDataAsString.Substring(startPos, dateLength);
                startPos += dateLength;

                if (withMaintenance)
                {
                    var maintenanceDate = entryDataAsString.Substring(startPos, dateLength);
                    startPos += dateLength;
                    mod.MaintenancePeriodStart = new DRAVOLIATime(expDateStr);
                    mod.MaintenancePeriodEnd = new DRAVOLIATime(maintenanceDate);
                }
                else
                {
                    mod.ExpirationDate = new DRAVOLIATime(expDateStr);
                }


                moduleList.Add(mod);

            }
            return moduleList;
        }

        /// <summary>
        /// Reads all vendor data entries of one box entry through GetEntryData and decodes them
        /// into a DRAVOLIAEntryData: user data (status, update counter, admin password, activation
        /// keys), the product name, and admin data whose subtype is kept in Ctrl above bit 16.
        /// Entries of other kinds are skipped, and a later entry of the same kind or subtype
        /// overwrites an earlier one.
        /// </summary>
        public DRAVOLIAEntryData GetDRAVOLIAEntryData(CmBoxEntry2 boxEntry, CmBoxInfo boxInfo)
        {
            var data = new DRAVOLIAEntryData();
            var id = $"PC={boxEntry.ProductCode} FM={boxEntry.FeatureMap} BS={boxInfo.SerialNumber}";
            var swgeinf = Stopwatch.StartNew();
            var allEntryData = GetEntryData(boxEntry, boxInfo, out var transferData);
            Trace.WriteLine($"{id}: GetEntryData: {swgeinf.ElapsedMilliseconds}ms");
            data.LicenseTransferData = transferData;
            
            foreach (var entryData in allEntryData)
            {
                // Masking Ctrl with MaxGlobalOption keeps the entry kind and drops the subtype
                // bits that admin data uses below.
                var globalEntryOption = CmConvert.ToGlobalEntryOption(entryData.Ctrl & (ulong)CmConvert.Cast(GlobalEntryOption.MaxGlobalOption));
                if (globalEntryOption == GlobalEntryOption.UserData)
                {
                    // A one-byte user data entry means the license is unprepared: status "0",
                    // counter 0, the fixed default password and no activation keys.
                    if (entryData.DataLen == 1)
                    {
                        data.UserDataStatus = "0";
                        data.UserDataUpdateCounter = 0;
                        data.AdministrationPassword = "DRAVOLIA";
                        data.ActivationKeys = new List<string>();
                    }
                    else
                    {
                        // Only the first DataLen bytes of Data belong to the entry.
                        var dataToConvert = new byte[entryData.DataLen];
                        Array.Copy(entryData.Data, dataToConvert, entryData.DataLen);

                        if (UseUserDataEncryption)
                        {
                            // Must use the same password and Salt that CalculateUserData used when
                            // encrypting.
                            dataToConvert = DecryptWithoutCodeMeter(dataToConvert, UserDataEncryptionPwd);
                        }
                        {
                            var userDataString = Encoding.UTF8.GetString(dataToConvert).Substring(0, dataToConvert.Length);

                            // Trailing NULs and whitespace are removed so that the length checks
                            // below count only real content.
                            userDataString = userDataString.TrimEnd('\0').Trim();

                            if (userDataString.Length > 0)
                            {
                                // The first character is the status digit written by
                                // CalculateUserDataStatus, "0" to "4".
                                var curAdminStatus = userDataString.Substring(0, 1);
                                data.UserDataStatus = curAdminStatus[0].ToString();
                            }
                            data.UserDataUpdateCounter = 0;
                            // Bytes 1 and 2 of the decrypted buffer hold the counter, high byte
                            // first, as CalculateUserData writes it; 0x01 and 0x2C give 300. The
                            // test uses the length of the trimmed string, not the byte count.
                            if (userDataString.Length > 2)
                            {
                                ushort updateCounter = (ushort)(((dataToConvert[1] & 0xFF) << 8) | (dataToConvert[2] & 0xFF));
                                data.UserDataUpdateCounter = updateCounter;
                            }
                            if (userDataString.Length > 3)
                            {
                                // The password sits between the last start marker and the last end
                                // marker. It is only taken when both exist in that order;
                                // otherwise AdministrationPassword keeps its previous value.
                                char startOfPassword = '\x2';
                                char endOfPassword = '\x3';
                                int so = userDataString.LastIndexOf(startOfPassword);
                                int eo = userDataString.LastIndexOf(endOfPassword);
                                if (so > -1 && eo > -1 && eo > so)
                                {
                                    var pwdAsString = userDataString.Substring(so + 1, eo - so - 1);
                                    data.AdministrationPassword = pwdAsString;
                                }
                            }

                            // Everything after the last end marker is the space-separated
                            // activation key list. When nothing follows the marker, ActivationKeys
                            // keeps its previous value.
                            int ao = userDataString.LastIndexOf('\x3');
                            if (ao > -1)
                            {
                                ao += 1;
                                if (userDataString.Length > ao)
                                {
                                    var actKeysAsString = userDataString.Substring(ao).Trim('\0').Trim();
                                    data.ActivationKeys = actKeysAsString.Split(' ').ToList();
                                }
                            }
                        }
                    }
                }
                else if (globalEntryOption == GlobalEntryOption.ProductName)
                {
                    // Product names are decoded as UTF-16 (Encoding.Unicode), unlike admin data,
                    // which is UTF-8.
                    data.ProductName = Encoding.Unicode.GetString(entryData.Data).Substring(0, (int)entryData.DataLen);
                    Trace.WriteLine($"{id}: ProductName '{data.ProductName}' set after: {swgeinf.ElapsedMilliseconds}ms");
                }

                //        <GlobalEntryOption>  AdminData  =  0x40  </GlobalEntryOption>
                else if (globalEntryOption == GlobalEntryOption.AdminData)
                {
                    // The subtype is Ctrl shifted right by 16 bits; for example, Ctrl 0x00070040
                    // gives subtype 7, the suite license number.
                    var adminDataSubtype = entryData.Ctrl >> 16;
                    var entryAdminDataAsString = Encoding.UTF8.GetString(entryData.Data).Substring(0, (int)entryData.DataLen);
                    // Trailing NULs are stripped so that fixed-size fields come out as plain text.
                    entryAdminDataAsString = entryAdminDataAsString.TrimEnd('\0');
                    // Text subtypes are stored as they are. 11 is parsed as a number, 35 to 39 and
                    // 40 to 46 carry module records, 128 carries a binary quantity, and unknown
                    // subtypes below 128 go into FutureData.
                    switch (adminDataSubtype)
                    {
                        case 0:
                            {
                            data.ProductVariant = entryAdminDataAsString;
                            break;
                        }
                        case 1:
                        {
                            data.DowngradeRight = entryAdminDataAsString;
                            break;
                        }
                        case 2:
                        {
                            data.Languages = entryAdminDataAsString;
                            break;
                        }
                        case 3:
                        {
                            data.NetworkSize = entryAdminDataAsString;
                            break;
                        }
                        case 4:
                        {
                            data.MaintenanceAgreement = entryAdminDataAsString;
                            break;
                        }
                        case 5:
                        {
                            data.NumberInstances = entryAdminDataAsString;
                            break;
                        }
                        case 6:
                        {
                            data.SupportInfoKey = entryAdminDataAsString;
                            break;
                        }
                        case 7:
                        {
                            data.SuiteLiNo = entryAdminDataAsString;
                            break;
                        }
                        case 8:
                        {
                            data.FileBinding = entryAdminDataAsString;
                            break;
                        }
                        case 9:
                        {
                            data.ModuleGroup = entryAdminDataAsString;
                            break;
                        }
                        case 10:
                        {
                            data.CertifiedTimePeriod = entryAdminDataAsString;
                            break;
                        }
                        case 11:
                        {
                            // Convert.ToInt16 throws FormatException on non-numeric text, and that
                            // exception reaches the caller.
                            data.LicenseKind = (LicenseKindEnum)Convert.ToInt16(entryAdminDataAsString);
                            break;
                        }
                        case 12:
                        {
                            data.LicenseStructureVersion = entryAdminDataAsString;
                            break;
                        }
                        case 13:
                        {
                            data.NetworksizeName = entryAdminDataAsString;
                            break;
                        }
                        case 14:
                        {
                            data.ProductDisplayName = entryAdminDataAsString;
                            break;
                        }
                        case 15:
                        {
                            data.LiNo = entryAdminDataAsString;
                            break;
                        }
                        case 16:
                        {
                            data.PackageLiNo = entryAdminDataAsString;
                            break;
                        }
                        case 20:
                        {
                            data.VISUM_LicenseGroups = entryAdminDataAsString;
                            break;
                        }
                        case 21:
                        {
                            data.VISUM_SPLLName = entryAdminDataAsString;
                            break;
                        }
                        case 30:
                        {
                            data.VISSIM_EMILevel = entryAdminDataAsString;
                            break;
                        }
                        case 31:
                        {
                            data.VISSIM_RBCLevel = entryAdminDataAsString;
                            break;
                        }
                        case 32:
                        {
                            data.VISSIM_Pedestrians = entryAdminDataAsString;
                            break;
                        }
                        case 33:
                        {
                            data.VISUM_LicenseGroups = entryAdminDataAsString;
                            break;
                        }
                        case 35:
                        case 36:
                        case 37:
                        case 38:
                        case 39:
                        {
                            // Expiration records: a module already present only has its expiration
                            // replaced, so maintenance dates read from subtypes 40 to 46 survive
                            // whichever entry comes first.
                            var modules = CollectAddOnModules(entryData, false);
                            foreach (var module in modules)
                            {
                                uint key = module.ProductItemId;
                                if (data.Modules.ContainsKey(module.ProductItemId))
                                {
                                    data.Modules[key].ExpirationDate = module.ExpirationDate;
                                }
                                else
                                {
                                    data.Modules[key] = module;
                                }
                            }
                            break;
                        }
                        case 40:
                        case 41:
                        case 42:
                        case 43:
                        case 44:
                        case 45:
                        case 46:
                        {
                            // Maintenance records: a module already present only has its start and
                            // end replaced, so an expiration set by subtypes 35 to 39 survives.
                            var modules = CollectAddOnModules(entryData, true);
                            foreach (var module in modules)
                            {
                                uint key = module.ProductItemId;
                                if (data.Modules.ContainsKey(module.ProductItemId))
                                {
                                    data.Modules[key].MaintenancePeriodEnd = module.MaintenancePeriodEnd;
                                    data.Modules[key].MaintenancePeriodStart = module.MaintenancePeriodStart;
                                }
                                else
                                {
                                    data.Modules[key] = module;
                                }
                            }
                            break;
                        }
                        case 51:
                        {
                            data.VISUM_ProductVariantSuite = entryAdminDataAsString;
                            break;
                        }
                        case 52:
                        {
                            data.VISSIM_ProductVariantSuite = entryAdminDataAsString;
                            break;
                        }
                        case 53:
                        {
                            data.VISWALK_ProductVariantSuite = entryAdminDataAsString;
                            break;
                        }
                        case 54:
                        {
                            data.VISTRO_ProductVariantSuite = entryAdminDataAsString;
                            break;
                        }
                        case 55:
                        {
                            data.VISUM_ProductDisplayNameSuite = entryAdminDataAsString;
                            break;
                        }
                        case 56:
                        {
                            data.VISSIM_ProductDisplayNameSuite = entryAdminDataAsString;
                            break;
                        }
                        case 57:
                        {
                            data.VISWALK_ProductDisplayNameSuite = entryAdminDataAsString;
                            break;
                        }
                        case 58:
                        {
                            data.VISTRO_ProductDisplayNameSuite = entryAdminDataAsString;
                            break;
                        }
                        case 61:
                        {
                            data.VISUM_LanguagesSuite = entryAdminDataAsString;
                            break;
                        }
                        case 62:
                        {
                            data.VISSIM_LanguagesSuite = entryAdminDataAsString;
                            break;
                        }
                        case 63:
                        {
                            data.VISWALK_LanguagesSuite = entryAdminDataAsString;
                            break;
                        }
                        case 64:
                        {
                            data.VISTRO_LanguagesSuite = entryAdminDataAsString;
                            break;
                        }
                        case 71:
                        {
                            data.VISUM_NetworkSizeSuite = entryAdminDataAsString;
                            break;
                        }
                        case 72:
                        {
                            data.VISSIM_NetworkSizeSuite = entryAdminDataAsString;
                            break;
                        }
                        case 73:
                        {
                            data.VISWALK_NetworkSizeSuite = entryAdminDataAsString;
                            break;
                        }
                        case 74:
                        {
                            data.VISTRO_NetworkSizeSuite = entryAdminDataAsString;
                            break;
                        }
                        case 75:
                        {
                            data.VISUM_NetworksizeNameSuite = entryAdminDataAsString;
                            break;
                        }
                        case 76:
                        {
                            data.VISSIM_NetworksizeNameSuite = entryAdminDataAsString;
                            break;
                        }
                        case 77:
                        {
                            data.VISWALK_NetworksizeNameSuite = entryAdminDataAsString;
                            break;
                        }
                        case 78:
                        {
                            data.VISTRO_NetworksizeNameSuite = entryAdminDataAsString;
                            break;
                        }
                        case 81:
                        {
                            data.VISUM_NumberOfInstancesSuite = entryAdminDataAsString;
                            break;
                        }
                        case 82:
                        {
                            data.VISSIM_NumberOfInstancesSuite = entryAdminDataAsString;
                            break;
                        }
                        case 83:
                        {
                            data.VISWALK_NumberOfInstancesSuite = entryAdminDataAsString;
                            break;
                        }
                        case 84:
                        {
                            data.VISTRO_NumberOfInstancesSuite = entryAdminDataAsString;
                            break;
                        }
                        case 91:
                        {
                            data.VISUM_SupportInfoSuite = entryAdminDataAsString;
                            break;
                        }
                        case 92:
                        {
                            data.VISSIM_SupportInfoSuite = entryAdminDataAsString;
                            break;
                        }
                        case 93:
                        {
                            data.VISWALK_SupportInfoSuite = entryAdminDataAsString;
                            break;
                        }
                        case 94:
                        {
                            data.VISTRO_SupportInfoSuite = entryAdminDataAsString;
                            break;
                        }
                        case 100:
                        {
                            data.TicketId = entryAdminDataAsString;
                            break;
                        }
                        case 128:
                        {
                            // The quantity is the little-endian UInt32 in bytes 4 to 7 of Data, so
                            // bytes 0A 00 00 00 there give 10. An entry shorter than 8 bytes gives
                            // 0.
                            data.LicenseQuantity = entryData.DataLen < 8 ? 0 : BytesToUint(entryData.Data.Skip(4).Take(4).ToArray());
                            break;
                        }
                        case 250:
                        {
                            data.CustomerOwnedLicenseInfo = entryAdminDataAsString;
                            Trace.WriteLine($"{id}: CustomerOwnedLicenseInfo '{data.CustomerOwnedLicenseInfo} set after: {swgeinf.ElapsedMilliseconds}ms");
                            
                            break;
                        }
                        default:
                        {
                            // Subtypes of 128 and above that have no case are discarded; lower
                            // unknown ones are kept in the order they appear.
                            if (adminDataSubtype < 128)
                            {
                                // do not add reserved information 
                                data.FutureData.Add(entryAdminDataAsString);
                            }
                            break;
                        }
                    }
                }
            }
            Trace.WriteLine($"{id}: GetExtendedProtectedData finished after: {swgeinf.ElapsedMilliseconds}ms");
            return data;
        }


        /// <summary>
        /// Opens the firm item on the box (Force, NoUserLimit) in the mode chosen by GetAccessMode
        /// and reads its entry information; 0 when no entry information comes back.
        /// </summary>
        public uint GetFirmUpdateCounter(string server, CmBoxInfo boxInfo, uint firmCode)
        {
            CmAccess2 cmAcc = new CmAccess2 { Ctrl = CmAccess.Option.NoUserLimit, FirmCode = firmCode, Servername = server, BoxMask = boxInfo.BoxMask, SerialNumber = boxInfo.SerialNumber };

            CmAccessOption accMode = GetAccessMode(server, cmAcc);
            var hcmse = InitCmAccess(accMode, cmAcc);
            var boxEntry = (CmBoxEntry)_cm.CmGetInfo(hcmse, CmGetInfoOption.EntryInfo);
            return boxEntry?.FirmUpdateCounter ?? 0;
        }

        /// <summary>
        /// Returns the CodeMeter runtime version reported through this firm item's handle, or null
        /// when the access fails.
        /// </summary>
        public System.Version GetCMRuntimeInfo(string server, CmBoxInfo boxInfo, uint firmCode)
        {
            CmAccess2 cmAcc = new CmAccess2 { Ctrl = CmAccess.Option.NoUserLimit, FirmCode = firmCode, Servername = server, BoxMask = boxInfo.BoxMask, SerialNumber = boxInfo.SerialNumber };

            CmAccessOption accMode = GetAccessMode(server, cmAcc);
            var hcmse = InitCmAccess(accMode, cmAcc);

            System.Version userRuntimeVersion = null;
            if (hcmse != null)
            {
                userRuntimeVersion = _cm.CmGetVersion(hcmse);
            }
            return userRuntimeVersion;
        }


        /// <summary>
        /// Opens a StationShare access to one product item and returns the handle; this access goes
        /// straight to CmAccess2, without the Force flag InitCmAccess adds. ReleaseHandle is the
        /// matching release. "local host" in any letter case selects Local, and any other name
        /// selects Lan with that server name.
        /// </summary>
        public HCMSysEntry AllocateHandle(
            string licenseServer,
            UInt16 boxMask, UInt32 serialNumber,
            UInt32 productItemCode, UInt32 productItemRef, UInt32 firmCode)
        {
            const CmAccess.Option ctrlFlags = CmAccess.Option.StationShare;
            var cmasso = CmAccessOption.Lan;

            var cmacc = new CmAccess2 {
                Ctrl = ctrlFlags,
                FirmCode = firmCode,
                ProductCode = productItemCode,
                BoxMask = boxMask,
                SerialNumber = serialNumber,
                ProductItemReference = productItemRef
            };
            if (string.Equals(licenseServer, "local host", StringComparison.InvariantCultureIgnoreCase))
            {
                cmasso = CmAccessOption.Local;
            }
            else
            {
                cmacc.Servername = licenseServer;
            }

            // Create handle and TCP connection between Vision Client and the found License box
            var hcmse = _cm.CmAccess2(cmasso, cmacc);

            // Refreshed after every attempt, whether or not it succeeded.
            LastErrorText = _cm.CmGetLastErrorText();
            return hcmse;
        }

        /// <summary>
        /// Returns 0 on success, otherwise the numeric CodeMeter error code of the failed release.
        /// </summary>
        public int ReleaseHandle(HCMSysEntry allocationHandle)
        {
            if (_cm.CmRelease(allocationHandle))
            {
                return 0;
            }

            return (int)_cm.CmGetLastErrorCode2();
        }

        /// <summary>
        /// Encrypt and decrypt share CmCrypt and differ only in the CmCryptOption they pass.
        /// </summary>
        public bool CmEncrypt(uint baseProductCode, uint firmCode, ref byte[] byteArray)
        {
            return CmCrypt(baseProductCode, CmCryptOption.Encrypt, firmCode, ref byteArray);
        }

        public bool CmDecrypt(uint baseProductCode, uint firmCode, ref byte[] byteArray)
        {
            return CmCrypt(baseProductCode, CmCryptOption.Decrypt, firmCode, ref byteArray);
        }


        /// <summary>
        /// With an empty key, the result is the license type's maximum number of borrow days.
        /// Otherwise it is the number formed by the last three characters of the first activation
        /// key that contains key, or -1 when no key matches or those characters do not parse. The
        /// result is then capped at DaysUntilExpiry. Example: key "AB" and stored "AB05030" give
        /// 30, and with 12 days left before expiry the result is 12.
        /// </summary>
        public static int GetMaxBorrowDaysFromLicense(License license, string key, Logger log=null)
        {
            int daysLeft = -1;
            if (key == String.Empty)
            {
                daysLeft = (int)license.LicenseTypeMaxBorrowDays;
                if (log != null)
                {
                    log.Info("GetMaxBorrowDaysFromLicense (Activation key  is empty) returned: {0}", daysLeft);
                }
            }
            else
            {
                foreach (var licAct in license.ActivationKeys)
                {
                    if (licAct.Contains(key))
                    {
                        daysLeft = -1;
                        int d;
                        if (!int.TryParse(licAct.Substring(licAct.Length - 3, 3), out d))
                        {
                            break;
                        }
                        daysLeft = d;
                        break;
                    }
                }
                if (log != null)
                {
                    log.Info(string.Format("GetMaxBorrowDaysFromLicense (Activation key is {0}) returned: {1}", key,
                        daysLeft), null);
                }
            }
            if (license.DaysUntilExpiry < daysLeft)
            {
                daysLeft = license.DaysUntilExpiry;
            }
            return daysLeft;
        }


        /// <summary>
        /// Lists the licenses WibuLicenseManager finds for the firm code, limited to this container
        /// and including remote servers when asked.
        /// </summary>
        public static CmLicense[] FindCmLicenseFromContainer(CmContainer container, bool includeRemoteServer, uint firmCode)
        {
            var wibu = new WibuLicenseManager(firmCode);
            return wibu.ListAllLicenses(includeRemoteServer, true, container);
        }

        /// <summary>
        /// Searches every license of the firm code, remote ones included, for the first whose
        /// container serial and item reference match, and returns null when none does. The box mask
        /// is not compared.
        /// </summary>
        public static CmLicense FindCmLicenseFromLicense(License license)
        {
            var wibu = new WibuLicenseManager(license.FirmCode);
            var cmLicenses = wibu.ListAllLicenses(true, true, null);
            foreach (var cmLicense in cmLicenses)
            {
                if (cmLicense.CmContainer.Serial == license.BoxSerial && cmLicense.ProductItemReference == license.ProductItemRef)
                {
                    return cmLicense;
                }
            }
            return null;
        }

        /// <summary>
        /// Encrypts with AES (Rijndael.Create, which defaults to CBC with PKCS7 padding) using a
        /// 32-byte key and 16-byte IV, both derived from password and Salt by Rfc2898DeriveBytes.
        /// The key bytes are taken first and the IV second, and DecryptWithoutCodeMeter must take
        /// them in the same order. Padding always adds at least one byte, so 20 bytes become 32 and
        /// 16 bytes become 32.
        /// </summary>
        public static byte[] EncryptWithoutCodeMeter(byte[] plain, string password)
        {
            var algo = Rijndael.Create();
            var key = new Rfc2898DeriveBytes(password, Salt);

            algo.Key = key.GetBytes(32);// generate pseudo random key based on pwd
            algo.IV = key.GetBytes(16);


            MemoryStream memoryStream = new MemoryStream();
            // Create a CryptoStream using the memorystream and the 
            // passed key and initialization vector (IV). 
            CryptoStream cryptoStream = new CryptoStream(memoryStream,
                algo.CreateEncryptor(),
                CryptoStreamMode.Write);
            // Write the byte array to the crypto stream and flush it. 
            cryptoStream.Write(plain, 0, plain.Length);
            // Close writes the final padded block; ToArray still works on the MemoryStream after
            // it has been closed.
            cryptoStream.Close();
            // Get an array of bytes from the 
            // MemoryStream that holds the 
            // encrypted data. 
            byte[] cipher = memoryStream.ToArray();

            // Return the encrypted data. 
            return cipher;
        }

        /// <summary>
        /// Reverses EncryptWithoutCodeMeter: it derives the same key and IV and strips the padding,
        /// so a 32-byte cipher of 20 plain bytes returns those 20.
        /// </summary>
        public static byte[] DecryptWithoutCodeMeter(byte[] cipher, string password)
        {
            var algo = Rijndael.Create();
            var key = new Rfc2898DeriveBytes(password, Salt);
            algo.Key = key.GetBytes(32);// generate pseudo random key based on pwd
            algo.IV = key.GetBytes(16);


            MemoryStream memoryStream = new MemoryStream();
            // decrypt data...
            CryptoStream cryptoStream = new CryptoStream(memoryStream,
                algo.CreateDecryptor(),
                CryptoStreamMode.Write);
            // Write the byte array to the crypto stream and flush it. 
            cryptoStream.Write(cipher, 0, cipher.Length);
            // Close processes the final block and checks the padding, so a padding error surfaces
            // here as a CryptographicException.
            cryptoStream.Close();

            var plain = memoryStream.ToArray();

            // Return the decrypted data. 
            return plain;
        }

        /// <summary>
        /// Encodes two flags as one digit: "0" unprepared, "1" neither flag, "2" borrow server
        /// only, "3" activation keys, "4" both. GetValueFromStatus decodes it again.
        /// </summary>
        private string CalculateUserDataStatus(License license)
        {
            if (license.LicenseIsUnprepared)
            {
                return "0";
            }
            if (!license.UseActivationKeys && !license.ActAsBorrowServerOnly)
            {
                return "1";
            }
            if (!license.UseActivationKeys && license.ActAsBorrowServerOnly)
            {
                return "2";
            }
            if (license.UseActivationKeys && !license.ActAsBorrowServerOnly)
            {
                return "3";
            }
            if (license.UseActivationKeys && license.ActAsBorrowServerOnly)
            {
                return "4";
            }
            return "0";
        }

        /// <summary>
        /// Decodes one flag from the status digit: "3" and "4" mean activation keys, "2" and "4"
        /// mean borrow server only, and "0" means unprepared. Any other kind value gives false.
        /// </summary>
        public static bool GetValueFromStatus(string status, UserDataStatusKindEnum statusKind)
        {
            bool value = false;
            switch (statusKind)
            {
                case UserDataStatusKindEnum.LicenseIsUnprepared:
                    {
                        if (status == "0")
                        {
                            value = true;
                        }
                        break;
                    }
                case UserDataStatusKindEnum.UseActivation:
                    {
                        value = (status == "3" || status == "4");
                        break;
                    }
                case UserDataStatusKindEnum.ActAsBorrowServerOnly:
                    {
                        value = (status == "2" || status == "4");
                        break;
                    }
            }
            return value;
        }
        /// <summary>
        /// Builds the user data that WriteUserData stores. An unprepared license gets only the
        /// status digit. A prepared one gets the status digit, two placeholder characters that the
        /// incremented update counter overwrites (high byte, low byte), the admin password between
        /// start and end markers, and the activation keys, each followed by a space. The result is
        /// encrypted when UseUserDataEncryption is set.
        /// </summary>
        private byte[] CalculateUserData(License license, string usedActivationKey)
        {
            bool useActKey = !string.IsNullOrEmpty(usedActivationKey);
            string userDataAsString = "";
            byte[] byteArray;
            string curData = CalculateUserDataStatus(license);
            userDataAsString += curData;
            if (!license.LicenseIsUnprepared)
            {
                // The counter wraps at ushort: 65535 + 1 gives 0, and 299 + 1 gives 300, which
                // becomes the bytes 0x01 and 0x2C.
                ushort incrementedCounter = (ushort)(license.UserDataUpdateCounter+1);
                byte highbyte = (byte)(incrementedCounter >> 8);
                byte lowbyte = (byte)(incrementedCounter & 0xFF);

                // The status digit encodes to one byte, so these two spaces land at byte indexes 1
                // and 2, where the counter bytes replace them after encoding.
                userDataAsString += "  ";
                userDataAsString += '\x2';	// start of password

                userDataAsString += license.AdministrationPassword;
                userDataAsString += '\x3';	// End of password

                foreach (var curActKeyInLicense in license.ActivationKeys)
                {
                    if (useActKey)
                    {
                        // The used key's counter drops by one. At 0 the key is left out; otherwise
                        // it is written back with the new two-digit count and its duration.
                        // Example: used key "AB" with "AB05030" becomes "AB04030", and "AB01030"
                        // is dropped.
                        if (curActKeyInLicense.Contains(usedActivationKey))
                        {
                            //get number of activation: key, then NumberOfActivationLength digits, then DurationLength digits
                            int NumberOfActivations = Int32.Parse(curActKeyInLicense.Substring(usedActivationKey.Length, NumberOfActivationLength));
                            NumberOfActivations--;

                            if (NumberOfActivations > 0)
                            {
                                string Duration = curActKeyInLicense.Substring(usedActivationKey.Length + NumberOfActivationLength, DurationLength);

                                userDataAsString = userDataAsString + usedActivationKey + System.Convert.ToString(Convert.ToInt32(NumberOfActivations)).PadLeft(2, '0') + Duration + ' ';
                            }
                        }
                        else
                            userDataAsString = userDataAsString + curActKeyInLicense + ' ';
                    }
                    else
                        userDataAsString = userDataAsString + curActKeyInLicense + ' ';
                }
                // The counter bytes overwrite the two reserved spaces; GetDRAVOLIAEntryData reads
                // them back from the same offsets.
                byteArray = Encoding.Default.GetBytes(userDataAsString);
                byteArray[1] = highbyte;
                byteArray[2] = lowbyte;
            }
            else
            {
                byteArray = Encoding.Default.GetBytes(userDataAsString);
            }

            if (UseUserDataEncryption)
            {
                byteArray = EncryptWithoutCodeMeter(byteArray, UserDataEncryptionPwd);
            }
            return byteArray;
        }


        /// <summary>
        /// Stores new user data in the license's product item through CmProgram. It computes the
        /// bytes, reloads the license, opens a LocalLan access (Force, NoUserLimit) with its own
        /// Api, reads the firm item reference, then sends an update header, the profile, the length
        /// and the data. Unprepared licenses return true without writing. The access and info steps
        /// show a message box on failure, and every failure logs, releases the handle and returns
        /// false.
        /// </summary>
        public bool WriteUserData(
            License lic,
            string usedActivationKey,
            Logger logger)
        {
            if (lic.LicenseIsUnprepared)
            {
                return true;    // nothing to do
            }
            // The bytes come from lic, the caller's copy, before the reload, so its counter and
            // keys are what gets written.
            var toBeWritten = CalculateUserData(lic, usedActivationKey);
            // Reloads the license to get the current item reference and product code from the
            // container; a container that is gone keeps the given license, so the access below fails.
            var license = UpdateSingleLicense(lic, true).Product ?? lic;

            var cm = new Api();

            // Neither profile byte has a low nibble of 7 or 8, so the second length prefix below
            // is not written.
            byte[] profile = { 3, 3 };
            byte[] userAdmin = new byte[11];

            int profilePtr = profile.Length;

            var cmAcc2 = new CmAccess2
            {
                Ctrl = CmAccess.Option.Force |
                       CmAccess.Option.NoUserLimit,
                FirmCode = license.FirmCode,
                ProductCode = license.ProductCode,
                BoxMask = license.BoxMask,
                SerialNumber = license.BoxSerial,
                ProductItemReference = (ushort)license.ProductItemRef
            };
            var hcmse = cm.CmAccess2(CmAccessOption.LocalLan, cmAcc2);
            // HandleUserDataErrorAndLog returns true for no error and for FunctionNotSupported, so
            // only other error codes stop the write here.
            if (HandleUserDataErrorAndLog(cm, "CmAccess2 (User)", hcmse, logger, "CmAccess2") == false)
            {
                Misc.ShowMessageBoxWithOwner(null, SharedResources.Properties.Resources.AdminLicense_ErrorWritingUserData, SharedResources.Properties.Resources.MsgBoxCaption_Std,
                    MessageBoxIcon.Hand, lic);
                cm.CmRelease(hcmse);
                return false;
            }

            var cmInternalEntryInfoList = (CmInternalEntryInfo[])cm.CmGetInfo(hcmse, CmGetInfoOption.AccessInfoEpiData);
            if (HandleUserDataErrorAndLog(cm, "CmGetInfo (InternalEntryData)", hcmse, logger, "CmGetInfo") == false)
            {
                Misc.ShowMessageBoxWithOwner(null, SharedResources.Properties.Resources.AdminLicense_ErrorWritingUserData, SharedResources.Properties.Resources.MsgBoxCaption_Std,
                    MessageBoxIcon.Hand, lic);
                cm.CmRelease(hcmse);
                return false;
            }

            //////////////////////////////////////////////////////////////////////////
            // transfer data, that will be written!									//
            var myCmProgramUpdateProductItem = new CmProgramUpdateProductItem
            {
                Ctrl = 0,
                FirmItemReference = cmInternalEntryInfoList[0].FirmItemReference,
                ProductItemReference =
                    (ushort)license.ProductItemRef,
            };
            int overallPtr = 0;
            int maxlength = Serializer.SizeOf(myCmProgramUpdateProductItem);
            byte[] cutUserAdmin = new byte[userAdmin.Length - maxlength];

            Array.Copy(userAdmin, 0, cutUserAdmin, 0, cutUserAdmin.Length);
            userAdmin = cutUserAdmin;

            int userAdminLen = userAdmin.Length;


            // Buffer layout: the update header (maxlength bytes), the two profile bytes, a
            // two-byte little-endian data length, then the data. The userAdminLen bytes counted in
            // the size follow the data and stay zero.
            byte[] writeBytes = new byte[toBeWritten.Length + profilePtr + userAdminLen + 2 + maxlength];

            {
                Array.Copy(Serializer.ToByteArray(myCmProgramUpdateProductItem), 0, writeBytes, overallPtr,
                    maxlength);
                overallPtr += maxlength;
                Array.Copy(profile, 0, writeBytes, overallPtr, profilePtr);
                overallPtr += profilePtr;
                // With a profile low nibble of 7 or 8, the length is written twice and the buffer
                // grows by two bytes to make room.
                if ((profile[1] & 0x0F) == 7 || (profile[1] & 0x0F) == 8)
                {
                    writeBytes[overallPtr++] = Convert.ToByte(toBeWritten.Length & 0x00FF);
                    writeBytes[overallPtr++] = Convert.ToByte(toBeWritten.Length >> 8);
                    byte[] cpy = new byte[writeBytes.Length + 2];
                    Array.Copy(writeBytes, 0, cpy, 0, writeBytes.Length);
                    writeBytes = cpy;
                }
                // Low byte first: a 300-byte payload gives 0x2C, then 0x01.
                writeBytes[overallPtr++] = Convert.ToByte(toBeWritten.Length & 0x00FF);
                writeBytes[overallPtr++] = Convert.ToByte(toBeWritten.Length >> 8);
                Array.Copy(toBeWritten, 0, writeBytes, overallPtr, toBeWritten.Length);
            }

            var successful = cm.CmProgram(hcmse, GlobalProgrammingOption.Call, writeBytes);

            ////////////////////////////////////////////////////////////////////////////

            if (!successful)
            {
                HandleUserDataErrorAndLog(cm, "CmProgram", hcmse, logger, "CmProgram");
                cm.CmRelease(hcmse);
                return false;
            }

            var message = $"Entry {license.FirmCode}:{license.ProductCode} written successfully!";
            // Success is logged to a new logger named after the product, not to the logger passed
            // in.
            var loggerLicense = new Logger(license.ProductName);
            loggerLicense.Info(message);
            cm.CmRelease(hcmse);
            return true;
        }

        /// <summary>
        /// Opens the license's product item (LocalLan, Force, NoUserLimit, on its server) and reads
        /// the free and borrowed counts. Returns true when both reads succeed, and false when the
        /// access fails or a read throws. The ref values are reset to -1 and 0 first.
        /// </summary>
        public bool QuickValidateLicenseAndGetStatistics(License license, ref int freeLicense,
            ref uint borrowedLicenses)
        {
            freeLicense = -1;
            borrowedLicenses = 0;
            // Create handle and TCP connection between Vision Client and the found License box
            const CmAccess.Option ctrlFlags = CmAccess.Option.NoUserLimit;

            var tmpCmAccess = new CmAccess2
            {
                Ctrl = ctrlFlags,
                BoxMask = license.BoxMask,
                SerialNumber = license.BoxSerial,
                FirmCode = license.FirmCode,
                Servername = license.Server,
                ProductCode = license.ProductCode,
                FeatureCode = license.FeatureMap,
                ProductItemReference = license.ProductItemRef
            };
            var cmasso = CmAccessOption.LocalLan;
            var hcmse = InitCmAccess(cmasso, tmpCmAccess);

            if (hcmse != null)
            {
                try
                {
                    new CmLicense(license);
                    freeLicense = GetAmountOfFreeLicenses(hcmse, license);
                    borrowedLicenses = GetAmountOfBorrowedLicenses(hcmse);
                    _cm.CmRelease(hcmse);
                }
                catch
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the fixed firm and product code below can be opened with LocalLan; the handle
        /// is released right away.
        /// </summary>
        public bool FindTestSysLicense()
        {
            const CmAccess.Option ctrlFlags = CmAccess.Option.NoUserLimit;

            var tmpCmAccess = new CmAccess2
            {
                Ctrl = ctrlFlags,
                FirmCode = 100321,
                ProductCode = 777777777,
            };
            var cmasso = CmAccessOption.LocalLan;
            var hcmse = InitCmAccess(cmasso, tmpCmAccess);

            if (hcmse != null)
            {
                try
                {
                    _cm.CmRelease(hcmse);
                }
                catch
                {
                    return false;
                }
                return true;
            }
            return false;
        }


        /// <summary>
        /// Reloads selLicense from its container, with the item reference also required to match,
        /// and returns the fresh copy. It shows an information box and returns null when the
        /// license is gone, when checkIsVirgin is set and the license is unprepared, or when
        /// checkUserDataAdminCounter is set and the stored update counter differs from
        /// selLicense's, meaning user data was written after selLicense was read.
        /// </summary>
        public License GetValidatedLicense(Control owner, License selLicense, bool checkUserDataAdminCounter, bool checkIsVirgin)
        {
            ProductLicense validatedLicense = this.UpdateSingleLicense(selLicense, false);
            if (validatedLicense.Product == null)
            {
                Misc.ShowMessageBoxWithOwner(
                    owner,
                    SharedResources.Properties.Resources.License_NotAvailable,
                    SharedResources.Properties.Resources.MsgBoxCaption_Std,
                    MessageBoxIcon.Information,
                    selLicense);
                return null;
            }
            License license = validatedLicense.Product;

            if (checkIsVirgin && license.LicenseIsUnprepared)
            {
                Misc.ShowMessageBoxWithOwner(
                    owner,
                    SharedResources.Properties.Resources.License_NotPrepared,
                    SharedResources.Properties.Resources.MsgBoxCaption_Std,
                    MessageBoxIcon.Information,
                    selLicense);
                return null;
            }

            if (checkUserDataAdminCounter && selLicense.UserDataUpdateCounter != validatedLicense.Product.UserDataUpdateCounter)
            {
                Misc.ShowMessageBoxWithOwner(
                    owner,
                    SharedResources.Properties.Resources.License_Changed,
                    SharedResources.Properties.Resources.MsgBoxCaption_Std,
                    MessageBoxIcon.Information,
                    selLicense);
                return null;
            }
            return license;
        }
        /// <summary>
        /// With forceUpdate, the flag comes from a freshly reloaded copy; if reloading fails, the
        /// license type name "Borrowing only" decides. Without forceUpdate, the cached flag is
        /// returned.
        /// </summary>
        public bool ActAsBorrowServerOnly(License license, bool forceUpdate)
        {
            if (forceUpdate)
            {
                var tmp = this.UpdateSingleLicense(license, false);
                if (tmp.Product != null)
                {
                    return tmp.Product.ActAsBorrowServerOnly;
                }
                else if (license.LicenseTypeName == "Borrowing only")
                {
                    return true;
                }
                return false;
            }
            return license.ActAsBorrowServerOnly;
        }


        /// <summary>
        /// Finds all entries in server searchlist registry
        /// </summary>
        /// <returns>A dictonory. The key is the server searchlist, the value the subkey</returns>
        public Dictionary<string, string> FindAllServerSearchlistEntries(Control owner)
        {
            ModifyRegistry myRegistry = new ModifyRegistry
            {
                Owner = owner,
                SubKey = "SOFTWARE\\WIBU-SYSTEMS\\CodeMeter\\Server\\CurrentVersion\\ServerSearchList"
            };

            // Subkeys are expected to be named Server1, Server2 and so on. Each step reads
            // Server{i+gap+1}. Example: subkeys Server1 and Server3 (count 2): i=0 reads Server1;
            // at i=1 Server2 is empty, gap becomes 1, and Server3 is read.
            var addressList = new Dictionary<string, string>();

            var sublist = myRegistry.SubKeyCount();
            for (int i = 0, gap = 0; i < sublist; i += 1)
            {
                myRegistry.SubKey =
                    $"SOFTWARE\\WIBU-SYSTEMS\\CodeMeter\\Server\\CurrentVersion\\ServerSearchList\\Server{i + gap + 1}";
                var curAddress = myRegistry.Read("Address");
                if (String.IsNullOrEmpty(curAddress))
                {
                    // A gap moves the numbering on for every later subkey, so each is read once.
                    gap++;
                    myRegistry.SubKey =
                        $"SOFTWARE\\WIBU-SYSTEMS\\CodeMeter\\Server\\CurrentVersion\\ServerSearchList\\Server{i + gap + 1}";
                    curAddress = myRegistry.Read("Address");
                    if (!String.IsNullOrEmpty(curAddress))
                        addressList.Add(myRegistry.SubKey, curAddress);
                }
                else addressList.Add(myRegistry.SubKey, curAddress);
            }
            return addressList;
        }

        /// <summary>
        /// Runs the command-line tool from GetCmu32Path with --clear-serversearchlist and returns
        /// LaunchCommandLineApp's result, with the tool's output in stdOut and stdError.
        /// </summary>
        public static int RemoveServerSearchlistEntries(out string stdOut, out string stdError)
        {
            var exePath = LicenseAdminDialog.GetCmu32Path();
            var args = $"--clear-serversearchlist";
            return LicenseAdminDialog.LaunchCommandLineApp(exePath, args, true, false, out stdOut, out stdError);
        }

        /// <summary>
        /// Writes detailed information about errors or timeout to the log file
        /// </summary>
        /// <param name="cm">the codemeter object</param>
        /// <param name="line">The affected command</param>
        /// <param name="hcmEntry">The handle to the license</param>
        /// <returns></returns>
        private static bool HandleUserDataErrorAndLog(Api cm, string line, HCMSysEntry hcmEntry, Logger logger, string codeMeterFunctionName)
        {
            // Returns true for None and for FunctionNotSupported, which is also logged. Every
            // other code is logged with a reason and returns false.
            var lastErr = cm.CmGetLastErrorCode2();
            if (lastErr == ErrorCodes2.None)
            {
                return true;
            }

            if (lastErr == ErrorCodes2.FunctionNotSupported)
            {
                logger.Info($"{codeMeterFunctionName} returned {lastErr} -> {cm.CmGetLastErrorText()}");
                return true;
            }

            string errorStr;
            switch (lastErr)
            {
                case ErrorCodes2.NoUsbDeviceFound:
                    errorStr = line + ": Handle invalid! CM-Stick removed?";
                    break;
                case ErrorCodes2.InvalidProfile: //ERR_CM_PROFILE_INVALID
                    errorStr = line + ": Appropriate entry not found. Use /pud0x00 during license generation";
                    break;
                default:
                    errorStr = line + ": Other error occurred: " + cm.CmGetLastErrorText();
                    break;
            }
            logger.Info(codeMeterFunctionName + " returned " + errorStr + " -> " + cm.CmGetLastErrorText());
            return false;
        }

        /// <summary>
        /// Local SubSystem access without Force, used for the credential import.
        /// </summary>
        private HCMSysEntry AccessSubsystem()
        {
            var cmAcc2 = new CmAccess2();
            cmAcc2.Ctrl |= CmAccess.Option.SubSystem;
            var hcmse = _cm.CmAccess2(CmAccessOption.Local, cmAcc2);
            return hcmse;
        }

        /// <summary>
        /// Sends the credential text as ASCII to CmExecuteRemoteUpdate on the local subsystem. On
        /// success, newSerial is the first returned container written as mask-serial, for example
        /// "3-1234567"; on failure it stays null. The handle is released in finally.
        /// </summary>
        public bool ImportCredential(string credentials, out string newSerial)
        {
            newSerial = null;
            var hcmse = AccessSubsystem();
            if (hcmse == null)
            {
                return false;
            }
            try
            {
                var data = Encoding.ASCII.GetBytes(credentials);
                CmFas[] fasOut;
                var success = _cm.CmExecuteRemoteUpdate(hcmse, CmExecuteRemoteUpdateOption.UpdateCredentialData, data,
                    null, out fasOut);
                if (success)
                {
                    newSerial = $"{fasOut[0].Mask}-{fasOut[0].Serial}";
                }
                return success;
            }
            finally
            {
                _cm.CmRelease(hcmse);
            }
        }

        /// <summary>
        /// Parses serialNumber into a CmContainer; a zero serial or mask means the text did not
        /// parse and gives false. Otherwise the result is true only if GetBox can open that box on
        /// serverName under firmCode.
        /// </summary>
        public bool ValidateContainer(string serverName, uint firmCode, string serialNumber)
        {
            var containerAsLicense = new CmContainer(serialNumber);
            if (containerAsLicense.Serial == 0 || containerAsLicense.Mask == 0)
            {
                return false;
            }

            var boxAndEntries = GetBox(serverName, containerAsLicense.Mask, containerAsLicense.Serial, firmCode);

            if (boxAndEntries == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns Local for "local host" in any letter case, and Lan for any other name, in which
        /// case it also writes the name into cmacc.Servername. Unlike IsLocalIpAddress, a real
        /// address of this machine is treated as Lan.
        /// </summary>
        private CmAccessOption GetAccessMode(string licenseServer, CmAccess2 cmacc)
        {
            var cmasso = CmAccessOption.Lan;        // remote
            if (string.Equals(licenseServer, "local host", StringComparison.InvariantCultureIgnoreCase))
            {
                cmasso = CmAccessOption.Local;         // local
            }
            else
            {
                cmacc.Servername = licenseServer;
            }
            return cmasso;
        }

        /// <summary>
        /// Opens the product under firmCode (LocalLan, Force, NoUserLimit) and runs CmCrypt2 on
        /// byteArray with box encryption plus user-limit and activation-time checks, using a clone
        /// of the init key. When the access fails it returns false and leaves LastErrorText
        /// unchanged. Otherwise LastErrorText is cleared and set only on failure, and the handle is
        /// released in finally.
        /// </summary>
        private bool CmCrypt(uint productCode, CmCryptOption crypOpt, uint firmCode, ref byte[] byteArray)
        {
            var accessData = new CmAccess2
            {
                Ctrl = CmAccess.Option.NoUserLimit,
                ProductCode = productCode,
                FirmCode = firmCode
            };
            var hcmse = InitCmAccess(CmAccessOption.LocalLan, accessData);

            var cryptData = new CmBaseCrypt2();
            cryptData.Ctrl |= CmBaseCrypt.Option.ConfigCrypt;
            cryptData.Ctrl |= CmBaseCrypt.Option.Config;
            cryptData.EncryptionCodeOptions |= (uint)CodeMeter.CmCrypt.BaseEiDongle.EiBox;
            cryptData.EncryptionCodeOptions |= (uint)CodeMeter.CmCrypt.BaseEiDongle.UserLimitCheck;
            cryptData.EncryptionCodeOptions |= (uint)CodeMeter.CmCrypt.BaseEiDongle.ActivationTimeCheck;

            var cryptParm = new CmCrypt2
            {
           BaseCrypt = cryptData,
                InitKey = (byte[])_cryptInitKey.Clone()
            };

            var successful = false;
            if (hcmse != null)
            {
                try
                {
                    LastErrorText = null;
                    successful = _cm.CmCrypt2(hcmse, crypOpt, cryptParm, byteArray);
                    if (!successful)
                    {
                        LastErrorText = _cm.CmGetLastErrorText();
                    }
                }
                finally
                {
                    _cm.CmRelease(hcmse);
                }
            }
            return successful;
        }

        /// <summary>
        /// Adds Force to the caller's access object, a change that stays on that object, before
        /// opening the access.
        /// </summary>
        private HCMSysEntry InitCmAccess(CmAccessOption mode, CmAccess2 cmacc)
        {
            cmacc.Ctrl |= CmAccess.Option.Force;
            return _cm.CmAccess2(mode, cmacc);
        }
        
        public System.Version GetVersion()
        {
            return _cm.CmGetVersion(null);
        }

        /// <summary>
        /// Accepts 0.0, any major version above 6, and 6.x with a minor of 80 or more. For example,
        /// 6.70 gives false, while 6.80 and 7.0 give true.
        /// </summary>
        public bool CheckVersion(System.Version ver)
        {
            // 0.0 occurs in Vision Developer-Mode, where no codemeter.exe is available
            if(ver.Minor==0 && ver.Major == 0)
            {
                return true;
            }
            if (ver.Major > 6)
                return true;
            if (ver.Major < 6)
                return false;
            if (ver.Minor >= 80)
                return true;
            return false;
        }

        public bool CheckVersion()
        {
            var ver = GetVersion();
            return CheckVersion(ver);
        }

        /// <summary>
        /// Same download-and-deserialize steps as ReadBlacklistFromServer, reading VersionInfoUrl
        /// into a VersionInfo without logging.
        /// </summary>
        public Task<VersionInfo> ReadVersionInfoFromServer()
        {
            return Task.Run(async () =>
            {
                using HttpClient client = new HttpClient();
                using var response = await client.GetAsync(VersionInfoUrl);
                var mytext = await response.Content.ReadAsStringAsync();

                XmlReaderSettings xmlReaderSettings = new XmlReaderSettings
                {
                    DtdProcessing = DtdProcessing.Ignore
                };
                using var textReader = XmlReader.Create(new StringReader(mytext), xmlReaderSettings);

                XmlSerializer serializer = new XmlSerializer(typeof(VersionInfo));
                var versionInfo = (VersionInfo)serializer.Deserialize(textReader);
                return versionInfo;
            });
        }

    }
}
