namespace LicenseManager
{
    /// <summary>
    /// The container of an exported licence path.
    /// </summary>
    public class DRAVOLIABox
    {
        public uint SerialNumber;
        public ushort BoxMask;
        public uint FirmUpdateCounter;

        /// <summary>
        /// "mask-serial", as License.GetBoxSerial and CmContainer write it.
        /// </summary>
        public override string ToString()
        {
            return $"{BoxMask}-{SerialNumber}";
        }
    }
}
