/*
 * Keeps the data behind a dialog with two lists: the local license containers, and a server search
 * list that merges names stored through CmManager with servers found on the network. The
 * constructor loads the stored names, fills the container list and sizes the search timeout. The
 * async search builds its entries in a separate list, which UpdateServerSearchList copies into the
 * grid-bound list, moving the broadcast address out into BroadcastIsSet. Insert, edit and remove
 * work on grid positions, and StoreServerSearchListInfosIntoRegistry writes the stored entries
 * back through the command-line tool at GetCmu32Path.
 */
using LicenseManager.GUIHelper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using SharedResources.Properties;
using System.Windows.Forms;
using System.Resources;
using System.Threading.Tasks;

namespace LicenseManager.GUI
{
    class CodeMeterEnvDlgModel
    {
        public Logger Logger {get;set;}
        public ScaleDPI ScaleDPI;
        public const string BROADCAST_ADRESS = "255.255.255.255";

        /// <summary>
        /// Search timeout handed to cmMgr before each async server search; it is set once by
        /// CalculateTimeoutForServerSearch in the constructor.
        /// </summary>
        private TimeSpan Timeout;
        /// <summary>
        /// Stored server names with the broadcast address removed; FindServerFromRegistry replaces
        /// this list rather than refilling it.
        /// </summary>
        public List<string> ServerSearchListNamesFromRegistry { get; set; } = new List<string>();
        /// <summary>
        /// List shown in the server grid; all position-based methods below index into it, so
        /// positions must match the grid rows.
        /// </summary>
        public SortableBindingList<ServerSearchListInfo> ServerSearchListEntries { get; set; } = new SortableBindingList<ServerSearchListInfo>();
        /// <summary>
        /// One CmManager shared by every search in this model, so the Timeout set in
        /// GetServerSearchlistEntriesAsync stays on it for later calls.
        /// </summary>
        private CmManager cmMgr = new CmManager(null);
        /// <summary>
        /// Cleared and rebuilt on each FillContainerInfo call; row positions used by
        /// IsContainerFromRowLocked index into it.
        /// </summary>
        public SortableBindingList<ContainerInfo> ContainerInfos { get; } = new SortableBindingList<ContainerInfo>();
        /// <summary>
        /// Tracks the broadcast address separately from the grid entries; it is set from the stored
        /// list, from search results, or by SetBroadcastEntry.
        /// </summary>
        public bool BroadcastIsSet {get;set;}

        public CodeMeterEnvDlgModel(ScaleDPI scaleDPI, Logger logger)
        {
            ScaleDPI = scaleDPI;
            // Stored names must be loaded before any search, since the search steps match found
            // servers against ServerSearchListNamesFromRegistry.
            FindServerFromRegistry();
            FillContainerInfo();
            CalculateTimeoutForServerSearch();
            // Logger is assigned last; none of the three calls above write to it.
            this.Logger = logger;
        }

        /// <summary>
        /// Scales the wait with the number of stored search entries, for example 3 entries give 300
        /// seconds; an empty list still gets 100 seconds.
        /// </summary>
        private void CalculateTimeoutForServerSearch()
        {
            var serverSearchList = CmManager.GetServerSearchList();
            if (serverSearchList.Count > 0)
            {
                Timeout = TimeSpan.FromSeconds(serverSearchList.Count * 100);  // 100 seconds for each server
            }
            else
            {
                Timeout = TimeSpan.FromSeconds(100);              // 100 seconds for default search
            }

        }

        /// <summary>
        /// Fill ContainerInfo into the container list
        /// </summary>
        public void FillContainerInfo()
        {
            // Clearing first makes each call a full rebuild, so repeated refreshes after imports
            // or removals do not duplicate rows.
            ContainerInfos.Clear();

            var man = new WibuLicenseManager((uint)WibuLicenseManager.FirmCodes.Soft, null);

            var allContainer = man.ListAllLocalCmContainersWithStatus().ToList();
            foreach (var container in allContainer)
            {
                string name;
                // The returned name may be null or empty; only CmStick containers get a fallback
                // name below.
                man.GetContainerName(container, null, out name);

                if (string.IsNullOrEmpty(name) && container.IsCmStick)
                {
                    name = Resources.CMStick;
                }

                // Cloud containers get the extended serial appended after a dash, so two
                // containers sharing the base serial stay distinct in the list.
                string serialString = container.IsCloudContainer ?
                                      string.Format("{0}-{1}", container, container.ExtendedSerial) :
                                      string.Format("{0}", container);

                string type = "not Set";
                // Defaults to the CmStick firm code; only the soft and cloud branches switch it to
                // the Soft firm code, which CreateContextFile later uses.
                uint firmCode = (uint)WibuLicenseManager.FirmCodes.CmStick;

                // The branches are checked in order and the first matching generation wins; a
                // container matching none keeps the type text "not Set".
                if (container.IsFirstGenContainer)
                {
                    type = (Resources.CmStick_FirstGen ?? "");
                }
                else if (container.IsSecondGenContainer)
                {
                    type = (Resources.CmStick_SecondGen ?? "");
                }
                else if (container.IsThirdGenContainer)
                {
                    type = (Resources.CmStick_ThirdGen ?? "");
                }
                else if (container.IsForthGenOrNewerContainer)
                {
                    type = (Resources.CmStick_ForthsGenOrNewer ?? "");
                }
                else if (container.IsSoftContainer)
                {
                    firmCode = (uint)WibuLicenseManager.FirmCodes.Soft;
                    type = Resources.DongleTypeSoft;
                    if (name != null)
                    {
                        // Demo and Borrow are detected from the container name, so both suffixes
                        // can be appended when the name contains both words.
                        if (name.Contains("Demo"))
                        {
                            type += " " + Resources.CodeMeterEnv_Demo;
                        }

                        if (name.Contains("Borrow"))
                        {
                            type += " " + Resources.CodeMeterEnv_Borrow;
                        }
                    }

                    // Bitwise test of the CMACTLICENSE flag in the status; when set, the displayed
                    // name is replaced after the type suffixes were already derived from the
                    // original name.
                    if (((int)container.Status.Status & (int)WibuCmStatus.CMACTLICENSE) > 0)
                    {
                        name = "CmActLicense";
                    }
                }
                else if (container.IsCloudContainer)
                {
                    firmCode = (uint)WibuLicenseManager.FirmCodes.Soft;
                    type = Resources.DongleTypeCloud;
                }

                var ci = new ContainerInfo()
                {
                    BoxStatus = container.Status,
                    Name = name,
                    Version = container.Version.ToString(),
                    Serial = serialString,
                    Type = type,
                    Mask = container.Mask,
                    Firmcode = firmCode
                };

                ContainerInfos.Add(ci);
            }
        }

        public async Task UpdateServerSearchList(CancellationToken ct)
        {
            // The search fills its own list, so the grid keeps its old rows until the results are
            // complete.
            IEnumerable<ServerSearchListInfo> resultlist = await GetServerSearchlistEntriesAsync(ct);
            
            // set the broadcast bool flag
            BroadcastIsSet = resultlist.Any((e) => (e.Name == BROADCAST_ADRESS));

            // refresh grid
            ServerSearchListEntries.RaiseListChangedEvents = false;
            // List-change events are switched off around the rebuild so the grid sees one
            // ResetBindings instead of one event per added row.
            ServerSearchListEntries.Clear();
            // The broadcast address is never shown as a row; its presence survives only through
            // BroadcastIsSet set above.
            foreach(var item in resultlist.Where((e)=>(e.Name != BROADCAST_ADRESS)))
            {
               ServerSearchListEntries.Add(item);
            }
            ServerSearchListEntries.RaiseListChangedEvents = true;
            ServerSearchListEntries.ResetBindings();
        }
        
        /// <summary>
        /// Creates a SortableBindingList with the ServerSearchListInfo items,
        /// from registry entries and the current net items
        /// </summary>
        public async Task<IEnumerable<ServerSearchListInfo>> GetServerSearchlistEntriesAsync(CancellationToken ct)  
        {
            // 1st Step: Add all entries from the registry
            BindingList<ServerSearchListInfo> serverSearchListEntries = new BindingList<ServerSearchListInfo>();
            // Unlike the field, this fresh list still contains the broadcast address if it is
            // stored; UpdateServerSearchList filters it out of the result.
            List<string> serverSearchListNamesFromRegistry = FindServerFromRegistryNew();
            Logger.Info("Step1: FindServerFromRegistryNew");
            foreach (var item in serverSearchListNamesFromRegistry)
            {
                Logger.Info(" RegEntry: " + item);
            }
            serverSearchListEntries.Clear();            
            foreach (var name in serverSearchListNamesFromRegistry)
            {
                // Every stored name starts as a row with the registry flag pair, before any
                // network result is known, so these rows are returned even if the search fails.
                serverSearchListEntries.Add(new ServerSearchListInfo(ScaleDPI, name, false, true));
            }

            try // 1. get real server
            {
                // The timeout must be set before the call below, because the shared cmMgr uses it
                // for this search.
                cmMgr.Timeout = Timeout; 
                // 2nd Step: search for servers and produce a list which can then be amended by
                // stored entries,string aliases and give servers a more search entry
                string[] serverNames = await cmMgr.GetServerNamesAsync(ct);
                List<Tuple<bool, string>> searchResult = new List<Tuple<bool, string>>();
                Logger.Info("Step2: GetServerNamesAsync");
                foreach (var item in serverNames)
                {
                    Logger.Info(" Found Srv: " + item);
                }

                // 3rd Step: modify the searchresult
                Logger.Info("Step3: ModifyServerNames");
                foreach (var serverName in serverNames)
                {
                    Logger.Info(" ServerName: " + serverName);
                    // Addresses of the local machine are dropped entirely and never become rows.
                    if (CmManager.IsLocalIpAddress(serverName))
                    {
                        Logger.Info(" ServerName: " + serverName + " ignored. Reason: IsLocalHost ");
                        continue; // do not add to the list
                    }
                    bool modifiedNameWasFound = false;

                    // do not use the real name, a user can use a better or simpler name
                    // here we have the situation, if user name equal the beginning of the search result 
                    foreach (var searchServer in ServerSearchListNamesFromRegistry)
                    {
                         // Case-insensitive prefix match: a found server "SRV01.example.local"
                         // with stored name "srv01" is recorded as "srv01", so it lines up with
                         // the stored row in step 5; the first matching stored name wins.
                         if (serverName.ToUpperInvariant().StartsWith(searchServer.ToUpperInvariant()))
                        {
                            Logger.Info(" ServerName: " + serverName+ " will be added as " + searchServer);
                            searchResult.Add(new Tuple<bool, string>(true, searchServer));
                            modifiedNameWasFound = true;
                            break;
                        }
                    }

                    if (!modifiedNameWasFound)
                    {
                        Logger.Info(" ServerName: " + serverName + " will be added as " + serverName);
                        searchResult.Add(new Tuple<bool,string>(true, serverName));
                    }
                }

                // 4th Step: mark ServerAliasInfos
                Logger.Info("Step4: MarkAsAlias");
                foreach (var searchServer in serverSearchListNamesFromRegistry)
                {
                    // not found servers in the searchresult
                    bool aliasWasFound = false;
                    // Only stored names with no exact (case-insensitive) match among the results
                    // are tried as aliases.
                    if (!searchResult.Any((serverResultItem) => (serverResultItem.Item2.ToUpperInvariant() == searchServer.ToUpperInvariant())))
                    {
                        aliasWasFound = false;
                        string serverName = searchServer;
                        // try to find (resolve) an alias for the brocken name
                        try
                        {
                            // Resolves the stored name through DNS; any lookup failure is
                            // swallowed and leaves aliasWasFound false.
                            IPHostEntry ipHostEntry = Dns.GetHostEntry(searchServer);
                            aliasWasFound = searchResult.Any((serverResultItem) => (serverResultItem.Item2.ToUpperInvariant() == ipHostEntry.HostName.ToUpperInvariant()));
                            if (aliasWasFound)
                            {
                                // The row name becomes the stored name followed by the formatted
                                // alias text, for example "myalias" plus the text naming the
                                // resolved host.
                                serverName = searchServer + " " + string.Format(Resources.LicenseDialog_AliasFor, ipHostEntry.HostName);
                            }
                        }
                        catch (Exception)
                        {
                        }

                        // Non-alias names are added with false; step 5 skips false items, so they
                        // only appear in the log.
                        searchResult.Add(new Tuple<bool, string>(aliasWasFound, serverName));
                        if (aliasWasFound)
                        {
                            Logger.Info(" ServerName: " + serverName + " will be added as Alias");
                        }
                        else
                        {
                            Logger.Info(" ServerName: " + serverName + " will NOT be added as Alias");
                        }
                    }
                }
                
                // 5th Step: Final Collection of Names
                // go thru the search result
                foreach (var resultItem in searchResult)
                {

                    if (resultItem.Item1)
                    {
                        // Exact, case-sensitive match against the rows; step 3 copies the stored
                        // string itself, so a prefix-matched server finds its stored row here.
                        var entryFromRegistry = serverSearchListEntries.FirstOrDefault((e)=>(e.Name == resultItem.Item2));

                        if (entryFromRegistry == null)
                        {
                            // A found server with no stored row gets a new row with the opposite
                            // flag pair to stored rows, so it is not written back by
                            // StoreServerSearchListInfosIntoRegistry.
                            serverSearchListEntries.Add(new ServerSearchListInfo(ScaleDPI, resultItem.Item2, true, false));
                        }
                        else
                        {
                            // Add the Real Server Attribute
                            int pos = serverSearchListEntries.IndexOf(entryFromRegistry);
                            // A stored row that was also found on the network is kept and only
                            // marked as existing.
                            serverSearchListEntries[pos].RealServerExists = true;
                        }
                    }
                }
                Logger.Info("Step5: LogFinal Results");
                foreach(var v in serverSearchListEntries)
                {
                    Logger.Info(" GridEntry: " + v.Name);
                }

            }
            catch (Exception)
            {

            }

            // On any exception in steps 2 to 5 the rows built so far, at least the stored names,
            // are returned instead of an error.
            return serverSearchListEntries;
        }

        private List<string> FindServerFromRegistryNew()
        {
            return CmManager.GetServerSearchList().ToList();
        }

        /// <summary>
        /// Creates a SortableBindingList with the ServerSearchListInfo items,
        /// from registry entries and the current net items
        /// </summary>
        public void UpdateServerSearchList()
        {
            // Synchronous path: it fills ServerSearchListEntries directly and does not skip local
            // addresses or log.
            RefreshServerSearchlist();
        }

        private void RefreshServerSearchlist()
        {
            // Reloads the stored names and sets BroadcastIsSet from them before the grid list is
            // rebuilt.
            FindServerFromRegistry();
            ServerSearchListEntries.Clear();
            foreach (var name in ServerSearchListNamesFromRegistry)
            {
                ServerSearchListEntries.Add(new ServerSearchListInfo(ScaleDPI, name, false, true));
            }

            try // 1. get real server
            {
                // 2. search for servers and produce a list which can then be amended by
                // stored entries,string aliases and give servers a more search entry
                string[] serverNames = cmMgr.GetServerNames();
                var searchResult = serverNames.ToList();
                List<Tuple<bool, string>> modifiedSearchResult = new List<Tuple<bool, string>>();

                // 3. modify the searchresult
                foreach (var serverName in searchResult)
                {
                    bool modifiedNameWasFound = false;

                    // do not use the real name, a user can use a better or simpler name
                    // here we have the situation, if user name equal the beginning of the search result 
                    foreach (var searchServer in ServerSearchListNamesFromRegistry)
                    {
                        // Same prefix rule as the async path: a found name starting with a stored
                        // name, ignoring case, is replaced by the stored name.
                        if (serverName.ToUpperInvariant().StartsWith(searchServer.ToUpperInvariant()))
                        {
                            modifiedSearchResult.Add(new Tuple<bool, string>(true, searchServer));
                            modifiedNameWasFound = true;
                            break;
                        }
                    }

                    if (!modifiedNameWasFound)
                    {
                        modifiedSearchResult.Add(new Tuple<bool,string>(true, serverName));
                    }
                }

                // 4. exchange correct ServerAliasInfos
                foreach (var searchServer in ServerSearchListNamesFromRegistry)
                {
                    // not found servers in the searchresult
                    if (!modifiedSearchResult.Any((serverResultItem) => (serverResultItem.Item2.ToUpperInvariant() == searchServer.ToUpperInvariant())))
                    {
                        bool aliasIsSuccessfull = false;
                        string serverName = searchServer;
                        // try to find (resolve) an alias for the brocken name
                        try
                        {
                            // A failed DNS lookup falls through to the catch and adds the stored
                            // name with false, which step 5 ignores.
                            var hostEntry = Dns.GetHostEntry(searchServer);
                            aliasIsSuccessfull = modifiedSearchResult.Any((serverResultItem) => (serverResultItem.Item2.ToUpperInvariant() == hostEntry.HostName.ToUpperInvariant()));
                            if (aliasIsSuccessfull)
                            {
                                serverName = searchServer + " " + string.Format(Resources.LicenseDialog_AliasFor, hostEntry.HostName);
                            }
                        }
                        catch (Exception)
                        {
                        }

                        modifiedSearchResult.Add(new Tuple<bool, string>(aliasIsSuccessfull, serverName));
                    }
                }
                
                // 5. Final Collection of Names
                // go thru the search result
                foreach (var item in modifiedSearchResult)
                {

                    if (item.Item1)
                    {
                        // Rows are matched by exact name; a match only marks the stored row as
                        // existing, otherwise a new found-only row is appended.
                        var entryFromRegistry = ServerSearchListEntries.FirstOrDefault((e)=>(e.Name == item.Item2));

                        if (entryFromRegistry == null)
                        {
                            ServerSearchListEntries.Add(new ServerSearchListInfo(ScaleDPI, item.Item2, true, false));
                        }
                        else
                        {
                            // Add the Real Server Attribute
                            int pos = ServerSearchListEntries.IndexOf(entryFromRegistry);
                            ServerSearchListEntries[pos].RealServerExists = true;
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private void FindServerFromRegistry()
        {
            // Clear empties the previous list object before a new list from CmManager replaces it.
            ServerSearchListNamesFromRegistry.Clear();
            ServerSearchListNamesFromRegistry = CmManager.GetServerSearchList().ToList();
            var entry = ServerSearchListNamesFromRegistry.FirstOrDefault((e) => (e == BROADCAST_ADRESS));
            BroadcastIsSet = entry != null;
            // The broadcast address is stripped here so it never turns into a grid row; its
            // presence is kept in BroadcastIsSet.
            ServerSearchListNamesFromRegistry.RemoveAll((e) => (e == BROADCAST_ADRESS));
        }

        /// <summary>
        /// Returns false with Exists or InvalidName instead of throwing; position must lie within 0
        /// to the row count, as required by BindingList.Insert.
        /// </summary>
        public bool InsertServerRegistryInfo(int position, string adress, out ServerSearchListInfo.Status status)
        {
            status = ServerSearchListInfo.Status.Ok;            
            adress = adress.Trim();
            ServerSearchListInfo newentry = new ServerSearchListInfo(ScaleDPI, adress, false, true);
            
            // if it is the broadcast entry, set the bool flag and exit
            if (newentry.IsBroadcastEntry)
            {
                // The broadcast address only sets the flag and is not inserted as a row, so it
                // still returns true with status Ok.
                SetBroadcastEntry(true);
                return true;
            }
            // find out if already exists
            if (ServerSearchListEntries.SingleOrDefault((s) => (s.Name == adress)) != null)
            {
                status = ServerSearchListInfo.Status.Exists;
                return false;
            }

            // find out if the adress contains with any white space
            // Trimming first lets leading and trailing blanks pass, while blanks inside the name
            // reject it.
            if (adress.Any((x => Char.IsWhiteSpace(x))))
            {
                status = ServerSearchListInfo.Status.InvalidName;
                return false;
            }
            
            ServerSearchListEntries.Insert(position, newentry);
            return true;
        }


        public void SetBroadcastEntry(bool set)
        {
            BroadcastIsSet = set;
            if (!set)
            {
                // Only affects the stored-name list; ServerSearchListEntries never holds the
                // broadcast address, so the grid is unchanged.
                ServerSearchListNamesFromRegistry.RemoveAll((e) => (e == BROADCAST_ADRESS));
            }
        }

        public bool EditServerRegistryInfo(int position, string adress, out ServerSearchListInfo.Status status)
        {   
            status = ServerSearchListInfo.Status.Ok;
            // An out-of-range position throws from the indexer before the null check is reached.
            var entry = ServerSearchListEntries[position];
            if (entry == null)
            {
                status = ServerSearchListInfo.Status.Unknown;
                return false;
            }

            // find out if the adress contains with any white space
            adress = adress.Trim();
            // Blanks inside the trimmed name reject it, while leading and trailing blanks are
            // dropped.
            if (adress.Any((x => Char.IsWhiteSpace(x))))
            {
                status = ServerSearchListInfo.Status.InvalidName;
                return false;
            }

            // Only the row's own current name is compared, so Exists here means the new name
            // equals the old one.
            if (entry.Name == adress)
            {
                status = ServerSearchListInfo.Status.Exists;
                return false;
            }

            // The row object is changed in place, so any flags it carries, such as RegistryEntry,
            // stay as they were.
            ServerSearchListEntries[position].Name = adress;
            return true;
        }

        public ServerSearchListInfo GetEntryServerRegistryInfo(int position)
        {
            return ServerSearchListEntries[position];
        }

        public bool HasBroadcastEntry()
        {
            return BroadcastIsSet;
        }

        public void RemoveEntryServerRegistryInfo(int position)
        {
            ServerSearchListEntries.RemoveAt(position);
        }

        /// <summary>
        /// call from controller after model changed with ok
        /// </summary>        
        public void StoreServerSearchListInfosIntoRegistry()
        {
            // Entries are written one at a time, each with its own tool run, so one failing entry
            // does not stop the others.
            string cmu32Path = LicenseAdminDialog.GetCmu32Path();

            foreach (var item in ServerSearchListEntries)
            {
                // Only rows with the registry flag are written; found-only rows from the search
                // are left out.
                if (item.RegistryEntry)
                {
                    SearchListItem syncEntry = new SearchListItem() { SearchUrl = item.Name };
                    // Double quotes are removed from the name so it stays one quoted argument, for
                    // example a"b becomes --add-server "ab".
                    string options = "--add-server \"" + (syncEntry.SearchUrl ?? string.Empty).Replace("\"", string.Empty) + "\"";
                    string stdOut, stdError;
                    int returncode = LicenseAdminDialog.LaunchCommandLineApp(cmu32Path, options, true, false, out stdOut, out stdError);
                    // A nonzero exit code is only logged, with output when there is any, otherwise
                    // with the full command line; the loop continues.
                    if (returncode != 0)
                    {   
                        if (!String.IsNullOrEmpty(stdOut))
                        {
                            Logger.Info(stdOut );
                        }
                        if (!String.IsNullOrEmpty(stdError))
                        {
                            Logger.Info(stdError);
                        }
                        if (String.IsNullOrEmpty(stdOut)&&
                            String.IsNullOrEmpty(stdError))
                        {
                            Logger.Info("Error StoreServerSearchListInfosIntoRegistry: "+cmu32Path + " " + options);
                        }
                    }
                }
            }

            // The broadcast address is written after all named entries, and only when the flag is
            // set.
            if (this.BroadcastIsSet)
            {
                // handle broadcast entry
                const string option = @"--add-server ""255.255.255.255""";
                string stdOut;
                string stdError;
                int returncode = LicenseAdminDialog.LaunchCommandLineApp(cmu32Path, option, true, false, out stdOut, out stdError);
                if (returncode != 0)
                {
                    if (!String.IsNullOrEmpty(stdOut))
                    {
                        Logger.Info(stdOut);
                    }
                    if (!String.IsNullOrEmpty(stdError))
                    {
                        Logger.Info(stdError);
                    }
                    if (String.IsNullOrEmpty(stdOut) &&
                        String.IsNullOrEmpty(stdError))
                    {
                        Logger.Info("Error StoreServerSearchListInfosIntoRegistry: " + cmu32Path + " " + option);
                    }
                }
            }
        }

        public string GetToolTipForRowServerRegistryInfo(int position)
        {
            return ServerSearchListEntries[position].ToolTipForRow;
        }

        public bool IsContainerFromRowLocked(int position)
        {
            // Position indexes ContainerInfos, which FillContainerInfo rebuilds, so positions are
            // valid only for the current fill.
            return ContainerInfos[position].IsLocked();
        }
    }
}
