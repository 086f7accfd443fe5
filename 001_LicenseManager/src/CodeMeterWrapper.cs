/*
 * Wraps the CodeMeter runtime API to list the license containers visible on this system, detect
 * one container's type, read its remote context and import remote updates. Every method that talks
 * to the runtime creates its own Api object and opens and releases its own access handles, so
 * calls share no runtime handle. They share only instance state fixed by the constructor used. The
 * filtered listing needs the array of allowed container types, and the type and context-file
 * methods need the chosen serial. GetRemoteContext needs a chosen type, either passed in or cached
 * by GetContainerType.
 */
using System;
using System.Collections.Generic;
using CodeMeter;
using System.Web.Script.Serialization;

namespace LicenseManager
{
    public class CodeMeterWrapper
    {
        /// <summary>
        /// Allowed container types checked by the filtered listing; only the array constructor sets
        /// it, so the other two constructors leave it null.
        /// </summary>
        private readonly JsonCmContainerType[] _cmAllContainerTypes;
        /// <summary>
        /// Type of the chosen container: given by the single-type constructor, otherwise null until
        /// GetContainerType stores what it detects; GetRemoteContext reads its firmcode.
        /// </summary>
        private JsonCmContainerType _chosenCmContainerType;
        /// <summary>
        /// Container serial handed to CmSerialHelper by GetContainerType and
        /// CreateRemoteContextFile and used as the context file name prefix; only the string
        /// constructor sets it.
        /// </summary>
        private readonly string _chosenCmContainerSerial;

        /// <summary>
        /// Use for listing containers: keeps the type array and leaves no container chosen.
        /// </summary>
        public CodeMeterWrapper(JsonCmContainerType[] cmContainerTypes)
        {
            _cmAllContainerTypes = cmContainerTypes;
            _chosenCmContainerType = null;
            _chosenCmContainerSerial = null;
        }

        /// <summary>
        /// Use when the container type is already known, for example before GetRemoteContext; no
        /// serial or type list is set.
        /// </summary>
        public CodeMeterWrapper(JsonCmContainerType cmContainerType)
        {
            _chosenCmContainerType = cmContainerType;
            _chosenCmContainerSerial = null;
        }

        /// <summary>
        /// Use when a container serial is known; GetContainerType can then detect and cache its
        /// type.
        /// </summary>
        public CodeMeterWrapper(string cmContainerSerial)
        {
            _chosenCmContainerType = null;
            _chosenCmContainerSerial = cmContainerSerial;
        }

        /// <summary>
        /// Lists every container the runtime reports, without filtering, as sorted "mask-serial"
        /// keys; for example mask 3 and serial 1234567 give "3-1234567".
        /// </summary>
        public string[] GetCmContainerList()
        {
            var codeMeterApi = new Api();

            var ctrl = CmAccessOption.None;
            var access2Params = new CmAccess2();
            // This first handle only enumerates the boxes and is released at once; each box then
            // gets a handle of its own below.
            access2Params.Ctrl |= CmAccess.Option.EnumNetFilterPerTransport;
            var cmHandle = codeMeterApi.CmAccess2(ctrl, access2Params);
            var boxes = codeMeterApi.CmGetBoxes(cmHandle, CmGetBoxesOption.None);
            codeMeterApi.CmRelease(cmHandle);

            var containerList = new SortedList<string, string>();
            foreach (var b in boxes)
            {
                var access2Params2 = new CmAccess2();
                // Addressing the handle by this box's serial and mask makes the following
                // CmGetInfo read that container.
                access2Params2.SerialNumber = b.SerialNumber;
                access2Params2.BoxMask = b.BoxMask;
                access2Params2.Ctrl |= CmAccess.Option.AdvancedParams; // advanced options are set
                access2Params.Ctrl |= CmAccess.Option.AccessCached; // limit system check to present and fail if missing
                var access2 = codeMeterApi.CmAccess2(ctrl, access2Params2);

                const CmGetInfoOption cmGetDataFlags0 = CmGetInfoOption.RenewalInfo | 
                    CmGetInfoOption.Timeinfo | CmGetInfoOption.MaintenanceExpirationTime;
          
                // The result is null-checked below, but both branches add the same key, so every
                // box ends up in the list either way.
                var flexLicenseInfo2 = (CmActLicenseInfo2)codeMeterApi.CmGetInfo(access2, cmGetDataFlags0);
                codeMeterApi.CmRelease(access2);

                if (flexLicenseInfo2 != null)
                {
                    // SortedList.Add throws on a duplicate key, so two boxes with the same mask
                    // and serial would stop the listing with an exception.
                    containerList.Add(string.Format("{0}-{1}", b.BoxMask, b.SerialNumber),"");
                }
                else
                {
                    containerList.Add(string.Format("{0}-{1}", b.BoxMask, b.SerialNumber), "");
                }
            }

            // Keys come out in the list's sorted order, so the array is ordered by the mask-serial
            // text, for example "10-5" before "3-1".
            var names = new string[containerList.Count];
            for (var i = 0; i < containerList.Count; i++)
            {
                names[i] = containerList.Keys[i];
            }
            return names;
        }

        /// <summary>
        /// Like GetCmContainerList but keeps a box only if it matches the configured types:
        /// activation license info is checked first, then cloud info, and a container with neither
        /// is kept when any configured type is a plain CmContainer. Needs the type array from the
        /// array constructor.
        /// </summary>
        public string[] GetCmContainerListWithMultiBindings()
        {
            var codeMeterApi = new Api();

            var ctrl = CmAccessOption.None;
            var access2Params = new CmAccess2();
            access2Params.Ctrl |= CmAccess.Option.EnumNetFilterPerTransport;
            var cmHandle = codeMeterApi.CmAccess2(ctrl, access2Params);
            var boxes = codeMeterApi.CmGetBoxes(cmHandle, CmGetBoxesOption.None);
            codeMeterApi.CmRelease(cmHandle);

            var containerList = new SortedList<string, string>();
            foreach (var b in boxes)
            {
                var access2Params2 = new CmAccess2();
                access2Params2.SerialNumber = b.SerialNumber;
                access2Params2.BoxMask = b.BoxMask;
                access2Params2.Ctrl |= CmAccess.Option.AdvancedParams; // advanced options are set
                access2Params.Ctrl |= CmAccess.Option.AccessCached; // limit system check to present and fail if missing
                var access2 = codeMeterApi.CmAccess2(ctrl, access2Params2);

                const CmGetInfoOption cmGetDataFlags0 = CmGetInfoOption.RenewalInfo |
                    CmGetInfoOption.Timeinfo | CmGetInfoOption.MaintenanceExpirationTime;

                var flexLicenseInfo2 = (CmActLicenseInfo2)codeMeterApi.CmGetInfo(access2, cmGetDataFlags0);

                const CmGetInfoOption cmGetDataFlags2 = CmGetInfoOption.CmCloudInfo;
                // Cloud info is read on the same handle before it is released, so both results are
                // available for the choice below.
                var cloudLicenseInfo = (CmCloudLicenseInfo)codeMeterApi.CmGetInfo(access2, cmGetDataFlags2);
                codeMeterApi.CmRelease(access2);

                if (flexLicenseInfo2 != null)
                {
                    // Activation license info decides alone once present: a box whose info does
                    // not match is dropped without looking at its cloud info.
                    if (ValidateContainer(flexLicenseInfo2))
                    {
                        containerList.Add(string.Format("{0}-{1}", b.BoxMask, b.SerialNumber), "");
                    }
                    continue;
                }
                else if (cloudLicenseInfo != null)
                {
                    // Reached only when no activation license info was returned for this box.
                    if (ValidateContainer(cloudLicenseInfo))
                    {
                        containerList.Add(string.Format("{0}-{1}", b.BoxMask, b.SerialNumber), "");
                    }
                    continue;
                }
                else if (ValidateContainerCodeMeterContainer())
                {
                    containerList.Add(string.Format("{0}-{1}", b.BoxMask, b.SerialNumber), ""); //only CmContainer without CmActLicense will be shown
                }
            }

            var names = new string[containerList.Count];
            for (var i = 0; i < containerList.Count; i++)
            {
                names[i] = containerList.Keys[i];
            }
            return names;
        }

        /// <summary>
        /// Scans every visible container for cloud license info whose SerialNumber equals serial
        /// and returns that entry's ExtendedSerial; returns 0 when none matches or no container
        /// carries cloud info.
        /// </summary>
        public uint FindExtendedSerial(uint serial)
        {
            var codeMeterApi = new Api();

            var ctrl = CmAccessOption.None;
            var access2Params = new CmAccess2();
            access2Params.Ctrl |= CmAccess.Option.EnumNetFilterPerTransport;
            var cmHandle = codeMeterApi.CmAccess2(ctrl, access2Params);
            var boxes = codeMeterApi.CmGetBoxes(cmHandle, CmGetBoxesOption.None);
            codeMeterApi.CmRelease(cmHandle);

            foreach (var b in boxes)
            {
                var access2Params2 = new CmAccess2();
                access2Params2.SerialNumber = b.SerialNumber;
                access2Params2.BoxMask = b.BoxMask;
                access2Params2.Ctrl |= CmAccess.Option.AdvancedParams; // advanced options are set
                access2Params.Ctrl |= CmAccess.Option.AccessCached; // limit system check to present and fail if missing
                var access2 = codeMeterApi.CmAccess2(ctrl, access2Params2);

                const CmGetInfoOption cmGetDataFlags = CmGetInfoOption.CmCloudInfo;
                var cloudLicenseInfo = (CmCloudLicenseInfo)codeMeterApi.CmGetInfo(access2, cmGetDataFlags);
                codeMeterApi.CmRelease(access2);

                // as we can not. omit serial out of ctmddd, a iteration over all devices is necessary
                if ((cloudLicenseInfo != null) && (cloudLicenseInfo.SerialNumber == serial))
                {
                    // First match wins; the remaining boxes are not opened.
                    return cloudLicenseInfo.ExtendedSerial;
                }
            }
            return 0;
        }

        /// <summary>
        /// True when some configured type has the same cmactid and firmcode as the license; an
        /// empty type array gives false.
        /// </summary>
        private bool ValidateContainer(CmActLicenseInfo2 actLicenseInfo)
        {
            foreach (var c in _cmAllContainerTypes)
            {
                if (c.cmactid == actLicenseInfo.CmActId && c.firmcode == actLicenseInfo.FirmCode)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same cmactid and firmcode match as the activation license overload, applied to cloud
        /// license info.
        /// </summary>
        private bool ValidateContainer(CmCloudLicenseInfo cloudLicenseInfo)
        {
            foreach (var c in _cmAllContainerTypes)
            {
                if (c.cmactid == cloudLicenseInfo.CmActId && c.firmcode == cloudLicenseInfo.FirmCode)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Depends only on the configured types, not on the box being checked: true if any of them
        /// is of type CmContainer.
        /// </summary>
        private bool ValidateContainerCodeMeterContainer()
        {
            foreach (var c in _cmAllContainerTypes)
            {
                if (c.getCmContainerType() == JsonCmContainerType.CmContainerType.CmContainer)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Opens the chosen serial's container and reports it as "CmActLicense" with its firmcode
        /// and cmactid when activation info is returned, otherwise as "CmDongle" with the dongle
        /// cmactid constant and no firmcode set. The result replaces _chosenCmContainerType so
        /// GetRemoteContext can use its firmcode; when access fails, null is returned and nothing
        /// is cached.
        /// </summary>
        public JsonCmContainerType GetContainerType()
        {
            var ret = new JsonCmContainerType();
            var codeMeterApi = new Api();

            var access2Params = new CmAccess2();
            // CmSerialHelper supplies the mask and serial for the chosen container string.
            var cmSerialHelper = new CmSerialHelper(_chosenCmContainerSerial);
            access2Params.BoxMask = cmSerialHelper.Mask;
            access2Params.SerialNumber = cmSerialHelper.Serial;
            access2Params.Ctrl |= CmAccess.Option.AdvancedParams; // advanced options are set
            access2Params.Ctrl |= CmAccess.Option.AccessCached; // limit system check to present and fail if missing
            var cmHandle = codeMeterApi.CmAccess2(CmAccessOption.None, access2Params);
            if (cmHandle != null)
            {
                const CmGetInfoOption cmGetDataFlags = CmGetInfoOption.RenewalInfo | CmGetInfoOption.Timeinfo |
                                                       CmGetInfoOption.MaintenanceExpirationTime;
                var flexLicenseInfo2 = (CmActLicenseInfo2)codeMeterApi.CmGetInfo(cmHandle, cmGetDataFlags);
                codeMeterApi.CmRelease(cmHandle);

                if (flexLicenseInfo2 != null)
                {
                    ret.name = "CmActLicense";
                    ret.firmcode = flexLicenseInfo2.FirmCode;
                    ret.cmactid = flexLicenseInfo2.CmActId;
                }
                else
                {
                    ret.name = "CmDongle";
                    ret.cmactid = Definitions.CMActIdCmDongle;
                }

                codeMeterApi.CmRelease(cmHandle);

                _chosenCmContainerType = ret;
                return _chosenCmContainerType;
            }
            return null;
        }

        /// <summary>
        /// Builds a remote context for the container named by serial, passing the firm code of
        /// _chosenCmContainerType, which must be set beforehand by the type constructor or
        /// GetContainerType. On failed access the context is empty and false is returned; otherwise
        /// the result of CmGetRemoteContextBuffer is returned.
        /// </summary>
        public bool GetRemoteContext(string serial, out string context)
        {
            var codeMeterApi = new Api();

            var access2Params = new CmAccess2();
            var cmSerialHelper = new CmSerialHelper(serial); 
            access2Params.BoxMask = cmSerialHelper.Mask;
            access2Params.SerialNumber = cmSerialHelper.Serial;
            access2Params.Ctrl |= CmAccess.Option.AdvancedParams; // advanced options are set
            access2Params.Ctrl |= CmAccess.Option.AccessCached; // limit system check to present and fail if missing
            var cmHandle = codeMeterApi.CmAccess2(CmAccessOption.None, access2Params);
            if (cmHandle != null)
            {
                // The API takes an array of firm codes; a one-element array passes just this firm
                // code.
                uint[] firm = new uint[1];
                firm[0] = _chosenCmContainerType.firmcode;

                bool success = codeMeterApi.CmGetRemoteContextBuffer(cmHandle,
                    CmGetContextFileOption.None,
                    firm, out context);
                codeMeterApi.CmRelease(cmHandle);
                return success;
            }
            else
            {
                context = "";
                return false;
            }
        }

        /// <summary>
        /// Gets a remote context for firmcode from the chosen serial's container and writes it
        /// under outputPath as serial_firmcode.WibuCmRaC; for example serial "3-1234567" and firm
        /// code 10 give "3-1234567_10.WibuCmRaC".
        /// </summary>
        public bool CreateRemoteContextFile(uint firmcode, string outputPath, out string resultingFileName)
        {
            resultingFileName = null;
            var codeMeterApi = new Api();

            var access2Params = new CmAccess2();
            var cmSerialHelper = new CmSerialHelper(_chosenCmContainerSerial);
            access2Params.BoxMask = cmSerialHelper.Mask;
            access2Params.SerialNumber = cmSerialHelper.Serial;
            access2Params.Ctrl |= CmAccess.Option.AdvancedParams; // advanced options are set
            access2Params.Ctrl |= CmAccess.Option.AccessCached; // limit system check to present and fail if missing
            var cmHandle = codeMeterApi.CmAccess2(CmAccessOption.None, access2Params);
            if (cmHandle != null)
            {
                uint[] firm = new uint[1];
                firm[0] = firmcode;

                string context;
                bool success = codeMeterApi.CmGetRemoteContextBuffer(cmHandle,
                    CmGetContextFileOption.None,
                    firm, out context);
                codeMeterApi.CmRelease(cmHandle);

                var filePath = System.IO.Path.Combine(outputPath, _chosenCmContainerSerial + 
                    string.Format("_{0}.WibuCmRaC", firmcode));
                // The file is written before success is looked at, so callers decide by the return
                // value whether the file content is usable.
                System.IO.File.WriteAllText(filePath, context);

                resultingFileName = filePath;
                return success;
            }
            // Access failed: no file is written and resultingFileName stays null.
            return false;
        }

        /// <summary>
        /// Same import path as SetRemoteUpdate; the two names differ only for callers.
        /// </summary>
        public bool RegisterCmActLicense(string update, out string newSerial, out ErrorCodes2 lastErrorCode)
        {
            return ImportUpdate(update, out newSerial, out lastErrorCode);
        }

        public bool SetRemoteUpdate(string update, out string newSerial, out ErrorCodes2 lastErrorCode)
        {
            return ImportUpdate(update, out newSerial, out lastErrorCode);
        }

        /// <summary>
        /// Imports a Base64 update on a handle opened without a serial or mask; on success
        /// newSerial names the first affected container as "mask-serial". lastErrorCode is read
        /// whether or not the call succeeded, so it holds the runtime's last error code in both
        /// cases.
        /// </summary>
        private bool ImportUpdate(string update,out string newSerial, out ErrorCodes2 lastErrorCode)
        {
            // Set default values
            lastErrorCode = default(ErrorCodes2);
            newSerial = null;

            var codeMeterApi = new Api();

            var access2Params = new CmAccess2();
            var success = false;
            access2Params.Ctrl |= CmAccess.Option.AdvancedParams; // advanced options are set
            access2Params.Ctrl |= CmAccess.Option.AccessCached; // limit system check to present and fail if missing
            access2Params.Ctrl |= CmAccess.Option.EnumNetFilterPerTransport;
            var cmHandle = codeMeterApi.CmAccess2(CmAccessOption.None, access2Params);
            if (cmHandle != null)
            {
                // FromBase64String throws FormatException on text that is not valid Base64; it is
                // not caught here.
                var update64 = Convert.FromBase64String(update);
                CmFas[] cmFas;
                success = codeMeterApi.CmExecuteRemoteUpdate(cmHandle, CmExecuteRemoteUpdateOption.VerifyAllData,
                    update64, null, out cmFas);

                if (success)
                {
                    // Only the first CmFas entry is used, even when the update returned several.
                    newSerial = string.Format("{0}-{1}", cmFas[0].Mask, cmFas[0].Serial);
                }

                // Read while the handle is still open, right after the update call.
                lastErrorCode = codeMeterApi.CmGetLastErrorCode2();
                codeMeterApi.CmRelease(cmHandle);
            }
            else
            {
                lastErrorCode = codeMeterApi.CmGetLastErrorCode2();
            }

            return success;
        }
    }
}
