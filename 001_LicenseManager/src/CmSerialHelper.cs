namespace LicenseManager
{
    /// <summary>
    /// Helper class for splitting different kind of Serial numbers appearing as: 
    ///    256-100455 63-100456
    /// </summary>
    public class CmSerialHelper
    {
        public bool IsValid = false;

        public ushort Mask = 0;
        public uint Serial = 0;
        public uint ExtSerial = 0;

        public string MaskStr = null;
        public string SerialStr = null;
        public string ExtSerialStr = null;

        public string SerialFullStr = null;
        public string CloudSerialFullStr = null;

        /// <summary>
        /// Splits the supplied serial into its components
        /// </summary>
        /// <param name="serial">Serial number like 256-100455</param>
        public CmSerialHelper(string serial)
        {
            // ignore manufacturer and finn information that are added to serial number
            serial = serial.Replace(string.Format("_{0}", Definitions.FIRM_CODE_2015), "").Replace(string.Format("_{0}", Definitions.FIRM_CODE), "");

            // split serial number if given
            string[] serialSplit = serial.Split('-');

            // cloud container
            if (3 == serialSplit.Length)
            {
                try
                {
                    Mask = ushort.Parse(serialSplit[0]);
                    Serial = uint.Parse(serialSplit[1]);
                    ExtSerial = uint.Parse(serialSplit[2]);
                }
                catch (System.Exception)
                {
                    Mask = 0;
                    Serial = 0;
                    ExtSerial = 0;
                }
            }
            else if (2 == serialSplit.Length)
            {
                try
                {
                    Mask = ushort.Parse(serialSplit[0]);
                    Serial = uint.Parse(serialSplit[1]);
                    ExtSerial = 0;
                }
                catch (System.Exception)
                {
                    Mask = 0;
                    Serial = 0;
                    ExtSerial = 0;
                }
            }
            else // serial number without product so keep all zero
            {

                Mask = 0;
                Serial = 0;
                ExtSerial = 0;
            }

            // all as string variables for convenience
            MaskStr = Mask.ToString();
            // ExtSerialStr is never assigned, so it stays null; the extended serial appears only
            // in CloudSerialFullStr.
            SerialStr = Serial.ToString();

            SerialFullStr = MaskStr + "-" + SerialStr;
            // CloudSerialFullStr is set only for mask 140 and stays null otherwise.
            if (CloudContainer)
            {
                CloudSerialFullStr = string.Format("{0}-{1}-{2}",
                           MaskStr,
                           SerialStr,
                           ExtSerial);
            }
            // A serial is valid only when both mask and serial are non-zero; "0-5" and "abc" are
            // both invalid.
            if ((Mask != 0) && (Serial != 0))
            {
                IsValid = true;
            }
        }
        
        /// <summary>
        /// Is it a cloud container
        /// </summary>
        public bool CloudContainer
        {
            get { if (Mask == Definitions.CmBoxMaskCMCloud) return true; return false; }
        }

        /// <summary>
        /// Is it an activation container
        /// </summary>
        public bool ActContainer
        {
            get { if (Mask == Definitions.CmBoxMaskUFC) return true; return false; }
        }

        /// <summary>
        /// Is it any CmStick
        /// </summary>
        public bool CmDongle
        {
            get { if ((Mask == 1) || (Mask == 2) || (Mask == 3) || (Mask == 4)) return true; return false; }
        }

        /// <summary>
        /// Is it any CmStick
        /// </summary>
        public bool ThirdGenOrNewer
        {
            // Same test as CmDongle and IsCmStick: masks 1 to 4.
            get { if ((Mask == 1) || (Mask == 2) || (Mask == 3) || (Mask == 4)) return true; return false; }
        }

        /// <summary>
        /// Is it a 130 container
        /// </summary>
        public bool IsSoftContainer
        {
            get { return Mask == Definitions.CmBoxMaskUFC; }
        }

        /// <summary>
        /// Is it a 140 container
        /// </summary>
        public bool IsCloudContainer
        {
            get { return Mask == Definitions.CmBoxMaskCMCloud; }
        }

        public bool IsCmStick
        {
            get { return Mask == 1 || Mask == 2 || Mask == 3 || Mask == 4; }
        }

        public bool IsFirstGenContainer
        {
            get { return Mask == 1; }
        }

        public bool IsSecondGenContainer
        {
            get { return Mask == 2; }
        }

        public bool IsThirdGenContainer
        {
            get { return Mask == 3; }
        }

        public bool IsForthGenOrNewerContainer
        {
            // True for every mask except 1, 2, 3, 130 and 140, so it includes mask 4 as well as
            // mask 0 from an invalid serial.
            get { return !(IsSoftContainer || IsCloudContainer || IsFirstGenContainer || IsSecondGenContainer || IsThirdGenContainer); }
        }
    }
   
}
