namespace LicenseManager
{
  /// <summary>
  /// Ok is 0 and the default; every other member marks a failure.
  /// </summary>
  public enum JsonReturnType
  {
    Ok,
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
