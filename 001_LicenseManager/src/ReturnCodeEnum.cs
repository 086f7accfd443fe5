/*
 * Result codes with explicit values: Ok is 0, Cancel is 1, Undefined is 9, and 10 to 31 cover
 * specific outcomes.
 */
namespace LicenseManager
{
  public enum ReturnCodeEnum
  {
    Ok = 0,
    Cancel = 1,
    /// <summary>
    /// Values 2 to 8 match no member, so casting them gives an unnamed value.
    /// </summary>
    Undefined = 9,
    InvalidProduct = 10,
    NoCmBoxFound = 11,
    InvalidLicenseData = 12,
    NoLicenseFound = 13,
    CannotUpdateProgData = 14,
    NoUpdateAvailable = 15,
    TicketStatusError = 16,
    /// <summary>
    /// Codes above 10 are not all failures: TicketOperationSuccess and the TicketIs states report
    /// outcomes.
    /// </summary>
    TicketOperationSuccess = 17,
    TicketOperationError = 18,
    TicketIsDamaged = 19,
    TicketIsBlocked = 20,
    TicketIsAutoUpdateable = 21,
    TicketIsActivateable = 22,
    TicketIsNeedsConfirmation = 23,
    TicketIsRehostable = 24,
    TicketIsFreeToActivate = 25,
    TicketIsNotFreeToActivate = 26,
    TicketHasWrongProductFamily = 27,
    TicketHasWrongLiNo = 28,
    TicketHasNoLiNo = 29,
    TicketValidationError = 30,
    WrongContainerType = 31,
  }
}
