/*
 * Pairs a language's display Name with a CommonDialogsCode string.
 */
namespace LicenseManager
{
    public class LanguageItem
    {
        public string Name
        {
            get; set;
        }

        public string CommonDialogsCode
        {
            get; set;
        }
    }
}
