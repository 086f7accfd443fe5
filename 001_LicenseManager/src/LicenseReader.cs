/*
 * Gathers CodeMeter product licenses from the boxes reachable through a list of servers and stores
 * them in concurrent dictionaries. ReadLicenses first lists the boxes of every server, then reads
 * them one at a time. Once one reading of a box serial returns true, that serial is not read
 * again. For each box, AddOrUpdateLicensesFromOneBox skips boxes whose ActId is excluded and
 * collects licenses for one or two firm codes. It then drops non-suite items covered by a suite
 * item, sets aside entries without column text as broken, and applies the module filter. A
 * non-empty list of licenses to update narrows both the boxes and the entries that are read.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using CodeMeter;

namespace LicenseManager
{
    internal class LicenseReader
    {
        /// <summary>
        /// Keyed by ProductLicense.GetHashCode(), so a license read again on a later pass or
        /// through another server replaces the earlier entry whenever the hashes match.
        /// </summary>
        private readonly ConcurrentDictionary<int, ProductLicense> _prodLicenseDict;
        /// <summary>
        /// Broken entries are keyed by ProductLicenseId, so a repeated id overwrites the earlier
        /// entry.
        /// </summary>
        private readonly ConcurrentDictionary<string, ProductLicense> _brokenprodLicenseDict;
        private readonly CmManager _cmMgr;
        /// <summary>
        /// Server names passed one by one to CmManager.GetBoxes; the initial null entry is passed
        /// through like any other name.
        /// </summary>
        public List<string> ServerList { get; set; }
        /// <summary>
        /// Supplies the ActId rule for box selection, the product code for module matching and the
        /// name used by every Logger.
        /// </summary>
        public ProductFilter BaseProductFilter { get; }
        /// <summary>
        /// Zero disables module filtering; any other value keeps only licenses that contain that
        /// module.
        /// </summary>
        public uint ModuleCodeFilter { get; }
        public List<string> Messages { get; }
        /// <summary>
        /// Accumulates across ReadLicenses calls and is never cleared here.
        /// </summary>
        public HashSet<CmBoxInfo> BoxSet { get; }
        /// <summary>
        /// When non-empty, it restricts reading to matching boxes and entries; an empty list means
        /// everything is read.
        /// </summary>
        public List<License> LicensesToUpdate { get; }

        public int GetBrokenLicensesCount()
        {
            return _brokenprodLicenseDict != null ? _brokenprodLicenseDict.Count : 0;
        }

        public Control Owner { get; }

        public LicenseReader(List<License> licensesToUpdate, CmManager cmMgr, ProductFilter baseProductFilter, uint moduleCodeFilter, Control owner)
        {
            _cmMgr = cmMgr;
            Owner = owner;
            BaseProductFilter = baseProductFilter;
            ModuleCodeFilter = moduleCodeFilter;
            // The list starts with a null entry. The servers of the licenses to update are
            // de-duplicated through the HashSet below and appended after it.
            ServerList = new List<string> { null };
            Messages = new List<string>();
            _prodLicenseDict = new ConcurrentDictionary<int, ProductLicense>();
            _brokenprodLicenseDict = new ConcurrentDictionary<string, ProductLicense>();
            BoxSet = new HashSet<CmBoxInfo>();
            LicensesToUpdate = licensesToUpdate;

            HashSet<string> serversToUpdate = new HashSet<string>();
            foreach (License lic in LicensesToUpdate)
            {
                serversToUpdate.Add(lic.Server);
            }
            ServerList.AddRange(serversToUpdate.ToList());
        }

        public int LicenseCount { get { return _prodLicenseDict.Count; } }

        /// <summary>
        /// Each call copies the dictionary's current values into a new list, in dictionary order
        /// rather than read order.
        /// </summary>
        public List<ProductLicense> Licenses { get { return _prodLicenseDict.Values.ToList(); } }
        public List<ProductLicense> BrokenLicenses { get { return _brokenprodLicenseDict.Values.ToList(); } }

        /// <summary>
        /// Because BoxSet only grows, this is true only while no pass so far has found a box.
        /// </summary>
        public bool NoBoxesFound { get { return BoxSet.Count == 0; } }

        public void ReadLicenses()
        {
            var logger = new Logger(BaseProductFilter.ProductIntName);
            logger.Info("ReadLicenses...");
            System.Diagnostics.Stopwatch totalStopwatch = System.Diagnostics.Stopwatch.StartNew();
            // Boxes from all servers are gathered first, each paired with the server it came from,
            // before any license is read.
            var boxList = new List<BoxItem>();
            foreach (string server in ServerList)
            {
                try
                {
                    // A failing server only adds its exception message, and the remaining servers
                    // are still queried.
                    List<CmBoxInfo> boxes = _cmMgr.GetBoxes(server).ToList();
                    BoxSet.UnionWith(boxes);
                    foreach (CmBoxInfo curBox in boxes)
                    {
                        boxList.Add(new BoxItem(server, curBox));
                    }
                }
                catch (Exception e)
                {
                    AddMessage(e.Message);
                }
            }
            /*
             * We care only for the first parallel task that gets licences from the server.
             * Every other parallel task will wait some time and after that time has passed he will give up and report 'no licenses' found.
             * If the Task time exceeds the waiting time we have a problem to read boxes twice!
             * THEREFORE WE DISABLE PARALLEL TASKS!
             */
            List<uint> readBoxSerialnumbers = new List<uint>();
            int boxCounter = 0;
            // Boxes are read in list order. A serial is recorded only when reading it returned
            // true. Example: box 123 seen through both null and "srv" yields two licenses on its
            // first entry, so its second entry is skipped; had the first reading found nothing,
            // the second would be tried. Exceptions other than ArgumentException escape this loop
            // to the caller.
            foreach (BoxItem curBox in boxList)
            {
                /*
                 * Same problem as with the Task: if we start with simple licenses before the suite licenses,
                 * then the suite licenses manages to arrive to close the hasp container before the
                 * last simple licenses arrives. 
                 */
                if (!readBoxSerialnumbers.Contains(curBox.BoxInfo.SerialNumber) && AddOrUpdateLicensesFromOneBox(curBox))
                {
                    boxCounter = boxCounter + 1;
                    readBoxSerialnumbers.Add(curBox.BoxInfo.SerialNumber);
                }
            }
            System.Diagnostics.Trace.WriteLine(string.Format("ReadLicenses Internal sequentiell {0}ms", totalStopwatch.ElapsedMilliseconds));
            logger.Info(string.Format("ReadLicenses... SUCCEEDED in {0}ms", totalStopwatch.ElapsedMilliseconds));
        }

        public void AddMessage(string msg)
        {
            Messages.Add(msg);
        }

        /// <summary>
        /// Tells whether a box is read for a firm code. Example: with one license to update on box
        /// 123 under FIRM_CODE, this is true only for box 123 with FIRM_CODE, so the FIRM_CODE_2015
        /// read of that box and all other boxes are skipped.
        /// </summary>
        private bool UseBox(BoxItem curBox, uint firmCode)
        {
            System.Diagnostics.Stopwatch entrystopwatch = System.Diagnostics.Stopwatch.StartNew();
            var result = true;
            // With no licenses to update, every box is used.
            if (LicensesToUpdate.Any())
            {
                result = false;
                foreach (License licenseToUpdate in LicensesToUpdate)
                {
                    if (licenseToUpdate.BoxMask == curBox.BoxInfo.BoxMask && licenseToUpdate.BoxSerial == curBox.BoxInfo.SerialNumber && licenseToUpdate.FirmCode == firmCode)
                    {
                        result = true;
                        break;
                    }
                }
            }
            System.Diagnostics.Trace.WriteLine(string.Format(" **- UseBox {0} {1} result {2} in {3}ms", curBox.BoxInfo.SerialNumber, firmCode, result, entrystopwatch.ElapsedMilliseconds));
            return result;
        }

        /// <summary>
        /// Collects the licenses from a given box of the server the box belongs to.
        /// On an argument error a message is added and an empty list is returned.
        /// </summary>
        private List<ProductLicense> CollectAllLicenses(BoxItem curBox, string boxActId)
        {
            System.Diagnostics.Stopwatch entrystopwatch = System.Diagnostics.Stopwatch.StartNew();
            var result = new List<ProductLicense>();
            var logger = new Logger(BaseProductFilter.ProductIntName);
            // Used only in log lines; a null ActId is labelled as a USB container.
            var boxKey = string.Format("{0}-{1}@{2}", curBox.BoxInfo.BoxMask, curBox.BoxInfo.SerialNumber, boxActId != null ? boxActId : "CodeMeter(USB)");
            logger.Info("      CollectAllLicenses " + boxKey + "...");

            CmBoxInfo boxInfo = curBox.BoxInfo;
            // Local addresses are rewritten to localhost before the box-entry calls; other names
            // pass through GetNotNullServerName.
            string server = License.GetNotNullServerName(curBox.Server);
            if (CmManager.IsLocalIpAddress(curBox.Server))
            {
                server = "localhost";
            }
            // Shared by every CollectLicenses call for this box. GetBaseProductLicense receives
            // it, and module entries later look up their base license in it.
            var baseLicenses = new Dictionary<string, License>();
            try
            {
                // With no ActId filter, both firm codes are read, FIRM_CODE_2015 first, each for
                // the base product and then for the suite. With a filter, only FIRM_CODE entries
                // for the base product are read. Every pass appends to the same result list.
                if (string.IsNullOrEmpty(BaseProductFilter.ActId))
                {
                    if (UseBox(curBox, Definitions.FIRM_CODE_2015))
                    {
                        CmBoxEntry2[] boxEntries2015 = _cmMgr.GetAllBoxEntriesByFirmCode(boxInfo, server, Definitions.FIRM_CODE_2015);
                        logger.Info(string.Format("         GetAllBoxEntriesByFirmCode FC{0}: {1} entries", Definitions.FIRM_CODE_2015, 0), boxEntries2015.Length);
                        var boxEntriesByProductBase2015 = _cmMgr.FilterCMBoxEntriesByProduct(boxEntries2015, boxInfo, BaseProductFilter);
                        CollectLicenses(ref result, boxActId, Definitions.FIRM_CODE_2015, false, boxEntriesByProductBase2015, boxInfo, server, BaseProductFilter, baseLicenses, BaseProductFilter);
                        logger.Info(string.Format("         CollectLicenses FC{0}: {1} Entries", Definitions.FIRM_CODE_2015, 0), result.Count);
                        // The suite pass reuses the entries already fetched for this firm code and
                        // filters them by the suite product instead of the base filter.
                        var boxEntriesByProductSuite2015 = _cmMgr.FilterCMBoxEntriesByProduct(boxEntries2015, boxInfo, StaticProductInformation.Suite);
                        CollectLicenses(ref result, boxActId, Definitions.FIRM_CODE_2015, true, boxEntriesByProductSuite2015, boxInfo, server, BaseProductFilter, baseLicenses, StaticProductInformation.Suite);
                        logger.Info(string.Format("         CollectLicenses FC{0}: {1} Entries", Definitions.FIRM_CODE_2015, 0), result.Count);
                    }
                    if (UseBox(curBox, Definitions.FIRM_CODE))
                    {
                        var boxEntries2016 = _cmMgr.GetAllBoxEntriesByFirmCode(boxInfo, server, Definitions.FIRM_CODE);
                        var boxEntriesByProductBase2016 = _cmMgr.FilterCMBoxEntriesByProduct(boxEntries2016, boxInfo, BaseProductFilter);
                        CollectLicenses(ref result, boxActId, Definitions.FIRM_CODE, false, boxEntriesByProductBase2016, boxInfo, server, BaseProductFilter, baseLicenses, BaseProductFilter);
                        logger.Info(string.Format("         CollectLicenses FC{0}: {1} Entries", Definitions.FIRM_CODE, 0), result.Count);
                        var boxEntriesByProductSuite2016 = _cmMgr.FilterCMBoxEntriesByProduct(boxEntries2016, boxInfo, StaticProductInformation.Suite);
                        CollectLicenses(ref result, boxActId, Definitions.FIRM_CODE, true, boxEntriesByProductSuite2016, boxInfo, server, BaseProductFilter, baseLicenses, StaticProductInformation.Suite);
                        logger.Info(string.Format("         CollectLicenses FC{0}: {1} Entries", Definitions.FIRM_CODE, 0), result.Count);
                    }
                }
                else
                {
                    var boxEntries = _cmMgr.GetAllBoxEntriesByFirmCode(boxInfo, server, Definitions.FIRM_CODE);
                    var boxEntriesByProduct = _cmMgr.FilterCMBoxEntriesByProduct(boxEntries, boxInfo, BaseProductFilter);
                    CollectLicenses(ref result, boxActId, Definitions.FIRM_CODE, false, boxEntriesByProduct, boxInfo, server, BaseProductFilter, baseLicenses, BaseProductFilter);
                    logger.Info(string.Format("          CollectLicenses FC{0}: {1} Entries", Definitions.FIRM_CODE, 0), result.Count);
                }
                logger.Info(string.Format("      CollectAllLicenses {0}... SUCCEEDED in {1}ms", boxKey, entrystopwatch.ElapsedMilliseconds));
                return result;
            }
            catch (ArgumentException e)
            {
                Messages.Add(string.Format("Error while trying to read licenses from server '{0}' Box {1}: {2}", server, boxInfo.SerialNumber, e.Message));
                // trying to delete broken info
                result.Clear();
            }
            logger.Info(string.Format("      CollectAllLicenses {0}... SUCCEEDED in {1}ms", boxKey, entrystopwatch.ElapsedMilliseconds));
            return result;
        }

        /// <summary>
        /// Turns box entries into ProductLicense objects appended to resultList. With licenses to
        /// update, entries are first narrowed to those whose FeatureMap matches one of them under
        /// this firmCode. Each entry then takes one of three paths. Structure version 1.0 builds a
        /// license with its own modules. A base item resolves its license through
        /// GetBaseProductLicense. A module item attaches to the most recently added ProductLicense
        /// when its base is known.
        /// </summary>
        private void CollectLicenses(ref List<ProductLicense> resultList, string actId, uint firmCode, bool suite, CmBoxEntry2[] boxEntries, CmBoxInfo boxInfo, string serverName, ProductFilter baseProductFilter, Dictionary<string, License> baseLicenses, ProductFilter workingProductFilter)
        {
            Stopwatch entrystopwatch = System.Diagnostics.Stopwatch.StartNew();
            var logger = new Logger(BaseProductFilter.ProductIntName);
            var listOfmatchingLicenses = new List<CmBoxEntry2>(); ;
            if (LicensesToUpdate.Count > 0)
            {
                foreach (CmBoxEntry2 ce in boxEntries)
                {
                    foreach (License procEntry in LicensesToUpdate) {
                        if (procEntry.FeatureMap == ce.FeatureMap &&
                            procEntry.FirmCode == firmCode)
                        {
                            listOfmatchingLicenses.Add(ce);
                            break;
                        }
                    }
                }
                // From here on only the matching entries are processed, and the trace count shows
                // the narrowed length.
                boxEntries = listOfmatchingLicenses.ToArray();
            }
            foreach (CmBoxEntry2 be in boxEntries)
            {
                var product = new CmProduct(be, boxInfo, _cmMgr);
                // In suite mode, the first entry whose structure version is not 1.0 ends the whole
                // call, so later entries in the array are not processed.
                if (suite)
                {
                    if (product.LicenseStructureVersion != "1.0")
                    {
                        return;
                    }
                }
                
                // Version 1.0 entries carry their modules inside the product. Only modules whose
                // item id belongs to the base filter's product code are attached to the license
                // just added.
                if (product.LicenseStructureVersion == "1.0")
                {
                    /* There is no way to get the FirmUpdateCounter without calling the API-function
                     * GetAllBoxEntriesByFirmCode and not GetBoxEntries! (verified: it is always 0)
                     * So use the information that comes from GetAllBoxEntriesByFirmCode */
                    var prodLic = new License(product, serverName, boxInfo.SerialNumber, boxInfo.BoxMask, be.FirmUpdateCounter, actId);
                    resultList.Add(new ProductLicense(prodLic, actId));
                    foreach (DRAVOLIAEntryModule module in product.Modules)
                    {
                        if (StaticProductInformation.ModuleItemCodeBelongsToProductItemCode(baseProductFilter.ProductCode, module.ProductItemId))
                        {
                            resultList.Last().AddModule(new License(prodLic, module));
                        }
                    }
                    continue;
                }
                if (product.IsBaseItemTyp)
                {
                    string errMsg = "";
                    // On failure this returns null and fills errMsg, which is kept as a message
                    // while the entry is skipped. The module lookup below indexes baseLicenses by
                    // this product's key, so it relies on that key being present once a license is
                    // returned.
                    License baseLicense = _cmMgr.GetBaseProductLicense(product, serverName, boxInfo, be.FirmUpdateCounter, baseLicenses, workingProductFilter, ref errMsg, actId);
                    if (baseLicense == null)
                    {
                        Messages.Add(errMsg);
                    }
                    if (baseLicense != null)
                    {
                        /* There is no way to get the FirmUpdateCounter without calling the API-function
                         * GetAllBoxEntriesByFirmCode and not CmGetBoxEntries! (verified: it is always 0)
                         * So use the information that comes from GetAllBoxEntriesByFirmCode */
                        var prodLic = new ProductLicense(baseLicense, actId);
                        resultList.Add(prodLic);
                        foreach (DRAVOLIAEntryModule pmod in product.Modules)
                        {
                            if (StaticProductInformation.ModuleItemCodeBelongsToProductItemCode(workingProductFilter.ProductCode, pmod.ProductItemId))
                            {
                                // The key is the two numbers' decimal strings joined with no
                                // separator. Example: FeatureMap 12 and ProductCode 340000 give
                                // "12340000".
                                string keyName = product.FeatureMap.ToString() + product.ProductCode.ToString();
                                resultList.Last().AddModule(new License(baseLicenses[keyName], pmod));
                            }
                        }
                    }
                   continue;
                }
                if (product.IsModuleItemTyp)
                {
                    // Integer division truncates to the base product code. Example: 1234567 /
                    // 10000 * 10000 = 1230000, so with FeatureMap 12 the key is "121230000".
                    uint baseProductCode = product.ProductCode / 10000 * 10000;
                    var keyName = product.FeatureMap.ToString() + baseProductCode.ToString();
                    // The module is attached only if that base license exists, has a null
                    // LicenseStructureVersion and passes the match without file binding. It goes
                    // onto the last ProductLicense in resultList, so it relies on module entries
                    // following their base item.
                    if (baseLicenses.ContainsKey(keyName) &&
                        baseLicenses[keyName].LicenseStructureVersion == null &&
                        BaseProductFilter.MatchesWithoutFileBinding(baseLicenses[keyName]))
                    {
                        resultList.Last().AddModule(new License(baseLicenses[keyName], product));
                    }
                }
            }
            Trace.WriteLine(string.Format("**CollectLicenses {0} {1} {2} {3} {4} boxEntries count ={5} {6}ms", 
                                            boxInfo.SerialNumber, actId, firmCode, suite, serverName,boxEntries.Length, entrystopwatch.ElapsedMilliseconds));
        }

        /// <summary>
        /// Suite items, those with a non-zero SuiteLiNoAsUInt and a structure version, are kept and
        /// listed first. Every other item is kept unless its SuiteLiNoAsUInt equals some suite
        /// item's FeatureMap. Example: with a suite FeatureMap of 7, a non-suite item with
        /// SuiteLiNoAsUInt 7 is dropped and one with 5 is kept. The caller's list is replaced
        /// through ref.
        /// </summary>
        private void RemoveObsoleteSuiteproductItems(ref List<ProductLicense> resultList)
        {
            if (resultList.Count == 0)
            {
                return;
            }
            List<ProductLicense> suiteSerial = new List<ProductLicense>();
            List<ProductLicense> nonSuiteSerial = new List<ProductLicense>();
            List<ProductLicense> collectorList = new List<ProductLicense>();
            foreach (ProductLicense resultItem in resultList)
            {
                if (resultItem.Product.SuiteLiNoAsUInt != 0 && !string.IsNullOrEmpty(resultItem.Product.LicenseStructureVersion))
                {
                    suiteSerial.Add(resultItem);
                    collectorList.Add(resultItem);
                    continue;
                }
                nonSuiteSerial.Add(resultItem);
            }
            foreach (ProductLicense nonSuiteResultItem in nonSuiteSerial)
            {
                bool suiteMatchFound = true;
                foreach (ProductLicense suiteResultItem in suiteSerial)
                {
                    if (nonSuiteResultItem.Product.SuiteLiNoAsUInt == suiteResultItem.Product.FeatureMap)
                    {
                        suiteMatchFound = false;
                        break;
                    }
                }
                if (suiteMatchFound)
                {
                    collectorList.Add(nonSuiteResultItem);
                }
            }
            resultList = collectorList;
        }
      
        /// <summary>
        /// Items with null or empty ProductColumnText move to brokenResults, which is cleared
        /// first, and the rest replace resultList. An empty input returns at once and leaves
        /// brokenResults as it was.
        /// </summary>
        private void RemoveBrokenEntries(ref List<ProductLicense> resultList, ref List<ProductLicense> brokenResults)
        {
            if (resultList.Count == 0)
            {
                return;
            }
            List<ProductLicense> collectorList = new List<ProductLicense>();
            brokenResults.Clear();
            foreach (ProductLicense resultItem in resultList)
            {
                if (!string.IsNullOrEmpty(resultItem.Product.ProductColumnText))
                {
                    collectorList.Add(resultItem);
                    continue;
                }
                brokenResults.Add(resultItem);
            }
            resultList = collectorList;
        }

        /// <summary>
        /// Returns true when the box needs no further reading, either because its ActId is excluded
        /// (nothing is stored) or because at least one license survived filtering. A false result
        /// lets ReadLicenses try the same serial through another server.
        /// </summary>
        private bool AddOrUpdateLicensesFromOneBox(BoxItem curBox)
        {
            var logger2 = new Logger(BaseProductFilter.ProductIntName);
            System.Diagnostics.Stopwatch totalStopwatch = System.Diagnostics.Stopwatch.StartNew();
            var boxActId = CmManager.GetActId(curBox.BoxInfo);
            // Log label: the ActId if present, otherwise a cloud or USB name chosen by box mask.
            var boxLabel = boxActId != null ? boxActId : (curBox.BoxInfo.BoxMask == Definitions.CmBoxMaskCMCloud ? "CmCloud" : "CodeMeter(USB)");
            var boxKey = string.Format("{0}-{1}@{2}", curBox.BoxInfo.BoxMask, curBox.BoxInfo.SerialNumber, boxLabel);
            logger2.Info("   AddOrUpdateLicensesFromOneBox " + boxKey + "...");
            // && binds tighter than ||. The box is skipped when a filter ActId is set and the
            // box's ActId differs, or when no filter ActId is set and the box's ActId is special.
            if (!string.IsNullOrEmpty(BaseProductFilter.ActId) && boxActId != BaseProductFilter.ActId ||
                 string.IsNullOrEmpty(BaseProductFilter.ActId) && Definitions.IsSpecialActId(boxActId))
            {
                /*
                 * We have to special cases where we are not allowed to do anything but say that
                 * we have found something, otherwise a user might get false licenses.
                 * 
                 * -> When the actual proucts's ActId is null or empty then we must not return
                 * licences for the special containers that belongs to the special products: Test-Licenses, 
                 * demand licenses. 
                 * 
                 * By that the license manager will present "Sorry, no license" instead of making a direct use of
                 * that lincenes. This hidden features are only available for selling people.
                 * 
                 * -> When the actual product has a special ActId on its own, this means
                 * that the license manager belongs to software build in other applications.See
                 * ProductFilter.MatchesWithoutFileBinding()
                 * 
                 * By that the license manager will present "Sorry, no license" instead of making a false implementation.
                 */
               
                Trace.WriteLine(string.Format("***AddOrUpdateLicensesFromOneBox Box  {0} {1}: Nothing to do in {2}ms", curBox.BoxInfo.SerialNumber, boxLabel, totalStopwatch.ElapsedMilliseconds));
                logger2.Info("      Special ActID " + boxLabel + " detected, therefore there is nothing to do");
                logger2.Info(string.Format("   AddOrUpdateLicensesFromOneBox {0}... SUCCEEDED in {1}ms", boxKey, totalStopwatch.ElapsedMilliseconds));
                return true;
            }

            // The order matters: suite pruning sees the entries before broken ones are split off,
            // and the module filter runs last, so broken entries are recorded even without the
            // filtered module.
            List<ProductLicense> allLicObjects = CollectAllLicenses(curBox, boxActId);
            Trace.WriteLine(string.Format("***AddOrUpdateLicensesFromOneBox Box {0} {1} {2}ms", curBox.BoxInfo.SerialNumber, boxLabel, totalStopwatch.ElapsedMilliseconds));
            logger2.Info("      CollectAllLicenses: {0} entries", allLicObjects.Count);
           
            RemoveObsoleteSuiteproductItems(ref allLicObjects);
            logger2.Info("      RemoveObsoleteSuiteproductItems: {0} entries", allLicObjects.Count);

            var brokenLicenses = new List<ProductLicense>();
            RemoveBrokenEntries(ref allLicObjects, ref brokenLicenses);
            logger2.Info("      RemoveBrokenEntries: {0} entries", allLicObjects.Count);
            foreach (ProductLicense be in brokenLicenses)
            {
                // Broken entries are stored even when this method then returns false.
                _brokenprodLicenseDict[be.ProductLicenseId] = be;
            }
            if (ModuleCodeFilter > 0)
            {
                allLicObjects = allLicObjects.Where(lic => lic.ContainsModule(ModuleCodeFilter)).ToList();
            }
            foreach (ProductLicense prodLic in allLicObjects)
            {
                _prodLicenseDict[prodLic.GetHashCode()] = prodLic;
            }
            Trace.WriteLine(string.Format("AddOrUpdateLicensesFromOneBox {0} end {1}ms", boxKey, totalStopwatch.ElapsedMilliseconds));
            if (allLicObjects.Count > 0)
            {
                logger2.Info(string.Format("      Found {0} entries", allLicObjects.Count));
                logger2.Info(string.Format("   AddOrUpdateLicensesFromOneBox {0}... SUCCEEDED in {1}ms", boxKey, totalStopwatch.ElapsedMilliseconds));
                return true;
            }
            logger2.Info(string.Format("      Found {0} entries", allLicObjects.Count));
            logger2.Info(string.Format("   AddOrUpdateLicensesFromOneBox {0}... SUCCEEDED in {1}ms", boxKey, totalStopwatch.ElapsedMilliseconds));
            return false;
        }
       
        /// <summary>
        /// Reads without an owner control and with nothing to update. The first pass covers only
        /// the initial null server entry. The list is then replaced by the CmManager.GetServerNames
        /// result and read again into the same dictionaries. Serials may be read twice because the
        /// record of read serials lives only within each ReadLicenses call, and repeats replace
        /// earlier entries by hash.
        /// </summary>
        public static List<ProductLicense> ReadCodeMeterLicensesWithoutGui(CmManager cmMgr, ProductFilter baseProductFilter, uint moduleCodeFilter)
        {
            var licenseReader = new LicenseReader(new List<License>(),cmMgr, baseProductFilter, moduleCodeFilter, null);
            var logger2 = new Logger(baseProductFilter.ProductIntName);
            logger2.Info("ReadCodeMeterLicensesWithoutGui...");
            licenseReader.ReadLicenses();
            licenseReader.ServerList.Clear();
     
            // Exceptions from the server-name pass are swallowed, so the result then holds
            // whatever the first pass and any completed part of the second found.
            try
            {
                System.Diagnostics.Stopwatch getServerNamesstopwatch = System.Diagnostics.Stopwatch.StartNew();
                logger2.Info("   GetServerNames...");
                licenseReader.ServerList.AddRange(cmMgr.GetServerNames());
                logger2.Info(string.Format("   GetServerNames... SUCCEEDED in {0}ms", getServerNamesstopwatch.ElapsedMilliseconds));
                licenseReader.ReadLicenses();
            }
            catch
            {
                // ignored
            }
            logger2.Info("ReadCodeMeterLicensesWithoutGui... SUCCEEDED");
            return licenseReader.Licenses;
        }
    }
}
