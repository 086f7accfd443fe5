namespace LicenseManager
{
    /// <summary>
    /// A user-chosen licence name in LicenseNamesConfig.xml, found again by FeatureMap and Serial.
    /// </summary>
    public class ProductNameItem
    {
        public uint FeatureMap { get; set; }

        public string LicenseServer { get; set; }

        public string LicenseName { get; set; }

        public uint Serial { get; set; }
    }
}
