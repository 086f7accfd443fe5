using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace LicenseManager.Utils
{
    /// <summary>
    /// A message translator class. Used to translate the messages.
    /// </summary>
    internal class MessageTranslator
    {
        // Init the message items
        Dictionary<LicenseSelector.MessageType, MessageItem> _messageItems;

        #region Construction

        /// <summary>
        /// Create a new MessageTranslation class.
        /// </summary>
        /// <param name="language"> The language the messages should be given is.</param>
        public MessageTranslator(string language)
        {
            // the culture is set and the messages initiated
            Misc.SetCultureInfo(language);
            // Misc.SetCultureInfo runs first so the resource strings read while building the table
            // come in the requested language; swapping these two lines would lock every text to
            // the previous culture.
            this.InitMessageItems();
        }

        #endregion Construction

        #region Methods
        /// <summary>
        /// Gets a new translated message item.
        /// </summary>
        /// <param name="msgType">The message type to get the message item for.</param>
        /// <param name="args">Possible optional arguments which gets inserted into placeholders within the message. Can be null.</param>
        /// <returns>Returns a new message item. Unknown message types get a generic error message.</returns>
        public MessageItem GetTranslatedMessageItem(LicenseSelector.MessageType msgType, string[] args = null)
        {
            MessageItem rawMessageItem;
            try
            {
                // The indexer throws KeyNotFoundException for a type with no entry; the catch
                // turns that into the generic unknown-message text instead of letting it reach the
                // dialog.
                rawMessageItem = _messageItems[msgType];
            }
            catch (Exception)
            {
                // The fallback text still passes through GetMessageText below, so any placeholders
                // it holds are filled like the others.
                rawMessageItem = new MessageItem(SharedResources.Properties.Resources.MsgBoxText_unknown_msg_text, MessageBoxIcon.Error);
            }
            // A new item is built on every call, so formatting with args never changes the shared
            // entry in the table.
            return new MessageItem(this.GetMessageText(rawMessageItem.Text, args), rawMessageItem.BoxIcon);
        }

        /// <summary>
        /// Gets the message text out of a raw string and its arguments and inserts them in a placeholder within the raw message.
        /// </summary>
        /// <param name="baseText"> The raw message.</param>
        /// <param name="args"> The arguments for the placeholder.</param>
        private string GetMessageText(string baseText, string[] args = null)
        {
            // Counts every {n} occurrence, not distinct indices, so "{0} {0}" counts as two and
            // gets one padded argument more than it needs.
            Regex regex = new Regex(@"\{\d+\}");
            int placeholderCount = regex.Matches(baseText).Count;
            List<string> fargs = new List<string>();
            if (args != null)
            {
                fargs.AddRange(args);
            }
            // String.Format throws FormatException when a placeholder index is at or past the
            // argument count; padding with "???" keeps short or null args from failing. Example:
            // text with {0} and {1}, args ["A"] gives ["A", "???"].
            while (placeholderCount > fargs.Count)
            {
                fargs.Add("???"); // to avoide overflow exceptions
            }
            // Padding only covers the count of matches; a text using {3} with a single placeholder
            // still gets just one argument and would throw here.
            return String.Format(baseText, fargs.ToArray());
        }

        /// <summary>
        /// Initialize the the message items. Declaration what message has which message type.
        /// </summary>
        private void InitMessageItems()
        {
            // Every text is read once here under the culture set in the constructor; changing the
            // culture later does not change these texts.
            _messageItems = new Dictionary<LicenseSelector.MessageType, MessageItem>()
                {
                    {LicenseSelector.MessageType.ProductVariantVerificationFailure, new MessageItem(SharedResources.Properties.Resources.MsgBoxText_ProductVariantVerificationFailure, MessageBoxIcon.Error)},
                    {LicenseSelector.MessageType.FirmUpdateCounterVerificationFailure, new MessageItem(SharedResources.Properties.Resources.MsgBoxText_FirmUpdateCounterVerificationFailure, MessageBoxIcon.Information)},
                    {LicenseSelector.MessageType.MaintenancePeriodVerificationFailure, new MessageItem(SharedResources.Properties.Resources.MsgBoxText_MaintenancePeriodVerificationFailure, MessageBoxIcon.Error)},
                    {LicenseSelector.MessageType.BaseItemLoginFailure, new MessageItem(SharedResources.Properties.Resources.MsgBoxText_BaseItemLoginFailure, MessageBoxIcon.Error)},
                    {LicenseSelector.MessageType.DowngradeItemLoginFailure, new MessageItem(SharedResources.Properties.Resources.MsgBoxText_DowngradeItemLoginFailure, MessageBoxIcon.Error)},
                    {LicenseSelector.MessageType.SuiteItemLoginFailure, new MessageItem(SharedResources.Properties.Resources.MsgBoxText_SuiteItemLoginFailure, MessageBoxIcon.Error)},
                    {   LicenseSelector.MessageType.ErrorCodeText, new MessageItem(SharedResources.Properties.Resources.MsgBoxText_ErrorCodeText, MessageBoxIcon.Error)},
                    {LicenseSelector.MessageType.CertifiedTimeUpdateSuccess, new MessageItem(SharedResources.Properties.Resources.MsgBoxText_CertifiedTimeUpdateSuccess, MessageBoxIcon.Information)},
                    {LicenseSelector.MessageType.CertifiedTimeUpdateFailure, new MessageItem(SharedResources.Properties.Resources.MsgBoxText_CertifiedTimeUpdateFailure, MessageBoxIcon.Error)},
                    {LicenseSelector.MessageType.CertifiedTimeVerificationFailure, new MessageItem(SharedResources.Properties.Resources.MsgBoxText_CertifiedTimePeriodVerificationFailure +  "\n\n" + SharedResources.Properties.Resources.MsgBoxText_CertifiedTimeVerificationHint, MessageBoxIcon.Error)},
                    {LicenseSelector.MessageType.CertifiedTimeVerificationWarning, new MessageItem(SharedResources.Properties.Resources.MsgBoxText_CertifiedTimeVerificationWarning + "\n\n" + SharedResources.Properties.Resources.MsgBoxText_CertifiedTimeVerificationHint, MessageBoxIcon.Warning)},
                    {LicenseSelector.MessageType.ExpireDateVerificationFailure, new MessageItem(SharedResources.Properties.Resources.MsgBoxText_ExpireDateVerificationFailure, MessageBoxIcon.Error)},
                    {LicenseSelector.MessageType.InstanceVerificationFailure, new MessageItem(SharedResources.Properties.Resources.MsgBoxText_InstanceRestrictionVerificationFailure, MessageBoxIcon.Error)},
                    {LicenseSelector.MessageType.InstanceVerificationProgNameFailure, new MessageItem(SharedResources.Properties.Resources.MsgBoxText_InstanceRestrictionProgNameVerificationFailure, MessageBoxIcon.Error)},
                      {LicenseSelector.MessageType.DamagedLicenseFailure, new MessageItem(SharedResources.Properties.Resources.MsgBoxText_DamagedLicenseFailure, MessageBoxIcon.Error)},
                    {LicenseSelector.MessageType.DongleUnavailable, new MessageItem(SharedResources.Properties.Resources.MsgBoxText_DongleUnavailable, MessageBoxIcon.Error)},
                    {LicenseSelector.MessageType.NoValidLicenseAvailable, new MessageItem(SharedResources.Properties.Resources.MsgBoxText_NoValidLicenseAvailable, MessageBoxIcon.Error)},
                    {LicenseSelector.MessageType.LicenseExpiresInLessThenFourWeeksWarning, new MessageItem(SharedResources.Properties.Resources.MsgBoxText_LicenseExpiresInLessThenFourWeeksWarning, MessageBoxIcon.Warning)},
                    {LicenseSelector.MessageType.DongleUnavailableWithArgs, new MessageItem(SharedResources.Properties.Resources.MsgBoxText_DongleUnavailableWithArgs, MessageBoxIcon.Error)},
                };
        }

        #endregion Methods
    }
}
