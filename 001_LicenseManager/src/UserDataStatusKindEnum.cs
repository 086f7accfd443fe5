/*
 * Flags GetValueFromStatus reads from the user-data status digit.
 */
namespace LicenseManager
{
    public enum UserDataStatusKindEnum
    {
        LicenseIsUnprepared = 1,
        UseActivation = 2,        
        ActAsBorrowServerOnly = 3
    }
   
}
