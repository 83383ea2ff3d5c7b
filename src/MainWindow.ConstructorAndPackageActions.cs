/*
 * Runs the one-button package workflows and the bulk actions of the Packages tab, and builds the
 * main window at startup. The simple process and remove handlers run on the UI thread. They call
 * the add, publish, mount, scan, unpublish and remove actions in a fixed order, stop after a
 * failed add or unpublish, and update one shared status label with DoEvents between steps. The
 * bulk handlers either pair each client package with the UNC package whose path matches, ignoring
 * case, or walk every UNC package. The constructor loads configuration and client facts, reads
 * command-line flags, hides tabs by role, initializes each tab and starts the background readers
 * and timers. GetDataFromClientInBackground is the shared refresh that several actions end with:
 * it shows progress, clears the tabs and starts one reused worker unless that worker is still
 * busy.
 */
using Gat.Controls;                 //part of OpenDialog.dll
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ICSharpCode.SharpZipLib.Zip;  //IcSharpCode.SharpZipLib.dll
using Microsoft.Diagnostics.Tracing; //TraceEvent.dll, Microsoft.diagnostics.tracing.tracing.parsers.dll
using Microsoft.Diagnostics.Tracing.Parsers; //part of TraceEvent.dll
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Depends4Net;                  //Depends4Net.dll

namespace AppV_Manage
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public bool R_RequirePSImport = true;

        #region -- UNC Processing and Simplified buttons

        //Simple buttons for beginners.
        public bool R_UseAdvancedUI = true;

        //Simple buttons for beginners.
        public bool R_SimpleUI_Mount = true;
        /// <summary>
        /// Read by the simple process click only after add and publish both succeed; when false,
        /// the AV scan step and its error box are skipped.
        /// </summary>
        public bool R_SimpleUI_PerformAVScan = true;
        /// <summary>
        /// Also gated by the client OS version in the simple process click, so setting this true
        /// has no effect unless ClientOSVersion starts with "10".
        /// </summary>
        public bool R_SimpleUI_PerformCIScan = true;
        public bool R_SImpleUI_PerformAnalyze = true;

        //Simple buttons in that they're a one button process for packages.
        private void UNC_BSimpleProcess_Click(object sender, RoutedEventArgs e)
        {
            //I'm about to have to wait for package process, so show wait cursor...
            if(UNC_PromptNeedClientEnabled())
            {
                // Every step below runs synchronously on the UI thread. The wait cursor and the
                // DoEvents call after each label change are what let the window show which step is
                // running. The cursor is cleared at the end of the outer if, whether or not a row
                // was selected.
                Mouse.OverrideCursor = Cursors.Wait;

                //Get the selected UNC Package.
                int theIndex = DG_UncPkgs.SelectedIndex;

                // SelectedIndex is -1 when no row is selected, so with no selection nothing runs
                // except the cursor reset.
                if (theIndex >= 0 && theIndex < DG_UncPkgs.Items.Count)
                {
                    //DISABLE BUTTONS
                    UNC_DisableAllButtons();

                    // Stays false unless the add call reports success; that single result picks
                    // between the publish path and the add-failure path below.
                    bool theResult = false;

                    // With config use on, only the first DeploymentConfig entry is passed, even
                    // when the package lists several. With it off, the package is always added
                    // without one.
                    if (R_SimpleUI_Add_UseCfg)
                    {
                        // An empty DeploymentCfgFile list falls through to the add with an empty
                        // path, so config use degrades to a plain add instead of failing.
                        if (((PkgItem)DG_UncPkgs.Items[theIndex]).DeploymentCfgFile.Count >= 1)
                        {   //Yay, we found at least one DeploymentConfig file.
                            Packages_ActionStatusLabel.Content = "Adding Package with DeploymentConfig...";
                            // Gives the new label text a chance to appear before the blocking add
                            // call holds the UI thread.
                            System.Windows.Forms.Application.DoEvents();
                            // Index 0 is taken as the config; for a list such as [A, B], only A is
                            // applied.
                            string theCfgPath = ((PkgItem)DG_UncPkgs.Items[theIndex]).DeploymentCfgFile[0];
                            theResult = UNC_BDeployWithCfg((PkgItem)DG_UncPkgs.Items[theIndex], theCfgPath);
                        }
                        else
                        {   //We'll do it without DeploymentConfig file.
                            Packages_ActionStatusLabel.Content = "Adding Package (no DeploymentConfig was available)...";
                            System.Windows.Forms.Application.DoEvents();
                            // An empty string is how this code asks UNC_BDeployWithCfg to add with
                            // no DeploymentConfig.
                            theResult = UNC_BDeployWithCfg((PkgItem)DG_UncPkgs.Items[theIndex], "");
                        }
                    }
                    else
                    {   //Do it without any DeploymentConfig.
                        Packages_ActionStatusLabel.Content = "Adding Package (no DeploymentConfig)...";
                        System.Windows.Forms.Application.DoEvents();
                        theResult = UNC_BDeployWithCfg((PkgItem)DG_UncPkgs.Items[theIndex], "");
                    }

                    // Publishing, mounting, scanning and analysis happen only after a successful
                    // add; a failed add goes to the error branch and never attempts them.
                    if (theResult)
                    {
                        //We were able to add it, so log it on FE.
                        ((PkgItem)DG_UncPkgs.Items[theIndex]).IsAtClient = true;

                        //We're here, the add was successful.  Now, let's do the Publish To Me activity.
                        bool thePubResult = false;

                        // Global publish is checked first, so when both the global and user-config
                        // flags are true, the package is published globally and no UserConfig is
                        // applied.
                        if (R_SimpleUI_Pub_Global)
                        {
                            Packages_ActionStatusLabel.Content = "Publishing Package Global...";
                            System.Windows.Forms.Application.DoEvents();
                            // Global publishing always gets an empty config path here, whatever
                            // UserCfgFile holds.
                            thePubResult = UNC_BPublishGlobally_WithCfg((PkgItem)DG_UncPkgs.Items[theIndex], ""); //No UserCfgFile possible with Pub Global
                        }
                        else if (R_SimpleUI_Pub_UserCfg)
                        {
                            // As with DeploymentConfig, only the first UserConfig entry is used,
                            // and an empty list falls back to publishing without one.
                            if (((PkgItem)DG_UncPkgs.Items[theIndex]).UserCfgFile.Count >= 1)
                            {   //We have at least one UserConfig file.
                                Packages_ActionStatusLabel.Content = "Publishing Package to User with UserConfig...";
                                System.Windows.Forms.Application.DoEvents();
                                // For UserCfgFile [U1, U2] only U1 is passed to the publish
                                // action.
                                string theCfgPath = ((PkgItem)DG_UncPkgs.Items[theIndex]).UserCfgFile[0];
                                thePubResult = UNC_BPublishToMe_WithCfg_Action((PkgItem)DG_UncPkgs.Items[theIndex], theCfgPath);
                            }
                            else
                            {   //We'll publish without a UserConfig file.
                                Packages_ActionStatusLabel.Content = "Publishing Package to User (no UserConfig available)...";
                                System.Windows.Forms.Application.DoEvents();
                                thePubResult = UNC_BPublishToMe_WithCfg_Action((PkgItem)DG_UncPkgs.Items[theIndex], "");
                            }
                        }
                        else
                        {   //Default, just do it without applying and UserConfigFiles.
                            Packages_ActionStatusLabel.Content = "Publishing Package to User (no UserConfig)...";
                            System.Windows.Forms.Application.DoEvents();
                            thePubResult = UNC_BPublishToMe_WithCfg_Action((PkgItem)DG_UncPkgs.Items[theIndex], "");
                        }

                        //If the publish is successful, let's log it.
                        if (thePubResult)
                        {
                            ((PkgItem)DG_UncPkgs.Items[theIndex]).IsPublishedToUser = true;

                            //We've added and published, so let's optionally mount it:
                            if (R_SimpleUI_Mount)
                            {
                                Packages_ActionStatusLabel.Content = "Performing Mount...";
                                System.Windows.Forms.Application.DoEvents();
                                // Mount failures are not checked here; UNC_LoadPackage's outcome
                                // does not stop the scan or analysis steps.
                                UNC_LoadPackage((PkgItem)DG_UncPkgs.Items[theIndex]);
                            }

                            //We've added and published, so let's optionally do the AvScan.
                            if (R_SimpleUI_PerformAVScan)
                            {
                                Packages_ActionStatusLabel.Content = "Performing AV Scan...";
                                System.Windows.Forms.Application.DoEvents();
                                // Only a false return from UNC_Scan shows a message box; the flow
                                // then continues to the CI step rather than stopping.
                                if (!UNC_Scan((PkgItem)DG_UncPkgs.Items[theIndex], false))
                                {
                                    _ = System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow,
                                        "Error returned on AV Scanning of package.",
                                      "AppV_Manage: 'Simple' Package Processing", MessageBoxButton.OK,
                                        MessageBoxImage.Exclamation, MessageBoxResult.OK);
                                }
                            }

                            //We've added and published, so let's optionally do the CI/BI check.
                            if (R_SimpleUI_PerformCIScan && ClientOSVersion.StartsWith("10"))
                            {
                                Packages_ActionStatusLabel.Content = "Performing Device Guard CI scan...";
                                System.Windows.Forms.Application.DoEvents();
                                // Its result is not checked, so CI policy problems do not block
                                // the analysis that follows.
                                UNC_CreateBIPolicy((PkgItem)DG_UncPkgs.Items[theIndex]);
                            }

                            //Just do it anyway:
                            try
                            {
                                Packages_ActionStatusLabel.Content = "Analyzing Package...";
                                System.Windows.Forms.Application.DoEvents();
                                // Analysis runs whenever publishing succeeded, with no flag check.
                                // Unlike the bulk analyze, the popup is built with false and shown
                                // as a window. Any exception from building or showing it is turned
                                // into a message box instead of ending the handler.
                                PkgStatsPopup analyzer = new PkgStatsPopup((PkgItem)DG_UncPkgs.Items[theIndex], false);
                                analyzer.Show();
                            }
                            catch
                            {
                                _ = System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "An error occurred during package analysis.  Possibly a bad package.",
                                    "Analyze Error", MessageBoxButton.OK,
                                    MessageBoxImage.Exclamation, MessageBoxResult.OK);
                            }
                        }
                        else
                        {
                            // A failed publish still falls through to the completion label, the
                            // remembered UNC path and the background refresh below.
                            _ = System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "Error returned on publishing package.",
                                "AppV_Manage: 'Simple' Package Processing", MessageBoxButton.OK,
                                MessageBoxImage.Exclamation, MessageBoxResult.OK);
                        }

                        //Finish with status label:
                        Packages_ActionStatusLabel.Content = "Processing Package Complete.";
                        // Reached after both a successful and a failed publish, as long as the add
                        // succeeded.
                        System.Windows.Forms.Application.DoEvents();

                        //No matter what, remember the last one to reset index later:
                        Publishing_RememberedUNC = ((PkgItem)DG_UncPkgs.Items[theIndex]).UNCPath;
                        // Reloads client data, which hides the button grids and clears the tabs
                        // while reading. If a read is already running, this call returns without
                        // doing anything.
                        GetDataFromClientInBackground();
                    }
                    else
                    {
                        // The add-failure path does not start a background refresh, so the buttons
                        // disabled earlier are restored by hand at the end of this branch.
                        Packages_ActionStatusLabel.Content = "Processing Package Complete.";
                        System.Windows.Forms.Application.DoEvents();

                        // The enable-client hint is shown only when both tests hold; on a client
                        // whose version starts with "10" with Client_NeedEnable hidden, or on any
                        // other version, the execution policy hint appears instead.
                        if (ClientOSVersion.StartsWith("10") && Client_NeedEnable.Visibility == System.Windows.Visibility.Visible)
                        {
                            _ = System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow,
                                "Error returned on adding package. You must enable the App-V Client. Use PowerShell \"Enable-AppV\" or button on ToolConfig tab of AppV_Manage.",
                                "AppV_Manage: 'Simple' Package Processing", MessageBoxButton.OK,
                                MessageBoxImage.Exclamation, MessageBoxResult.OK);
                        }
                        else
                        {
                            // Shown for every add failure that does not match the enable-client
                            // test above.
                            _ = System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow,
                                @"Error returned on adding package. Check your PowerShell ExecutionPolicy settings.",
                                "AppV_Manage: 'Simple' Package Processing", MessageBoxButton.OK,
                                MessageBoxImage.Exclamation, MessageBoxResult.OK);
                        }

                        // Restores the button states for this package, since UNC_DisableAllButtons
                        // turned them off and no refresh follows on this path.
                        UncPkgs_UpdateButtons((PkgItem)DG_UncPkgs.Items[theIndex]);
                        // The refresh button is turned back on separately here.
                        UNC_Refresh_Button.IsEnabled = true;
                    }
                }

                //Set crusor back to normal
                Mouse.OverrideCursor = null;
            }
        }

        //Simple buttons in that they're a one button process for packages.
        private void UNC_BSimpleRemove_Click(object sender, RoutedEventArgs e)
        {
            //I'm about to have to wait for package process, so show wait cursor...
            Mouse.OverrideCursor = Cursors.Wait;

            //Get the selected UNC Package.
            int theIndex = DG_UncPkgs.SelectedIndex;

            // Same selection guard as the process click: -1 or an out-of-range index skips the
            // whole removal.
            if (theIndex >= 0 && theIndex < DG_UncPkgs.Items.Count)
            {
                //DISABLE BUTTONS
                UNC_DisableAllButtons();

                // Only exceptions thrown out of SimpleUnpublishRemove land in the catch. Failures
                // that the unpublish or remove actions report by return value are shown inside
                // that method and still lead to the refresh calls below.
                try
                {
                    SimpleUnpublishRemove(((PkgItem)DG_UncPkgs.Items[theIndex]));
                    
                    // Events are re-read first, then client data; the client data read rebuilds
                    // the package grids, including the button states.
                    GetEventsInBackground();
                    GetDataFromClientInBackground();
                }
                catch (Exception excep)
                {
                    // Only the exception message is shown, not its type or stack.
                    _ = System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "Error: " + excep.Message, 
                        "AppV_Manage: 'Simple' Package Remove", MessageBoxButton.OK,
                        MessageBoxImage.Exclamation, MessageBoxResult.OK);
                    //Since we failed, re-enable the buttons.
                    GetEventsInBackground();
                    // Re-enables the buttons directly because this path starts no client data
                    // refresh.
                    UncPkgs_UpdateButtons((PkgItem)DG_UncPkgs.Items[theIndex]);
                }
            }

            //Set crusor back to normal
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Unpublishes the package in up to two steps, global and then per-user, and removes it
        /// only when every unpublish attempted has succeeded. Each failure shows its own message
        /// box and ends the attempt. The package is never left half removed by this method: removal
        /// is skipped once any unpublish fails.
        /// </summary>
        private void SimpleUnpublishRemove(PkgItem pkgi)
        {
            //If we aren't unpublished, its been published to one or more, so we need to unpublish first:
            bool theResult = true;
            // A package not published globally skips straight to the per-user check with theResult
            // still true.
            if (pkgi.IsPublishedGlobally)
            {
                Packages_ActionStatusLabel.Content = "Unpublishing Package globally...";
                System.Windows.Forms.Application.DoEvents();
                if (!UNC_BUnPublish_Action(pkgi))
                {
                    theResult = false;
                }
                else
                {
                    // The unpublish action picks -Global from this flag, so it is cleared before
                    // the per-user unpublish below.
                    pkgi.IsPublishedGlobally = false;
                }
            }
            // For a package published both globally and to the user, a failed global unpublish
            // skips this step. After a successful global unpublish, this step runs a second
            // unpublish call.
            if (theResult && pkgi.IsPublishedToUser)
            {
                Packages_ActionStatusLabel.Content = "Unpublishing Package from user...";
                System.Windows.Forms.Application.DoEvents();
                // The same unpublish action is used for both the global and the per-user case; the
                // IsPublishedGlobally flag decides which scope it targets.
                if (!UNC_BUnPublish_Action(pkgi))
                {
                    theResult = false;
                }
            }

            // A package published neither way reaches removal directly, since theResult starts
            // true.
            if (theResult)
            {
                //Remove it next since we're unpublished...
                Packages_ActionStatusLabel.Content = "Removing Package...";
                System.Windows.Forms.Application.DoEvents();
                // On success the UNC path is remembered so the next refresh can find this row
                // again.
                if (UNC_BRemove_Action(pkgi))
                {
                    Packages_ActionStatusLabel.Content = "Removing Package Complete.";
                    System.Windows.Forms.Application.DoEvents();
                    //No matter what, remember the last one to reset index later:
                    Publishing_RememberedUNC = pkgi.UNCPath;
                }
                else
                {
                    // A failed removal is reported, but Publishing_RememberedUNC is left
                    // unchanged.
                    _ = System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "Error returned on removing package.",
                    "AppV_Manage: 'Simple' Package Remove", MessageBoxButton.OK,
                    MessageBoxImage.Exclamation, MessageBoxResult.OK);
                    //Finish with status label:
                    Packages_ActionStatusLabel.Content = "Removing Package Complete.";
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            else
            {
                // Removal is never attempted after a failed unpublish; the user sees the unpublish
                // error only.
                _ = System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "Error returned on unpublishing package.",
                    "AppV_Manage: 'Simple' Package Remove", MessageBoxButton.OK,
                    MessageBoxImage.Exclamation, MessageBoxResult.OK);
                //Finish with status label:
                Packages_ActionStatusLabel.Content = "Removing Package Complete.";
                System.Windows.Forms.Application.DoEvents();
            }
        }
        #endregion

        #region -- Packages Tab processing and click events

        //The detailed analysis will slow down this process, so don't run it on entire FE until Client Pkg or UNC Pkg is selected.
        private void Packages_AnalyzeAll_Click(object sender, RoutedEventArgs e)
        {
            //I'm about to have to wait for package processing, so show wait cursor...
            Mouse.OverrideCursor = Cursors.Wait;

            // Pairs each client package with every UNC package whose FilePathName equals its
            // UNCPath ignoring case. This is a full nested scan, so the work grows with client
            // count times UNC count.
            foreach (PkgItem clpkgitem in _ClientPkgCollection)
            {
                // An exception for one client package abandons its remaining UNC comparisons, but
                // the outer loop goes on to the next client package.
                try
                {
                    foreach (PkgItem uncpkgitem in _UncPkgCollection)
                    {
                        // On a match the status label strips the share root and its separator:
                        // with R_UNC "\\srv\pkgs" (10 characters) and path
                        // "\\srv\pkgs\App\App.appv", Substring(11) gives "App\App.appv".
                        if (uncpkgitem.FilePathName.ToUpper().Equals(clpkgitem.UNCPath.ToUpper()))
                        {
                            //Show that I'm working on it:
                            Packages_ActionStatusLabel.Content = "Script for: " + uncpkgitem.FilePathName.Substring(R_UNC.Length + 1);
                            System.Windows.Forms.Application.DoEvents();
                            // The popup is built with true and never shown. The reference is
                            // discarded, so the only effect comes from what the constructor does.
                            _ = new PkgStatsPopup(uncpkgitem, true);
                        }
                    }
                }
                catch { }
            }
            //Show I'm done.
            Packages_ActionStatusLabel.Content = "Package Actions: ";
            // The label returns to its idle text after the loop, even when packages failed
            // silently.
            System.Windows.Forms.Application.DoEvents();

            //I was busy, now get back to work done:
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Uses the same client-to-UNC matching as the analyze-all click, but creates a CI policy
        /// for each match. Unlike the simple process click, it makes no OS version check before
        /// calling UNC_CreateBIPolicy.
        /// </summary>
        private void Packages_CIAll_Click(object sender, RoutedEventArgs e)
        {
            //I'm about to have to wait for package processing, so show wait cursor...
            Mouse.OverrideCursor = Cursors.Wait;

            foreach (PkgItem clpkgitem in _ClientPkgCollection)
            {
                // As in the analyze-all click, an exception abandons only the current client
                // package's comparisons and is otherwise ignored.
                try
                {
                    foreach (PkgItem uncpkgitem in _UncPkgCollection)
                    {
                        if (uncpkgitem.FilePathName.ToUpper().Equals(clpkgitem.UNCPath.ToUpper()))
                        {
                            //Show that I'm working on it:
                            Packages_ActionStatusLabel.Content = "CI for: " + uncpkgitem.FilePathName.Substring(R_UNC.Length + 1);
                            System.Windows.Forms.Application.DoEvents();
                            // Each matching UNC package gets its own policy call; a UNC package
                            // that matches two client entries is processed twice.
                            UNC_CreateBIPolicy(uncpkgitem);
                        }
                    }
                }
                catch { }
            }
            //Show I'm done.
            Packages_ActionStatusLabel.Content = "Package Actions: ";
            System.Windows.Forms.Application.DoEvents();

            //I was busy, now get back to work done:
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Adds and publishes to the user every UNC package not already in that state, without any
        /// DeploymentConfig or UserConfig.
        /// </summary>
        private void Packages_APUAll_Click(object sender, RoutedEventArgs e)
        {
            //I'm about to have to wait for package processing, so show wait cursor...
            Mouse.OverrideCursor = Cursors.Wait;
            // Set by any failed add or publish; it decides only which final status text is shown.
            bool theError = false;

            foreach (PkgItem uncpkgitem in _UncPkgCollection)
            {
                //If not published in any way, let's publish it:
                Packages_ActionStatusLabel.Content = "Processing: " + uncpkgitem.Name;
                System.Windows.Forms.Application.DoEvents();
                // A package already marked at the client skips the add and goes straight to the
                // publish check.
                if (!uncpkgitem.IsAtClient)
                {
                    //We should add it, then publish it to User:
                    Packages_ActionStatusLabel.Content = "Adding: " + uncpkgitem.Name;
                    System.Windows.Forms.Application.DoEvents();
                    if (UNC_BDeployWithCfg(uncpkgitem, ""))
                    {
                        uncpkgitem.IsAtClient = true;
                    }
                    else
                    {
                        theError = true;
                        // A failed add ends the whole loop, so later packages are neither added
                        // nor published.
                        break;
                    }
                }
                // Reached for every package the loop visits, whether it was just added or already
                // present.
                if (!uncpkgitem.IsPublishedToUser)
                {
                    Packages_ActionStatusLabel.Content = "Publishing: " + uncpkgitem.Name;
                    System.Windows.Forms.Application.DoEvents();
                    if (UNC_BPublishToMe_WithCfg_Action(uncpkgitem, ""))
                    {
                        uncpkgitem.IsPublishedToUser = true;
                    }
                    else
                    {
                        // A failed publish only records the error; the loop continues with the
                        // next package.
                        theError = true;
                    }
                }
            }
            if (theError)
            {
                // With errors, this label replaces the per-package text, so it does not say which
                // package failed.
                Packages_ActionStatusLabel.Content = "At least one package had an issue. Check the App-V Event logs for details.";
            }
            else
            {
                Packages_ActionStatusLabel.Content = "All Packages were Added and Published.";
            }
            System.Windows.Forms.Application.DoEvents();
            // Refresh is started whether or not any step failed.
            GetDataFromClientInBackground();

            //I was busy, now get back to work done:
            Mouse.OverrideCursor = null;
        }
        #endregion

        #region -- DevWareNames

        //-- ACE Information
        string R_Ace_Exe = "";
        string R_Ace_Version = "";

        //-- FEP
        string R_FEP_Exe = "";

        //-- MCafee
        string R_MCafee_Enterprise_Exe = "";

        //-- Symantec
        string R_Symantec_Enterprise_Exe = "";

        //-- Avast
        string R_Avast_Professional_Exe = "";

        //-- Kaspersky
        string R_Kaspersky_Internet_Exe = "";
        string R_Kaspersky_Pure_Exe = "";
        string R_Kaspersky_Kes_Exe = "";

        //-- Trend
        string R_Trend_OfficeScan_Exe = "";

        //Defender Names
        string R_Defender_PS = "";
        string R_Defender_cmd = "";

        #endregion

        #region -- Tab Template

        //Constant Sizes used in the below code.  Form width was set by these Constants
        int WidthWhenTabsDoubleUp = 826;
        int WidthWhenTabsDoubleUpPS = 871;
        int HeightDiffWhenTableDoubleUp = 22;

        //-- CG Tab: Instantiate the Features Class...
        private RoleTabFeatures R_RoleTabFeatures = new RoleTabFeatures();
        #endregion

        #region -- CG Tab

        //-- ConnectionGroup tab:
        private ObservableCollection<ConnectionGroupItem> _ConnectionGroupCollection = new ObservableCollection<ConnectionGroupItem>();
        private ObservableCollection<DisplayConnectionGroupPropertyRow> _DisplayConnectionGroupPropertyRow = new ObservableCollection<DisplayConnectionGroupPropertyRow>();

        #endregion

        #region -- DEBUG Tab
        private ObservableCollection<PkgItem> _DebugPkgCollection = new ObservableCollection<PkgItem>();
        private ObservableCollection<DisplayPropertyRow> _DisplayPropertyRow = new ObservableCollection<DisplayPropertyRow>();
        #endregion

        #region -- Configuration

        private string R_TMEdit_Exe = "";
        private string R_TMEdit_Version = "";
        #endregion

        #region -- Comboboxes Shared Entries
        //PowerShell results
        public ObservableCollection<PSError> _PsResultCollection = new ObservableCollection<PSError>();
        private int PsResultCollection_NextRecord = 1;

        //UNC Pkg
        public ObservableCollection<PkgItem> _UncPkgCollection = new ObservableCollection<PkgItem>();

        //The below are Observable collections, meant to be bound to a DataGrid or ListBox.  Use these importantly on the TAB:
        public ObservableCollection<PkgItem> _TUncPkgCollection = new ObservableCollection<PkgItem>();
        public ObservableCollection<PkgItem> _TClientPkgCollection = new ObservableCollection<PkgItem>();
        public ObservableCollection<PkgItem> _TDebugPkgCollection = new ObservableCollection<PkgItem>();
        public ObservableCollection<ClientConfigItem> _TClientConfigCollection = new ObservableCollection<ClientConfigItem>();
        public ObservableCollection<RunVirtualEntry> _TClientRunVirtualCollection = new ObservableCollection<RunVirtualEntry>();
        public ObservableCollection<ConnectionGroupItem> _TConnectionGroupCollection = new ObservableCollection<ConnectionGroupItem>();
        public ObservableCollection<PubSvrItem> _TClientPubSvrCollection = new ObservableCollection<PubSvrItem>();
        public ObservableCollection<VirtualProcessItem> _TVirtualProcessCollection = new ObservableCollection<VirtualProcessItem>();

        /// <summary>
        /// The array is created with three null slots, so a reader must handle null until a list is
        /// stored in each. The lock object declared next sits beside it.
        /// </summary>
        public List<MyEventRecord>[] _TClientEventLists = new List<MyEventRecord>[3];
        public object _TClientEventListsLock = new object();
        public ObservableCollection<EventDebugLogName> _TEventDebugLogName_Collection = new ObservableCollection<EventDebugLogName>();
        public ObservableCollection<MyEventRecord> _TEvDebugDetailCollection = new ObservableCollection<MyEventRecord>();
        #endregion
        #region -- Package Class : State Trackers and Default Object Definitions

        /// <summary>
        /// Both timers are replaced by new instances in the constructor, so these initial objects
        /// never get handlers.
        /// </summary>
        public System.Windows.Forms.Timer VProcTimer = new System.Windows.Forms.Timer(); //Every 11 seconds:
        public System.Windows.Forms.Timer EventsTimer = new System.Windows.Forms.Timer(); //Every 30 seconds:
        public object EventsTimerLock = new object();

        /// <summary>
        /// Set from a command-line argument only when that argument names an existing file.
        /// </summary>
        public string PackageImmediate = ""; //Used of cmd argument called for us to immediately process a package.
        #endregion

        #region -- Shared Brushes
        /// <summary>
        /// Built once per window and reused instead of allocating a new brush for each use.
        /// </summary>
        private SolidColorBrush c_BrushTransparent = new SolidColorBrush(Colors.Transparent);
        private SolidColorBrush c_BrushLightGray = new SolidColorBrush(Colors.LightGray);
        private SolidColorBrush c_BrushGray = new SolidColorBrush(Colors.Gray);
        private SolidColorBrush c_BrushBlack = new SolidColorBrush(Colors.Black);
        private SolidColorBrush c_BrushRed = new SolidColorBrush(Colors.Red);
        private SolidColorBrush c_BrushMidnightBlue = new SolidColorBrush(Colors.MidnightBlue);
        private Thickness c_Thickness1 = new Thickness(1d);
        #endregion

        #region -- Construction and Startup

        /// <summary>
        /// The order of startup steps matters. Named XAML elements exist only after
        /// InitializeComponent. The simple-button label reads ClientOSVersion and R_HaveAntiVirus.
        /// The list objects read R_UNC and IsUserAnAdmin. Tab selection depends on the role flags,
        /// and background reads start last.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            //Get our privileges and configuration in place first.
            RaiseDebug();
            // Any of these calls that fill R_UNC, ClientOSVersion or R_HaveAntiVirus must stay
            // ahead of the label, list and tab code below, which reads those fields.
            GetConfigFromRegistry();
            DoINeedImport();
            LocateACE();
            LocateTMEdit();
            LocateAntiVirus();
            Check4ClientInfo();

            //Label the simple button with what it will actually do.
            if (ClientOSVersion.StartsWith("10"))
            {
                // Examples: version "10.0" with antivirus gives
                // "Add/Pub/Mount/AvScan/GenCIPolicy/Analyze"; version "6.1" without antivirus
                // gives "Add/Pub/Analyze".
                if (R_HaveAntiVirus)
                {
                    UNC_BSimpleProcess.Content = "Add/Pub/Mount/AvScan/GenCIPolicy/Analyze";
                }
                else
                {
                    UNC_BSimpleProcess.Content = "Add/Pub/GenCIPolicy/Analyze";
                }
            }
            else if (R_HaveAntiVirus)
            {
                UNC_BSimpleProcess.Content = "Add/Pub/Mount/AVScan/Analyze";
            }
            else
            {
                UNC_BSimpleProcess.Content = "Add/Pub/Analyze";
            }

            // Exactly one of the two button grids is visible after this.
            if (!R_UseAdvancedUI)
            {
                Grid_UNC_DetailButtons.Visibility = System.Windows.Visibility.Collapsed;
                Grid_UNC_SimplifiedButtons.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                Grid_UNC_SimplifiedButtons.Visibility = System.Windows.Visibility.Collapsed;
                Grid_UNC_DetailButtons.Visibility = System.Windows.Visibility.Visible;
            }

            // Must run before the title is set and before List_EventDebugLogName receives
            // IsUserAnAdmin.
            CheckIfUserIsAdmin();
            if (IsUserAnAdmin)
            {
                Title = "AppV_Manage [Admin Mode]";
            }
            else
            {
                Title = "AppV_Manage [Std User Mode]";
            }

            //Process the command line.
            if (App.CommandLineArguments.Length != 0)
            {
                // Arguments are upper-cased before matching, so "/scan" and "/SCAN" act the same.
                // "HELP" and "?" also match without a prefix.
                for (int argIndex = 0; argIndex < App.CommandLineArguments.Length; argIndex++)
                {
                    switch (App.CommandLineArguments[argIndex].ToUpper())
                    {
                        case "-S":
                        case "/S":
                        case "-SCAN":
                        case "/SCAN":
                            LoadScanPackgeImmediate = true;
                            break;
                        case "-R":
                        case "/R":
                        case "-RUN":
                        case "/RUN":
                            RunPackageImmediate = true;
                            break;
                        case "-?":
                        case "/?":
                        case "HELP":
                        case "?":
                            Console.WriteLine("SYNTAX:  AppV_Manage [/SCAN | /S] [/RUN | /R] [pathAndFilenameOfAppVFile.appv]");
                            // The call does not return from the constructor, so the loop and the
                            // rest of startup still run after it.
                            System.Windows.Application.Current.Shutdown(-999);
                            break;
                        default:
                            // Any other argument that names an existing file becomes the package.
                            // With two existing files, the later one wins because PackageImmediate
                            // is overwritten. A combination such as "/S pkg.appv" sets both the
                            // scan flag and the deploy flag.
                            if (File.Exists(App.CommandLineArguments[argIndex]))
                            {
                                DeployPackageImmediate = true;
                                PackageImmediate = App.CommandLineArguments[argIndex];
                            }
                            else
                            {
                                Console.WriteLine("ERROR: Invalid Syntax or file not found.");
                                System.Windows.Application.Current.Shutdown(-999);
                            }
                            break;
                    }
                }
            }

            // R_UNC is read here, so it has to be set by this point.
            this.List_UncPkg = new List_UncPkg(R_UNC);
            this.List_ClientPkg = new List_ClientPkg();
            this.List_DebugPkg = new List_DebugPkg();
            this.List_ClientConfig = new List_ClientConfig();
            this.List_ConnectionGroup = new List_ConnectionGroup();
            this.List_ClientPubSvr = new List_ClientPubSvr();
            this.List_EventDebugLogName = new List_EventDebugLogName();
            // Copies the admin flag found above into the event log list.
            this.List_EventDebugLogName.IsUserAnAdmin = IsUserAnAdmin;
            this.List_VirtualProcesses = new List_VirtualProcesses();
            this.List_ClientPendingTasks = new List_ClientPendingTasks();

            //Hide the tabs the role does not allow.
            if (R_RoleTabFeatures.HidePub)
            {
                Publishing.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (R_RoleTabFeatures.HideClientPkg)
            {
                Packages.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (R_RoleTabFeatures.HideConGroup)
            {
                ConnectionGroups.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (R_RoleTabFeatures.HideDebugPkg)
            {
                Debug.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (R_RoleTabFeatures.HideClientCfg)
            {
                ClientConfig.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (R_RoleTabFeatures.HidePowerShell)
            {
                PowershellError.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (R_RoleTabFeatures.HideEvents)
            {
                MyEventViewer.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (R_RoleTabFeatures.HideDebugEvents)
            {
                MyDebugEventViewer.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (R_RoleTabFeatures.HideToolConfig)
            {
                Configuration.Visibility = System.Windows.Visibility.Collapsed;
            }

            //Select the first tab that is visible.
            if (R_RoleTabFeatures.HidePub && R_RoleTabFeatures.HideClientPkg && R_RoleTabFeatures.HideConGroup &&
                R_RoleTabFeatures.HideDebugPkg && R_RoleTabFeatures.HideClientCfg && R_RoleTabFeatures.HidePowerShell &&
                R_RoleTabFeatures.HideEvents && R_RoleTabFeatures.HideDebugEvents && R_RoleTabFeatures.HideToolConfig)
            {
                // With every role tab hidden, the last tab is the only one selected, and it is
                // made visible here.
                EasterEgg.Visibility = System.Windows.Visibility.Visible;
                TheTabs.SelectedIndex = TheTabs.Items.Count - 1;
            }
            else
            {
                EasterEgg.Visibility = System.Windows.Visibility.Collapsed;
                // A UNC root shorter than three characters, such as "" or "\\", selects the
                // second-to-last tab ahead of any role-based choice.
                if (R_UNC.Length < 3)
                {
                    TheTabs.SelectedIndex = TheTabs.Items.Count - 2;
                }
                else if (Publishing.Visibility == System.Windows.Visibility.Visible)
                {
                    // The fixed indexes 0 to 8 assume the tabs sit in this order in TheTabs;
                    // reordering the tabs in the layout means updating these numbers.
                    TheTabs.SelectedIndex = 0;
                }
                else if (Packages.Visibility == System.Windows.Visibility.Visible)
                {
                    TheTabs.SelectedIndex = 1;
                }
                else if (ConnectionGroups.Visibility == System.Windows.Visibility.Visible)
                {
                    TheTabs.SelectedIndex = 2;
                }
                else if (Debug.Visibility == System.Windows.Visibility.Visible)
                {
                    TheTabs.SelectedIndex = 3;
                }
                else if (ClientConfig.Visibility == System.Windows.Visibility.Visible)
                {
                    TheTabs.SelectedIndex = 4;
                }
                else if (PowershellError.Visibility == System.Windows.Visibility.Visible)
                {
                    TheTabs.SelectedIndex = 5;
                }
                else if (MyEventViewer.Visibility == System.Windows.Visibility.Visible)
                {
                    TheTabs.SelectedIndex = 6;
                }
                else if (MyDebugEventViewer.Visibility == System.Windows.Visibility.Visible)
                {
                    TheTabs.SelectedIndex = 7;
                }
                else if (Configuration.Visibility == System.Windows.Visibility.Visible)
                {
                    TheTabs.SelectedIndex = 8;
                }
            }

            InitTabConfiguration();
            InitTabPsResults();
            InitTabPublishing();
            InitTabPackages();
            InitTabConnectionGroups();
            InitTabDebug();
            InitTabConfiguration();
            InitTabClientConfig();
            InitTabEventViewer();
            InitTabEventDebugLog();

            // Both reads run on background workers, so the window finishes construction before
            // their data arrives.
            GetAVMAvailVersionsInBackground();
            GetDataFromClientInBackground();

            if (!DeployPackageImmediate || !RunPackageImmediate)
            {
                GetCCfgInBackground();
                GetEventsInBackground();
                GetDebugEventLogNamessInBackground();

                // System.Windows.Forms.Timer raises Tick on the thread that created it, through
                // the message loop, so the handlers run on the UI thread. Every 11000 ms it starts
                // another virtual-process read, and GetVProcsInBackground is also called once
                // right away.
                VProcTimer = new System.Windows.Forms.Timer();
                VProcTimer.Tick += new EventHandler(OnTimedEventVProc);
                VProcTimer.Interval = 11000;
                VProcTimer.Enabled = true;
                VProcTimer.Start();
                GetVProcsInBackground();

                EventsTimer = new System.Windows.Forms.Timer();
                EventsTimer.Tick += new EventHandler(OnTimedEventReadEvents);
                EventsTimer.Interval = 30000;
                // Created disabled, so no event reads are triggered by this timer until something
                // sets Enabled to true.
                EventsTimer.Enabled = false;
            }

            this.BringIntoView();
        }

        //Enable the debug privilege on our own process token.
        public void RaiseDebug()
        {
            // Enables SeDebugPrivilege on this process's own token in five steps: open the token,
            // look up the privilege's LUID, build one enabled entry, adjust, close.
            // AdjustTokenPrivileges can only enable privileges the token already holds, so without
            // that privilege in the token the call changes nothing.
            IntPtr hToken = IntPtr.Zero;
            LUID theLuid = new LUID();
            TOKEN_PRIVILEGES thePrivileges = new TOKEN_PRIVILEGES();

            OpenProcessToken(GetCurrentProcess(), 40, ref hToken); //TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY
            LookupPrivilegeValue(null, SE_DEBUG_NAME, ref theLuid);
            thePrivileges.PrivilegeCount = 1;
            thePrivileges.Luid = theLuid;
            thePrivileges.Attributes = 2; //SE_PRIVILEGE_ENABLED
            // The disable-all argument is 0, so only the one listed privilege is changed; no
            // previous state is requested.
            AdjustTokenPrivileges((int)hToken, 0, ref thePrivileges, 1024, 0, 0);
            // The handle from OpenProcessToken is released once the adjustment call returns.
            CloseHandle(hToken);
        }

        private void DoINeedImport()
        {
        }

        /// <summary>
        /// Returns command text, not a path. It sets the execution policy to Bypass with -Force for
        /// the process that runs it.
        /// </summary>
        public string PSRemoteSignedString()
        {
            return "set-executionpolicy -ExecutionPolicy Bypass -Force";
        }

        /// <summary>
        /// Builds the quoted AppVClient.psd1 path for an import. It returns an empty string when
        /// the client lives in the system folder, for example "D:\AppV\Client" gives
        /// "\"D:\AppV\Client\AppVClient.psd1\"".
        /// </summary>
        public string PSImportString()
        {
            // The comparison is exact after upper-casing, so "C:\Windows\System32" matches but
            // "C:\Windows\System32\" with a trailing backslash does not.
            if (ClientInstallPath.ToUpper().Equals("C:\\WINDOWS\\SYSTEM32"))
            {
                return "";
            }
            string thePath = ClientInstallPath;
            // Adding the separator only when it is missing keeps "D:\AppV\" from becoming
            // "D:\AppV\\AppVClient.psd1".
            if (!thePath.EndsWith("\\"))
            {
                thePath += "\\";
            }
            thePath += "AppVClient.psd1";
            // The quotes keep a path with spaces together as one argument.
            return "\"" + thePath + "\"";
        }

        /// <summary>
        /// Tick handler for VProcTimer; it only starts a background read, so the UI thread is not
        /// held by the timer.
        /// </summary>
        private void OnTimedEventVProc(object source, EventArgs e)
        {
            GetVProcsInBackground();
        }

        /// <summary>
        /// Tick handler for EventsTimer; it runs only once that timer has been enabled.
        /// </summary>
        private void OnTimedEventReadEvents(object source, EventArgs e)
        {
            GetEventsInBackground();
        }

        private void GetDataFromClientInBackground()
        {
            // The worker is created on first use and then reused, so the progress and completion
            // handlers are attached exactly once.
            if (BGPkgRdr_BackgroundWorker == null)
            {
                BGPkgRdr_BackgroundWorker = new BackgroundWorker();
                // Only DoWork is detached when a read completes, so the progress and completion
                // handlers are attached once, with the worker.
                BGPkgRdr_BackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(BGPkgRdr_ProgressChanged);
                BGPkgRdr_BackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BGPkgRdr_RunWorkerCompleted);
            }
            else if (BGPkgRdr_BackgroundWorker.IsBusy)
            {
                // A refresh requested while a read is running is dropped, not queued. This also
                // avoids RunWorkerAsync throwing InvalidOperationException on a busy worker.
                return;
            }

            // Pending-task reading is started on every accepted refresh, before the tabs are
            // cleared.
            GetCPendingInBackground();

            //Publishing tab shows progress while we read.
            Grid_UNC_DetailButtons.Visibility = System.Windows.Visibility.Collapsed;
            // Both button grids are hidden while reading, whichever mode is active.
            Grid_UNC_SimplifiedButtons.Visibility = System.Windows.Visibility.Collapsed;
            UNC_Progress.Value = 0d;
            UNC_Processing.Visibility = System.Windows.Visibility.Visible;
            UNC_Progress.Visibility = System.Windows.Visibility.Visible;
            UNC_Refresh_Button.IsEnabled = false;
            Publishing.InvalidateVisual();

            Packages_ActionStatusLabel.Content = "Reading Progress:";
            Packages_Refresh_Button.IsEnabled = false;
            Client_ActionStatusLabel.Content = "Acquiring/Processing Data from all sources...";

            //Connection Groups tab shows progress while we read.
            Grid_CG_DetailButtons.Visibility = System.Windows.Visibility.Collapsed;
            CG_Progress.Value = 0d;
            CG_Processing.Visibility = System.Windows.Visibility.Visible;
            CG_Progress.Visibility = System.Windows.Visibility.Visible;
            Groups_Refresh_Button.IsEnabled = false;
            Groups_WantNew_Button.IsEnabled = false;
            Groups_ActionStatusLabel.Content = "Reading Progress:";
            ConnectionGroups.InvalidateVisual();

            // The tabs are emptied before the worker starts, so the grids show no stale rows while
            // data is re-read.
            ClearTabPublishing(true);
            ClearTabPackages(true);
            ClearTabDebug(true);
            ClearTabConnectionGroups(true);
            ClearTabConfiguration(true);

            BGPkgRdr_BackgroundWorker.WorkerSupportsCancellation = false;
            BGPkgRdr_BackgroundWorker.WorkerReportsProgress = true;
            // Each call adds BGPkgRdr_DoWork again. If an earlier subscription were still
            // attached, RunWorkerAsync would run the read once per subscription.
            BGPkgRdr_BackgroundWorker.DoWork += new DoWorkEventHandler(BGPkgRdr_DoWork);
            // Returns immediately; the read runs on a thread-pool thread, and progress and
            // completion come back through the handlers attached when the worker was created.
            BGPkgRdr_BackgroundWorker.RunWorkerAsync();
        }
        #endregion

    }//End of class 'MainWindow'
}//End of namespace
