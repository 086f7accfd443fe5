/*
 * Collects ticket records in a sorted set and answers questions about the whole ticket line by
 * scanning the licenses of each record's first ticket entry. Most public queries start from
 * GetAllTickets, which copies the set into a new list, then apply private per-ticket predicates
 * built on license action flags and on substring tests of the itemid and cmcontainer strings.
 * CalculateTicketStatus combines many of these queries into a single ReturnCodeEnum in a fixed
 * order of priority and also sets ProductFamily; guarded by TicketStatusIsCalculated, its body
 * runs once per instance. Records must be added through InsertTicket before any query, because
 * every query reads the set as it stands at call time. The binding lookups compare container-type
 * entries across records and report conflicts through an out error message instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LicenseManager
{
    /// <summary>
    /// Every per-ticket method reads ticket.result.tickets[0], so each inserted record must carry
    /// at least one ticket entry with a non-null license array.
    /// </summary>
    public class SortedTicketInformationHelper
    {
        /// <summary>
        /// Ordered by the element type's comparison; a record the comparer ranks equal to one
        /// already present is not stored a second time.
        /// </summary>
        private readonly SortedSet<SortableJsonTicketInformation> _sortedTicketInformation;
        /// <summary>
        /// Written only by CalculateTicketStatus; until that runs it holds the enum's default
        /// value.
        /// </summary>
        public ReturnCodeEnum TicketStatus;
        /// <summary>
        /// Written by CalculateProductFamily with a fixed suite string, the extern name of a single
        /// product, or an empty string.
        /// </summary>
        public string ProductFamily;
        public SortedTicketInformationHelper()
        {
            _sortedTicketInformation = new SortedSet<SortableJsonTicketInformation>();
            IsValid = false;
        }

        public bool IsValid { get; set; }
        public bool JsonResultHandled { get; set; }
        /// <summary>
        /// Once true, CalculateTicketStatus returns at once; set it back to false to force the
        /// status and product family to be computed again.
        /// </summary>
        public bool TicketStatusIsCalculated { get; set; }

        /// <summary>
        /// Unlike the other serial checks, this one compares the container with ordinal equality
        /// rather than Contains, so a serial that is only part of a container string does not
        /// match.
        /// </summary>
        private bool TicketNeedsConfirmation(JsonTicketInformation ticket, string serial)
        {
            foreach (var lic in ticket.result.tickets[0].licenses)
            {
                if (lic.ActionConfirm == false)
                    continue;
                if (serial == lic.cmcontainer)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Substring test: a serial "1234567" matches a container "3-1234567"; an empty or null
        /// serial gives false because the emptiness check short-circuits before Contains is
        /// reached.
        /// </summary>
        private bool IsAlreadyActivated(JsonLicense[] licenses, string serialStr)
        {
            // Replacing null with an empty string keeps null from reaching the string checks
            // further down.
            if (string.IsNullOrEmpty(serialStr))
                serialStr = "";

            foreach (var lic in licenses)
            {
                if (!string.IsNullOrEmpty(serialStr) && lic.cmcontainer.Contains(serialStr))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// For a replacement ticket, true when a license container contains the serial or when any
        /// license has the activate or auto-update flag; for other tickets, false once the serial
        /// is already on a license, else true when any license has either flag.
        /// </summary>
        private bool TicketUpdateOrAutoUpdateAvailable(JsonTicketInformation ticket, string serialStr)
        {
            if (string.IsNullOrEmpty(serialStr))
                serialStr = "";
            // An empty license array cannot offer anything, so it returns false before the
            // replacement check runs.
            if (ticket.result.tickets[0].licenses.Length == 0)
                return false;

            var licenses = ticket.result.tickets[0].licenses;
            // The replacement test looks at the whole ticket: one license with both activate and
            // replace flags makes every license take the replacement path.
            var isReplacement = TicketIsReplacement(ticket);
            if (!isReplacement &&
                IsAlreadyActivated(licenses, serialStr))
                return false;

            // The first license with auto-update or activate returns true even on a replacement
            // ticket whose containers never contain the serial.
            foreach (var lic in ticket.result.tickets[0].licenses)
            {
                if (isReplacement &&
                    !string.IsNullOrEmpty(serialStr) &&
                    lic.cmcontainer.Contains(serialStr))
                    return true;

                if (lic.ActionAutoUpdate || lic.ActionActivate)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A license counts when it has the deactivate flag and, if a serial is given, its
        /// container contains that serial; with no serial, any deactivate license is enough.
        /// </summary>
        private bool TicketIsRehostable(JsonTicketInformation ticket, string serialStr, bool userWithSpecialRights)
        {
            if (string.IsNullOrEmpty(serialStr))
                serialStr = "";

            var serialHelper = new CmSerialHelper(serialStr);
            // A serial whose mask equals the cloud mask constant can be rehosted only by a user
            // with special rights.
            if (serialHelper.Mask == Definitions.CmBoxMaskCMCloud && userWithSpecialRights == false)
                return false;

            foreach (var lic in ticket.result.tickets[0].licenses)
            {
                if (!string.IsNullOrEmpty(serialStr))
                {
                    if (lic.ActionDeactivate &&
                        lic.cmcontainer.Contains(serialStr))
                        return true;
                }
                else
                {
                    if (lic.ActionDeactivate)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The mask check runs on the raw serial before any ticket is read; the per-ticket helper
        /// replaces a null serial with an empty string afterwards.
        /// </summary>
        public bool TicketLineUpdateOrAutoUpdateAvailable( string serial,  bool userWithSpecialRights)
        {
            var serialHelper = new CmSerialHelper(serial);
            if (serialHelper.Mask == Definitions.CmBoxMaskCMCloud && userWithSpecialRights == false)
                return false;

            // Stops at the first ticket that qualifies, so the order of the list only affects how
            // many tickets are checked.
            var allTickets = GetAllTickets(true);
            foreach (var ticket in allTickets)
            {
                if (TicketUpdateOrAutoUpdateAvailable(ticket, serial))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// True when any ticket has a confirm license whose container is exactly this serial.
        /// </summary>
        public bool TicketLineNeedsConfirmation(string serial)
        {
            var allTickets = GetAllTickets(true);
            foreach (var ticket in allTickets)
            {
                if (TicketNeedsConfirmation(ticket, serial))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The special-rights rule is checked again inside the helper for every ticket, so a
        /// cloud-mask serial without rights gives false even when the list is empty.
        /// </summary>
        public bool TicketLineIsRehostable(string serial,  bool userWithSpecialRights)
        {
            var allTickets = GetAllTickets(true);
            foreach (var ticket in allTickets)
            {
                if (TicketIsRehostable(ticket, serial, userWithSpecialRights))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// SortedSet.Add returns false and changes nothing when an equal record exists; the result
        /// is ignored here, so duplicate inserts are dropped without notice.
        /// </summary>
        public void InsertTicket(SortableJsonTicketInformation ticket)
        {
            _sortedTicketInformation.Add(ticket);
        }

        /// <summary>
        /// Collects the distinct containers of confirm-flagged licenses on tickets that need
        /// continuation, joins them with commas in the HashSet's enumeration order, and returns how
        /// many there are. Example: containers "A", "B", "A" give serials "A,B" and a return value
        /// of 2.
        /// </summary>
        public int CalculateNumberOfAllSerialsToContinue(out string serials)
        {
            var allSerials = new HashSet<string>();
            var tickets = GetAllTicketsToContinue();
            foreach (var ticket in tickets)
            {
                foreach (var lic in ticket.result.tickets[0].licenses)
                {
                    if (lic.ActionConfirm)
                    {
                        allSerials.Add(lic.cmcontainer);
                    }
                }
            }

            // The separator goes in only after the first entry, so the string has no leading or
            // trailing comma.
            serials = "";
            foreach (var serial in allSerials)
            {
                if (!string.IsNullOrEmpty(serials))
                    serials += ",";
                serials += serial;
            }
            return allSerials.Count;
        }
        
        /// <summary>
        /// Only licenses that carry the deactivate flag count; an empty serial always gives false,
        /// because the Contains test never runs for it.
        /// </summary>
        public bool TicketIsActivated(JsonTicketInformation ticket, string serialStr)
        {
            if (string.IsNullOrEmpty(serialStr))
                serialStr = "";

            foreach (var lic in ticket.result.tickets[0].licenses)
            {
                if (lic.ActionDeactivate == false)
                    continue;
                if (!string.IsNullOrEmpty(serialStr) &&
                    lic.cmcontainer.Contains(serialStr))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Serial-free overload: any license that has the deactivate flag marks the ticket as
        /// activated.
        /// </summary>
        private bool TicketIsActivated(JsonTicketInformation ticket)
        {
            foreach (var lic in ticket.result.tickets[0].licenses)
            {
                if (lic.ActionDeactivate)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Here "free" means at least one license has the activate flag; where that license is
        /// bound does not matter.
        /// </summary>
        private bool TicketIsFree(JsonTicketInformation ticket)
        {
            foreach (var lic in ticket.result.tickets[0].licenses)
            {
                if (lic.ActionActivate)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Requires a single license with both the activate and the replace flag.
        /// </summary>
        private bool TicketIsReplacement(JsonTicketInformation ticket)
        {
            foreach (var lic in ticket.result.tickets[0].licenses)
            {
                if (lic.ActionActivate == false)
                    continue;
                if (lic.ActionReplace)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Same test limited to licenses whose container contains the serial, so an empty serial
        /// never finds a replacement.
        /// </summary>
        private bool TicketIsReplacement(JsonTicketInformation ticket, string serialStr)
        {
            if (string.IsNullOrEmpty(serialStr))
                serialStr = "";

            foreach (var lic in ticket.result.tickets[0].licenses)
            {
                if (lic.ActionActivate == false)
                    continue;
                if (!string.IsNullOrEmpty(serialStr) &&
                    lic.cmcontainer.Contains(serialStr) &&
                    lic.ActionReplace)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// All or nothing: one ticket with no activate license empties the whole result. Example:
        /// with three tickets where only the second has no activate flag, the list is empty even
        /// though the first ticket qualified.
        /// </summary>
        public List<JsonTicketInformation> GetAllTicketsToActivate()
        {
            var allTickets = GetAllTickets(true);
            var filteredTickets = new List<JsonTicketInformation>();

            foreach (var ticket in allTickets)
            {
                if (!TicketIsFree(ticket))
                {
                    filteredTickets.Clear();
                    return filteredTickets;
                }

                foreach (var lic in ticket.result.tickets[0].licenses)
                {
                    // Compared by value with string.Empty, so a license whose container is null is
                    // skipped here as well.
                    if (lic.ActionActivate == false ||
                        lic.cmcontainer != string.Empty)
                        continue;
                    filteredTickets.Add(ticket);
                    // A ticket is added once, at its first unbound activate license, however many
                    // such licenses it has.
                    break;
                }
            }

            return filteredTickets;
        }

        /// <summary>
        /// Tickets already activated on the serial are skipped before the all-or-nothing check, so
        /// they neither count toward the result nor empty it.
        /// </summary>
        public List<JsonTicketInformation> GetAllTicketsToActivate(string serialStr)
        {
            if (string.IsNullOrEmpty(serialStr))
                serialStr = "";

            var allTickets = GetAllTickets(true);
            var filteredTickets = new List<JsonTicketInformation>();

            foreach (var ticket in allTickets)
            {
                // With an empty serial, TicketIsActivated returns false, so no ticket is skipped
                // here.
                if (TicketIsActivated(ticket, serialStr))
                    continue;

                if (!TicketIsFree(ticket))
                {
                    filteredTickets.Clear();
                    return filteredTickets;
                }

                foreach (var lic in ticket.result.tickets[0].licenses)
                {
                    if (lic.ActionActivate == false)
                        continue;
                    // With an empty serial, Contains("") is true for any non-null container, so
                    // every activate license qualifies, bound or not.
                    if (lic.cmcontainer == string.Empty ||
                        lic.cmcontainer.Contains(serialStr))
                    {
                        filteredTickets.Add(ticket);
                        break;
                    }
                }
            }

            return filteredTickets;
        }

        /// <summary>
        /// Counts activate-flagged DGR licenses and activate-flagged base licenses in two separate
        /// tallies and returns the larger one. Example: three DGR and two base licenses with the
        /// activate flag return 3.
        /// </summary>
        private int GetTotalNumberOfFreeBaseOrDGRLicenses(JsonLicense[] licenses)
        {
            var licensesWithIds = new Dictionary<string, int>();
            int nDGRLicense = 0;
            int nBaseLicense = 0;
            foreach (var lic in licenses)
            {
                if (IsDgrLicense(lic))
                {
                    if (lic.ActionActivate)
                    {
                        if (!licensesWithIds.ContainsKey(lic.itemid))
                        {
                            licensesWithIds[lic.itemid] = 1;
                        }
                        else
                        {
                            licensesWithIds.TryGetValue(lic.itemid, out var count);
                            count++;
                            licensesWithIds[lic.itemid] = count;
                        }

                        nDGRLicense++;
                    }
                }

                if (IsBaseLicense(lic))
                {
                    if (lic.ActionActivate)
                    {
                        if (!licensesWithIds.ContainsKey(lic.itemid))
                        {
                            licensesWithIds[lic.itemid] = 1;
                        }
                        else
                        {
                            licensesWithIds.TryGetValue(lic.itemid, out int count);
                            count++;
                            licensesWithIds[lic.itemid] = count;
                        }

                        nBaseLicense++;
                    }
                }
            }

            int nMax = 0;
            foreach (var item in licensesWithIds)
            {
                if (item.Value > nMax)
                    nMax = item.Value;
            }

            // When the two counts are equal, the DGR count is returned, which has the same value.
            if (nDGRLicense >= nBaseLicense)
                return nDGRLicense;
            return nBaseLicense;
        }

        /// <summary>
        /// Counts how often each itemid appears, with no flag filter, and returns the highest
        /// count. Example: itemids X, X, Y return 2; an empty array returns 0.
        /// </summary>
        private int GetTotalNumberOfBaseOrDGRLicenses(JsonLicense[] licenses)
        {
            var licensesWithIds = new Dictionary<string, int>();
            // count unique licenses
            foreach (var lic in licenses)
            {
                if (!licensesWithIds.ContainsKey(lic.itemid))
                {
                    licensesWithIds[lic.itemid] = 1;
                }
                else
                {
                    licensesWithIds.TryGetValue(lic.itemid, out int count);
                    count++;
                    licensesWithIds[lic.itemid] = count;
                }
            }

            var nMax = 0;
            foreach (var item in licensesWithIds)
            {
                if (item.Value > nMax)
                    nMax = item.Value;
            }

            return nMax;
        }

        /// <summary>
        /// Only the first ticket of the list is read; the result is true when any of its license
        /// itemids contains "_BOR", and false for an empty set.
        /// </summary>
        public bool TicketLineIsBorrowable()
        {
            var allTickets = GetAllTickets(true);
            var ticket = allTickets.FirstOrDefault();
            if (ticket != null)
            {
                foreach (var lic in ticket.result.tickets[0].licenses)
                {
                    if (IsBorrowableLicense(lic))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the first ticket only. A ticket of only base and DGR licenses is counted by
        /// occurrences per itemid; otherwise the highest per-itemid count among plain licenses is
        /// returned. An empty set gives 0.
        /// </summary>
        public int GetTotalNumberOfLicenses()
        {
            var allTickets = GetAllTickets(true);
            var licensesWithIds = new Dictionary<string, int>();
            var firstTicket = allTickets.FirstOrDefault();
            if (firstTicket != null)
            {
                // An empty license array passes the base-or-DGR test, so it takes this path and
                // returns 0.
                if (IsBaseLicenseOrDGRLicenseOnly(firstTicket.result.tickets[0].licenses))
                {
                    return GetTotalNumberOfBaseOrDGRLicenses(firstTicket.result.tickets[0].licenses);
                }

                foreach (var lic in firstTicket.result.tickets[0].licenses)
                {
                    // Leaves out replace, delete, base, DGR and package licenses, so only plain
                    // item licenses are counted.
                    if (
                        lic.ActionReplace == false &&
                        !IsDeleteLicense(lic) &&
                        !IsBaseLicense(lic) &&
                        !IsDgrLicense(lic) &&
                        !IsPackageLicense(lic))
                    {
                        if (!licensesWithIds.ContainsKey(lic.itemid))
                        {
                            licensesWithIds[lic.itemid] = 1;
                        }
                        else
                        {
                            licensesWithIds.TryGetValue(lic.itemid, out int count);
                            count++;
                            licensesWithIds[lic.itemid] = count;
                        }
                    }
                }

                var nMax = 0;
                foreach (var item in licensesWithIds)
                {
                    if (item.Value > nMax)
                        nMax = item.Value;
                }
                return nMax;
            }

            return 0;
        }

        /// <summary>
        /// Same filter as GetTotalNumberOfLicenses, plus licenses with no activation date only.
        /// Example: itemid A twice unactivated and B once activated return 2.
        /// </summary>
        public int GetFreeNumberOfLicenses(JsonLicense[] licenses)
        {
            // A line of only base and DGR licenses uses the activate-flag count in place of the
            // activation-date filter.
            if (IsBaseLicenseOrDGRLicenseOnly(licenses))
            {
                return GetTotalNumberOfFreeBaseOrDGRLicenses(licenses);
            }

            var licensesWithIds = new Dictionary<string, int>();
            foreach (var lic in licenses)
            {
                if (
                    lic.ActionReplace == false &&
                    !IsDeleteLicense(lic) &&
                    !IsBaseLicense(lic) &&
                    !IsDgrLicense(lic) &&
                    lic.activationdate == null &&
                    !IsPackageLicense(lic))
                {
                    if (!licensesWithIds.ContainsKey(lic.itemid))
                    {
                        licensesWithIds[lic.itemid] = 1;
                    }
                    else
                    {
                        licensesWithIds.TryGetValue(lic.itemid, out int count);
                        count++;
                        licensesWithIds[lic.itemid] = count;
                    }
                }
            }

            int nMax = 0;
            foreach (var item in licensesWithIds)
            {
                if (item.Value > nMax)
                    nMax = item.Value;
            }

            return nMax;
        }

        /// <summary>
        /// Returns 0 for a line that fails validation, otherwise the number of activate-flagged
        /// licenses on the first ticket.
        /// </summary>
        public int GetNumberAvailableActivations()
        {
            if (TicketLineIsValid() == false)
                return 0;

            int nAvailable = 0;
            var allTickets = GetAllTickets(true);
            // An empty set passes TicketLineIsValid, so at least one record must have been
            // inserted, otherwise First throws.
            var firstTicket = allTickets.First();
            foreach (var lic in firstTicket.result.tickets[0].licenses)
            {
                if (lic.ActionActivate)
                {
                    nAvailable++;
                }
            }

            return nAvailable;
        }

        /// <summary>
        /// One helper per license with a non-empty container; duplicate containers give duplicate
        /// entries.
        /// </summary>
        public List<CmSerialHelper> GetAllSerials()
        {
            var allTickets = GetAllTickets(true);
            var serials = new List<CmSerialHelper>();
            foreach (var ticket in allTickets)
            {
                foreach (var lic in ticket.result.tickets[0].licenses)
                {
                    if (!string.IsNullOrEmpty(lic.cmcontainer))
                    {
                        serials.Add(
                            new CmSerialHelper(lic.cmcontainer));
                    }
                }
            }

            return serials;
        }

        public List<JsonTicketInformation> GetAllActivatedTickets(string serial)
        {
            var activeTickets = new List<JsonTicketInformation>();
            // A null serial is not equal to string.Empty and goes on, but TicketIsActivated then
            // returns false for every ticket, so the list is empty as well.
            if (serial == string.Empty)
                return activeTickets;

            // Uses the set's own comparer order, whereas most other queries use the reversed
            // order.
            var allTickets = GetAllTickets(false);
            foreach (var ticket in allTickets)
            {
                if (TicketIsActivated(ticket, serial))
                {
                    activeTickets.Add(ticket);
                }
            }

            return activeTickets;
        }


        /// <summary>
        /// Any ticket with at least one deactivate license is included, whatever its container.
        /// </summary>
        public List<JsonTicketInformation> GetAllActivatedTickets()
        {
            var activeTickets = new List<JsonTicketInformation>();

            var allTickets = GetAllTickets(false);
            foreach (var ticket in allTickets)
            {
                if (TicketIsActivated(ticket))
                {
                    activeTickets.Add(ticket);
                }
            }

            return activeTickets;
        }

        /// <summary>
        /// CalculateTicketStatus treats the line as auto-updateable only when this list holds
        /// exactly one ticket.
        /// </summary>
        public List<JsonTicketInformation> GetAllTicketsToAutoUpdate(string serial)
        {
            var allTickets = GetAllTickets(true);
            var updateTickets = new List<JsonTicketInformation>();

            foreach (var ticket in allTickets)
            {
                if (TicketIsReplacement(ticket, serial))
                {
                    updateTickets.Add(ticket);
                }
            }

            return updateTickets;
        }

        /// <summary>
        /// Once a ticket counts as a replacement, the non-empty containers of all its licenses are
        /// collected, not only those of the replace-flagged ones.
        /// </summary>
        public HashSet<string> GetAllSerialsFromTicketsToAutoUpdate()
        {
            var allTickets = GetAllTickets(true);
            var allSerials = new HashSet<string>();

            foreach (var ticket in allTickets)
            {
                if (TicketIsReplacement(ticket))
                {
                    foreach (var lic in ticket.result.tickets[0].licenses)
                    {
                        if (!string.IsNullOrEmpty(lic.cmcontainer))
                        {
                            allSerials.Add(lic.cmcontainer);
                        }
                    }
                }
            }

            return allSerials;
        }

        /// <summary>
        /// Returns the id of each ticket whose first entry is flagged as temporarily blocked.
        /// </summary>
        public List<string> GetAllBlockedIDsFromTicketLine()
        {
            var blockedIDs = new List<string>();

            var allTickets = GetAllTickets(true);
            foreach (var ticket in allTickets)
            {
                if (ticket.result.tickets[0].tempblocked)
                {
                    blockedIDs.Add(ticket.result.tickets[0].id);
                }
            }

            return blockedIDs;
        }

        /// <summary>
        /// Every license name is kept, duplicates included, in the order GetAllTickets(true) gives.
        /// </summary>
        public List<string> GetAllLicensesNames()
        {
            var allLicensenames = new List<string>();

            var allTickets = GetAllTickets(true);
            foreach (var ticket in allTickets)
            {
                foreach (var lic in ticket.result.tickets[0].licenses)
                {
                    allLicensenames.Add(lic.name);
                }
            }

            return allLicensenames;
        }

        public List<ProductName> GetAllProductNames()
        {
            var retVal = new List<ProductName>();
            var allLicensenames = GetAllLicensesNames();

            foreach (var licenseNameWithComponent in allLicensenames)
            {
                // For names starting with "DRAVOLIA " the second word is used as the product name,
                // e.g. "DRAVOLIA Visum Base" gives "Visum".
                var licenseName = licenseNameWithComponent.StartsWith("DRAVOLIA ") ? licenseNameWithComponent.Split()[1] : licenseNameWithComponent;
                // Names that fail ProductName.IsValid are dropped, so the result can be shorter
                // than the list of license names.
                var name = new ProductName(licenseName);
                if (name.IsValid())
                    retVal.Add(name);
            }

            return retVal;
        }

        /// <summary>
        /// A SortedSet enumerates in comparer order; with ascending set, each record is put in
        /// front, so the list comes out in reverse comparer order, while false keeps comparer
        /// order. A new list is built on each call, so callers can change it without touching the
        /// set.
        /// </summary>
        public List<JsonTicketInformation> GetAllTickets(bool ascending)
        {
            var retVal = new List<JsonTicketInformation>();

            foreach (var ticketInformation in _sortedTicketInformation)
            {
                if (ascending)
                {
                    // ReSharper disable once AssignNullToNotNullAttribute
                    retVal.Insert(0, ticketInformation.TicketInformation);
                }
                else
                {
                    // ReSharper disable once AssignNullToNotNullAttribute
                    retVal.Add(ticketInformation.TicketInformation);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Distinct containers of confirm-flagged licenses across all tickets, returned as a list
        /// in the set's enumeration order.
        /// </summary>
        public List<string> GetAllSerialsToContinue()
        {
            var allTickets = GetAllTickets(true);
            var allSerials = new HashSet<string>();

            foreach (var ticket in allTickets)
            {
                foreach (var lic in ticket.result.tickets[0].licenses)
                {
                    if (lic.ActionConfirm)
                    {
                        allSerials.Add(lic.cmcontainer);
                    }
                }
            }

            return allSerials.ToList();
        }

        /// <summary>
        /// A ticket is added once, at its first confirm-flagged license.
        /// </summary>
        public List<JsonTicketInformation> GetAllTicketsToContinue()
        {
            var allTickets = GetAllTickets(true);
            var ticketsToContinue = new List<JsonTicketInformation>();

            foreach (var ticket in allTickets)
            {
                foreach (var lic in ticket.result.tickets[0].licenses)
                {
                    if (lic.ActionConfirm)
                    {
                        ticketsToContinue.Add(ticket);
                        break;
                    }
                }
            }

            return ticketsToContinue;
        }

        /// <summary>
        /// Each container type's cmactid is parsed as an integer and matched against the serial's
        /// mask: the range from 1000 to 1999 takes the four dongle masks, 2000 to 2999 the UFC mask
        /// and 3000 to 3999 the cloud mask. A later match overwrites an earlier one. Example:
        /// entries "1500" and "3100" with a cloud-mask serial return the "3100" entry; no match
        /// returns null.
        /// </summary>
        public JsonCmContainerType FindContainerType(JsonTicketInformation ticket, CmSerialHelper serial)
        {
            JsonCmContainerType normalBinding = null;
            foreach (var jsonContainertype in ticket.result.cmcontainertypes)
            {
                if (!int.TryParse(jsonContainertype.cmactid, out var actId))
                    actId = 1000;
                if (actId >= 1000 && actId < 2000)
                {
                    if (serial.Mask == Definitions.CmBoxMaskCMDongleFirstGen ||
                        serial.Mask == Definitions.CmBoxMaskCMDongleSecondGen ||
                        serial.Mask == Definitions.CmBoxMaskCMDongleThirdGen ||
                        serial.Mask == Definitions.CmBoxMaskCMDongleForthGen)
                    {
                        normalBinding = jsonContainertype;
                    }
                }

                if (actId >= 2000 && actId < 3000)
                {
                    if (serial.Mask == Definitions.CmBoxMaskUFC)
                    {
                        normalBinding = jsonContainertype;
                    }
                }

                if (actId >= 3000 && actId < 4000)
                {
                    if (serial.Mask == Definitions.CmBoxMaskCMCloud)
                    {
                        normalBinding = jsonContainertype;
                    }
                }
            }

            return normalBinding;
        }

        /// <summary>
        /// Keeps one matching binding per distinct cmactid across all tickets. Exactly one key
        /// yields that binding; none or several give null and an error message. Example: tickets
        /// matching "1500" and "1600" give two keys and the "Different" message.
        /// </summary>
        public JsonCmContainerType FindCurrentBinding(CmSerialHelper serial, out string errorMessage)
        {
            errorMessage = "";

            var allTickets = GetAllTickets(true);
            var dict = new Dictionary<string, JsonCmContainerType>();
            foreach (var ticket in allTickets)
            {
                var newBinding = FindContainerType(ticket, serial);
                if (newBinding != null)
                {
                    // The first binding seen for each cmactid is kept and later ones with the same
                    // id are ignored.
                    if (!dict.ContainsKey(newBinding.cmactid))
                    {
                        dict.Add(newBinding.cmactid, newBinding);
                    }
                }
            }

            if (dict.Count == 0)
            {
                errorMessage = "No CodeMeterActIDs found (Internal error). Please notify support!";
                return null;
            }

            if (dict.Count > 1)
            {
                errorMessage = "Different CodeMeterActIDs found (Internal error). Please notify support!";
                return null;
            }

            return dict.First().Value;
        }

        /// <summary>
        /// Arrays must be the same length and each cmactid in first must occur somewhere in other;
        /// the check is for presence only, with no counting of matches.
        /// </summary>
        private bool ValidateContainerTypes(JsonCmContainerType[] first, JsonCmContainerType[] other)
        {
            if (first.Length != other.Length)
                return false;

            foreach (var type in first)
            {
                bool bFound = false;
                foreach (var type2 in other)
                {
                    if (type.cmactid == type2.cmactid)
                    {
                        bFound = true;
                    }
                }

                if (bFound == false)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Takes the first ticket's container types as the reference and requires every ticket, the
        /// first one included, to match it. Returns that array, or null with a message for an empty
        /// set or for the first ticket that does not match.
        /// </summary>
        public JsonCmContainerType[] FindAvailableBindings(out string errorMessage)
        {
            errorMessage = "";

            JsonCmContainerType[] cmContainerTypes;


            var allTickets = GetAllTickets(true);

            if (allTickets.Count > 0)
                cmContainerTypes = allTickets.First().result.cmcontainertypes;
            else
            {
                errorMessage = "No Containertype defined found (Internal error). Please notify support!";
                return null;
            }

            foreach (var ticket in allTickets)
            {
                var cmContainerTypes2 = ticket.result.cmcontainertypes;

                if (ValidateContainerTypes(cmContainerTypes, cmContainerTypes2) == false)
                {
                    errorMessage = "Different CodeMeterActIDs in ticketline (" + ticket.result.tickets[0].id + ") found (Internal error). Please notify support!";
                    return null;
                }
            }

            return cmContainerTypes;
        }

        public bool FindIfActContainerInAvailableBindings()
        {
            // The error text is thrown away; an empty set or a conflict between tickets simply
            // gives false.
            var cmContainerTypes = FindAvailableBindings(out _);
            if (cmContainerTypes == null)
                return false;

            foreach (var type in cmContainerTypes)
            {
                // True as soon as one entry maps to the CmAct license container type.
                var expectedType = type.getCmContainerType();
                if (expectedType == JsonCmContainerType.CmContainerType.CmActLicense)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Each ticket must carry exactly one container type: more than one, or none, returns null
        /// with a message naming that ticket's id. Otherwise the first ticket's single entry is
        /// returned, and later tickets' entries are not compared with it.
        /// </summary>
        public JsonCmContainerType FindCurrentBinding(out string errorMessage)
        {
            errorMessage = "";

            JsonCmContainerType retVal = null;

            var allTickets = GetAllTickets(true);

            foreach (var ticket in allTickets)
            {
                if (ticket.result.cmcontainertypes.Length > 1)
                {
                    retVal = ticket.result.cmcontainertypes[1];
                    errorMessage = "Different CodeMeterActIDs in one ticket (" + ticket.result.tickets[0].id + ") found (Internal error). Please notify support!";
                    return null;
                }

                if (!ticket.result.cmcontainertypes.Any())
                {
                    errorMessage = "No FirmCode in ticket (" + ticket.result.tickets[0].id + ") found (Internal error). Please notify support!";
                    return null;
                }

                // retVal is assigned only while it is still null, so the first ticket in the list
                // decides the result.
                if (retVal == null)
                {
                    if (retVal != ticket.result.cmcontainertypes[0])
                    {
                        retVal = ticket.result.cmcontainertypes[0];
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// For each of the five static product filters, a license is skipped when its name test
        /// fails; any other filter skips nothing. Filters are compared with ==.
        /// </summary>
        private bool SkipLicense(JsonLicense license, ProductFilter product)
        {
            if (product == StaticProductInformation.Visum)
            {
                if (!IsVisumLicense(license))
                    return true;
                return false;
            }

            if (product == StaticProductInformation.Vissim)
            {
                if (!IsVissimLicense(license))
                    return true;
                return false;
            }

            if (product == StaticProductInformation.Vistro)
            {
                if (!IsVistroLicense(license))
                    return true;
                return false;
            }

            if (product == StaticProductInformation.Viswalk)
            {
                if (!IsViswalkLicense(license))
                    return true;
                return false;
            }

            if (product == StaticProductInformation.Suite)
            {
                if (!IsSuiteLicense(license))
                    return true;
                return false;
            }

            return false;
        }

        /// <summary>
        /// Walks the tickets in the given order and counts activate-flagged licenses of the product
        /// on each ticket, leaving out base and DGR licenses. These counts must not go down along
        /// the list, or the method returns false. Example: counts 2 then 3 pass; 3 then 2 fail.
        /// </summary>
        private bool CheckLicenseLine(List<JsonTicketInformation> allTickets, ProductFilter product)
        {
            int nBaseLicenses = 0;
            foreach (var ticket in allTickets)
            {
                int nLicenses = 0;
                var atLeastOneValidLicense = false;
                foreach (var license in ticket.result.tickets[0].licenses)
                {
                    if (SkipLicense(license, product))
                        continue;

                    // A ticket that has product licenses with no activate flag still takes part
                    // with a count of 0, so any later ticket with 0 still passes.
                    atLeastOneValidLicense = true;
                    if (license.ActionActivate == false)
                        continue;
                    if (IsDgrLicense(license) ||
                        IsBaseLicense(license))
                        continue;
                    nLicenses++;
                }

                // Tickets without any license of the product are ignored and do not reset the
                // running count.
                if (atLeastOneValidLicense)
                {
                    if (nLicenses >= nBaseLicenses)
                        nBaseLicenses = nLicenses;
                    else
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// All five product checks must pass; an empty set passes every one of them.
        /// </summary>
        public bool TicketLineIsValid()
        {
            var allTickets = GetAllTickets(true);

            var bVisum = CheckLicenseLine(allTickets, StaticProductInformation.Visum);
            var bVissim = CheckLicenseLine(allTickets, StaticProductInformation.Vissim);
            var bVistro = CheckLicenseLine(allTickets, StaticProductInformation.Vistro);
            var bViswalk = CheckLicenseLine(allTickets, StaticProductInformation.Viswalk);
            var bSuite = CheckLicenseLine(allTickets, StaticProductInformation.Suite);

            return bVisum && bVissim && bVistro && bViswalk && bSuite;
        }

        /// <summary>
        /// A ticket counts as suite when any of its license itemids begins with 'T'. True only when
        /// the line holds both suite and non-suite tickets.
        /// </summary>
        public bool TicketLineIsMixed()
        {
            var bClassic = false;
            var bSuite = false;
            var allTickets = GetAllTickets(true);
            foreach (var ticket in allTickets)
            {
                var bIsSuite = false;
                foreach (var lic in ticket.result.tickets[0].licenses)
                {
                    // The null-or-empty guard keeps the index [0] from throwing on an empty
                    // itemid.
                    if (!string.IsNullOrEmpty(lic.itemid) && lic.itemid[0] == 'T')
                    {
                        bIsSuite = true;
                    }
                }

                if (bIsSuite)
                {
                    bSuite = true;
                }
                else
                {
                    bClassic = true;
                }
            }

            return bSuite && bClassic;
        }

        /// <summary>
        /// True when any ticket's first entry has the tempblocked flag.
        /// </summary>
        public bool TicketLineIsBlocked()
        {
            var allTickets = GetAllTickets(true);
            foreach (var ticket in allTickets)
            {
                if (ticket.result.tickets[0].tempblocked)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The first license name that contains "SUITE" sets the fixed suite family and ends the
        /// scan. Otherwise each of the four product names found in license names adds its extern
        /// name to a set.
        /// </summary>
        private void CalculateProductFamily()
        {
            var allNames = new HashSet<string>();
            var allTickets = GetAllTickets(true);
            foreach (var ticket in allTickets)
            {

                foreach (var license in ticket.result.tickets[0].licenses)
                {
                    if (license.name.ToUpperInvariant().Contains("SUITE"))
                    {
                        ProductFamily = "DRAVOLIA Vision (Suite)";
                        return;
                    }

                    if (license.name.ToUpperInvariant().Contains("VISUM"))
                    {
                        allNames.Add(new ProductName("VISUM").ExternName);
                    }

                    if (license.name.ToUpperInvariant().Contains("VISSIM"))
                    {
                        allNames.Add(new ProductName("VISSIM").ExternName);
                    }

                    if (license.name.ToUpperInvariant().Contains("VISTRO"))
                    {
                        allNames.Add(new ProductName("VISTRO").ExternName);
                    }

                    if (license.name.ToUpperInvariant().Contains("VISWALK"))
                    {
                        allNames.Add(new ProductName("VISWALK").ExternName);
                    }

                }

            }

            // Exactly one distinct product gives that product's extern name; none, or two
            // different products such as one name with VISSIM and another with VISTRO, leave the
            // family empty.
            if (allNames.Count == 1)
            {
                ProductFamily = allNames.First();
                return;
            }

            ProductFamily = "";
        }

        /// <summary>
        /// True for an empty list or for any name containing "SUITE"; otherwise true when at least
        /// one name contains the given internal name, compared in upper case. Names of other
        /// products do not count against the line.
        /// </summary>
        private bool SameProductFamily(string productInternalName, List<string> namesInLicenses)
        {
            if (namesInLicenses.Count == 0)
                return true;

            var allProductNamesInLicenses = new HashSet<string>();
            foreach (var license in namesInLicenses)
            {
                if (license.ToUpperInvariant().Contains("SUITE"))
                    return true;

                if (license.ToUpperInvariant().Contains(productInternalName.ToUpperInvariant()))
                {
                    allProductNamesInLicenses.Add(productInternalName);
                }
            }

            // Only productInternalName is ever added, so the count is 0 or 1, and 0 means no
            // license name matched.
            if (allProductNamesInLicenses.Count != 1)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// An empty set gives an empty name list, which counts as the same family, so the result is
        /// false.
        /// </summary>
        public bool TicketLineFromDifferentFamily(string productInternalName)
        {
            var allLicenses = new List<string>();
            var allTickets = GetAllTickets(true);
            foreach (var ticket in allTickets)
            {
                foreach (var license in ticket.result.tickets[0].licenses)
                {
                    allLicenses.Add(license.name);
                }
            }

            return SameProductFamily(productInternalName, allLicenses) == false;
        }

        /// <summary>
        /// Returns null when the given string is empty, or when its part before the first
        /// underscore does not parse as a nonzero uint. Otherwise it collects the leading number of
        /// every license itemid. Example: itemid "1234_P" gives 1234; itemids whose leading part
        /// does not parse are skipped.
        /// </summary>
        private HashSet<uint> GetLinosByTicket(string linoStr)
        {
            if (string.IsNullOrEmpty(linoStr))
            {
                return null;
            }
            
            var s = linoStr.Split('_');
            // TryParse sets lino to 0 when parsing fails, so the zero check below also catches
            // input that is not a number.
            uint.TryParse(s[0], out var lino);
            if (lino == 0)
            {
                return null;
            }

            var allLinos = new HashSet<uint>();
            var allTickets = GetAllTickets(true);
            foreach (var ticket in allTickets)
            {
                foreach (var license in ticket.result.tickets[0].licenses)
                {
                    s = license.itemid.Split('_');
                    if (uint.TryParse(s[0], out var ticketLino))
                    {
                        allLinos.Add(ticketLino);
                    }
                }
            }

            return allLinos;
        }

        /// <summary>
        /// False when there is nothing to compare: no lino, a zero lino, or no numeric itemid.
        /// Otherwise true when the given number is missing from the collected ones. Example: "77_x"
        /// against itemids "12_A" and "13" gives {12, 13} and returns true.
        /// </summary>
        public bool TicketHasWrongLiNo(string linoStr)
        {
            var allLinos = GetLinosByTicket(linoStr);
            if (allLinos == null || allLinos.Count == 0)
            {
                return false;
            }
            
            var s = linoStr.Split('_');
            uint.TryParse(s[0], out var lino);
            if (lino == 0)
            {
                return true;
            }

            if (allLinos.Count > 0)
                if (!allLinos.Contains(lino))
                    return true;

            return false;
        }

        /// <summary>
        /// True for an empty string, a lino that parses to zero, or a line whose itemids contain no
        /// leading numbers.
        /// </summary>
        public bool TicketHasNoLiNo(string linoStr)
        {
            if (string.IsNullOrEmpty(linoStr))
            {
                return true;
            }

            var allLinos = GetLinosByTicket(linoStr);
            return allLinos == null || allLinos.Count == 0;
        }

        /// <summary>
        /// Requires a valid line and at least one ticket with an activate license that is not bound
        /// to any container.
        /// </summary>
        public bool TicketLineCanBeActivated()
        {
            if (TicketLineIsValid() == false)
                return false;

            var filteredTickets = GetAllTicketsToActivate();
            if (filteredTickets.Count == 0)
                return false;

            return true;
        }

        /// <summary>
        /// As the serial-free overload, using the serial's activation filter, and additionally
        /// false when any ticket is a replacement for that serial.
        /// </summary>
        public bool TicketLineCanBeActivated(string serial)
        {
            if (TicketLineIsValid() == false)
                return false;

            var filteredTickets = GetAllTicketsToActivate(serial);
            if (filteredTickets.Count == 0)
                return false;

            var allTickets = GetAllTickets(true);
            foreach (var ticket in allTickets)
            {
                if (TicketIsReplacement(ticket, serial))
                    return false;
            }

            return true;
        }

        public enum TicketUpdateResultEnum
        {
            TicketUpdateResultHandledTicketStatusOk,
            TicketUpdateResultHandledTicketStatusCancel,
            TicketUpdateResultHandledTicketNeedsRemoteContinuation,
            TicketUpdateResultHandledTicketNeedsRemoteContinuationForLocalMachine,
            TicketUpdateResultHandledTicketWasContinued,
            TicketUpdateResultHandledTicketIsBlocked,
            TicketUpdateResultHandledTicketIsDamaged,
            TicketUpdateResultHandledTicketWithoutFurtherAction
        }

        /// <summary>
        /// Each product test is a substring test of the product's internal name against the license
        /// name in upper case.
        /// </summary>
        public static bool IsVisumLicense(JsonLicense license)
        => license.name.ToUpperInvariant().Contains(StaticProductInformation.Visum.ProductIntName);
        public static bool IsVissimLicense(JsonLicense license)
            => license.name.ToUpperInvariant().Contains(StaticProductInformation.Vissim.ProductIntName);
        public static bool IsVistroLicense(JsonLicense license)
            => license.name.ToUpperInvariant().Contains(StaticProductInformation.Vistro.ProductIntName);
        public static bool IsViswalkLicense(JsonLicense license)
            => license.name.ToUpperInvariant().Contains(StaticProductInformation.Viswalk.ProductIntName);
        /// <summary>
        /// An itemid containing "_P" also counts as suite, so every package license passes this
        /// test.
        /// </summary>
        public static bool IsSuiteLicense(JsonLicense license)
        {
            if (license.name.ToUpperInvariant().Contains(StaticProductInformation.Suite.ProductIntName)
                || license.itemid.Contains("_P"))
                return true;

            return false;
        }

        /// <summary>
        /// Exact equality with the fixed itemid; a base license is matched only by that string.
        /// </summary>
        public static bool IsBaseLicense(JsonLicense license)
        {
            if (license.itemid == "900000000")
                return true;

            return false;
        }

        /// <summary>
        /// Both substrings are tested because "DGR" does not contain "DR"; any itemid with "DR"
        /// anywhere in it matches.
        /// </summary>
        public static bool IsDgrLicense(JsonLicense license)
        {
            if (license.itemid.Contains("DGR") ||
                license.itemid.Contains("DR"))
                return true;
            return false;
        }

        /// <summary>
        /// An itemid with "_D" is a delete license unless it also passes the DGR test. Example:
        /// "55_DR" contains "_D" but matches "DR", so it is not treated as a delete license.
        /// </summary>
        public static bool IsDeleteLicense(JsonLicense license)
        {
            var isDeleteIndicator = license.itemid.Contains("_D") || license.itemid.Contains("_P_D");

            if (IsDgrLicense(license))
                isDeleteIndicator = false;

            return isDeleteIndicator;
        }

        public static bool IsBorrowableLicense(JsonLicense license)
            => license.itemid.Contains("_BOR");


        /// <summary>
        /// An itemid such as "X_P_D" passes both this test and the delete test.
        /// </summary>
        public static bool IsPackageLicense(JsonLicense license)
        {
            if (license.itemid.Contains("_P"))
                return true;
            return false;
        }

        /// <summary>
        /// Computes every flag first and then picks the first true one in fixed priority: damaged,
        /// blocked, wrong family, wrong lino, auto-update, activate, confirm, rehost, free, and
        /// otherwise not free. Example: three tickets, one already activated on the serial and two
        /// free, give 2 of 3 and TicketIsActivateable; with none activated, all 3 qualify and the
        /// result falls through to TicketIsFreeToActivate.
        /// </summary>
        public void CalculateTicketStatus(string serial, bool remote, string productInternalName, string lino = null)
        {
            if (TicketStatusIsCalculated)
                return;

            CalculateProductFamily();

            // The flag is set before any query runs, so an exception further down still leaves it
            // set, and later calls return without a status.
            TicketStatusIsCalculated = true;

            var allTickets = GetAllTicketsToActivate(serial);
            // With the default null lino, GetLinosByTicket returns null, so the wrong-lino flag
            // stays false.
            var bWrongLiNo = TicketHasWrongLiNo(lino);
            var bDifferentFamilyName = TicketLineFromDifferentFamily(productInternalName);
            // A line that fails validation is treated as damaged, and this flag also turns off
            // auto-update and rehost.
            var bIsBlocked = !TicketLineIsValid();
            var bIsTempBlocked = TicketLineIsBlocked();
            var bIsAutoUpdateable = (GetAllTicketsToAutoUpdate(serial).Count == 1) && !bIsBlocked;
            // Activateable needs some tickets to activate but fewer than the whole line, that is,
            // some tickets were skipped as already activated on the serial.
            var bIsActivateable = allTickets.Count > 0 && GetAllTickets(true).Count > allTickets.Count;
            var bIsNeedsConfirmation = TicketLineNeedsConfirmation(serial);
            var bIsRehostable = GetAllActivatedTickets(serial).Count > 0 && !bIsBlocked;

            if (remote)
            {
                // For a remote request, rehosting depends only on validity and no longer needs
                // tickets activated on this serial.
                bIsRehostable = !bIsBlocked;
            }

            if (bIsBlocked)
                TicketStatus = ReturnCodeEnum.TicketIsDamaged;
            else if (bIsTempBlocked)
                TicketStatus = ReturnCodeEnum.TicketIsBlocked;
            else if (bDifferentFamilyName)
                TicketStatus = ReturnCodeEnum.TicketHasWrongProductFamily;
            else if (bWrongLiNo)
                TicketStatus = ReturnCodeEnum.TicketHasWrongLiNo;
            else if (bIsAutoUpdateable)
                TicketStatus = ReturnCodeEnum.TicketIsAutoUpdateable;
            else if (bIsActivateable)
                TicketStatus = ReturnCodeEnum.TicketIsActivateable;
            else if (bIsNeedsConfirmation)
                TicketStatus = ReturnCodeEnum.TicketIsNeedsConfirmation;
            else if (bIsRehostable)
                TicketStatus = ReturnCodeEnum.TicketIsRehostable;
            else if (allTickets.Count > 0)
                TicketStatus = ReturnCodeEnum.TicketIsFreeToActivate;
            else
                TicketStatus = ReturnCodeEnum.TicketIsNotFreeToActivate;
        }

        /// <summary>
        /// True when every license is base or DGR; an empty array returns true, since nothing
        /// breaks the rule.
        /// </summary>
        private bool IsBaseLicenseOrDGRLicenseOnly(JsonLicense[] licenses)
        {
            var baseOrDgrOnly = true;
            foreach (var lic in licenses)
            {
                if (!IsBaseLicense(lic) && !IsDgrLicense(lic))
                {
                    baseOrDgrOnly = false;
                    break;
                }
            }

            return baseOrDgrOnly;
        }
    }
}
