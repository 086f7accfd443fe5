using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace LicenseManager
{
    /// <summary>
    /// A base licence with its modules, stored in licenses.data as the elements Product, Modules
    /// and ActId. An instance with Product == null stands for "not found".
    /// </summary>
    public class ProductLicense
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor.
        /// </summary>
        public ProductLicense()
        {
            Modules = new List<License>();
        }

        public ProductLicense(License product, string actId) : this()
        {
            Product = product;
            ActId = actId;
        }

        public License Product { get; set; }

        public List<License> Modules { get; set; }

        public string ActId { get; set; }

        [XmlIgnore]
        public bool Selected
        {
            get { return Product.Selected; }
            set { Product.Selected = value; }
        }

        public string ProductLicenseId => Product.ProductLicenseId;

        /// <summary>
        /// The module constructor of License has already linked the module to its base product.
        /// </summary>
        public void AddModule(License module)
        {
            Modules.Add(module);
        }

        public bool ContainsModule(uint moduleCode)
        {
            return Modules.Any(module => module.ProductCode == moduleCode);
        }

        /// <summary>
        /// The hash of the base licence, so a licence read again replaces its earlier entry.
        /// </summary>
        public override int GetHashCode()
        {
            return Product?.GetHashCode() ?? 0;
        }
    }
}
