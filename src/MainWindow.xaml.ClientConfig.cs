/*
 * Runs the client configuration tab. It binds the three grids the background reader fills, shows a
 * context menu whose items each set one client setting, and tells other code where packages are
 * installed. Every menu handler calls CCfg_SetClientConfiguration with a fixed setting name and
 * value. That method runs Set-AppvClientConfiguration either in this process or through an
 * elevated powershell.exe, records the command and its status with AddPsResultInfo, and starts
 * GetCCfgInBackground again so the grids show the new state. Both the refresh button and a set
 * disable the button before the read begins.
 */
namespace AppV_Manage
{
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Management.Automation;
    using System.Management.Automation.Runspaces;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class MainWindow : Window
    {
        /// <summary>
        /// The client's PackageInstallationRoot with its environment variables expanded and no
        /// trailing "\". Until the client configuration has been read (the command-line mode
        /// never reads it) the client's default, %ProgramData%\App-V, is used.
        /// </summary>
        public static string Get_ClientConfigPackageInstallRoot()
        {
            // An empty string means no usable PackageInstallationRoot row was found.
            string installRoot = "";
            // A finished read swaps in a new collection, so the one current at the start is
            // walked.
            ObservableCollection<ClientConfigItem> configItems = _ClientConfigCollection;
            foreach (ClientConfigItem cci in configItems)
            {
                // The name match is case-sensitive. A row with a null value is skipped, and an
                // empty value falls through to the default.
                if (cci.setting != null && cci.setting.Equals("PackageInstallationRoot") && cci.value != null)
                {
                    installRoot = cci.value;
                    break;
                }
            }
            if (installRoot.Length == 0)
            {
                // The same path is used when the row holds an empty string, not only when the row
                // is missing.
                installRoot = @"%ProgramData%\App-V";
            }
            // With ProgramData at C:\ProgramData, the default expands to C:\ProgramData\App-V.
            // TrimEnd removes every trailing backslash, so "D:\Pkgs\\" becomes "D:\Pkgs".
            return Environment.ExpandEnvironmentVariables(installRoot).TrimEnd('\\');
        }

        /// <summary>
        /// The three grids are bound to the collections the reader has just swapped in; the
        /// run-virtual and publishing-server grids then take room only when they have rows.
        /// </summary>
        private void InitTabClientConfig()
        {
            DG_ClientConfig.ItemsSource = _ClientConfigCollection;
            DG_ClientRunVirtual.ItemsSource = _ClientRunVirtualCollection;
            DG_ClientPubSvrs.ItemsSource = _ClientPubSvrCollection;

            // Refresh redraws the rows even when the same collection instance is bound again.
            DG_ClientConfig.Items.Refresh();
            DG_ClientRunVirtual.Items.Refresh();
            DG_ClientPubSvrs.Items.Refresh();

            // Sizing is done after binding because it depends on whether the run-virtual and
            // publishing-server grids have rows.
            TabClientConfigAdjust(this.ActualHeight, this.ActualWidth);
        }

        private void CCfg_Refresh_Button_Click(object sender, RoutedEventArgs e)
        {
            // The reader's completion enables the button again.
            CCfg_Refresh_Button.IsEnabled = false;
            // If the read is not started, the button stays disabled.
            GetCCfgInBackground();
        }

        /// <summary>
        /// Shared by DG_ClientConfig and DG_ClientRunVirtual.
        /// </summary>
        private void DG_ClientConfig_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DataGrid theDataGrid = sender as DataGrid;
                // If nothing is selected, SelectedCells[0] throws. The empty catch then leaves the
                // menu as it was last set and puts it at its default placement.
                CCfg_UpdateContextMenuItems(theDataGrid.SelectedCells[0].Item);
                // This opens the menu at the mouse pointer rather than at the grid's edge.
                ContextMenuService.SetPlacement(theDataGrid, System.Windows.Controls.Primitives.PlacementMode.MousePoint);
            }
            catch
            {
            }
        }

        private void DG_ClientConfig_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change that only removes a selection leaves the menu as it is.
            if (e.AddedItems.Count > 0)
            {
                CCfg_UpdateContextMenuItems(e.AddedItems[0]);
            }
        }

        /// <summary>
        /// Shows only the menu items that set the row's setting; the menu is hidden for settings
        /// it cannot set, for settings fixed by group policy and for RunVirtual rows.
        /// </summary>
        private void CCfg_UpdateContextMenuItems(object row)
        {
            // Every item is disabled first, so only the items for the current row end up enabled.
            bool bAt_least_one_enabled = false;
            SetMI_Disabled(CCfg_Mi_ScriptsEnable);
            SetMI_Disabled(CCfg_Mi_ScriptsDisable);
            SetMI_Disabled(CCfg_Mi_Autoload0);
            SetMI_Disabled(CCfg_Mi_Autoload1);
            SetMI_Disabled(CCfg_Mi_Autoload2);
            SetMI_Disabled(CCfg_Mi_SharedCM_On);
            SetMI_Disabled(CCfg_Mi_SharedCM_Off);
            SetMI_Disabled(CCfg_Mi_Migration_On);
            SetMI_Disabled(CCfg_Mi_Migration_Off);
            SetMI_Disabled(CCfg_Mi_HighCostlaunch_On);
            SetMI_Disabled(CCfg_Mi_HighCostlaunch_Off);
            SetMI_Disabled(CCfg_Mi_PkgStACL_Deprecated);
            SetMI_Disabled(CCfg_Mi_PkgStACL_On);
            SetMI_Disabled(CCfg_Mi_PkgStACL_Off);
            SetMI_Disabled(CCfg_Mi_PubRefreshUX_On);
            SetMI_Disabled(CCfg_Mi_PubRefreshUX_Off);
            SetMI_Disabled(CCfg_Mi_DynVirtShellEx_On);
            SetMI_Disabled(CCfg_Mi_DynVirtShellEx_Off);
            SetMI_Disabled(CCfg_Mi_ReqPubAsAdmin_On);
            SetMI_Disabled(CCfg_Mi_ReqPubAsAdmin_Off);
            SetMI_Disabled(CCfg_Mi_SupportBranchCache_On);
            SetMI_Disabled(CCfg_Mi_SupportBranchCache_Off);
            SetMI_Disabled(CCfg_Mi_VerifyCertificateRevocationList_On);
            SetMI_Disabled(CCfg_Mi_VerifyCertificateRevocationList_Off);

            // A row that is not a ClientConfigItem gives a null cci, as does a setting fixed by
            // group policy. Neither enables anything, so the menu collapses.
            ClientConfigItem cci = row as ClientConfigItem;
            if (cci != null && cci.setting != null && !cci.SetByGroupPolicy)
            {
                // Cases match the setting name exactly. Any setting not listed leaves the flag
                // false.
                switch (cci.setting)
                {
                    case "EnablePackageScripts":
                        Set_MI_Enabled(CCfg_Mi_ScriptsEnable);
                        Set_MI_Enabled(CCfg_Mi_ScriptsDisable);
                        bAt_least_one_enabled = true;
                        break;
                    case "AutoLoad":
                        Set_MI_Enabled(CCfg_Mi_Autoload0);
                        Set_MI_Enabled(CCfg_Mi_Autoload1);
                        Set_MI_Enabled(CCfg_Mi_Autoload2);
                        bAt_least_one_enabled = true;
                        break;
                    case "SharedContentStoreMode":
                        Set_MI_Enabled(CCfg_Mi_SharedCM_On);
                        Set_MI_Enabled(CCfg_Mi_SharedCM_Off);
                        bAt_least_one_enabled = true;
                        break;
                    case "MigrationMode":
                        Set_MI_Enabled(CCfg_Mi_Migration_On);
                        Set_MI_Enabled(CCfg_Mi_Migration_Off);
                        bAt_least_one_enabled = true;
                        break;
                    case "AllowHighCostLaunch":
                        Set_MI_Enabled(CCfg_Mi_HighCostlaunch_On);
                        Set_MI_Enabled(CCfg_Mi_HighCostlaunch_Off);
                        bAt_least_one_enabled = true;
                        break;
                    case "PackageStoreAccessControl":
                        // This setting enables three items, unlike the on/off pairs.
                        Set_MI_Enabled(CCfg_Mi_PkgStACL_Deprecated);
                        Set_MI_Enabled(CCfg_Mi_PkgStACL_On);
                        Set_MI_Enabled(CCfg_Mi_PkgStACL_Off);
                        bAt_least_one_enabled = true;
                        break;
                    case "EnablePublishingRefreshUI":
                        Set_MI_Enabled(CCfg_Mi_PubRefreshUX_On);
                        Set_MI_Enabled(CCfg_Mi_PubRefreshUX_Off);
                        bAt_least_one_enabled = true;
                        break;
                    case "EnableDynamicVirtualization":
                        Set_MI_Enabled(CCfg_Mi_DynVirtShellEx_On);
                        Set_MI_Enabled(CCfg_Mi_DynVirtShellEx_Off);
                        bAt_least_one_enabled = true;
                        break;
                    case "RequirePublishAsAdmin":
                        Set_MI_Enabled(CCfg_Mi_ReqPubAsAdmin_On);
                        Set_MI_Enabled(CCfg_Mi_ReqPubAsAdmin_Off);
                        bAt_least_one_enabled = true;
                        break;
                    case "SupportBranchCache":
                        Set_MI_Enabled(CCfg_Mi_SupportBranchCache_On);
                        Set_MI_Enabled(CCfg_Mi_SupportBranchCache_Off);
                        bAt_least_one_enabled = true;
                        break;
                    case "VerifyCertificateRevocationList":
                        Set_MI_Enabled(CCfg_Mi_VerifyCertificateRevocationList_On);
                        Set_MI_Enabled(CCfg_Mi_VerifyCertificateRevocationList_Off);
                        bAt_least_one_enabled = true;
                        break;
                }
            }

            // The menu is collapsed rather than shown with every item disabled.
            if (bAt_least_one_enabled)
            {
                CCfgContextMenu.Visibility = Visibility.Visible;
            }
            else
            {
                CCfgContextMenu.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Sends Set-AppvClientConfiguration for one setting, then reads the configuration again
        /// whatever the outcome. The cmdlet needs admin rights: admins run it in this process,
        /// everyone else through an elevated powershell.exe, where "OK." only means it started.
        /// </summary>
        private void CCfg_SetClientConfiguration(string setting, uint value)
        {
            // The wait cursor is cleared at the end, after the re-read has been started.
            Mouse.OverrideCursor = Cursors.Wait;
            // This stays empty if the method fails before the command is built. AddPsResultInfo
            // then gets an empty command with the error status.
            string psCmdName = "";
            string CCfg_SetStatus = "";
            try
            {
                DumpToTextLog(8, "Set client configuration requested: " + setting + " = " + value.ToString());
                if (IsUserAnAdmin)
                {
                    Runspace runspace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
                    runspace.Open();
                    // The remote-signed line and any Import-Module line are joined into one
                    // script. It runs before the cmdlet in the same runspace, so the module is
                    // loaded when the cmdlet runs.
                    if (R_RequirePSImport)
                    {
                        RunspaceInvoke runSpaceInvoker = new RunspaceInvoke(runspace);
                        string cmdPSsigned = PSRemoteSignedString();
                        string cmdPSimport = PSImportString();
                        if (cmdPSimport.Length > 0)
                        {
                            cmdPSsigned = cmdPSsigned + "\r\n" + "Import-Module " + cmdPSimport;
                        }
                        runSpaceInvoker.Invoke(cmdPSsigned);
                    }
                    Pipeline pipeline = runspace.CreatePipeline();
                    Command BuildCommand = new Command("Set-AppvClientConfiguration");
                    // The value goes in as a uint, so ("AutoLoad", 2) runs as
                    // Set-AppvClientConfiguration -AutoLoad 2.
                    BuildCommand.Parameters.Add(setting, value);
                    pipeline.Commands.Add(BuildCommand);

                    // The text is taken before Invoke, so it is recorded even if Invoke throws
                    // into the outer catch.
                    psCmdName = GetCmdStringFromPSLine(BuildCommand);
                    Collection<PSObject> psresults = pipeline.Invoke();

                    DumpToTextLog(8, "DetermineIfSetConfigWorked_ViaPS:  num results=" + psresults.Count);

                    // Each error record gets its own message box. CCfg_SetStatus is overwritten
                    // each time, so it keeps only the last error.
                    if (pipeline.HadErrors)
                    {
                        while (!pipeline.Error.EndOfPipeline)
                        {
                            var item = pipeline.Error.Read() as PSObject;
                            string psErrText = "";
                            if (item != null)
                            {
                                psErrText += item.ToString();
                                DumpToTextLog(1, @"SetClientConfigErrorResult=" + item.ToString());
                            }
                            System.Windows.MessageBox.Show(psErrText, "Error from Client PowerShell API", MessageBoxButton.OK, MessageBoxImage.Warning);
                            CCfg_SetStatus = "ERROR: " + psErrText;
                        }
                    }
                    else
                    {
                        // "OK" here means the cmdlet ran in this process with no error records.
                        CCfg_SetStatus = "OK";
                    }
                }
                else
                {
                    // The command is built as text for the child process, for example
                    // "Set-AppvClientConfiguration -AutoLoad 2".
                    psCmdName = "Set-AppvClientConfiguration -" + setting + " " + value.ToString();
                    // Bypass applies only to this powershell.exe process. NonInteractive and
                    // Hidden keep it from waiting for input or showing a window.
                    string commandLine = @"-ExecutionPolicy Bypass -NoLogo -NonInteractive -NoProfile -WindowStyle Hidden -Command " + psCmdName;
                    try
                    {
                        var psInfo = new ProcessStartInfo("powershell.exe", commandLine);
                        // The runas verb only takes effect through the shell, so the output is
                        // not redirected.
                        psInfo.Verb = "runas";
                        psInfo.CreateNoWindow = true;
                        psInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        psInfo.RedirectStandardOutput = false;
                        psInfo.RedirectStandardError = false;
                        // The runas verb needs shell execute, and shell execute does not allow
                        // redirected streams. That is why both redirects are false.
                        psInfo.UseShellExecute = true;
                        psInfo.LoadUserProfile = true;
                        Process psProcess = new Process { StartInfo = psInfo };
                        psProcess.Start();
                        // The method goes on after at most 30 seconds, whether or not the child
                        // has finished. The child's exit code is not read.
                        psProcess.WaitForExit(30000);   // wait up to 30 seconds for it to complete
                        psProcess.Dispose();
                        CCfg_SetStatus = "OK.";
                    }
                    catch (Exception ex)
                    {
                        // Declining the elevation prompt makes Start throw, which lands here with
                        // the status set to the error.
                        CCfg_SetStatus = "ERROR in CCfg_SetClientConfiguration using RunAs: " + ex.Message;
                        DumpToTextLog(1, CCfg_SetStatus);
                    }
                }
            }
            catch (Exception ex)
            {
                // This also catches failures in creating or opening the in-process runspace.
                CCfg_SetStatus = "ERROR in CCfg_SetClientConfiguration: " + ex.Message;
                DumpToTextLog(1, CCfg_SetStatus);
            }
            // The command and status are recorded before the re-read, on success and on failure.
            AddPsResultInfo(psCmdName, CCfg_SetStatus);

            // The configuration is read again in every case, so the grid shows the client's actual
            // state rather than the requested value.
            CCfg_Refresh_Button.IsEnabled = false;
            GetCCfgInBackground();

            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Each menu handler passes a fixed setting name and value. For the on/off pairs, 1 is the
        /// On item and 0 is the Off item.
        /// </summary>
        private void CCfg_MI_ScriptEnable_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            CCfg_SetClientConfiguration("EnablePackageScripts", 1);
        }

        private void CCfg_MI_ScriptDisable_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            CCfg_SetClientConfiguration("EnablePackageScripts", 0);
        }

        private void CCfg_MI_Autoload0_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            // AutoLoad is the only setting here with three values, 0, 1 and 2, one per menu item.
            CCfg_SetClientConfiguration("AutoLoad", 0);
        }

        private void CCfg_MI_Autoload1_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            CCfg_SetClientConfiguration("AutoLoad", 1);
        }

        private void CCfg_MI_Autoload2_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            CCfg_SetClientConfiguration("AutoLoad", 2);
        }

        private void CCfg_MI_SharedCM_On_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            CCfg_SetClientConfiguration("SharedContentStoreMode", 1);
        }

        private void CCfg_MI_SharedCM_Off_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            CCfg_SetClientConfiguration("SharedContentStoreMode", 0);
        }

        private void CCfg_MI_Migration_On_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            CCfg_SetClientConfiguration("MigrationMode", 1);
        }

        private void CCfg_MI_Migration_Off_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            CCfg_SetClientConfiguration("MigrationMode", 0);
        }

        private void CCfg_MI_HighCostlaunch_On_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            CCfg_SetClientConfiguration("AllowHighCostLaunch", 1);
        }

        private void CCfg_MI_HighCostlaunch_Off_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            CCfg_SetClientConfiguration("AllowHighCostLaunch", 0);
        }

        private void CCfg_MI_PkgStACL_On_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            // The PkgStACL items pass 1 and 0, the same as the other on/off pairs.
            CCfg_SetClientConfiguration("PackageStoreAccessControl", 1);
        }

        private void CCfg_MI_PkgStACL_Off_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            CCfg_SetClientConfiguration("PackageStoreAccessControl", 0);
        }

        private void CCfg_MI_PubUX_On_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            CCfg_SetClientConfiguration("EnablePublishingRefreshUI", 1);
        }

        private void CCfg_MI_PubUX_Off_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            CCfg_SetClientConfiguration("EnablePublishingRefreshUI", 0);
        }

        private void CCfg_MI_DynVirtShellEx_On_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            CCfg_SetClientConfiguration("EnableDynamicVirtualization", 1);
        }

        private void CCfg_MI_DynVirtShellEx_Off_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            CCfg_SetClientConfiguration("EnableDynamicVirtualization", 0);
        }

        private void CCfg_MI_ReqPubAsAdmin_On_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            CCfg_SetClientConfiguration("RequirePublishAsAdmin", 1);
        }

        private void CCfg_MI_ReqPubAsAdmin_Off_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            CCfg_SetClientConfiguration("RequirePublishAsAdmin", 0);
        }

        private void CCfg_MI_SupportBranchCache_On_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            CCfg_SetClientConfiguration("SupportBranchCache", 1);
        }

        private void CCfg_MI_SupportBranchCache_Off_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            CCfg_SetClientConfiguration("SupportBranchCache", 0);
        }

        private void CCfg_MI_VerifyCertificateRevocationList_On_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            // As with every handler, the grid updates only after the background read started by
            // the set completes.
            CCfg_SetClientConfiguration("VerifyCertificateRevocationList", 1);
        }

        private void CCfg_MI_VerifyCertificateRevocationList_Off_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            CCfg_SetClientConfiguration("VerifyCertificateRevocationList", 0);
        }
    }
}
