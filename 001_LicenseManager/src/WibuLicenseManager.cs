/*
 * Wraps the CodeMeter API to find license servers and list their containers and licenses. It also
 * borrows licenses from a borrow server into a client container, returns them, and removes
 * expired, returned or empty borrow containers. Most operations open a short-lived handle through
 * CmAccess2, use it and release it. That handle may be for the subsystem, a container, a firm item
 * or a license. The transfer methods reopen handles between steps instead of holding one. Borrow
 * and return run in a fixed order: client request, transfer on the server license, import of the
 * update on the client, receipt from the client firm item, confirmation on the server. Each
 * payload is also written to a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using CodeMeter;
using CmBoxInfo = CodeMeter.CmBoxInfo;

namespace LicenseManager
{
    public class WibuLicenseManager
    {
        /// <summary>
        /// Firm code fixed at construction. It always goes into firm item handles, transfer
        /// requests and box-content queries. Container handles carry it only when a caller asks for
        /// it or when the container's server is remote.
        /// </summary>
        private readonly uint _firmCode;
        /// <summary>
        /// One API instance shared by every method. After a failed call, the methods read the error
        /// code from it with CmGetLastErrorCode2 before making any other call on it.
        /// </summary>
        private readonly Api _cmApi;
        /// <summary>
        /// Receives the request, update and receipt bytes of each transfer, tagged with a kind
        /// string ("WibuCmRaC", "WibuCmRaU" or "WibuCmRaR") and the client container.
        /// </summary>
        private readonly FileLogging _logging;

        public enum FirmCodes : uint { CmStick = 100321, Soft = 6000459 }

        /// <summary>
        /// Mask 3 is the stick that holds CmDongle and CmSoft licences (see BorrowOptionsDialog).
        /// </summary>
        public enum Mask : ushort { CmDongleAndCmSoft = 3 }

        /// <summary>
        /// No CodeMeter call is made here; the first one happens in a listing or transfer method.
        /// baseLogPath may stay null and is handed to the file logger together with the firm code.
        /// </summary>
        public WibuLicenseManager(uint firmCode, string baseLogPath = null)
        {
            _firmCode = firmCode;
            _logging = new FileLogging(baseLogPath, firmCode);
            _cmApi = new Api();
        }

        /// <summary>
        /// Licenses of every reachable server are concatenated in server order, with localhost
        /// first. With cmContainer null every box is included; otherwise each server contributes
        /// only the box with the same mask and serial. A server whose listing fails contributes
        /// nothing, because ListLicensesSingleServer catches its exceptions.
        /// </summary>
        public CmLicense[] ListAllLicenses(bool includeRemoteServers, bool includeUserInformation, CmContainer cmContainer)
        {
            var newServers = ListAllServers(includeRemoteServers);
            var licenses = new CmLicense[0];

            foreach (var server in newServers)
            {
                licenses = licenses.Concat(ListLicensesSingleServer(server, includeUserInformation, cmContainer)).ToArray();
            }

            return licenses;
        }

        /// <summary>
        /// Candidate names are "localhost" plus, only when includeRemoteServers is set, every name
        /// from the broadcast/multicast discovery. Each candidate is probed by opening a subsystem
        /// handle and reading its version. Candidates that fail the probe are left out, so the
        /// result holds only servers that answered.
        /// </summary>
        private List<CmServer> ListAllServers(bool includeRemoteServers)
        {
            var ipAddresses = new List<string>();
            var servers = new List<CmServer>();

            ipAddresses.Add("localhost");

            // Discovery is queried before the flag is checked; its result is used only inside the
            // branch below.
            var result = _cmApi.CmGetServers(CmGetServersOption.CM_GETSERVERS_LOCAL_AND_NET_BROADCAST_MULTICAST);

            if (includeRemoteServers)
            {
                foreach (var resultItem in result)
                {
                    ipAddresses.Add(resultItem);
                }
            }
            
            foreach (var ipAddress in ipAddresses)
            {
                HCMSysEntry hcmseSystem;
                // GetHandleSubsystem throws when access fails. Catching it here skips that server
                // instead of aborting the whole list.
                try
                {
                    hcmseSystem = GetHandleSubsystem(new CmServer(ipAddress));
                }
                catch
                {
                    continue;
                }

                var version = _cmApi.CmGetVersion(hcmseSystem);
                // The handle is released right after the version is read, so no subsystem handle
                // stays open across loop iterations.
                _cmApi.CmRelease(hcmseSystem);

                servers.Add(new CmServer(ipAddress, version));
            }

            return servers;
        }


        /// <summary>
        /// Turns DoDeleteContainer's bool into a code: ERR_OKAY when it succeeds, otherwise the
        /// code it reported. The log receives the error line when the cleanup call fails.
        /// </summary>
        public ErrorCodes2 DeleteContainer(CmContainer container, Logger log)
        {
            if (!DoDeleteContainer(container, log, out var errorCode))
            {
                return errorCode;
            }

            return ErrorCodes2.ERR_OKAY;
        }

        /// <summary>
        /// Scans local containers and handles only those whose name, read through
        /// DoGetContainerName, contains "Borrow Licenses only". For each one it removes expired and
        /// returned borrow entries, then deletes the whole container if no product item with a
        /// nonzero product code is left. The returned count is the number of containers passed to
        /// DoDeleteContainer, whatever that call returned. An exception from GetHandleFirmItem
        /// inside the cleanup step is not caught here.
        /// </summary>
        public int DoCleanupUnusedBorrowContainersAndLicenses(Logger log)
        {
            var amountDeletedContainer = 0;

            foreach (var container in ListAllLocalCmContainersWithStatus())
            {
                if (DoGetContainerName(container, log, out var name, out var error)
                    && name.Contains("Borrow Licenses only"))
                {
                    // The cleanup runs before HasProductItems, so entries removed here no longer
                    // count as product items when deciding whether to delete the container.
                    DoDeleteExpiredAndReturnedLicenses(container, log, out error);

                    if (!HasProductItems(container))
                    {
                        DoDeleteContainer(container, log, out error);
                        amountDeletedContainer++;
                    }
                }
            }
            return amountDeletedContainer;
        }

        /// <summary>
        /// Same pattern as DeleteContainer. It returns ERR_OKAY with the name on success, otherwise
        /// the error code DoGetContainerName set; containerName is then empty or partly filled.
        /// </summary>
        public ErrorCodes2 GetContainerName(CmContainer container, Logger log, out string containerName)
        {
            if (!DoGetContainerName(container, log, out containerName, out var errorCode))
            {
                return errorCode;
            }

            return ErrorCodes2.ERR_OKAY;
        }

        /// <summary>
        /// The borrow runs as a chain of steps. First a push request is made on the client
        /// container. The server license then transfers with an expiry time, producing an update.
        /// The client imports the update, its firm item makes a receipt, and the server license
        /// confirms that receipt. Finally, expired and returned entries are cleared from the
        /// client. Each step opens its own handle and releases it before the next handle is opened.
        /// The first failing step ends the method with its error code. CreatePushRequest,
        /// GetHandleLicense and GetHandleFirmItem throw instead of returning a code.
        /// </summary>
        public ErrorCodes2 BorrowLicense(CmContainer borrowClientContainer, CmLicense serverLicense, uint borrowSeconds, Logger log)
        {
            // The firm code is included, so the handle targets this firm's item in the client
            // container. A null handle means the container could not be reached.
            var hcmseClient = GetHandleContainer(borrowClientContainer, true, out var errorResult);

            if (hcmseClient == null)
            {
                return ErrorCodes2.ERR_COMM_UNKNOWNDEVICE;
            }

            log.Info("Call CreatePushRequest");
            // CreatePushRequest releases the handle and throws on failure, so a failed request
            // leaves this method as an exception, not as an error code.
            var request = CreatePushRequest(hcmseClient, log);
            // The request is logged before the handle is released, tagged with the client
            // container.
            _logging.WriteFile("WibuCmRaC", request, borrowClientContainer);
            _cmApi.CmRelease(hcmseClient);

            // Requests of 3600 seconds or less are passed on unchanged. Example: 7200 requested
            // becomes 3600 here.
            if (borrowSeconds > 3600)
            {
                // CodeMeter adds additional borrow time of 3600 seconds = 1 hour
                borrowSeconds -= 3600;
            }

            // DateTime.Now is already local time, so ToLocalTime leaves it as it is. Example: at
            // 10:00 with 5400 seconds requested, the value becomes 1800 above and the expiry
            // 10:30.
            var now = DateTime.Now.ToLocalTime();
            now = now.AddSeconds(borrowSeconds);
            
            var borrowExpTime = new CmTimeExtended(now);
            // GetHandleLicense throws when the server license cannot be opened, which ends the
            // borrow with an exception before any transfer.
            var hcmseServerLicense = GetHandleLicense(serverLicense);

            log.Info("Call DoBorrow");
            // DoBorrow has already released the server license handle when it returns false.
            if (!DoBorrow(hcmseServerLicense, request, borrowExpTime, log, out var update, out errorResult))
            {
                return errorResult;
            }

            // The update from the server is logged before it is imported on the client.
            _logging.WriteFile("WibuCmRaU", update, borrowClientContainer);
            _cmApi.CmRelease(hcmseServerLicense);

            // The client container is opened again because the first handle was released right
            // after the request was built.
            hcmseClient = GetHandleContainer(borrowClientContainer, true, out errorResult);

            if (hcmseClient == null)
            {
                return errorResult;
            }

            log.Info("Call ImportUpdate");
            if (!DoImportUpdate(hcmseClient, update, log, out errorResult))
            {
                _cmApi.CmRelease(hcmseClient);
                return errorResult;
            }

            _cmApi.CmRelease(hcmseClient);

            // The receipt must come from the firm item (firm code, product code 0) of the client
            // container. GetHandleFirmItem throws if that firm item does not exist.
            var hcmseFirmItem = GetHandleFirmItem(borrowClientContainer);

            log.Info("Call CreateReceipt");
            if (!DoCreateReceipt(hcmseFirmItem, log, out var receipt, out errorResult))
            {
                _cmApi.CmRelease(hcmseFirmItem);
                return errorResult;
            }

            // The receipt is logged, then the server license is reopened to confirm it.
            _logging.WriteFile("WibuCmRaR", receipt, borrowClientContainer);
            _cmApi.CmRelease(hcmseFirmItem);
            hcmseServerLicense = GetHandleLicense(serverLicense);

            log.Info("Call DoConfirmTransfer");
            // Confirmation needs the receipt the client produced after importing. Without it the
            // server side of the transfer is not finished.
            if (!DoConfirmTransfer(hcmseServerLicense, receipt, log, out errorResult))
            {
                _cmApi.CmRelease(hcmseServerLicense);
                return errorResult;
            }

            _cmApi.CmRelease(hcmseServerLicense);

            log.Info("Call DoDeleteExpiredAndReturnedLicenses");
            // This removes expired or returned borrow entries from the client container after the
            // confirmation. A failure here is still returned as the method's result.
            if (!DoDeleteExpiredAndReturnedLicenses(borrowClientContainer, log, out errorResult))
            {
                return errorResult;
            }

            return ErrorCodes2.ERR_OKAY;
        }

        /// <summary>
        /// The client license handle is used to find the borrow-server license it came from. Then a
        /// return request is made on the client and the server transfers the return, producing an
        /// update. The client imports the update, its firm item makes a receipt, and the server
        /// confirms it. The code starts as ERR_COMM_WRONGPROTOCOL and stays so when no matching
        /// server license is found; after a full run it is ERR_OKAY from the confirmation. Failures
        /// after the request step clean expired entries on the client license and, except for the
        /// confirmation step, also run the container cleanup.
        /// </summary>
        public ErrorCodes2 ReturnLicense(CmLicense clientLicense, Logger log)
        {
            var errorCode = ErrorCodes2.ERR_COMM_WRONGPROTOCOL;
            var hcmseClientLicense = GetHandleLicense(clientLicense);
            // GetServerLicenseForClientLicense releases the client handle when it finds no match,
            // and leaves it open when it returns a license.
            var serverLicense = GetServerLicenseForClientLicense(hcmseClientLicense);

            if (serverLicense != null && hcmseClientLicense != null)
            {
                log.Info("Call CreateReturnRequest");
                var requestCreated = DoCreateReturnRequest(hcmseClientLicense, log, out var request, out errorCode);
                // The request bytes are logged right after the call, before its success is
                // checked.
                _logging.WriteFile("WibuCmRaC", request, clientLicense.CmContainer);
                // DoCreateReturnRequest released the client handle on failure, so it is reopened
                // for the expired-entry cleanup. The method then goes on to the transfer step with
                // the request it received.
                if (!requestCreated)
                {
                    // Error does not exist in CodeMeter http://localhost:22352/en/doc/CmApi.html#ReturnRequest
                    hcmseClientLicense = GetHandleLicense(clientLicense);
                    _cmApi.CmLtCleanup(hcmseClientLicense, CmLtCleanupOption.LT_CLEANUP_OPTION_EXPIRED);
                    CleanupUpOldLicensesAndContainer(clientLicense, log);
                }
                _cmApi.CmRelease(hcmseClientLicense);

                // The server license is opened from its own container and server, which can differ
                // from the client's.
                var hcmseServerLicense = GetHandleLicense(serverLicense);

                if (hcmseServerLicense == null)
                {
                    return ErrorCodes2.ERR_COMM_UNKNOWNDEVICE;
                }

                log.Info("Call DoReturn");
                // A failed return still tidies the client: its expired entries are cleaned and the
                // container cleanup runs before the code is returned.
                if (!DoReturn(hcmseServerLicense, request, log, out var exportedUpdate, out errorCode))
                {
                    hcmseClientLicense = GetHandleLicense(clientLicense);
                    _cmApi.CmLtCleanup(hcmseClientLicense, CmLtCleanupOption.LT_CLEANUP_OPTION_EXPIRED);
                    _cmApi.CmRelease(hcmseClientLicense);
                    CleanupUpOldLicensesAndContainer(clientLicense, log);
                    return errorCode;
                }

                // The update from the server is logged under the client container, like the other
                // payloads of this transfer.
                _logging.WriteFile("WibuCmRaU", exportedUpdate, clientLicense.CmContainer);

                _cmApi.CmRelease(hcmseServerLicense);

                // The client container is opened with the firm code to import the server's return
                // update.
                var hcmseClient = GetHandleContainer(clientLicense.CmContainer, true, out errorCode);

                if (hcmseClient == null)
                {
                    return errorCode;
                }

                log.Info("Call ImportUpdate");
                if (!DoImportUpdate(hcmseClient, exportedUpdate, log, out errorCode))
                {
                    hcmseClientLicense = GetHandleLicense(clientLicense);
                    _cmApi.CmLtCleanup(hcmseClientLicense, CmLtCleanupOption.LT_CLEANUP_OPTION_EXPIRED);
                    _cmApi.CmRelease(hcmseClientLicense);
                    CleanupUpOldLicensesAndContainer(clientLicense, log);
                    return errorCode;
                }

                _cmApi.CmRelease(hcmseClient);

                // As in BorrowLicense, the receipt comes from the client's firm item, and
                // GetHandleFirmItem throws if it is missing.
                var hcmseFirmItem = GetHandleFirmItem(clientLicense.CmContainer);

                log.Info("Call CreateReceipt");
                if (!DoCreateReceipt(hcmseFirmItem, log, out var receipt, out errorCode))
                {
                    hcmseClientLicense = GetHandleLicense(clientLicense);
                    _cmApi.CmLtCleanup(hcmseClientLicense, CmLtCleanupOption.LT_CLEANUP_OPTION_EXPIRED);
                    _cmApi.CmRelease(hcmseClientLicense);
                    CleanupUpOldLicensesAndContainer(clientLicense, log);
                    return errorCode;
                }

                _logging.WriteFile("WibuCmRaR", receipt, clientLicense.CmContainer);
                _cmApi.CmRelease(hcmseFirmItem);
                hcmseServerLicense = GetHandleLicense(serverLicense);

                log.Info("Call DoConfirmTransfer");
                // If the confirmation fails, only the expired cleanup on the client license runs;
                // the container cleanup is skipped on this path.
                if (!DoConfirmTransfer(hcmseServerLicense, receipt, log, out errorCode))
                {
                    hcmseClientLicense = GetHandleLicense(clientLicense);
                    _cmApi.CmLtCleanup(hcmseClientLicense, CmLtCleanupOption.LT_CLEANUP_OPTION_EXPIRED);
                    _cmApi.CmRelease(hcmseClientLicense);
                    return errorCode;
                }

                _cmApi.CmRelease(hcmseServerLicense);
            }
            // Reached after a full return and when no server license was found. Leftover entries
            // are removed in both cases, and the client container is deleted if its name contains
            // "Unavailable".
            CleanupUpOldLicensesAndContainer(clientLicense, log);
            return errorCode;
        }

        /// <summary>
        /// First removes expired and returned entries from the license's container. If that bulk
        /// step fails, it runs an expired-entry cleanup on this one license instead. Then it
        /// deletes the container when its name contains "Unavailable". GetHandleFirmItem and
        /// GetHandleLicense may throw from here.
        /// </summary>
        private void CleanupUpOldLicensesAndContainer(CmLicense clientLicense, Logger log)
        {
            log.Info("Call DoDeleteExpiredAndReturnedLicenses");
            if (!DoDeleteExpiredAndReturnedLicenses(clientLicense.CmContainer, log, out var errorCode))
            {
                var hcmseClientLicense = GetHandleLicense(clientLicense);
                _cmApi.CmLtCleanup(hcmseClientLicense, CmLtCleanupOption.LT_CLEANUP_OPTION_EXPIRED);
                _cmApi.CmRelease(hcmseClientLicense);
            }
            if (DoGetContainerName(clientLicense.CmContainer, log, out var name, out errorCode) && name.Contains("Unavailable"))
            {
                DoDeleteContainer(clientLicense.CmContainer, log, out errorCode);
            }
        }

        /// <summary>
        /// Writes the box status into cmContainer.Status. The container is opened without the firm
        /// code so any container of the box can be reached. If the handle cannot be opened, the
        /// status is set to a fresh value with only CM_BOX_STATUS_HAS_ERROR. If CmGetInfo returns
        /// null, the existing status is kept.
        /// </summary>
        public void FillBoxStatus(ref CmContainer cmContainer)
        {
            var boxVersion = new Version(cmContainer.BoxInfo.MajorVersion, cmContainer.BoxInfo.MinorVersion);
            // Using Firmcode of Baustein since we need this information for license selection when activating customer licenses
            var hcmseContainer = GetHandleContainer(cmContainer, false, out var errorCode);
            if (hcmseContainer == null)
            {
                // Dummy to create (Existing Container) with status none
                cmContainer.Status = new CmBoxStatus
                {
                    Status = CmBoxStatus.Flags.CM_BOX_STATUS_HAS_ERROR
                };
                return;
            }

            var cmStatus = _cmApi.CmGetInfo(hcmseContainer, CmGetInfoOption.CM_GET_INFO_OPTION_BOXSTATUS);
            if (cmStatus != null)
            {
                cmContainer.Status = (CmBoxStatus)cmStatus;
            }
            _cmApi.CmRelease(hcmseContainer);
        }

        /// <summary>
        /// Lists boxes on the local server only, without reading their status. An unreachable local
        /// subsystem gives an empty array, not an exception.
        /// </summary>
        public CmContainer[] ListAllLocalCmContainersWithoutStatus()
        {
            var localServer = new CmServer("localhost");
            var containers = new List<CmContainer>();
            HCMSysEntry hcmseSystem = null;

            try
            {
                hcmseSystem = GetHandleSubsystem(localServer);
            }
            catch (Exception)
            {
                // Keine Licensemanager gefunden
            }

            if (hcmseSystem != null)
            {
                var boxInfos = _cmApi.CmGetBoxes(hcmseSystem, 0);
                // CmGetBoxes has already returned the box list, so the handle is released before
                // the loop.
                _cmApi.CmRelease(hcmseSystem);

                foreach (var boxInfo in boxInfos)
                {
                    var boxVersion = new Version(boxInfo.MajorVersion, boxInfo.MinorVersion);
                    var cmContainer = new CmContainer(boxInfo, localServer, boxVersion);
                    containers.Add(cmContainer);
                }
            }

            return containers.ToArray();
        }

        /// <summary>
        /// Same listing as ListAllLocalCmContainersWithoutStatus, plus the status logic of
        /// FillBoxStatus repeated inline for each box; the two should change together. Every box is
        /// added, either with its real status or with the HAS_ERROR placeholder.
        /// </summary>
        public CmContainer[] ListAllLocalCmContainersWithStatus()
        {
            var localServer = new CmServer("localhost");
            var containers = new List<CmContainer>();
            HCMSysEntry hcmseSystem = null;

            try
            {
                hcmseSystem = GetHandleSubsystem(localServer);
            }
            catch (Exception)
            {
                // Keine Licensemanager gefunden
            }

            if (hcmseSystem != null)
            {
                var boxInfos = _cmApi.CmGetBoxes(hcmseSystem, 0);
                _cmApi.CmRelease(hcmseSystem);

                foreach (var boxInfo in boxInfos)
                {
                    var boxVersion = new Version(boxInfo.MajorVersion, boxInfo.MinorVersion);
                    var cmContainer = new CmContainer(boxInfo, localServer, boxVersion);
                    // Using Firmcode of Baustein since we need this information for license selection when activating customer licenses
                    var hcmseContainer = GetHandleContainer(cmContainer, false, out var errorCode);
                    if (hcmseContainer == null)
                    {
                        // Dummy to create (Existing Container) with status none
                        cmContainer.Status = new CmBoxStatus
                        {
                            Status = CmBoxStatus.Flags.CM_BOX_STATUS_HAS_ERROR
                        };
                        containers.Add(cmContainer);
                    }
                    else
                    {
                        var cmStatus = _cmApi.CmGetInfo(hcmseContainer, CmGetInfoOption.CM_GET_INFO_OPTION_BOXSTATUS);
                        if (cmStatus != null)
                        {
                            cmContainer.Status = (CmBoxStatus)cmStatus;
                        }
                        _cmApi.CmRelease(hcmseContainer);
                        containers.Add(cmContainer);
                    }
                }
            }
            return containers.ToArray();
        }

        /// <summary>
        /// Includes remote servers found by discovery. Each server adds its boxes through
        /// ListCmContainersSingleServer, localhost first.
        /// </summary>
        public CmContainer[] ListAllCmContainers()
        {
            var newServers = ListAllServers(true);
            var containers = new CmContainer[0];

            foreach (var server in newServers)
            {
                containers = containers.Concat(ListCmContainersSingleServer(server)).ToArray();
            }

            return containers;
        }

        /// <summary>
        /// For each container from all servers, one entry gets a firm code chosen by mask:
        /// FIRM_CODE when the mask equals CmBoxMaskUFC, FIRM_CODE_2015 otherwise. Containers that
        /// are not old-generation, soft or cloud also get a second entry with FIRM_CODE. Example: a
        /// non-UFC hardware container yields two entries, one with FIRM_CODE_2015 and one with
        /// FIRM_CODE. An old-generation one yields only the first.
        /// </summary>
        public CmContainer[] ListAllPotentialContainersWithFirmcodes()
        {
            var allCmContainers = new List<CmContainer>();

            foreach (var container in ListAllCmContainers().ToList())
            {
                // The listed container objects themselves are changed here, not copies.
                container.Firmcode = Definitions.FIRM_CODE_2015;

                if (container.Mask == Definitions.CmBoxMaskUFC)
                {
                    container.Firmcode = Definitions.FIRM_CODE;
                }

                allCmContainers.Add(container);

                if (!container.IsOldGen && !container.IsSoftContainer && !container.IsCloudContainer)
                {
                    // The extra entry is a new object built from the container's string form, so
                    // setting its firm code leaves the first entry unchanged.
                    var newContainer = new CmContainer(container.ToString());
                    newContainer.Firmcode = Definitions.FIRM_CODE;
                    allCmContainers.Add(newContainer);
                }
            }

            return allCmContainers.ToArray();
        }

        /// <summary>
        /// Concatenates the per-server candidate lists for borrowing, with localhost first and
        /// remote servers only when requested.
        /// </summary>
        public CmContainer[] ListAllCmContainersForBorrowing(string cmContainerId, ushort excludedBoxMask,
            uint excludedBoxSerial, bool includeRemoteServers, bool showCreateContainerAutomatically)
        {
            var newServers = ListAllServers(includeRemoteServers);
            var containers = new CmContainer[0];

            foreach (var server in newServers)
            {
                containers = containers.Concat(ListCmContainersSingleServerForBorrowing(cmContainerId, excludedBoxMask,
                    excludedBoxSerial, server, showCreateContainerAutomatically)).ToArray();
            }

            return containers;
        }

        /// <summary>
        /// Picks the boxes on one server that can receive borrowed licenses. A box passes the first
        /// filter if its mask is 3 or CmManager.GetActId gives actId for it. The box matching both
        /// excludedBoxMask and excludedBoxSerial is skipped. With actId null, a box is kept if the
        /// firm item for the firm code opens, or else if its mask is in [3, 127) and its major
        /// version is at least 2. With actId "2003", a box is kept for mask [3, 127) with major
        /// version 3 or more, or for the UFC mask with major version 3 or more. Any other actId
        /// adds no boxes.
        /// </summary>
        private CmContainer[] ListCmContainersSingleServerForBorrowing(string actId, ushort excludedBoxMask,
            uint excludedBoxSerial, CmServer server, bool showCreateContainerAutomatically)
        {
            var cmContainers = new List<CmContainer>();

            HCMSysEntry hcmseSystem = null;

            try
            {
                hcmseSystem = GetHandleSubsystem(server);
            }
            catch (Exception)
            {
                // Keine Licensemanager gefunden
            }

            if (hcmseSystem != null)
            {
                var boxInfos = _cmApi.CmGetBoxes(hcmseSystem, 0);
                _cmApi.CmRelease(hcmseSystem);

                if (showCreateContainerAutomatically)
                {
                    // The mask 0, serial 0 entry is added before the real boxes, so it comes
                    // first, and only when the server answered.
                    cmContainers.Add(new CmContainer(0, 0, server));
                }

                foreach (var boxInfo in boxInfos)
                {
                    if (boxInfo.BoxMask != 3 && CmManager.GetActId(boxInfo) != actId)
                    {
                        continue;
                    }

                    // Both mask and serial must match for the skip, so other boxes with the same
                    // mask stay in.
                    if (boxInfo.BoxMask == excludedBoxMask && boxInfo.SerialNumber == excludedBoxSerial)
                    {
                        continue;
                    }

                    var boxVersion = new Version(boxInfo.MajorVersion, boxInfo.MinorVersion);
                    var cmContainer = new CmContainer(boxInfo.BoxMask, boxInfo.SerialNumber, server, boxVersion);
                    if (actId == null)
                    {
                        try
                        {
                            // The handle is opened only to test whether the firm item is present
                            // and is released at once. GetHandleFirmItem throws when it is absent,
                            // which sends control to the catch.
                            var hcmseContainer = GetHandleFirmItem(cmContainer);
                            _cmApi.CmRelease(hcmseContainer);
                            cmContainers.Add(cmContainer);
                        }
                        catch (Exception)
                        {
                            // No Fimritem with Firmcode 6000459.
                            if (boxInfo.BoxMask < 127 && boxInfo.BoxMask >= 3 && boxInfo.MajorVersion >= 2)
                            {
                                cmContainers.Add(cmContainer);
                            }
                        }
                        // The continue stops a null actId from reaching the string comparison
                        // below.
                        continue;
                    }

                    if (actId == "2003") //CM Act
                    {
                        // Example: a mask 3 box with major version 3 is added here. A mask 3 box
                        // with major version 2 passes the filter above but is not added.
                        if (boxInfo.BoxMask < 127 && boxInfo.BoxMask >= 3 && boxInfo.MajorVersion >= 3) //Codemeter Classic
                        {
                            cmContainers.Add(cmContainer);
                        }

                        if (boxInfo.BoxMask == Definitions.CmBoxMaskUFC && boxInfo.MajorVersion >= 3) //AXProtector
                        {
                            cmContainers.Add(cmContainer);
                        }

                        continue;
                    }
                }
            }

            return cmContainers.ToArray();
        }

        /// <summary>
        /// Lists every box on one server, including its extended serial, without reading status. An
        /// unreachable server gives an empty array.
        /// </summary>
        public CmContainer[] ListCmContainersSingleServer(CmServer server)
        {
            var cmContainers = new List<CmContainer>();

            HCMSysEntry hcmseSystem = null;

            try
            {
                hcmseSystem = GetHandleSubsystem(server);
            }
            catch (Exception)
            {
                // Keine Licensemanager gefunden
            }

            if (hcmseSystem != null)
            {
                var boxInfos = _cmApi.CmGetBoxes(hcmseSystem, 0);
                _cmApi.CmRelease(hcmseSystem);

                foreach (var boxInfo in boxInfos)
                {
                    var boxVersion = new Version(boxInfo.MajorVersion, boxInfo.MinorVersion);
                    var cmContainer = new CmContainer(boxInfo.BoxMask, boxInfo.SerialNumber, server, boxVersion, boxInfo.ExtendedSerial);

                    cmContainers.Add(cmContainer);
                }
            }

            return cmContainers.ToArray();
        }

        /// <summary>
        /// Same as the other overload with the server fixed to localhost.
        /// </summary>
        public CmContainer RegisterCmContainer(string lif, bool isFile)
        {
            return RegisterCmContainer(lif, new CmServer("localhost"), isFile);
        }

        /// <summary>
        /// With isFile set, lif is a path whose text is read. Otherwise lif names a manifest
        /// resource of the executing assembly, and a missing resource makes the stream null, which
        /// raises InvalidOperationException. The text is UTF-8 encoded and imported by ImportLif,
        /// which returns the container the import reports.
        /// </summary>
        public CmContainer RegisterCmContainer(string lif, CmServer server, bool isFile)
        {
            if (isFile)
            {
                lif = ReadFileToBuffer(lif);
            }
            else
            {
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(lif))
                {
                    using (var reader = new StreamReader(stream ?? throw new InvalidOperationException()))
                    {
                        lif = reader.ReadToEnd();
                    }
                }
            }

            return ImportLif(Encoding.UTF8.GetBytes(lif), server);
        }

        /// <summary>
        /// Access is local unless CmManager.IsLocalIpAddress rejects the address; then network
        /// access is used with the address as server name. A null handle becomes an exception, so
        /// callers use try/catch rather than a null check.
        /// </summary>
        private HCMSysEntry GetHandleSubsystem(CmServer server)
        {
            var access2 = new CmAccess2()
            {
                // Used for requests that require no container access (e.g. receive subsystem version)
                // https://doc.wibu.com/codemeter/codemeter_developer_guide.htm#Structure_CM_Access
                Ctrl = CmAccess.Option.CM_ACCESS_SUBSYSTEM
            };

            var accessOption = CmAccessOption.CM_ACCESS_LOCAL;
            if (!CmManager.IsLocalIpAddress(server.IpAddress))
            {
                accessOption = CmAccessOption.CM_ACCESS_NETWORK;
                access2.Servername = server.IpAddress;
            }

            var hcmseSystem = _cmApi.CmAccess2(accessOption, access2);
            if (hcmseSystem == null)
            {
                throw new Exception("Subsystem Access Failed.");
            }

            return hcmseSystem;
        }

        /// <summary>
        /// Opens a container by mask and serial. With no server the access option is
        /// CM_ACCESS_LOCALLMADD2. A non-local server uses network access with the server name and
        /// always adds the firm code, whatever useFirmcode says. A local server uses local access,
        /// with the firm code only when useFirmcode is set. On failure it returns null and sets
        /// ERR_COMM_UNKNOWNDEVICE instead of throwing.
        /// </summary>
        private HCMSysEntry GetHandleContainer(CmContainer cmContainer, bool useFirmcode, out ErrorCodes2 errorCode)
        {
            errorCode = ErrorCodes2.ERR_OKAY;

            var access2 = new CmAccess2()
            {
                BoxMask = cmContainer.Mask,
                SerialNumber = cmContainer.Serial
            };

            if (useFirmcode)
            {
                access2.FirmCode = _firmCode;
            }

            access2.Ctrl |= CmAccess.Option.CM_ACCESS_WINLM; // Gruppenausleihe
            access2.Ctrl |= CmAccess.Option.CM_ACCESS_BLOCK; // Die Kommunikation wird blockiert, bis ein CmStick gefunden oder eine Ueberschreitung von Timeout2-Milli-Sekunden eintritt.

            var accessOption = CmAccessOption.CM_ACCESS_LOCAL;
            if (cmContainer.Server == null)
            {
                accessOption = CmAccessOption.CM_ACCESS_LOCALLMADD2;
            }
            else if (!CmManager.IsLocalIpAddress(cmContainer.Server.IpAddress))
            {
                accessOption = CmAccessOption.CM_ACCESS_NETWORK;
                access2.Servername = cmContainer.Server.IpAddress;
                access2.FirmCode = _firmCode; //CM_ACCESS_TRY_SMALLNET benutzen? Es gibt noch einen Bug von Wibu für huge Speed Einbrüche: 23268 (CM_ACCESS_NETWORK) und 23269 (CM_ACCESS_TRY_SMALLNET) werden im Docker nicht gefunden, 23268 (CM_ACCESS_NETWORK) sollte aber unabhängig von Grösse des LAN Netzwerkes stabiler laufen und firmcode muss mitgegeben werden.
            }

            var hcmseClient = _cmApi.CmAccess2(accessOption, access2);
            if (hcmseClient == null)
            {
                errorCode = ErrorCodes2.ERR_COMM_UNKNOWNDEVICE;
                return null;
            }

            return hcmseClient;
        }

        /// <summary>
        /// Opens the firm item of the firm code in a container; product code 0 selects the firm
        /// item rather than a product. Access is chosen as in GetHandleContainer, but here the firm
        /// code is always set. A null handle becomes an exception whose message names the firm code
        /// and the container.
        /// </summary>
        private HCMSysEntry GetHandleFirmItem(CmContainer cmContainer)
        {
            var access2 = new CmAccess2()
            {
                BoxMask = cmContainer.Mask,
                SerialNumber = cmContainer.Serial,
                FirmCode = _firmCode,
                ProductCode = 0
            };

            access2.Ctrl |= CmAccess.Option.CM_ACCESS_WINLM; // Gruppenausleihe
            access2.Ctrl |= CmAccess.Option.CM_ACCESS_BLOCK; // Die Kommunikation wird blockiert, bis ein CmStick gefunden oder eine Ueberschreitung von Timeout2-Milli-Sekunden eintritt.

            var accessOption = CmAccessOption.CM_ACCESS_LOCAL;
            if (cmContainer.Server == null)
            {
                accessOption = CmAccessOption.CM_ACCESS_LOCALLMADD2;
            }
            else if (!CmManager.IsLocalIpAddress(cmContainer.Server.IpAddress))
            {
                accessOption = CmAccessOption.CM_ACCESS_NETWORK;
                access2.Servername = cmContainer.Server.IpAddress;
            }

            var hcmseClient = _cmApi.CmAccess2(accessOption, access2);
            if (hcmseClient == null)
            {
                throw new Exception($"Firm Code {access2.FirmCode} in CmContainer {cmContainer} not found.");
            }

            return hcmseClient;
        }

        /// <summary>
        /// A null license gives a null handle. Otherwise firm code, product code, item reference,
        /// mask and serial select the product item. license.CmContainer.Server must be set because
        /// its address is read. Unlike the container methods, there is no LOCALLMADD2 branch for a
        /// missing server. A null handle becomes an exception.
        /// </summary>
        private HCMSysEntry GetHandleLicense(CmLicense license)
        {
            if (license == null)
            {
                return null;
            }

            var access2 = new CmAccess2()
            {
                FirmCode = license.FirmCode,
                ProductCode = license.ProductCode,
                ProductItemReference = license.ProductItemReference,
                BoxMask = license.CmContainer.Mask,
                SerialNumber = license.CmContainer.Serial
            };

            access2.Ctrl |= CmAccess.Option.CM_ACCESS_WINLM; // Gruppenausleihe
            access2.Ctrl |= CmAccess.Option.CM_ACCESS_BLOCK; // Die Kommunikation wird blockiert, bis ein CmStick gefunden oder eine Ueberschreitung von Timeout2-Milli-Sekunden eintritt.

            var accessOption = CmAccessOption.CM_ACCESS_LOCAL;
            if (!CmManager.IsLocalIpAddress(license.CmContainer.Server.IpAddress))
            {
                accessOption = CmAccessOption.CM_ACCESS_NETWORK;
                access2.Servername = license.CmContainer.Server.IpAddress;
                // Ohne Firmcode wird nicht bei Bedarf ins Netzwerk gesucht
            }

            var hcmse = _cmApi.CmAccess2(accessOption, access2);

            if (hcmse == null)
            {
                // Gefunden wird nur, wenn in der ProductView eine Lizenz vorhanden ist -> ansonsten RaU
                throw new Exception($"License {license.FirmCode}:{license.ProductCode} not found.");
            }

            return hcmse;
        }

        /// <summary>
        /// Reads the client entry's transfer mask, serial and transfer id. It then lists licenses
        /// on all servers for the box with that mask and serial. Among them it keeps BorrowServer
        /// licenses whose firm code, product code, mask and serial match the client entry. For
        /// each, it reads the server's transfer history and returns the first license whose history
        /// has an entry with the client's transfer id. Without a match it releases the client
        /// handle and returns null.
        /// </summary>
        private CmLicense GetServerLicenseForClientLicense(HCMSysEntry hcmseClientLicense)
        {
            var cmBoxEntry = (CmBoxEntry2)_cmApi.CmGetInfo(hcmseClientLicense, CmGetInfoOption.CM_GET_INFO_OPTION_BOXENTRY2);
            // The container carries no server. ListLicensesSingleServer compares only its mask and
            // serial, so the lookup matches that box on any server.
            var cmContainerWithoutServer = new CmContainer(cmBoxEntry.TransferBoxMask, cmBoxEntry.TransferSerialNumber);
            var serverLicenses = ListAllLicenses(true, false, cmContainerWithoutServer);
            foreach (var serverLicense in serverLicenses)
            {
                if (serverLicense.LicenseBorrowType == CmLicenseBorrowType.BorrowServer
                    && cmBoxEntry.FirmCode == serverLicense.FirmCode
                    && cmBoxEntry.ProductCode == serverLicense.ProductCode
                    && cmBoxEntry.TransferBoxMask == serverLicense.Mask
                    && cmBoxEntry.TransferSerialNumber == serverLicense.Serial)
                {
                    var access2 = new CmAccess2()
                    {
                        Servername = serverLicense.CmContainer.Server.IpAddress,
                        BoxMask = serverLicense.Mask,
                        SerialNumber = serverLicense.Serial,
                        FirmCode = serverLicense.FirmCode,
                        ProductCode = serverLicense.ProductCode,
                        ProductItemReference = serverLicense.ProductItemReference
                    };

                    // Fix for Error: -107 Box not found Issue (Only happens on CodeMeter > 7.x)
                    access2.Ctrl |= CmAccess.Option.CM_ACCESS_WINLM; // Gruppenausleihe
                    access2.Ctrl |= CmAccess.Option.CM_ACCESS_BLOCK; // Die Kommunikation wird blockiert, bis ein CmStick gefunden oder eine Ueberschreitung von Timeout2-Milli-Sekunden eintritt.


                    // Opened with CM_ACCESS_LOCALLMADD2 and the server's address as server name,
                    // whichever machine that is.
                    var hcmseServerLicense = _cmApi.CmAccess2(CmAccessOption.CM_ACCESS_LOCALLMADD2, access2);
                    var history = (CmLtHistory[])_cmApi.CmGetInfo(hcmseServerLicense, CmGetInfoOption.CM_GET_INFO_OPTION_TRANSFER_HISTORY);
                    _cmApi.CmRelease(hcmseServerLicense);

                    foreach (var historyEntity in history)
                    {
                        // The first history entry with the same transfer id settles the match;
                        // later server licenses are not checked.
                        if (CompareTransferId(historyEntity.TransferId, cmBoxEntry.TransferId))
                        {
                            return serverLicense;
                        }
                    }
                }
            }
            _cmApi.CmRelease(hcmseClientLicense);
            return null;
        }

        /// <summary>
        /// Builds a push request for the firm code on the client container handle. On failure it
        /// logs, releases the handle and throws with the error code as text; on success the handle
        /// stays open for the caller.
        /// </summary>
        private byte[] CreatePushRequest(HCMSysEntry hcmseClient, Logger log)
        {
            var request = new CmLtRequest()
            {
                FirmCode = _firmCode
            };

            if (!_cmApi.CmLtCreateContext(hcmseClient, CmLtFlags.LT_CREATE_PUSH_REQUEST, request, null, out var pushRequest))
            {
                var errorResult = _cmApi.CmGetLastErrorCode2();
                log?.Info("  Error: CmLtCreateContext -> ErrorCode: " + errorResult);
                _cmApi.CmRelease(hcmseClient);
                throw new Exception(errorResult.ToString());
            }

            log?.Info("  Success: CreatePushRequest");

            return pushRequest;
        }

        /// <summary>
        /// Same pattern for a return request on the client license handle. It returns false with
        /// the API error code and releases the handle instead of throwing. request holds what the
        /// API wrote, even on failure.
        /// </summary>
        private bool DoCreateReturnRequest(HCMSysEntry hcmseClientLicense, Logger log, out byte[] request, out ErrorCodes2 errorResult)
        {
            errorResult = ErrorCodes2.ERR_OKAY;

            var requestData = new CmLtRequest()
            {
                FirmCode = _firmCode
            };

            if (!_cmApi.CmLtCreateContext(hcmseClientLicense, CmLtFlags.LT_CREATE_RETURN_REQUEST, requestData, null, out request))
            {
                errorResult = _cmApi.CmGetLastErrorCode2();
                log?.Info("  Error: CmLtCreateContext -> ErrorCode: " + errorResult);
                _cmApi.CmRelease(hcmseClientLicense);
                return false;
            }

            log?.Info("  Success: CreateReturnRequest");

            return true;
        }

        /// <summary>
        /// Builds a request of the FSB kind on a firm item handle. Failure is handled as in
        /// CreatePushRequest: log, release, throw with the error code.
        /// </summary>
        private byte[] CreateRequestToFsb(HCMSysEntry hcmseFirmItem, Logger log)
        {
            var request = new CmLtRequest()
            {
                FirmCode = _firmCode
            };

            if (!_cmApi.CmLtCreateContext(hcmseFirmItem, CmLtFlags.LT_CREATE_FSB_REQUEST, request, null, out var requestToFsb))
            {
                var errorResult = _cmApi.CmGetLastErrorCode2();
                log?.Info("  Error: CmLtCreateContext -> ErrorCode: " + errorResult);
                _cmApi.CmRelease(hcmseFirmItem);
                throw new Exception(errorResult.ToString());
            }

            log?.Info("  Success: CreateRequestToFsb");

            return requestToFsb;
        }

        /// <summary>
        /// Makes the receipt on the client firm item after an update was imported. The push-request
        /// flag is passed for both borrow and return receipts. Failure releases the handle and
        /// returns the API error code.
        /// </summary>
        private bool DoCreateReceipt(HCMSysEntry hcmseClient, Logger log, out byte[] receipt, out ErrorCodes2 errorResult)
        {
            errorResult = ErrorCodes2.ERR_OKAY;

            var request = new CmLtRequest()
            {
                FirmCode = _firmCode
            };

            if (!_cmApi.CmLtCreateReceipt(hcmseClient, CmLtFlags.LT_CREATE_PUSH_REQUEST, request, out receipt))
            {
                errorResult = _cmApi.CmGetLastErrorCode2();
                log?.Info("  Error: CmLtCreateReceipt -> ErrorCode: " + errorResult);
                _cmApi.CmRelease(hcmseClient);
                return false;
            }

            log?.Info("  Success: CreateReceipt");

            return true;
        }

        /// <summary>
        /// Imports a server update into the client container. The push-request flag is used for
        /// both borrow and return updates. Failure releases the handle and reports the API error
        /// code.
        /// </summary>
        private bool DoImportUpdate(HCMSysEntry hcmseClient, byte[] update, Logger log, out ErrorCodes2 errorResult)
        {
            errorResult = ErrorCodes2.ERR_OKAY;

            if (!_cmApi.CmLtImportUpdate(hcmseClient, CmLtFlags.LT_CREATE_PUSH_REQUEST, update))
            {
                errorResult = _cmApi.CmGetLastErrorCode2();
                log?.Info("  Error: CmLtImportUpdate -> ErrorCode: " + errorResult);
                _cmApi.CmRelease(hcmseClient);
                return false;
            }

            log?.Info("  Success: ImportUpdate");

            return true;
        }

        /// <summary>
        /// Import for FSB updates. It throws after release and logging instead of returning an
        /// error code.
        /// </summary>
        private void ImportUpdateFromFsb(HCMSysEntry hcmseClient, byte[] update, Logger log)
        {
            if (!_cmApi.CmLtImportUpdate(hcmseClient, CmLtFlags.LT_CREATE_FSB_REQUEST, update))
            {
                var errorResult = _cmApi.CmGetLastErrorCode2();
                log?.Info("  Error: CmLtImportUpdate -> ErrorCode: " + errorResult);
                _cmApi.CmRelease(hcmseClient);
                throw new Exception(errorResult.ToString());
            }

            log?.Info("  Success: ImportUpdateFromFsb");
        }

        /// <summary>
        /// Runs the borrow transfer on the server license. The request comes from the client, and
        /// the expiry time is the absolute time computed by BorrowLicense. The update bytes come
        /// back in result. Failure releases the server license handle.
        /// </summary>
        private bool DoBorrow(HCMSysEntry hcmseServerLicense, byte[] request, CmTime borrowExpTime, Logger log, out byte[] result, out ErrorCodes2 errorResult)
        {
            errorResult = ErrorCodes2.ERR_OKAY;

            var transfer = new CmLtTransfer()
            {
                BorrowExpirationTime = borrowExpTime,
                // Do not use the transfer expiration time.
                Ctrl = CmLtTransfer.Option.LT_TRANSFER_NO_TRANSFEX_FORCED
            };

            if (!_cmApi.CmLtDoTransfer(hcmseServerLicense, CmLtFlags.LT_CREATE_PUSH_REQUEST, transfer, request, out result))
            {
                errorResult = _cmApi.CmGetLastErrorCode2();
                log?.Info("  Error: CmLtDoTransfer -> ErrorCode: " + errorResult);
                _cmApi.CmRelease(hcmseServerLicense);
                return false;
            }

            log?.Info("  Success: DoBorrow");

            return true;
        }

        /// <summary>
        /// Opens the container locally by mask and serial with an empty credential; if it cannot be
        /// opened, the answer is false. Contents are listed for Definitions.FIRM_CODE rather than
        /// _firmCode. Any entry with a nonzero product code counts as a product item;
        /// firm-item-only entries have product code 0 and do not.
        /// </summary>
        public bool HasProductItems(CmContainer container)
        {
            var credential = new CmCredential();
            var access2 = new CmAccess2
            {
                Credential = credential,
                Ctrl = CmAccess.Option.CM_ACCESS_BLOCK
            };

            access2.BoxMask = container.Mask;
            access2.SerialNumber = container.Serial;

            var accessOption = CmAccessOption.CM_ACCESS_LOCAL;
            var hcmseContainer = _cmApi.CmAccess2(accessOption, access2);

            if (hcmseContainer == null)
            {
                return false;
            }

            var boxInfo = new CmBoxInfo();
            var cmGetBoxContentsOption = CmGetBoxContentsOption.CM_GET_BOX_CONTENTS_HAS_FIRMITEMS;
          
            // Using Firmcode of Baustein since normal firmcode would show product
            
            boxInfo.SerialNumber = container.Serial;
            boxInfo.BoxMask = container.Mask;
            var boxEntry2s = _cmApi.CmGetBoxContents2(hcmseContainer, cmGetBoxContentsOption, Definitions.FIRM_CODE, boxInfo);
            _cmApi.CmRelease(hcmseContainer);

            foreach (var boxEntry2 in boxEntry2s)
            {
                if (boxEntry2.ProductCode != 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs the return transfer on the server license with the client's return request, and
        /// gives back the update the client must import. The expiry time is left unset; the same
        /// no-TRANSFEX option as in borrowing is used.
        /// </summary>
        private bool DoReturn(HCMSysEntry hcmseServerLicense, byte[] request, Logger log, out byte[] update, out ErrorCodes2 errorResult)
        {
            errorResult = ErrorCodes2.ERR_OKAY;

            var transfer = new CmLtTransfer
            {
                // Do not use the transfer expiration time.
                Ctrl = CmLtTransfer.Option.LT_TRANSFER_NO_TRANSFEX_FORCED
            };

            if (!_cmApi.CmLtDoTransfer(hcmseServerLicense, CmLtFlags.LT_CREATE_RETURN_REQUEST, transfer, request, out update))
            {
                errorResult = _cmApi.CmGetLastErrorCode2();
                log?.Info("  Error: CmLtDoTransfer -> ErrorCode: " + errorResult);
                _cmApi.CmRelease(hcmseServerLicense);
                return false;
            }

            log?.Info("  Success: DoReturn");

            return true;
        }

        /// <summary>
        /// Confirms a transfer on the server license with the client receipt. The push-request flag
        /// is passed for both borrow and return. Failure releases the handle.
        /// </summary>
        private bool DoConfirmTransfer(HCMSysEntry hcmseServerLicense, byte[] receipt, Logger log, out ErrorCodes2 errorResult)
        {
            errorResult = ErrorCodes2.ERR_OKAY;

            if (!_cmApi.CmLtConfirmTransfer(hcmseServerLicense, CmLtFlags.LT_CREATE_PUSH_REQUEST, receipt))
            {
                errorResult = _cmApi.CmGetLastErrorCode2();
                log?.Info("  Error: CmLtConfirmTransfer -> ErrorCode: " + errorResult);
                _cmApi.CmRelease(hcmseServerLicense);
                return false;
            }

            log?.Info("  Success: DoConfirmTransfer");

            return true;
        }

        /// <summary>
        /// Lists box contents with the MOD_ZERO option for Definitions.FIRM_CODE. The name is the
        /// firm item text of the first entry whose firm code is 0. If no such entry exists it
        /// returns false, leaving containerName empty and errorResult at ERR_OKAY.
        /// </summary>
        private bool DoGetNoneCmActContainerName(CmContainer cmContainer, HCMSysEntry hcmseContainer, out string containerName, out ErrorCodes2 errorResult)
        {
            containerName = "";
            errorResult = ErrorCodes2.ERR_OKAY;

            var boxInfo = new CmBoxInfo();
            var cmGetBoxContentsOption = CmGetBoxContentsOption.CM_GET_BOX_CONTENTS_MOD_ZERO;
            boxInfo.SerialNumber = cmContainer.Serial;
            boxInfo.BoxMask = cmContainer.Mask;
            // Using Firmcode of Baustein since normal firmcode would show product
            var boxEntrys = _cmApi.CmGetBoxContents2(hcmseContainer, cmGetBoxContentsOption, Definitions.FIRM_CODE, boxInfo);

            foreach (var boxEntry in boxEntrys)
            {
                if (boxEntry.FirmCode == 0)
                {
                    containerName = boxEntry.FirmItemText;
                    return true;
                }
            }

            return false;
        }

         /// <summary>
         /// Opens the container with the firm code; a null handle returns false with errorResult
         /// still ERR_OKAY. The BOXSTATUSEX3 result is read and discarded. The name comes from
         /// DoGetNoneCmActContainerName; when that finds none, the API's last error code is
         /// reported. Exceptions from the API calls are caught and turned into false plus the last
         /// error code.
         /// </summary>
         public bool DoGetContainerName(CmContainer cmContainer, Logger log, out string containerName, out ErrorCodes2 errorResult)
         {
            containerName = "";
            errorResult = ErrorCodes2.ERR_OKAY;

            try
            {
                var hcmseContainer = GetHandleContainer(cmContainer, true, out var errorCode);

                // important to get box status in BorrowClient Mask to show right container advantage in Wibulm
                if (hcmseContainer == null)
                {
                    return false;
                }

                _cmApi.CmGetInfo(hcmseContainer, CmGetInfoOption.CM_GET_INFO_OPTION_BOXSTATUSEX3);

                if (!DoGetNoneCmActContainerName(cmContainer, hcmseContainer, out containerName, out errorResult))
                {
                    errorResult = _cmApi.CmGetLastErrorCode2();
                    log?.Info("  Error: CmGetInfo -> ErrorCode: " + errorResult);
                    _cmApi.CmRelease(hcmseContainer);
                    return false;
                }

                _cmApi.CmRelease(hcmseContainer);
                return true;
            }
            catch (Exception)
            {
                errorResult = _cmApi.CmGetLastErrorCode2();
                log?.Info("  Error: DoGetContainerName -> ErrorCode: " + errorResult);
                return false;
            }
        }

        /// <summary>
        /// Opens the container without the firm code and clears every license-transfer entry in it
        /// with CLEARALL. When the handle cannot be opened it returns false with errorResult still
        /// ERR_OKAY. The handle is released whether the cleanup succeeds or fails.
        /// </summary>
        private bool DoDeleteContainer(CmContainer cmContainer, Logger log, out ErrorCodes2 errorResult)
        {
            errorResult = ErrorCodes2.ERR_OKAY;

            var hcmseContainer = GetHandleContainer(cmContainer, false, out var lastErrorCode);

            if (hcmseContainer == null)
            {
                return false;
            }

            var result = _cmApi.CmLtCleanup(hcmseContainer, CmLtCleanupOption.LT_CLEANUP_OPTION_CLEARALL);

            if (!result)
            {
                errorResult = _cmApi.CmGetLastErrorCode2();
                log?.Info("  Error: CmLtCleanup -> ErrorCode: " + errorResult);
            }
            
            _cmApi.CmRelease(hcmseContainer);
            return result;
        }

        /// <summary>
        /// Reads box info and this firm's box entries through the firm item handle, then releases
        /// it. Each entry whose transfer status is borrow-expired or borrow-returned gets its own
        /// license handle and an expired-entry cleanup. The first failed cleanup stops the loop and
        /// returns false with the API error code. GetHandleFirmItem and GetHandleLicense throw when
        /// their item is missing.
        /// </summary>
        private bool DoDeleteExpiredAndReturnedLicenses(CmContainer cmContainer, Logger log, out ErrorCodes2 errorResult)
        {
            errorResult = ErrorCodes2.ERR_OKAY;

            var hcmseFirmItem = GetHandleFirmItem(cmContainer);
            var boxInfo = (CmBoxInfo)_cmApi.CmGetInfo(hcmseFirmItem, CmGetInfoOption.CM_GET_INFO_OPTION_BOXINFO);
            var boxEntries = _cmApi.CmGetBoxContents2(hcmseFirmItem, CmGetBoxContentsOption.CM_GET_BOX_CONTENTS_HAS_FIRMITEMS, _firmCode, boxInfo);
            _cmApi.CmRelease(hcmseFirmItem);

            // loop from last to first to be able to delete entries
            for (var i = boxEntries.Length - 1; i >= 0; i--)
            {
                var boxEntry = boxEntries[i];

                if (boxEntry.TransferStatus == CmBoxEntry2.Status.CM_BOX_ENTRY_TRANSFER_STATUS_BORROW_LICENSE_EXPIRED
                    || boxEntry.TransferStatus == CmBoxEntry2.Status.CM_BOX_ENTRY_TRANSFER_STATUS_BORROW_LICENSE_RETURNED)
                {
                    // GetHandleLicense uses only the container, firm code, product code and item
                    // reference. The zeros and the empty name fill the remaining constructor
                    // arguments.
                    var cmLicense = new CmLicense(cmContainer, _firmCode, boxEntry.ProductCode, (uint)boxEntry.ProductItemRef, 0, 0, CmLicenseBorrowType.BorrowClient, 0, "", 0);

                    var hcmseLicense = GetHandleLicense(cmLicense);
                    var result = _cmApi.CmLtCleanup(hcmseLicense, CmLtCleanupOption.LT_CLEANUP_OPTION_EXPIRED);

                    if (!result)
                    {
                        errorResult = _cmApi.CmGetLastErrorCode2();
                        log?.Info("  Error: CmLtCleanup -> ErrorCode: " + errorResult);
                        _cmApi.CmRelease(hcmseLicense);
                        return false;
                    }
                    _cmApi.CmRelease(hcmseLicense);
                }
            }

            log?.Info("  Success: DoDeleteExpiredAndReturnedLicenses");
            return true;

        }


        // Can't use memcmp or equals from arrays because Transfer ID has different sizes in CodeMeter
        private bool CompareTransferId(byte[] transferId1, byte[] transferId2)
        {
            // Arrays of different length never match. Equal-length arrays are compared byte by
            // byte, and the first differing byte gives false. A null argument throws
            // NullReferenceException.
            if (transferId1.Length != transferId2.Length)
            {
                return false;
            }

            for (var i = 0; i < transferId1.Length; i++)
            {
                if (transferId1[i] != transferId2[i])
                {
                    return false;
                }
            }

            return true;
        }

        private string ReadFileToBuffer(string fileName)
        {
            // File.ReadAllText detects a byte order mark and otherwise decodes as UTF-8. Missing
            // files raise the usual IO exceptions.
            return File.ReadAllText(fileName);
        }

        /// <summary>
        /// A failure to reach the subsystem becomes the generic "Internal error." exception. A
        /// failed import throws with the API error code after releasing the handle. The import must
        /// report exactly one log entry; zero or several also raise "Internal error.". That entry's
        /// mask and serial become the returned container, with no version and extended serial 0.
        /// </summary>
        private CmContainer ImportLif(byte[] license, CmServer server)
        {
            HCMSysEntry hcmseSystem;

            try
            {
                hcmseSystem = GetHandleSubsystem(server);
            }
            catch (Exception)
            {
                throw new Exception("Internal error.");
            }

            if (!_cmApi.CmExecuteRemoteUpdate(hcmseSystem, CmExecuteRemoteUpdateOption.CM_IMPORTLIF_AUTOCHECK_AND_SEQUENCE, license, null, out var cmLoginfos))
            {
                var lastErrorCode = _cmApi.CmGetLastErrorCode2();
                _cmApi.CmRelease(hcmseSystem);
                throw new Exception(lastErrorCode.ToString());
            }

            _cmApi.CmRelease(hcmseSystem);

            if (cmLoginfos.Length != 1)
            {
                throw new Exception("Internal error.");
            }

            return new CmContainer(cmLoginfos[0].Mask, cmLoginfos[0].Serial, server, null, 0);
        }

        /// <summary>
        /// Collects the licenses of the box matching cmContainer, or of every box when cmContainer
        /// is null. If asked, it then adds usage information through the same subsystem handle. Any
        /// exception, including one from the middle of a container listing, is swallowed, and the
        /// licenses gathered so far are returned. The handle is released in the finally block
        /// whenever it was opened.
        /// </summary>
        public CmLicense[] ListLicensesSingleServer(CmServer server, bool includeUserInformation, CmContainer cmContainer)
        {
            var licenses = new List<CmLicense>();
            HCMSysEntry hcmseSystem = null;

            try
            {
                hcmseSystem = GetHandleSubsystem(server);
                // Boxinfos provides all firmitems and all firmitems provide all licenses
                var boxInfos = _cmApi.CmGetBoxes(hcmseSystem, 0);
                foreach (var boxInfo in boxInfos)
                {
                    if (cmContainer == null || (cmContainer.Mask == boxInfo.BoxMask && cmContainer.Serial == boxInfo.SerialNumber))
                    {
                        ListLicensesSingleContainer(server, hcmseSystem, licenses, boxInfo);
                    }
                }

                if (includeUserInformation)
                {
                    GetCurrentUsageInformation(licenses, hcmseSystem);
                }
            }
            catch (Exception)
            {
                // Keine Licensemanager gefunden (Normal an dieser Stelle)
            }
            finally
            {
                if (hcmseSystem != null)
                {
                    _cmApi.CmRelease(hcmseSystem);
                }
            }
            return licenses.ToArray();
        }

        /// <summary>
        /// Skips entries with firm code 0 or product code 0, and entries already marked
        /// borrow-returned. For each remaining entry it opens the product item and reads its
        /// transfer options, box entry and long name. It then classifies the borrow type and builds
        /// a CmLicense with the container, quantity, feature map, name and expiry times.
        /// </summary>
        private void ListLicensesSingleContainer(CmServer server, HCMSysEntry hcmseSystem, List<CmLicense> cmLicenses, CmBoxInfo boxInfo)
        {
            var boxEntries = _cmApi.CmGetBoxContents2(hcmseSystem, CmGetBoxContentsOption.CM_GET_BOX_CONTENTS_HAS_FIRMITEMS, _firmCode, boxInfo);

            foreach (var boxEntry in boxEntries)
            {
                if (boxEntry.FirmCode == 0 || boxEntry.ProductCode == 0 || boxEntry.TransferStatus == CmBoxEntry2.Status.CM_BOX_ENTRY_TRANSFER_STATUS_BORROW_LICENSE_RETURNED)
                {
                    continue;
                }

                var access2 = new CmAccess2()
                {
                    Servername = server.IpAddress,
                    BoxMask = boxInfo.BoxMask,
                    SerialNumber = boxInfo.SerialNumber,
                    FirmCode = boxEntry.FirmCode,
                    ProductCode = boxEntry.ProductCode,
                    ProductItemReference = boxEntry.ProductItemRef
                };

                // Fix for Error: -107 Box not found Issue (Only happens on CodeMeter > 7.x)
                access2.Ctrl |= CmAccess.Option.CM_ACCESS_WINLM; // Gruppenausleihe
                access2.Ctrl |= CmAccess.Option.CM_ACCESS_BLOCK; // Die Kommunikation wird blockiert, bis ein CmStick gefunden oder eine Ueberschreitung von Timeout2-Milli-Sekunden eintritt.

                var accessOption = CmAccessOption.CM_ACCESS_LOCAL;
                if (!CmManager.IsLocalIpAddress(server.IpAddress))
                {
                    accessOption = CmAccessOption.CM_ACCESS_NETWORK;
                    access2.Servername = server.IpAddress;
                }

                var hcmseLicense = _cmApi.CmAccess2(accessOption, access2);
                // A product item that cannot be opened is left out of the list entirely.
                if (hcmseLicense == null)
                {
                    // License already in use for now (borrowing released); no user information available.
                    continue;
                }

                var transferOptions = (CmLtTransferOptions)_cmApi.CmGetInfo(hcmseLicense, CmGetInfoOption.CM_GET_INFO_OPTION_TRANSFER_OPTIONS);
                var entry = (CmBoxEntry2)_cmApi.CmGetInfo(hcmseLicense, CmGetInfoOption.CM_GET_INFO_OPTION_BOXENTRY2);
                var entryData = (CmEntryData[])_cmApi.CmGetInfo(hcmseLicense, CmGetInfoOption.CM_GET_INFO_OPTION_LONG_NAME);

                // This should never happen, but I found an issue where the Longname Old was returned for Add-on Firmitems.
                if (entry.ProductItemRef != entry.ModuleRef)
                {
                    _cmApi.CmRelease(hcmseLicense);
                    continue;
                }

                var borrowType = CmLicenseBorrowType.StandardLicense;
                var maxBorrowAmount = 0u;

                // BorrowServer needs a borrow-server transfer type and a transfer depth above 0;
                // only then is the maximum borrow period taken.
                if (transferOptions != null
                    && transferOptions.TransferType == CmLtTransferOptions.eTransferType.LT_TRANSFER_TYPE_BORROW_SERVER
                    && transferOptions.TransferDepth > 0)
                {
                    borrowType = CmLicenseBorrowType.BorrowServer;
                    maxBorrowAmount = transferOptions.MaxBorrowPeriod;
                }

                // Example: transfer type borrow server, depth 1, max period 30, and a nonzero
                // borrow expiry. The type becomes BorrowClient, maxBorrowAmount stays 30, and the
                // borrowed count stays 0 because it is only computed for BorrowServer.
                if (boxEntry.TransferBorrowExpirationTime.SecondsSince01_01_2000 != 0)
                {
                    borrowType = CmLicenseBorrowType.BorrowClient;
                }

                var amountBorrowedLicenses = 0u;

                if (borrowType == CmLicenseBorrowType.BorrowServer)
                {
                    amountBorrowedLicenses = GetAmountOfBorrowedLicenses(hcmseLicense);
                }

                _cmApi.CmRelease(hcmseLicense);

                var name = "";
                foreach (var entryLongName in entryData)
                {
                    if ((int)entryLongName.Ctrl.ToGlobalEntryOption() == (int)CmConvert.GlobalEntryOption.CM_ACCESS_LONG_NAME)
                    {
                        // Data is decoded as UTF-16, and DataLen is used as a character count for
                        // the substring. If several long-name entries exist, the last one wins.
                        name = Encoding.Unicode.GetString(entryLongName.Data).Substring(0, (int)entryLongName.DataLen);
                    }
                }

                var boxVersion = new Version(boxInfo.MajorVersion, boxInfo.MinorVersion);

                var license = new CmLicense(
                    new CmContainer(boxInfo.BoxMask, boxInfo.SerialNumber, server, boxVersion, boxInfo.ExtendedSerial),
                    entry.FirmCode,
                    entry.ProductCode,
                    (uint)entry.ProductItemRef,
                    entry.LicenseQuantity,
                    entry.FeatureMap,
                    borrowType,
                    maxBorrowAmount,
                    name,
                    amountBorrowedLicenses);
                license.SetBorrowExpirationTime(entry.TransferBorrowExpirationTime);
                license.SetExpirationTime(entry.ExpirationTime);
                cmLicenses.Add(license);
            }
        }

        /// <summary>
        /// Matches the server's cluster records and user records to each license by item reference,
        /// serial, mask and firm code. Each matching cluster sets total, free and used counts plus
        /// the user list. Users appear as "name(address)" with duplicates removed. If several
        /// clusters match one license, the last one wins. Licenses with no matching cluster keep
        /// their status unchanged.
        /// </summary>
        private void GetCurrentUsageInformation(List<CmLicense> licenses, HCMSysEntry hcmseSystem)
        {
            var netInfoClusters = (CmNetInfoCluster[])_cmApi.CmGetInfo(hcmseSystem, CmGetInfoOption.CM_GET_INFO_OPTION_NETINFO_CLUSTER);
            var netInfoUserExts = (CmNetInfoUserExt[])_cmApi.CmGetInfo(hcmseSystem, CmGetInfoOption.CM_GET_INFO_OPTION_NETINFO_USEREXT);

            foreach (var license in licenses)
            {
                foreach (var netInfoCluster in netInfoClusters)
                {
                    if (license.ProductItemReference != netInfoCluster.ProductItemRef ||
                        license.Serial != netInfoCluster.Serial ||
                        license.Mask != netInfoCluster.Mask ||
                        license.FirmCode != netInfoCluster.FirmCode)
                    {
                        continue;
                    }

                    var usernames = new List<string>();
                    foreach (var netInfoUserExt in netInfoUserExts)
                    {
                        if (license.ProductItemReference == netInfoUserExt.ProductItemRef &&
                            license.Serial == netInfoUserExt.Serial &&
                            license.Mask == netInfoUserExt.Mask &&
                            license.FirmCode == netInfoUserExt.FirmCode)
                        {
                            usernames.Add(netInfoUserExt.Credential.Username + "(" + netInfoUserExt.ClientAddress + ")");
                        }
                    }

                    var totalLicenses = netInfoCluster.TotalLicenses;
                    var usedLicenses = netInfoCluster.UsedLicenses;
                    var freeLicenses = netInfoCluster.FreeLicenses;

                    // Example: two records for the same user and address give a single list entry,
                    // while UsedLicenses still comes from the cluster record.
                    license.SetLicenseStatus(totalLicenses, freeLicenses, usernames.Distinct().ToArray(), usedLicenses);
                }
            }
        }

        /// <summary>
        /// Counts the history entries whose status is BorrowOut, the licences lent out now.
        /// </summary>
        private uint GetAmountOfBorrowedLicenses(HCMSysEntry hcmseLicense)
        {
            var history = (CmLtHistory[])_cmApi.CmGetInfo(hcmseLicense, CmGetInfoOption.CM_GET_INFO_OPTION_TRANSFER_HISTORY);
            var borrowedLicenses = 0u;

            // Example: history entries BorrowOut, BorrowOut and one with another status give 2;
            // only BorrowOut entries are counted.
            foreach (var historyEntity in history)
            {
                if (historyEntity.Status == CmLtHistory.HistoryStatus.BorrowOut)
                {
                    borrowedLicenses++;
                }
            }

            return borrowedLicenses;
        }
    }
}
