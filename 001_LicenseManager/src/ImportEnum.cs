/*
 * Import kinds are numbered 0 to 5, with Unknown last.
 */
namespace LicenseManager
{
  public enum ImportEnum
  {
    Update,
    Receipt,
    UpdateOrReceipt,
    Container,
    Credential,
    Unknown,
  }
}
