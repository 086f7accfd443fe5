/*
 * Holds one container's details for display and marks it blocked when its status reports an
 * expired or manipulated box. Properties marked Browsable(false) are hidden from property-grid
 * views. The Name setter checks the lock state when it is assigned, so BoxStatus has to be set
 * before Name for the replacement to take effect.
 */
using System.ComponentModel;

using CodeMeter;

using SharedResources.Properties;

namespace LicenseManager.GUI
{
	class ContainerInfo
	{
		string _name;

		public string Name
		{
			get { return _name; }
			set
			{
				if (value != _name)
				{
					_name = value;
				}

				// When the status is locked, the given name is discarded and the resource text is
				// stored instead. Because of this, IsDemoSoftContainer and
				// IsSoftContainerBorrowing then test that resource text, not the container's own
				// name.
				if (IsLocked())
				{
					_name = Resources.CodeMeterEnv_ContainerBlockedOrInvalid;
				}
			}
		}
		public string Serial { get; set; }
		public string Type { get; set; }

		[Browsable(false)]
		public string Version { get; set; }
		[Browsable(false)]
		public uint Mask { get; set; }
		[Browsable(false)]
		public uint Firmcode { get; set; }
		[Browsable(false)]
		public bool IsSoftContainer { get => Mask == Definitions.CmBoxMaskUFC; }
		[Browsable(false)]
		public bool IsCloudContainer { get => Mask == Definitions.CmBoxMaskCMCloud; }
		[Browsable(false)]
		public bool IsDemoSoftContainer { get => IsSoftContainer && Name.Contains("Unavailable"); }
		[Browsable(false)]
		public bool IsSoftContainerBorrowing { get => IsSoftContainer && Name.Contains("Borrow"); }
		[Browsable(false)]
		public CodeMeter.CmBoxStatus BoxStatus { get; set; }

		[Browsable(false)]
		public bool IsLocked()
		{
			// Each flag is tested by masking and comparing with the flag itself, so any other
			// status bits set alongside it do not matter.
			if ((int)CmBoxStatusFlags.BoxExpired == ((int)BoxStatus.Status & (int)CmBoxStatusFlags.BoxExpired))
			{
				return true;
			}
			if ((int)CmBoxStatusFlags.BoxManipulated == ((int)BoxStatus.Status & (int)CmBoxStatusFlags.BoxManipulated))
			{
				return true;
			}
			return false;
		}
	}
}
