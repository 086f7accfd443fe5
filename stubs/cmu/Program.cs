// Stand-in for the CodeMeter command-line tool: it edits the server search list in the registry and
// refuses every option that would add or remove licences (--import, --delete-*).
using System;
using Microsoft.Win32;

/// <summary>
/// Opens the 64-bit HKLM view and either deletes the search list or adds a numbered ServerN subkey
/// holding the address; it returns 0, 1 for a refused option and 2 otherwise.
/// </summary>
internal static class Program
{
    private const string SearchListKey = "SOFTWARE\\WIBU-SYSTEMS\\CodeMeter\\Server\\CurrentVersion\\ServerSearchList";

    private static int Main(string[] args)
    {
        string option = args.Length > 0 ? args[0] : string.Empty;
        using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
        {
            if (option == "--clear-serversearchlist")
            {
                hklm.DeleteSubKeyTree(SearchListKey, false);
                return 0;
            }
            if (option == "--add-server" && args.Length == 2)
            {
                using (var list = hklm.CreateSubKey(SearchListKey))
                using (var server = list.CreateSubKey("Server" + (list.SubKeyCount + 1)))
                {
                    server.SetValue("Address", args[1]);
                }
                return 0;
            }
        }
        if (option.StartsWith("--import") || option.StartsWith("--delete-"))
        {
            Console.Error.WriteLine("ERROR: " + option + " refused: this stand-in holds no licences and changes none.");
            return 1;
        }
        Console.Error.WriteLine("ERROR: unknown option '" + string.Join(" ", args) + "'.");
        return 2;
    }
}
