/*
 * Declares what an environment dialog's view model offers: importing and removing containers or
 * credentials, importing update or receipt files, writing context files, and reading or editing a
 * position-indexed server search list with a broadcast entry. Most changing calls hand back
 * captured standard output and error through out parameters beside an int or bool result. Model
 * exposes the state underneath.
 */
using LicenseManager;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace LicenseManager.GUI
{
  internal interface ICodeMeterEnvDlgViewModel
  {
    void ImportCredentialsOrSoftDongle(string fileName);

    int RemoveCredentialsOrSoftdongle(
      ContainerInfo container,
      out string stdOut,
      out string stdError);

    void ImportRaU(string fileName, ImportEnum importTyp, out string stdOut, out string stdError);

    /// <summary>
    /// One call can yield several files, all returned in resultingFileName.
    /// </summary>
    void CreateContextFile(ContainerInfo containerInfo, string folder, out List<string> resultingFileName);

    /// <summary>
    /// This is the only asynchronous member, and the token lets the caller cancel a refresh.
    /// </summary>
    Task RefreshServerSearchList(CancellationToken ct);

    void RefreshContainerList();

    void OpenWebAdminServerSearchlist();

    void OpenWebAdminPortSettings();

    /// <summary>
    /// The position indexes the same rows used by the Get, Edit, Remove, tooltip and lock calls,
    /// and status reports the outcome for that entry.
    /// </summary>
    bool AddEntryServerRegistryInfo(
      int position,
      string adress,
      out ServerSearchListInfo.Status status,
      out string stdOut,
      out string stdError);

    int SetBroadcastEntry(bool set, out string stdOut, out string stdError);

    bool HasBroadcastEntry();

    int ToggleBroadcastEntry(out string stdOut, out string stdError);

    bool EditEntryServerRegistryInfo(
      int position,
      string adress,
      out ServerSearchListInfo.Status status,
      out string stdOut,
      out string stdError);

    ServerSearchListInfo GetEntryServerRegistryInfo(int position);

    int RemoveEntryServerRegistryInfo(int position, out string stdOut, out string stdError);

    string GetToolTipForRowServerRegistryInfo(int position);

    bool IsContainerFromRowLocked(int position);

    CodeMeterEnvDlgModel Model { get; }
  }
}
