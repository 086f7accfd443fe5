using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace LicenseManager
{
    /// <summary>
    /// What the licence dialog needs to know of the operating system. Other systems than Windows
    /// are neither a Windows Server nor a remote session.
    /// </summary>
    public static class OS
    {
        /// <summary>
        /// Windows names its edition in ProductOptions: "WinNT" for a workstation, "ServerNT" or
        /// "LanmanNT" for a server.
        /// </summary>
        public static bool IsWindowsServer()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return false;
            }
            var productType = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\ProductOptions", "ProductType", null) as string;
            return productType != null && productType != "WinNT";
        }

        public static bool IsRemoteSession()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT && SystemInformation.TerminalServerSession;
        }

        public static bool IsRemoteSessionOnWindowsServer()
        {
            return IsRemoteSession() && IsWindowsServer();
        }
    }
}
