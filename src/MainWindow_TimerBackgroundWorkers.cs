/*
 * Loads the data behind the package, connection group, event, client configuration and pending
 * task views on BackgroundWorker threads, then hands it to the window. Each DoWork handler fills
 * fresh temporary collections (the _T fields), reports progress in fixed percentage bands, and
 * leaves the UI update to its ProgressChanged and RunWorkerCompleted handlers, which run on the
 * window's thread. The package reader's progress handler copies partial results into the displayed
 * collections at set percentages, and its completion handler swaps the temporary collections in
 * wholesale. The package reader reads the pending task lists, so they must be loaded first for the
 * pending flags to be set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Security.Principal;
using System.Threading;
using System.Timers;

using Microsoft.Diagnostics.Tracing.Session;
using System.Runtime.Remoting.Messaging;
using System.Collections.Concurrent;
using System.Windows.Threading;

namespace AppV_Manage
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    /// <seealso cref="System.Windows.Window" />
    /// <seealso cref="System.Windows.Markup.IComponentConnector" />
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Bs the g PKG RDR_ do work.
        /// </summary>
        /// <param name="sender">      .</param>
        /// <param name="e">      .</param>
        private void BGPkgRdr_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;  // this is the magic line found that allows for a progress bar
            // Thread.Name can only be set once per thread, and pooled worker threads are reused,
            // so the name is set only when the thread has none.
            if ((System.Threading.Thread.CurrentThread.Name == null) || (System.Threading.Thread.CurrentThread.Name.Length == 0))
            {
                System.Threading.Thread.CurrentThread.Name = "UNC Reader";
            }

            // Base log level for this reader: per-package lines use 101, and errors use 1 (100 -
            // 99).
            int DbgL = 100;
            // Reporting 0 lands in the progress handler's last branch and only sets the status
            // label.
            worker.ReportProgress(0);

            // New temporary collections are built on every run; the displayed collections are not
            // touched here, so the grids keep their old rows until the progress and completion
            // handlers copy these across.
            _TUncPkgCollection = new ObservableCollection<PkgItem>();
            _TClientPkgCollection = new ObservableCollection<PkgItem>();
            _TConnectionGroupCollection = new ObservableCollection<ConnectionGroupItem>();
            _TDebugPkgCollection = new ObservableCollection<PkgItem>();
            _TPSError_PkgRdr = new List<PSError>();

            // Script prefix for the client-side PowerShell reads: null unless an import is
            // required, otherwise the RemoteSigned line plus an Import-Module line when an import
            // path is set. The file share reader does not receive it.
            string xxx = null;
            if (R_RequirePSImport)
            {
                xxx = this.PSRemoteSignedString();
                string pathtoimport = this.PSImportString();
                if (pathtoimport.Length > 0)
                {
                    xxx += "\r\nImport-Module " + pathtoimport;
                }
            }

            // Exactly 1 makes the progress handler copy the UNC items read so far into the
            // displayed list.
            worker.ReportProgress(1);

            DumpToTextLog(DbgL, "Update UncPkg collection");
            // The file share reader gets the progress window 1 to 20 and the folder parse depth;
            // its command and result are kept as one PSError entry for the results tab.
            this.List_UncPkg.GetCollection(this.UncPkgCollection, this._TUncPkgCollection, worker, 1, 20, R_FolderParseLevel);
            PSError p1 = CreatePsResultInfo(this.List_UncPkg.TheCommand, this.List_UncPkg.TheResult);
            _TPSError_PkgRdr.Add(p1);

            // Exactly 20 makes the progress handler publish both the UNC and client lists read so
            // far.
            worker.ReportProgress(20);

            DumpToTextLog(DbgL, "Update Client collection");
            // Client packages are read with the script prefix inside the progress window 20 to 65.
            this.List_ClientPkg.GetCollection(this._TClientPkgCollection, xxx, worker, 20, 65);
            PSError p2 = CreatePsResultInfo(this.List_ClientPkg.TheCommand, this.List_ClientPkg.TheResult);
            _TPSError_PkgRdr.Add(p2);

            // Exactly 65 only changes the status label to the connection group step.
            worker.ReportProgress(65);

            DumpToTextLog(DbgL, "Update ConnectionGroup collection");
            this.List_ConnectionGroup.GetCollection(this._TConnectionGroupCollection, xxx, worker, 65, 80);
            // The group reader can run several commands, so one PSError is kept per command; when
            // fewer results than commands came back, the missing result is recorded as an empty
            // string.
            for (int i = 0; i < this.List_ConnectionGroup.TheCommand.Count; ++i)
            {
                string rrr = "";
                if (this.List_ConnectionGroup.TheResult.Count > i)
                {
                    rrr = this.List_ConnectionGroup.TheResult[i];
                }
                {
                    PSError pt = CreatePsResultInfo(this.List_ConnectionGroup.TheCommand[i], rrr);
                    _TPSError_PkgRdr.Add(pt);
                }
            }
            // Exactly 80 makes the progress handler copy the client and debug lists and rebuild
            // those tabs.
            worker.ReportProgress(80);

            DumpToTextLog(DbgL, "Correlate ConnGroups 2 Client Packages");
            try
            {
                // Correlation spreads its progress from 80 to 85, one step per connection group.
                double percentBegin = 80.0;
                double percentEnd = 85.0;
                double progDelta = 1.0;

                if (_TClientPkgCollection.Count > 0)
                {
                    // Example: 4 groups give a step of 1.25, so reports run 81, 82, 83, 85 after
                    // truncation to int.
                    progDelta = (percentEnd - percentBegin) / _TConnectionGroupCollection.Count;
                }
                foreach (ConnectionGroupItem c in _TConnectionGroupCollection)
                {
                    foreach (ConnItem ci in c.ConnItemList)
                    {
                        foreach (PkgItem p in _TClientPkgCollection)
                        {
                            // Package and version ids are compared case-insensitively; the break
                            // stops at the first matching client package for each group member,
                            // while a package in several groups collects every group's name.
                            if ((ci.PackageId.Equals(p.PackageId, System.StringComparison.OrdinalIgnoreCase)) && (ci.VersionId.Equals(p.VersionId, System.StringComparison.OrdinalIgnoreCase)))
                            {
                                p.IsInAnyConnGroup = true;
                                p.ConnGroupNames.Add(c.Name);
                                break;
                            }
                        }
                    }
                    percentBegin += progDelta;
                    worker.ReportProgress((int)percentBegin);
                }
            }
            catch (System.Exception ex)
            {
                // Any exception ends the whole group correlation; what was set before it stays
                // set.
                DumpToTextLog(DbgL - 99, "Correlation Conn-Client ERROR = " + ex.Message);
            }

            DumpToTextLog(DbgL, "Correlate UNC Packages 2 Client Packages");
            try
            {
                // UNC-to-client correlation uses the band 85 to 90, one step per client package.
                double percentBegin = 85.0;
                double percentEnd = 90.0;
                double progDelta = 1.0;

                if (_TClientPkgCollection.Count > 0)
                {
                    progDelta = (percentEnd - percentBegin) / _TClientPkgCollection.Count;
                }
                foreach (PkgItem pc in _TClientPkgCollection)
                {
                    // Each client package name is logged at level 101, one above the base level.
                    DumpToTextLog((1 + DbgL), "  " + pc.Name);

                    // haveit limits the copy to the first UNC file that matches this client
                    // package; later matches are still visited but skipped.
                    bool haveit = false;
                    foreach (PkgItem pu in _TUncPkgCollection)
                    {
                        if (!haveit)
                        {
                            // On a match the UNC item takes over the client's live state (ids,
                            // version, publish and load state, size, connection group membership)
                            // so the file share view shows what is on the client.
                            if (CompareAppVFilenameToPackageNameWithVersion(pc, pu))
                            {
                                pu.IsAtClient = pc.IsAtClient;
                                pu.HasAssetIntelligence = pc.HasAssetIntelligence;
                                pu.InUse = pc.InUse;
                                pu.IsLoading = pc.IsLoading;
                                pu.IsPublishedGlobally = pc.IsPublishedGlobally;
                                pu.IsPublishedToUser = pc.IsPublishedToUser;
                                pu.PackageId = pc.PackageId;
                                pu.PackageSize = pc.PackageSize;
                                pu.PercentLoaded = pc.PercentLoaded;
                                pu.PubState = pc.PubState;
                                pu.Version = pc.Version;
                                pu.VersionId = pc.VersionId;
                                // apply the ConnectionGroupInfo as needed
                                pu.IsInAnyConnGroup = pc.IsInAnyConnGroup;
                                // Group names are appended, not replaced, so a UNC item matched
                                // again in a later run of this loop would keep any names it
                                // already had.
                                foreach (string cgn in pc.ConnGroupNames)
                                {
                                    pu.ConnGroupNames.Add(cgn);
                                }
                                haveit = true;
                            }
                        }
                    }
                    // The debug list keeps only client packages published globally or to a user,
                    // so both kinds can be compared side by side.
                    if (pc.IsPublishedGlobally || pc.IsPublishedToUser)
                    {
                        _TDebugPkgCollection.Add(pc);
                    }
                    percentBegin += progDelta;
                    worker.ReportProgress((int)percentBegin);
                }
                // Immediate mode deploys, publishes and optionally runs one package picked by
                // path; the path is compared with ordinal, case-sensitive Equals.
                if (DeployPackageImmediate)
                {
                    for (int i = 0; i < _TUncPkgCollection.Count; i++)
                    {
                        // Each step runs only when the one before succeeded: deploy, then global
                        // publish, then optional load and scan, then launch.
                        if ((_TUncPkgCollection[i].FilePathName).Equals(PackageImmediate))
                        {
                            if (UNC_BDeployWithCfg(_TUncPkgCollection[i], ""))
                            {
                                if (UNC_BPublishGlobally_WithCfg(_TUncPkgCollection[i], ""))
                                {
                                    // Loading and scanning happen before any launch so the package
                                    // content is in place when shortcuts start.
                                    if (LoadScanPackgeImmediate)
                                    {
                                        UNC_LoadPackage(_TUncPkgCollection[i]);
                                        UNC_Scan(_TUncPkgCollection[i], false);
                                    }
                                    if (RunPackageImmediate)
                                    {
                                        // PackageImmediateResult ends up as 0 on success, -1 when
                                        // an error window is detected after launch, -2 when a
                                        // launch fails, -3 when publishing fails and -4 when
                                        // deploying fails, in each case only when
                                        // RunPackageImmediate is set.
                                        bool LaunchOK = true;
                                        // Every shortcut in the package manifest is launched in
                                        // turn; a failure marks the result but does not stop later
                                        // shortcuts.
                                        foreach(AppVManifest.Shortcut RunMeShortcut in _TUncPkgCollection[i].PkgAppxManifest.manifest.extensions.ShortcutList) { 
                                            // The path starts at the client install root followed
                                            // by the package id and version id folders, and the
                                            // shortcut target is appended under Root.
                                            string workingDir = Get_ClientConfigPackageInstallRoot() + @"\" + _TUncPkgCollection[i].PackageId + @"\" + _TUncPkgCollection[i].VersionId;
                                            if (RunMeShortcut.target.StartsWith(@"[{AppVPackageRoot}]"))
                                            {
                                                // Example: target "[{AppVPackageRoot}]\bin\app.exe"
                                                // becomes <root>\<pkg>\<ver>\Root\bin\app.exe.
                                                workingDir += @"\Root" + RunMeShortcut.target.Replace(@"[{AppVPackageRoot}]", "");
                                            }
                                            else if (RunMeShortcut.target.StartsWith(@"[{ProgramFilesX86}]"))
                                            {
                                                // Targets under the 32-bit program files token are
                                                // mapped to Root\VFS\ProgramFilesX86 followed by the
                                                // rest of the target.
                                                workingDir += @"\Root\VFS\ProgramFilesX86" + RunMeShortcut.target.Replace(@"[{ProgramFilesX86}]", "");
                                            }
                                            else
                                            {
                                                workingDir += @"\Root\VFS\";
                                                // Any other token is taken as a VFS folder name: j
                                                // is the index of the first ']', and Substring(2, j
                                                // - 3) takes the text between "[{" and "}".
                                                int j = RunMeShortcut.target.IndexOf(']');
                                                // Example: "[{Windows}]\x.exe" has ']' at 10, so
                                                // Substring(2, 7) gives "Windows" and the rest
                                                // "\x.exe" is appended, giving
                                                // Root\VFS\Windows\x.exe.
                                                workingDir += RunMeShortcut.target.Substring(2, (j - 3));
                                                workingDir += RunMeShortcut.target.Substring(j + 1);
                                            }
                                            // The full target path is quoted so spaces in folder
                                            // names reach the launcher as one command, with the
                                            // shortcut's arguments passed separately.
                                            if (!LaunchExternalCmd(false, _TUncPkgCollection[i].Name, _TUncPkgCollection[i].PackageId, _TUncPkgCollection[i].VersionId, "\"" + workingDir + "\"", RunMeShortcut.arguments, null, 0, ""))
                                            {
                                                LaunchOK = false;
                                            PackageImmediateResult = -2;
                                            }
                                        }
                                        // A package with no shortcuts is still test-launched by
                                        // running cmd.exe with "/c time /t" inside it, which exits
                                        // on its own.
                                        if ((_TUncPkgCollection[i].PkgAppxManifest.manifest.extensions.ShortcutList.Count == 0) && (!LaunchExternalCmd(false, _TUncPkgCollection[i].Name, _TUncPkgCollection[i].PackageId, _TUncPkgCollection[i].VersionId, "cmd.exe", "\"/c time /t\"", null, 0, "")))
                                        {
                                            LaunchOK = false;
                                            PackageImmediateResult = -2;
                                        }
                                        if (LaunchOK)
                                        {
                                            // Only after all launches succeed does the error
                                            // window check decide between -1 and 0.
                                            if (DetectErrorWindows())
                                            {
                                                LaunchOK = false;
                                                PackageImmediateResult = -1;
                                            }
                                            else
                                            {
                                                PackageImmediateResult = 0;
                                            }
                                        }
                                    }
                                }
                                else if (RunPackageImmediate)
                                {
                                    PackageImmediateResult = -3;
                                }
                            }
                            else if (RunPackageImmediate)
                            {
                                PackageImmediateResult = -4;
                            }

                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // An exception here ends both the correlation and any immediate deployment; the
                // result code keeps whatever value it had.
                DumpToTextLog(DbgL - 99, "Correlation Client-UNC ERROR = " + ex.Message);
            }

            DumpToTextLog(DbgL, "Correlate UNC Packages 2 Client Packages");
            try
            {
                // Pending task correlation uses the band 90 to 95: global tasks first, then user
                // tasks.
                double percentBegin = 90.0;
                double percentEnd = 95.0;

                // Reporting exactly 90 makes the progress handler clear and refill the displayed
                // UNC list, now carrying the correlated fields.
                worker.ReportProgress((int)percentBegin);
                // The global pending list comes from List_ClientPendingTasks, filled by the
                // pending task reader; if it has not run, nothing is flagged here.
                foreach (ClientPendingTask cptGlobal in List_ClientPendingTasks.CurrentGlobalList)
                {
                    switch (cptGlobal.PendingType)
                    {
                        // Package unpublish and remove tasks flag every matching package in both
                        // the UNC and the client lists, compared by uppercased package and version
                        // id.
                        case PendingTypes.UnpublishPackage:
                        case PendingTypes.RemovePackage:
                            for (int j = 0; j < _TUncPkgCollection.Count; ++j)
                            {
                                if (_TUncPkgCollection[j].PackageId.ToUpper().Equals(cptGlobal.Id.ToUpper()) &&
                                    _TUncPkgCollection[j].VersionId.ToUpper().Equals(cptGlobal.VersionId.ToUpper()))
                                {
                                    _TUncPkgCollection[j].GlobalPending = true;
                                    // Each item recomputes its pending state field after the flag
                                    // changes.
                                    _TUncPkgCollection[j].updatePendingStateField();
                                }
                            }
                            for (int j = 0; j < _TClientPkgCollection.Count; j++)
                            {
                                if (_TClientPkgCollection[j].PackageId.ToUpper().Equals(cptGlobal.Id.ToUpper()) &&
                                    _TClientPkgCollection[j].VersionId.ToUpper().Equals(cptGlobal.VersionId.ToUpper()))
                                {
                                    _TClientPkgCollection[j].GlobalPending = true;
                                    _TClientPkgCollection[j].updatePendingStateField();
                                }
                            }
                            break;
                        // Group tasks match on group id and version id and flag only connection
                        // groups.
                        case PendingTypes.UnpublishGroup:
                        case PendingTypes.RemoveGroup:
                            foreach (ConnectionGroupItem c in _TConnectionGroupCollection)
                            {
                                if (c.GroupId.ToUpper().Equals(cptGlobal.Id.ToUpper()) &&
                                    c.VersionId.ToUpper().Equals(cptGlobal.VersionId.ToUpper()))
                                {
                                    c.GlobalPending = true;
                                    c.updatePendingStateField();
                                }
                            }
                            break;
                    }
                }
                // The cast applies before the division: (int)185.0 / 2 gives 92 by integer
                // division.
                worker.ReportProgress((int)(percentBegin + percentEnd) / 2);
                // User tasks repeat the same matching but set UserPending instead of
                // GlobalPending.
                foreach (ClientPendingTask cptUser in List_ClientPendingTasks.CurrentUserList)
                {
                    switch (cptUser.PendingType)
                    {
                        case PendingTypes.UnpublishPackage:
                        case PendingTypes.RemovePackage:
                            for (int j = 0; j < _TUncPkgCollection.Count; ++j)
                            {
                                if (_TUncPkgCollection[j].PackageId.ToUpper().Equals(cptUser.Id.ToUpper()) &&
                                    _TUncPkgCollection[j].VersionId.ToUpper().Equals(cptUser.VersionId.ToUpper()))
                                {
                                    _TUncPkgCollection[j].UserPending = true;
                                    _TUncPkgCollection[j].updatePendingStateField();
                                }
                            }
                            for (int j = 0; j < _TClientPkgCollection.Count; j++)
                            {
                                if (_TClientPkgCollection[j].PackageId.ToUpper().Equals(cptUser.Id.ToUpper()) &&
                                    _TClientPkgCollection[j].VersionId.ToUpper().Equals(cptUser.VersionId.ToUpper()))
                                {
                                    _TClientPkgCollection[j].UserPending = true;
                                    _TClientPkgCollection[j].updatePendingStateField();
                                }
                            }
                            break;
                        case PendingTypes.UnpublishGroup:
                        case PendingTypes.RemoveGroup:
                            foreach (ConnectionGroupItem c in _TConnectionGroupCollection)
                            {
                                if (c.GroupId.ToUpper().Equals(cptUser.Id.ToUpper()) &&
                                    c.VersionId.ToUpper().Equals(cptUser.VersionId.ToUpper()))
                                {
                                    c.UserPending = true;
                                    c.updatePendingStateField();
                                }
                            }
                            break;
                    }
                }
                worker.ReportProgress((int)(percentEnd));
            }
            catch (System.Exception ex)
            {
                // Failures during the pending correlation are logged at level 1 and skipped.
                DumpToTextLog(DbgL - 99, "Correlation Client-PendingTasks ERROR = " + ex.Message);
            }

            DumpToTextLog(DbgL, "Correlate Client Packages 2 RunVirtual");
            try
            {
                // The last band, 95 to 100, marks RunVirtual entries active when their package and
                // version are on the client.
                double percentBegin = 95.0;
                double percentEnd = 100.0;

                worker.ReportProgress((int)percentBegin);
                int updateCount = 0;
                // This uses the displayed RunVirtual collection filled by the client configuration
                // reader, not a temporary one.
                foreach (RunVirtualEntry rFC in _ClientRunVirtualCollection)
                {
                    for (int j = 0; j < _TClientPkgCollection.Count; ++j)
                    {
                        if (_TClientPkgCollection[j].PackageId.ToUpper().Equals(rFC.PkgId.ToUpper()) &&
                            _TClientPkgCollection[j].VersionId.ToUpper().Equals(rFC.PkgVerId.ToUpper()))
                        {
                            // The break stops at the first matching client package; updateCount
                            // only decides whether the grid is refreshed.
                            rFC.PkgIsActive = true;
                            updateCount++;
                            break;
                        }
                    }
                }
                if (updateCount > 0)
                {
                    DG_ClientRunVirtual.Items.Refresh();
                }
                worker.ReportProgress((int)percentEnd);
            }
            catch (System.Exception) { }

            worker.ReportProgress(100);
            DumpToTextLog(DbgL, "Correlation Complete");
            worker.ReportProgress(100);

        }

        /// <summary>
        /// Bs the g PKG RDR_ progress changed.
        /// </summary>
        /// <param name="sender">      .</param>
        /// <param name="e">      .</param>
        private void BGPkgRdr_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Both progress bars show the same percentage from the package reader.
            UNC_Progress.Value = e.ProgressPercentage;
            CG_Progress.Value = e.ProgressPercentage;
            // Branches are checked from high to low, so exact values such as 90, 80, 20 and 1 must
            // stay below the ranges above them.
            if (e.ProgressPercentage >= 100)
            {
                Packages_ActionStatusLabel.Content = "Progress = DONE.";
            }
            else if (e.ProgressPercentage > 95)
            {
                Packages_ActionStatusLabel.Content = "Progress = " + e.ProgressPercentage.ToString() + "% CORRELATING Client Packages to RunVirtuals";
            }
            else if (e.ProgressPercentage > 90)
            {
                Packages_ActionStatusLabel.Content = "Progress = " + e.ProgressPercentage.ToString() + "% CORRELATING Client Pending Tasks";
            }
            else if (e.ProgressPercentage == 90)
            {
                Packages_ActionStatusLabel.Content = "Progress = " + e.ProgressPercentage.ToString() + "% CORRELATING Client Pending Tasks";
                // Clearing first makes the copy re-add every item, since the copy only appends
                // items past the destination's count.
                this._UncPkgCollection.Clear();
                UNC_CopyTempCollection(_UncPkgCollection, this._TUncPkgCollection);
                InitTabPublishing();
            }
            else if (e.ProgressPercentage >= 85)
            {
                Packages_ActionStatusLabel.Content = "Progress = " + e.ProgressPercentage.ToString() + "% CORRELATING Client Packages to FileShare Packages";
            }
            else if (e.ProgressPercentage > 80)
            {
                Packages_ActionStatusLabel.Content = "Progress = " + e.ProgressPercentage.ToString() + "% CORRELATING Connection Groups to Client Packages";
            }
            else if (e.ProgressPercentage == 80)
            {
                Packages_ActionStatusLabel.Content = "Progress = " + e.ProgressPercentage.ToString() + "% CORRELATING Connection Groups to Client Packages";
                // Reporting 80 can happen more than once, as the group loop can also truncate to
                // 80, but the copy only appends new items, so repeats add nothing twice.
                Client_CopyTempCollection(_ClientPkgCollection, this._TClientPkgCollection);
                InitTabPackages();
                Debug_CopyTempCollection(_DebugPkgCollection, this._TDebugPkgCollection);
                InitTabDebug();
            }
            else if (e.ProgressPercentage == 65)
            {
                Packages_ActionStatusLabel.Content = "Progress = " + e.ProgressPercentage.ToString() + "% READING Connection Groups from Client ";
            }
            else if (e.ProgressPercentage > 20)
            {
                Packages_ActionStatusLabel.Content = "Progress = " + e.ProgressPercentage.ToString() + "% PROCESSING Packages from Client";
            }
            else if (e.ProgressPercentage == 20)
            {
                // At 20 both lists are extended with whatever the readers have added so far; the
                // status label keeps its previous text.
                UNC_CopyTempCollection(_UncPkgCollection, this._TUncPkgCollection);
                InitTabPublishing();
                Client_CopyTempCollection(_ClientPkgCollection, this._TClientPkgCollection);
                InitTabPackages();
            }
            else if (e.ProgressPercentage > 1)
            {
                // Values from 2 to 19 come from the file share reader's own progress and grow the
                // displayed UNC list as files are found.
                Packages_ActionStatusLabel.Content = "Progress = " + e.ProgressPercentage.ToString() + "% PROCESSING Packages from FileShare";
                UNC_CopyTempCollection(_UncPkgCollection, this._TUncPkgCollection);
                InitTabPublishing();
            }
            else if (e.ProgressPercentage == 1)
            {
                Packages_ActionStatusLabel.Content = "Progress = " + e.ProgressPercentage.ToString() + "% READING Authenticating with FileShare";
                UNC_CopyTempCollection(_UncPkgCollection, this._TUncPkgCollection);
                InitTabPublishing();
            }
            else
            {
                Packages_ActionStatusLabel.Content = "Progress = " + e.ProgressPercentage.ToString() + "% READING Authenticating with FileShare";
            }

            // Every progress value is also logged at level 9.
            DumpToTextLog(9, "Progress=" + e.ProgressPercentage.ToString() + "%");
        }

        /// <summary>
        /// UNCs the U pdate temporary collection.
        /// </summary>
        /// <param name="DestCollection">The destination collection.</param>
        /// <param name="SourcePkgCollection">The source PKG collection.</param>
        private void UNC_CopyTempCollection(ObservableCollection<PkgItem> DestCollection, ObservableCollection<PkgItem> SourcePkgCollection)
        {
            // Appends only the source items at indexes at or above the destination's count, so it
            // assumes the destination holds a prefix of the source. Example: destination 3, source
            // 5 adds source[3] and source[4].
            for (int countI = DestCollection.Count; countI < SourcePkgCollection.Count; countI++)
            {
                DestCollection.Add(SourcePkgCollection[countI]);
            }
        }

        /// <summary>
        /// UNCs the U pdate temporary collection.
        /// </summary>
        /// <param name="DestCollection">The destination collection.</param>
        /// <param name="SourcePkgCollection">The source PKG collection.</param>
        private void Client_CopyTempCollection(ObservableCollection<PkgItem> DestCollection, ObservableCollection<PkgItem> SourcePkgCollection)
        {
            // Same prefix-append rule as the UNC copy, used for the client package list.
            for (int countI = DestCollection.Count; countI < SourcePkgCollection.Count; countI++)
            {
                DestCollection.Add(SourcePkgCollection[countI]);
            }
        }

        /// <summary>
        /// debug the UNC copy temporary package collection. ONLY GLOBALLY PUBLISHED AND USER PUBLISHED SUBSETS.
        ///   This is to facilitate finding conflicts between global and user.
        /// </summary>
        /// <param name="DestCollection">The destination collection.</param>
        /// <param name="SourcePkgCollection">The source PKG collection.</param>
        private void Debug_CopyTempCollection(ObservableCollection<PkgItem> DestCollection, ObservableCollection<PkgItem> SourcePkgCollection)
        {
            // Same prefix-append rule; the source here is the debug list, which holds only
            // published client packages.
            for (int countI = DestCollection.Count; countI < SourcePkgCollection.Count; countI++)
            {
                DestCollection.Add(SourcePkgCollection[countI]);
            }
        }

        /// <summary>
        /// Bs the g PKG RDR_ run worker completed.
        /// </summary>
        /// <param name="sender">      .</param>
        /// <param name="e">      .</param>
        private void BGPkgRdr_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // In immediate run mode the UI is never updated; the app exits with
            // PackageImmediateResult as its exit code.
            if (DeployPackageImmediate && RunPackageImmediate)
            {
                // Explicit shutdown mode means only the Shutdown call ends the application.
                System.Windows.Application.Current.ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
                System.Windows.Application.Current.Shutdown(PackageImmediateResult);
            }
            else
            {
                // The displayed collection fields are replaced with the temporary ones built by
                // this run, so the tabs must be rebuilt below to bind to the new objects.
                this._UncPkgCollection = this._TUncPkgCollection;
                _ClientPkgCollection = this._TClientPkgCollection;
                this._ConnectionGroupCollection = this._TConnectionGroupCollection;
                this._DebugPkgCollection = this._TDebugPkgCollection;
                // PowerShell command results are moved into the results list only now, then the
                // temporary list is emptied so a later run starts fresh.
                foreach (PSError pe in this._TPSError_PkgRdr) { AddPsResultInfo(pe); }
                this._TPSError_PkgRdr.Clear();
                DG_PSErrors.Items.Refresh();

                // Each tab is initialized before it is updated, so updates work on the newly
                // assigned collections.
                InitTabPublishing();
                UpdateTabPublishing();

                UpdateTabPackages();
                InitTabConnectionGroups();

                UpdateTabConnectionGroups();
                InitTabDebug();
                UpdateTabPsResults();
                Packages_ActionStatusLabel.Content = "Reading Complete:";
                Client_ActionStatusLabel.Content = "Reading Complete:";
                Groups_ActionStatusLabel.Content = "Reading Complete:";
                UNC_Refresh_Button.IsEnabled = true;
                Packages_Refresh_Button.IsEnabled = true;
                Groups_Refresh_Button.IsEnabled = true;
                // Client configuration layout is recalculated for the current window size.
                TabClientConfigAdjust(this.ActualHeight, this.ActualWidth);
                // The translation helper is created once, on the first completed read.
                if (StringTranslationClass == null)
                {
                    StringTranslationClass = new StringTranslationClass();
                }
            }

            // Detaches DoWork from this worker once it finishes; starting the same worker again
            // needs the handler attached again.
            BGPkgRdr_BackgroundWorker.DoWork -= BGPkgRdr_DoWork;
        }

        //////////////
        // Client Events

        /// <summary>
        /// Gets the events in background.
        /// </summary>
        private void GetEventsInBackground()
        {
            // Called from a worker thread (the command-line run), the worker is started on the
            // window's thread, so that its progress reaches the window's controls from there.
            if (!Dispatcher.CheckAccess()) { Dispatcher.BeginInvoke(new Action(GetEventsInBackground)); return; }
            // A busy worker makes this call return, so only one event read runs at a time.
            if (BGEventRdr_BackgroundWorker == null) { BGEventRdr_BackgroundWorker = new BackgroundWorker(); }
            else { if (BGEventRdr_BackgroundWorker.IsBusy) { return; } else { BGEventRdr_BackgroundWorker = new BackgroundWorker(); } }

            // The worker in use is always a new instance, so handlers are attached to it exactly
            // once.
            BGEventRdr_BackgroundWorker = new BackgroundWorker();
            BGEventRdr_BackgroundWorker.WorkerSupportsCancellation = true;
            BGEventRdr_BackgroundWorker.WorkerReportsProgress = true;
            BGEventRdr_BackgroundWorker.DoWork += BGEventRdr_DoWork;
            BGEventRdr_BackgroundWorker.ProgressChanged += BGEventRdr_ProgressChanged;
            BGEventRdr_BackgroundWorker.RunWorkerCompleted += BGEventRdr_RunWorkerCompleted;
            BGEventRdr_BackgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Bs the g event RDR_ do work.
        /// </summary>
        /// <param name="sender">      .</param>
        /// <param name="e">      .</param>
        private void BGEventRdr_DoWork(object sender, DoWorkEventArgs e)
        {
            // The sender is the running worker, which is used to report progress back to the
            // window.
            BackgroundWorker worker = sender as BackgroundWorker;  // this is the magic line found that allows for a progress bar

            worker.ReportProgress(0);

            if ((System.Threading.Thread.CurrentThread.Name == null) || (System.Threading.Thread.CurrentThread.Name.Length == 0))
            {
                System.Threading.Thread.CurrentThread.Name = "Event Reader";
            }
            // Lowest priority keeps the event log read from competing with the UI.
            System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Lowest;
            // The lock keeps the progress handler from reading the three temporary lists while
            // they are being replaced or filled.
            lock (_TClientEventListsLock)
            {
                _TClientEventLists[0] = new List<MyEventRecord>();
                _TClientEventLists[1] = new List<MyEventRecord>();
                _TClientEventLists[2] = new List<MyEventRecord>();
                try
                {
                    double largestEventListDivider;
                    // Dividers go to the log readers: 1.0 when the previous read found entries,
                    // 0.01 when it found none.
                    if (Ev_Old_AdminCount > 0) { largestEventListDivider = 1.0; } else { largestEventListDivider = 0.01; }
                    double moderateEventListDivider;
                    if (Ev_Old_OperationalCount > 0) { moderateEventListDivider = 1.0; } else { moderateEventListDivider = 0.01; }
                    double smallestEventListDivider;
                    // Example: 64 previous VApp events give 32 / 64 = 0.5; 16 give 2.0, which is
                    // capped at 1.0.
                    if (Ev_Old_VAppCount > 0)
                    { smallestEventListDivider = (double)32.0 / (double)Ev_Old_VAppCount; if (smallestEventListDivider > 1.0) { smallestEventListDivider = 1.0; } }
                    else { smallestEventListDivider = 1.0; }

                    // Each log is read only when no cancellation is pending, into the bands 0 to
                    // 39, 40 to 89 and 90 to 99.
                    if (!BGEventRdr_BackgroundWorker.CancellationPending) { EV_ReadTheAdminLog(worker, 0, 39, largestEventListDivider); }
                    worker.ReportProgress(40);
                    if (!BGEventRdr_BackgroundWorker.CancellationPending) { EV_ReadTheOperationalLog(worker, 40, 89, moderateEventListDivider); }
                    worker.ReportProgress(90);
                    if (!BGEventRdr_BackgroundWorker.CancellationPending) {EV_ReadTheVAppLog(worker, 90, 99, smallestEventListDivider); }
                    worker.ReportProgress(100);
                    // A cancelled read empties both the temporary lists and the displayed event
                    // collections.
                    if (BGEventRdr_BackgroundWorker.CancellationPending)
                    {
                        _TClientEventLists[0].Clear(); _TClientEventLists[1].Clear(); _TClientEventLists[2].Clear();
                        _EventViewer_Admin_Collection.Clear(); _EventViewer_Operational_Collection.Clear(); _EventViewer_VApp_Collection.Clear();
                    }
                }
                catch
                {
                    // Any exception ends the read silently; the lock is released on return.
                    return;
                }
            }
        }

        /// <summary>
        /// Bs the g event RDR_ progress changed.
        /// </summary>
        /// <param name="sender">      .</param>
        /// <param name="e">      .</param>
        private void BGEventRdr_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Only the final 100 report moves events into the displayed collections; lower values
            // just move the bar.
            EV_Progress.Value = e.ProgressPercentage;
            if (EV_Progress.Value == 100.0)
            {
                lock (_TClientEventListsLock)
                {
                    // A collection holding exactly one item is cleared first, which removes the
                    // blank placeholder added when a list was empty.
                    if (_EventViewer_Admin_Collection.Count == 1) { _EventViewer_Admin_Collection.Clear(); }
                    if (_EventViewer_Operational_Collection.Count == 1) { _EventViewer_Operational_Collection.Clear(); }
                    if (_EventViewer_VApp_Collection.Count == 1) { _EventViewer_VApp_Collection.Clear(); }
                    // Inserting at index 0 from last to first keeps the new records in their
                    // original order ahead of older ones. Example: [a, b, c] is inserted as c, b,
                    // a, leaving a, b, c at the top.
                    for (int i = _TClientEventLists[0].Count - 1; i >= 0; i--)
                    {
                        MyEventRecord myEvent = _TClientEventLists[0][i];
                        _EventViewer_Admin_Collection.Insert(0, myEvent);
                    }
                    for (int i = _TClientEventLists[1].Count - 1; i >= 0; i--)
                    {
                        MyEventRecord myEvent = _TClientEventLists[1][i];
                        _EventViewer_Operational_Collection.Insert(0, myEvent);
                    }
                    for (int i = _TClientEventLists[2].Count - 1; i >= 0; i--)
                    {
                        MyEventRecord myEvent = _TClientEventLists[2][i];
                        _EventViewer_VApp_Collection.Insert(0, myEvent);
                    }
                    // An empty collection gets one blank record so its grid is never empty.
                    if (_EventViewer_Admin_Collection.Count == 0) { _EventViewer_Admin_Collection.Insert(0, new MyEventRecord()); }
                    if (_EventViewer_Operational_Collection.Count == 0) { _EventViewer_Operational_Collection.Insert(0, new MyEventRecord()); }
                    if (_EventViewer_VApp_Collection.Count == 0) { _EventViewer_VApp_Collection.Insert(0, new MyEventRecord()); }
                }
                InitTabEventViewer();
            }
        }

        /// <summary>
        /// Bs the g event RDR_ run worker completed.
        /// </summary>
        /// <param name="sender">      .</param>
        /// <param name="e">      .</param>
        private void BGEventRdr_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
            {
            // The events timer is stopped under its lock while the tab is rebuilt and the counts
            // are taken.
            lock (EventsTimerLock)
            {
                if (EventsTimer.Enabled) { EventsTimer.Stop(); EventsTimer.Enabled = false; }
            }
            InitTabEventViewer();
            // reset the EventReader's size-checkers
            Ev_Old_AdminCount=_EventViewer_Admin_Collection.Count;
            Ev_Old_OperationalCount= _EventViewer_Operational_Collection.Count;
            Ev_Old_VAppCount = _EventViewer_VApp_Collection.Count;

                EV_Refresh_Button.IsEnabled = true;
            // The timer is started again only if it is not already running.
            lock (EventsTimerLock)
            {
                if (!EventsTimer.Enabled) { EventsTimer.Enabled = true; EventsTimer.Start(); }
            }
        }

        /// <summary>
        /// Gets the client configuration in background.
        /// </summary>
        private void GetCCfgInBackground()
        {
            // A busy worker makes this call return, so only one configuration read runs at a time.
            if (BGCCfgRdr_BackgroundWorker == null) { BGCCfgRdr_BackgroundWorker = new BackgroundWorker(); }
            else { if (BGCCfgRdr_BackgroundWorker.IsBusy) { return; } else { BGCCfgRdr_BackgroundWorker = new BackgroundWorker(); } }

            BGCCfgRdr_BackgroundWorker = new BackgroundWorker();
            // This worker cannot be cancelled, so once started it always runs to completion.
            BGCCfgRdr_BackgroundWorker.WorkerSupportsCancellation = false;
            BGCCfgRdr_BackgroundWorker.WorkerReportsProgress = true;
            BGCCfgRdr_BackgroundWorker.DoWork += BGCCfgRdr_DoWork;
            BGCCfgRdr_BackgroundWorker.ProgressChanged += BGCCfgRdr_ProgressChanged;
            BGCCfgRdr_BackgroundWorker.RunWorkerCompleted += BGCCfgRdr_RunWorkerCompleted;
            BGCCfgRdr_BackgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Bs the g client configuration RDR_ do work.
        /// </summary>
        /// <param name="sender">      .</param>
        /// <param name="e">      .</param>
        private void BGCCfgRdr_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;  // this is the magic line found that allows for a progress bar
            if ((System.Threading.Thread.CurrentThread.Name == null) || (System.Threading.Thread.CurrentThread.Name.Length == 0))
            {
                System.Threading.Thread.CurrentThread.Name = "Client Config Reader";
            }
            worker.ReportProgress(0);
            // Configuration, RunVirtual and publishing server data go into new temporary
            // collections; the displayed ones are swapped only on completion.
            _TClientConfigCollection = new ObservableCollection<ClientConfigItem>();
            _TClientRunVirtualCollection = new ObservableCollection<RunVirtualEntry>();
            _TClientPubSvrCollection = new ObservableCollection<PubSvrItem>();
            _TPSError_ClientConfig = new List<PSError>();

            // The same script prefix as in the package reader is built for these PowerShell reads.
            string xxx = null;
            if (R_RequirePSImport)
            {
                xxx = this.PSRemoteSignedString();
                string pathtoimport = this.PSImportString();
                if (pathtoimport.Length > 0)
                {
                    xxx += "\r\nImport-Module " + pathtoimport;
                }
            }
            try
            {
                // Configuration and RunVirtual entries are read together in the band 0 to 40; any
                // exception is swallowed, leaving the collections partly filled and no result
                // recorded.
                this.List_ClientConfig.GetCollection(_TClientConfigCollection, _TClientRunVirtualCollection, xxx, worker, 0, 40);
                PSError p1 = CreatePsResultInfo(this.List_ClientConfig.TheCommand, this.List_ClientConfig.TheResult);
                _TPSError_ClientConfig.Add(p1);
            }
            catch { }
            worker.ReportProgress(50);
            try
            {
                // Publishing servers are read in the band 50 to 90, with the same swallowed
                // exceptions.
                this.List_ClientPubSvr.GetCollection(_TClientPubSvrCollection, xxx, worker, 50, 90);
                PSError p2 = CreatePsResultInfo(this.List_ClientPubSvr.TheCommand, this.List_ClientPubSvr.TheResult);
                _TPSError_ClientConfig.Add(p2);
            }
            catch { }
            worker.ReportProgress(100);
        }

        /// <summary>
        /// Bs the client cfg rdr_ progress changed.
        /// </summary>
        /// <param name="sender">      .</param>
        /// <param name="e">      .</param>
        private void BGCCfgRdr_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Only the progress bar is updated; the data is applied on completion.
            CCfg_Progress.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Bs the client cfg run worker completed.
        /// </summary>
        /// <param name="sender">      .</param>
        /// <param name="e">      .</param>
        private void BGCCfgRdr_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            CCfg_Progress.Value = 100;
            // A RunVirtual item is active when its package and version are present on the client.
            foreach (RunVirtualEntry rV in _TClientRunVirtualCollection)
            {
                // Each entry starts inactive and is set active only on a match, so a package
                // removed since the last read shows as inactive.
                rV.PkgIsActive = false;
                // Matching uses the displayed client package list, so the result depends on the
                // last completed package read.
                foreach (PkgItem pE in _ClientPkgCollection)
                {
                    try
                    {
                        if (pE.PackageId.ToUpper().Equals(rV.PkgId.ToUpper()) && pE.VersionId.ToUpper().Equals(rV.PkgVerId.ToUpper()))
                        {
                            rV.PkgIsActive = true;
                            break;
                        }
                    }
                    catch { }
                }
            }
            // The displayed collections are replaced with the new ones before the tab is rebuilt
            // on them.
            _ClientConfigCollection = this._TClientConfigCollection;
            _ClientRunVirtualCollection = this._TClientRunVirtualCollection;
            _ClientPubSvrCollection = this._TClientPubSvrCollection;
            // PowerShell results from this read are moved into the results list and the temporary
            // list is cleared.
            foreach (PSError pe in this._TPSError_ClientConfig) { AddPsResultInfo(pe); }
            this._TPSError_ClientConfig.Clear();
            DG_PSErrors.Items.Refresh();
            InitTabClientConfig();
            CCfg_Refresh_Button.IsEnabled = true;
            UpdateTabPsResults();

        }

        ////////
        // Pending Tasks

        /// <summary>
        /// Gets the client pending tasks in background.
        /// </summary>
        private void GetCPendingInBackground()
        {
            // A busy worker makes this call return, so only one pending task read runs at a time.
            if (BGCPending_BackgroundWorker == null) { BGCPending_BackgroundWorker = new BackgroundWorker(); }
            else { if (BGCPending_BackgroundWorker.IsBusy) { return; } else { BGCPending_BackgroundWorker = new BackgroundWorker(); } }

            BGCPending_BackgroundWorker = new BackgroundWorker();
            BGCPending_BackgroundWorker.WorkerSupportsCancellation = false;
            BGCPending_BackgroundWorker.WorkerReportsProgress = true;
            BGCPending_BackgroundWorker.DoWork += BGCPending_DoWork;
            // Only DoWork and completion are attached; progress reports from this worker reach no
            // handler.
            BGCPending_BackgroundWorker.RunWorkerCompleted += BGCPending_RunWorkerCompleted;
            BGCPending_BackgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Bs the client pending.
        /// </summary>
        /// <param name="sender">      .</param>
        /// <param name="e">      .</param>
        private void BGCPending_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;  // this is the magic line found that allows for a progress bar
            if ((System.Threading.Thread.CurrentThread.Name == null) || (System.Threading.Thread.CurrentThread.Name.Length == 0))
            {
                System.Threading.Thread.CurrentThread.Name = "Client Pending Reader";
            }
            worker.ReportProgress(0);
            // The task reader fills the global and user lists that the package reader later uses
            // to set pending flags.
            List_ClientPendingTasks.GetCollection(worker, 0, 100);
            worker.ReportProgress(100);
        }

        /// <summary>
        /// Bs the client pending progress changed.
        /// </summary>
        /// <param name="sender">      .</param>
        /// <param name="e">      .</param>
        private void BGCPending_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// Bs the client pending run worker completed.
        /// </summary>
        /// <param name="sender">      .</param>
        /// <param name="e">      .</param>
        private void BGCPending_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }
    }
}
