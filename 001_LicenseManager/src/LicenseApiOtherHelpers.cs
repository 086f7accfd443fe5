/*
 * Holds search entries, derives per-ticket status flags from ticket information queries, and gives
 * ticket JSON results a sort order. TicketStatusHolder stores the ticket identity and either takes
 * a SortedTicketInformationHelper or fetches one through LicenseSelector.GetTicketInformation. It
 * reads the helper's checks to set its flags once, during construction.
 * SortableJsonTicketInformation wraps one JSON result so that a list of them can be sorted.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using static LicenseManager.Definitions;

namespace LicenseManager
{
    public class SearchListItem
    {
        public string Name { get; set; }
        public string SearchUrl { get; set; }
        public int Port { get; set; }
    }

    /// <summary>
    /// Holds Status of Tickets.
    /// </summary>
    public class TicketStatusHolder
    {
        /// <summary>
        /// Builds the identity from a license: Remote is the negation of IsFromLocalhost, and the
        /// serial is combined from box mask and serial through License.GetBoxSerial. Only the part
        /// of TicketId before the first ';' is kept, so "A;B" gives "A" and a value without ';' is
        /// kept whole.
        /// </summary>
        public TicketStatusHolder(License license, string product)
        {
            Remote = !license.IsFromLocalhost;
            Serial = License.GetBoxSerial(license.BoxMask, license.BoxSerial);
            LiNo = license.LiNo;
            Product = product;
            TicketId = license.TicketId.Split(';').First();
            // always use TicketID for requests. If the ID is empty, set LiNo (else block of the ticket data won't be queried)
            if (!String.IsNullOrEmpty(TicketId)) LiNo = null;
            Initialize();
        }

        /// <summary>
        /// Queries ticket information inside Initialize, then calls CalculateTicketStatus on the
        /// result, so the flags are already set when that call runs.
        /// </summary>
        public TicketStatusHolder(bool remote, string serial, string product, string ticketId, string liNo)
        {
            Remote = remote;
            Serial = serial;
            LiNo = liNo;
            Product = product;
            TicketId = ticketId;
            Initialize();
            TicketInformationHelper.CalculateTicketStatus(Serial, Remote, product);
        }

        /// <summary>
        /// Uses the given helper, so no query is run.
        /// </summary>
        public TicketStatusHolder(bool remote, string serial, string product, string ticketId, string liNo, SortedTicketInformationHelper ticketinformationhelper)
        {
            Remote = remote;
            Serial = serial;
            LiNo = liNo;
            Product = product;
            TicketId = ticketId;
            Initialize(ticketinformationhelper);
        }

        // Ticket Infos
        public string TicketId { get; set; }
        public String Product { get; set; }
        public bool Remote { get; set; }
        public String Serial { get; set; }
        public String LiNo { get; set; }

        // Ticket Statuses
        // SortedTicketInformationHelper - Holds results from Ticket Information Queries
        public SortedTicketInformationHelper TicketInformationHelper;

        public bool TicketIsDamaged { get; set; }
        public bool TicketIsBlocked { get; set; }

        public bool TicketIsMixedTicket { get; set; }
        public bool TicketIsMultiActivateable { get; set; }
        public bool TicketIsAutoUpdateable { get; set; }
        public bool TicketIsActivatable { get; set; }
        public bool TicketIsRehostable { get; set; }
        public bool TicketNeedsConfirmation { get; set; }
        public bool TicketCanBeContinued { get; set; }

        public ReturnCodeEnum TicketUpdateAvailableReturnCode { get; set; }

        /// <summary>
        /// Reads through the helper, so TicketInformationHelper must be set.
        /// </summary>
        public bool JsonResultHandled { get { return TicketInformationHelper.JsonResultHandled; } }

        /// <summary>
        /// Helper Method to init object.
        /// </summary>
        private void Initialize(SortedTicketInformationHelper ticketinformationhelper = null)
        {
            TicketInformationHelper = ticketinformationhelper;

            // Only a missing helper triggers a query. If the query also returns null, every flag
            // keeps its default of false.
            if (ticketinformationhelper == null)
            {
                TicketInformationHelper = LicenseSelector.GetTicketInformation(Product, Serial, TicketId, LiNo);
            }
            if (TicketInformationHelper != null)
            {
                bool boxSerialIsGiven = !string.IsNullOrEmpty(Serial);
                // Calculate Statuses
                TicketIsDamaged = !TicketInformationHelper.TicketLineIsValid();
                TicketIsBlocked = TicketInformationHelper.TicketLineIsBlocked();
                TicketIsMixedTicket = TicketInformationHelper.TicketLineIsMixed();
                TicketIsMultiActivateable = TicketInformationHelper.GetTotalNumberOfLicenses() > 1;

                if (boxSerialIsGiven)
                {
                    // Auto-update needs exactly one ticket to update for this serial, so zero
                    // tickets or two or more give false. Activation is only offered when
                    // auto-update is not.
                    TicketIsAutoUpdateable = TicketInformationHelper.GetAllTicketsToAutoUpdate(Serial).Count == 1 && !TicketIsDamaged;
                    TicketNeedsConfirmation = TicketInformationHelper.TicketLineNeedsConfirmation(Serial);
                    TicketIsActivatable = !TicketIsAutoUpdateable && TicketInformationHelper.TicketLineCanBeActivated(Serial) && !TicketIsDamaged;
                    TicketIsRehostable = TicketInformationHelper.GetAllActivatedTickets(Serial).Count > 0 && !TicketIsDamaged;
                }
                else
                {
                    // Without a serial, the serial-free queries are used and auto-update and
                    // confirmation stay false. Activation then depends only on the line being
                    // activatable and undamaged.
                    TicketIsAutoUpdateable = false;
                    TicketNeedsConfirmation = false;
                    TicketIsActivatable = !TicketIsAutoUpdateable && TicketInformationHelper.TicketLineCanBeActivated() && !TicketIsDamaged;
                    TicketIsRehostable = TicketInformationHelper.GetAllActivatedTickets().Count > 0 && !TicketIsDamaged;
                }
                TicketCanBeContinued = TicketInformationHelper.GetAllTicketsToContinue().Count > 0;
            }
        }
    }

    public class SortableJsonTicketInformation : IComparable<SortableJsonTicketInformation>
    {
        public readonly JsonTicketInformation TicketInformation;
        public SortableJsonTicketInformation(JsonTicketInformation ticketInformation)
        {
            TicketInformation = ticketInformation;
        }
        /// <summary>
        /// Compares the other item's id to this one's, which reverses the order, so a sort puts
        /// higher ids first: numeric ids 3 and 7 sort as 7, 3. Only the first license of the first
        /// ticket is compared, so both results need at least one ticket with at least one license.
        /// </summary>
        public int CompareTo(SortableJsonTicketInformation other)
        {
            return other.TicketInformation.result.tickets[0].licenses[0].id.CompareTo(TicketInformation.result.tickets[0].licenses[0].id);
        }
    }
}
