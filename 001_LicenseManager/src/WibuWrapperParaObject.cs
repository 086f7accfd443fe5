/*
 * Holds the shared state of a license activation run and picks which license container it applies
 * to. The constructor normalizes the serial, resolves the current container binding, may extend
 * the serial with a number found for that binding, and then loads all available bindings. These
 * steps run in that order because each reads what the previous one set. Later calls read or
 * replace the current binding, describe the container type as text, or match an activation file
 * name against the available bindings. A separate counter groups license IDs by license component
 * and joins the first ID of each component into one string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LicenseManager
{
  public class UserItem
  {
    public string Name { get; set; }
  }

  public class WibuWrapperParaObject
  {
    private WibuWrapperParaObject() { }

    public WibuWrapperParaObject(
      ProductName productName,
      SortedTicketInformationHelper ticketInformationHelper,
      CmSerialHelper serial,
      string languageCode)
    {
      // A missing helper or a zero mask both leave Serial empty, which makes
      // FindCurrentContainerBinding fall back to the lookup without a serial.
      if (serial == null || serial.Mask == 0)
      {
        Serial = string.Empty;
      }
      else
      {
        Serial = serial.SerialFullStr;
      }
      TicketInformationHelper = ticketInformationHelper;
      ProductName = productName;
      LanguageCode = languageCode;

      // ProductName must be assigned first because the logger is built from
      // ProductName.InternName.
      Logger = new Logger(ProductName.InternName);

      string errorMessage;
      // Must run before the serial extension below, because that step builds its wrapper from
      // CurrentContainerBinding.
      FindCurrentContainerBinding(out errorMessage);
      FindExtendedSerialAndSetNewSerialForCloudContainer();
      // Loaded last; DongleTypeStr, FindContainerMasksFromAvailableContainers and
      // SetCurrentBindingFromActivationFile all iterate this array.
      AvailableContainerBindings = TicketInformationHelper.FindAvailableBindings(out errorMessage);
    }

    /// <summary>
    /// Asks the wrapper built on the current binding for an extended serial matching the parsed
    /// serial. A nonzero result is appended after a hyphen, so serial X with result 7 becomes X-7.
    /// Zero leaves Serial unchanged, and each call with a nonzero result appends again.
    /// </summary>
    public void FindExtendedSerialAndSetNewSerialForCloudContainer()
    {
      CmSerialHelper helper = new CmSerialHelper(Serial);
      CodeMeterWrapper codeMeterHelper = new CodeMeterWrapper(CurrentContainerBinding);
      UInt32 maxSerial = codeMeterHelper.FindExtendedSerial(helper.Serial);
      if (maxSerial != 0)
      {
        Serial = string.Format("{0}-{1}", Serial, maxSerial);
      }
    }

    /// <summary>
    /// Uses the lookup without a serial when Serial is null or empty, and otherwise parses Serial
    /// and looks up its binding. It returns true only when a binding was found, and a null result
    /// replaces any earlier binding.
    /// </summary>
    public bool FindCurrentContainerBinding(out string errorMessage)
    {
      if (string.IsNullOrEmpty(Serial))
      {
        CurrentContainerBinding = TicketInformationHelper.FindCurrentBinding(out errorMessage);
      }
      else
      {
        CmSerialHelper helper = new CmSerialHelper(Serial);
        CurrentContainerBinding = TicketInformationHelper.FindCurrentBinding(helper, out errorMessage);
      }
      return (CurrentContainerBinding != null);
    }

    /// <summary>
    /// Zero doubles as the no-binding value, and DongleTypeStr relies on it to choose its branch.
    /// </summary>
    public uint GetFirmCodeCurrentBinding()
    {
      if (CurrentContainerBinding != null)
      {
        return CurrentContainerBinding.firmcode;
      }
      return 0;
    }

    /// <summary>
    /// Without a current binding, it describes each distinct container type among the available
    /// bindings and joins them with the localized "or" word, so two types give "A or B". With a
    /// binding, only the two known firm codes produce text, and any other firm code returns an
    /// empty string.
    /// </summary>
    public string DongleTypeStr()
    {
      string dongleStr = string.Empty;
      uint firmCode = GetFirmCodeCurrentBinding();
      if (firmCode == 0)
      {
        dongleStr = string.Empty;
        JsonCmContainerType.CmContainerType[] masks = FindContainerMasksFromAvailableContainers();
        bool first = true;
        string str = "";
        foreach (var mask in masks)
        {
          if (mask == JsonCmContainerType.CmContainerType.CmActLicense)
          {
            str = string.Format(SharedResources.Properties.Resources.ContainerWithName, SharedResources.Properties.Resources.DongleTypeSoft, "DRAVOLIA Vision Licenses");
          }
          if (mask == JsonCmContainerType.CmContainerType.CmCloudContainer)
          {
            str = string.Format(SharedResources.Properties.Resources.ContainerWithName, SharedResources.Properties.Resources.DongleTypeCloud, "DRAVOLIA Cloud Licenses");
          }
          if (mask == JsonCmContainerType.CmContainerType.CmDongle)
          {
            str = string.Format(SharedResources.Properties.Resources.ContainerWithName, SharedResources.Properties.Resources.DongleTypeCmStick, "CmStick");
          }
          if (!first)
          {
            dongleStr += " " + SharedResources.Properties.Resources.ContainerConcatOr + " " + str;
          }
          else
          {
            dongleStr += str;
          }
          first = false;
        }
      }
      else
      {
        if (firmCode == Definitions.FIRM_CODE_2015)
        {
          dongleStr = SharedResources.Properties.Resources.DongleTypeUSB;
        }
        if (firmCode == Definitions.FIRM_CODE)
        {
          CmSerialHelper helper = new CmSerialHelper(Serial);
          // For this firm code, the mask in the serial separates cloud containers from software
          // containers.
          if (helper.Mask == Definitions.CmBoxMaskCMCloud)
          {
            dongleStr = SharedResources.Properties.Resources.DongleTypeCloud;
          }
          else
          {
            dongleStr = SharedResources.Properties.Resources.DongleTypeSoft;
          }
        }
      }
      return dongleStr;
    }

    /// <summary>
    /// The set drops duplicates so each container type appears once, but the order of the returned
    /// array is not guaranteed.
    /// </summary>
    public JsonCmContainerType.CmContainerType[] FindContainerMasksFromAvailableContainers()
    {
      HashSet<JsonCmContainerType.CmContainerType> masks = new HashSet<JsonCmContainerType.CmContainerType>();
      foreach (var binding in AvailableContainerBindings)
      {
        masks.Add(binding.getCmContainerType());
      }
      return masks.ToArray();
    }

    public string GetActIdCurrentBinding()
    {
      if (CurrentContainerBinding != null)
      {
        return CurrentContainerBinding.cmactid;
      }
      return string.Empty;
    }

    public JsonCmContainerType GetCurrentBinding()
    {
      return CurrentContainerBinding;
    }

    /// <summary>
    /// Parses the file name without its extension as a serial and walks the available bindings in
    /// order. It selects the first binding whose type fits the serial's mask: the cloud mask for
    /// cloud containers, the UFC mask for act licenses, or any mask below 10 for dongles. Each
    /// visited binding's type is appended to the caller's list, which is never cleared and can gain
    /// duplicates.
    /// </summary>
    public bool SetCurrentBindingFromActivationFile(string fullFileName, ref List<JsonCmContainerType.CmContainerType> expectedContainerTypes)
    {
      var helper = new CmSerialHelper(Path.GetFileNameWithoutExtension(fullFileName));
      foreach (var binding in AvailableContainerBindings)
      {
        if (binding.getCmContainerType() == JsonCmContainerType.CmContainerType.CmCloudContainer)
        {
          expectedContainerTypes.Add(JsonCmContainerType.CmContainerType.CmCloudContainer);
          if (helper.Mask == Definitions.CmBoxMaskCMCloud)
          {
            CurrentContainerBinding = binding;
            return true;
          }
        }
        if (binding.getCmContainerType() == JsonCmContainerType.CmContainerType.CmActLicense)
        {
          expectedContainerTypes.Add(JsonCmContainerType.CmContainerType.CmActLicense);
          if (helper.Mask == Definitions.CmBoxMaskUFC)
          {
            CurrentContainerBinding = binding;
            return true;
          }
        }
        if (binding.getCmContainerType() == JsonCmContainerType.CmContainerType.CmDongle)
        {
          expectedContainerTypes.Add(JsonCmContainerType.CmContainerType.CmDongle);
          if (helper.Mask < 10)
          {
            CurrentContainerBinding = binding;
            return true;
          }
        }
      }
      // The count is zero only if the caller's list started empty and no visited binding had one
      // of the three checked types.
      if (expectedContainerTypes.Count == 0)
      {
        expectedContainerTypes.Add(JsonCmContainerType.CmContainerType.InvalidContainer);
      }
      return false;
    }

    /// <summary>
    /// An empty value selects the lookup without a serial. After construction it may carry an
    /// extended serial appended after a hyphen.
    /// </summary>
    public string Serial;

    public List<Tuple<JsonTicketInformation, string>> TicketsWithLicenseIDs;
    public bool OfflineActivation;
    public SortedTicketInformationHelper TicketInformationHelper;

    public bool CreateContainerAutomatically;

    public string Ticket;
    public string ActivationIDs;

    /// <summary>
    /// Null means no binding was found. It changes only through the lookup and through a match
    /// against an activation file.
    /// </summary>
    private JsonCmContainerType CurrentContainerBinding;
    public JsonCmContainerType[] AvailableContainerBindings;

    public string ActivationFileName;
    public string UpdateFileName;

    public string LicenseIdsStr;

    public List<string> OutputMessages = new List<string>();
    public string LastInternalErrorMessage;
    public CodeMeter.ErrorCodes2 LastInternalErrorCode;

    public GUI.ActivationProgressDialog Parent;

    public ActivationMode TicketMode;

    public string LanguageCode;

    public ProductName ProductName;

    public Logger Logger;
  }

  public class LicenseCounterHelper
  {
    /// <summary>
    /// A list of pairs keeps components in insertion order, and each key appears once because
    /// Increase appends to an existing entry.
    /// </summary>
    private readonly List<KeyValuePair<string, List<uint>>> _dictLicenseItemToLicenseIDs;

    public LicenseCounterHelper()
    {
      _dictLicenseItemToLicenseIDs = new List<KeyValuePair<string, List<uint>>>();
    }

    /// <summary>
    /// Increases the quantity of the component of a license.
    /// </summary>
    /// <param name="key">
    /// Key of the license component; e.g. '$DRAVOLIA Vision Visum$'.
    /// </param>
    /// <param name="licenseId">
    /// License ID.
    /// </param>
    public void Increase(string key, uint licenseId)
    {
      // Uses a linear search. A known key gets the ID appended, and a new key gets a one-element
      // list. Repeated IDs under one key are kept.
      bool found = false;
      foreach (var pair in _dictLicenseItemToLicenseIDs)
      {
        if (pair.Key == key)
        {
          found = true;
          pair.Value.Add(licenseId);
        }
      }
      if (!found)
      {
        KeyValuePair<string, List<uint>> newPair = new KeyValuePair<string, List<uint>>(key, new List<uint> { licenseId });
        _dictLicenseItemToLicenseIDs.Add(newPair);
      }
    }

    /// <summary>
    /// Takes only the first ID recorded for each component, in insertion order, separated by
    /// semicolons. Keys A(5,6) and B(9) give "5;9", and no entries give an empty string.
    /// </summary>
    public string GetCommaSeparatedLicenseIdString()
    {
      string licenseIdString = "";
      foreach (var pair in _dictLicenseItemToLicenseIDs)
      {
        if (!String.IsNullOrEmpty(licenseIdString))
        {
          licenseIdString += ";";
        }
        // Index zero always exists because every list is created holding one ID.
        licenseIdString += pair.Value[0].ToString();
      }
      return licenseIdString;
    }
  }
}
