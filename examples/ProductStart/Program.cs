/*
 * Runs the licence library's public entry points one after another, as a product would at start-up
 * and from its menu, and prints the result of each to the console. It first points the gateway and
 * the blocklist download at the server from the second argument or a local default, then selects
 * licences silently and with a dialog, opens licence management, asks whether a ticket has an
 * update and builds a message text.
 */
using System;
using System.IO;
using LicenseManager;

namespace ProductStart
{
    /// <summary> Calls the licence library as a product does at start-up and from its menu. </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            string ticket = args.Length > 0 ? args[0] : "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY";
            // The licence gateway and the blocklist download, as the product's own settings would set them.
            string gateway = args.Length > 1 ? args[1] : "http://127.0.0.1:8411/";
            // Both static settings are made before the first library call, because later calls
            // read them; WibuFunctionsWrapper, for one, builds each GatewayCall from
            // EnterTicket.UrlServer.
            LicenseManager.GUI.EnterTicket.UrlServer = gateway;
            CmManager.BlacklistUrl = gateway + "Blacklist.xml";
            string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DRAVOLIA Vision", "Visum 2024");

            var silent = LicenseSelector.SelectLicenses("VISUM", "240", dataPath, "ENG", false, false, 0, false, true, false);
            Console.WriteLine("SelectLicenses (silent): {0} {1} licence(s) {2}", silent.ReturnCode, silent.Licenses.Count, silent.ErrorMsg);

            // Differs from the silent call only in the eighth and tenth arguments, which change
            // from false to true.
            var dialog = LicenseSelector.SelectLicenses("VISUM", "240", dataPath, "ENG", false, false, 0, true, true, true);
            Console.WriteLine("SelectLicenses (dialog): {0} {1} licence(s) {2}", dialog.ReturnCode, dialog.Licenses.Count, dialog.ErrorMsg);

            Console.WriteLine("ManageLicenses: {0}", LicenseSelector.ManageLicenses("VISUM", "240", dataPath, "ENG", 0));
            Console.WriteLine("TicketUpdateAvailable: {0}", LicenseSelector.TicketUpdateAvailable("VISUM", "130-1234567", ticket, ""));

            var message = LicenseSelector.ShowMessage(true, LicenseSelector.MessageType.ErrorCodeText, "ENG", new[] { "200", "Access refused" });
            Console.WriteLine("ShowMessage: {0} | {1}", message.Caption, message.Text);
        }
    }
}
