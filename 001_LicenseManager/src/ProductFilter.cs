using System.Linq;

namespace LicenseManager
{
    /// <summary>
    /// Selects the licences of one product: the base product code, optionally a product variant
    /// (kept or excluded per VariantCheck) and a container ActId. Instances are compared by
    /// reference (SortedTicketInformationHelper compares with the StaticProductInformation
    /// statics), so == is not overloaded.
    /// </summary>
    public class ProductFilter
    {
        public ProductFilter(uint productCode, string productVariant, string productIntName, string productExtName,
            CheckTypeEnum variantCheck)
        {
            ProductCode = productCode;
            ProductVariant = productVariant;
            ProductIntName = productIntName;
            ProductExtName = productExtName;
            VariantCheck = variantCheck;
        }

        /// <summary>
        /// Copy, so callers may change ProductVariant, ActId and ModuleCodeFilter of their filter.
        /// </summary>
        public ProductFilter(ProductFilter other)
            : this(other.ProductCode, other.ProductVariant, other.ProductIntName, other.ProductExtName, other.VariantCheck)
        {
            ActId = other.ActId;
            ModuleCodeFilter = other.ModuleCodeFilter;
        }

        public uint ProductCode { get; }

        public string ProductIntName { get; }

        public string ProductExtName { get; }

        public CheckTypeEnum VariantCheck { get; }

        public string ProductVariant { get; set; }

        /// <summary>
        /// Null or empty accepts licences from containers of any ActId.
        /// </summary>
        public string ActId { get; set; }

        public uint ModuleCodeFilter { get; set; }

        /// <summary>
        /// True for the product code itself and its module codes, e.g. 20000..29999 for 20000.
        /// </summary>
        public bool InProductCodeRange(uint productCode)
        {
            return productCode / 10000 == ProductCode / 10000;
        }

        /// <summary>
        /// Like MatchesWithoutFileBinding, but a licence bound to a file belongs to another
        /// application and never matches.
        /// </summary>
        public bool MatchesWithFileBinding(License license)
        {
            return MatchesWithoutFileBinding(license) && string.IsNullOrEmpty(license.FileBinding);
        }

        public bool MatchesWithFileBinding(uint productCode, uint featureMap, DRAVOLIAEntryData entryData)
        {
            return productCode == ProductCode && VariantMatches(entryData.ProductVariant) &&
                   string.IsNullOrEmpty(entryData.FileBinding);
        }

        public bool MatchesWithoutFileBinding(License license)
        {
            return license.ProductCode == ProductCode && VariantMatches(license.ProductVariant) &&
                   (string.IsNullOrEmpty(ActId) || ActId == license.ActId);
        }

        /// <summary>
        /// The product code; log texts read "... for product code {0}".
        /// </summary>
        public override string ToString()
        {
            return ProductCode.ToString();
        }

        /// <summary>
        /// A licence may carry several variants separated by spaces; without a filter variant
        /// every licence passes.
        /// </summary>
        private bool VariantMatches(string variants)
        {
            if (ProductVariant == null)
            {
                return true;
            }
            bool contained = variants != null && variants.Split(' ').Contains(ProductVariant);
            return VariantCheck == CheckTypeEnum.Equal ? contained : !contained;
        }
    }
}
