/*
 * Holds one license record as mutable properties: a number, an optional package number, a feature
 * map, a product number, an item string, an optional maintenance date and an active flag. Three
 * constructors fill different subsets and give the rest fixed defaults.
 */
using System;

namespace CommonDialogs.CommonDialogs
{
    public class LiNoInfo
    {
        /// <summary>
        /// Leaves PackageLiNo and MaintenanceDate null and keeps the given item string.
        /// </summary>
        public LiNoInfo(string lino, string featureMap, string productNo, bool active, string lC_Item)
        {
            LiNo = lino;
            PackageLiNo = null;
            FeatureMap = featureMap;
            ProductNo = productNo;
            LC_Item = lC_Item;
            MaintenanceDate = null;
            Active = active;
        }
        /// <summary>
        /// Sets LC_Item to empty, not null, which matters because LiNoInfoComparer.Equals treats
        /// null and empty as different.
        /// </summary>
        public LiNoInfo(string lino, string featureMap, string productNo, bool active)
        {
            LiNo = lino;
            FeatureMap = featureMap;
            PackageLiNo = null;
            ProductNo = productNo;
            LC_Item = string.Empty;
            MaintenanceDate = null;
            Active = active;
        }

        /// <summary>
        /// This is the only constructor that sets PackageLiNo and MaintenanceDate, and it also sets
        /// LC_Item to empty.
        /// </summary>
        public LiNoInfo(string lino, string featureMap, string productNo, DateTime? maintenanceDate, bool active, string packageLiNo)
        {
            LiNo = lino;
            PackageLiNo = packageLiNo;
            FeatureMap = featureMap;
            ProductNo = productNo;
            LC_Item = string.Empty;
            Active = active;
            MaintenanceDate = maintenanceDate;
        }

        public string LiNo { get; set; }
        public string PackageLiNo { get; set; }
        public string FeatureMap { get; set; }
        public string ProductNo { get; set; }
        public string LC_Item { get; set; }
        public DateTime? MaintenanceDate { get; set; }
        public bool Active { get; set; }
    }

}
