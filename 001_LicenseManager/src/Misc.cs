using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace LicenseManager
{
    /// <summary>
    /// Helpers shared by the dialogs and the licence selection: message boxes, product filters,
    /// culture, version check and user rights.
    /// </summary>
    public static class Misc
    {
        /// <summary>
        /// Logs the text and shows it over the owner; an owner of another thread shows it through
        /// its own thread.
        /// </summary>
        public static void ShowMessageBoxWithOwner(IWin32Window owner, string text, string caption, MessageBoxIcon icon, Logger logger)
        {
            logger?.Info("MessageBox: " + text);
            if (owner is Control control && control.InvokeRequired)
            {
                control.Invoke(new Action(() => MessageBox.Show(owner, text, caption, MessageBoxButtons.OK, icon)));
            }
            else
            {
                MessageBox.Show(owner, text, caption, MessageBoxButtons.OK, icon);
            }
        }

        /// <summary>
        /// Logs into the log of the licence's product.
        /// </summary>
        public static void ShowMessageBoxWithOwner(IWin32Window owner, string text, string caption, MessageBoxIcon icon, License license)
        {
            ShowMessageBoxWithOwner(owner, text, caption, icon, new Logger(license?.ProductName));
        }

        /// <summary>
        /// Null or a text that is no unsigned number gives 0.
        /// </summary>
        public static uint ConvertToUInt(string value)
        {
            uint result;
            return uint.TryParse(value, out result) ? result : 0;
        }

        /// <summary>
        /// A copy of the product's filter, so the caller may change it. Throws
        /// KeyNotFoundException for a product that is not valid.
        /// </summary>
        public static ProductFilter GetBaseProductFilter(ProductName product, uint moduleCodeFilter = 0)
        {
            return new ProductFilter(License.DRAVOLIAProductFilters[product.InternName]) { ModuleCodeFilter = moduleCodeFilter };
        }

        /// <summary>
        /// Sets the culture of the calling thread from a three-letter code of
        /// Definitions.CiNameMapping; other codes give the fallback language.
        /// </summary>
        public static void SetCultureInfo(string threeLetterLanguage)
        {
            string cultureName;
            if (threeLetterLanguage == null || !Definitions.CiNameMapping.TryGetValue(threeLetterLanguage, out cultureName))
            {
                cultureName = Definitions.CiNameMapping[Definitions.FALLBACK_THREE_LETTER_WINDOWS_LANGUAGE_NAME];
            }
            var culture = new CultureInfo(cultureName);
            Thread.CurrentThread.CurrentUICulture = culture;
            Thread.CurrentThread.CurrentCulture = culture;
        }

        /// <summary>
        /// Waits for the version read from the server; when it is newer than this License Manager,
        /// offers to open the download page. A failed read tells the user nothing.
        /// </summary>
        public static void CheckVersionInfo(Control owner, Task<VersionInfo> versionInfo, string lmName, string language)
        {
            VersionInfo serverVersion;
            try
            {
                serverVersion = versionInfo?.Result;
            }
            catch (Exception)
            {
                return;
            }
            Version currentVersion = typeof(Misc).Assembly.GetName().Version;
            if (!IsNewerVersion(serverVersion, currentVersion))
            {
                return;
            }
            string link = !string.IsNullOrEmpty(serverVersion.DownloadLink) ? serverVersion.DownloadLink
                : language == "DEU" ? Definitions.DownloadPageDeu : Definitions.DownloadPage;
            string text = string.Format(SharedResources.Properties.Resources.MsgBoxText_NewVersionAvailable, lmName, ToVersion(serverVersion), currentVersion, link);
            if (MessageBox.Show(owner, text, lmName, MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
            {
                ShellOpen(link);
            }
        }

        /// <summary>
        /// True when the server version is higher than the current one, compared part by part
        /// (major, minor, build, revision).
        /// </summary>
        public static bool IsNewerVersion(VersionInfo serverVersion, Version currentVersion)
        {
            return serverVersion != null && ToVersion(serverVersion) > currentVersion;
        }

        public static bool UserIsAnAdmin()
        {
            using (var identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        /// <summary>
        /// True for an admin, and for a member of the administrators whose rights are held back
        /// until elevation (the group appears as a deny-only SID).
        /// </summary>
        public static bool UserCanGetElevatedRights()
        {
            if (UserIsAnAdmin())
            {
                return true;
            }
            string administrators = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null).Value;
            using (var identity = WindowsIdentity.GetCurrent())
            {
                return identity.Claims.Any(claim => claim.Type == ClaimTypes.DenyOnlySid && claim.Value == administrators);
            }
        }

        /// <summary>
        /// Tries to open the file for writing, or to create a file beside it when it does not
        /// exist yet.
        /// </summary>
        public static bool UserHasWriteAccess(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    using (new FileStream(path, FileMode.Open, FileAccess.Write)) { }
                }
                else
                {
                    string folder = Path.GetDirectoryName(path);
                    Directory.CreateDirectory(folder);
                    using (new FileStream(Path.Combine(folder, Path.GetRandomFileName()), FileMode.CreateNew, FileAccess.Write,
                               FileShare.None, 1, FileOptions.DeleteOnClose)) { }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Opens a URL or folder as the desktop does: through the shell on Windows; elsewhere (Mono,
        /// whose shell start fails for these) through the desktop's opener.
        /// </summary>
        public static void ShellOpen(string target)
        {
            Process.Start(Environment.OSVersion.Platform == PlatformID.Win32NT ? new ProcessStartInfo(target) { UseShellExecute = true }
                : new ProcessStartInfo("xdg-open", "\"" + target + "\"") { UseShellExecute = false });
        }

        private static Version ToVersion(VersionInfo versionInfo)
        {
            return new Version(versionInfo.Major, versionInfo.Minor, versionInfo.Build, versionInfo.Revision);
        }
    }
}
