/*
 * A two-way check choice; Equal is 0 and the default.
 */
namespace LicenseManager
{
  public enum CheckTypeEnum
  {
    Equal,
    NotEqual,
  }
}
