/*
 * Activation modes numbered 0 to 6, with Unknown last at 6.
 */
namespace LicenseManager
{
  public enum ActivationMode
  {
    LicenseActivation,
    LicenseUpdate,
    LicenseAutoUpdate,
    LicenseReturn,
    LicenseContinue,
    ActivationWizard,
    Unknown,
  }
}
