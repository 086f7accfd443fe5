/*
 * Reader modes are numbered 0 to 3, and Standard is the zero default.
 */
namespace LicenseManager
{
  public enum LicenseReaderEnum
  {
    Standard,
    ProtectionOnly,
    VissimProtectionOnlyPreviewer,
    VissimProtectionOnlyDemo,
  }
}
