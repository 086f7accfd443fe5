/*
 * NotChecked is 0, so a default value starts out unchecked.
 */
namespace LicenseManager
{
  public enum LicenseStatus
  {
    NotChecked,
    Verified,
    NotAvailable,
    Blocked,
  }
}
