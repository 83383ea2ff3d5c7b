/*
 * Drives the client package tab. It lists the App-V packages found at the client, shows one
 * package's properties and XML files, and removes packages. Removing the selected row unpublishes
 * it per user and globally as its flags say, then removes it. Admins (IsUserAnAdmin) run these
 * steps in in-process PowerShell runspaces; everyone else runs them in elevated powershell.exe
 * processes. Each command and its outcome go to the result log through AddPsResultInfo. The list
 * and detail grids are bound to _ClientPkgCollection and _DisplayPropertyRow, and the detail
 * context menu reads the names of the rows built on selection. Each path through both removal
 * handlers ends by starting GetDataFromClientInBackground.
 */
namespace AppV_Manage
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Management.Automation;
    using System.Management.Automation.Runspaces;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Wraps a value in single quotes for use as one argument in a -Command line. Each single
        /// quote is doubled, each double quote gets a backslash before it, and null becomes an
        /// empty quoted argument. For example a'b"c becomes 'a''b\"c' and null becomes ''.
        /// </summary>
        private static string PsQuoteArg(object value)
        {
            string s = (value == null) ? "" : value.ToString();
            return "'" + s.Replace("'", "''").Replace("\"", "\\\"") + "'";
        }

        /// <summary>
        /// Handles Remove on the selected client row. It issues up to three commands in a fixed
        /// order: a per-user unpublish when IsPublishedToUser is set, a global unpublish when
        /// IsPublishedGlobally is set, and then Remove-AppvClientPackage for the row's PackageId
        /// and VersionId. The remove step is attempted on both paths, whatever the flags were.
        /// </summary>
        private void CliMi_Remove_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            // Buttons stay disabled until the background client refresh rebuilds them; an
            // out-of-range selection or a failure also starts that refresh.
            UNC_DisableAllButtons();

            // script_string collects every command issued so far, one per line, so the non-admin
            // OK entries and the outer catch can log the whole sequence; cmd_string holds only the
            // latest command.
            string script_string = "";
            string err = "";
            string cmd_string = "";
            // This setup script runs in each runspace only when R_RequirePSImport is set. The
            // Import-Module line is added only when PSImportString returns a non-empty name, and
            // "\r\n" keeps it on its own line.
            string rs_string = PSRemoteSignedString();
            string impmod = PSImportString();
            if (impmod.Length > 0)
            {
                rs_string += "\r\n" + "Import-Module " + impmod;
            }

            // SelectedIndex is -1 when nothing is selected, so the range check fails and control
            // goes straight to the refresh in the else branch.
            int rownum = DG_ClientPkgs.SelectedIndex;
            if ((rownum >= 0) && (rownum < DG_ClientPkgs.Items.Count))
            {
                try
                {
                    DumpToTextLog((byte)8, "Remove requested on client index=" + rownum.ToString() + " = " + ((PkgItem)DG_ClientPkgs.Items[rownum]).Name);
                    // Admins run the cmdlets inside this process; otherwise each command is handed
                    // as text to its own elevated powershell.exe.
                    if (IsUserAnAdmin)
                    {
                        if (((PkgItem)DG_ClientPkgs.Items[rownum]).IsPublishedToUser)
                        {
                            // Each command gets a new runspace, which the using block disposes, so
                            // no session state carries over from one command to the next; that is
                            // why the setup script is invoked again in each block.
                            using (Runspace myRSpace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create()))
                            {
                            myRSpace.Open();
                            if (R_RequirePSImport)
                            {
                                RunspaceInvoke scriptInvoker = new RunspaceInvoke(myRSpace);
                                scriptInvoker.Invoke(rs_string);
                            }
                            Pipeline pipeline1 = myRSpace.CreatePipeline();
                            // The ids go in as typed parameter values rather than text, so no
                            // quoting is needed here; cmd_string below is only the readable form
                            // written to the log.
                            Command myCommand1 = new Command("Unpublish-AppvClientPackage");
                            myCommand1.Parameters.Add("PackageId", ((PkgItem)DG_ClientPkgs.Items[rownum]).PackageId);
                            myCommand1.Parameters.Add("VersionId", ((PkgItem)DG_ClientPkgs.Items[rownum]).VersionId);
                            pipeline1.Commands.Add(myCommand1);
                            cmd_string = myCommand1.CommandText + " -PackageId " + ((PkgItem)DG_ClientPkgs.Items[rownum]).PackageId + " -VersionId " + ((PkgItem)DG_ClientPkgs.Items[rownum]).VersionId;
                            Command myCommand2 = new Command("Out-Default");
                            myCommand2.MergeMyResults(PipelineResultTypes.Error, PipelineResultTypes.Output);
                            pipeline1.Commands.Add(myCommand2);
                            // This is plain assignment, not an append, because the per-user
                            // unpublish is the first command this path can issue.
                            script_string = cmd_string;
                            // Invoke blocks the UI thread until the cmdlet and Out-Default finish.
                            Collection<PSObject> returnResults1 = pipeline1.Invoke();
                            DumpToTextLog((byte)8, "DetermineIfUnpubUserWorked_ViaPS:  num results=" + returnResults1.Count.ToString());

                            // On errors, each record read from the pipeline's error reader is
                            // logged, shown in its own warning box and added to the result log.
                            // With no errors, the output objects are only logged and a single OK
                            // entry is added.
                            if (pipeline1.HadErrors)
                            {
                                while (!pipeline1.Error.EndOfPipeline)
                                {
                                    String smsg = "";
                                    PSObject tempPSObj = pipeline1.Error.Read() as PSObject;
                                    if (tempPSObj != null)
                                    {
                                        if (smsg.Length > 0) { smsg += "\n"; }
                                        smsg += tempPSObj.ToString();
                                        DumpToTextLog((byte)1, "UnpublishErrorResult=" + tempPSObj.ToString());
                                    }

                                    MessageBox.Show(smsg, "Error from Client PowerShell API", MessageBoxButton.OK, MessageBoxImage.Warning);
                                    AddPsResultInfo(cmd_string, smsg);
                                }
                            }
                            else
                            {
                                foreach (PSObject rtnPSObj in returnResults1)
                                {
                                    DumpToTextLog((byte)9, "UnpublishResult=" + rtnPSObj.ToString());
                                }
                                AddPsResultInfo(cmd_string, "OK.");
                            }
                            }
                        }

                        // This check is independent of the per-user branch, so a package published
                        // both ways gets both unpublish commands, user first.
                        if (((PkgItem)DG_ClientPkgs.Items[rownum]).IsPublishedGlobally)
                        {
                            using (Runspace myRSpace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create()))
                            {
                            myRSpace.Open();
                            if (R_RequirePSImport)
                            {
                                RunspaceInvoke scriptInvoker = new RunspaceInvoke(myRSpace);
                                scriptInvoker.Invoke(rs_string);
                            }
                            Pipeline pipeline1 = myRSpace.CreatePipeline();
                            Command myCommand1 = new Command("Unpublish-AppvClientPackage");
                            // -Global is a switch parameter, so it is added by name with no value.
                            myCommand1.Parameters.Add("Global");
                            myCommand1.Parameters.Add("PackageId", ((PkgItem)DG_ClientPkgs.Items[rownum]).PackageId);
                            myCommand1.Parameters.Add("VersionId", ((PkgItem)DG_ClientPkgs.Items[rownum]).VersionId);
                            pipeline1.Commands.Add(myCommand1);
                            cmd_string = myCommand1.CommandText + " -Global " + " -PackageId " + ((PkgItem)DG_ClientPkgs.Items[rownum]).PackageId + " -VersionId " + ((PkgItem)DG_ClientPkgs.Items[rownum]).VersionId;
                            Command myCommand2 = new Command("Out-Default");
                            myCommand2.MergeMyResults(PipelineResultTypes.Error, PipelineResultTypes.Output);
                            pipeline1.Commands.Add(myCommand2);
                            // Appending after a newline keeps script_string at one command per
                            // line; the length check avoids a leading blank line when the per-user
                            // step did not run.
                            if (script_string.Length > 0) { script_string += "\n"; }
                            script_string += cmd_string;
                            Collection<PSObject> returnResults1 = pipeline1.Invoke();
                            DumpToTextLog((byte)8, "DetermineIfUnpubGlobalWorked_ViaPS:  num results=" + returnResults1.Count.ToString());

                            if (pipeline1.HadErrors)
                            {
                                while (!pipeline1.Error.EndOfPipeline)
                                {
                                    String smsg = "";
                                    PSObject tempPSObj = pipeline1.Error.Read() as PSObject;
                                    if (tempPSObj != null)
                                    {
                                        if (smsg.Length > 0) { smsg += "\n"; }
                                        smsg += tempPSObj.ToString();
                                        DumpToTextLog((byte)1, "UnpublishErrorResult=" + tempPSObj.ToString());
                                    }

                                    MessageBox.Show(smsg, "Error from Client PowerShell API", MessageBoxButton.OK, MessageBoxImage.Warning);
                                    AddPsResultInfo(cmd_string, smsg);
                                }
                            }
                            else
                            {
                                foreach (PSObject rtnPSObj in returnResults1)
                                {
                                    DumpToTextLog((byte)9, "RemoveResult=" + rtnPSObj.ToString());
                                }
                                AddPsResultInfo(cmd_string, "OK.");
                            }
                            }
                        }

                        #region Uses Windows PowerShell

                        {
                            // For admins the remove always runs, even if an unpublish step above
                            // reported errors.
                            using (Runspace myRSpace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create()))
                            {
                            myRSpace.Open();
                            if (R_RequirePSImport)
                            {
                                RunspaceInvoke scriptInvoker = new RunspaceInvoke(myRSpace);
                                scriptInvoker.Invoke(rs_string);
                            }

                            {
                                Pipeline pipeline1 = myRSpace.CreatePipeline();
                                Command myCommand1 = new Command("Remove-AppvClientPackage");
                                myCommand1.Parameters.Add("PackageId", ((PkgItem)DG_ClientPkgs.Items[rownum]).PackageId);
                                myCommand1.Parameters.Add("VersionId", ((PkgItem)DG_ClientPkgs.Items[rownum]).VersionId);
                                pipeline1.Commands.Add(myCommand1);
                                cmd_string = myCommand1.CommandText + " -PackageId " + ((PkgItem)DG_ClientPkgs.Items[rownum]).PackageId + " -VersionId " + ((PkgItem)DG_ClientPkgs.Items[rownum]).VersionId;
                                Command myCommand2 = new Command("Out-Default");
                                myCommand2.MergeMyResults(PipelineResultTypes.Error, PipelineResultTypes.Output);
                                pipeline1.Commands.Add(myCommand2);
                                if (script_string.Length > 0) { script_string += "\n"; }
                                script_string += cmd_string;
                                Collection<PSObject> returnResults1 = pipeline1.Invoke();
                                DumpToTextLog((byte)8, "DetermineIfRemoveWorked_ViaPS:  num results=" + returnResults1.Count.ToString());

                                if (pipeline1.HadErrors)
                                {
                                    while (!pipeline1.Error.EndOfPipeline)
                                    {
                                        String smsg = "";
                                        PSObject tempPSObj = pipeline1.Error.Read() as PSObject;
                                        if (tempPSObj != null)
                                        {
                                            if (smsg.Length > 0) { smsg += "\n"; }
                                            smsg += tempPSObj.ToString();
                                            DumpToTextLog((byte)1, "RemoveErrorResult=" + tempPSObj.ToString());
                                        }

                                        MessageBox.Show(smsg, "Error from Client PowerShell API", MessageBoxButton.OK, MessageBoxImage.Warning);
                                        AddPsResultInfo(cmd_string, smsg);
                                    }
                                }
                                else
                                {
                                    foreach (PSObject rtnPSObj in returnResults1)
                                    {
                                        DumpToTextLog((byte)9, "RemoveResult=" + rtnPSObj.ToString());
                                    }
                                    AddPsResultInfo(cmd_string, "OK.");
                                }

                                // The refresh is queued from inside the runspace block; the admin
                                // path also reaches the one at the end of the try.
                                GetDataFromClientInBackground();
                            }
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        // Non-admin path: commands are built as text for powershell.exe -Command,
                        // so the ids pass through PsQuoteArg.
                        if (((PkgItem)DG_ClientPkgs.Items[rownum]).IsPublishedToUser)
                        {
                            // With PackageId p and VersionId v this yields:
                            // Unpublish-AppvClientPackage -PackageId 'p' -VersionId 'v'.
                            cmd_string =
                            "Unpublish-AppvClientPackage" +
                            " -PackageId " + PsQuoteArg(((PkgItem)DG_ClientPkgs.Items[rownum]).PackageId) +
                            " -VersionId " + PsQuoteArg(((PkgItem)DG_ClientPkgs.Items[rownum]).VersionId);
                            // -NoProfile keeps profile scripts from running in the elevated shell,
                            // -NonInteractive stops it from waiting for input, and Bypass lets the
                            // command run whatever the execution policy is.
                            string script_string_UniV = "-ExecutionPolicy Bypass -NoLogo -NonInteractive -NoProfile -WindowStyle Hidden -Command " + cmd_string;
                            if (script_string.Length > 0) { script_string += "\n"; }
                            script_string += cmd_string;

                            try
                            {
                                ProcessStartInfo startInfo = new ProcessStartInfo("powershell.exe", script_string_UniV);
                                // With UseShellExecute, the runas verb asks Windows to start the
                                // process elevated, which can bring up a consent prompt. Output
                                // cannot be redirected under ShellExecute, so nothing is captured
                                // from the process.
                                startInfo.Verb = "runas";
                                startInfo.CreateNoWindow = true;
                                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                startInfo.RedirectStandardOutput = false;
                                startInfo.RedirectStandardError = false;
                                startInfo.UseShellExecute = true;
                                startInfo.LoadUserProfile = true;
                                Process NewProcess = new Process
                                {
                                    StartInfo = startInfo
                                };
                                NewProcess.Start();
                                // Waits at most 30,000 ms, and the handler moves on either way.
                                // Because nothing is read back, reaching the next line only means
                                // the process started and the wait ended.
                                NewProcess.WaitForExit(30000);
                                NewProcess.Dispose();

                                // Logs all commands issued so far. For a package published both
                                // ways, the three OK entries carry one, two and three command
                                // lines.
                                AddPsResultInfo(script_string, "OK.");
                            }
                            catch (Exception innerEx)
                            {
                                err = "ERROR in UNC_BRemove_Click (UnpubU) using RunAs: " + innerEx.Message;
                                DumpToTextLog(1, err);
                                AddPsResultInfo(cmd_string, err);
                            }
                        }

                        // Checked independently of the per-user step, as on the admin path.
                        if (((PkgItem)DG_ClientPkgs.Items[rownum]).IsPublishedGlobally)
                        {
                            // The -Global switch takes no value, so only the ids are quoted.
                            cmd_string =
                            "Unpublish-AppvClientPackage" + " -Global " +
                            " -PackageId " + PsQuoteArg(((PkgItem)DG_ClientPkgs.Items[rownum]).PackageId) +
                            " -VersionId " + PsQuoteArg(((PkgItem)DG_ClientPkgs.Items[rownum]).VersionId);
                            string script_string_UniV = "-ExecutionPolicy Bypass -NoLogo -NonInteractive -NoProfile -WindowStyle Hidden -Command " + cmd_string;
                            if (script_string.Length > 0) { script_string += "\n"; }
                            script_string += cmd_string;

                            try
                            {
                                ProcessStartInfo startInfo = new ProcessStartInfo("powershell.exe", script_string_UniV);
                                startInfo.Verb = "runas";
                                startInfo.CreateNoWindow = true;
                                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                startInfo.RedirectStandardOutput = false;
                                startInfo.RedirectStandardError = false;
                                startInfo.UseShellExecute = true;
                                startInfo.LoadUserProfile = true;
                                Process NewProcess = new Process
                                {
                                    StartInfo = startInfo
                                };
                                NewProcess.Start();
                                NewProcess.WaitForExit(30000);
                                NewProcess.Dispose();

                                AddPsResultInfo(script_string, "OK.");
                            }
                            catch (Exception innerEx)
                            {
                                err = "ERROR in UNC_BRemove_Click  (UnpubG) using RunAs: " + innerEx.Message;
                                DumpToTextLog(1, err);
                                AddPsResultInfo(cmd_string, err);
                            }
                        }

                        // The remove is built and started whatever the publishing flags were and
                        // whether the unpublish launches succeeded.
                        cmd_string =
                        "Remove-AppvClientPackage" +
                        " -PackageId " + PsQuoteArg(((PkgItem)DG_ClientPkgs.Items[rownum]).PackageId) +
                        " -VersionId " + PsQuoteArg(((PkgItem)DG_ClientPkgs.Items[rownum]).VersionId);
                        string script_stringv = "-ExecutionPolicy Bypass -NoLogo -NonInteractive -NoProfile -WindowStyle Hidden -Command " + cmd_string;
                        if (script_string.Length > 0) { script_string += "\n"; }
                        script_string += cmd_string;

                        try
                        {
                            ProcessStartInfo startInfo = new ProcessStartInfo("powershell.exe", script_stringv);
                            startInfo.Verb = "runas";
                            startInfo.CreateNoWindow = true;
                            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            startInfo.RedirectStandardOutput = false;
                            startInfo.RedirectStandardError = false;
                            startInfo.UseShellExecute = true;
                            startInfo.LoadUserProfile = true;
                            Process NewProcess = new Process
                            {
                                StartInfo = startInfo
                            };
                            NewProcess.Start();
                            NewProcess.WaitForExit(30000);
                            NewProcess.Dispose();

                            AddPsResultInfo(script_string, "OK.");
                        }
                        catch (Exception innerEx)
                        {
                            err = "ERROR in UNC_BRemove_Click (Remove) using RunAs: " + innerEx.Message;
                            DumpToTextLog(1, err);
                            AddPsResultInfo(cmd_string, err);
                        }
                    }

                    // Reached on both paths once the commands have been issued; it brings the list
                    // and the buttons back.
                    GetDataFromClientInBackground();
                }
                catch (Exception ex)
                {
                    err = "ERROR in Remove_Click: " + ex.Message;
                    DumpToTextLog(1, err);
                    AddPsResultInfo(script_string, err);
                    GetDataFromClientInBackground();
                }
            }
            else
            {
                // No valid selection, so only the refresh runs; that is what re-enables the
                // buttons disabled at the top.
                GetDataFromClientInBackground();
            }
        }



        #region Clients Package Tab

        /// <summary>
        /// Both grids are bound to the live collections, so later Clear or Add calls show after an
        /// Items.Refresh.
        /// </summary>
        private void InitTabPackages()
        {
            DG_ClientPkgs.ItemsSource = _ClientPkgCollection;
            DG_ClientPkgDetail.ItemsSource = _DisplayPropertyRow;

            DG_ClientPkgs.Items.Refresh();
            DG_ClientPkgDetail.Items.Refresh();
            Packages_Cleanout_Button.IsEnabled = (_ClientPkgCollection.Count > 0);

            return;
        }

        private void ClearTabPackages(bool refresh)
        {
            // Both grids' collections are emptied. With refresh false, the grids keep showing
            // their old rows until a later Items.Refresh.
            _ClientPkgCollection.Clear();
            _DisplayPropertyRow.Clear();

            if (refresh)
            {
                UpdateTabPackages();
            }
            return;
        }

        private void UpdateTabPackages()
        {
            // A finished read swaps in a new client collection, so the grid is pointed at it
            // again.
            if (DG_ClientPkgs.ItemsSource != _ClientPkgCollection)
            {
                DG_ClientPkgs.ItemsSource = _ClientPkgCollection;
            }
            DG_ClientPkgs.Items.Refresh();
            DG_ClientPkgDetail.Items.Refresh();

            // Clean Out needs at least one package at the client.
            Packages_Cleanout_Button.IsEnabled = (_ClientPkgCollection.Count > 0);

            return;
        }

        private void DG_ClientPkgs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Deselection events carry no added items, so the detail grid keeps its last rows
            // until a new package is picked.
            if (e.AddedItems.Count > 0)
            {
                try
                {
                    // The rows are cleared before the index check, so an out-of-range index leaves
                    // the detail grid empty but still made visible below.
                    _DisplayPropertyRow.Clear();
                    int index = DG_ClientPkgs.SelectedIndex;
                    if (index >= 0 && index < DG_ClientPkgs.Items.Count)
                    {
                        PkgItem pkgi = (PkgItem)DG_ClientPkgs.Items[index];
                        DumpToTextLog(9, @"DISPLAY requested on client index=" + index.ToString() + " = " + pkgi.Name);

                        _DisplayPropertyRow.Add(new DisplayPropertyRow("Name", pkgi.Name));
                        _DisplayPropertyRow.Add(new DisplayPropertyRow("PackageId", pkgi.PackageId));
                        _DisplayPropertyRow.Add(new DisplayPropertyRow("VersionId", pkgi.VersionId));
                        _DisplayPropertyRow.Add(new DisplayPropertyRow("Version", pkgi.Version));
                        _DisplayPropertyRow.Add(new DisplayPropertyRow("Path", pkgi.UNCPath));
                        // N0 formats a whole number with the current culture's group separators,
                        // for example 1234567 as 1,234,567 under en-US.
                        _DisplayPropertyRow.Add(new DisplayPropertyRow("PackageSize", pkgi.PackageSize.ToString("N0")));
                        _DisplayPropertyRow.Add(new DisplayPropertyRow("PercentLoaded", pkgi.PercentLoaded.ToString()));
                        _DisplayPropertyRow.Add(new DisplayPropertyRow("IsPublishedGlobally", pkgi.IsPublishedGlobally.ToString()));
                        _DisplayPropertyRow.Add(new DisplayPropertyRow("IsPublishedToUser", pkgi.IsPublishedToUser.ToString()));
                        _DisplayPropertyRow.Add(new DisplayPropertyRow("InUse", pkgi.InUse.ToString()));
                        _DisplayPropertyRow.Add(new DisplayPropertyRow("IsLoading", pkgi.IsLoading.ToString()));
                        _DisplayPropertyRow.Add(new DisplayPropertyRow("HasAssetIntelligence", pkgi.HasAssetIntelligence.ToString()));
                        _DisplayPropertyRow.Add(new DisplayPropertyRow("UserPending", pkgi.UserPending.ToString()));
                        _DisplayPropertyRow.Add(new DisplayPropertyRow("GlobalPending", pkgi.GlobalPending.ToString()));
                        // The connection-group row appears only for a package in a group, with its
                        // names joined one per line.
                        if (pkgi.IsInAnyConnGroup)
                        {
                            _DisplayPropertyRow.Add(new DisplayPropertyRow("ConnectionGroups", string.Join("\r\n", pkgi.ConnGroupNames)));
                        }

                        // The client's own copies of the package's XML files. Each row is named with
                        // the string that ClientPkgDetails_UpdateContextMenuItems matches to offer
                        // the file for viewing, and is shown only when the file is there.
                        string pkgFolder = Get_ClientConfigPackageInstallRoot() + "\\" + pkgi.PackageId + "\\" + pkgi.VersionId;
                        // The ids are wrapped in braces: PackageId p and VersionId v give
                        // \Microsoft\AppV\Client\Catalog\Packages\{p}\{v}. The same relative path
                        // is placed under the common application data folder for the machine
                        // catalog and under the current user's roaming application data for the
                        // user catalog.
                        string catalogFolder = "\\Microsoft\\AppV\\Client\\Catalog\\Packages\\{" + pkgi.PackageId + "}\\{" + pkgi.VersionId + "}";
                        string machineCatalog = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + catalogFolder;
                        string userCatalog = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + catalogFolder;

                        // The files are checked in a fixed order, so the file rows follow the
                        // property rows as manifest, deployment config, machine user config, then
                        // current-user user config.
                        string fileName = pkgFolder + "\\AppxManifest.xml";
                        if (File.Exists(fileName))
                        {
                            _DisplayPropertyRow.Add(new DisplayPropertyRow(Properties.Resources.CPD_Mi_ViewFileCAppX_String, fileName));
                        }
                        fileName = machineCatalog + "\\DeploymentConfiguration.xml";
                        if (File.Exists(fileName))
                        {
                            _DisplayPropertyRow.Add(new DisplayPropertyRow(Properties.Resources.CPD_Mi_ViewFileCDCF_String, fileName));
                        }
                        fileName = machineCatalog + "\\UserDeploymentConfiguration.xml";
                        if (File.Exists(fileName))
                        {
                            _DisplayPropertyRow.Add(new DisplayPropertyRow(Properties.Resources.CPD_Mi_ViewFileCUCF_G_String, fileName));
                        }
                        fileName = userCatalog + "\\UserDeploymentConfiguration.xml";
                        if (File.Exists(fileName))
                        {
                            _DisplayPropertyRow.Add(new DisplayPropertyRow(Properties.Resources.CPD_Mi_ViewFileCUCF_U_String, fileName));
                        }
                    }

                    DG_ClientPkgDetail.Items.Refresh();
                    DG_ClientPkgDetail.Visibility = Visibility.Visible;
                }
                catch (Exception ex)
                {
                    // An exception partway through leaves whatever rows were added so far, and
                    // skips the refresh and the visibility change above.
                    DumpToTextLog(1, @"ERROR Displaying ClientPkgInfo=" + ex.Message);
                }
            }
            return;
        }

        /// <summary>
        /// Unpublishes and removes every package at the client, one after the other, as the simple
        /// Remove does it for one package, then reads the client again.
        /// </summary>
        private void Packages_Clearout_Click(object sender, RoutedEventArgs e)
        {
            // Cancel, or closing the box, returns before anything is changed.
            if (MessageBox.Show("Unpublish and remove all " + _ClientPkgCollection.Count.ToString() + " packages from this client?", "Clean Out the App-V Client?",
                                MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
            { return; }

            // The wait cursor and the disabled button cover the whole run; this method does not
            // re-enable the button.
            Mouse.OverrideCursor = Cursors.Wait;
            Packages_Cleanout_Button.IsEnabled = false;

            // A copy is walked, so nothing that touches the collection meanwhile can break the loop.
            foreach (PkgItem pkgi in new List<PkgItem>(_ClientPkgCollection))
            {
                Client_ActionStatusLabel.Content = "Removing: " + pkgi.Name;
                // Pumps pending window messages so the status label repaints between packages
                // while the loop holds the UI thread; other queued input can also run at this
                // point.
                System.Windows.Forms.Application.DoEvents();
                try
                {
                    DumpToTextLog(8, "Clean Out requested on " + pkgi.Name);
                    SimpleUnpublishRemove(pkgi);
                }
                catch (Exception ex)
                {
                    string err = "ERROR in Packages_Clearout_Click: " + ex.Message;
                    DumpToTextLog(1, err);
                    AddPsResultInfo("Remove-AppvClientPackage -PackageId " + pkgi.PackageId + " -VersionId " + pkgi.VersionId, err);
                }
            }
            Client_ActionStatusLabel.Content = "Clean Out Complete.";

            // The removals show up in the App-V event logs and in the client's package list.
            GetEventsInBackground();
            GetDataFromClientInBackground();

            Mouse.OverrideCursor = null;
        }

        #endregion Clients Package Tab

        #region Clients Package Details

        /// <summary>
        /// Prepares the detail context menu for the selected row and makes it open at the mouse
        /// pointer.
        /// </summary>
        private void DG_ClientPkgDetail_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DataGrid theDataGrid = sender as DataGrid;
                // SelectedCells[0] throws when no cell is selected; the empty catch then leaves
                // the menu as it was last set.
                DisplayPropertyRow dpr = theDataGrid.SelectedCells[0].Item as DisplayPropertyRow;
                ClientPkgDetails_UpdateContextMenuItems(dpr);
                ContextMenuService.SetPlacement(theDataGrid, System.Windows.Controls.Primitives.PlacementMode.MousePoint);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Collapses all four file items and then shows at most one: the item whose resource string
        /// equals the row's PropertyName, as named by DG_ClientPkgs_SelectionChanged. Any other row
        /// collapses the whole menu. A null row changes nothing.
        /// </summary>
        private void ClientPkgDetails_UpdateContextMenuItems(DisplayPropertyRow dpr)
        {
            bool bAt_least_one_enabled = false;
            if (dpr != null) {
                CPD_Mi_ViewFileCAppX.Visibility = Visibility.Collapsed;
                CPD_Mi_ViewFileCDCF.Visibility = Visibility.Collapsed;
                CPD_Mi_ViewFileCUCF_G.Visibility = Visibility.Collapsed;
                CPD_Mi_ViewFileCUCF_U.Visibility = Visibility.Collapsed;

                if (dpr.PropertyName.Equals(Properties.Resources.CPD_Mi_ViewFileCAppX_String))
                {
                    CPD_Mi_ViewFileCAppX.Visibility = Visibility.Visible;
                    bAt_least_one_enabled = true;
                }
                else if (dpr.PropertyName.Equals(Properties.Resources.CPD_Mi_ViewFileCDCF_String))
                {
                    CPD_Mi_ViewFileCDCF.Visibility = Visibility.Visible;
                    bAt_least_one_enabled = true;
                }
                else if (dpr.PropertyName.Equals(Properties.Resources.CPD_Mi_ViewFileCUCF_G_String))
                {
                    CPD_Mi_ViewFileCUCF_G.Visibility = Visibility.Visible;
                    bAt_least_one_enabled = true;
                }
                else if (dpr.PropertyName.Equals(Properties.Resources.CPD_Mi_ViewFileCUCF_U_String))
                {
                    CPD_Mi_ViewFileCUCF_U.Visibility = Visibility.Visible;
                    bAt_least_one_enabled = true;
                }
                if (bAt_least_one_enabled)
                {
                    ClientPkgDetailContextMenu.Visibility = Visibility.Visible;
                }
                else
                {
                    ClientPkgDetailContextMenu.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void DG_ClientPkgDetail_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                int rownum = DG_ClientPkgDetail.SelectedIndex;
                // Indexes _DisplayPropertyRow by the grid's SelectedIndex, which matches only
                // while the grid shows the collection in its own order.
                ClientPkgDetails_UpdateContextMenuItems(_DisplayPropertyRow[rownum]);
            }
        }

        /// <summary>
        /// Each of the four view handlers passes the selected row's PropertyDetail, which for file
        /// rows is the file's full path, along with the matching resource string as the purpose.
        /// The range check covers the no-selection case.
        /// </summary>
        private void CPD_MI_ViewFileCAppX_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            int rownum = DG_ClientPkgDetail.SelectedIndex;
            if ((rownum >= 0) && (rownum < DG_ClientPkgDetail.Items.Count))
            {
                CPD_ShowXmlFile(Properties.Resources.CPD_Mi_ViewFileCAppX_String, _DisplayPropertyRow[rownum].PropertyDetail);
            }
        }

        private void CPD_MI_ViewFileCDCF_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            int rownum = DG_ClientPkgDetail.SelectedIndex;
            if ((rownum >= 0) && (rownum < DG_ClientPkgDetail.Items.Count))
            {
                CPD_ShowXmlFile(Properties.Resources.CPD_Mi_ViewFileCDCF_String, _DisplayPropertyRow[rownum].PropertyDetail);
            }
        }

        private void CPD_MI_ViewFileCUCF_G_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            int rownum = DG_ClientPkgDetail.SelectedIndex;
            if ((rownum >= 0) && (rownum < DG_ClientPkgDetail.Items.Count))
            {
                CPD_ShowXmlFile(Properties.Resources.CPD_Mi_ViewFileCUCF_G_String, _DisplayPropertyRow[rownum].PropertyDetail);
            }
        }

        private void CPD_MI_ViewFileCUCF_U_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            int rownum = DG_ClientPkgDetail.SelectedIndex;
            if ((rownum >= 0) && (rownum < DG_ClientPkgDetail.Items.Count))
            {
                CPD_ShowXmlFile(Properties.Resources.CPD_Mi_ViewFileCUCF_U_String, _DisplayPropertyRow[rownum].PropertyDetail);
            }
        }

        /// <summary>
        /// Opens a BrowserDisplay window for the XML file. The AppStarting cursor covers the load
        /// and is cleared before Show. Any exception ends the call with no window shown.
        /// </summary>
        private void CPD_ShowXmlFile(string Purpose, string XmlFilename)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.AppStarting;

                BrowserDisplay publishingDetails = new BrowserDisplay();
                publishingDetails.DisplayXmlFile(Purpose, XmlFilename);

                Mouse.OverrideCursor = null;
                publishingDetails.Show();
            }
            catch (Exception)
            {
                return;
            }
        }
        #endregion Clients Package Details

    }

}
