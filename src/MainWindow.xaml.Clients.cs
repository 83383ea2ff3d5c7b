namespace AppV_Manage
{
    using System;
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
        /// Wraps a value as a single-quoted PowerShell literal for a command line; null becomes ''.
        /// Each single quote is doubled, so O'Neil becomes 'O''Neil', and each double quote gets a
        /// backslash so it reaches powershell.exe intact.
        /// </summary>
        private static string PsQuoteArg(object value)
        {
            string s = (value == null) ? "" : value.ToString();
            return "'" + s.Replace("'", "''").Replace("\"", "\\\"") + "'";
        }

        /// <summary>
        /// Unpublishes the selected client package for the user and globally as needed, then
        /// removes it. Admins run the cmdlets in-process; other users go through elevated
        /// powershell.exe processes.
        /// </summary>
        private void CliMi_Remove_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            // Buttons stay disabled until the background client refresh rebuilds them; an
            // out-of-range selection returns with them still disabled.
            UNC_DisableAllButtons();

            string script_string = "";
            string err = "";
            string cmd_string = "";
            // The policy and import text runs only when R_RequirePSImport is set, ahead of each
            // cmdlet, in every runspace opened below.
            string rs_string = PSRemoteSignedString();
            string impmod = PSImportString();
            if (impmod.Length > 0)
            {
                rs_string += "\r\n" + "Import-Module " + impmod;
            }

            // The row is re-read from Items by index at every step, so the selection must not
            // change while this handler runs.
            int rownum = DG_ClientPkgs.SelectedIndex;
            if ((rownum >= 0) && (rownum < DG_ClientPkgs.Items.Count))
            {
                try
                {
                    DumpToTextLog((byte)8, "Remove requested on client index=" + rownum.ToString() + " = " + ((PkgItem)DG_ClientPkgs.Items[rownum]).Name);
                    if (IsUserAnAdmin)
                    {
                        // User unpublish comes first, then global, then remove, so the package is
                        // no longer published when Remove-AppvClientPackage runs.
                        if (((PkgItem)DG_ClientPkgs.Items[rownum]).IsPublishedToUser)
                        {
                            Runspace myRSpace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
                            myRSpace.Open();
                            if (R_RequirePSImport)
                            {
                                RunspaceInvoke scriptInvoker = new RunspaceInvoke(myRSpace);
                                scriptInvoker.Invoke(rs_string);
                            }
                            Pipeline pipeline1 = myRSpace.CreatePipeline();
                            Command myCommand1 = new Command("Unpublish-AppvClientPackage");
                            myCommand1.Parameters.Add("PackageId", ((PkgItem)DG_ClientPkgs.Items[rownum]).PackageId);
                            myCommand1.Parameters.Add("VersionId", ((PkgItem)DG_ClientPkgs.Items[rownum]).VersionId);
                            pipeline1.Commands.Add(myCommand1);
                            // cmd_string is only the text logged in the history; the cmdlet
                            // receives its values through Parameters, not this string.
                            cmd_string = myCommand1.CommandText + " -PackageId " + ((PkgItem)DG_ClientPkgs.Items[rownum]).PackageId + " -VersionId " + ((PkgItem)DG_ClientPkgs.Items[rownum]).VersionId;
                            Command myCommand2 = new Command("Out-Default");
                            // Errors are merged into the output stream so Out-Default receives
                            // both; errors are still read from pipeline1.Error below.
                            myCommand2.MergeMyResults(PipelineResultTypes.Error, PipelineResultTypes.Output);
                            pipeline1.Commands.Add(myCommand2);
                            // script_string collects every command run in this handler, one per
                            // line, for the outer error entry.
                            script_string = cmd_string;
                            Collection<PSObject> returnResults1 = pipeline1.Invoke();
                            DumpToTextLog((byte)8, "DetermineIfUnpubUserWorked_ViaPS:  num results=" + returnResults1.Count.ToString());

                            if (pipeline1.HadErrors)
                            {
                                // Each error record gets its own message box and history entry;
                                // smsg is reset every pass, so it never holds more than one error.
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

                        // A package can be published both to the user and globally; both unpublish
                        // steps can run in one click.
                        if (((PkgItem)DG_ClientPkgs.Items[rownum]).IsPublishedGlobally)
                        {
                            Runspace myRSpace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
                            myRSpace.Open();
                            if (R_RequirePSImport)
                            {
                                RunspaceInvoke scriptInvoker = new RunspaceInvoke(myRSpace);
                                scriptInvoker.Invoke(rs_string);
                            }
                            Pipeline pipeline1 = myRSpace.CreatePipeline();
                            Command myCommand1 = new Command("Unpublish-AppvClientPackage");
                            // A switch parameter added by name alone, equal to -Global on the
                            // command line.
                            myCommand1.Parameters.Add("Global");
                            myCommand1.Parameters.Add("PackageId", ((PkgItem)DG_ClientPkgs.Items[rownum]).PackageId);
                            myCommand1.Parameters.Add("VersionId", ((PkgItem)DG_ClientPkgs.Items[rownum]).VersionId);
                            pipeline1.Commands.Add(myCommand1);
                            cmd_string = myCommand1.CommandText + " -Global " + " -PackageId " + ((PkgItem)DG_ClientPkgs.Items[rownum]).PackageId + " -VersionId " + ((PkgItem)DG_ClientPkgs.Items[rownum]).VersionId;
                            Command myCommand2 = new Command("Out-Default");
                            myCommand2.MergeMyResults(PipelineResultTypes.Error, PipelineResultTypes.Output);
                            pipeline1.Commands.Add(myCommand2);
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

                        #region Uses Windows PowerShell

                        {
                            // The remove step runs whatever the publish state, in its own
                            // runspace.
                            Runspace myRSpace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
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

                                // Refreshes the client list after the admin path; the outer call
                                // below runs it again for both paths.
                                GetDataFromClientInBackground();
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        // Non-admin path: each step is a separate elevated powershell.exe, so
                        // every step may raise its own elevation prompt.
                        if (((PkgItem)DG_ClientPkgs.Items[rownum]).IsPublishedToUser)
                        {
                            // Values go through PsQuoteArg because here they are parsed as
                            // command-line text, unlike the Parameters of the admin path.
                            cmd_string =
                            "Unpublish-AppvClientPackage" +
                            " -PackageId " + PsQuoteArg(((PkgItem)DG_ClientPkgs.Items[rownum]).PackageId) +
                            " -VersionId " + PsQuoteArg(((PkgItem)DG_ClientPkgs.Items[rownum]).VersionId);
                            string script_string_UniV = "-ExecutionPolicy Bypass -NoLogo -NonInteractive -NoProfile -WindowStyle Hidden -Command " + cmd_string;
                            if (script_string.Length > 0) { script_string += "\n"; }
                            script_string += cmd_string;

                            try
                            {
                                ProcessStartInfo startInfo = new ProcessStartInfo("powershell.exe", script_string_UniV);
                                // The runas verb needs UseShellExecute true, which is why output
                                // and error are not redirected and the cmdlet's result cannot be
                                // read here.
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
                                // Waits up to 30 seconds; after that the handler moves on without
                                // killing the process, and the next step may start while this one
                                // still runs.
                                NewProcess.WaitForExit(30000);
                                NewProcess.Dispose();

                                // OK means only that the process started; its exit code is never
                                // checked. script_string holds every command so far, not just this
                                // one.
                                AddPsResultInfo(script_string, "OK.");
                            }
                            catch (Exception innerEx)
                            {
                                // A declined elevation prompt ends up here, and the later steps
                                // are still tried.
                                err = "ERROR in UNC_BRemove_Click (UnpubU) using RunAs: " + innerEx.Message;
                                DumpToTextLog(1, err);
                                AddPsResultInfo(cmd_string, err);
                            }
                        }

                        if (((PkgItem)DG_ClientPkgs.Items[rownum]).IsPublishedGlobally)
                        {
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

                        // Remove is always attempted, even when an unpublish step failed or timed
                        // out.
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

                    // Reloads client data in the background so the grid and buttons show the new
                    // state.
                    GetDataFromClientInBackground();
                }
                catch (Exception ex)
                {
                    // Failures from the admin path, such as a runspace that fails to open, stop
                    // the steps still left; history records every command gathered so far.
                    err = "ERROR in Remove_Click: " + ex.Message;
                    DumpToTextLog(1, err);
                    AddPsResultInfo(script_string, err);
                }
            }
        }



        #region Clients Package Details

        private void DG_ClientPkgDetail_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DataGrid theDataGrid = sender as DataGrid;
                // Throws when no cell is selected; the empty catch turns that into no menu update.
                DisplayPropertyRow dpr = theDataGrid.SelectedCells[0].Item as DisplayPropertyRow;
                ClientPkgDetails_UpdateContextMenuItems(dpr);
                ContextMenuService.SetPlacement(theDataGrid, System.Windows.Controls.Primitives.PlacementMode.MousePoint);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shows only the context-menu item matching the row's property name; the menu is hidden
        /// when no name matches. With null nothing changes.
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
                // Uses SelectedIndex against _DisplayPropertyRow, so that list must stay in the
                // same order as the grid rows.
                ClientPkgDetails_UpdateContextMenuItems(_DisplayPropertyRow[rownum]);
            }
        }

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

        private void CPD_ShowXmlFile(string Purpose, string XmlFilename)
        {
            try
            {
                // The cursor is reset only on success; if DisplayXmlFile throws, the AppStarting
                // override stays until it is set again somewhere else.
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
