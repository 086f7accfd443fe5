/*
 * Runs a license update for a ticket through a modal progress dialog. The first overload marks an
 * existing WibuWrapperParaObject for license update, shows ActivationProgressDialog on it and
 * returns the dialog's ActionResult once it closes. The second overload builds that object from a
 * serial string and a ticket id, then passes it to EnterTicket.UpdateTicket and turns the boolean
 * outcome into a ReturnCodeEnum.
 */
using LicenseManager.GUI;
using System.Collections.Generic;

namespace LicenseManager
{
    class LicenseActivator
    {
        /// <summary>
        /// TicketMode is set before the dialog is built because the dialog receives the same object
        /// by reference; ShowDialog blocks until the dialog closes, so ActionResult is read only
        /// after the activation has finished or been abandoned.
        /// </summary>
        public static bool UpdateTicket(ref WibuWrapperParaObject wibuWrapperParaObject)
        {
            wibuWrapperParaObject.TicketMode = ActivationMode.LicenseUpdate;

            LicenseManager.GUI.ActivationProgressDialog dialog =
                new LicenseManager.GUI.ActivationProgressDialog(ref wibuWrapperParaObject);

            dialog.ShowDialog();

            return dialog.ActionResult;
        }


        /// <summary>
        /// Returns TicketOperationError when no ticket data is found for ticketId, InvalidProduct
        /// when the ticket lists no products, TicketOperationSuccess when the update reports true,
        /// and Cancel for every other outcome.
        /// </summary>
        public static ReturnCodeEnum UpdateTicket(string _serial, string ticketId, string liNo, bool directUpdate)
        {
            CmSerialHelper serialHelper = new CmSerialHelper(_serial);

            SortedTicketInformationHelper sortedTicketInformation
                = SortedTicketInformationHelperUtilities.GetTicketData(null, ticketId, true);

            if (sortedTicketInformation == null)
            {
                return ReturnCodeEnum.TicketOperationError;
            }

            List<ProductName> productNames = sortedTicketInformation.GetAllProductNames();

            if (productNames.Count == 0)
            {
                return ReturnCodeEnum.InvalidProduct;
            }

            // Only the first product name of the ticket is used; the object is set up for online
            // activation with no activation file, no parent window and the "ENG" language.
            WibuWrapperParaObject wibuWrapperParaObject = new WibuWrapperParaObject(productNames[0], sortedTicketInformation, serialHelper, "ENG")
            {
                TicketsWithLicenseIDs = new List<System.Tuple<JsonTicketInformation, string>>(),
                OfflineActivation = false,
                ActivationFileName = string.Empty,
                Parent = null,
                TicketMode = ActivationMode.LicenseUpdate
            };

            if (EnterTicket.UpdateTicket(ref wibuWrapperParaObject))
            {
                return ReturnCodeEnum.TicketOperationSuccess;
            }
            else
            {
                return ReturnCodeEnum.Cancel;
            }
        }
    }
}
