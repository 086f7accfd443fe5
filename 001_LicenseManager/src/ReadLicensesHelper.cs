/*
 * Runs a LicenseReader with the given filter and update list, then copies its licenses, broken
 * licenses, messages and box status into its own properties. Two flags choose the passes. A local
 * pass over the reader's initial server list runs when localhostOnly is set and serverOnly is not.
 * A pass including the names from GetServerNames follows unless that local pass already found
 * licenses under localhostOnly.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace LicenseManager
{
    internal class ReadLicensesHelper
    {
        private readonly CmManager _cmMgr;
        private readonly ProductFilter _baseProductFilter;
        private readonly uint _moduleCodeFilter;
        private readonly bool _serverOnly;
        private readonly bool _localhostOnly;
        public Form OwnerHolder;

        public List<ProductLicense> ProductLicenses { get; private set; }
        public List<ProductLicense> BrokenProductLicenses { get; private set; }
        public List<License> LicensesToUpdate { get; }
        public List<string> Messages { get; private set; }
        public bool NoBoxesFound { get; private set; }
        
        public ReadLicensesHelper(CmManager cmMgr, ProductFilter baseProductFilter, uint moduleCodeFilter, 
                    bool serverOnly, bool localhostOnly, List<License> licensesToUpdate)
        {
            _cmMgr = cmMgr;
            _baseProductFilter = baseProductFilter;
            _moduleCodeFilter = moduleCodeFilter;
            _serverOnly = serverOnly;
            _localhostOnly = localhostOnly;
            ProductLicenses = new List<ProductLicense>();
            Messages = new List<string>();
            LicensesToUpdate = licensesToUpdate;
            OwnerHolder = new Form();
        }

        public void ReadCodeMeterLicenses()
        {
            var licenseReader = new LicenseReader(LicensesToUpdate, _cmMgr, _baseProductFilter, _moduleCodeFilter, null);
            if (!_serverOnly && _localhostOnly)
            {
                licenseReader.ReadLicenses();
                licenseReader.ServerList.Clear();
            }
            var logger = new Logger(_baseProductFilter.ProductIntName);
            logger.Info(string.Format("LicenseReader found {0} licenses!!!", licenseReader.LicenseCount));
            logger.Info(string.Format("LicenseReader found {0} broken licenses!!!", licenseReader.GetBrokenLicensesCount()));

            // Runs when nothing has been found yet or localhostOnly is off. If the local pass ran,
            // the list was cleared and now holds only the GetServerNames result. Otherwise the
            // initial entries remain, so one pass covers them together with the named servers.
            // Exceptions become messages.
            if ((licenseReader.LicenseCount <= 0) || !_localhostOnly)
            {
                try
                {
                    licenseReader.ServerList.AddRange(_cmMgr.GetServerNames());
                    licenseReader.ReadLicenses();
                }
                catch (System.Exception e)
                {
                    licenseReader.AddMessage(e.Message);
                }
            }
            // These are assigned only after both passes; until the first call,
            // BrokenProductLicenses stays null.
            NoBoxesFound = licenseReader.NoBoxesFound;
            ProductLicenses = licenseReader.Licenses;
            Messages = licenseReader.Messages;
            BrokenProductLicenses = licenseReader.BrokenLicenses;
        }
    }
}
