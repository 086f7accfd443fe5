/*
 * Borrow roles are numbered 0 to 2, and StandardLicense is the zero default.
 */
namespace LicenseManager
{
    public enum CmLicenseBorrowType
    {
        StandardLicense=0,
        BorrowServer,
        BorrowClient
    }
}
