using LicenseManager.GUI;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CommandLine;

namespace LicenseManager
{
    internal static class LicenseManager
    {

        [DllImport("user32.dll")]
        private static extern bool SetProcessDPIAware();

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            LicenseAdminOptions options = new LicenseAdminOptions();

            bool isStartedByInstaller   = false;
            bool isStartedWithCmdOption = false;

            var cmm = new CmManager(null);

            // This makes the process DPI aware before any form is created (user32 exists on Windows only).
            if (Environment.OSVersion.Platform == PlatformID.Win32NT) {
                SetProcessDPIAware();
            }

            // The CodeMeter command-line tool's path from the settings; empty keeps its installation folder.
            if (!String.IsNullOrEmpty(Properties.Settings.Default.Cmu32Path)) {
                LicenseAdminDialog.Cmu32Path = Path.Combine(Application.StartupPath, Properties.Settings.Default.Cmu32Path);
            }

            // The licence gateway and the download addresses of version info and blocklist from the settings.
            EnterTicket.UrlServer = Properties.Settings.Default.GatewayUrl;
            CmManager.BlacklistUrl = Properties.Settings.Default.BlacklistUrl;
            CmManager.VersionInfoUrl = Properties.Settings.Default.VersionInfoUrl;

            // The version request starts before argument parsing so it can run while the tool
            // decides which path to take. Every branch passes this same task on.
            var versTask = cmm.ReadVersionInfoFromServer();

            if (new CommandLine.Parser(s => { s.CaseSensitive = false; s.HelpWriter = Console.Error; }).ParseArguments<LicenseAdminOptions>(args).WithParsed(o => options = o).Tag == CommandLine.ParserResultType.Parsed) {
                // The installer case needs both MainVers and Language. Product alone has no
                // effect, and if parsing fails every option is ignored and the full dialog opens.
                isStartedByInstaller   = !String.IsNullOrEmpty(options.MainVers) && !String.IsNullOrEmpty(options.Language);
                if (isStartedByInstaller) {
                    isStartedWithCmdOption = !String.IsNullOrEmpty(options.Product);
                }
            }

            if (isStartedWithCmdOption) {
                var logger = new Logger(options.Product);

                // Blacklist Datei
                var blacklistTask = cmm.ReadBlacklistFromServer(logger);

                // get external name
                string product = new ProductName(options.Product).ExternName;

                string prodVers = string.Format("{0} {1}", product, options.MainVers);
                // The data path ends in the external product name plus the main version. For
                // example "X 2024" gives AppData\DRAVOLIA Vision\X 2024.
                string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DRAVOLIA Vision", prodVers);

                LicenseSelector.OpenLicenseSelectionFromLicenseAdmin(null, product, dataPath, 
                    options.Language, "DRAVOLIA License Manager", versTask, blacklistTask);
            }
            else if (isStartedByInstaller) {
                // Keeps MainVers from its third character and appends "0", so MainVers must have
                // at least two characters or Substring throws. For example "2024" becomes "240".
                DRAVOLIAVisionInstallationsFinder found = new DRAVOLIAVisionInstallationsFinder(
                    options.MainVers.Substring(2) + "0", options.Language);

                // no products found - always open dialog
                if (found.Config.Products.Count == 0) {
                    var logger = new Logger(options.Product);
                    var blacklistTask = cmm.ReadBlacklistFromServer(null);

                    Application.Run(new LicenseAdminDialog(versTask, blacklistTask));
                }

                // one product found - no other product in dialog
                if (found.Config.Products.Count == 1) {
                    string dialogProduct = found.Config.Products[0].Name;

                    var logger = new Logger(dialogProduct);
                    // Blacklist Datei
                    var blacklistTask = cmm.ReadBlacklistFromServer(logger);

                    // get external name
                    string product      = new ProductName(dialogProduct).ExternName;

                    string prodVers         = string.Format("{0} {1}", product, options.MainVers);
                    string licensePath      = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DRAVOLIA Vision", prodVers);

                    LicenseSelector.OpenLicenseSelectionFromLicenseAdmin(null, product, licensePath,
                        options.Language, "DRAVOLIA License Manager", versTask, blacklistTask);
                }

                // open dialog with all products
                if (found.Config.Products.Count > 1) {
                    // This logger is never used, and the blocklist request gets null instead.
                    var logger        = new Logger(options.Product);
                    var blacklistTask = cmm.ReadBlacklistFromServer(null);

                    Application.Run(new LicenseAdminDialog(versTask, blacklistTask, found.Config));
                }
            }
            else {

                // read Blacklist from the server
                var blacklistTask = cmm.ReadBlacklistFromServer(null);

                LicenseAdminDialog dialog = new LicenseAdminDialog(versTask, blacklistTask);

                // The dialog only runs if CheckCfg returns true. Otherwise Main returns and the
                // process ends without showing a window.
                if (dialog.CheckCfg()) {
                    dialog.SetFirstLanguage();
                    Application.Run(dialog);
                }
            }
        }
    }
}
