/*
 * Describes a host entry with a search address and port, shown by its Name wherever ToString is
 * called.
 */
namespace LicenseManager
{
    public class HostingItem
    {
        public string Name
        {
            get; set;
        }

        public string SearchAdress
        {
            get; set;
        }

        public int Port
        {
            get; set;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
