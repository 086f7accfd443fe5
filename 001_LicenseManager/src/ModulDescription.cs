namespace LicenseManager
{
    /// <summary>
    /// Code and display name of a module item code. Product stays null and Code and Name stay
    /// unset when the code is not recognised.
    /// </summary>
    public class ModulDescription
    {
        public ModulDescription(ulong productItemCode)
        {
            ProductItemCode = productItemCode;
        }

        public ulong ProductItemCode { get; }

        public string Code { get; set; }

        public string Name { get; set; }

        public ProductFilter Product { get; set; }
    }
}
