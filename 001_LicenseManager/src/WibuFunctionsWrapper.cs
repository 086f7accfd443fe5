using System;
using System.Collections.Generic;
using System.Linq;
using CodeMeter;

namespace LicenseManager
{
    /// <summary>
    /// Ticket operations of the progress dialog and the offline wizard. The Prepare methods pick the tickets
    /// and licence ids for the container; the others run the online round trip: request context of the
    /// container, gateway call, import of the licence update, confirmation of the receipt.
    /// </summary>
    public static class WibuFunctionsWrapper
    {
        private delegate JsonReturnType GatewayOperation(string context, out JsonUpdate update, out JsonMessage message);

        public static bool PrepareActivateTickets(ref WibuWrapperParaObject para)
        {
            string serial = para.Serial ?? "";
            return Prepare(para, para.TicketInformationHelper.GetAllTicketsToActivate(serial),
                lic => lic.ActionActivate && (lic.cmcontainer == string.Empty || lic.cmcontainer.Contains(serial)));
        }

        /// <summary>
        /// Prepares only the ticket set in para.Ticket.
        /// </summary>
        public static bool PrepareActivateTicketsSingle(ref WibuWrapperParaObject para)
        {
            string serial = para.Serial ?? "", ticket = para.Ticket;
            return Prepare(para, para.TicketInformationHelper.GetAllTickets(true).Where(t => t.result.tickets[0].id == ticket),
                lic => lic.ActionActivate && (lic.cmcontainer == string.Empty || lic.cmcontainer.Contains(serial)));
        }

        public static bool PrepareRehostTickets(ref WibuWrapperParaObject para)
        {
            string serial = para.Serial ?? "";
            return Prepare(para, para.TicketInformationHelper.GetAllActivatedTickets(serial),
                lic => lic.ActionDeactivate && lic.cmcontainer.Contains(serial));
        }

        public static bool PrepareAutoUpdateTickets(ref WibuWrapperParaObject para)
        {
            string serial = para.Serial ?? "";
            return Prepare(para, para.TicketInformationHelper.GetAllTicketsToAutoUpdate(serial),
                lic => lic.ActionActivate && lic.ActionReplace);
        }

        public static bool PrepareContinueActivation(ref WibuWrapperParaObject para)
        {
            string serial = para.Serial ?? "";
            return Prepare(para, para.TicketInformationHelper.GetAllTicketsToContinue(),
                lic => lic.ActionConfirm && (serial == "" || lic.cmcontainer == serial));
        }

        /// <summary>
        /// Activates each prepared ticket. A software container that does not exist yet (no serial) is
        /// created first from the licence information file of the gateway.
        /// </summary>
        public static bool ActivateTickets(ref WibuWrapperParaObject para)
        {
            if (string.IsNullOrEmpty(para.Serial) &&
                para.GetCurrentBinding().getCmContainerType() == JsonCmContainerType.CmContainerType.CmActLicense)
            {
                JsonUpdate lif = null;
                if (!GetLifFile(para, ref lif))
                    return Fail(para, "The license information file for a new software container was refused.");
                string newSerial;
                if (!new CodeMeterWrapper(para.GetCurrentBinding()).RegisterCmActLicense(lif.result.content, out newSerial, out para.LastInternalErrorCode))
                    return Fail(para, string.Format("The software container could not be created (CodeMeter error {0}).", para.LastInternalErrorCode));
                para.Serial = newSerial;
                Report(para, string.Format("Software container {0} created.", newSerial));
            }

            var gateway = new GatewayCall(GUI.EnterTicket.UrlServer);
            foreach (var item in para.TicketsWithLicenseIDs)
            {
                string ticket = item.Item1.result.tickets[0].id, ids = item.Item2, serial = para.Serial;
                // Licences already bound to this container are delivered again.
                bool again = item.Item1.result.tickets[0].licenses.Any(l => l.ActionActivate && l.cmcontainer != string.Empty && l.cmcontainer.Contains(serial));
                uint firmCode = para.GetFirmCodeCurrentBinding();
                string actId = para.GetActIdCurrentBinding();
                if (!Transfer(para, ticket, (string context, out JsonUpdate update, out JsonMessage message) => again
                        ? gateway.DoReactivation(ticket, firmCode, context, ids, actId, out update, out message)
                        : gateway.DoActivation(ticket, firmCode, context, ids, actId, out update, out message)))
                    return false;
            }
            return true;
        }

        public static bool RehostTickets(ref WibuWrapperParaObject para)
        {
            var gateway = new GatewayCall(GUI.EnterTicket.UrlServer);
            foreach (var item in para.TicketsWithLicenseIDs)
            {
                string ticket = item.Item1.result.tickets[0].id, ids = item.Item2, serial = para.Serial, actId = para.GetActIdCurrentBinding();
                uint firmCode = para.GetFirmCodeCurrentBinding();
                if (!Transfer(para, ticket, (string context, out JsonUpdate update, out JsonMessage message) =>
                        gateway.DoDeactivation(ticket, firmCode, context, ids, actId, serial, out update, out message)))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// One auto-update brings all replacement tickets of the container; the receipt goes with the first.
        /// </summary>
        public static bool AutoUpdate(ref WibuWrapperParaObject para)
        {
            var gateway = new GatewayCall(GUI.EnterTicket.UrlServer);
            uint firmCode = para.GetFirmCodeCurrentBinding();
            string actId = para.GetActIdCurrentBinding();
            return Transfer(para, para.Ticket, (string context, out JsonUpdate update, out JsonMessage message) =>
                gateway.DoAutoUpdate(firmCode, context, actId, out update, out message));
        }

        /// <summary>
        /// Fetches the licence update of an interrupted activation again and imports it.
        /// </summary>
        public static bool ContinueActivation(ref WibuWrapperParaObject para)
        {
            var gateway = new GatewayCall(GUI.EnterTicket.UrlServer);
            foreach (var item in para.TicketsWithLicenseIDs)
            {
                string ticket = item.Item1.result.tickets[0].id, serial = para.Serial;
                if (!Transfer(para, ticket, (string context, out JsonUpdate update, out JsonMessage message) =>
                        gateway.DoLicenseUpdateAgain(ticket, serial, out update, out message)))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Gets the licence information file (LIF) of the current binding, from which a software container is made.
        /// </summary>
        public static bool GetLifFile(WibuWrapperParaObject para, ref JsonUpdate jsonUpdate)
        {
            JsonMessage message;
            var ret = new GatewayCall(GUI.EnterTicket.UrlServer).GetLicenseInformationFile(para.GetFirmCodeCurrentBinding(),
                para.GetActIdCurrentBinding(), out jsonUpdate, out message);
            return SortedTicketInformationHelperUtilities.HandleJsonResult(ret, null, message, para.Serial, para.Logger, false);
        }

        /// <summary>
        /// Collects per ticket the ids of the licences that the operation takes (one per component) into
        /// TicketsWithLicenseIDs; the first ticket also goes into Ticket and LicenseIdsStr.
        /// </summary>
        private static bool Prepare(WibuWrapperParaObject para, IEnumerable<JsonTicketInformation> tickets, Func<JsonLicense, bool> use)
        {
            para.TicketsWithLicenseIDs = new List<Tuple<JsonTicketInformation, string>>();
            foreach (var ticket in tickets)
            {
                var counter = new LicenseCounterHelper();
                foreach (var lic in ticket.result.tickets[0].licenses.Where(use))
                    counter.Increase(lic.name, Convert.ToUInt32(lic.id));
                string ids = counter.GetCommaSeparatedLicenseIdString();
                if (ids != "")
                    para.TicketsWithLicenseIDs.Add(Tuple.Create(ticket, ids));
            }
            if (para.GetCurrentBinding() == null)
                return Fail(para, "No container type of the ticket fits the container (binding).");
            if (para.TicketsWithLicenseIDs.Count == 0)
                return Fail(para, string.Format("No ticket for this operation on container {0}.", para.Serial));
            para.Ticket = para.TicketsWithLicenseIDs[0].Item1.result.tickets[0].id;
            para.LicenseIdsStr = para.TicketsWithLicenseIDs[0].Item2;
            return true;
        }

        /// <summary>
        /// The round trip of one gateway operation on container para.Serial: context, gateway call, import of
        /// the update, receipt confirmation. Gateway errors are shown by HandleJsonResult.
        /// </summary>
        private static bool Transfer(WibuWrapperParaObject para, string ticket, GatewayOperation call)
        {
            Report(para, string.Format("Ticket {0}, container {1}: {2} ...", ticket, para.Serial, para.TicketMode));
            var cm = new CodeMeterWrapper(para.GetCurrentBinding());
            string context, newSerial;
            JsonUpdate update; JsonMessage message;
            if (!cm.GetRemoteContext(para.Serial, out context))
                return Fail(para, string.Format("The license request of container {0} could not be read.", para.Serial));

            var ret = call(context, out update, out message);
            if (!SortedTicketInformationHelperUtilities.HandleJsonResult(ret, null, message, para.Serial, para.Logger, false))
                return Fail(para, string.Format("License server: {0}", message?.returnmessage?.errortext ?? ret.ToString()));

            if (!cm.SetRemoteUpdate(update.result.content, out newSerial, out para.LastInternalErrorCode))
                return Fail(para, string.Format("The license update could not be imported (CodeMeter error {0}).", para.LastInternalErrorCode));

            JsonConfirmation confirmation;
            if (!cm.GetRemoteContext(para.Serial, out context))
                return Fail(para, string.Format("The receipt of container {0} could not be read.", para.Serial));
            ret = new GatewayCall(GUI.EnterTicket.UrlServer).ConfirmLicenseUpdate(context, ticket, para.Serial, out confirmation, out message);
            if (!SortedTicketInformationHelperUtilities.HandleJsonResult(ret, null, message, para.Serial, para.Logger, false))
                return Fail(para, "The receipt was not confirmed by the license server.");
            Report(para, "Done.");
            return true;
        }

        private static bool Fail(WibuWrapperParaObject para, string message)
        {
            para.LastInternalErrorMessage = message;
            Report(para, message);
            return false;
        }

        /// <summary>
        /// Adds a line to the output messages and, from any thread, to the dialog's output box.
        /// </summary>
        private static void Report(WibuWrapperParaObject para, string message)
        {
            para.OutputMessages.Add(message + Environment.NewLine);
            var box = para.Parent?.edOutline;
            if (box != null && box.IsHandleCreated)
                box.BeginInvoke((Action)(() => box.AppendText(message + Environment.NewLine)));
        }
    }
}
