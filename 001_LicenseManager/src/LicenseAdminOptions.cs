using System;
using CommandLine;
using CommandLine.Text;

namespace LicenseManager
{
    /// <summary>
    /// Options parsed by the CommandLine library; Product and MainVers stay null when not passed,
    /// Language falls back to the default value.
    /// </summary>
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
             DefaultValue = "ENG",
             HelpText = "Dialog language.")]
        public string Language
        {
            get; set;
        }

        [ParserState]
        public IParserState LastParserState { get; set; }


        /// <summary>
        /// Builds the help text and appends any parsing errors recorded in LastParserState, so it
        /// must stay attached to the parser state.
        /// </summary>
        [HelpOption]
        public string GetUsage()
        {
            return CommandLine.Text.HelpText.AutoBuild(this,
                (CommandLine.Text.HelpText current) => CommandLine.Text.HelpText.DefaultParsingErrorsHandler(this, current));
        }
    }
}
