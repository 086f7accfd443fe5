/*
 * Lets hashed collections treat two LiNoInfo records as equal only when all seven properties
 * match.
 */
using System.Collections.Generic;

namespace CommonDialogs.CommonDialogs
{
        public class LiNoInfoComparer : IEqualityComparer<LiNoInfo>
        {
            /// <summary>
            /// A null argument throws; strings and nullable dates compare by value.
            /// </summary>
            public bool Equals(LiNoInfo x, LiNoInfo y)
            {
                return x.LiNo == y.LiNo && x.PackageLiNo == y.PackageLiNo && x.FeatureMap == y.FeatureMap && x.ProductNo == y.ProductNo && x.LC_Item == y.LC_Item && x.MaintenanceDate == y.MaintenanceDate && x.Active == y.Active;
            }

            public int GetHashCode(LiNoInfo obj)
            {
            // Nulls hash like empty strings or DateTime.MinValue, so records that Equals matches
            // always hash alike.
            return ( (obj.LiNo ?? "").GetHashCode() ^ (obj.PackageLiNo ?? "").GetHashCode() ^ (obj.FeatureMap ?? "").GetHashCode() ^ (obj.ProductNo ?? "").GetHashCode() ^ (obj.LC_Item ?? "").GetHashCode() ^ (obj.MaintenanceDate ?? System.DateTime.MinValue).GetHashCode() ^ obj.Active.GetHashCode());
        }
        }


}
