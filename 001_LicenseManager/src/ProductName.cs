using System;
using System.Linq;

namespace LicenseManager
{
    /// <summary>
    /// Resolves a product given as "VISUM", "Visum" or "DRAVOLIA Visum" to its internal name (the
    /// key of License.DRAVOLIAProductFilters) and its external name. Unknown or null names do not
    /// throw; IsValid tells them apart.
    /// </summary>
    public class ProductName
    {
        private const string Prefix = "DRAVOLIA ";

        public ProductName(string product)
        {
            string name = (product ?? string.Empty).Trim();
            if (name.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase))
            {
                name = name.Substring(Prefix.Length).Trim();
            }
            InternName = name.ToUpperInvariant();
            // Viewer and previewers are licensed as Vissim and take its external name; products
            // without one (SAW, unknown names) keep the name as given.
            ExternName = IsValid() ? License.DRAVOLIAProductFilters[InternName].ProductExtName : null;
            if (ExternName == null && name.Length > 0)
            {
                ExternName = Prefix + name;
            }
        }

        public string InternName { get; }

        public string ExternName { get; }

        public bool IsViewerOrPreviewer
        {
            get
            {
                return new[] { StaticProductInformation.Viewer, StaticProductInformation.Previewer,
                               StaticProductInformation.PreviewerForVisum, StaticProductInformation.PreviewerForVistro }
                    .Any(filter => filter.ProductIntName == InternName);
            }
        }

        public bool IsValid()
        {
            return License.DRAVOLIAProductFilters.ContainsKey(InternName);
        }
    }
}
