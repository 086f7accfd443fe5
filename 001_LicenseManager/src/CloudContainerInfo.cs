/*
 * Keeps a list of cloud containers with two long performance indicator values; the constructor
 * starts the list empty and both values at zero.
 */
using System.Collections.Generic;

namespace LicenseManager
{
    public class CloudContainerInfo
    {
        public List<CmContainer> CloudContainerList { get; }
        public long PerformanceIndicatorListAllCloudContainer { get; set; }
        public long PerformanceIndicatorCheckCloudContainerStatus { get; set; }
        public CloudContainerInfo()
        {
            CloudContainerList = new List<CmContainer>();
            PerformanceIndicatorListAllCloudContainer = 0L;
            PerformanceIndicatorCheckCloudContainerStatus = 0L;
        }
    }
}
