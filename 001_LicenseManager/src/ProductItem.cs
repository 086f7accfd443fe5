namespace LicenseManager
{
    /// <summary>
    /// A product of LicenseAdminConfig.xml: Name is the external name ("DRAVOLIA Visum"),
    /// CommonDialogsCode the short one ("Visum").
    /// </summary>
    public class ProductItem
    {
        public string Name { get; set; }

        public string CommonDialogsCode { get; set; }
    }
}
