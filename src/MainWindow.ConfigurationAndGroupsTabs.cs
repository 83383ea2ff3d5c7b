/*
 * Handles two tabs of the main window. The settings tab loads its controls from the R_ fields in
 * InitTabConfiguration, and Config_ApplyBt_Click writes them back and persists them with
 * SetConfigurationToRegistry. Check4ClientInfo reads the local App-V client and OS details into
 * shared fields, which CheckIfClientEnabled and UpdateTabConfiguration turn into status text, so
 * those fields must be filled before the tab is shown. The same tab offers installer downloads
 * when StringIsNewerVersion finds an advertised version newer than the running assembly. The
 * connection-groups tab binds two grids to shared observable collections; selecting a row fills
 * the detail grid and sets the action buttons, and removing a group runs the client's PowerShell
 * cmdlet, in-process for administrators or in an elevated powershell.exe otherwise, then reloads
 * the client data in the background.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using System.Management.Automation;
using System.Management.Automation.Runspaces;

using Microsoft.Win32;
using System.Security.Policy;
using System.Xml.Serialization;
using Gat.Controls;
using System.Management;

namespace AppV_Manage
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Checking the sender clears the two per-user publish boxes, so at most one publish mode
        /// stays checked. The IsChecked guard makes a call for a box being cleared do nothing, so
        /// clearing the others does not cascade. Unchecking never re-checks another box, so all
        /// three can end up clear, which Config_ApplyBt_Click treats like the plain per-user mode.
        /// </summary>
        private void Config_SimpleUI_CB_PubGlobal_Checked(object sender, RoutedEventArgs e)
        {
            if ((sender as CheckBox).IsChecked == true)
            {
                // if GLOBAL is true, then USER should be false
                Config_SimpleUI_CB_PubUser.IsChecked = false;

                Config_SimpleUI_CB_PubUserWCfg.IsChecked = false;
            }
        }

        /// <summary>
        /// Applies the same rule as the global handler, from the plain per-user box: checking it
        /// clears the other two publish boxes.
        /// </summary>
        private void Config_SimpleUI_CB_PubUser_Checked(object sender, RoutedEventArgs e)
        {
            if ((sender as CheckBox).IsChecked == true)
            {
                // if USER is true, then USER WITH CONFIG and GLOBAL should be false
                Config_SimpleUI_CB_PubUserWCfg.IsChecked = false;

                Config_SimpleUI_CB_PubGlobal.IsChecked = false;
            }
        }

        /// <summary>
        /// Applies the same rule from the with-config per-user box: checking it clears the plain
        /// per-user and global boxes.
        /// </summary>
        private void Config_SimpleUI_CB_PubUserWCfg_Checked(object sender, RoutedEventArgs e)
        {
            if ((sender as CheckBox).IsChecked == true)
            {
                // if USER WITH CONFIG is true, then USER and GLOBAL should be false
                Config_SimpleUI_CB_PubUser.IsChecked = false;

                Config_SimpleUI_CB_PubGlobal.IsChecked = false;
            }
        }

        /// <summary>
        /// The two add boxes form a pair in which at most one is checked. Config_ApplyBt_Click
        /// reads only the plain Add box, so when both are clear the add-with-config setting is
        /// stored as true.
        /// </summary>
        private void Config_SimpleUI_CB_Add_Checked(object sender, RoutedEventArgs e)
        {
            if ((sender as CheckBox).IsChecked == true)
            {
                // if ADD (no config) is true, then ADD WITH CONFIG should be false
                Config_SimpleUI_CB_AddWCfg.IsChecked = false;
            }
        }

        /// <summary>
        /// This is the mirror of the plain Add handler: checking it clears the plain Add box.
        /// </summary>
        private void Config_SimpleUI_CB_AddWCfg_Checked(object sender, RoutedEventArgs e)
        {
            if ((sender as CheckBox).IsChecked == true)
            {
                // if ADD WITH CONFIG is true, then ADD (no config) should be false
                Config_SimpleUI_CB_Add.IsChecked = false;
            }
        }

        /// <summary>
        /// Wired to both Checked and Unchecked. The simple-button options only apply while the
        /// advanced UI is off, so they are shown only then.
        /// </summary>
        private void Config_UseAdvancedUICheck_Checked(object sender, RoutedEventArgs e)
        {
            if ((sender as CheckBox).IsChecked == true)
            {
                // Collapsed rather than Hidden, so the simple options take no layout space while
                // the advanced UI is selected.
                Config_SimpleOptions.Visibility = Visibility.Collapsed;
            }
            else
            {
                Config_SimpleOptions.Visibility = Visibility.Visible;
            }
        }

        private void Config_SimpleUI_CB_Mount_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void Config_SimpleUI_CB_AVScan_Checked(object sender, RoutedEventArgs e)
        {
            // NO CLICK ACTION FOR Virus/AntiMalware Scan checkbox
        }

        private void Config_SimpleUI_CB_CIScan_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void Config_SimpleUI_CB_AnalyzeScan_Checked(object sender, RoutedEventArgs e)
        {

        }

        private bool StringIsNewerVersion(string sversion, Version vversion)
        {
            try
            {
                if (sversion == null)
                {
                    return false;
                }

                string[] sbits = sversion.Split('.');
                // Exactly four parts are required, so "3.1.0" or "3.1.0.0.1" count as not newer
                // rather than being padded or trimmed.
                if (sbits.Length != 4)
                {
                    return false;
                }
                // Each comparison pits a uint against an int from Version, and C# widens both to
                // long, so parts compare as numbers: "10" beats 9 even though it sorts lower as
                // text.
                if (Convert.ToUInt32(sbits[0]) > vversion.Major)
                {
                    return true;
                }
                else if (Convert.ToUInt32(sbits[0]) == vversion.Major)
                {
                    if (Convert.ToUInt32(sbits[1]) > vversion.Minor)
                    {
                        return true;
                    }
                    else if (Convert.ToUInt32(sbits[1]) == vversion.Minor)
                    {
                        if (Convert.ToUInt32(sbits[2]) > vversion.Build)
                        {
                            return true;
                        }
                        else if (Convert.ToUInt32(sbits[2]) == vversion.Build)
                        {
                            if (Convert.ToUInt32(sbits[3]) > vversion.Revision)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            return false;
        }


        // 
        // ON CONFIG TAB:   Administration TAB to configure this program
        // 
        private void Config_BrowseBt_Click(object sender, RoutedEventArgs e)
        {
            // The directory chooser's view model is the view's DataContext, so every setting goes
            // through the view model, and the choice is read back from it after Show returns.
            OpenDialogView OpenDialogView = new OpenDialogView();
            OpenDialogViewModel OpenDialogViewModel = (OpenDialogViewModel)OpenDialogView.DataContext;
            OpenDialogViewModel.IsDirectoryChooser = true;
            OpenDialogViewModel.Caption = "Select Base Folder holding package sources";
            OpenDialogViewModel.ExtraComment = "You may type \"\\\\servername\" in the field above and hit enter to enumerate shares on that server. Then expand server on left.";
            OpenDialogViewModel.FileNameText = "Folder:";

            // Seeds the dialog with the current base folder so it opens there. If the dialog
            // rejects that path, the error is ignored and the dialog opens at its default place.
            if (Config_SourceTb.Text.Length > 0)
            {
                try
                {
                    OpenDialogView.AddFolderToInitializedList(Config_SourceTb.Text);
                }
                catch
                {
                    ;
                }
            }

            try
            {
                // Show returns true only when the user confirms. If both a folder and a file are
                // set, the file path is written last and wins. A cancelled or failed dialog leaves
                // the text box unchanged.
                if (OpenDialogViewModel.Show() == true)
                {
                    var tDir = OpenDialogViewModel.SelectedFolder;
                    if (tDir != null)
                    {
                        Config_SourceTb.Text = OpenDialogViewModel.SelectedFolder.Path;
                    }
                    if (OpenDialogViewModel.SelectedFile != null)
                    {
                        Config_SourceTb.Text = OpenDialogViewModel.SelectedFile.Path;
                    }
                }
            }
            catch
            {
                ;
            }
        }

        /// <summary>
        /// Cancel does not touch the settings. It reloads every control from the R_ fields, which
        /// discards the edits made since the last Apply.
        /// </summary>
        private void Config_CancelBt_Click(object sender, RoutedEventArgs e)
        {
            InitTabConfiguration();
        }

        /// <summary>
        /// Copies every control into its R_ field, persists the whole set, and switches the package
        /// tab between its simple and detailed button grids. Edits stay only in the controls until
        /// this runs, which is why Cancel can restore them from the fields.
        /// </summary>
        private void Config_ApplyBt_Click(object sender, RoutedEventArgs e)
        {
            // The base folder is stored as typed and handed to List_UncPkg right away, before the
            // other fields are read.
            R_UNC = Config_SourceTb.Text;
            List_UncPkg.SetNewUncPath(R_UNC);

            // Both level fields accept only integers from 0 to 100. For example, "150" is out of
            // range and "abc" or an empty box makes Convert.ToInt32 throw FormatException; in each
            // case the catch or range check leaves the previous level in place with no message.
            try
            {
                int d = Convert.ToInt32(Config_DebugLevelText.Text);
                if (d >= 0 && d <= 100)
                {
                    R_DebugLogLevel = d;
                }
            }
            catch
            {
                ;
            }
            try
            {
                int d = Convert.ToInt32(Config_FolderParseLevelText.Text);
                if (d >= 0 && d <= 100)
                {
                    R_FolderParseLevel = d;
                }
            }
            catch
            {
                ;
            }

            try
            {
                R_UseNewGroupFeatures = true;
            }
            catch
            {
                ;
            }

            try
            {
                // This box drives R_RequirePSImport, which decides whether the PowerShell helpers
                // below run the PSRemoteSignedString and Import-Module preamble before their
                // cmdlet.
                if (Config_SetExecutionPolicyCheck.IsChecked == true)
                {
                    R_RequirePSImport = true;
                }
                else
                {
                    R_RequirePSImport = false;
                }
            }
            catch
            {
                ;
            }

            if (Config_UseAdvancedUICheck.IsChecked == true)
            {
                R_UseAdvancedUI = true;
            }
            else
            {
                R_UseAdvancedUI = false;
            }

            // Only the plain Add box is read. Checked means no configuration; anything else,
            // including both boxes clear, stores true for using the configuration.
            if (Config_SimpleUI_CB_Add.IsChecked == true)
            {
                R_SimpleUI_Add_UseCfg = false;
            }
            else
            {
                R_SimpleUI_Add_UseCfg = true;
            }

            // The publish boxes are read in a fixed order, per-user first, so if more than one
            // were checked the first would win. With none checked both flags end false, the same
            // as plain per-user, and InitTabConfiguration will then check the per-user box.
            if (Config_SimpleUI_CB_PubUser.IsChecked == true)
            {
                R_SimpleUI_Pub_UserCfg = false;
                R_SimpleUI_Pub_Global = false;
            }
            else if (Config_SimpleUI_CB_PubUserWCfg.IsChecked == true)
            {
                R_SimpleUI_Pub_UserCfg = true;
                R_SimpleUI_Pub_Global = false;
            }
            else if (Config_SimpleUI_CB_PubGlobal.IsChecked == true)
            {
                R_SimpleUI_Pub_UserCfg = false;
                R_SimpleUI_Pub_Global = true;
            }
            else
            {
                R_SimpleUI_Pub_UserCfg = false;
                R_SimpleUI_Pub_Global = false;
            }

            if (Config_SimpleUI_CB_Mount.IsChecked == true)
            {
                R_SimpleUI_Mount = true;
            }
            else
            {
                R_SimpleUI_Mount = false;
            }

            if (Config_SimpleUI_CB_AVScan.IsChecked == true)
            {
                R_SimpleUI_PerformAVScan = true;
            }
            else
            {
                R_SimpleUI_PerformAVScan = false;
            }

            if (Config_SimpleUI_CB_CIScan.IsChecked == true)
            {
                R_SimpleUI_PerformCIScan = true;
            }
            else
            {
                R_SimpleUI_PerformCIScan = false;
            }

            if (Config_SimpleUI_CB_AnalyzeScan.IsChecked == true)
            {
                R_SImpleUI_PerformAnalyze = true;
            }
            else
            {
                R_SImpleUI_PerformAnalyze = false;
            }

            try
            {
                // Each code integrity combo stores its selected index as the name of the enum
                // member with that value; for example, index 0 stores the name of the member whose
                // value is 0. InitTabConfiguration parses that name back into the index. If
                // reading a combo throws, the catch stores a fixed default member name instead.
                R_CIPolicyDenyAudit = ((CodeIntegrityModes)CIAuditDenyCB.SelectedIndex).ToString();
            }
            catch
            {
                R_CIPolicyDenyAudit = CodeIntegrityModes.None.ToString();
            }
            try
            {
                R_CIPolicyPrimaryLevel = ((CodeIntegrityLevels)CIPrimaryCB.SelectedIndex).ToString();
            }
            catch
            {
                R_CIPolicyPrimaryLevel = CodeIntegrityLevels.FilePublisher.ToString();
            }
            try
            {
                R_CIPolicyFallbackLevel = ((CodeIntegrityLevels)CIFallbackCB.SelectedIndex).ToString();
            }
            catch
            {
                R_CIPolicyFallbackLevel = CodeIntegrityLevels.Hash.ToString();
            }

            // Persisting comes only after every R_ field is set, so the registry receives the
            // complete new set at once.
            SetConfigurationToRegistry();   // dumps settings into program registry

            // Only the package tab's two button grids depend on the advanced flag. Collapsing the
            // unused one removes it from layout.
            if (R_UseAdvancedUI)
            {
                Grid_UNC_SimplifiedButtons.Visibility = Visibility.Collapsed;
                Grid_UNC_DetailButtons.Visibility = Visibility.Visible;
            }
            else
            {
                Grid_UNC_DetailButtons.Visibility = Visibility.Collapsed;
                Grid_UNC_SimplifiedButtons.Visibility = Visibility.Visible;

            }

            return;
        }

        private void Config_DbgLogClearBt_Click(object sender, RoutedEventArgs e)
        {
            ClearTextLog();
        }


        /// <summary>
        /// Downloads the production installer named after AVM_ProductionAvailVersion into the
        /// user's Downloads folder. The button is disabled while the download runs.
        /// InstallerDownloadCompletedProd re-enables it, or the catch does when starting throws
        /// (for example, new Uri on a malformed address), so a second click cannot start a parallel
        /// download.
        /// </summary>
        private void Click_GetProdVersion(object sender, RoutedEventArgs e)
        {
            VersionProdAvail.IsEnabled = false;
            try
            {
                string verloc = "https://www.vendor.example//AppV/images/Tools/AppV_Manage/V3/Setup_AppV_Manage_" + AVM_ProductionAvailVersion + ".zip";
                string verfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                // A backslash is added only when missing, which avoids a doubled separator before
                // "Downloads".
                if ( ! verfile.EndsWith("\\"))
                {
                    verfile += @"\";
                }
                // The file name repeats the version, so installers of different versions land in
                // different files.
                verfile += @"Downloads\Setup_AppV_Manage_" + AVM_ProductionAvailVersion + ".zip";
                using (var wc = new System.Net.WebClient())
                {
                    wc.DownloadFileCompleted += InstallerDownloadCompletedProd;
                    // DownloadFileAsync returns at once. Completion, error and cancellation all
                    // arrive through DownloadFileCompleted, which WebClient raises on the
                    // synchronization context captured here (the UI thread), so the handler may
                    // touch controls.
                    wc.DownloadFileAsync(new Uri(verloc), verfile);
                }
            }
            catch
            {
                VersionProdAvail.IsEnabled = true;
            }
        }
        private void InstallerDownloadCompletedProd(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // This handler runs for every outcome, so the button is re-enabled first. The message
            // box appears only for a download that finished, and a failed one ends without a
            // message.
            VersionProdAvail.IsEnabled = true;
            // A failed download is not cancelled, so e.Error is checked as well.
            if (!e.Cancelled && e.Error == null)
            {
                System.Windows.Forms.MessageBox.Show("The installer Setup_AppV_Manage_" + AVM_ProductionAvailVersion + ".zip can be found in your downloads folder.", "Download Complete!", System.Windows.Forms.MessageBoxButtons.OK);
            }
        }
        /// <summary>
        /// Follows the same flow as Click_GetProdVersion for the pre-release version. It has its
        /// own button and completion handler, so both downloads can run together and each
        /// re-enables only its own button.
        /// </summary>
        private void Click_GetPreProdVersion(object sender, RoutedEventArgs e)
        {
            VersionPreProdAvail.IsEnabled = false;
            try
            {
                string verloc = "https://www.vendor.example//AppV/images/Tools/AppV_Manage/V3/Setup_AppV_Manage_" + AVM_PreProductionAvailVersion + ".zip";
                string verfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                if (!verfile.EndsWith("\\"))
                {
                    verfile += @"\";
                }
                verfile += @"Downloads\Setup_AppV_Manage_" + AVM_PreProductionAvailVersion + ".zip";
                using (var wc = new System.Net.WebClient())
                {
                    wc.DownloadFileCompleted += InstallerDownloadCompletedPreProd;
                    wc.DownloadFileAsync(new Uri(verloc), verfile);
                }
            }
            catch
            {
                VersionPreProdAvail.IsEnabled = true;
            }
        }
        private void InstallerDownloadCompletedPreProd(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // The pre-release counterpart of InstallerDownloadCompletedProd; it re-enables only
            // VersionPreProdAvail.
            VersionPreProdAvail.IsEnabled = true;
            if (!e.Cancelled && e.Error == null)
            {
                System.Windows.Forms.MessageBox.Show("The installer Setup_AppV_Manage_" + AVM_PreProductionAvailVersion + ".zip can be found in your downloads folder.", "Download Complete!", System.Windows.Forms.MessageBoxButtons.OK);
            }
        }


        // 
        // ON CONFIG TAB:   Button to enable client
        // 
        private void Client_NeedEnable_Click(object sender, RoutedEventArgs e)
        {
            // The button is hidden before the cmdlet runs so it cannot be clicked twice. On
            // success CheckIfClientEnabled decides again whether to show it; on failure it stays
            // hidden until CheckIfClientEnabled next runs.
            Client_NeedEnable.Visibility = Visibility.Collapsed;
            EnableAppV_Client();

            return;
        }
        /// <summary>
        /// Runs Enable-AppV in a new in-process runspace and returns true only when the pipeline
        /// reports no errors. Success refreshes the enabled state and the tab. PowerShell errors
        /// get one message box per error record plus a log line, a thrown exception is logged and
        /// recorded through AddPsResultInfo, and both paths return false.
        /// </summary>
        private bool EnableAppV_Client()
        {
            string psCmdName = "Enable-AppV";
            string RemoveClientStatus = "";

            try
            {
                Runspace runspace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
                runspace.Open();
                // When R_RequirePSImport is set, the text from PSRemoteSignedString runs first in
                // the same runspace, followed by an Import-Module line if PSImportString is not
                // empty. This makes the cmdlet available to the pipeline that follows.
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
                Command cmdEnableAppV = new Command(psCmdName);
                pipeline.Commands.Add(cmdEnableAppV);
                // we want formatted output for easy display to human readers
                Command fCmd = new Command("Out-Default");
                fCmd.MergeMyResults(PipelineResultTypes.Error, PipelineResultTypes.Output);
                pipeline.Commands.Add(fCmd);

                Collection<PSObject> psresults = pipeline.Invoke();

                // HadErrors decides the outcome: with errors the client state is not read again
                // and the method falls through to return false.
                if (pipeline.HadErrors)
                {
                    while (!pipeline.Error.EndOfPipeline)
                    {
                        var item = pipeline.Error.Read() as PSObject;
                        string psErrText = "";
                        if (item != null)
                        {
                            if (psErrText.Length > 0)
                            {
                                psErrText += "\n";
                            }
                            psErrText += item.ToString();
                            DumpToTextLog(1, @"DeployErrorResult=" + item.ToString());
                        }
                        System.Windows.MessageBox.Show(psErrText, "Error from Client PowerShell API", MessageBoxButton.OK, MessageBoxImage.Warning);
                        AddPsResultInfo(psCmdName, psErrText);
                    }
                }
                else
                {
                    // Each result object is logged at level 9. The client state is then read
                    // again, so the enabled text and the Client_NeedEnable button reflect the
                    // change.
                    foreach (PSObject the in psresults)
                    {
                        DumpToTextLog(9, @"DeployResult=" + the.ToString());
                    }
                    AddPsResultInfo(psCmdName, "OK.");
                    CheckIfClientEnabled();
                    UpdateTabConfiguration();
                    return true;
                }
            }
            catch (Exception ex)
            {
                RemoveClientStatus = "ERROR in Enable-AppV: " + ex.Message;
                DumpToTextLog(1, RemoveClientStatus);
                AddPsResultInfo(psCmdName, RemoveClientStatus);
            }

            return false;
        }

        /// <summary>
        /// Reads this machine's App-V client and OS details: the client version and folder (the
        /// in-box client of Windows 10 and later lives in System32, an older client names both
        /// under its registry key), the OS version as "major.minor.build" (so "10.0.x" from
        /// Windows 10 on), its release and architecture, whether a restart is pending, and then
        /// whether the client is enabled.
        /// </summary>
        private void Check4ClientInfo()
        {
            try
            {
                RegistryKey rkOS = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", false);
                if (rkOS != null)
                {
                    ClientOSType = Convert.ToString(rkOS.GetValue("ProductName"));
                    // From Windows 10 on, CurrentVersion stays "6.3" and the real numbers are kept
                    // in their own values.
                    object osMajor = rkOS.GetValue("CurrentMajorVersionNumber");
                    // For example, CurrentMajorVersionNumber 10, CurrentMinorVersionNumber 0 and
                    // CurrentBuildNumber 19045 yield "10.0.19045". A system without the major
                    // value takes CurrentVersion instead, giving for example "6.1.7601".
                    if (osMajor != null)
                    {
                        ClientOSVersion = Convert.ToString(osMajor) + "." + Convert.ToString(rkOS.GetValue("CurrentMinorVersionNumber"));
                    }
                    else
                    {
                        ClientOSVersion = Convert.ToString(rkOS.GetValue("CurrentVersion"));
                    }
                    ClientOSVersion += "." + Convert.ToString(rkOS.GetValue("CurrentBuildNumber"));
                    // Convert.ToString turns a missing value into an empty string, so a system
                    // without DisplayVersion falls back to ReleaseId, which may also be empty.
                    ClientOSRelease = Convert.ToString(rkOS.GetValue("DisplayVersion"));
                    if (ClientOSRelease.Length == 0)
                    {
                        ClientOSRelease = Convert.ToString(rkOS.GetValue("ReleaseId"));
                    }
                    rkOS.Close();
                }
            }
            catch (Exception ex)
            {
                DumpToTextLog(1, "ERROR reading OS version: " + ex.Message);
            }
            // Only two labels are produced, so any 64-bit OS is shown as x64 whatever its
            // processor family.
            if (Environment.Is64BitOperatingSystem)
            {
                ClientArch = "x64";
            }
            else
            {
                ClientArch = "x86";
            }

            try
            {
                // The in-box client is tried first. If AppVClient.exe is in the system folder, its
                // file version is used and the client registry key is not read.
                string inboxClient = Environment.SystemDirectory + "\\AppVClient.exe";
                if (File.Exists(inboxClient))
                {
                    ClientInstallPath = Environment.SystemDirectory;
                    AppVClientVersion = FileVersionInfo.GetVersionInfo(inboxClient).ProductVersion;
                }
                else
                {
                    RegistryKey rkClient = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\AppV\Client", false);
                    if (rkClient != null)
                    {
                        // The trailing backslash is removed so the path has the same form as
                        // Environment.SystemDirectory, which CheckIfClientEnabled compares it
                        // with.
                        ClientInstallPath = Convert.ToString(rkClient.GetValue("InstallPath")).TrimEnd('\\');
                        AppVClientVersion = Convert.ToString(rkClient.GetValue("Version"));
                        rkClient.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                DumpToTextLog(1, "ERROR reading App-V Client info: " + ex.Message);
            }
            DumpToTextLog(5, "Client " + AppVClientVersion + " in " + ClientInstallPath + " on " + ClientOSType + " " + ClientOSVersion + " " + ClientOSRelease + " " + ClientArch);

            // Windows marks a pending restart under these keys (servicing and updates).
            ClientNeedsReboot = "False";
            try
            {
                // OpenSubKey returns null for a missing key, so either key existing marks a
                // restart as pending. A failed read leaves the default "False".
                if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\RebootPending", false) != null ||
                    Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired", false) != null)
                {
                    ClientNeedsReboot = "True";
                }
            }
            catch { }

            // This runs last because it reads the ClientOSVersion and ClientInstallPath set above.
            CheckIfClientEnabled();
        }

        /// <summary>
        /// The client counts as enabled unless its service is set to Disabled, which is how the
        /// in-box client ships until Enable-AppV runs. Only that client can be enabled from here,
        /// so only it gets the Client_NeedEnable button.
        /// </summary>
        private void CheckIfClientEnabled()
        {
            // Starts false, so a missing service key or a failed read counts as not enabled; for
            // the in-box client that shows the enable button.
            bool enabled = false;
            try
            {
                RegistryKey rkSvc = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\AppVClient", false);
                if (rkSvc != null)
                {
                    // A Start value of 4 is SERVICE_DISABLED.
                    enabled = (Convert.ToInt32(rkSvc.GetValue("Start")) != 4);
                    rkSvc.Close();
                }
            }
            catch { }
            // Stored as the text "True" or "False", which UpdateTabConfiguration displays as is.
            ClientEnabled = enabled.ToString();

            // All three conditions must hold. For example, "10.0.22631" with an install path equal
            // to the system folder (compared case-insensitively) shows the button while the
            // service is disabled. "6.3.9600", or a client in its own install folder, never shows
            // it. Windows 11 also reports major version 10.
            if (!enabled && ClientOSVersion.StartsWith("10") && ClientInstallPath.ToUpper().Equals(Environment.SystemDirectory.ToUpper()))
            {
                Client_NeedEnable.Visibility = Visibility.Visible;
            }
            else
            {
                Client_NeedEnable.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Loads the tab's controls from the current settings, so Cancel also throws away any
        /// edits. The Add box and the three publish boxes are the inverse of what
        /// Config_ApplyBt_Click reads back.
        /// </summary>
        private void InitTabConfiguration()
        {
            Config_SourceTb.Text = R_UNC;
            // The levels appear as plain numbers, which Config_ApplyBt_Click parses back and
            // range-checks.
            Config_DebugLevelText.Text = R_DebugLogLevel.ToString();
            Config_FolderParseLevelText.Text = R_FolderParseLevel.ToString();
            // DumpToTextLog writes AppV_Manage.log to the current directory.
            Program_Path.Text = Directory.GetCurrentDirectory();
            Config_UseNewGroupFeaturesCheck.IsChecked = R_UseNewGroupFeatures;
            Config_SetExecutionPolicyCheck.IsChecked = R_RequirePSImport;
            Config_UseAdvancedUICheck.IsChecked = R_UseAdvancedUI;

            // For example, Pub_Global false with Pub_UserCfg true checks only the with-config box.
            // Pub_Global true checks only the global box whatever Pub_UserCfg holds, matching the
            // flags Apply writes for that box.
            Config_SimpleUI_CB_Add.IsChecked = !R_SimpleUI_Add_UseCfg;
            Config_SimpleUI_CB_AddWCfg.IsChecked = R_SimpleUI_Add_UseCfg;
            Config_SimpleUI_CB_PubUser.IsChecked = !R_SimpleUI_Pub_Global && !R_SimpleUI_Pub_UserCfg;
            Config_SimpleUI_CB_PubUserWCfg.IsChecked = !R_SimpleUI_Pub_Global && R_SimpleUI_Pub_UserCfg;
            Config_SimpleUI_CB_PubGlobal.IsChecked = R_SimpleUI_Pub_Global;
            Config_SimpleUI_CB_Mount.IsChecked = R_SimpleUI_Mount;
            Config_SimpleUI_CB_AVScan.IsChecked = R_SimpleUI_PerformAVScan;
            Config_SimpleUI_CB_CIScan.IsChecked = R_SimpleUI_PerformCIScan;
            Config_SimpleUI_CB_AnalyzeScan.IsChecked = R_SImpleUI_PerformAnalyze;

            // The combo items follow the enums' declared order, so a setting's enum value is its
            // index. A setting that names no member gets the same default as Apply.
            try
            {
                CIAuditDenyCB.SelectedIndex = (int)(CodeIntegrityModes)Enum.Parse(typeof(CodeIntegrityModes), R_CIPolicyDenyAudit);
            }
            catch
            {
                CIAuditDenyCB.SelectedIndex = (int)CodeIntegrityModes.None;
            }
            try
            {
                CIPrimaryCB.SelectedIndex = (int)(CodeIntegrityLevels)Enum.Parse(typeof(CodeIntegrityLevels), R_CIPolicyPrimaryLevel);
            }
            catch
            {
                CIPrimaryCB.SelectedIndex = (int)CodeIntegrityLevels.FilePublisher;
            }
            try
            {
                CIFallbackCB.SelectedIndex = (int)(CodeIntegrityLevels)Enum.Parse(typeof(CodeIntegrityLevels), R_CIPolicyFallbackLevel);
            }
            catch
            {
                CIFallbackCB.SelectedIndex = (int)CodeIntegrityLevels.Hash;
            }

            // Shows the running assembly's four-part version, the same value
            // UpdateTabConfiguration compares against the advertised versions.
            Config_Version.Text = "AppV_Manage Version " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // Ends by refreshing the client status part of the tab, which does not depend on the
            // edited controls.
            UpdateTabConfiguration();
        }

        /// <summary>
        /// Blanks the client state shown on the tab; with refresh the enabled state is read again
        /// and shown.
        /// </summary>
        private void ClearTabConfiguration(bool refresh)
        {
            Client_Version.Text = "";
            Client_EnabledV.Text = "";
            Client_NeedsReboot.Text = "";

            if (refresh)
            {
                // Only the enabled state is read again. The version, OS and reboot fields keep
                // their last values, so UpdateTabConfiguration writes them back unchanged.
                CheckIfClientEnabled();
                UpdateTabConfiguration();
            }
        }

        /// <summary>
        /// Shows the client state, the located editors and scanner, and which of the versions
        /// offered by the vendor site are newer than this one. Runs again when the version check
        /// finishes, even if it failed and the versions are still empty.
        /// </summary>
        private void UpdateTabConfiguration()
        {
            Client_Version.Text = "App-V Client " + AppVClientVersion + " on " + ClientOSType + " " + ClientOSVersion + " " + ClientOSRelease + " (" + ClientArch + ")";
            Client_EnabledV.Text = ClientEnabled;
            // ClientNeedsReboot holds text, so only the exact string "True" shows the notice.
            if (ClientNeedsReboot.Equals("True"))
            {
                Client_NeedsReboot.Text = "A restart of Windows is pending.";
            }
            else
            {
                Client_NeedsReboot.Text = "";
            }

            // TMEdit counts as found when an executable path is recorded, while ACE needs its file
            // to exist at this moment.
            if (R_TMEdit_Exe.Length > 0)
            {
                TMEdit_Version.Text = "TMEdit: " + R_TMEdit_Version;
            }
            else
            {
                TMEdit_Version.Text = "TMEdit: not found";
            }
            if (File.Exists(R_Ace_Exe))
            {
                ACE_Version.Text = "ACE: " + R_Ace_Version;
            }
            else
            {
                ACE_Version.Text = "ACE: not found";
            }

            // Same order as LocateAntiVirus, where the first product found is the one used.
            string avName = "none found";
            if (R_HaveFEP) { avName = "Microsoft Antimalware (" + R_FEP_Exe + ")"; }
            else if (R_HaveMcAfeeAV_NonEnterprise) { avName = "McAfee VirusScan"; }
            else if (R_HaveMcAfeeAV_Enterprise) { avName = "McAfee VirusScan Enterprise"; }
            else if (R_HaveSymantecAV_Enterprise) { avName = "Symantec Endpoint Protection"; }
            else if (R_HaveAvastAV_Professional) { avName = "Avast Professional"; }
            else if (R_HaveAvastAV_Free) { avName = "Avast Free"; }
            else if (R_HaveKasperskyAV_Internet) { avName = "Kaspersky Internet Security"; }
            else if (R_HaveKasperskyAV_Pure) { avName = "Kaspersky PURE"; }
            else if (R_HaveKasperskyAV_Kes) { avName = "Kaspersky Endpoint Security"; }
            else if (R_HaveTrendAV_WFB) { avName = "Trend Micro Worry-Free Business Security"; }
            else if (R_HaveTrendAV_OfficeScan) { avName = "Trend Micro OfficeScan"; }
            else if (R_HaveDefender) { avName = "Windows Defender"; }
            AV_Used.Text = "AntiVirus: " + avName;

            Version thisVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            // Both download buttons start hidden, and each is shown only when its own version is
            // newer, so either, both or neither can appear. An empty or malformed version string
            // keeps its button hidden.
            NewerVersionAvailable = false;
            VersionProdAvail.Visibility = Visibility.Collapsed;
            VersionPreProdAvail.Visibility = Visibility.Collapsed;
            if (StringIsNewerVersion(AVM_ProductionAvailVersion, thisVersion))
            {
                NewerVersionAvailable = true;
                VersionProdAvail.Content = "Download Release " + AVM_ProductionAvailVersion;
                VersionProdAvail.Visibility = Visibility.Visible;
            }
            if (StringIsNewerVersion(AVM_PreProductionAvailVersion, thisVersion))
            {
                NewerVersionAvailable = true;
                VersionPreProdAvail.Content = "Download Pre-Release " + AVM_PreProductionAvailVersion;
                VersionPreProdAvail.Visibility = Visibility.Visible;
            }
            if (NewerVersionAvailable)
            {
                VersionIsUpToDate.Text = "A newer version is available.";
            }
            else if (!string.IsNullOrEmpty(AVM_ProductionAvailVersion))
            {
                VersionIsUpToDate.Text = "This version is up to date.";
            }
            else
            {
                VersionIsUpToDate.Text = "";
            }
        }


        /// <summary>
        /// Exposes the backing group list. DG_ConnectionGroups uses it as its items source, and
        /// ConnectionGroup_FindByGid searches it by index.
        /// </summary>
        public ObservableCollection<ConnectionGroupItem> ConnectionGroupCollection
        {
            get
            {
                return _ConnectionGroupCollection;
            }
        }

        /// <summary>
        /// Exposes the name and value rows that DG_ConnectionGroupDetail shows for the selected
        /// group; DG_ConnectionGroups_SelectionChanged rebuilds them on each selection.
        /// </summary>
        public ObservableCollection<DisplayConnectionGroupPropertyRow> DisplayConnectionGroupPropertyRow
        {
            get
            {
                return _DisplayConnectionGroupPropertyRow;
            }
        }
        /// <summary>
        /// Binds both grids to the shared collections and applies the role's view-only rule to the
        /// buttons. Later changes clear or refill the collections in place and refresh the grids
        /// instead of binding again.
        /// </summary>
        private void InitTabConnectionGroups()
        {
            DG_ConnectionGroups.ItemsSource = ConnectionGroupCollection;
            DG_ConnectionGroupDetail.ItemsSource = DisplayConnectionGroupPropertyRow;

            DG_ConnectionGroups.Items.Refresh();
            DG_ConnectionGroupDetail.Items.Refresh();
            DG_ConnectionGroups_SetViewForReadonly();

            return;
        }
        private void ClearTabConnectionGroups(bool refresh)
        {
            // Both collections are emptied in place so the grids keep their bindings. The
            // remembered group id is kept, so a later refresh can select the same group again once
            // it is listed.
            _ConnectionGroupCollection.Clear();
            _DisplayConnectionGroupPropertyRow.Clear();

            if (refresh)
            {
                UpdateTabConnectionGroups();
            }
            return;
        }
        private void UpdateTabConnectionGroups()
        {
            DG_ConnectionGroups.Items.Refresh();

            // need to find and reselect the previous gid
            int rememberIdx = ConnectionGroup_FindByGid(ConnectionGroups_RememberedGID);
            // Setting the selection raises SelectionChanged, which rebuilds the detail rows and
            // button states for the reselected group. ScrollIntoView brings the row on screen, and
            // UpdateLayout runs the pending layout pass now.
            if (rememberIdx >= 0)
            {
                DG_ConnectionGroups.SelectedIndex = rememberIdx;
                DG_ConnectionGroups.SelectedItem = DG_ConnectionGroups.Items[rememberIdx];
                DG_ConnectionGroups.ScrollIntoView(DG_ConnectionGroups.Items[rememberIdx]);
                DG_ConnectionGroups.UpdateLayout();
            }

            DG_ConnectionGroupDetail.Items.Refresh();

            DG_ConnectionGroups_SetViewForReadonly();

            return;

        }

        /// <summary>
        /// With a view-only role every action button is disabled. Otherwise only the New button is
        /// enabled here, and the per-group buttons are left to
        /// DG_ConnectionGroups_SelectionChanged.
        /// </summary>
        private void DG_ConnectionGroups_SetViewForReadonly()
        {
            if (!R_RoleTabFeatures.ViewOnlyConGroup)
            {
                Groups_WantNew_Button.IsEnabled = true;
            }
            else
            {
                CG_DisableAllButtons();
                Groups_WantNew_Button.IsEnabled = false;
            }
            return;
        }

        /// <summary>
        /// Returns the index of the first group whose GroupId equals gid exactly, case-sensitive,
        /// or -1 for null or no match. The index is into the collection but is used as a row index
        /// of DG_ConnectionGroups, so the grid has to list the collection in its own order.
        /// </summary>
        private int ConnectionGroup_FindByGid(string gid)
        {
            int rv = -1;
            if (gid != null)
            {
                for (int i = 0; i < _ConnectionGroupCollection.Count; i++)
                {
                    ConnectionGroupItem cgi = _ConnectionGroupCollection[i];
                    if (cgi.GroupId.Equals(gid))
                    {
                        return i;   // found
                    }
                }
            }
            return rv;  // not found
        }
        /// <summary>
        /// Looks up a group name by both its group id and version id, ignoring case, and returns
        /// null when no group matches. For example, lower-case ids still match a group listed in
        /// upper case, but the same group id with a different version id does not.
        /// </summary>
        public string GetConnGroupNameFromGuids(string GroupId, string GroupVersionId)
        {
            string rv = null;
            foreach (ConnectionGroupItem cgItem in _ConnectionGroupCollection)
            {
                if (cgItem.GroupId.ToUpper().Equals(GroupId.ToUpper()) &&
                    cgItem.VersionId.ToUpper().Equals(GroupVersionId.ToUpper()))
                {
                    return cgItem.Name;
                }
            }
            return rv;
        }

        /// <summary>
        /// Runs on every selection change but acts only when a row was added to the selection, so
        /// clearing the selection leaves the last details and buttons as they were. It remembers
        /// the selected group's id for UpdateTabConnectionGroups, rebuilds the detail rows and sets
        /// the action buttons from the group's state.
        /// </summary>
        private void DG_ConnectionGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // hide the processing label
            CG_Processing.Visibility = Visibility.Hidden;
            Groups_ActionStatusLabel.Content = "ConnectionGroup Action:";

            if (e.AddedItems.Count > 0)
            {
                try
                {
                    // The rows are rebuilt from scratch each time; the Add calls below fix the
                    // display order from Name through GlobalPending, then Packages.
                    _DisplayConnectionGroupPropertyRow.Clear();
                    int index = DG_ConnectionGroups.SelectedIndex;
                    DumpToTextLog(9, @"DISPLAY requested on index=" + index.ToString() + " = " + ((ConnectionGroupItem)DG_ConnectionGroups.Items[index]).Name);
                    if (index >= 0 && index < DG_ConnectionGroups.Items.Count)
                    {
                        ConnectionGroups_RememberedGID = ((ConnectionGroupItem)DG_ConnectionGroups.Items[index]).GroupId;
                        _DisplayConnectionGroupPropertyRow.Add(new DisplayConnectionGroupPropertyRow
                        ("Name", ((ConnectionGroupItem)DG_ConnectionGroups.Items[index]).Name));

                        _DisplayConnectionGroupPropertyRow.Add(new DisplayConnectionGroupPropertyRow
                        ("GroupId", ((ConnectionGroupItem)DG_ConnectionGroups.Items[index]).GroupId));

                        _DisplayConnectionGroupPropertyRow.Add(new DisplayConnectionGroupPropertyRow
                        ("VersionId", ((ConnectionGroupItem)DG_ConnectionGroups.Items[index]).VersionId));

                        _DisplayConnectionGroupPropertyRow.Add(new DisplayConnectionGroupPropertyRow
                        ("PercentLoaded", ((ConnectionGroupItem)DG_ConnectionGroups.Items[index]).PercentLoaded.ToString()));

                        _DisplayConnectionGroupPropertyRow.Add(new DisplayConnectionGroupPropertyRow
                        ("IsEnabledGlobally", ((ConnectionGroupItem)DG_ConnectionGroups.Items[index]).IsEnabledGlobally.ToString()));

                        _DisplayConnectionGroupPropertyRow.Add(new DisplayConnectionGroupPropertyRow
                        ("IsEnabledToUser", ((ConnectionGroupItem)DG_ConnectionGroups.Items[index]).IsEnabledToUser.ToString()));

                        _DisplayConnectionGroupPropertyRow.Add(new DisplayConnectionGroupPropertyRow
                        ("Priority", ((ConnectionGroupItem)DG_ConnectionGroups.Items[index]).Priority.ToString()));

                        _DisplayConnectionGroupPropertyRow.Add(new DisplayConnectionGroupPropertyRow
                        ("InUse", ((ConnectionGroupItem)DG_ConnectionGroups.Items[index]).InUse.ToString()));

                        _DisplayConnectionGroupPropertyRow.Add(new DisplayConnectionGroupPropertyRow
                        ("UserPending", ((ConnectionGroupItem)DG_ConnectionGroups.Items[index]).UserPending.ToString()));

                        _DisplayConnectionGroupPropertyRow.Add(new DisplayConnectionGroupPropertyRow
                        ("GlobalPending", ((ConnectionGroupItem)DG_ConnectionGroups.Items[index]).GlobalPending.ToString()));


                        // The package text has one line per member. A member with a name shows
                        // "[order] name packageId versionId", for example "[1] Foo 1a 2b". A
                        // nameless member is looked up in _ClientPkgCollection by both ids,
                        // ignoring case, and shows the client package name. A member still
                        // unresolved shows "packageId:versionId".
                        if (((ConnectionGroupItem)DG_ConnectionGroups.Items[index]).ConnItemList.Count > 0)
                        {
                            string allPkgsText = "";
                            foreach (ConnItem connItem in ((ConnectionGroupItem)DG_ConnectionGroups.Items[index]).ConnItemList)
                            {
                                bool bNameFound = false;
                                try
                                {
                                    // A null Name makes Length throw. The catch below swallows it
                                    // and the member falls back to the id text, so one bad member
                                    // does not stop the list.
                                    if (connItem.Name.Length > 0)
                                    {
                                        if (allPkgsText.Length >= 1)
                                        {
                                            allPkgsText += "\r\n";
                                        }
                                        allPkgsText += "[" + connItem.Order.ToString() + "] " + connItem.Name + " " + connItem.PackageId + " " + connItem.VersionId;
                                        if (connItem.IsOptionalItem)
                                        {
                                            allPkgsText += " IsOptional=true";
                                        }
                                        bNameFound = true;
                                    }
                                    else
                                    {
                                        foreach (PkgItem clientPkg in _ClientPkgCollection)
                                        {
                                            if (clientPkg.PackageId.Equals(connItem.PackageId, StringComparison.OrdinalIgnoreCase) &&
                                                clientPkg.VersionId.Equals(connItem.VersionId, StringComparison.OrdinalIgnoreCase))
                                            {
                                                if (allPkgsText.Length >= 1)
                                                {
                                                    allPkgsText += "\r\n ";
                                                }
                                                allPkgsText += clientPkg.Name;
                                                // The resolved name is written back to the member,
                                                // so the next selection of this group takes the
                                                // named branch and also shows its order and ids.
                                                connItem.Name = clientPkg.Name;
                                                bNameFound = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                catch 
                                { 
                                    ; 
                                }
                                if (!bNameFound)
                                {
                                    if (allPkgsText.Length >= 1)
                                    {
                                        allPkgsText += "\r\n ";
                                    }
                                    allPkgsText += connItem.PackageId + @":" + connItem.VersionId;
                                }
                            }
                            _DisplayConnectionGroupPropertyRow.Add(new DisplayConnectionGroupPropertyRow
                            ("Packages", allPkgsText));
                        }
                        else
                        {
                            // When no members are listed, a group enabled neither globally nor to
                            // the user gets an explanatory row instead of a blank one.
                            if (((ConnectionGroupItem)DG_ConnectionGroups.Items[index]).IsEnabledGlobally == false &&
                                ((ConnectionGroupItem)DG_ConnectionGroups.Items[index]).IsEnabledToUser == false)
                            {
                                _DisplayConnectionGroupPropertyRow.Add(new DisplayConnectionGroupPropertyRow
                                ("Packages", "~~~ Connection Group must be enabled first to see packages (sorry!) ~~~"));

                            }
                            else
                            {
                                _DisplayConnectionGroupPropertyRow.Add(new DisplayConnectionGroupPropertyRow
                                ("Packages", " "));
                            }
                        }

                        // ENABLE/DISABLE BUTTONS
                        if (!R_RoleTabFeatures.ViewOnlyConGroup)
                        {
                            CG_BRemove.IsEnabled = true;
                            CG_BEdit.IsEnabled = true;              // EDIT BUTTON

                            // Each enable and disable pair is set opposite to the group's current
                            // state, so only the action that changes the state can be clicked. For
                            // example, a globally enabled group offers only Disable Globally.
                            if (((ConnectionGroupItem)DG_ConnectionGroups.Items[index]).IsEnabledGlobally)
                            {
                                CG_BEnableGlobally.IsEnabled = false;
                                CG_BDisableGlobally.IsEnabled = true;
                            }
                            else
                            {
                                CG_BEnableGlobally.IsEnabled = true;
                                CG_BDisableGlobally.IsEnabled = false;
                            }

                            if (((ConnectionGroupItem)DG_ConnectionGroups.Items[index]).IsEnabledToUser)
                            {
                                CG_BEnableToMe.IsEnabled = false;
                                CG_BDisableToMe.IsEnabled = true;
                            }
                            else
                            {
                                CG_BEnableToMe.IsEnabled = true;
                                CG_BDisableToMe.IsEnabled = false;
                            }

                            // if a connection GROUP is currently being used, you cant (REPAIR)
                            if (((ConnectionGroupItem)DG_ConnectionGroups.Items[index]).InUse)
                            {
                                CG_BRepair.IsEnabled = false;
                            }
                            else
                            {
                                CG_BRepair.IsEnabled = true;
                            }
                            // The detail button grid is shown only to roles that may act on
                            // groups; for view-only roles it is hidden.
                            Grid_CG_DetailButtons.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            Grid_CG_DetailButtons.Visibility = Visibility.Hidden;
                        }

                    }

                    DG_ConnectionGroupDetail.Items.Refresh();
                    DG_ConnectionGroupDetail.Visibility = Visibility.Visible;
                }
                catch (Exception ex)
                {
                    // Any error while building the view disables every action, so no button can
                    // act on a group whose details failed to load.
                    CG_DisableAllButtons();
                    DumpToTextLog(1, @"ERROR Displaying PkgInfo=" + ex.Message);
                }
            }
            return;
        }

        /// <summary>
        /// Disables the seven per-group action buttons; the New button is left to
        /// DG_ConnectionGroups_SetViewForReadonly.
        /// </summary>
        private void CG_DisableAllButtons()
        {
            CG_BRemove.IsEnabled = false;
            CG_BEdit.IsEnabled = false;
            CG_BEnableGlobally.IsEnabled = false;
            CG_BEnableToMe.IsEnabled = false;
            CG_BDisableGlobally.IsEnabled = false;
            CG_BDisableToMe.IsEnabled = false;
            CG_BRepair.IsEnabled = false;
        }

        /// <summary>
        /// Shows the wait cursor and disables the buttons, so no second action starts while the
        /// removal runs on the UI thread. The selected row index is used directly as an index into
        /// _ConnectionGroupCollection, which relies on the grid listing that collection in order.
        /// </summary>
        private void CG_BRemove_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            CG_DisableAllButtons();

            int index = DG_ConnectionGroups.SelectedIndex;

            if (index >= 0 && index < DG_ConnectionGroups.Items.Count)
            {
                // Exceptions from the removal are swallowed here; CG_Remove_Implementation records
                // its own outcome through AddPsResultInfo.
                try
                {
                    DumpToTextLog(8, @"Remove requested on index=" + index.ToString() + " = " + _ConnectionGroupCollection[index].Name);
                    ConnectionGroupItem cgi = _ConnectionGroupCollection[index];
                    CG_Remove_Implementation(cgi);
                }
                catch 
                { 
                    ; 
                }

                GetDataFromClientInBackground();    // in case the group wasn't deleted or we failed doing the deletion, we want to refresh

            }
            // The cursor is restored here as well when the selection was out of range and nothing
            // was removed.
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Wraps a value in single quotes for a PowerShell command line and doubles each single
        /// quote inside, which is how PowerShell escapes them in a single-quoted string. The
        /// typographic single quotes are doubled too, because PowerShell accepts them as quote
        /// marks. For example, O'Neil becomes 'O''Neil', and null becomes ''.
        /// </summary>
        private static string QuoteForPowerShell(string value)
        {
            return "'" + Regex.Replace(value ?? "", "['\u2018\u2019\u201A\u201B]", "$0$0") + "'";
        }

        /// <summary>
        /// Removes one connection group with Remove-AppvClientConnectionGroup and always ends by
        /// recording the command text and a status through AddPsResultInfo. Administrators run the
        /// cmdlet in-process with the ids as parameter values. Other users get an elevated
        /// powershell.exe whose command line is built as text, so there the ids must be quoted.
        /// </summary>
        private void CG_Remove_Implementation(ConnectionGroupItem cgi)
        {
            string psCmdName = "";
            string CG_RemoveStatus = "";
            try
            {
                if (IsUserAnAdmin)
                {
                    // Uses the same runspace setup and optional preamble as EnableAppV_Client.
                    Runspace runspace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
                    runspace.Open();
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
                    Command BuildCommand = new Command("Remove-AppvClientConnectionGroup");

                    // Parameters added this way are passed as values rather than parsed as script,
                    // so the ids need no quoting on this path.
                    BuildCommand.Parameters.Add("GroupId", cgi.GroupId);
                    BuildCommand.Parameters.Add("VersionId", cgi.VersionId);

                    pipeline.Commands.Add(BuildCommand);

                    // psCmdName is set before Invoke, so the recorded command text is known even
                    // if the invocation throws.
                    psCmdName = GetCmdStringFromPSLine(BuildCommand);
                    Collection<PSObject> psresults = pipeline.Invoke();

                    DumpToTextLog(8, "DetermineIfRemoveWorked_ViaPS:  num results=" + psresults.Count);

                    if (pipeline.HadErrors)
                    {
                        // Each error record gets its own message box and log line and overwrites
                        // CG_RemoveStatus, so AddPsResultInfo records the last error.
                        while (!pipeline.Error.EndOfPipeline)
                        {
                            var item = pipeline.Error.Read() as PSObject;
                            string psErrText = "";
                            if (item != null)
                            {
                                if (psErrText.Length > 0)
                                {
                                    psErrText += "\n";
                                }
                                psErrText += item.ToString();
                                DumpToTextLog(1, @"RemoveCGErrorResult=" + item.ToString());
                            }
                            System.Windows.MessageBox.Show(psErrText, "Error from Client PowerShell API", MessageBoxButton.OK, MessageBoxImage.Warning);
                            CG_RemoveStatus = "ERROR: " + psErrText;
                        }
                    }
                    else
                    {
                        CG_RemoveStatus = "OK";
                    }
                }
                else
                {
                    // Both ids go through QuoteForPowerShell, so a quote inside an id cannot end
                    // its string argument early in the -Command text.
                    psCmdName = "Remove-AppvClientConnectionGroup -GroupId " + QuoteForPowerShell(cgi.GroupId) + " -VersionId " + QuoteForPowerShell(cgi.VersionId);
                    string commandLine = @"-ExecutionPolicy Bypass -NoLogo -NonInteractive -NoProfile -WindowStyle Hidden -Command " + psCmdName;
                    try
                    {
                        var psInfo = new ProcessStartInfo("powershell.exe", commandLine);
                        // The runas verb asks Windows for elevation, which needs UseShellExecute.
                        // Output cannot be redirected in that mode, so the redirect flags stay
                        // false and the cmdlet's result is never read back.
                        psInfo.Verb = "runas";
                        psInfo.CreateNoWindow = true;
                        psInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        psInfo.RedirectStandardOutput = false;
                        psInfo.RedirectStandardError = false;
                        psInfo.UseShellExecute = true;
                        psInfo.LoadUserProfile = true;
                        Process psProcess = new Process { StartInfo = psInfo };
                        psProcess.Start();
                        // The wait is capped at 30 seconds and the exit code is not checked, so
                        // "OK." means the process was started. A declined elevation prompt makes
                        // Start throw instead, which sets the error status.
                        psProcess.WaitForExit(30000);   // wait up to 30 seconds for it to complete
                        psProcess.Dispose();
                        CG_RemoveStatus = "OK.";
                    }
                    catch (Exception ex)
                    {
                        CG_RemoveStatus = "ERROR in RemoveCG_Click using RunAs: " + ex.Message;
                        DumpToTextLog(1, CG_RemoveStatus);
                    }
                }
            }
            catch (Exception ex)
            {
                CG_RemoveStatus = "ERROR in Remove_Click: " + ex.Message;
                DumpToTextLog(1, CG_RemoveStatus);
            }
            // Runs on every path, with an empty command text if the failure came before psCmdName
            // was set.
            AddPsResultInfo(psCmdName, CG_RemoveStatus);
            return;
        }

    }

}
