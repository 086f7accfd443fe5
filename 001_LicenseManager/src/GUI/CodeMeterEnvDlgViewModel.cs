using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SharedResources.Properties;

namespace LicenseManager.GUI
{
    /// <summary>
    /// Carries the tool's captured output alongside the user facing message so callers can show or
    /// log both.
    /// </summary>
    internal class Cmu32OperationException : Exception
    {
        public string StdOut { get; }
        public string StdError { get; }

        public Cmu32OperationException()
        {
        }

        public Cmu32OperationException(string message, string stdOut, string stdError)
            : base(message)
        {
            StdOut = stdOut;
            StdError = stdError;
        }
    }

    /// <summary>
    /// Used to interface with cmu32 (or cmu64) (Mac) 
    /// Exceptions are thrown by ImportCredentialsOrSoftDongle, RemoveCredentialsOrSoftdongle,
    /// ImportRaU and CreateContextFile functions. Consumers should handle these. 
    /// </summary>
    internal class CodeMeterEnvDlgViewModel : ICodeMeterEnvDlgViewModel
    {     
        public string Cmu32Executable { get; private set; }

        public CodeMeterEnvDlgModel Model { get; private set; }

        public CodeMeterEnvDlgViewModel(CodeMeterEnvDlgModel model)
        {
            Model = model;
            Cmu32Executable = LicenseAdminDialog.GetCmu32Path();
        }

        /// <summary>
        /// Calls cmu32 with the --import command
        /// </summary>
        /// <param name="fileName">File to import</param>
        /// <param name="stdOut">stdOutput collected while calling cmu32</param>
        /// <param name="stdError">stdError collected while calling cmu32</param>
        /// <returns></returns>
        private int ImportFile(string fileName, out string stdOut, out string stdError)
        {
            // The file name is quoted but not escaped, so a name containing a double quote breaks
            // the argument.
            string option = @"--import -f""" + fileName + @"""";

            return LicenseAdminDialog.LaunchCommandLineApp(Cmu32Executable, option, true, true, out stdOut, out stdError);
        }

        /// <summary>
        /// Imports the given file with cmu32 for a license activation
        /// Exception is thrown in error case.
        /// </summary>
        /// <param name="fileName"></param>
        public void ImportCredentialsOrSoftDongle(string fileName)
        {
            string stdOut, stdError;

            if (ImportFile(fileName, out stdOut, out stdError) == 0)
            {
                Model.FillContainerInfo();
            }
            else
            {
                throw new Cmu32OperationException(Resources.ImportCredentialsActivation_Error, stdOut, stdError);
            }
        }

        /// <summary>
        /// Removes the Credentials from the ContainerInfo with cmu32 includinf refreshing the list of containers
        /// Exception is thrown in error case.
        /// </summary>
        /// <param name="stdOut">stdOutput collected while calling cmu32</param>
        /// <param name="stdError">stdError collected while calling cmu32</param>
        /// <returns>returncode from calling cmu32</returns>
        public int RemoveCredentialsOrSoftdongle(ContainerInfo containerInfo, out string stdOut, out string stdError)
        {
            // Cloud credentials are deleted by default; soft containers switch to deleting the
            // activation license for the same serial.
            string option = @"--delete-cmcloud-credentials -s" + containerInfo.Serial;

            if (containerInfo.IsSoftContainer)
            {
                option = @"--delete-cmact-license -s" + containerInfo.Serial;
            }

            int returnValue = LicenseAdminDialog.LaunchCommandLineApp(Cmu32Executable, option, true, true, out stdOut, out stdError);

            if (returnValue == 0)
            {
                Model.FillContainerInfo();
            }
            else
            {
                throw new Cmu32OperationException(Resources.ImportRemoveCredentials_Error, stdOut, stdError);
            }

            // Only zero is ever returned, since any other code throws before this line.
            return returnValue;
        }
        
        /// <summary>
        /// Imports the given file with cmu32 for license update / Receipt/ Extension
        /// Exception is thrown in error case.
        /// </summary>
        /// <param name="fileName"></param>
        public void ImportRaU(string fileName, ImportEnum importTyp, out string stdOut, out string stdError)
        {
            string pathToCmu32 = LicenseAdminDialog.GetCmu32Path();
            string option = @"--import -f""" + fileName + @"""";
            // Only positive return codes count as failure here, unlike the other calls that treat
            // any nonzero code as failure.
            if (LicenseAdminDialog.LaunchCommandLineApp(pathToCmu32, option, true, false, out stdOut, out stdError) > 0)
            {
                string errorMessage = Resources.ImportLicenseUpdate_Error;
                if (importTyp == ImportEnum.UpdateOrReceipt)
                {
                    errorMessage = Resources.ImportRaC_Error;
                }

                // The Receipt check runs after the UpdateOrReceipt check, so for Receipt its
                // message wins.
                if (importTyp == ImportEnum.Receipt)
                {
                    errorMessage = Resources.ImportReceipt_Error;
                }

                // Error 229 replaces the raw tool output with a specific explanatory message.
                if (stdOut.Contains("ERROR 229"))
                {
                    stdOut = Resources.ImportRaC_Error_229;
                }

                throw new Cmu32OperationException(errorMessage, stdOut, stdError);
            }
        }

        /// <summary>
        /// Calls cmu32 with the --create-context-file command
        /// Exception is thrown in error case.
        /// </summary>
        /// <param name="containerInfo">Containereinfo for localserialstring</param>
        /// <param name="folder">the target folder</param>
        /// <param name="resultingFileNames">the resulting filenames, cmr files</param>
        public void CreateContextFile(ContainerInfo containerInfo, string folder, out List<string> resultingFileNames)
        {
            resultingFileNames = new List<string>();
            if (String.IsNullOrEmpty(folder))
            {
                throw new Cmu32OperationException(Resources.CmEnv_WrongFolder, null, null);
            }
            

            // currently only foldername is needed
            CodeMeterWrapper cmw = new CodeMeterWrapper(containerInfo.Serial);

            string resultFileName;
            if (!cmw.CreateRemoteContextFile(containerInfo.Firmcode, folder, out resultFileName))
            {
                throw new Cmu32OperationException(Resources.CreateLicenseActivationFile_Error, null, null);
            }

            resultingFileNames.Add(resultFileName);

            // handle supported licenses
            if (containerInfo.Mask == (uint)(WibuLicenseManager.Mask.CmDongleAndCmSoft))
            {
                if (!cmw.CreateRemoteContextFile((uint)(WibuLicenseManager.FirmCodes.Soft), folder, out resultFileName))
                {
                    throw new Cmu32OperationException(Resources.CreateLicenseActivationFile_Error, null, null);
                }

                resultingFileNames.Add(resultFileName);
            }
        }

        /// <summary>
        /// Refreshed the container list
        /// </summary>
        public void RefreshContainerList()
        {
            Model.FillContainerInfo();
        }

        /// <summary>
        /// Awaits the network search, which can run up to the timeout computed in the model.
        /// </summary>
        public async Task RefreshServerSearchList(CancellationToken ct)
        {
            // update the dialog entries
            // take care of registry entries, the ourselve list 
            // from the net and the likedly entries
            await Model.UpdateServerSearchList(ct);
        }

        public void OpenWebAdminServerSearchlist()
        {
            Misc.ShellOpen(@"http://localhost:22352/configuration/server_search_list.html");
        }

        public void OpenWebAdminPortSettings()
        {
            Misc.ShellOpen(@"http://localhost:22352/configuration/extra.html");
        }

        public bool AddEntryServerRegistryInfo(int position, string adress, out ServerSearchListInfo.Status status, out string stdOut, out string stdError)
        {
            stdOut = null;
            stdError = null;
            bool sucess = Model.InsertServerRegistryInfo(position, adress, out status);
            if (sucess)
            {
                // The insert is already applied to the model; a store failure only changes the
                // result, it does not undo the insert.
                if (StoreServerSearchListInfosIntoRegistry(out stdOut, out stdError) != 0)
                {
                    sucess = false;
                }
            }
            return sucess;
        }

        public int ToggleBroadcastEntry(out string stdOut, out string stdError)
        {
            bool set = Model.HasBroadcastEntry();
            // Flips the flag and rewrites the whole stored list right away.
            return SetBroadcastEntry(!set, out stdOut, out stdError);
        }

        public int SetBroadcastEntry(bool set, out string stdOut, out string stdError)
        {
            Model.SetBroadcastEntry(set);
            return StoreServerSearchListInfosIntoRegistry(out stdOut, out stdError);
        }

        public bool EditEntryServerRegistryInfo(int position, string adress, out ServerSearchListInfo.Status status, out string stdOut, out string stdError)
        {
            stdOut = null;
            stdError = null;
            bool sucess = Model.EditServerRegistryInfo(position, adress, out status);
            if (sucess)
            {
                if (StoreServerSearchListInfosIntoRegistry(out stdOut, out stdError) != 0)
                {
                    sucess = false;
                }
            }
            return sucess;
        }

        public ServerSearchListInfo GetEntryServerRegistryInfo(int position)
        {
            return Model.GetEntryServerRegistryInfo(position);
        }

        public bool HasBroadcastEntry()
        {
            return Model.HasBroadcastEntry();
        }

        public int RemoveEntryServerRegistryInfo(int position, out string stdOut, out string stdError)
        {
            Model.RemoveEntryServerRegistryInfo(position);
            return StoreServerSearchListInfosIntoRegistry(out stdOut, out stdError);
        }

        /// <summary>
        /// Filters the ServerSearchListEntries, which are from the registry, and stores them
        /// in the registry
        /// </summary>
        /// <returns></returns>
        private int StoreServerSearchListInfosIntoRegistry(out string stdOut, out string stdError)
        {
            // logic removes all entries from the serverList
            // on add-server for the dialog entries.
            // The broadcast entry is handled seperatly with the model 
            int retValue = CmManager.RemoveServerSearchlistEntries(out stdOut, out stdError);

            Model.StoreServerSearchListInfosIntoRegistry();

            return retValue;
        }

        public string GetToolTipForRowServerRegistryInfo(int position)
        {
            return Model.GetToolTipForRowServerRegistryInfo(position);
        }

        public bool IsContainerFromRowLocked(int position)
        {
            return Model.IsContainerFromRowLocked(position);
        }
    }
}
