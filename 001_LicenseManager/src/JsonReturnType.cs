namespace LicenseManager
{
  /// <summary>
  /// Success is 0 and the default; every other member marks a failure.
  /// </summary>
  public enum JsonReturnType
  {
    Success,
    ClientError,
    TemporarilyUnreachable,
    ServerError,
    ServerNotFound,
    ServerFormatError,
    UnknownError,
    TransferConfirmationError,
    InvalidRaCFile,
    UnexpectedState,
  }
}
