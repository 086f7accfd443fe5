/*
 * Turns the results of license-server gateway calls into message boxes and log entries, gathers
 * every ticket related to a ticket ID, and decides how a ticket's update status is handled in the
 * GUI. HandleJsonResult is the central dispatcher, and GetTicketData calls it after each gateway
 * request. For client errors and unlisted result types it first asks HandleNativeJsonMessage to
 * handle the server's internal error code, and falls back to a generic dialog plus LogJsonMessage
 * when that code is not one it knows. HandleTicketUpdateResults walks a TicketStatusHolder through
 * an ordered series of checks that may each show a dialog and return early, so their order decides
 * which message the user sees. The class has no fields and keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace LicenseManager
{
    using TicketWithLicenseIds = Tuple<JsonTicketInformation, string>;

    public static class SortedTicketInformationHelperUtilities
    {
        /// <summary>
        /// Returns true when the error has been reported to the user, so callers skip their own
        /// generic message, and false when the code is not one of the two handled here. The code is
        /// read from ticketInformation when that is non-null, otherwise from the JsonMessage; with
        /// both null a generic error dialog is shown and true is returned.
        /// </summary>
        public static Boolean HandleNativeJsonMessage(JsonTicketInformation ticketInformation, JsonMessage nativeHttpRequestReturnValue, Logger logger)
        {
            uint internalerrorcode;

            // Example: ticketInformation reporting 10312 and a JsonMessage reporting 10117 shows
            // only the no-usage warning, because the ticket information is checked first.
            if (ticketInformation != null)
                internalerrorcode = ticketInformation.returnmessage.internalerrorcode;
            else if (nativeHttpRequestReturnValue != null)
                internalerrorcode = nativeHttpRequestReturnValue.returnmessage.internalerrorcode;
            else
            {
                Misc.ShowMessageBoxWithOwner(null, SharedResources.Properties.Resources.TicketsDialog_UnknownError, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, logger);
                // True here means the failure was reported even though no code was read; this path
                // returns before the logging step, so no log line is written.
                return true;
            }

            Boolean result = false;
            // Any other code leaves result false and shows nothing, leaving the message to the
            // caller.
            switch (internalerrorcode)
            {
                case 10117:
                    // you have already have an active license with the same activation identifier
                    Misc.ShowMessageBoxWithOwner(null, LicenseManager.GUI.EnterTicket.ErrorWrongActId, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, logger);
                    result = true;
                    break;
                case 10312:
                    // the ticket has no usage left
                    Misc.ShowMessageBoxWithOwner(null, SharedResources.Properties.Resources.SAW_NoLicenseFound, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxIcon.Warning, logger);
                    result = true;
                    break;
            }

            // logger may be null here; the code is logged for handled and unhandled codes alike.
            if (logger != null)
                logger.Info(String.Format("{0}: InternalErrorCode: {1}", "HandleNativeJsonMessage", internalerrorcode), null);

            return result;
        }

        /// <summary>
        /// Writes the return code, both error texts, the internal error code and the version from
        /// the reply's returnmessage as one multi-line Info entry.
        /// </summary>
        public static void LogJsonMessage(Logger logger, JsonMessage nativeHttpRequestReturnValue)
        {
            // Without a reply (server not found, unreachable) there is no message to log.
            if (nativeHttpRequestReturnValue?.returnmessage == null)
                return;
            String msg = "JsonMessage: \n" +
                         String.Format("ReturnCode: {0}\n", nativeHttpRequestReturnValue.returnmessage.returncode) +
                         "ErrorText: " + nativeHttpRequestReturnValue.returnmessage.errortext + "\n" + String.Format(
                             "InternalErrorCode: {0}\n", nativeHttpRequestReturnValue.returnmessage.internalerrorcode) +
                         "InternalErrorText: " + nativeHttpRequestReturnValue.returnmessage.internalerrortext +
                         "\n" + "Version: " + nativeHttpRequestReturnValue.returnmessage.version + "\n";
            logger.Info(msg, null);
        }

        /// <summary>
        /// Returns true only for Success; every other result returns false, whether or not a dialog
        /// was shown. With silent set, failures return false with no dialog and no log entry, so
        /// quiet callers learn of failure only from the return value. A non-empty serial selects
        /// message variants that name it, and several messages embed logger.LogPath, so those paths
        /// need a logger.
        /// </summary>
        public static Boolean HandleJsonResult(JsonReturnType result, JsonTicketInformation ticketInformation, JsonMessage nativeHttpRequestReturnValue, String serial, Logger logger, Boolean silent = false)
        {
            if (result == JsonReturnType.Success)
                return true;

            if (silent)
                return false;

            String errorMessage;
            switch (result)
            {
                case JsonReturnType.ClientError:
                    // Client errors first try the code-specific handling; only when that does not
                    // recognise the code is the generic unknown-error dialog shown and the reply
                    // logged.
                    if (HandleNativeJsonMessage(ticketInformation, nativeHttpRequestReturnValue, logger) == false)
                    {
                        Misc.ShowMessageBoxWithOwner(null, SharedResources.Properties.Resources.TicketsDialog_UnknownError, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, logger);
                        LogJsonMessage(logger, nativeHttpRequestReturnValue);
                    }
                    break;
                case JsonReturnType.InvalidRaCFile:
                    // Example: with serial empty the message holds only the log path; with serial
                    // set, the second format replaces it and names both the serial and the log
                    // path.
                    errorMessage = String.Format(SharedResources.Properties.Resources.SAW_EnterTicket_ErrorInvalidRaCFile, logger.LogPath);
                    if (!String.IsNullOrEmpty(serial))
                        errorMessage = String.Format(SharedResources.Properties.Resources.SAW_EnterTicket_ErrorInvalidRaCFileWithSerial, serial, logger.LogPath);
                    Misc.ShowMessageBoxWithOwner(null, errorMessage, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, logger);
                    LogJsonMessage(logger, nativeHttpRequestReturnValue);
                    break;
                case JsonReturnType.UnexpectedState:
                    // This message has no variant without a serial; serial is formatted in as it
                    // was passed.
                    errorMessage = String.Format(SharedResources.Properties.Resources.SAW_EnterTicket_ErrorUnexpectedStateForSerial, serial);
                    Misc.ShowMessageBoxWithOwner(null, errorMessage, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, logger);
                    LogJsonMessage(logger, nativeHttpRequestReturnValue);
                    break;
                case JsonReturnType.TransferConfirmationError:
                    errorMessage = String.Format(SharedResources.Properties.Resources.SAW_EnterTicket_ErrorTransferConfirmationError, logger.LogPath);
                    if (!String.IsNullOrEmpty(serial))
                        errorMessage = String.Format(SharedResources.Properties.Resources.SAW_EnterTicket_ErrorTransferConfirmationErrorWithSerial, serial, logger.LogPath);
                    Misc.ShowMessageBoxWithOwner(null, errorMessage, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, logger);
                    LogJsonMessage(logger, nativeHttpRequestReturnValue);
                    break;
                case JsonReturnType.ServerError:
                    // Server, unreachable and not-found errors use fixed texts from the
                    // EnterTicket dialog with no format arguments.
                    errorMessage = LicenseManager.GUI.EnterTicket.ErrorServer;
                    Misc.ShowMessageBoxWithOwner(null, errorMessage, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, logger);
                    LogJsonMessage(logger, nativeHttpRequestReturnValue);
                    break;
                case JsonReturnType.UnknownError:
                    errorMessage = String.Format(SharedResources.Properties.Resources.SAW_EnterTicket_ErrorUnknown, logger.LogPath);
                    Misc.ShowMessageBoxWithOwner(null, errorMessage, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, logger);
                    LogJsonMessage(logger, nativeHttpRequestReturnValue);
                    break;
                case JsonReturnType.TemporarilyUnreachable:
                    errorMessage = LicenseManager.GUI.EnterTicket.ErrorTemporarilyUnreachable;
                    Misc.ShowMessageBoxWithOwner(null, errorMessage, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, logger);
                    LogJsonMessage(logger, nativeHttpRequestReturnValue);
                    break;
                case JsonReturnType.ServerNotFound:
                    errorMessage = LicenseManager.GUI.EnterTicket.ErrorServerNotFound;
                    Misc.ShowMessageBoxWithOwner(null, errorMessage, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, logger);
                    LogJsonMessage(logger, nativeHttpRequestReturnValue);
                    break;
                default:
                    // Result types without their own case behave like ClientError, except that the
                    // fallback text is the unknown-error message carrying the log path.
                    if (HandleNativeJsonMessage(ticketInformation, nativeHttpRequestReturnValue, logger) == false)
                    {
                        errorMessage = String.Format(SharedResources.Properties.Resources.SAW_EnterTicket_ErrorUnknown, logger.LogPath);
                        Misc.ShowMessageBoxWithOwner(null, errorMessage, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, logger);
                        LogJsonMessage(logger, nativeHttpRequestReturnValue);
                    }
                    break;
            }
            // Reached after every non-success result, so false also follows a dialog that
            // HandleNativeJsonMessage showed.
            return false;
        }

        /// <summary>
        /// Asks the server for all tickets related to the first ID in a semicolon-separated list,
        /// then fetches each related ticket and inserts it into a new
        /// SortedTicketInformationHelper. Returns null when the first request fails. When any
        /// per-ticket request fails it returns the helper with IsValid false and JsonResultHandled
        /// true, still holding the tickets inserted before the failure. IsValid becomes true only
        /// after every ticket was inserted.
        /// </summary>
        public static SortedTicketInformationHelper GetTicketData(Logger logger, String ticketId, Boolean silent = false)
        {
            String singleTicketId = ticketId;
            // Example: "A;B;C" sends only A to the server. Split returns at least one element,
            // even for an empty string, so the first element is always taken.
            List<String> allTickets = ticketId.Split(';').ToList();
            if (allTickets.Count > 0)
                singleTicketId = allTickets.First();

            // get JsonTicketInformation from the server
            SortedTicketInformationHelper ticketDatas = new SortedTicketInformationHelper();
            // One gateway built on the EnterTicket server URL serves both the list request and
            // every per-ticket request.
            GatewayCall gatewayCall = new GatewayCall(LicenseManager.GUI.EnterTicket.UrlServer);
            JsonTicketInformation jsonTicketInformation;
            JsonMessage nativeGetAllOtherTicketsReturnValue;
            // ticketInformation is passed as null here, so on a client error the internal error
            // code is read from the JsonMessage reply.
            if (!HandleJsonResult(gatewayCall.GetAllOtherTickets(singleTicketId, out jsonTicketInformation, out nativeGetAllOtherTicketsReturnValue), null, nativeGetAllOtherTicketsReturnValue, null, logger, silent))
                return null;

            // build TicketInformationHelper
            foreach (String currentTicket in jsonTicketInformation.result.ticketsAsString.Split(';'))
            {
                JsonTicketInformation sortedJsonTicketInformation;
                JsonMessage nativeGetTicketInformationReturnValue;
                // Here the fetched ticket information is passed, so its internal error code takes
                // precedence over the reply's.
                if (!HandleJsonResult(gatewayCall.GetTicketInformation(currentTicket, out sortedJsonTicketInformation, out nativeGetTicketInformationReturnValue), sortedJsonTicketInformation, nativeGetTicketInformationReturnValue, null, logger, silent))
                {
                    ticketDatas.IsValid = false;
                    ticketDatas.JsonResultHandled = true;
                    return ticketDatas;
                }
                ticketDatas.InsertTicket(new SortableJsonTicketInformation(sortedJsonTicketInformation));
            }

            ticketDatas.IsValid = true;
            return ticketDatas;
        }

        /// <summary>
        /// True when either the license or the ticket status carries a non-empty ticket ID.
        /// HandleTicketUpdateResults uses it to choose between the invalid-key and the
        /// not-fully-activated dialog.
        /// </summary>
        private static bool CheckTicketIDfromLicenseAndTicketStatus(License license, TicketStatusHolder ticketStatus)
        {
            if (!String.IsNullOrEmpty(license.TicketId))
                return true;
            if (!String.IsNullOrEmpty(ticketStatus.TicketId))
                return true;

            return false;
        }

        /// <summary>
        /// Returns the first local container serial, in the order the wrapper lists them, that also
        /// appears in the helper's continuation list; returns an empty string when none matches.
        /// Example: local serials [X, Y] and continuation serials [Y, X] give X, because the outer
        /// loop runs over the local serials.
        /// </summary>
        public static String FindLocalSerialToContinue(TicketStatusHolder ticketStatus)
        {
            List<String> serialsToContinue = ticketStatus.TicketInformationHelper.GetAllSerialsToContinue();

            String errorMessage;
            // The container list comes from a wrapper created for the binding the helper reports
            // as current.
            CodeMeterWrapper cmWrapper = new CodeMeterWrapper(ticketStatus.TicketInformationHelper.FindCurrentBinding(out errorMessage));
            List<String> localSerials = cmWrapper.GetCmContainerList().ToList();
            foreach (String localSerial in localSerials)
            {
                // Containers whose first three characters equal Definitions.CmBoxMaskCMCloud are
                // never matched.
                if (localSerial.Substring(0, 3) == Definitions.CmBoxMaskCMCloud.ToString())
                    continue;
                foreach (String serialToContinue in serialsToContinue)
                {
                    if (serialToContinue == localSerial)
                        return serialToContinue;
                }
            }
            return "";
        }

        /// <summary>
        /// Maps a ticket's status to a dialog and a TicketUpdateResultEnum value. The checks run in
        /// a fixed order and the first that applies returns: damaged or blocked, pending
        /// continuation or confirmation, wrong product family, already activated, not returnable,
        /// no update available, then any return code outside the accepted set. Only when all pass
        /// is TicketUpdateResultHandledTicketStatusOk returned. license may be null; it is then
        /// treated as not from the local host, with an empty serial.
        /// </summary>
        public static SortedTicketInformationHelper.TicketUpdateResultEnum HandleTicketUpdateResults(Control owner, TicketStatusHolder ticketStatus, License license, ProductName productName, ActivationMode ticketMode, Boolean userWithSpecialRights, String language)
        {
            switch (ticketStatus.TicketUpdateAvailableReturnCode)
            {
                // Damaged and status-error tickets share one message and one result, so callers
                // cannot tell them apart from the return value.
                case ReturnCodeEnum.TicketIsDamaged:
                case ReturnCodeEnum.TicketStatusError:
                    Misc.ShowMessageBoxWithOwner(owner, SharedResources.Properties.Resources.SAW_InvalidLicensekeyWithSupport, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxIcon.Information, license);
                    return SortedTicketInformationHelper.TicketUpdateResultEnum.TicketUpdateResultHandledTicketIsDamaged;
                case ReturnCodeEnum.TicketIsBlocked:
                    Misc.ShowMessageBoxWithOwner(owner, SharedResources.Properties.Resources.SAW_LicensekeyIsBlocked, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxIcon.Information, license);
                    return SortedTicketInformationHelper.TicketUpdateResultEnum.TicketUpdateResultHandledTicketIsBlocked;
            }

            // The wrong-LiNo message is informational only, and processing continues into the
            // checks below. When the license merely lacks a LiNo in the helper, the condition
            // holds but no dialog is shown. MessageBox.Show is called directly here, so no logging
            // object is passed.
            if (ticketStatus.TicketUpdateAvailableReturnCode == ReturnCodeEnum.TicketHasWrongLiNo || (license != null && ticketStatus.TicketInformationHelper.TicketHasNoLiNo(license.LiNo)))
            {
                // show information dialog box
                if (ticketStatus.TicketUpdateAvailableReturnCode == ReturnCodeEnum.TicketHasWrongLiNo)
                    MessageBox.Show(owner, SharedResources.Properties.Resources.MsgBoxText_LicensekeyWithWrongLiNo, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            if (ticketStatus.TicketCanBeContinued || ticketStatus.TicketNeedsConfirmation)
            {
                // productSerial is built from the license's box mask and serial; without a license
                // it is empty, which sends every continuable or confirmation-needing ticket into
                // the branch below.
                String productSerial = license != null ? License.GetBoxSerial(license.BoxMask, license.BoxSerial) : "";
                if (ticketStatus.TicketInformationHelper.TicketLineNeedsConfirmation(productSerial) || 
                    String.IsNullOrEmpty(productSerial))
                {
                    // A license from the local host continues activation directly. The result is
                    // TicketWasContinued even when ContinueActivation fails, in which case an
                    // extra failure dialog has appeared.
                    if (license != null && license.IsFromLocalhost)
                    {
                        // Without any ticket ID the key is reported as invalid, yet the
                        // continuation below is still attempted.
                        if (CheckTicketIDfromLicenseAndTicketStatus(license, ticketStatus) == false)
                        {
                            Misc.ShowMessageBoxWithOwner(owner, SharedResources.Properties.Resources.SAW_InvalidLicensekey, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, license);
                        } else
                        { 
                            Misc.ShowMessageBoxWithOwner(owner, SharedResources.Properties.Resources.SAW_LicensekeyNotFullyActivated, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxIcon.Information, license);
                        }
                        if(LicenseSelector.ContinueActivation(ticketStatus) != ReturnCodeEnum.TicketOperationSuccess)
                        {
                            Misc.ShowMessageBoxWithOwner(owner, SharedResources.Properties.Resources.LicenseDialog_ActivationFailed, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, license);
                        }
                        return SortedTicketInformationHelper.TicketUpdateResultEnum.TicketUpdateResultHandledTicketWasContinued;
                    }
                    else
                    {
                        // Otherwise the user picks a serial in a modal dialog whose DlgResult
                        // becomes this method's result; Cancel returns at once, before the
                        // product-name check.
                        LicenseManager.GUI.EditTicketSelectSerial editTicketSelectSerial = new LicenseManager.GUI.EditTicketSelectSerial(ticketStatus, "ENG", ticketMode);
                        editTicketSelectSerial.ShowDialog();
                        if (editTicketSelectSerial.DlgResult == SortedTicketInformationHelper.TicketUpdateResultEnum.TicketUpdateResultHandledTicketStatusCancel)
                            return editTicketSelectSerial.DlgResult;

                        List<ProductName> allProductNames = ticketStatus.TicketInformationHelper.GetAllProductNames();
                        // A ticket with no product names is reported as damaged, even though the
                        // user has already chosen a serial.
                        if (allProductNames.Count == 0)
                        {
                            String message = SharedResources.Properties.Resources.TicketDialog_InvalidLicenseName;
                            Misc.ShowMessageBoxWithOwner(owner, message, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxIcon.Information, license);
                            return SortedTicketInformationHelper.TicketUpdateResultEnum.TicketUpdateResultHandledTicketIsDamaged;
                        }

                        // continue activation remotely if WSH has no enough permissions
                        if (editTicketSelectSerial.DlgResult != SortedTicketInformationHelper.TicketUpdateResultEnum.TicketUpdateResultHandledTicketStatusCancel &&
                            editTicketSelectSerial.DlgResult == SortedTicketInformationHelper.TicketUpdateResultEnum.TicketUpdateResultHandledTicketNeedsRemoteContinuation &&
                            !String.IsNullOrEmpty(ticketStatus.Serial))
                        {
                            // Originally, SE license ticket was with version N and pin, later pin was deleted
                            // logically proper productSerial is the selected offline serial, but after success ticket is with version N + 1
                            // and ticket aware does not recognize such serial
                            // so let's use serial that CmBox obtained to check the result of activation
                            var parameters = new WibuWrapperParaObject(allProductNames[0], ticketStatus.TicketInformationHelper, new CmSerialHelper(ticketStatus.Serial), language)
                            {
                                TicketsWithLicenseIDs = new List<TicketWithLicenseIds>(),
                                OfflineActivation = true, // this flag says us that we don't need to create/select rac-file
                                ActivationFileName = String.Empty,
                                Parent = null,
                                ProductName = productName,
                                TicketMode = ActivationMode.LicenseContinue,
                                Ticket = ticketStatus.TicketId,
                            };
                            // Runs only when the dialog asked for remote continuation and the
                            // status has a serial. The parameters describe an offline
                            // continuation, using the first product name for the helper object and
                            // the caller's productName on it, and are handed to the progress
                            // dialog by ref.
                            LicenseManager.GUI.EnterTicket.StartActivationProgressDialog(ref parameters);
                        }

                        // The dialog's result is returned whether or not the remote continuation
                        // ran.
                        return editTicketSelectSerial.DlgResult;
                    }
                }
            }

            if (ticketStatus.TicketUpdateAvailableReturnCode == ReturnCodeEnum.TicketHasWrongProductFamily)
            {
                // message starts with the activation text, so modes without a case below keep that
                // text.
                String message = String.Format(SharedResources.Properties.Resources.SAW_LicensekeyFromDifferentFamilyActivate, ticketStatus.TicketInformationHelper.ProductFamily);
                switch (ticketMode)
                {
                    case ActivationMode.LicenseActivation:
                        message = String.Format(SharedResources.Properties.Resources.SAW_LicensekeyFromDifferentFamilyActivate, ticketStatus.TicketInformationHelper.ProductFamily);
                        break;
                    case ActivationMode.LicenseReturn:
                        message = String.Format(SharedResources.Properties.Resources.SAW_LicensekeyFromDifferentFamilyNoReturn, ticketStatus.TicketInformationHelper.ProductFamily);
                        break;
                    case ActivationMode.LicenseUpdate:
                    case ActivationMode.LicenseAutoUpdate:
                        message = String.Format(SharedResources.Properties.Resources.SAW_LicensekeyFromDifferentFamilyUpdate, ticketStatus.TicketInformationHelper.ProductFamily);
                        break;
                }

                Misc.ShowMessageBoxWithOwner(owner, message, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxIcon.Information, license);
                return SortedTicketInformationHelper.TicketUpdateResultEnum.TicketUpdateResultHandledTicketWithoutFurtherAction;
            }

            // Only activation mode is stopped for a non-activatable ticket; return and update
            // modes go on to their own checks.
            if (!ticketStatus.TicketIsActivatable && ticketMode == ActivationMode.LicenseActivation)
            {
                Misc.ShowMessageBoxWithOwner(owner, SharedResources.Properties.Resources.SAW_LicensekeyAlreadyActivated, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxIcon.Information, license);
                return SortedTicketInformationHelper.TicketUpdateResultEnum.TicketUpdateResultHandledTicketWithoutFurtherAction;
            }

            // A return is refused when the helper says the line for this serial is not rehostable
            // (userWithSpecialRights is passed through) or when the status flag says the ticket is
            // not rehostable.
            if (ticketMode == ActivationMode.LicenseReturn && (!ticketStatus.TicketInformationHelper.TicketLineIsRehostable(ticketStatus.Serial, userWithSpecialRights) || !ticketStatus.TicketIsRehostable))
            {
                Misc.ShowMessageBoxWithOwner(owner, SharedResources.Properties.Resources.LicenseDialog_LicensesCanNotReturned, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxIcon.Information, license);
                return SortedTicketInformationHelper.TicketUpdateResultEnum.TicketUpdateResultHandledTicketWithoutFurtherAction;
            }
            if ((ticketMode == ActivationMode.LicenseUpdate || ticketMode == ActivationMode.LicenseAutoUpdate))
            {
                String serial = ticketStatus.Serial;
                // An update is refused when the helper finds no update for the serial, or when the
                // ticket is neither activatable nor auto-updateable. Example: TicketIsActivatable
                // false with TicketIsAutoUpdateable true passes the second test.
                if (!ticketStatus.TicketInformationHelper.TicketLineUpdateOrAutoUpdateAvailable(serial, userWithSpecialRights) || (!ticketStatus.TicketIsActivatable && !ticketStatus.TicketIsAutoUpdateable))
                {
                    Misc.ShowMessageBoxWithOwner(owner, SharedResources.Properties.Resources.SAW_EnterTicket_NoUpdateFound, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxIcon.Information, license);
                    return SortedTicketInformationHelper.TicketUpdateResultEnum.TicketUpdateResultHandledTicketWithoutFurtherAction;
                }
            }


            // Return codes that reach this point but are not in the accepted list are reported as
            // an unknown error and returned as damaged. Example: a TicketHasWrongLiNo ticket that
            // passed the checks above ends here, after its informational message.
            if (ticketStatus.TicketUpdateAvailableReturnCode != ReturnCodeEnum.TicketIsAutoUpdateable &&
                ticketStatus.TicketUpdateAvailableReturnCode != ReturnCodeEnum.TicketIsActivateable &&
                ticketStatus.TicketUpdateAvailableReturnCode != ReturnCodeEnum.TicketIsNeedsConfirmation &&
                ticketStatus.TicketUpdateAvailableReturnCode != ReturnCodeEnum.TicketIsRehostable &&
                ticketStatus.TicketUpdateAvailableReturnCode != ReturnCodeEnum.TicketIsFreeToActivate &&
                ticketStatus.TicketUpdateAvailableReturnCode != ReturnCodeEnum.TicketIsNotFreeToActivate &&
                ticketStatus.TicketUpdateAvailableReturnCode != ReturnCodeEnum.TicketHasWrongProductFamily &&
                ticketStatus.TicketUpdateAvailableReturnCode != ReturnCodeEnum.TicketHasNoLiNo)
            {
                Misc.ShowMessageBoxWithOwner(owner, SharedResources.Properties.Resources.SAW_LicensekeyUnknownError, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxIcon.Information, license);
                return SortedTicketInformationHelper.TicketUpdateResultEnum.TicketUpdateResultHandledTicketIsDamaged;
            }

            return SortedTicketInformationHelper.TicketUpdateResultEnum.TicketUpdateResultHandledTicketStatusOk;
        }
    }
}
