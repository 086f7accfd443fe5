/*
 * Carries a license selection with a return code and message; the list constructor yields an Ok
 * result, the code constructor an empty list.
 */
using CommonDialogs;
using System.Collections.Generic;

namespace LicenseManager
{
    /// <summary> Contains the selection the user actually made. </summary>
    public class LicenseSelectionResult
    {
        public List<DRAVOLIALicensePath> Licenses { get; }

        public bool WarnIfCannotGetFirst { get; }

        public ReturnCodeEnum ReturnCode { get; private set; }

        public string ErrorMsg { get; private set; }

        public LicenseSelectionResult(List<DRAVOLIALicensePath> licenses)
        {
            Licenses = licenses;
            WarnIfCannotGetFirst = true;
            ReturnCode = ReturnCodeEnum.Ok;
            ErrorMsg = string.Empty;
        }

        /// <summary>
        /// Licenses is a new empty list, so callers can iterate it on failure; ErrorMsg stays null
        /// when no message is given.
        /// </summary>
        public LicenseSelectionResult(ReturnCodeEnum returnCode, string message = null)
        {
            Licenses = new List<DRAVOLIALicensePath>();
            WarnIfCannotGetFirst = true;
            ReturnCode = returnCode;
            ErrorMsg = message;
        }

        /// <summary>
        /// Only the code and message change, so licenses already held remain in the result.
        /// </summary>
        public void SetError(ReturnCodeEnum returnCode, string message = null)
        {
            ReturnCode = returnCode;
            ErrorMsg = message;
        }

    }
}
