/*
 * Declares the command-line options read through the CommandLine library: a short product name
 * (-p/--product), a product main version kept as a string (-m/--mainVers), and the dialog language
 * (-l/--language), which defaults to "ENG".
 */
using System;
using CommandLine;

namespace LicenseManager
{
    public class LicenseAdminOptions
    {
        [Option(
             'p',
             "product",
             HelpText = "Short product name (e.g. 'VISUM')")]
        public string Product
        {
            get; set;
        }

        [Option(
             'm',
             "mainVers",
             HelpText = "Product Main Version (e.g. 150).")]
        public string MainVers
        {
            get; set;
        }

        [Option(
             'l',
             "language",
             Default = "ENG",
             HelpText = "Dialog language.")]
        public string Language
        {
            get; set;
        }
    }
}
