/*
 * Statuses are stored as uint and start at 1; Returned and Deleted share 3 and cannot be told
 * apart.
 */
namespace LicenseManager
{
    public enum CmBoxEntry2Status : uint
    {
        Enabled = 1,
        Disabled = 2,
        Returned = 3,
        Deleted = 3,
        Expired = 4
    }
}
