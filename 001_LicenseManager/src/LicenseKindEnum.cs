/*
 * Two license kinds; Standard is 0 and thus the default.
 */
namespace LicenseManager
{
  public enum LicenseKindEnum
  {
    Standard,
    Academic,
  }
}
