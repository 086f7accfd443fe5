using CodeMeter;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LicenseManager
{
    /// <summary>
    /// Some convenience methods for codemeter functionality
    /// </summary>
    public class CodeMeterTools
    {
        /// <summary>
        /// Is there any license available of the specific product on that local host of a CmServer
        /// </summary>
        /// <param name="product"></param>
        /// <param name="instanceCreation"></param>
        /// <param name="server"></param>
        public static long GetNumProvidedLicenses(string product, DateTime instanceCreation, string server = null)
        {
            // Returns the summed quantity, or -1 for an unknown product, -2 when the server list
            // cannot be obtained, and -3 when reading boxes or entries fails.
            ProductFilter productFilter;

            long numLicenses = 0;

            var servers = new List<string>(); // server list pool

            try
            {
                productFilter = Misc.GetBaseProductFilter(new ProductName(product));
            }
            catch (Exception)
            {
                return -1;
            }

            try
            {
                //  Is there a server to ask given?
                if (server != null)
                {
                    // A given server is the only one queried; a null server means every server
                    // CodeMeter reports.
                    servers.Add(NormalizeServer(server));
                }
                else
                {
                    //  Otherwise ask all reachable servers
                    servers.AddRange(CmMgr.GetServerNames());
                }
            }
            catch (Exception)
            {
                return -2;
            }
            
            try
            {
                foreach (var serverIp in servers)
                {
                    foreach (var cmBox in CmMgr.GetBoxes(serverIp))
                    {
                        // Entries are read separately for firm codes 100321 and 6000459, and for
                        // 6000459 also the Suite product code, so one container may contribute
                        // several quantities.
                        foreach (var boxEntry in CmMgr.GetBoxEntries(cmBox, serverIp, productFilter, 100321u)
                            .Where(boxEntry => IsValidProductLicense(boxEntry, productFilter.ProductCode, instanceCreation)))
                        {
                            var cmProduct = new CmProduct(boxEntry, cmBox, CmMgr);
                            // Unused licenses contribute 0 because CmProduct zeroes their
                            // quantity.
                            numLicenses += cmProduct.LicenseQuantity;
                        }


                        foreach (var boxEntry in CmMgr.GetBoxEntries(cmBox, serverIp, productFilter, 6000459u)
                            .Where(boxEntry => IsValidProductLicense(boxEntry, productFilter.ProductCode, instanceCreation)))
                        {
                            var cmProduct = new CmProduct(boxEntry, cmBox, CmMgr);
                            numLicenses += cmProduct.LicenseQuantity;
                        }

                        // This reuses the base product filter while matching the Suite code, so
                        // only Suite entries that this filter returns are counted.
                        foreach (var boxEntry in CmMgr.GetBoxEntries(cmBox, serverIp, productFilter, 6000459u)
                            .Where(boxEntry => IsValidProductLicense(boxEntry, StaticProductInformation.Suite.ProductCode, instanceCreation)))
                        {
                            var cmProduct = new CmProduct(boxEntry, cmBox, CmMgr);
                            numLicenses += cmProduct.LicenseQuantity;
                        }

                    }
                }
            }
            catch (Exception)
            {
                return -3;
            }

            return numLicenses;

        }

        /// <summary>
        /// Get the names of all reachable CodeMeter servers
        /// </summary>
        /// <returns></returns>
        public static List<string> GetVisibleServers()
        {
            return CmMgr.GetServerNames().ToList();
        }


        /// <summary>
        /// Get all cm boxes using name (@localhost or IP Address 1.2.3.4) of the server that they are connected to
        /// </summary>
        /// <param name="serverName"></param>
        /// <returns></returns>
        public static List<string> GetCmBoxIds(string serverName)
        {
            // Ids are formatted "mask-serial", the same shape CmSerialHelper parses.
            return CmMgr.GetBoxes(NormalizeServer(serverName)).Select(box => string.Format("{0}-{1}", box.BoxMask, box.SerialNumber)).ToList();
            
        }

        /// <summary>
        /// Allocates a handle to a product item (application). Based on that
        /// handle license entries are locked for that product item in 
        /// the cm box. In the end handle allocation is the way to short lived
        /// lock on a cm license
        /// 
        /// Long term product item handles are used for the visum maint.
        /// agreement feature thus saying that licenses of that product 
        /// item are locked/unlocked and never released
        /// </summary>
        /// <param name="licenseServer"></param>
        /// <param name="boxMask"></param>
        /// <param name="serialNumber"></param>
        /// <param name="productItemCode"></param>
        /// <param name="productItemRef"></param>
        /// <param name="firmCode"></param>
        /// <returns></returns>
        public static HCMSysEntry CMLoginBaseProductItem(string licenseServer, ushort boxMask, uint serialNumber, uint productItemCode, uint productItemRef, uint firmCode)
        {
            var cmMgr = new CmManager();

            return cmMgr.AllocateHandle(NormalizeServer(licenseServer), boxMask, serialNumber, productItemCode, productItemRef, firmCode);
            
        }

        /// <summary>
        /// See @CmMgr.ReleaseHandle
        /// 
        /// Calls the codemeter api function 
        /// </summary>
        /// <param name="productItemAllocationHandle"></param>
        /// <returns></returns>
        public static int CMLogout(HCMSysEntry productItemAllocationHandle)
        {
            var cmMgr = new CmManager();
            return cmMgr.ReleaseHandle(productItemAllocationHandle);
        }

        /// <summary>
        /// See @CmMgr.UpdateCertifiedTime
        /// 
        /// Calls the codemeter api function 
        /// </summary>
        /// <param name="licenseServer"></param>
        /// <param name="boxMask"></param>
        /// <param name="serialNumber"></param>
        /// <param name="firmCode"></param>
        /// <returns></returns>
        public static bool CMUpdateCertifiedTime(string licenseServer, ushort boxMask, uint serialNumber, uint firmCode)
        {
            var cmMgr = new CmManager();
            return cmMgr.UpdateCertifiedTime(NormalizeServer(licenseServer), boxMask, serialNumber, firmCode);
        }


        /// <summary>
        /// Get the firmupdatecounter of a box
        /// </summary>
        public static uint CMGetFirmUpdateCounter(string licenseServer, ushort boxMask, uint serialNumber, uint firmCode)
        {
            var cmMgr = new CmManager();
            var box = cmMgr.GetBox(NormalizeServer(licenseServer), boxMask, serialNumber, firmCode);

            if (null != box)
            {
                return cmMgr.GetFirmUpdateCounter(NormalizeServer(licenseServer), box, firmCode);
            }
            else
            {
                // A container that cannot be found yields 0, the same as a real counter of 0.
                return 0;
            }
        }

        /// <summary>
        /// See @CmBoxTime.Check
        /// </summary>
        /// <param name="licenseServer"></param>
        /// <param name="boxMask"></param>
        /// <param name="serialNumber"></param>
        /// <param name="firmCode"></param>
        /// <param name="certifiedTime"></param>
        /// <param name="boxTime"></param>
        /// <param name="systemTime"></param>
        /// <returns></returns>
        public static bool CMGetBoxTimes(string licenseServer, ushort boxMask, uint serialNumber, uint firmCode, out DRAVOLIATime certifiedTime, out DRAVOLIATime boxTime, out DRAVOLIATime systemTime)
        {
            var cmMgr = new CmManager();
            var cmBoxTime = cmMgr.GetBoxTimes(NormalizeServer(licenseServer), boxMask, serialNumber, firmCode);

            // On failure all three outputs are default times and the result is false, so callers
            // must check the return value.
            if (null == cmBoxTime)
            {
                certifiedTime = new DRAVOLIATime();
                boxTime = new DRAVOLIATime();
                systemTime = new DRAVOLIATime();

                return false; 
            }
            else
            {
                certifiedTime = new DRAVOLIATime(cmBoxTime.CertifiedTime);
                boxTime = new DRAVOLIATime(cmBoxTime.BoxTime);
                systemTime = new DRAVOLIATime(cmBoxTime.SystemTime);

                return true;
            }
        }

        /// <summary>
        /// Evaluates whether the cm product entry is relevant(valid and in his maintenance period)
        /// The firmcode is implicitly considered as the boxEntry is already fetched using the for 
        /// us relevant firm code.
        /// </summary>
        /// <param name="boxEntry"></param>
        /// <param name="baseProductCode"></param>
        /// <returns></returns>
        private static bool IsValidProductLicense(CmBoxEntry2 boxEntry, uint baseProductCode, DateTime instanceCreation)
        {
            // Both maintenance bounds are inclusive; an instance created exactly at start or end
            // counts.
            return ((boxEntry.ProductCode == baseProductCode) &&
                         instanceCreation >= boxEntry.MaintenancePeriodStart.GetDateTime() &&
                         instanceCreation <= boxEntry.MaintenancePeriodEnd.GetDateTime());
        }



        /// <summary>
        /// Replace the local host ip address given by codemeter to empty string required by codemeter-api
        /// </summary>
        /// <param name="licenseServer"></param>
        /// <returns></returns>
        private static string NormalizeServer(string licenseServer)
        {
            // Only the spelling "local host" with a space, in any letter case, maps to the empty
            // server name CodeMeter expects for the local host.
            if (string.Equals(licenseServer, "local host", StringComparison.InvariantCultureIgnoreCase))
            {
                return string.Empty;
            }

            return licenseServer;
        }

        private static readonly CmManager CmMgr = new CmManager();
    }
}
