/*
 * Drives App-V client package actions for the package selected in the DG_UncPkgs grid: publish
 * globally or to the current user, unpublish, mount, create or view a code-integrity policy,
 * virus-scan, and open a repair dialog. Most actions open a PowerShell runspace, optionally run a
 * preamble script, build a cmdlet Command with the package's PackageId and VersionId, append
 * Out-Default, invoke it, and report through DumpToTextLog, AddPsResultInfo and message boxes.
 * Global operations that need elevation the user lacks are instead run by an elevated
 * powershell.exe child process. Click handlers usually disable the buttons first and start
 * GetDataFromClientInBackground when an action reports success, and GetEventsInBackground after
 * failures.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Windows;
using System.Windows.Input;

namespace AppV_Manage
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Publishes a package machine-wide, optionally with a dynamic user configuration file, and
        /// returns false on a null item, cmdlet errors, or any exception. An administrator runs the
        /// cmdlet in-process; otherwise an elevated PowerShell process is launched and its outcome
        /// is reported as OK without being checked.
        /// </summary>
        private bool UNC_BPublishGlobally_WithCfg(PkgItem pkgitem, string ConfigFile = "")
        {
            var psCommand = string.Empty;
            var errmsg = string.Empty;
            var bResult = true;

            // A null item skips all work and falls to the else, so the method returns false
            // without logging anything.
            if (pkgitem != null)
                try
                {
                    DumpToTextLog(PsLogInfo, "Publish (Global) requested on " + pkgitem.Name);
                    // Only an elevated user can run a -Global publish in this process; the else
                    // branch gets elevation through a separate process.
                    if (IsUserAnAdmin)
                    {
                        var rspace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
                        rspace.Open();
                        // The preamble runs in the same runspace before the pipeline is created,
                        // so anything it imports is available to the cmdlet below.
                        if (R_RequirePSImport)
                        {
                            var invoker = new RunspaceInvoke(rspace);
                            var RswriteString = PSRemoteSignedString();
                            var importStr = PSImportString();
                            // The import line is appended only when PSImportString returns text,
                            // for example "<remote-signed line>\r\nImport-Module <module>"; with
                            // an empty string only the first part runs.
                            if (importStr.Length > 0) RswriteString = RswriteString + "\r\nImport-Module " + importStr;
                            invoker.Invoke(RswriteString);
                        }

                        var pipeline = rspace.CreatePipeline();
                        var cmd_Publish = new Command("Publish-AppvClientPackage");
                        cmd_Publish.Parameters.Add("PackageId", pkgitem.PackageId);
                        cmd_Publish.Parameters.Add("VersionId", pkgitem.VersionId);
                        // Added as a switch parameter with no value, which the cmdlet reads as
                        // -Global.
                        cmd_Publish.Parameters.Add("Global");
                        // An empty ConfigFile, the default, leaves the cmdlet's own default
                        // configuration in use.
                        if (ConfigFile.Length > 0) cmd_Publish.Parameters.Add("DynamicUserConfigurationPath", ConfigFile);
                        pipeline.Commands.Add(cmd_Publish);
                        // This text only goes to the result log; the real arguments travel as
                        // parameter objects, so the path is not quoted here.
                        psCommand = cmd_Publish.CommandText + " -PackageId " + pkgitem.PackageId + " -VersionId " + pkgitem.VersionId + " -Global";
                        if (ConfigFile.Length > 0) psCommand = psCommand + " -DynamicUserConfigurationPath " + ConfigFile;
                        // Out-Default is the last command, with its error records merged into its
                        // output stream; the cmdlet's failures are then read from pipeline.Error
                        // below.
                        var cmd_OutDefault = new Command("Out-Default");
                        cmd_OutDefault.MergeMyResults(PipelineResultTypes.Error, PipelineResultTypes.Output);
                        pipeline.Commands.Add(cmd_OutDefault);
                        Collection<PSObject> results = pipeline.Invoke();
                        DumpToTextLog(PsLogInfo, "DetermineIfPublishWorked_ViaPS:  num results=" + results.Count);
                        // HadErrors is set when any error record was written, even if the pipeline
                        // did not throw; each record is then read until the error reader reaches
                        // its end.
                        if (pipeline.HadErrors)
                        {
                            while (!pipeline.Error.EndOfPipeline)
                            {
                                // errResult is reset on every pass, so each error record gets its
                                // own message box and its own AddPsResultInfo entry rather than
                                // one combined text.
                                var errResult = string.Empty;
                                if (pipeline.Error.Read() is PSObject errObj)
                                {
                                    if (errResult.Length > 0) errResult += "\n";
                                    errResult = errResult + errObj;
                                    DumpToTextLog(PsLogError, "PublishErrorResult=" + errObj);
                                }

                                _ = MessageBox.Show(errResult, "Error from Client PowerShell API", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                AddPsResultInfo(psCommand, errResult);
                                // The event refresh is started once per error record, so several
                                // errors start several background fetches.
                                GetEventsInBackground();
                            }

                            bResult = false;
                        }
                        else
                        {
                            // Successful output objects are logged at level 9, one line each,
                            // before a single OK is recorded.
                            foreach (PSObject result in results) DumpToTextLog(9, "PublishResult=" + result);
                            AddPsResultInfo(psCommand, "OK.");
                        }
                    }
                    else
                    {
                        // The command is built as one text line for powershell.exe -Command; here
                        // the config path goes through PsQuote because it is parsed as script
                        // text, unlike the parameter object used above.
                        psCommand = "Publish-AppvClientPackage -PackageId " + pkgitem.PackageId + " -VersionId " + pkgitem.VersionId + " -Global";
                        if (ConfigFile.Length > 0) psCommand = psCommand + " -DynamicUserConfigurationPath " + PsQuote(ConfigFile);
                        // -Command must come last, since everything after it is taken as the
                        // script to run.
                        var args = "-ExecutionPolicy Bypass -NoLogo -NonInteractive -NoProfile -WindowStyle Hidden -Command " + psCommand;
                        try
                        {
                            var startInfo = new ProcessStartInfo("powershell.exe", args);
                            // The runas verb asks Windows for elevation; it takes effect only
                            // because UseShellExecute is true, and the output redirections are off
                            // because they cannot be combined with shell execution.
                            startInfo.Verb = "runas";
                            startInfo.CreateNoWindow = true;
                            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            startInfo.RedirectStandardOutput = false;
                            startInfo.RedirectStandardError = false;
                            startInfo.UseShellExecute = true;
                            startInfo.LoadUserProfile = true;
                            var process = new Process { StartInfo = startInfo };
                            _ = process.Start();
                            // Waits at most 30000 ms, that is 30 seconds; the wait result and the
                            // exit code are not read, so OK is recorded even if the child timed
                            // out or failed.
                            _ = process.WaitForExit(30000);
                            process.Dispose();
                            AddPsResultInfo(psCommand, "OK.");
                        }
                        catch (Exception ex)
                        {
                            // Process.Start throws here when elevation is refused at the prompt or
                            // powershell.exe cannot be started; that makes the method return
                            // false.
                            errmsg = "ERROR in UNC_BPublishGlobally_Click using RunAs: " + ex.Message;
                            DumpToTextLog(PsLogError, errmsg);
                            AddPsResultInfo(psCommand, errmsg);
                            bResult = false;
                        }
                    }

                    // Recorded after the cmdlet ran even if it reported errors; only an exception
                    // jumping to the catch below skips it.
                    Publishing_RememberedUNC = pkgitem.UNCPath;
                }
                catch (Exception ex)
                {
                    // Catches failures from runspace creation, the preamble, or pipeline
                    // invocation in the administrator path.
                    errmsg = "ERROR in PublishToGlobally_Click: " + ex.Message;
                    DumpToTextLog(PsLogError, errmsg);
                    AddPsResultInfo(psCommand, errmsg);
                    GetEventsInBackground();
                    bResult = false;
                }
            else bResult = false;
            return bResult;
        }

        /// <summary>
        /// Publishes the selected row to the current user with no configuration file; the index is
        /// checked against the item count because SelectedIndex is -1 when nothing is selected.
        /// </summary>
        private void UNC_BPublishToMe_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            var selectedIndex = DG_UncPkgs.SelectedIndex;
            if (selectedIndex >= 0 && selectedIndex < DG_UncPkgs.Items.Count)
            {
                UNC_DisableAllButtons();
                // UNC_BPublishToMe_WithCfg returns true in every case and already starts a refresh
                // when the publish succeeds, so this line starts another one.
                if (UNC_BPublishToMe_WithCfg((PkgItem)DG_UncPkgs.Items[selectedIndex])) GetDataFromClientInBackground();
            }

            // The wait cursor is cleared here even though the background refresh may still be
            // running.
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Publishes the selected row to the current user, choosing its user configuration file by
        /// how many the item lists: none, exactly one, or several.
        /// </summary>
        private void UNC_BPublishToMe_Click2(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            var selectedIndex = DG_UncPkgs.SelectedIndex;
            if (selectedIndex >= 0 && selectedIndex < DG_UncPkgs.Items.Count)
                if (((PkgItem)DG_UncPkgs.Items[selectedIndex]).UserCfgFile.Count == 0)
                {
                    UNC_DisableAllButtons();
                    if (UNC_BPublishToMe_WithCfg((PkgItem)DG_UncPkgs.Items[selectedIndex])) GetDataFromClientInBackground();
                }
                else if (((PkgItem)DG_UncPkgs.Items[selectedIndex]).UserCfgFile.Count == 1)
                {
                    UNC_DisableAllButtons();
                    if (UNC_BPublishToMe_WithCfg((PkgItem)DG_UncPkgs.Items[selectedIndex], ((PkgItem)DG_UncPkgs.Items[selectedIndex]).UserCfgFile[0])) GetDataFromClientInBackground();
                }
                else
                {
                    // With two or more files the user picks one from a modal list; the buttons are
                    // disabled only after a choice is made.
                    var win = new SelectFromStrings("UserConfig File Selection", "Select which UserConfig file to use:");
                    win.AddList(((PkgItem)DG_UncPkgs.Items[selectedIndex]).UserCfgFile);
                    _ = win.ShowDialog();
                    // Only exit code 0 counts as a choice, and Selection is used as an index into
                    // the same UserCfgFile list that filled the dialog.
                    if (win.ExitCode == 0)
                    {
                        UNC_DisableAllButtons();
                        if (UNC_BPublishToMe_WithCfg((PkgItem)DG_UncPkgs.Items[selectedIndex], ((PkgItem)DG_UncPkgs.Items[selectedIndex]).UserCfgFile[win.Selection])) GetDataFromClientInBackground();
                    }
                }

            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Runs the user publish and starts a refresh when it succeeds; the result variable is
        /// never changed, so this returns true whatever the action did.
        /// </summary>
        private bool UNC_BPublishToMe_WithCfg(PkgItem pkgitem, string ConfigFile = "")
        {
            var result = true;
            if (UNC_BPublishToMe_WithCfg_Action(pkgitem, ConfigFile)) GetDataFromClientInBackground();
            return result;
        }

        /// <summary>
        /// Publishes a package to the current user in-process; no elevation is needed, so there is
        /// no process fallback as in the global case.
        /// </summary>
        private bool UNC_BPublishToMe_WithCfg_Action(PkgItem pkgitem, string ConfigFile = "")
        {
            var result = true;
            var psCommand = string.Empty;
            var errmsg = string.Empty;
            // Unlike the global version, a null item leaves result at true and nothing is run.
            if (pkgitem != null)
                try
                {
                    DumpToTextLog(PsLogInfo, "Publish (User) requested on " + pkgitem.Name);
                    var rspace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
                    rspace.Open();
                    if (R_RequirePSImport)
                    {
                        var invoker = new RunspaceInvoke(rspace);
                        var RswriteString = PSRemoteSignedString();
                        var importStr = PSImportString();
                        if (importStr.Length > 0) RswriteString = RswriteString + "\r\nImport-Module " + importStr;
                        invoker.Invoke(RswriteString);
                    }

                    var pipeline = rspace.CreatePipeline();
                    var cmd_Publish = new Command("Publish-AppvClientPackage");
                    cmd_Publish.Parameters.Add("PackageId", pkgitem.PackageId);
                    cmd_Publish.Parameters.Add("VersionId", pkgitem.VersionId);
                    // Same optional configuration rule as the global publish; an empty path omits
                    // the parameter.
                    if (ConfigFile.Length > 0) cmd_Publish.Parameters.Add("DynamicUserConfigurationPath", ConfigFile);
                    pipeline.Commands.Add(cmd_Publish);
                    psCommand = cmd_Publish.CommandText + " -PackageId " + pkgitem.PackageId + " -VersionId " + pkgitem.VersionId;
                    if (ConfigFile.Length > 0) psCommand = psCommand + " -DynamicUserConfigurationPath " + ConfigFile;
                    var cmd_OutDefault = new Command("Out-Default");
                    cmd_OutDefault.MergeMyResults(PipelineResultTypes.Error, PipelineResultTypes.Output);
                    pipeline.Commands.Add(cmd_OutDefault);
                    Collection<PSObject> results = pipeline.Invoke();
                    DumpToTextLog(PsLogInfo, "DetermineIfPublishWorked_ViaPS:  num results=" + results.Count);
                    // Each error record gets its own message box, result entry, and event refresh;
                    // after the loop the method returns false.
                    if (pipeline.HadErrors)
                    {
                        while (!pipeline.Error.EndOfPipeline)
                        {
                            var errResult = string.Empty;
                            if (pipeline.Error.Read() is PSObject errObj)
                            {
                                if (errResult.Length > 0) errResult += "\n";
                                errResult = errResult + errObj;
                                DumpToTextLog(PsLogError, "PublishWithCfgErrorResult=" + errObj);
                            }

                            _ = MessageBox.Show(errResult, "Error from Client PowerShell API", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            AddPsResultInfo(psCommand, errResult);
                            GetEventsInBackground();
                        }

                        result = false;
                    }
                    else
                    {
                        foreach (PSObject psResult in results) DumpToTextLog(9, "PublishResult=" + psResult);
                        AddPsResultInfo(psCommand, "OK.");
                    }

                    // Recorded after cmdlet errors too, but not when an exception is thrown.
                    Publishing_RememberedUNC = pkgitem.UNCPath;
                }
                catch (Exception ex)
                {
                    // Any exception also triggers an event refresh and makes the method return
                    // false.
                    errmsg = "ERROR in PublishToMe_Click: " + ex.Message;
                    DumpToTextLog(PsLogError, errmsg);
                    AddPsResultInfo(psCommand, errmsg);
                    GetEventsInBackground();
                    result = false;
                }

            return result;
        }

        /// <summary>
        /// Unpublishes the selected row; unlike most handlers it does not disable the buttons
        /// first.
        /// </summary>
        private void UNC_BUnPublish_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            var selectedIndex = DG_UncPkgs.SelectedIndex;
            if (selectedIndex >= 0 && selectedIndex < DG_UncPkgs.Items.Count)
                try
                {
                    // On success the row's UNC path is remembered before the client data is
                    // fetched again.
                    if (UNC_BUnPublish_Action((PkgItem)DG_UncPkgs.Items[selectedIndex]))
                    {
                        Publishing_RememberedUNC = ((PkgItem)DG_UncPkgs.Items[selectedIndex]).UNCPath;
                        GetDataFromClientInBackground();
                    }
                    else GetEventsInBackground();
                }
                catch
                {
                }

            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Unpublishes a package, globally if it is published globally, and returns true once the
        /// steps finish without throwing, even when the cmdlet reported errors or the elevated
        /// child was refused.
        /// </summary>
        private bool UNC_BUnPublish_Action(PkgItem pkgi)
        {
            var psCommand = string.Empty;
            var errmsg = string.Empty;
            try
            {
                DumpToTextLog(PsLogInfo, "Unpublish requested on " + pkgi.Name);
                // The in-process path is used when the user is an administrator or when no global
                // publishing has to be removed; only a non-admin removing a global publish needs
                // the elevated process.
                if (IsUserAnAdmin || !pkgi.IsPublishedGlobally)
                {
                    var rspace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
                    rspace.Open();
                    if (R_RequirePSImport)
                    {
                        var invoker = new RunspaceInvoke(rspace);
                        var RswriteString = PSRemoteSignedString();
                        var importStr = PSImportString();
                        if (importStr.Length > 0) RswriteString = RswriteString + "\r\nImport-Module " + importStr;
                        invoker.Invoke(RswriteString);
                    }

                    var pipeline = rspace.CreatePipeline();
                    var cmd_Unpublish = new Command("Unpublish-AppvClientPackage");
                    cmd_Unpublish.Parameters.Add("PackageId", pkgi.PackageId);
                    cmd_Unpublish.Parameters.Add("VersionId", pkgi.VersionId);
                    psCommand = cmd_Unpublish.CommandText + " -PackageId " + pkgi.PackageId + " -VersionId " + pkgi.VersionId;
                    // The same flag picks both the cmdlet switch and the logged text, so the two
                    // stay matched.
                    if (pkgi.IsPublishedGlobally)
                    {
                        cmd_Unpublish.Parameters.Add("Global");
                        psCommand += " -Global";
                    }

                    pipeline.Commands.Add(cmd_Unpublish);
                    var cmd_OutDefault = new Command("Out-Default");
                    cmd_OutDefault.MergeMyResults(PipelineResultTypes.Error, PipelineResultTypes.Output);
                    pipeline.Commands.Add(cmd_OutDefault);
                    Collection<PSObject> results = pipeline.Invoke();
                    DumpToTextLog(PsLogInfo, "DetermineIfUnpublishWorked_ViaPS:  num results=" + results.Count);
                    // Unlike the publish and mount methods, errors here do not start an event
                    // refresh or change the return value.
                    if (pipeline.HadErrors)
                        while (!pipeline.Error.EndOfPipeline)
                        {
                            var errResult = string.Empty;
                            if (pipeline.Error.Read() is PSObject errObj)
                            {
                                if (errResult.Length > 0) errResult += "\n";
                                errResult = errResult + errObj;
                                DumpToTextLog(PsLogError, "UnpublishErrorResult=" + errObj);
                            }

                            _ = MessageBox.Show(errResult, "Error from Client PowerShell API", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            AddPsResultInfo(psCommand, errResult);
                        }
                    else
                    {
                        foreach (PSObject result in results) DumpToTextLog(9, "UnpublishResult=" + result);
                        AddPsResultInfo(psCommand, "OK.");
                    }
                }
                else
                {
                    // Reached only when the user is not an administrator and the package is
                    // published globally, so -Global is always part of this command.
                    psCommand = "Unpublish-AppvClientPackage -PackageId " + pkgi.PackageId + " -VersionId " + pkgi.VersionId + " -Global";
                    var args = "-ExecutionPolicy Bypass -NoLogo -NonInteractive -NoProfile -WindowStyle Hidden -Command " + psCommand;
                    try
                    {
                        var startInfo = new ProcessStartInfo("powershell.exe", args);
                        startInfo.Verb = "runas";
                        startInfo.CreateNoWindow = true;
                        startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        startInfo.RedirectStandardOutput = false;
                        startInfo.RedirectStandardError = false;
                        startInfo.UseShellExecute = true;
                        startInfo.LoadUserProfile = true;
                        var process = new Process { StartInfo = startInfo };
                        _ = process.Start();
                        // Waits up to 30 seconds; the child's outcome is not checked before OK is
                        // recorded.
                        _ = process.WaitForExit(30000);
                        process.Dispose();
                        AddPsResultInfo(psCommand, "OK.");
                    }
                    catch (Exception ex)
                    {
                        // A refused elevation or start failure is logged here, and execution still
                        // reaches return true.
                        errmsg = "ERROR in UNC_BUnPublishGlobally_Click using RunAs: " + ex.Message;
                        DumpToTextLog(PsLogError, errmsg);
                        AddPsResultInfo(psCommand, errmsg);
                    }
                }

                // Reached after both paths unless an exception escaped to the outer catch, for
                // example a null pkgi.
                return true;
            }
            catch (Exception ex)
            {
                // The only path that returns false; it neither shows a message box nor refreshes
                // events.
                errmsg = "ERROR in UnPublishTo_Click: " + ex.Message;
                DumpToTextLog(PsLogError, errmsg);
                AddPsResultInfo(psCommand, errmsg);
            }

            return false;
        }

        /// <summary>
        /// Mounts the selected package; the buttons are disabled before the selection is checked,
        /// so they stay disabled when nothing is selected.
        /// </summary>
        private void UNC_BLoad_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            UNC_DisableAllButtons();
            var selectedIndex = DG_UncPkgs.SelectedIndex;
            // The && chain stops before the cast when the index is out of range, and the refresh
            // runs only when the mount returns true.
            if (selectedIndex >= 0 && selectedIndex < DG_UncPkgs.Items.Count && UNC_LoadPackage((PkgItem)DG_UncPkgs.Items[selectedIndex])) GetDataFromClientInBackground();
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Mounts the package content through Mount-AppvClientPackage, returning false on cmdlet
        /// errors or exceptions; a null item returns true with nothing done.
        /// </summary>
        private bool UNC_LoadPackage(PkgItem pkgitem)
        {
            var psCommand = string.Empty;
            var errmsg = string.Empty;
            var result = true;
            if (pkgitem != null)
                try
                {
                    DumpToTextLog(PsLogInfo, "Mount requested on " + pkgitem.Name);
                    var rspace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
                    rspace.Open();
                    if (R_RequirePSImport)
                    {
                        var invoker = new RunspaceInvoke(rspace);
                        var RswriteString = PSRemoteSignedString();
                        var importStr = PSImportString();
                        if (importStr.Length > 0) RswriteString = RswriteString + "\r\nImport-Module " + importStr;
                        invoker.Invoke(RswriteString);
                    }

                    var pipeline = rspace.CreatePipeline();
                    var cmd_Load = new Command("Mount-AppvClientPackage");
                    cmd_Load.Parameters.Add("PackageId", pkgitem.PackageId);
                    cmd_Load.Parameters.Add("VersionId", pkgitem.VersionId);
                    psCommand = cmd_Load.CommandText + " -PackageId " + pkgitem.PackageId + " -VersionId " + pkgitem.VersionId;
                    pipeline.Commands.Add(cmd_Load);
                    var cmd_OutDefault = new Command("Out-Default");
                    cmd_OutDefault.MergeMyResults(PipelineResultTypes.Error, PipelineResultTypes.Output);
                    pipeline.Commands.Add(cmd_OutDefault);
                    Collection<PSObject> results = pipeline.Invoke();
                    DumpToTextLog(PsLogInfo, "DetermineIfRepairWorked_ViaPS:  num results=" + results.Count);

                    // result is set false inside the loop, once per error record; any record makes
                    // the method return false.
                    if (pipeline.HadErrors)
                    {
                        while (!pipeline.Error.EndOfPipeline)
                        {
                            var errResult = string.Empty;
                            if (pipeline.Error.Read() is PSObject errObj)
                            {
                                if (errResult.Length > 0) errResult += "\n";
                                errResult = errResult + errObj;
                                DumpToTextLog(PsLogError, "LoadErrorResult=" + errObj);
                            }

                            _ = MessageBox.Show(errResult, "Error from Client PowerShell API", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            AddPsResultInfo(psCommand, errResult);
                            GetEventsInBackground();
                            result = false;
                        }
                    }
                    else
                    {
                        foreach (PSObject psResult in results) DumpToTextLog(9, "LoadResult=" + psResult);
                        AddPsResultInfo(psCommand, "OK.");
                    }

                    // Remembered after the cmdlet ran, with or without cmdlet errors.
                    Publishing_RememberedUNC = pkgitem.UNCPath;
                }
                catch (Exception ex)
                {
                    errmsg = "ERROR in Mount_Click: " + ex.Message;
                    DumpToTextLog(PsLogError, errmsg);
                    AddPsResultInfo(psCommand, errmsg);
                    GetEventsInBackground();
                    result = false;
                }

            return result;
        }

        /// <summary>
        /// Builds a code-integrity policy for the selected package, then refreshes client data
        /// whether or not anything was selected; the wait cursor is not set here.
        /// </summary>
        private void UNC_BCIPolicy_Click(object sender, RoutedEventArgs e)
        {
            UNC_DisableAllButtons();
            var selectedIndex = DG_UncPkgs.SelectedIndex;
            if (selectedIndex >= 0 && selectedIndex < DG_UncPkgs.Items.Count) UNC_CreateBIPolicy((PkgItem)DG_UncPkgs.Items[selectedIndex]);
            GetDataFromClientInBackground();
        }

        /// <summary>
        /// Writes a PowerShell script that scans the package's folder under the client install root
        /// with New-CIPolicy, runs it, and records the script and its outcome; the function returns
        /// nothing and reports only through the log and result entry.
        /// </summary>
        private void UNC_CreateBIPolicy(PkgItem pkgitem)
        {
            var psCommand = string.Empty;
            var errmsg = string.Empty;
            try
            {
                // Values go into single-quoted PowerShell strings, where a quote is escaped by
                // doubling it, so a path like O'Neil becomes O''Neil.
                var CIPolicyStr = "$PkgInstallRoot = '" + Get_ClientConfigPackageInstallRoot().Replace("'", "''") + "'\r\n";
                // The last four characters of the package file path are cut off and replaced, so
                // C:\Pkgs\App.appv gives C:\Pkgs\AppCIPolicy.xml; a path shorter than four
                // characters throws and lands in the catch.
                CIPolicyStr = CIPolicyStr + "$FilePath = '" + (pkgitem.FilePathName.Substring(0, pkgitem.FilePathName.Length - 4) + "CIPolicy.xml").Replace("'", "''") + "'\r\n";
                CIPolicyStr = CIPolicyStr + "$LogPath = '" + (pkgitem.FilePathName.Substring(0, pkgitem.FilePathName.Length - 4) + "CIPolicyLog.txt").Replace("'", "''") + "'\r\n";
                // The scan folder is install root\PackageId\VersionId, joined in PowerShell from
                // $PkgInstallRoot and a quoted suffix.
                CIPolicyStr = CIPolicyStr + "$ScanPath = $PkgInstallRoot+'\\" + pkgitem.PackageId.ToString().Replace("'", "''") + "\\" + pkgitem.VersionId.ToString().Replace("'", "''") + "'\r\n";
                CIPolicyStr += "new-CIPolicy ";
                // The mode switch is added only when R_CIPolicyDenyAudit matches the Deny mode
                // name, compared without case; any other value adds no switch.
                if (R_CIPolicyDenyAudit.ToUpper().Equals(CodeIntegrityModes.Deny.ToString().ToUpper())) CIPolicyStr = CIPolicyStr + " -" + R_CIPolicyDenyAudit + " ";
                // 3>$LogPath sends the warning stream, stream 3, to the log file beside the
                // package; the primary and fallback levels come straight from settings.
                CIPolicyStr = CIPolicyStr + " -Level " + R_CIPolicyPrimaryLevel + "  -Fallback " + R_CIPolicyFallbackLevel + "  -FilePath $FilePath -UserPEs  -NoShadowCopy  -ScanPath $ScanPath 3>$LogPath\r\n";
                psCommand = CIPolicyStr;
                var rspace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
                rspace.Open();
                if (R_RequirePSImport)
                {
                    var invoker = new RunspaceInvoke(rspace);
                    var RswriteString = PSRemoteSignedString();
                    var importStr = PSImportString();
                    if (importStr.Length > 0) RswriteString = RswriteString + "\r\nImport-Module " + importStr;
                    invoker.Invoke(RswriteString);
                }

                var pipeline = rspace.CreatePipeline();
                var pipelineText = CIPolicyStr;
                // The whole text runs as one script, unlike the other actions, which add a Command
                // with parameters.
                pipeline.Commands.AddScript(pipelineText);
                Collection<PSObject> results = pipeline.Invoke();
                DumpToTextLog(9, "UNC_CreateBIPolicy_ViaPS:  num results=" + results.Count);
                if (pipeline.HadErrors)
                {
                    while (!pipeline.Error.EndOfPipeline)
                    {
                        var errResult = string.Empty;
                        if (pipeline.Error.Read() is PSObject errObj)
                        {
                            if (errResult.Length > 0) errResult += "\n";
                            errResult = errResult + errObj;
                            DumpToTextLog(PsLogError, "ExternalCmdErrorResult=" + errObj);
                        }

                        _ = MessageBox.Show(errResult, "Error from Client PowerShell API", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        // errmsg keeps only the last error record, since it is overwritten on each
                        // pass.
                        errmsg = errResult;
                    }
                }
                else
                {
                    // On success the result entry reads OK followed by the .NET type name of each
                    // output object, for example "OK System.String".
                    errmsg = "OK";
                    try
                    {
                        foreach (PSObject result in results)
                        {
                            _ = result.GetType().ToString();
                            errmsg = errmsg + " " + result.GetType();
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and their message becomes the result text; no message box
                // is shown.
                DumpToTextLog(PsLogError, "ERROR = " + ex.Message);
                errmsg = ex.Message;
            }

            // Runs on every path, so a result entry is recorded whether the script succeeded,
            // reported errors, or threw.
            AddPsResultInfo(psCommand, errmsg);
        }

        /// <summary>
        /// Opens the policy XML for the selected package if it exists, using the same file-name
        /// rule as UNC_CreateBIPolicy; a missing file is ignored silently.
        /// </summary>
        private void UNC_BViewCIPolicy_Click(object sender, RoutedEventArgs e)
        {
            var selectedIndex = DG_UncPkgs.SelectedIndex;
            if (selectedIndex >= 0 && selectedIndex < DG_UncPkgs.Items.Count)
            {
                var filename = ((PkgItem)DG_UncPkgs.Items[selectedIndex]).FilePathName.Substring(0, ((PkgItem)DG_UncPkgs.Items[selectedIndex]).FilePathName.Length - 4) + "CIPolicy.xml";
                if (File.Exists(filename)) CPD_ShowXmlFile(Properties.Resources.CI_Policy_String, filename);
            }
        }

        /// <summary>
        /// Scans the selected package with a success notice enabled, then refreshes client data;
        /// the scan's return value is ignored.
        /// </summary>
        private void UNC_BScan_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            UNC_DisableAllButtons();
            var selectedIndex = DG_UncPkgs.SelectedIndex;
            if (selectedIndex >= 0 && selectedIndex < DG_UncPkgs.Items.Count)
            {
                _ = UNC_Scan((PkgItem)DG_UncPkgs.Items[selectedIndex], true);
                GetDataFromClientInBackground();
            }

            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Makes sure the package is fully mounted, then runs the antivirus scan on its folder;
        /// returns false only when something throws.
        /// </summary>
        private bool UNC_Scan(PkgItem pkgitem, bool showSuccess)
        {
            var result = true;
            try
            {
                DumpToTextLog(PsLogInfo, "AV Scan requested on " + pkgitem.Name);
                // A PercentLoaded below 100 means not all content is on disk yet, so it is mounted
                // first; the mount result is ignored and the scan goes ahead either way.
                if (pkgitem.PercentLoaded < 100U) _ = UNC_LoadPackage(pkgitem);
                // The scanned folder is install root\PackageId\VersionId, the same layout as the
                // CI policy scan path.
                LaunchAntiVirus(Get_ClientConfigPackageInstallRoot() + "\\" + pkgitem.PackageId + "\\" + pkgitem.VersionId, showSuccess);
            }
            catch
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Gathers the selected package and each enabled connection group that contains it into a
        /// list and opens the repair dialog; psCommand stays empty, so failures are recorded with
        /// no command text.
        /// </summary>
        private void UNC_BRepair_Click(object sender, RoutedEventArgs e)
        {
            UNC_DisableAllButtons();
            var psCommand = string.Empty;
            var errmsg = string.Empty;
            var selectedIndex = DG_UncPkgs.SelectedIndex;
            if (selectedIndex >= 0 && selectedIndex < DG_UncPkgs.Items.Count)
                try
                {
                    DumpToTextLog(PsLogInfo, "Repair requested on index=" + selectedIndex + " = " + ((PkgItem)DG_UncPkgs.Items[selectedIndex]).Name);
                    DumpToTextLog(PsLogUIDebug, "SelRepair requested");
                    var sType = SelRepairTypes.Both;
                    // The scope follows the publish flags: both, global only, or user only; a
                    // package published neither way keeps None.
                    var sScope = SelRepairScopes.None;
                    if (((PkgItem)DG_UncPkgs.Items[selectedIndex]).IsPublishedGlobally && ((PkgItem)DG_UncPkgs.Items[selectedIndex]).IsPublishedToUser)
                    {
                        sScope = SelRepairScopes.Both;
                    }
                    else if (((PkgItem)DG_UncPkgs.Items[selectedIndex]).IsPublishedGlobally && !((PkgItem)DG_UncPkgs.Items[selectedIndex]).IsPublishedToUser)
                    {
                        sScope = SelRepairScopes.GlobalOnly;
                    }
                    else if (!((PkgItem)DG_UncPkgs.Items[selectedIndex]).IsPublishedGlobally && ((PkgItem)DG_UncPkgs.Items[selectedIndex]).IsPublishedToUser)
                    {
                        sScope = SelRepairScopes.UserOnly;
                    }

                    var repairItems = new ObservableCollection<SelRepairItem>();

                    // The package is always item 0 and starts selected; connection groups are
                    // added after it and start unselected.
                    var pkg = new SelRepairItem(true, "Package", ((PkgItem)DG_UncPkgs.Items[selectedIndex]).Name, ((PkgItem)DG_UncPkgs.Items[selectedIndex]).PackageId,
                        ((PkgItem)DG_UncPkgs.Items[selectedIndex]).VersionId, ((PkgItem)DG_UncPkgs.Items[selectedIndex]).IsPublishedToUser,
                        ((PkgItem)DG_UncPkgs.Items[selectedIndex]).IsPublishedGlobally, false, "n/a", ((PkgItem)DG_UncPkgs.Items[selectedIndex]).InUse);
                    repairItems.Add(pkg);
                    var bestIndex = 0;
                    // Starts above any priority expected here; a group must have a strictly lower
                    // number to be chosen, so on equal priorities the first group found wins.
                    var bestPriority = 64000U;
                    var groupIndex = 1;
                    // Groups disabled both for the user and globally are skipped entirely.
                    foreach (var connectionGroupItem in _ConnectionGroupCollection)
                        if (connectionGroupItem.IsEnabledToUser || connectionGroupItem.IsEnabledGlobally)
                            foreach (var conn in connectionGroupItem.ConnItemList)
                                if (conn.PackageId.Equals(((PkgItem)DG_UncPkgs.Items[selectedIndex]).PackageId) && conn.VersionId.Equals(((PkgItem)DG_UncPkgs.Items[selectedIndex]).VersionId))
                                {
                                    var group = new SelRepairItem(false, "Group", connectionGroupItem.Name, connectionGroupItem.GroupId, connectionGroupItem.VersionId,
                                        connectionGroupItem.IsEnabledToUser, connectionGroupItem.IsEnabledGlobally, true, connectionGroupItem.Priority.ToString(),
                                        connectionGroupItem.InUse);
                                    repairItems.Add(group);
                                    // A lower Priority value is treated as better; with groups of
                                    // priority 5 and then 2, bestIndex ends at 2 and bestPriority
                                    // at 2.
                                    if (connectionGroupItem.Priority < bestPriority)
                                    {
                                        bestIndex = groupIndex;
                                        bestPriority = connectionGroupItem.Priority;
                                    }

                                    // groupIndex tracks the position of the next group in
                                    // repairItems, which starts at 1 because the package holds
                                    // index 0.
                                    groupIndex++;
                                    // Stops scanning this group's members after the first match,
                                    // so each group is added at most once.
                                    break;
                                }

                    // When a group was chosen, exactly that group is selected and all other items,
                    // the package included, are deselected.
                    if (bestIndex != 0)
                    {
                        uint itemIndex = 0U;
                        foreach (var item in repairItems)
                        {
                            if (bestIndex == itemIndex) item.Selected = true;
                            else item.Selected = false;
                            itemIndex += 1U;
                        }
                    }

                    try
                    {
                        // The dialog is modal and its result is not read here; the repair itself
                        // is left to the dialog.
                        var dlg = new SelectRepairDetails(sType, sScope, repairItems);
                        _ = dlg.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        // A failure to build or show the dialog is only logged.
                        DumpToTextLog(PsLogError, "ERROR = " + ex.Message);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, such as a bad cast of the selected row, is logged and
                    // recorded, then client events are refreshed.
                    errmsg = "ERROR in PkgRepair_Click: " + ex.Message;
                    DumpToTextLog(PsLogError, errmsg);
                    AddPsResultInfo(psCommand, errmsg);
                    GetEventsInBackground();
                }
        }
    }
}
