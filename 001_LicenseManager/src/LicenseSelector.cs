/*
 * Chooses, reads and manages product licences held in CmManager containers, and runs the ticket
 * operations that activate, update, continue or return them. SelectLicenses is the main path. It
 * tries a silent result first, then automatic booking from an encrypted licence file in the
 * application data path, then rebuilds that file from a local container read, and only then opens
 * FrmLicenseDialog. GetResultWithoutGui and GetResultBasedOnLicenseBinding supply the silent and
 * automatic results, and ReadCodeMeterLicenses reads containers with or without a progress dialog.
 * The ticket methods fetch ticket data, take its first product, build a WibuWrapperParaObject for
 * EnterTicket, and some overloads then rewrite the licence file through UpdateLicensesData.
 */
using LicenseManager;
using LicenseManager.GUI;
using LicenseManager.GUIHelper;
using LicenseManager.Utils;
using SharedResources.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
namespace LicenseManager
{
    /// <summary>
    /// Static entry point for host applications. Every member is static, and the only mutable state
    /// it keeps between calls is ProductIntName.
    /// </summary>
    [Serializable()]
    public class LicenseSelector
    {
        /// <summary>
        /// IsRightVersion compares callers against this value by exact string match. A caller
        /// holding any other string, including one that differs only in case or whitespace, is
        /// reported as the wrong version.
        /// </summary>
        internal const string DLL_VERSION = "2016-01";

        /// <summary>
        /// Each SelectLicenses call sets this to the parsed internal product name before the
        /// product is validated, so an invalid product still overwrites it. It is shared by all
        /// callers and threads, and the last call wins.
        /// </summary>
        public static string ProductIntName { get; set; }


        /// <summary>
        /// Uses string equality, which is ordinal and case-sensitive. A null argument returns false
        /// because the constant is not null.
        /// </summary>
        public static bool IsRightVersion(string expectedDllVersion)
        {
            return (expectedDllVersion == DLL_VERSION);
        }

        /// <summary>
        /// Imports a credential text into a container through CmManager.ImportCredential and
        /// returns its success flag. newSerial is whatever that call produces. The regex loop below
        /// only writes sections of the credential to the log and does not change what gets
        /// imported.
        /// </summary>
        public static bool ImportCredential(string product, string credential, out string newSerial)
        {
            Logger logger = new Logger(product);
            logger.Info("ImportCredential...");
            CmManager cmMgr;
            // If CmManager cannot be created, the message is logged and the same exception is
            // rethrown with its stack intact, so the caller sees the original failure rather than
            // a false return.
            try
            {
                cmMgr = new CmManager();
            }
            catch (Exception e)
            {
                logger.Info("{0}", e.Message);
                throw;
            }
            // Each pair holds a section header (used as the log prefix) and a pattern whose group
            // 1 captures the text after that header. The capture is lazy and stops before the next
            // '[' or at the end of input. For example, "[Info]\nA=1\n[CredentialInfo]x" logs
            // "[Info]" followed by "\nA=1\n". A '[' inside a section's body ends its capture
            // early.
            List<SharedDuplicates.NamedPair> tmp = new List<SharedDuplicates.NamedPair>();
            tmp.Add(new SharedDuplicates.NamedPair() { Name = "[WIBU-SYSTEMS Control File]", Value = @"\[WIBU-SYSTEMS Control File\]([\s\S]*?)(?=\[|\Z)" });
            tmp.Add(new SharedDuplicates.NamedPair() { Name = "[Info]", Value = @"\[Info\]([\s\S]*?)(?=\[|\Z)" });
            tmp.Add(new SharedDuplicates.NamedPair() { Name = "[CredentialInfo]", Value = @"\[CredentialInfo\]([\s\S]*?)(?=\[|\Z)" });
            foreach (var item in tmp)
            {
                Match match = Regex.Match(credential, item.Value.ToString());
                // A section that is not present in the credential is skipped silently. Only the
                // first occurrence of each header is logged.
                if (match.Success)
                {
                    string caption = match.Groups[1].Value;
                    logger.Info(item.Name + caption);
                }
            }

            // The whole credential string is passed through unchanged. A false result is logged
            // and returned, and newSerial then holds whatever the failed call assigned.
            if (!cmMgr.ImportCredential(credential, out newSerial))
            {
                logger.Info("ImportCredential... failed");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks one container, given by server, firm code and serial number, through
        /// CmManager.ValidateContainer. The outcome is logged with the serial and returned as is.
        /// </summary>
        public static bool ValidateContainer(string product, string serverName, uint firmCode, string serialNumber)
        {
            Logger logger = new Logger(product);
            CmManager cmMgr;
            try
            {
                cmMgr = new CmManager();
            }
            catch (Exception e)
            {
                logger.Info("{0}", e.Message);
                throw;
            }

            if (cmMgr.ValidateContainer(serverName, firmCode, serialNumber))
            {
                logger.Info("ValidateContainer: " + serialNumber + " SUCCESS");
                return true;
            }
            else
            {
                logger.Info("ValidateContainer: " + serialNumber + " FAILED");
                return false;
            }
        }

        /// <summary>
        /// Get all cloud containers, that are connected. For all container it checks the status via 'GetBox'
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        public static CloudContainerInfo GetCloudContainerInfo(string product)
        {
            // Collects every local container that reports itself as a cloud container, filling in
            // its box status, and records two timings in milliseconds.
            CloudContainerInfo cloudContainerInfo = new CloudContainerInfo();

            new Logger(product);
            CmManager cmMgr;
            try
            {
                cmMgr = new CmManager();
            }
            catch (Exception)
            {
                throw;
            }
            // The stopwatch is never reset, so the second indicator is cumulative. If listing
            // takes 120 ms and the status checks take 300 ms, the first indicator is 120 and the
            // second is 420.
            Stopwatch stopWatch = Stopwatch.StartNew();

            // Non-cloud containers from this list are ignored, so an empty result means no cloud
            // containers were listed. It does not mean the call failed.
            CmContainer[] list = cmMgr.ListAllLocalCmContainers();
            cloudContainerInfo.PerformanceIndicatorListAllCloudContainer = stopWatch.ElapsedMilliseconds;
            foreach (CmContainer container in list)
            {
                if (container.IsCloudContainer)
                {
                    // The loop variable cannot be passed by ref, so it is copied into a local
                    // first. The list receives the local as it is after FillBoxStatus returns,
                    // including anything that call replaced.
                    CmContainer localContainerInfo = container;
                    cmMgr.FillBoxStatus(ref localContainerInfo);
                    cloudContainerInfo.CloudContainerList.Add(localContainerInfo);
                }
            }
            cloudContainerInfo.PerformanceIndicatorCheckCloudContainerStatus = stopWatch.ElapsedMilliseconds;
            return cloudContainerInfo;
        }


        /// <summary>
        /// Opens the licence dialog for the licence administration tool with module filter 0 and no
        /// preloaded licences. owner is used only for the version-info check, and the dialog itself
        /// is shown with a null owner.
        /// </summary>
        public static void OpenLicenseSelectionFromLicenseAdmin(Control owner, string product, string appDataPath, string language, string lmName, System.Threading.Tasks.Task<VersionInfo> versionInfo, Task<Blacklist> taskBlacklist)
        {
            // The version check runs before the dialog is built, so anything it shows appears
            // first.
            Misc.CheckVersionInfo(owner, versionInfo, lmName, language);
            ProductName prodName = new ProductName(product);
            ProductFilter baseProductFilter = Misc.GetBaseProductFilter(prodName, 0);
            var form = new FrmLicenseDialog(prodName, "4", appDataPath, language, baseProductFilter, true, false, null, true, taskBlacklist);
            form.ShowDialog(null);
        }

        /// <summary>
        /// Same as the shorter overload, but it applies the heading extension, special-rights flag
        /// and offline-mode flag to the form. These setters must run before ShowDialog, because
        /// ShowDialog blocks until the dialog closes.
        /// </summary>
        public static void OpenLicenseSelectionFromLicenseAdmin(Control owner, string product, string appDataPath, string language, string headingExtension, bool userWithSpecialRights, bool offLineModeAvailable, string lmName, System.Threading.Tasks.Task<VersionInfo> versionInfo, Task<Blacklist> taskBlacklist)
        {
            Misc.CheckVersionInfo(owner, versionInfo, lmName, language);
            ProductName prodName = new ProductName(product);
            ProductFilter baseProductFilter = Misc.GetBaseProductFilter(prodName, 0);
            var form = new FrmLicenseDialog(prodName, "4", appDataPath, language, baseProductFilter, true, false, null, true, taskBlacklist);
            form.SetHeadingExtension(headingExtension);
            form.SetUserWithSpecialRights(userWithSpecialRights);
            form.SetOfflineModeAvailable(offLineModeAvailable);
            form.ShowDialog(null);
        }

        /// <summary>
        /// Allows to determine licenses for the given product and optionally shows a license selection dialog.
        /// </summary>
        /// <param name="product">
        /// The product according to CmDongle operating license information.
        /// </param>
        /// <param name="mainVers">
        /// The product version.
        /// If available; the formatting rule has to be The formatting rules have to be &lt;major version&gt;.&lt;minor version&gt;.
        /// Additionally &lt;service pack&gt; is allowed but not required (comma separated).
        /// If you do not want to specify a version, insert an empty string.
        /// </param>
        /// <param name="appDataPath">
        /// The path, where the product specific application data shall be stored. If these files already exist they will be overwritten.
        /// </param>
        /// <param name="language">
        /// The user interface language: ENG | GER
        /// </param>
        /// <param name="uni">
        /// TRUE  = only 'uni' variants are used licenses
        /// FALSE = only 'product' variants are used licenses
        /// </param>
        /// <param name="demo">
        /// TRUE  = only 'demo' variants are used licenses
        /// FALSE = 'demo' variants are used licenses in addition to the other variants
        /// </param>
        /// <param name="moduleCodeFilter">
        /// When set to a value greater than 0, only licenses with the <paramref name="moduleCodeFilter"/> as moduleCode are used,
        /// but only if the product code does not contains modules.
        /// </param>
        /// <param name="forceDialog">
        /// If TRUE the license selection dialog is shown everytime the function is called.
        /// Otherwise the dialog is shown only once and afterwards the licenses can be determined automatically.
        /// </param>
        /// <param name="forceRefresh">
        /// TRUE if the licenses shall be read from the dongles, otherwise read from files
        /// </param>
        /// <param name="withGui">
        /// FALSE if this function shall be called in silent mode (no dialogs are shown).
        /// If FALSE some applications (e.g. VISTA) need a graphical interface to release exclusive license.
        /// </param>
        /// <returns>Returns a LicenseSelectionResult</returns>
        public static LicenseSelectionResult SelectLicenses(string product, string mainVers, string appDataPath, string language,
                                                            bool uni, bool demo, uint moduleCodeFilter, bool forceDialog, bool forceRefresh, bool withGui)
        {
            // Forwards with a null owner, so any dialogs and message boxes are shown without a
            // parent window and the form appears in the taskbar.
            return SelectLicenses(product, mainVers, appDataPath, language, uni, demo, moduleCodeFilter, forceDialog, forceRefresh, null, withGui);
        }

        /// <summary>
        /// Allows to determine licenses for the given product and optionally shows a license selection dialog.
        /// </summary>
        /// <param name="product">
        /// The product according to CmDongle operating license information.
        /// </param>
        /// <param name="mainVers">
        /// The product version.
        /// If available; the formatting rule has to be The formatting rules have to be &lt;major version&gt;.&lt;minor version&gt;.
        /// Additionally &lt;service pack&gt; is allowed but not required (comma separated).
        /// If you do not want to specify a version, insert an empty string.
        /// </param>
        /// <param name="appDataPath">
        /// The path, where the product specific application data shall be stored. If these files already exist they will be overwritten.
        /// </param>
        /// <param name="language">
        /// The user interface language: ENG | GER
        /// </param>
        /// <param name="uni">
        /// TRUE  = only 'uni' variants are used licenses
        /// FALSE = only 'product' variants are used licenses
        /// </param>
        /// <param name="demo">
        /// TRUE  = only 'demo' variants are used licenses
        /// FALSE = 'demo' variants are used licenses in addition to the other variants
        /// </param>
        /// <param name="moduleCodeFilter">
        /// When set to a value greater than 0, only licenses with the <paramref name="moduleCodeFilter"/> as moduleCode are used,
        /// but only if the product code does not contains modules.
        /// </param>
        /// <param name="forceDialog">
        /// If TRUE the license selection dialog is shown everytime the function is called.
        /// Otherwise the dialog is shown only once and afterwards the licenses can be determined automatically.
        /// </param>
        /// <param name="forceRefresh">
        /// TRUE if the licenses shall be read from the dongles, otherwise read from files
        /// </param>
        /// <param name="owner">
        /// Owner of the dialog boxes
        /// </param>
        /// <param name="withGui">
        /// FALSE if this function shall be called in silent mode (no dialogs are shown).
        /// If FALSE some applications (e.g. VISTA) need a graphical interface to release exclusive license.
        /// </param>
        /// <returns>Returns a LicenseSelectionResult</returns>
        public static LicenseSelectionResult SelectLicenses(string product, string mainVers, string appDataPath, string language,
                                                            bool _isUni, bool _isDemo, uint moduleCodeFilter, bool forceDialog, bool forceRefresh, Control owner, bool withGui)
        {
            // Selection proceeds in stages and returns from the first stage that produces a
            // result. The stages are: the silent path, automatic booking from an existing licence
            // file, rebuilding a missing file from a single local licence, the demo fallback, and
            // finally the modal licence dialog.
            LicenseSelectionResult ret;
            Logger logger = new Logger(product);
            ProductName prodName = new ProductName(product);
            logger.Info("Create instance of CmManager");
            CmManager cmMgr;
            // Construction failure is logged and rethrown, so callers receive an exception here
            // rather than a LicenseSelectionResult.
            try
            {
                cmMgr = new CmManager();
            }
            catch (Exception e)
            {
                logger.Info("{0}", e.Message);
                throw;
            }
            // The blacklist request starts now so it can run while licences are read. Every later
            // use blocks on it with GetAwaiter().GetResult(), which rethrows the task's own
            // exception, and each such use treats a failure as no blacklist.
            var taskBlacklist = cmMgr.ReadBlacklistFromServer(logger);
            bool isDemo = _isDemo;
            bool isUni = _isUni;
            bool bothDemoAndUni = false;
            // When both demo and uni are requested, both flags are cleared. The request is then
            // handled like a normal product selection, except that an automatic booking result is
            // accepted even when it contains no licences.
            if (isDemo && isUni)
            {
                bothDemoAndUni = true;
                isDemo = false;
                isUni = false;
            }


            ProductIntName = prodName.InternName;
            LogCallArguments(logger, "SelectLicenses", prodName.InternName, mainVers, appDataPath, language, moduleCodeFilter, forceDialog, forceRefresh);
            // Validation happens after logging and after ProductIntName is set. An invalid product
            // is returned as a result code with a formatted message and does not throw.
            if (!IsValidProduct(prodName))
            {
                return new LicenseSelectionResult(ReturnCodeEnum.InvalidProduct, string.Format(Resources.MsgBoxText_invalid_product, product));
            }

            // For Viewer & Demo & Preview: No GUI
            if (prodName.IsViewerOrPreviewer || isUni || isDemo)
            {
                withGui = false;
            }

            // The silent path is taken only when the GUI is off and no dialog is forced. With
            // withGui false and forceDialog true, execution continues and the dialog can still be
            // shown.
            if (!withGui && !forceDialog)
            {
                LicenseSelectionResult returnValue = GetResultWithoutGui(appDataPath, forceRefresh, language, logger, moduleCodeFilter, isUni, isDemo, owner, prodName);
                // If the first silent attempt yields no licences, the call is repeated with isUni
                // forced to true. That moves GetResultWithoutGui into its variant-specific local
                // read.
                if (returnValue.Licenses.Count == 0)
                {
                    returnValue = GetResultWithoutGui(appDataPath, forceRefresh, language, logger, moduleCodeFilter, true, isDemo, owner, prodName);
                }
                return returnValue;
            }
            logger.Info("Create instance of CmManager finished");
            ProductFilter baseProductFilter = Misc.GetBaseProductFilter(prodName, moduleCodeFilter);
            // The variant is cleared on the filter for the GUI and automatic paths only.
            // GetResultWithoutGui builds its own filter and keeps the base variant.
            baseProductFilter.ProductVariant = null;
            var licBinding = new LicenseBindingSource();
            licBinding.WithGui = true;
            licBinding.Owner = owner;
            List<ProductLicense> prodLicenses = null;
            Misc.SetCultureInfo(language);
            // This check is made once, before any reading. Writing the file later in this call
            // does not change this flag.
            bool licenseFileMissing = !File.Exists(LicenseBindingSource.GetLicenseFilePath(appDataPath, moduleCodeFilter, false));

            if (!forceDialog && !licenseFileMissing)
            {
                // try automatic booking
                try
                {
                    logger.Info("ReadLicensesFromEncryptedFile at '{0}'", appDataPath);
                    // Loads the stored favourites and the auto-book setting from the encrypted
                    // file. Any exception from here to the end of automatic booking is logged and
                    // rethrown, not turned into a result.
                    licBinding.ReadLicensesFromCryptedFile(cmMgr, baseProductFilter, appDataPath, moduleCodeFilter, false);
                    logger.Info("  AutomaticBooking: {0}", licBinding.GetAutoBook());
                    if (licBinding.GetAutoBook())
                    {
                        prodLicenses = licBinding.GetProductLicenses();
                        // Es konnte nach einer Boxänderung keine gültige favouriteLiceson gefunden werden
                        // Daher wird bei allen favouriteLicenesen die Boxdaten neu gelesen
                        if (licBinding.RefreshNeeded || forceRefresh)
                        {
                            // The stored licences are marked unavailable before the containers are
                            // read again with a progress dialog, across all servers rather than
                            // only the local host. UpdateOrAddProductLicenses then restores those
                            // that are still found.
                            licBinding.SetNotAvailable();
                            bool localHostOnly = false;
                            prodLicenses = ReadCodeMeterLicenses(prodName, cmMgr, baseProductFilter, moduleCodeFilter, language, owner, /*withGui=*/true, /*localHostOnly=*/localHostOnly, logger);

                            licBinding.UpdateOrAddProductLicenses(prodLicenses, true);
                            // Cleared so that the dialog opened later in this call does not read
                            // the containers a second time.
                            forceRefresh = false;
                            // The refreshed list is written back only when the file lives in the
                            // per-user application data path. A file stored in the program data
                            // path is left unchanged.
                            if (licBinding.StoredInAppDataPath())
                            {
                                licBinding.WriteLicensesToCryptedFile(cmMgr, baseProductFilter, appDataPath, moduleCodeFilter, false);
                            }
                            // If the first usable licence is missing, no automatic result is
                            // attempted and control falls through to the dialog.
                            if (licBinding.FirstUsableLicenseIsAvailable())
                            {
                                Blacklist blacklistFromServer = null;
                                try
                                {
                                    blacklistFromServer = taskBlacklist.GetAwaiter().GetResult();
                                }
                                catch (Exception)
                                {
                                    blacklistFromServer = null;
                                }

                                LicenseSelectionResult favoReturn = GetResultBasedOnLicenseBinding(cmMgr, licBinding, blacklistFromServer, logger);
                                // On success with a file stored in the program data path, the user
                                // is warned before the result is returned. The message chosen
                                // depends on whether the user can obtain elevated rights.
                                if (favoReturn != null)
                                {
                                    if (licBinding.StoredInProgDataPath())
                                    {
                                        string msg = (Misc.UserCanGetElevatedRights() ? Resources.MsgBoxText_LicensesForAllUsers : Resources.MsgBoxText_LicensesForAllUsers_AskAdmin);
                                        Misc.ShowMessageBoxWithOwner(owner, msg, Resources.MsgBoxCaption_Std, MessageBoxIcon.Warning, logger);
                                    }
                                    return favoReturn;
                                }
                            }
                        }
                        else
                        {
                            // A favourites file with no licences is filled from a local-host-only
                            // container read before the automatic result is computed.
                            if ((prodLicenses).Count == 0)
                            {
                                ReadLicensesHelper reader = new ReadLicensesHelper(cmMgr, baseProductFilter, moduleCodeFilter, false, true, new List<License>());
                                reader.ReadCodeMeterLicenses();
                                prodLicenses = reader.ProductLicenses;
                                licBinding.UpdateOrAddProductLicenses(prodLicenses, true);
                            }

                            Blacklist blacklistFromServer = null;
                            try
                            {
                                blacklistFromServer = taskBlacklist.GetAwaiter().GetResult();
                            }
                            catch (Exception)
                            {
                                blacklistFromServer = null;
                            }

                            LicenseSelectionResult autoReturn = GetResultBasedOnLicenseBinding(cmMgr, licBinding, blacklistFromServer, logger);
                            // An empty automatic result is accepted only for the combined
                            // demo-and-uni request. In every other case control falls through to
                            // the dialog.
                            if (autoReturn != null && (autoReturn.Licenses.Count > 0 || bothDemoAndUni))
                            {
                                return autoReturn;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.Info("Unexpected error within automatic booking: {0}", e.Message);
                    throw;
                }
            }

            // in case the licences were not read since the license information
            // file was missing, attempt to rebuild it, utilizing some assumption on
            // the available licences in the containers
            if (licenseFileMissing)
            {
                try
                {
                    // A forced dialog is always needed here. Otherwise dialogNeeded can only
                    // become true for the multi-licence case checked below.
                    bool dialogNeeded = forceDialog;
                    bool localHostOnly = true;
                    // The read is limited to the local host and honours the caller's withGui. With
                    // a GUI, a cancelled progress dialog returns null, and every step below then
                    // skips its work.
                    prodLicenses = ReadCodeMeterLicenses(prodName, cmMgr, baseProductFilter, moduleCodeFilter, language, owner, /*withGui=*/withGui, /*localHostOnly=*/localHostOnly, logger);
                    // remove Viewer licences
                    if (dialogNeeded)
                    {
                        if (prodLicenses != null)
                        {
                            // The list is walked backwards so RemoveAt does not shift indices that
                            // have not been visited yet. For example, ActIds "2011" and "1000"
                            // leave only "1000". A non-numeric ActId makes Convert.ToInt32 throw,
                            // which the surrounding catch logs and rethrows.
                            for (int i = (prodLicenses.Count - 1); (i >= 0); i--)
                            {
                                if (Convert.ToInt32(prodLicenses[i].Product.ActId) >= 2010)
                                {
                                    prodLicenses.RemoveAt(i);
                                }
                            }
                        }
                    }
                    if (prodLicenses != null)
                    {
                        logger.Info("  prodLicenses.Count = {0}", prodLicenses.Count);

                        // The file is rebuilt automatically only when exactly one licence was
                        // found. With zero licences or with two or more, the user has to decide,
                        // unless the demo fallback below applies.
                        if (prodLicenses.Count == 1)
                        {
                            licBinding.UpdateOrAddProductLicenses(prodLicenses, true);
                            logger.Info("Success: licenseFileMissing -> recreate");
                            if (prodLicenses[0].Product.LicenseType == LicenseType.LicenseTypeMulti)
                            {
                                // A multi-user licence that is unprepared or acts only as a borrow
                                // server cannot be booked silently, so the dialog is forced even
                                // though it is the only licence.
                                if (prodLicenses[0].Product.LicenseIsUnprepared || prodLicenses[0].Product.ActAsBorrowServerOnly)
                                {
                                    dialogNeeded = true;
                                }
                            }
                            if (!dialogNeeded)
                            {
                                List<CmContainer> _blacklist = null;
                                try
                                {
                                    Blacklist blacklistFromServer = taskBlacklist.GetAwaiter().GetResult();
                                    // Any failure while awaiting or processing the blacklist is
                                    // ignored, leaving _blacklist null.
                                    cmMgr.ProcessBlacklist(blacklistFromServer, out _blacklist, logger);
                                }
                                catch (Exception)
                                {

                                }

                                List<DRAVOLIALicensePath> boxAndProdLicList = licBinding.GetUsableLicenses(true, true, _blacklist);
                                // The result is returned only if the new file was written
                                // successfully. If the write fails, the dialog is opened instead.
                                if (licBinding.WriteLicensesToCryptedFile(cmMgr, baseProductFilter, appDataPath, moduleCodeFilter, false))
                                {
                                    return new LicenseSelectionResult(boxAndProdLicList);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.Info("Unexpected error within licenseFileMissing: {0}", e.Message);
                    throw;
                }

                // no assumption was possible, to get relevant predefined licences in automatic mode
                if ((prodLicenses != null) && !forceDialog)
                {
                    if (prodLicenses.Count == 0)
                    {
                        // return with no license
                        return GetDemoResultWithoutGui(logger, owner, prodName);
                    }
                }
            }

            logger.Info("Open FrmLicenseDialog");
            // The form is built and shown inside a delegate so it can run on the owner's UI
            // thread. ret is captured by the delegate and also receives the value returned by
            // Invoke, so both branches yield form.Result. Licences read above are passed in so the
            // dialog does not have to read them again.
            Func<LicenseSelectionResult> fun = () => {
                var form = new FrmLicenseDialog(prodName, mainVers, appDataPath, language, baseProductFilter, true, forceRefresh, prodLicenses, false, taskBlacklist);
                form.ShowInTaskbar = (owner == null);
                form.ShowDialog(owner);
                ret = form.Result;
                return ret;
            };
            // The form is created on the owner's UI thread whenever the caller is on another
            // thread. With no owner it is shown on the calling thread.
            if (owner != null && owner.InvokeRequired)
            {
                ret = (LicenseSelectionResult)owner.Invoke(fun);
            }
            else
            {
                ret = fun();
            }
            return ret;
        }


        /// <summary>
        /// Get result by license Bindings
        /// </summary>
        /// <param name="cmMgr"></param>
        /// <param name="licBinding"></param>
        /// <param name="blacklistFromServer"></param>
        /// <param name="logger"></param>
        /// <returns></returns>
        private static LicenseSelectionResult GetResultBasedOnLicenseBinding(CmManager cmMgr, LicenseBindingSource licBinding, Blacklist blacklistFromServer, Logger logger)
        {
            // cmMgr is used only to process a non-null blacklist, so a null cmMgr is accepted when
            // blacklistFromServer is null, as GetDemoResultWithoutGui does.
            List<CmContainer> _blacklist = null;
            if (blacklistFromServer != null)
            {
                // A failure while processing the blacklist is ignored, and the licences are then
                // filtered with a null blacklist.
                try
                {
                    cmMgr.ProcessBlacklist(blacklistFromServer, out _blacklist, logger);
                }
                catch (Exception)
                {

                }

            }

            // The two false flags differ from the true, true used when the licence file is
            // rebuilt. The blacklist list is passed in here as well as being checked per licence
            // below.
            List<DRAVOLIALicensePath> boxAndProdLicList = licBinding.GetUsableLicenses(false, false, _blacklist);
            logger.Info("  favoriteLicenses.Count = {0}", boxAndProdLicList.Count);

            // A separate CmManager performs the container and runtime checks, so these work even
            // when cmMgr is null.
            CmManager cmManager1 = new CmManager();
            List<DRAVOLIALicensePath> successUsableLic = new List<DRAVOLIALicensePath>();
            foreach (var item in boxAndProdLicList)
            {
                var notUsableLicenseForClientDetected = false;
                var cmBoxInfo = cmManager1.GetBox(item.Server, item.Box.BoxMask, item.Box.SerialNumber, item.Product.FirmCode);
                // A container that GetBox cannot reach is logged and skipped, and no message box
                // is shown for it.
                if (cmBoxInfo == null)
                {
                    logger.Info(string.Format("  Invalid container detected. Licenses from '{0}\\{1}-{2}' cannot be used",
                        item.Server, item.Box.BoxMask, item.Box.SerialNumber));
                    continue;
                }
                Version runtimeVers = cmManager1.GetCMRuntimeInfo(item.Server, cmBoxInfo, item.Product.FirmCode);
                // Licences on servers whose CodeMeter runtime fails the version check are skipped;
                // the minimum 6.80 shown in the log comes from Definitions and not from
                // CheckVersion.
                if (cmManager1.CheckVersion(runtimeVers))
                {
                    // Only these two licence type names trigger a fresh read of the single licence
                    // to learn its current borrow state. Every other type goes straight to the
                    // blacklist check.
                    if(item.Product.LicenseTypeName == "Borrowing only" || item.Product.LicenseTypeName == "Standard & borrowing")
                    {
                        var rereadCmMgr = new CmManager();
                        ProductLicense prodlicense = rereadCmMgr.UpdateSingleLicense(item, true, false);
                        // If the fresh read returns no product, the licence is dropped without any
                        // log entry.
                        if(prodlicense.Product != null)
                        {
                            if (prodlicense.Product.ActAsBorrowServerOnly)
                            {
                                // A licence that currently acts only as a borrow server cannot
                                // serve this client. It is excluded, and a warning box is raised
                                // at the end of this iteration.
                                notUsableLicenseForClientDetected = true;
                                logger.Info(string.Format("  License with state borrowing detected. License cannot be used"));
                            }
                            else
                            {
                                if (!item.IsBlacklisted(_blacklist))
                                {
                                    successUsableLic.Add(item);
                                }
                                else
                                {
                                    logger.Info("License cannot be used. Blacklist hit: " + item.Box.ToString());
                                }
                            }
                        }
                    }
                    else
                    {
                        if (!item.IsBlacklisted(_blacklist))
                        {
                            successUsableLic.Add(item);
                        }
                        else
                        {
                            logger.Info("License cannot be used. Blacklist hit: " + item.Box.ToString());
                        }
                    }
                }
                else
                {
                    logger.Info(string.Format("  Outdated CodeMeter runtime detected. Licenses from {0} cannot be used", item.Server));
                    logger.Info(string.Format("    Found runtime version: {0}.{1} ", runtimeVers.Major, runtimeVers.Minor));
                    logger.Info(string.Format("    Minimum runtime version: {0}.{1}",
                        Definitions.CMRuntimeMinMajorVersion, Definitions.CMRuntimeMinMinorVersion));
                }
                // The warning has no owner window and appears once for each such licence, so
                // several borrow-only licences produce several modal boxes in a row.
                if (notUsableLicenseForClientDetected)
                {
                    
                    var text = Resources.LicenseDialog_NotAsNetworkLicenseUsable2;

                    Misc.ShowMessageBoxWithOwner(null, text, Resources.MsgBoxCaption_Std, MessageBoxIcon.Warning, logger);
                }
            }

            // Both exits create a new result, so this method never returns null. An empty usable
            // list is reported as NoLicenseFound.
            if (successUsableLic.Count > 0)
            {
                logger.Info("Success: automatic booking");
                return new LicenseSelectionResult(successUsableLic);
            }
            return new LicenseSelectionResult(ReturnCodeEnum.NoLicenseFound);
        }

        /// <summary>
        /// Looks for demo licences on the local host only, without dialogs. The variant and ActId
        /// come from Definitions with the uni flags set to false, and module filter 0 replaces any
        /// filter the caller used. The server blacklist is not consulted.
        /// </summary>
        public static LicenseSelectionResult GetDemoResultWithoutGui(Logger logger, Control owner, ProductName prodName)
        {
            CmManager cmMgr = new CmManager();
            ProductFilter baseProductFilter = Misc.GetBaseProductFilter(prodName, 0);

            var licBinding = new LicenseBindingSource();
            licBinding.WithGui = false;
            licBinding.Owner = owner;
            baseProductFilter.ProductVariant = Definitions.GetProductVariant(prodName.InternName, false);
            baseProductFilter.ActId = Definitions.GetActId(prodName.InternName, false, false);
            ReadLicensesHelper reader = new ReadLicensesHelper(cmMgr, baseProductFilter, 0, false, true, new List<License>());
            reader.ReadCodeMeterLicenses();
            List<ProductLicense> prodLicenses = reader.ProductLicenses;
            licBinding.UpdateOrAddProductLicenses(prodLicenses, true);
            // A null CmManager is safe here because the blacklist argument is also null. See
            // GetResultBasedOnLicenseBinding.
            return GetResultBasedOnLicenseBinding(null, licBinding, null, logger);
        }

        /// <summary>
        /// Get result directly from the licences without showing a dialog
        /// </summary>
        /// <param name="appDataPath"></param>
        /// <param name="forceRefresh"></param>
        /// <param name="language"></param>
        /// <param name="logger"></param>
        /// <param name="moduleCodeFilter"></param>
        /// <param name="isUni"></param>
        /// <param name="isDemo"></param>
        /// <param name="owner"></param>
        /// <param name="prodName"></param>
        /// <returns></returns>
        private static LicenseSelectionResult GetResultWithoutGui(string appDataPath, bool forceRefresh, string language, Logger logger, uint moduleCodeFilter, bool isUni, bool isDemo, Control owner, ProductName prodName)
        {
            // Each call starts its own blacklist request rather than reusing the one
            // SelectLicenses already started.
            CmManager cmMgr = new CmManager();
            ProductFilter baseProductFilter = Misc.GetBaseProductFilter(prodName, moduleCodeFilter);

            var licBinding = new LicenseBindingSource();
            licBinding.WithGui = false;
            licBinding.Owner = owner;
            var taskBlacklist = cmMgr.ReadBlacklistFromServer(logger);


            /* bei UNI/DEMO auch das Product Dongles auslesen, aber nur localhost */
            if (prodName.IsViewerOrPreviewer || isUni || isDemo)
            {
                // The caller's variant is saved so it can be put back after the variant-specific
                // reads. The ActId changed below is not restored, but this filter belongs to this
                // call only.
                string currentProductVariant = baseProductFilter.ProductVariant;
                string newProductVariant = Definitions.GetProductVariant(prodName.InternName, isUni);
                string actId = Definitions.GetActId(prodName.InternName, isUni, true);

                baseProductFilter.ProductVariant = newProductVariant;
                baseProductFilter.ActId = actId;
                ReadLicensesHelper reader = new ReadLicensesHelper(cmMgr, baseProductFilter, moduleCodeFilter, false, true, new List<License>());
                reader.ReadCodeMeterLicenses();
                List<ProductLicense> prodLicenses = reader.ProductLicenses;
                licBinding.UpdateOrAddProductLicenses(prodLicenses, true);

                // Zusätzlich auch nach Preview-Lizenzen suchen (vormals Previewer), Viewer brauchen wir nicht. Wenn es keinen Previewer
                // gab, dann suchen wir example nur nach Preview/PreviewForVisum/PreviewForVistro
                if (prodName.IsViewerOrPreviewer && (licBinding.Count == 0))
                {
                    string previewName = prodName.InternName;
                    if (previewName == StaticProductInformation.Previewer.ProductIntName)
                    {
                        baseProductFilter.ActId = Definitions.GetActId(prodName.InternName, isUni, false);
                    }
                    else if (previewName == StaticProductInformation.PreviewerForVisum.ProductIntName)
                    {
                        baseProductFilter.ActId = Definitions.GetActId(StaticProductInformation.PreviewerForVistro.ProductIntName, isUni, false);
                    }
                    else if (previewName == StaticProductInformation.PreviewerForVistro.ProductIntName)
                    {
                        baseProductFilter.ActId = Definitions.GetActId(StaticProductInformation.PreviewerForVisum.ProductIntName, isUni, false);
                    }
                    // The second read is added to the same binding, so any licences from the first
                    // read stay included.
                    reader = new ReadLicensesHelper(cmMgr, baseProductFilter, moduleCodeFilter, false, true, new List<License>());
                    reader.ReadCodeMeterLicenses();
                    prodLicenses = reader.ProductLicenses;
                    licBinding.UpdateOrAddProductLicenses(prodLicenses, true);
                }

                baseProductFilter.ProductVariant = currentProductVariant;

                // A failed blacklist request becomes null, and licences are then judged without a
                // blacklist.
                Blacklist _Blacklist = null;
                try
                {
                    _Blacklist = taskBlacklist.GetAwaiter().GetResult();
                }
                catch (Exception)
                {
                    _Blacklist = null;
                }

                return GetResultBasedOnLicenseBinding(cmMgr, licBinding, _Blacklist, logger);
            }

            // Outside the variant path, the stored licence file is read first. The containers are
            // read again only when a refresh is forced, when the file asks for one, or when it has
            // no usable licence.
            licBinding.ReadLicensesFromCryptedFile(cmMgr, baseProductFilter, appDataPath, moduleCodeFilter, false);
            if (forceRefresh || licBinding.RefreshNeeded || (licBinding.GetUsableLicenseCount() < 1))
            {
                bool localHostOnly = true;
                // The re-read is local-host-only and silent, so no progress dialog or error box
                // can appear.
                List<ProductLicense> prodLicenses = ReadCodeMeterLicenses(prodName, cmMgr, baseProductFilter, moduleCodeFilter, language, owner, /*withGui=*/false, /*localHostOnly=*/localHostOnly, logger);
                licBinding.UpdateOrAddProductLicenses(prodLicenses, true);
                if (licBinding.StoredInAppDataPath())
                {
                    licBinding.WriteLicensesToCryptedFile(cmMgr, baseProductFilter, appDataPath, moduleCodeFilter, false);
                }
                else
                {
                    // A refresh that cannot be saved, because the file sits in the program data
                    // path, stops here with CannotUpdateProgData before any licences are
                    // evaluated.
                    return new LicenseSelectionResult(ReturnCodeEnum.CannotUpdateProgData);
                }
            }
            Blacklist blacklistFromServer = null;
            try
            {
                blacklistFromServer = taskBlacklist.GetAwaiter().GetResult();
            }
            catch (Exception)
            {
                blacklistFromServer = null;
            }

            LicenseSelectionResult returnValue = GetResultBasedOnLicenseBinding(cmMgr, licBinding, blacklistFromServer,  logger);
            if (returnValue != null)
            {
                return returnValue;
            }

            logger.Info("NoGui: NoLicenseFound");
            return new LicenseSelectionResult(ReturnCodeEnum.NoLicenseFound);
        }

        /// <summary>
        /// Allows to start an dialog where licenses for product can be updated/activated/returned
        /// </summary>
        /// <param name="product"></param>
        /// <param name="mainVers"></param>
        /// <param name="appDataPath"></param>
        /// <param name="language"></param>
        /// <param name="moduleCodeFilter"></param>
        /// <returns></returns>
        public static ReturnCodeEnum ManageLicenses(string product, string mainVers, string appDataPath, string language, uint moduleCodeFilter)
        {
            // Forwards with a null owner, so the management dialog runs stand-alone, with its own
            // taskbar entry and icon.
            return ManageLicenses(product, mainVers, appDataPath, language, moduleCodeFilter, null);
        }

        /// <summary>
        /// Allows to start an dialog where licenses for product can be updated/activated/returned
        /// </summary>
        /// <param name="product"></param>
        /// <param name="mainVers"></param>
        /// <param name="appDataPath"></param>
        /// <param name="language"></param>
        /// <param name="moduleCodeFilter"></param>
        /// <returns></returns>
        public static ReturnCodeEnum ManageLicenses(string product, string mainVers, string appDataPath, string language, uint moduleCodeFilter, Control owner)
        {
            // Opens the licence management dialog for a valid product and converts its
            // DialogResult into a return code. Only DialogResult.OK maps to Ok, and every other
            // way of closing maps to Cancel.
            Logger logger = new Logger(product);
            ProductName prodName = new ProductName(product);
            LogCallArguments(logger, "ManageLicenses", prodName.InternName, mainVers, appDataPath, language, moduleCodeFilter);

            if (!IsValidProduct(prodName))
            {
                return ReturnCodeEnum.InvalidProduct;
            }

            // Unlike SelectLicenses, the filter keeps its product variant and no preloaded
            // licences or blacklist task are passed to the dialog.
            ProductFilter baseProductFilter = Misc.GetBaseProductFilter(prodName, moduleCodeFilter);
            bool standAlone = (owner == null);
            Func<DialogResult> fun = () => {
                var form = new FrmLicenseDialog(prodName, mainVers, appDataPath, language, baseProductFilter, false, false, null, false, null);
                form.ShowInTaskbar = standAlone;
                form.ShowIcon = standAlone;
                form.ShowDialog(owner);
                return form.DialogResult;
            };
            DialogResult result;
            // The dialog is created on the owner's UI thread when called from another thread, the
            // same way SelectLicenses does it.
            if (owner != null && owner.InvokeRequired)
            {
                result = (DialogResult)owner.Invoke(fun);
            }
            else
            {
                result = fun();
            }

            if (result != DialogResult.OK)
            {
                return ReturnCodeEnum.Cancel;
            }
            else
            {
                return ReturnCodeEnum.Ok;
            }
        }

        public static bool IsValidProduct(ProductName prodName)
        {
            // A product is valid only if its internal name is a key in DRAVOLIAProductFilters. The
            // external name given by the caller plays no part once ProductName has parsed it.
            return License.DRAVOLIAProductFilters.ContainsKey(prodName.InternName);
        }

        public static SortedTicketInformationHelper GetTicketInformation(string ticketId)
        {
            // Fetches ticket data without a logger. The result is returned as is, including null.
            return SortedTicketInformationHelperUtilities.GetTicketData(null, ticketId, true);
        }

        public static ReturnCodeEnum TicketUpdateAvailable(string product, string serial, string ticketId, string liNo)
        {
            // Computes the update status of a ticket for a serial. Cloud containers return
            // NoUpdateAvailable without any ticket lookup, and the early returns happen before a
            // Logger is created, so those calls are not logged.
            ProductName productName = new ProductName(product);
            if (!IsValidProduct(productName))
            {
                return ReturnCodeEnum.InvalidProduct;
            }
            CmSerialHelper cmSerial = new CmSerialHelper(serial);
            if (cmSerial.Mask == Definitions.CmBoxMaskCMCloud)
            {
                return ReturnCodeEnum.NoUpdateAvailable;
            }
            Logger logger = new Logger(product);
            LogCallArguments(logger, "TicketUpdateAvailable", productName.InternName, serial, ticketId, liNo);
            SortedTicketInformationHelper ticketinformationhelper = SortedTicketInformationHelperUtilities.GetTicketData(logger, ticketId, true);
            if (ticketinformationhelper == null)
            {
                // A failed fetch returns TicketOperationError here, while the other ticket methods
                // return TicketValidationError for the same case.
                return ReturnCodeEnum.TicketOperationError;
            }

            if (!ticketinformationhelper.IsValid)
            {
                ticketinformationhelper.TicketStatus = ReturnCodeEnum.TicketStatusError;
            }
            else
            {
                // The licence number is passed as null here. InternalTicketUpdateAvailable passes
                // liNo, which may change the computed status.
                ticketinformationhelper.CalculateTicketStatus(serial, false, productName.InternName, null);
            }
            return ticketinformationhelper.TicketStatus;
        }

        public static ReturnCodeEnum InternalTicketUpdateAvailable(string product, string serial, string ticketId, string liNo, out SortedTicketInformationHelper ticketinformationhelper)
        {

            // Assigned first so the out parameter is set on every return path, including the
            // invalid-product path. There is no cloud-container check in this variant.
            ticketinformationhelper = null;
            ProductName productName = new ProductName(product);
            if (!IsValidProduct(productName))
            {
                return ReturnCodeEnum.InvalidProduct;
            }
            Logger logger = new Logger(product);
            // Logged under the name TicketUpdateAvailable, so log entries do not show which of the
            // two variants ran.
            LogCallArguments(logger, "TicketUpdateAvailable", productName.InternName, serial, ticketId, liNo);
            ticketinformationhelper = SortedTicketInformationHelperUtilities.GetTicketData(logger, ticketId, true);
            if (ticketinformationhelper == null)
            {
                return ReturnCodeEnum.TicketValidationError;
            }

            if (!ticketinformationhelper.IsValid)
            {
                ticketinformationhelper.TicketStatus = ReturnCodeEnum.TicketStatusError;
            }
            else
            {
                ticketinformationhelper.CalculateTicketStatus(serial, false, productName.InternName, liNo);
            }
            return ticketinformationhelper.TicketStatus;
        }

        /// <summary>
        /// Never returns null. An invalid product gives a new helper carrying InvalidProduct. A
        /// missing or invalid ticket gives a new helper with IsValid false and TicketStatusError,
        /// and the fetched data is discarded.
        /// </summary>
        public static SortedTicketInformationHelper GetTicketInformation(string product, string serial, string ticketId, string liNo)
        {
            SortedTicketInformationHelper returnValue = new SortedTicketInformationHelper();
            ProductName productName = new ProductName(product);
            if (!IsValidProduct(productName))
            {
                returnValue.TicketStatus = ReturnCodeEnum.InvalidProduct;
                return returnValue;
            }
            Logger logger = new Logger(product);
            LogCallArguments(logger, "TicketUpdateAvailable", productName.InternName, serial, ticketId, liNo);
            returnValue = SortedTicketInformationHelperUtilities.GetTicketData(logger, ticketId, true);
            if (returnValue == null || (!returnValue.IsValid))
            {
                returnValue = new SortedTicketInformationHelper();
                returnValue.IsValid = false;
                returnValue.TicketStatus = ReturnCodeEnum.TicketStatusError;
                return returnValue;
            }
            returnValue.CalculateTicketStatus(serial, false, productName.InternName, liNo);
            return returnValue;
        }

        public static ReturnCodeEnum ContinueActivation(TicketStatusHolder ticketStatus)
        {
            // The language is fixed to "ENG" for this overload.
            return ContinueActivation(ticketStatus.Serial, ticketStatus.TicketId, ticketStatus.LiNo, "ENG");
        }

        public static ReturnCodeEnum ContinueActivation(string serial, string ticketId, string liNo, string language)
        {

            SortedTicketInformationHelper ticketinformationhelper = SortedTicketInformationHelperUtilities.GetTicketData(null, ticketId, true);
            if (ticketinformationhelper == null)
            {
                return ReturnCodeEnum.TicketValidationError;
            }

            // An invalid ticket only has its status set, and processing continues with the same
            // helper.
            if (!ticketinformationhelper.IsValid)
            {
                ticketinformationhelper.TicketStatus = ReturnCodeEnum.TicketStatusError;
            }

            // Only the first product named on the ticket is used to build the activation
            // parameters. A ticket naming no products returns InvalidProduct before EnterTicket is
            // reached.
            List<ProductName> products = ticketinformationhelper.GetAllProductNames();
            if (products.Count == 0)
            {
                return ReturnCodeEnum.InvalidProduct;
            }
            WibuWrapperParaObject wibuWrapperParam = new WibuWrapperParaObject(products[0], ticketinformationhelper, new CmSerialHelper(serial), language)
            {
                TicketsWithLicenseIDs = new List<Tuple<JsonTicketInformation, string>>(),
                OfflineActivation = false,
                ActivationFileName = string.Empty,
                Parent = null,
                TicketMode = ActivationMode.LicenseContinue
            };
            // The parameter object is passed by ref, so EnterTicket may replace it. Only a true
            // result maps to success, and false is reported as Cancel.
            if (EnterTicket.ContinueActivation(ref wibuWrapperParam))
            {
                return ReturnCodeEnum.TicketOperationSuccess;
            }
            return ReturnCodeEnum.Cancel;
        }

        /// <summary>
        /// Works on the helper already held by the status holder and fetches nothing, so it relies
        /// on that helper being filled in by an earlier ticket query.
        /// </summary>
        public static ReturnCodeEnum RehostTicket(TicketStatusHolder ticketStatus, string language)
        {

            List<ProductName> products = ticketStatus.TicketInformationHelper.GetAllProductNames();
            if (products.Count == 0)
            {
                return ReturnCodeEnum.InvalidProduct;
            }
            WibuWrapperParaObject wibuWrapperParam = new WibuWrapperParaObject(products[0], ticketStatus.TicketInformationHelper, new CmSerialHelper(ticketStatus.Serial), language)
            {
                TicketsWithLicenseIDs = new List<Tuple<JsonTicketInformation, string>>(),
                OfflineActivation = false,
                ActivationFileName = string.Empty,
                Parent = null,
                TicketMode = ActivationMode.LicenseReturn
            };
            if (EnterTicket.RehostTicket(ref wibuWrapperParam))
            {
                return ReturnCodeEnum.TicketOperationSuccess;
            }
            return ReturnCodeEnum.Cancel;
        }

        /// <summary>
        /// Rewrites the encrypted licence file in the per-user application data folder after a
        /// ticket operation. The folder is built from the application data path, a fixed subfolder,
        /// and "&lt;ExternName&gt; &lt;main version&gt;", where the version comes from
        /// CalculateMainVersWithYear. The stored file is read, the saved borrow state of matching
        /// licences is written back, and the containers are read again with a progress dialog. The
        /// returned flag is the result of the final write.
        /// </summary>
        private static bool UpdateLicensesData(ProductName productName, string languageCode, string mainVers, bool localHostOnly, string liNo)
        {
            Logger logger = new Logger(productName.InternName);
            ProductFilter baseProductFilter = Misc.GetBaseProductFilter(productName, 0);
            CmManager cmMgr = new CmManager();
            string mainMinorVersion = FrmLicenseDialog.CalculateMainVersWithYear(mainVers);
            string folderName = string.Format("{0} {1}", productName.ExternName, mainMinorVersion);
            string appDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DRAVOLIA Vision", folderName);

            logger.Info("ReadLicensesFromEncryptedFile at '{0}'", appDataPath);
            var licBinding = new LicenseBindingSource();
            licBinding.WithGui = false;
            licBinding.Owner = null;
            licBinding.ReadLicensesFromCryptedFile(cmMgr, baseProductFilter, appDataPath, 0, false);

            /* clean up prior ticket info */
            logger.Info("  AutomaticBooking: {0}", licBinding.GetAutoBook());
            // Only the part before the first underscore is compared. For example, "A12_3" gives
            // "A12", and a licence number without an underscore is compared whole. A null or empty
            // liNo skips the loop below.
            string referenceticket = (liNo != null && liNo.Contains("_")) ? liNo.Split(new char[] { '_' }).First() : liNo;
            if (!string.IsNullOrEmpty(liNo))
            {
                foreach (ProductLicense lic in licBinding.GetProductLicenses())
                {
                    if (!string.IsNullOrEmpty(lic.Product.LiNo))
                    {
                        // Stored licence numbers are shortened the same way, so "A12_7" on a
                        // stored licence matches a ticket number of "A12_3".
                        string comparelicenseid = lic.Product.LiNo.Contains("_") ? lic.Product.LiNo.Split(new char[] { '_' }).First() : lic.Product.LiNo;
                        {
                            if (comparelicenseid == referenceticket)
                            {
                                if (lic.Product.LicenseTypeName == "Borrowing only" || lic.Product.LicenseTypeName == "Standard & borrowing")
                                {
                                    logger.Info("Restore UserData");
                                    // Rember the borrowed license state. During the activation workaround we need the state of the single license only
                                    // For all other licenses this call fails, which is noncritcal
                                    CmManager fcMgr = new CmManager();
                                    fcMgr.WriteUserData(lic.Product, null, logger);
                                }
                            }
                        }
                    }
                }
            }

            // The progress dialog has no owner window, because owner is null and withGui is true
            // here. localHostOnly comes from the caller: true for the update paths and false for
            // offline activation.
            List<ProductLicense> prodLicenses = ReadCodeMeterLicenses(productName, cmMgr, baseProductFilter, 0, languageCode, null, true, localHostOnly, logger);
            licBinding.UpdateOrAddProductLicenses(prodLicenses, true);

            logger.Info("Update licenses.data from direkt UpdateTicket");
            logger.Info(string.Format("license.data stored in {0}", appDataPath));
            return licBinding.WriteLicensesToCryptedFile(cmMgr, baseProductFilter, appDataPath, 0, false);
        }

        public static ReturnCodeEnum ReturnCloudLicense(string serial, string ticketId)
        {
            // Only serials whose parsed container is a cloud container are accepted. Any other
            // serial returns WrongContainerType before the ticket is fetched.
            CmSerialHelper cmSerial = new CmSerialHelper(serial);
            if (!cmSerial.CloudContainer)
            {
                return ReturnCodeEnum.WrongContainerType;
            }

            SortedTicketInformationHelper ticketinformationhelper = SortedTicketInformationHelperUtilities.GetTicketData(null, ticketId, true);
            if (ticketinformationhelper == null)
            {
                return ReturnCodeEnum.TicketValidationError;
            }

            if (!ticketinformationhelper.IsValid)
            {
                ticketinformationhelper.TicketStatus = ReturnCodeEnum.TicketStatusError;
            }

            List<ProductName> products = ticketinformationhelper.GetAllProductNames();
            if (products.Count == 0)
            {
                return ReturnCodeEnum.InvalidProduct;
            }
            // The language is fixed to "ENG". The ticket is returned through the same rehost call
            // RehostTicket uses, in LicenseReturn mode.
            string language = "ENG";
            WibuWrapperParaObject wibuWrapperParam = new WibuWrapperParaObject(products[0], ticketinformationhelper, cmSerial, language)
            {
                TicketsWithLicenseIDs = new List<Tuple<JsonTicketInformation, string>>(),
                OfflineActivation = false,
                ActivationFileName = string.Empty,
                Parent = null,
                TicketMode = ActivationMode.LicenseReturn
            };
            if (EnterTicket.RehostTicket(ref wibuWrapperParam))
            {
                return ReturnCodeEnum.TicketOperationSuccess;
            }
            return ReturnCodeEnum.Cancel;
        }

        /// <summary>
        /// Like ReturnCloudLicense, it accepts cloud containers only, but it runs
        /// EnterTicket.UpdateTicket in LicenseUpdate mode.
        /// </summary>
        public static ReturnCodeEnum ActivateOrUpdateCloudLicense(string serial, string ticketId)
        {
            CmSerialHelper cmSerial = new CmSerialHelper(serial);
            if (!cmSerial.CloudContainer)
            {
                return ReturnCodeEnum.WrongContainerType;
            }

            SortedTicketInformationHelper ticketinformationhelper = SortedTicketInformationHelperUtilities.GetTicketData(null, ticketId, true);
            if (ticketinformationhelper == null)
            {
                return ReturnCodeEnum.TicketValidationError;
            }

            if (!ticketinformationhelper.IsValid)
            {
                ticketinformationhelper.TicketStatus = ReturnCodeEnum.TicketStatusError;
            }

            List<ProductName> products = ticketinformationhelper.GetAllProductNames();
            if (products.Count == 0)
            {
                return ReturnCodeEnum.InvalidProduct;
            }
            string language = "ENG";
            WibuWrapperParaObject wibuWrapperParam = new WibuWrapperParaObject(products[0], ticketinformationhelper, cmSerial, language)
            {
                TicketsWithLicenseIDs = new List<Tuple<JsonTicketInformation, string>>(),
                OfflineActivation = false,
                ActivationFileName = string.Empty,
                Parent = null,
                TicketMode = ActivationMode.LicenseUpdate
            };

            if (EnterTicket.UpdateTicket(ref wibuWrapperParam))
            {
                return ReturnCodeEnum.TicketOperationSuccess;
            }
            return ReturnCodeEnum.Cancel;
        }

        public static ReturnCodeEnum UpdateTicket(TicketStatusHolder ticketStatus)
        {
            // Updates from a status holder pass directUpdate false, so they skip the
            // borrowable-licence refusal below.
            return UpdateTicket(ticketStatus.Serial, ticketStatus.TicketId, ticketStatus.LiNo, false);
        }

        public static ReturnCodeEnum UpdateTicket(string _serial, string ticketId, string liNo)
        {
            // The plain three-argument call counts as a direct update and is subject to the
            // borrowable-licence refusal.
            return UpdateTicket(_serial, ticketId, liNo, true);
        }

        public static ReturnCodeEnum UpdateTicket(string _serial, string ticketId, string liNo, bool directUpdate)
        {
            CmSerialHelper cmSerial = new CmSerialHelper(_serial);
            SortedTicketInformationHelper ticketinformationhelper = SortedTicketInformationHelperUtilities.GetTicketData(null, ticketId, true);
            if (ticketinformationhelper == null)
            {
                return ReturnCodeEnum.TicketValidationError;
            }
            if (!ticketinformationhelper.IsValid)
            {
                ticketinformationhelper.TicketStatus = ReturnCodeEnum.TicketStatusError;
            }
            List<ProductName> products = ticketinformationhelper.GetAllProductNames();
            if (products.Count == 0)
            {
                return ReturnCodeEnum.InvalidProduct;
            }
            string language = "ENG";
            WibuWrapperParaObject wibuWrapperParam = new WibuWrapperParaObject(products[0], ticketinformationhelper, cmSerial, language)
            {
                TicketsWithLicenseIDs = new List<Tuple<JsonTicketInformation, string>>(),
                OfflineActivation = false,
                ActivationFileName = string.Empty,
                Parent = null,
                TicketMode = ActivationMode.LicenseUpdate
            };

            // A direct update of a ticket line that can be borrowed is refused with a warning box
            // and TicketOperationError, before EnterTicket is called.
            if (directUpdate && ticketinformationhelper.TicketLineIsBorrowable())
            {
                var text = Resources.UpdateDeniedForBorrowableLicenses;
                License localProduct = null;
                Misc.ShowMessageBoxWithOwner(null, text, Resources.MsgBoxCaption_Std, MessageBoxIcon.Exclamation, localProduct);
                return ReturnCodeEnum.TicketOperationError;
            }

            if (EnterTicket.UpdateTicket(ref wibuWrapperParam))
            {
                return ReturnCodeEnum.TicketOperationSuccess;
            }
            return ReturnCodeEnum.Cancel;
        }

        /// <summary>
        /// The licence file is rewritten only after a successful update, with a local-host-only
        /// container read. The result of that rewrite does not change the returned code.
        /// </summary>
        public static ReturnCodeEnum UpdateTicket(string serial, string ticketId, string liNo, string product, string mainVers, string languageCode)
        {
            ReturnCodeEnum result = UpdateTicket(serial, ticketId, liNo, true);
            if (result == ReturnCodeEnum.TicketOperationSuccess)
            {
                UpdateLicensesData(new ProductName(product), languageCode, mainVers, true, liNo);
            }
            return result;
        }

        public static ReturnCodeEnum AutoUpdateTicket(TicketStatusHolder ticketStatus)
        {
            return AutoUpdateTicket(ticketStatus.Serial, ticketStatus.TicketId, ticketStatus.LiNo);
        }

        /// <summary>
        /// Once the ticket has been fetched and names a product, this returns
        /// TicketOperationSuccess whatever EnterTicket.AutoUpdateTicket did, because its result is
        /// not examined.
        /// </summary>
        public static ReturnCodeEnum AutoUpdateTicket(string serial, string ticketId, string liNo)
        {
            SortedTicketInformationHelper ticketinformationhelper = SortedTicketInformationHelperUtilities.GetTicketData(null, ticketId, true);
            if (ticketinformationhelper == null)
            {
                return ReturnCodeEnum.TicketValidationError;
            }
            if (!ticketinformationhelper.IsValid)
            {
                ticketinformationhelper.TicketStatus = ReturnCodeEnum.TicketStatusError;
            }

            List<ProductName> products = ticketinformationhelper.GetAllProductNames();
            if (products.Count == 0)
            {
                return ReturnCodeEnum.InvalidProduct;
            }
            string language = "ENG";
            WibuWrapperParaObject wibuWrapperParam = new WibuWrapperParaObject(products[0], ticketinformationhelper, new CmSerialHelper(serial), language)
            {
                TicketsWithLicenseIDs = new List<Tuple<JsonTicketInformation, string>>(),
                OfflineActivation = false,
                ActivationFileName = string.Empty,
                Parent = null,
                TicketMode = ActivationMode.LicenseAutoUpdate
            };

            EnterTicket.AutoUpdateTicket(ref wibuWrapperParam);
            return ReturnCodeEnum.TicketOperationSuccess;
        }

        /// <summary>
        /// Because the simple overload reports success for any ticket that names a product, the
        /// licence file is rewritten in all those cases.
        /// </summary>
        public static ReturnCodeEnum AutoUpdateTicket(string serial, string ticketId, string liNo, string product, string mainVers, string languageCode)
        {
            ReturnCodeEnum result = AutoUpdateTicket(serial, ticketId, liNo);
            if (result == ReturnCodeEnum.TicketOperationSuccess)
            {
                UpdateLicensesData(new ProductName(product), languageCode, mainVers, true, liNo);
            }
            return result;
        }

        /// <summary>
        /// Sets OfflineActivation to true in LicenseUpdate mode and runs the activation progress
        /// dialog. It returns TicketOperationSuccess whenever the ticket was fetched and names a
        /// product.
        /// </summary>
        public static ReturnCodeEnum OfflineActivation(string serial, string ticketId, string liNo)
        {
            SortedTicketInformationHelper ticketinformationhelper = SortedTicketInformationHelperUtilities.GetTicketData(null, ticketId, true);
            if (ticketinformationhelper == null)
            {
                return ReturnCodeEnum.TicketValidationError;
            }
            if (!ticketinformationhelper.IsValid)
            {
                ticketinformationhelper.TicketStatus = ReturnCodeEnum.TicketStatusError;
            }

            List<ProductName> products = ticketinformationhelper.GetAllProductNames();
            if (products.Count == 0)
            {
                return ReturnCodeEnum.InvalidProduct;
            }
            string language = "ENG";
            WibuWrapperParaObject wibuWrapperParam = new WibuWrapperParaObject(products[0], ticketinformationhelper, new CmSerialHelper(serial), language)
            {
                TicketsWithLicenseIDs = new List<Tuple<JsonTicketInformation, string>>(),
                OfflineActivation = true,
                ActivationFileName = string.Empty,
                Parent = null,
                TicketMode = ActivationMode.LicenseUpdate
            };
            EnterTicket.StartActivationProgressDialog(ref wibuWrapperParam);
            

            return ReturnCodeEnum.TicketOperationSuccess;
        }

        /// <summary>
        /// After offline activation the licence file is rebuilt from a read of all servers, not
        /// only the local host.
        /// </summary>
        public static ReturnCodeEnum OfflineActivation(string serial, string ticketId, string liNo, string product, string mainVers, string languageCode)
        {
            ReturnCodeEnum result = OfflineActivation(serial, ticketId, liNo);
            if (result == ReturnCodeEnum.TicketOperationSuccess)
            {
                UpdateLicensesData(new ProductName(product), languageCode, mainVers, false, liNo);
            }
            return result;
        }

        /// <summary>
        /// Forwards with a null owner, so any box shown has no parent window.
        /// </summary>
        public static MessageItem ShowMessage(bool silent, MessageType msgType, string language, string[] args)
        {
            return ShowMessage(silent, msgType, language, args, null);
        }

        /// <summary>
        /// Translates the message into the requested language. The box is shown only when silent is
        /// false, but the translated item is returned either way so callers can use its text,
        /// caption and icon.
        /// </summary>
        public static MessageItem ShowMessage(bool silent, MessageType msgType, string language, string[] args, Control owner)
        {
            var messageTranslator = new MessageTranslator(language);
            var msgItem = messageTranslator.GetTranslatedMessageItem(msgType, args);
            if (!silent)
            {
                License l = null;
                Misc.ShowMessageBoxWithOwner(owner, msgItem.Text, msgItem.Caption, msgItem.BoxIcon, l);
            }
            return msgItem;
        }
        #region Logger

        /// <summary>
        /// Writes the call's arguments to the log only when logging is enabled. The two optional
        /// flags appear only when supplied, so calls that pass neither, such as ManageLicenses, log
        /// without those two lines.
        /// </summary>
        private static void LogCallArguments(Logger logger, string funcName, string product, string mainVers, string appDataPath, string language, uint moduleCodeFilter, bool? forceDialog = null, bool? forceRefresh = null)
        {
            if (logger.Enabled)
            {
                logger.Info("================= {0} =================", funcName);
                logger.Info("  product:          {0}", product);
                logger.Info("  mainVers:         {0}", mainVers);
                logger.Info("  appDataPath:      {0}", appDataPath);
                logger.Info("  language:         {0}", language);
                logger.Info("  moduleCodeFilter: {0}", moduleCodeFilter);
                if (forceDialog.HasValue)
                {
                    logger.Info("  forceDialog:      {0}", forceDialog);
                }
                if (forceRefresh.HasValue)
                {
                    logger.Info("  forceRefresh:     {0}", forceRefresh);
                }
            }
        }

        /// <summary>
        /// Used by the ticket methods to log serial, ticket ID and licence number in place of the
        /// path, language and filter arguments.
        /// </summary>
        private static void LogCallArguments(Logger logger, string funcName, string product, string serial, string ticketId, string liNo)
        {
            if (logger.Enabled)
            {
                logger.Info("================= {0} =================", funcName);
                logger.Info("  product:          {0}", product);
                logger.Info("  serial:           {0}", serial);
                logger.Info("  ticketID:         {0}", ticketId);
                logger.Info("  license ID:       {0}", liNo);
            }
        }
        #endregion Logger

        /// <summary>
        /// Every member has an explicit number, so inserting or reordering members does not change
        /// the value of existing ones.
        /// </summary>
        [Serializable]
        public enum MessageType
        {
            ProductVariantVerificationFailure = 0,
            FirmUpdateCounterVerificationFailure = 1,
            MaintenancePeriodVerificationFailure = 2,
            BaseItemLoginFailure = 3,
            DowngradeItemLoginFailure = 4,
            SuiteItemLoginFailure = 5,
            ErrorCodeText = 6,
            CertifiedTimeUpdateSuccess = 7,
            CertifiedTimeUpdateFailure = 8,
            CertifiedTimeVerificationFailure = 9,
            CertifiedTimeVerificationWarning = 10,
            ExpireDateVerificationFailure = 11,
            InstanceVerificationFailure = 12,
            InstanceVerificationProgNameFailure = 13,
            DamagedLicenseFailure = 14,
            DongleUnavailable = 15,
            NoValidLicenseAvailable = 16,
            LicenseExpiresInLessThenFourWeeksWarning = 17,
            DongleUnavailableWithArgs = 18,
        }

        /// <summary>
        /// Reads the licences matching the filter. With withGui it shows a modal progress dialog
        /// while the reader runs on a worker thread, and it returns null if the user cancels.
        /// Without a GUI it delegates to LicenseReader.ReadCodeMeterLicensesWithoutGui.
        /// </summary>
        private static List<ProductLicense> ReadCodeMeterLicenses(ProductName productName, CmManager cmMgr, ProductFilter baseProductFilter, uint moduleCodeFilter, string language, Control owner, bool withGui, bool localHostOnly, Logger logger)
        {
            if (productName == null)
            {
                throw new ArgumentNullException("productName");
            }
            ReadLicensesHelper reader = new ReadLicensesHelper(cmMgr, baseProductFilter, moduleCodeFilter, false, localHostOnly, new List<License>());

            if (withGui)
            {
                Func<List<ProductLicense>> readWithProgressDialog = () =>
                {
                    GUIHelper.TaskDialogWrapper.ProgressHandle progressHandle = new GUIHelper.TaskDialogWrapper.ProgressHandle(true);
                    // The read runs on the thread pool and marks the handle completed when it
                    // finishes. That completion is what closes the progress dialog with
                    // AutoClosed.
                    Task.Run(() =>
                    {
                        reader.ReadCodeMeterLicenses();
                        progressHandle.SetCompleted();
                    });

                    // This assigns the captured parameter. The InvokeRequired check below runs
                    // before the delegate, so it still uses the caller's owner.
                    if (owner == null)
                    {
                        owner = reader.OwnerHolder;
                    }

                    string superHeading = Resources.LicenseDialog_SearchLicensesExplanation;
                    string contentText = Resources.SearchAllLicenses;
                    string cancelText = Resources.Button_Cancel;
                    string title = Resources.LicenseDialog_license_management + String.Format(" - {0}", productName.ExternName);

                    // The reader is working in child thread in following code we need the access
                    // to the lists and content of the reader class. Reading freezed content from 
                    // a child thread brings here on slower machines and test PCs an error while
                    // accessing the reader list. We run the dialog until the search process is finished
                    // or the search should be aborted.

                    TaskDialogWrapper.VisionMessageDialogButton dialogResult =
                        TaskDialogWrapper.ShowVisionMessageDialog(
                            owner.Handle,
                            title,
                            TaskDialogWrapper.TaskDialogIcon.None,
                            contentText,
                            superHeading,
                            cancelText,  // "Cancel" button text.
                            null, // footer text
                            null, // text for verification check box (null for no check box)
                            null, // Radio button 1 text
                            null, // Radio button 2 text
                            null, // Radio button 3 text
                            null, // Radio button 4 text
                            progressHandle, // object to stop the Seacher process if cancel message send
                            /* time out */1000);
                    // Any other dialog outcome, such as cancelling, returns null. The callers in
                    // SelectLicenses treat null as "no licences read" and go on to the dialog.
                    if (dialogResult == TaskDialogWrapper.VisionMessageDialogButton.AutoClosed)
                    {
                        // Errors gathered by the reader are shown together in one box, separated
                        // by blank lines, and the licences that were found are still returned.
                        if (reader.Messages.Count > 0)
                        {
                            Misc.ShowMessageBoxWithOwner(owner, Resources.MsgBoxText_this_errors_occurred + "\n\n" + string.Join("\n\n", reader.Messages), Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, logger);
                        }
                        return reader.ProductLicenses;
                    }
                    else
                    {
                        return null;
                    }
                };

                logger.Info("Read the licenses before opening the dialog for product code {0}", baseProductFilter);
                List<ProductLicense> productLicenses;
                // The progress dialog is shown on the owner's UI thread when called from another
                // thread, and the list comes back as the Invoke result.
                if (owner != null && owner.InvokeRequired)
                {
                    productLicenses = (List<ProductLicense>)owner.Invoke(readWithProgressDialog);
                }
                else
                {
                    productLicenses = readWithProgressDialog();
                }
                return productLicenses;
            }
            logger.Info("Read the licenses without GUI for product code {0}", baseProductFilter);
            return LicenseReader.ReadCodeMeterLicensesWithoutGui(cmMgr, baseProductFilter, moduleCodeFilter);
        }
    }
}
