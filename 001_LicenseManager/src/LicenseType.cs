namespace LicenseManager
{
    /// <summary>
    /// Values of the int License.LicenseType (a CmLicenseBorrowType); a network licence is held by
    /// a borrow server (1).
    /// </summary>
    public static class LicenseType
    {
        public const int LicenseTypeMulti = 1;
    }
}
