namespace LicenseManager
{
  /// <summary>
  /// LicenseIsUnprepared is 0 and the default state.
  /// </summary>
  public enum UserDataStatusKindEnum
  {
    LicenseIsUnprepared,
    UseActivation,
    ActAsBorrowServerOnly,
  }
}
