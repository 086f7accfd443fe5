/*
 * Describes one CodeMeter container for display in combo boxes. Name, Serial and Type are visible,
 * while the properties marked Browsable(false) stay hidden in property grids. The container kind
 * comes from Mask, and the lock state from two bits of BoxStatus.Status. A locked container's name
 * is replaced by a resource text.
 */
using CodeMeter;
using SharedResources.Properties;
using System;
namespace LicenseManager
{
    // tooling structure holding info print informations in comboboxes
    public class ContainerInfo
    {
        private string _name;

        public string Name
        {
            get => _name;
            set
            {
                if (value != _name)
                {
                    _name = value;
                }
                // no codemeter master container
                if (IsLocked())
                {                    
                    // The lock is re-checked on every assignment, so BoxStatus must be set before
                    // Name. Because of this override, the Name-based checks below see the resource
                    // text, not the given name, for a locked container.
                    _name = Resources.CodeMeterEnv_ContainerBlockedOrInvalid;
                }
            }
        }

        public string Serial { get; set; }

        public string Type { get; set; }

        [System.ComponentModel.Browsable(false)]
        public string Version { get; set; }

        [System.ComponentModel.Browsable(false)]
        public uint Mask { get; set; }

        [System.ComponentModel.Browsable(false)]
        public uint Firmcode { get; set; }

        [System.ComponentModel.Browsable(false)]
        public bool IsSoftContainer
        {
            get
            {
                return (Mask == Definitions.CmBoxMaskUFC);
            }
        }

        [System.ComponentModel.Browsable(false)]
        public bool IsCloudContainer
        {
            get
            {
                return Mask == Definitions.CmBoxMaskCMCloud;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public bool IsDemoSoftContainer
        {
            get
            {
                // Detected by a case-sensitive substring search in Name, so it depends on how the
                // display name was worded.
                return (IsSoftContainer && Name.Contains("Unavailable"));
            }
        }

        [System.ComponentModel.Browsable(false)]
        public bool IsSoftContainerBorrowing
        {
            get
            {
                return (IsSoftContainer && Name.Contains("Borrow"));
            }
        }

        [System.ComponentModel.Browsable(false)]
        public CmBoxStatus BoxStatus { get; set; }

        [System.ComponentModel.Browsable(false)]
        public bool IsLocked()
        {
            // either locked or blacklisted status flag is set
            if ((0x200000 & (int)BoxStatus.Status) != 0)
            {
                // Either of the two status bits counts as locked; all other bits are ignored.
                return true;
            }
            else if ((0x8000 & (int)BoxStatus.Status) != 0)
            {
                return true;
            }
            return false;
        }
    }
}
