/*
 * Sizes the data grids on the client config, PowerShell results, event and debug event log tabs
 * from their size-change events, using fixed pixel allowances and a floor of 100 for most heights
 * and widths. It also reads the tool's settings from a machine registry key into the R_ fields and
 * writes them back there. The reader and writer use the same value formats, so a save followed by
 * a load gives back the same settings. The debug event log tab binds its grids to two observable
 * collections and enables or disables its buttons through R_RoleTabFeatures. Its handlers change
 * log enablement through List_EventDebugLogName, copy each command and result pair into the
 * PowerShell results grid, then start a background reload of the log list.
 */
using Microsoft.PowerShell;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO.Compression;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net.Security;
using System.Security.Cryptography;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;

namespace AppV_Manage
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Handle Changes to the Client Config
        /// </summary>
        /// <param name="newHeight">New Height of the Config Tab</param>
        /// <param name="newWidth">New Width of the Config Tab</param>
        private void TabClientConfigAdjust(double newHeight, double newWidth)
        {
            // A height of 100 or less skips the whole adjustment, so the grids and rows keep their
            // previous sizes while the tab is very short.
            if (newHeight > 100)
            {
                // Any exception here is swallowed, and the controls keep whatever sizes were set
                // before it was thrown.
                try
                {
                    // The fixed rows take 162 units in total (30+30+24+24+24+30). For example,
                    // newHeight 600 leaves 438 before the optional grids are taken out.
                    double AvailableHeight = newHeight - 30 - 30 - 24 - 24 - 0 - 24 - 0 - 30;
                    // The publishing server grid is shown only when the collection has entries.
                    // Its row gets 70, and 75 is taken from the config grid's share, which is 5
                    // more than the row itself. For example, 438 becomes 363.
                    if (_ClientPubSvrCollection.Count > 0)
                    {
                        ClientConfig_labelPubSvrs.Content = "Publishing Servers:";
                        DG_ClientPubSvrs.Visibility = Visibility.Visible;
                        ClientConfigRow5.Height = new GridLength(70);
                        AvailableHeight -= 75;
                    }
                    else
                    {
                        // With no entries, the label says so and the row drops to zero height, so
                        // that space stays with the config grid.
                        ClientConfig_labelPubSvrs.Content = "Publishing Servers: (none)";
                        DG_ClientPubSvrs.Visibility = Visibility.Hidden;
                        ClientConfigRow5.Height = new GridLength(0);
                    }
                    // The same rule applies to RunVirtual entries. With both lists non-empty, a
                    // height of 600 goes 438 → 363 → 288.
                    if (_ClientRunVirtualCollection.Count > 0)
                    {
                        ClientConfig_labelRVE.Content = "RunVirtual Entries:";
                        DG_ClientRunVirtual.Visibility = Visibility.Visible;
                        ClientConfigRowRunVirtual.Height = new GridLength(70);
                        AvailableHeight -= 75;
                    }
                    else
                    {
                        ClientConfig_labelRVE.Content = "RunVirtual Entries: (none)";
                        DG_ClientRunVirtual.Visibility = Visibility.Hidden;
                        ClientConfigRowRunVirtual.Height = new GridLength(0);
                    }

                    // Below this width the tab headers take a second row, so that header height
                    // also comes out of the config grid's share.
                    if (newWidth < WidthWhenTabsDoubleUp)
                    {   /* Since tabs are double up .. we need double space for datagrids despite if they are collapsed */
                        AvailableHeight -= HeightDiffWhenTableDoubleUp;
                    }
                    // The floor keeps the config grid at 100 or more, even on a short window with
                    // both optional grids shown.
                    if (AvailableHeight < 100)
                    {
                        AvailableHeight = 100;
                    }
                    DG_ClientConfig.Height = AvailableHeight;

                    // Arrange is invalidated and layout is forced here, so the new row heights and
                    // the grid height take effect in the same pass.
                    ClientConfig.InvalidateArrange();
                    ClientConfig.UpdateLayout();

                }
                catch
                {

                }
            }
        }



        /// <summary>
        /// Handle Size Changes on the PowerShell Results Tab
        /// </summary>
        /// <param name="e">Size Change Parameters</param>
        private void TabPsResults_Handle_SizeChanged(SizeChangedEventArgs e)
        {
            try
            {
                // Width is only reset when it actually changed. 45 is taken off the tab width, so
                // 800 gives 755, and any tab narrower than 145 gives the 100 minimum.
                if (e.WidthChanged)
                {
                    double newWidth = e.NewSize.Width - 45;                                             /* Based On Relative Location of DG */
                    if (newWidth < 100) { newWidth = 100; }                                             /* Keep Minimum Size otherwise problem */
                    DG_PSErrors.Width = newWidth;
                }

                // Height is recomputed on every call, including width-only changes, because
                // crossing WidthWhenTabsDoubleUpPS changes the space available. For example, 500
                // gives 375, or 375 minus HeightDiffWhenTableDoubleUp when the tab is narrower
                // than that threshold.
                double newHeight = e.NewSize.Height - 125;                                                  /* Relative to Base Tab so we can fill in free space */
                if (e.NewSize.Width < WidthWhenTabsDoubleUpPS)
                {   /* Since tabs are double up .. we need double space for datagrids */
                    newHeight -= HeightDiffWhenTableDoubleUp;
                }
                if (newHeight < 100) { newHeight = 100; }                                                   /* Keep Minimum Size otherwise problem */
                DG_PSErrors.Height = newHeight;
                // Only a visual invalidation is requested; no layout pass is forced here, unlike
                // the client config tab.
                DG_PSErrors.InvalidateVisual();
            }
            catch { }
        }


        /// <summary>
        /// Handle Size Changes on the Event Tab
        /// </summary>
        /// <param name="e">Size Change Parameters</param>
        private void TabEvResults_Handle_SizeChanged(SizeChangedEventArgs e)
        {
            try
            {
                // Tracks whether any size was set. A width change also sets it, which forces the
                // height block below to run even when the height did not change.
                bool DoVisualUpdate = false;

                if (e.WidthChanged)
                {
                    double newWidth = e.NewSize.Width - 50;                     /* Based On Relative Location of DG */
                    if (newWidth < 100) { newWidth = 100; }
                    // ActualWidth is zero before the first layout. Skipping the ratio step then
                    // avoids dividing by zero, and the two columns keep their current widths.
                    if (EvTopper.ActualWidth != 0)
                    {   /* Keep the proportions of the two columns */
                        // Both ratios are taken from the actual widths before EvTopper is resized,
                        // so each column keeps its share. For example, EvTopper 800, Admin 400 and
                        // Operational 380 with a new tab width of 1050 gives newWidth 1000, Admin
                        // 500 and Operational 475.
                        double AdminRatio = EventViewer_ColAdmin.ActualWidth / EvTopper.ActualWidth;
                        double OperationalRatio = EventViewer_ColOperational.ActualWidth / EvTopper.ActualWidth;
                        EvTopper.Width = newWidth;
                        EventViewer_ColAdmin.Width = newWidth * AdminRatio;
                        EventViewer_ColOperational.Width = newWidth * OperationalRatio;
                    }
                    // The VApp grid spans the tab width less 25, with no minimum applied.
                    DG_Ev_VApp.Width = e.NewSize.Width - 25;
                    DoVisualUpdate = true;
                }

                if (e.HeightChanged || DoVisualUpdate)
                {
                    // 224 units of fixed rows are removed, so a 600-high tab gives 376 to both the
                    // Admin and Operational grids. No floor is applied here, unlike the other
                    // tabs. The VApp grid stays at a fixed 70.
                    double ColumnsAndDGHeight = e.NewSize.Height - 104 - 24 - 24 - 72;      /* Relative to Base Tab so we can fill in free space*/
                    DG_Ev_Admin.Height = ColumnsAndDGHeight;
                    DG_Ev_Operational.Height = ColumnsAndDGHeight;
                    DG_Ev_VApp.Height = 70;
                    DoVisualUpdate = true;
                }

                if (DoVisualUpdate)
                {
                    // Only the two columns and the VApp grid are invalidated; the Admin and
                    // Operational grids are not touched here.
                    EventViewer_ColAdmin.InvalidateVisual();
                    EventViewer_ColOperational.InvalidateVisual();
                    DG_Ev_VApp.InvalidateVisual();
                }
            }
            catch { }
        }

        private void TabEvResultsGridSplitterDragCompleted(object sender, DragCompletedEventArgs e)
        {
            try
            {
                // Reads the widths after the drag from the first and third column definitions of
                // the splitter's parent Grid. The cast to int drops fractions, so 312.7 becomes
                // 312. If the sender is not a GridSplitter inside a Grid, the null reference is
                // caught and nothing changes.
                int ColAdmin = (int)((sender as GridSplitter).Parent as Grid).ColumnDefinitions[0].Width.Value;
                int ColOperational = (int)((sender as GridSplitter).Parent as Grid).ColumnDefinitions[2].Width.Value;
                int MovementAmount = (int)e.HorizontalChange;
                // The truncated widths are copied onto the Admin and Operational column elements,
                // which EvResults sizing reads back as ratios the next time the tab width changes.
                EventViewer_ColAdmin.Width = (double)ColAdmin;
                EventViewer_ColOperational.Width = (double)ColOperational;
                EventViewer_ColAdmin.InvalidateVisual();
                EventViewer_ColOperational.InvalidateVisual();
            }
            catch { }
        }



        /// <summary>
        /// Colum SizeChanged - Admin Event Column on Event Tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabEvResults_ColAdmin_Handle_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                if (e.WidthChanged)
                {
                    // The label and grid follow the column width less 5, so a 500-wide column
                    // gives 495 to each. Height changes of the column are ignored.
                    EventViewer_labelAdmin.Width = e.NewSize.Width - 5;
                    DG_Ev_Admin.Width = e.NewSize.Width - 5;
                    DG_Ev_Admin.InvalidateVisual();
                }
            }
            catch { }
        }


        /// <summary>
        /// Colum SizeChanged - Operational Event Column on Event Tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabEvResults_ColOperational_Handle_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                if (e.WidthChanged)
                {
                    // Same rule as the Admin column: the label and grid get the column width less
                    // 5 on width changes only.
                    EventViewer_labelOperational.Width = e.NewSize.Width - 5;
                    DG_Ev_Operational.Width = e.NewSize.Width - 5;
                    DG_Ev_Operational.InvalidateVisual();
                }
            }
            catch { }
        }


        private void TabEvResults_ColNgen_Handle_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }



        /// <summary>
        /// Handle Size Changes on the Event Debug Log Tab
        /// </summary>
        /// <param name="e">Size Change Parameters</param>
        private void TabDbgEvResults_Handle_SizeChanged(SizeChangedEventArgs e)
        {
            try
            {
                // Fixed width allowed for the log name list on the left; it is subtracted from the
                // tab width before the detail grid is sized.
                int LHSWidth = 280;     /* This is the width of the left hand side list window */
                bool DoVisualUpdate = false;

                /* Account For a Width Change */
                if (e.WidthChanged)
                {
                    // The tab width loses 45 plus the 280 list, so 1000 gives 675. Anything under
                    // 425 gives the 100 minimum.
                    double newWidth = e.NewSize.Width - 45 - LHSWidth; /* Based on LH Width of DG_EvEbg_Detail and discussion about the List_EventDebugLogName  */
                    if (newWidth < 100) { newWidth = 100; }
                    // The new width is applied only after the detail grid has had a layout pass
                    // and only when the width really differs, which avoids redundant invalidation.
                    if (DG_EvEbg_Detail.ActualWidth != 0 && DG_EvEbg_Detail.ActualWidth != newWidth)
                    {
                        DG_EvEbg_Detail.Width = newWidth;
                        DoVisualUpdate = true;
                    }
                }

                /* Account for a Height Change */
                if (e.HeightChanged)
                {
                    /* Define given height without Titles , buttons, spaces ... */
                    double newHeight = e.NewSize.Height - 80 - 24 - 24;
                    // The tab height first loses 128 (80+24+24) for titles and buttons. The list
                    // then loses a further 90, so a 700-high tab gives 572 to the detail grid and
                    // 482 to the list. No minimum is applied to either.
                    DG_EvDbg_List.Height = newHeight - 25 - 25 - 40;
                    DG_EvEbg_Detail.Height = newHeight;
                    DoVisualUpdate = true;
                }

                if (DoVisualUpdate)
                {
                    // Only the detail grid is invalidated; the list's new height is set without an
                    // explicit invalidation.
                    DG_EvEbg_Detail.InvalidateVisual();
                }
            }
            catch { }
        }



        /// <summary>
        /// Get Configuration from registry. This Reads in the Key/Values from the Registry
        /// </summary>
        public void GetConfigFromRegistry()
        {
            try
            {
                // The x86 key is opened read-only first. If PROCESSOR_ARCHITECTURE contains "64",
                // the 64-bit path replaces it. If that variable is missing, Contains throws on
                // null and the inner catch keeps the x86 key.
                RegistryKey rkAOssString = Registry.LocalMachine.OpenSubKey(sBaseRegKeyOn86, false);
                try
                {
                    if (Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE").Contains("64"))
                    {
                        rkAOssString = Registry.LocalMachine.OpenSubKey(sBaseRegKeyOn64, false);
                    }
                }
                catch { }
                // When neither key exists, nothing below runs and every R_ field keeps the value
                // it already had.
                if (rkAOssString != null)
                {
                    /* Common */
                    try { R_UNC = Convert.ToString(rkAOssString.GetValue(sReg_ContentUNC)); }
                    catch { R_UNC = ""; }
                    // A missing value is null, which Convert.ToInt32 turns into 0 instead of
                    // throwing, just as R_UNC above becomes an empty string. The catch runs only
                    // for text that will not parse, and it leaves the previous value in place. The
                    // save method writes these values as strings such as "3", which parse back.
                    try { R_DebugLogLevel = Convert.ToInt32(rkAOssString.GetValue(sReg_DebugLogLevel)); }
                    catch { }
                    try { R_FolderParseLevel = Convert.ToInt32(rkAOssString.GetValue(sReg_FolderParsingLevel)); }
                    catch { }
                    try { R_UseNewGroupFeatures = true; }   /* Whether or not any entry in the registry, always act like it is TRUE for this release*/
                    catch { R_UseNewGroupFeatures = true; }
                    try
                    {
                        // Only a value that parses to exactly 1 turns this on. A missing value
                        // reads as 0 and gives false. The save method writes "1" or "0".
                        if (Convert.ToInt32(rkAOssString.GetValue(sReg_SetExecutionPolicyOrImportModule)) == 1) { R_RequirePSImport = true; }
                        else { R_RequirePSImport = false; }
                    }
                    catch
                    {
                        R_RequirePSImport = false;  /* Safest assumption.  If unset, we do not want the code to change a user's // company's policy */
                    }
                    try
                    {
                        // Same rule as the import setting: 1 turns on the advanced UI, while 0, a
                        // missing value or any other number gives the simple UI.
                        if (Convert.ToInt32(rkAOssString.GetValue(sReg_UseAdvancedUI)) == 1) { R_UseAdvancedUI = true; }  /* New in v4.11 */
                        else { R_UseAdvancedUI = false; }
                    }
                    catch
                    {
                        R_UseAdvancedUI = false;    /* Force Simple UI for Anyone where the reg settings are named/missing... need to use UAI for them*/
                    }
                    try
                    {
                        // The value is upper-cased, so "WithConfig" matches in any letter case. A
                        // missing value reads as an empty string and falls to the default false,
                        // as does "NoConfig".
                        switch (Convert.ToString(rkAOssString.GetValue(sReg_SimpleUI_Add)).ToUpper())
                        {
                            case "WITHCONFIG": R_SimpleUI_Add_UseCfg = true; break;
                            default: R_SimpleUI_Add_UseCfg = false; break;
                        }
                    }
                    catch
                    {
                        R_SimpleUI_Add_UseCfg = false;/*As before.. do no harm*/
                    }
                    try
                    {
                        switch (Convert.ToString(rkAOssString.GetValue(sReg_SimpleUI_Pub)).ToUpper())
                        {
                            case "GLOBAL": R_SimpleUI_Pub_Global = true; break;
                            // The save method writes "Global", "User/WithConfig" or "User/NoConfig";
                            // the last, like any other value, falls to the default.
                            case "USER/WITHCONFIG": R_SimpleUI_Pub_Global = false; R_SimpleUI_Pub_UserCfg = true; break;
                            default: R_SimpleUI_Pub_Global = false; R_SimpleUI_Pub_UserCfg = false; break;
                        }
                    }
                    catch
                    {
                        R_SimpleUI_Pub_Global = false;/*As before.. do no harm*/
                        R_SimpleUI_Pub_UserCfg = false;
                    }
                    try
                    {
                        // Only the text FALSE, in any case, turns mounting off. Anything else,
                        // including "True", a missing value or a typo such as "no", leaves it on.
                        switch (Convert.ToString(rkAOssString.GetValue(sReg_SimpleUI_Mount)).ToUpper())
                        {
                            case "FALSE": R_SimpleUI_Mount = false; break;
                            default: R_SimpleUI_Mount = true; break;
                        }
                    }
                    catch
                    {
                        R_SimpleUI_Mount = true;    /* Always need this True except in debugging when on alternate apps or cmdlets or admin server errors */
                    }
                    try
                    {
                        // The AV scan uses the same rule: only FALSE disables it, and every other
                        // value enables it.
                        switch (Convert.ToString(rkAOssString.GetValue(sReg_SimpleUI_ScanAV)).ToUpper())
                        {
                            case "FALSE": R_SimpleUI_PerformAVScan = false; break;
                            default: R_SimpleUI_PerformAVScan = true; break;
                        }
                    }
                    catch
                    {
                        R_SimpleUI_PerformAVScan = true;    /* The deafult was that the AV scan was done */
                    }
                    try
                    {
                        // The CI scan follows the same FALSE-only rule as mount and AV scan.
                        switch (Convert.ToString(rkAOssString.GetValue(sReg_SimpleUI_ScanCI)).ToUpper())
                        {
                            case "FALSE": R_SimpleUI_PerformCIScan = false; break;
                            default: R_SimpleUI_PerformCIScan = true; break;
                        }
                    }
                    catch
                    {
                        R_SimpleUI_PerformCIScan = true;    /* The deafult was that the CI scan was done, as a reference not waiver.  Dotn add*/
                    }
                    try
                    {
                        // Analyze follows the same FALSE-only rule; any other text, or no value,
                        // keeps it on.
                        switch (Convert.ToString(rkAOssString.GetValue(sReg_SimpleUI_Analyze)).ToUpper())
                        {
                            case "FALSE": R_SImpleUI_PerformAnalyze = false; break;
                            default: R_SImpleUI_PerformAnalyze = true; break;
                        }
                    }
                    catch
                    {
                        R_SImpleUI_PerformAnalyze = true;   /* After any add , do an analysis, as a reference not waiver.*/
                    }
                    /* Role Tab Features*/
                    try
                    {
                        // Leading '#' characters are stripped before parsing, so "#31" and "31"
                        // both give 31. The save method writes a DWord, which GetValue returns as
                        // an int and Convert.ToString turns back into "31". A missing value
                        // becomes an empty string, which fails to parse and keeps the default.
                        string tempVal = Convert.ToString(rkAOssString.GetValue(sReg_RolePub)); tempVal = tempVal.TrimStart('#');
                        R_RoleTabFeatures.SetPub(Convert.ToInt32(tempVal));
                    }
                    catch
                    {
                        /* Defaults already set when R_RoleTabFeatures class is initilized.  At this time., value of 31 or AllTabs.*/
                    }
                    try
                    {
                        // Each role value has its own try, so a bad entry leaves only that role at
                        // its default and the reads continue.
                        string tempVal = Convert.ToString(rkAOssString.GetValue(sReg_RoleClientPkg)); tempVal = tempVal.TrimStart('#');
                        R_RoleTabFeatures.SetClientPkg(Convert.ToInt32(tempVal));
                    }
                    catch
                    {
                        /* Defaults already set when R_RoleTabFeatures class is initilized. */
                    }
                    try
                    {
                        string tempVal = Convert.ToString(rkAOssString.GetValue(sReg_RoleConGroup)); tempVal = tempVal.TrimStart('#');
                        R_RoleTabFeatures.SetConGroup(Convert.ToInt32(tempVal));
                    }
                    catch
                    {
                        /* Defaults already set when R_RoleTabFeatures class is initilized. */
                    }
                    try
                    {
                        string tempVal = Convert.ToString(rkAOssString.GetValue(sReg_RoleDebugPkg)); tempVal = tempVal.TrimStart('#');
                        R_RoleTabFeatures.SetDebugPkg(Convert.ToInt32(tempVal));
                    }
                    catch
                    {
                        /* Defaults already set when R_RoleTabFeatures class is initilized. */
                    }
                    try
                    {
                        string tempVal = Convert.ToString(rkAOssString.GetValue(sReg_RoleClientCfg)); tempVal = tempVal.TrimStart('#');
                        R_RoleTabFeatures.SetClientCfg(Convert.ToInt32(tempVal));
                    }
                    catch
                    {
                        /* Defaults already set when R_RoleTabFeatures class is initilized.*/
                    }
                    try
                    {
                        string tempVal = Convert.ToString(rkAOssString.GetValue(sReg_RolePowerShell)); tempVal = tempVal.TrimStart('#');
                        R_RoleTabFeatures.SetPowerShell(Convert.ToInt32(tempVal));
                    }
                    catch
                    {
                        /* Defaults already set when R_RoleTabFeatures class is initilized. At this time., value of 31 or AllTabs.*/
                    }
                    try
                    {
                        string tempVal = Convert.ToString(rkAOssString.GetValue(sReg_RoleEvents)); tempVal = tempVal.TrimStart('#');
                        R_RoleTabFeatures.SetEvents(Convert.ToInt32(tempVal));
                    }
                    catch
                    {
                        /* Defaults already set when R_RoleTabFeatures class is initilized. At this time., value of 31 or AllTabs*/
                    }
                    try
                    {
                        string tempVal = Convert.ToString(rkAOssString.GetValue(sReg_RoleDebugEvents)); tempVal = tempVal.TrimStart('#');
                        R_RoleTabFeatures.SetDebugEvents(Convert.ToInt32(tempVal));
                    }
                    catch
                    {
                        /* Defaults already set when R_RoleTabFeatures class is initilized. At this time., value of 31 or AllTabs*/
                    }
                    try
                    {
                        // This is the last role value read. Like the others, it is parsed after
                        // '#' stripping, and a failure keeps the existing setting.
                        string tempVal = Convert.ToString(rkAOssString.GetValue(sReg_RoleToolConfig)); tempVal = tempVal.TrimStart('#');
                        R_RoleTabFeatures.SetToolConfig(Convert.ToInt32(tempVal));
                    }
                    catch
                    {
                        /* Defaults already set when R_RoleTabFeatures class is initilized. At this time., value of 31 or AllTabs*/
                    }
                    /* Read in the ParseEvent Objects and Exlusion Strings.*/
                    try
                    {
                        // Only the value names under this subkey are used, upper-cased, and their
                        // data is ignored. For example, a value named "Error List" is stored as
                        // "ERROR LIST". Without the subkey, a one-entry default list is built.
                        RegistryKey rkB = rkAOssString.OpenSubKey(sRegKey_WindowsParseExclusions);
                        if (rkB != null)
                        {
                            R_WindowParse_ExclusionStrings = new List<String>();
                            foreach (String entry in rkB.GetValueNames())
                            {
                                R_WindowParse_ExclusionStrings.Add(entry.ToUpper());
                            }
                        }
                        else
                        {
                            R_WindowParse_ExclusionStrings = new List<String>();
                            R_WindowParse_ExclusionStrings.Add("ERROR LIST");
                        }
                        // Error strings come from value names in the same way, with five defaults
                        // when the subkey is absent. Both lists share one try, so if the exclusion
                        // read throws, the error list is left as it was.
                        RegistryKey rkC = rkAOssString.OpenSubKey(sRegKey_WindowParseErrors);
                        if (rkC != null)
                        {
                            R_WindowParse_ErrorStrings = new List<String>();
                            foreach (String entry in rkC.GetValueNames())
                            {
                                R_WindowParse_ErrorStrings.Add(entry.ToUpper());
                            }
                        }
                        else
                        {
                            R_WindowParse_ErrorStrings = new List<String>();
                            R_WindowParse_ErrorStrings.Add("ERROR");
                            R_WindowParse_ErrorStrings.Add("WARNING");
                            R_WindowParse_ErrorStrings.Add("FATAL");
                            R_WindowParse_ErrorStrings.Add("ABORT");
                            R_WindowParse_ErrorStrings.Add("REPAIR");
                        }
                    }
                    catch
                    {
                    }
                    /* CI Policy */
                    try { R_CIPolicyPrimaryLevel = Convert.ToString(rkAOssString.GetValue(sReg_CIPolicyPrimaryLevel)); }
                    catch { R_CIPolicyPrimaryLevel = "PcaCertificate"; }
                    // A missing CI value reads as an empty string, not as the catch default. The
                    // catch defaults apply only when the read itself throws.
                    try { R_CIPolicyFallbackLevel = Convert.ToString(rkAOssString.GetValue(sReg_CIPolicyFallbackLevel)); }
                    catch { R_CIPolicyFallbackLevel = "Hash"; }
                    try { R_CIPolicyDenyAudit = Convert.ToString(rkAOssString.GetValue(sReg_CIPolicyDenyAudit)); }
                    catch { R_CIPolicyDenyAudit = "None"; }
                }
            }
            catch { }
        }

        /// <summary>
        /// Save Configuration to Registry. Called by the Configuration->Save Menu Item
        /// </summary>
        public void SetConfigurationToRegistry()
        {
            RegistryKey rkSubKey = null;
            // Non-administrators only get a message box; nothing is opened or written.
            if (IsUserAnAdmin)
            {
                // The path is chosen the same way the reader chooses it: the 64-bit key when the
                // architecture variable contains "64".
                if (Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE").Contains("64"))
                {
                    try
                    {
                        // The key is opened writable, or created with read/write access to its
                        // subtree if it is absent. A failure here leaves rkSubKey null, and the
                        // writes are skipped.
                        rkSubKey = Registry.LocalMachine.OpenSubKey(sBaseRegKeyOn64, true);
                        if (rkSubKey == null)
                        {    /* This is a Read/Write Subkey */
                            rkSubKey = Registry.LocalMachine.CreateSubKey(sBaseRegKeyOn64, RegistryKeyPermissionCheck.ReadWriteSubTree);
                        }
                    }
                    catch { }
                }
                else
                {
                    try
                    {
                        rkSubKey = Registry.LocalMachine.OpenSubKey(sBaseRegKeyOn86, true);
                        if (rkSubKey == null)
                        {    /* This is a Read/Write Subkey */
                            rkSubKey = Registry.LocalMachine.CreateSubKey(sBaseRegKeyOn86, RegistryKeyPermissionCheck.ReadWriteSubTree);
                        }
                    }
                    catch { }
                }
                if (rkSubKey != null)
                {
                    try
                    {
                        // Every value except the role features is written as a string that the
                        // reader parses back: "1"/"0" through ToInt32, and "True"/"False" through
                        // the FALSE-only check. If any SetValue throws, the rest are skipped.
                        rkSubKey.SetValue(sReg_ContentUNC, R_UNC);
                        rkSubKey.SetValue(sReg_DebugLogLevel, R_DebugLogLevel.ToString());
                        rkSubKey.SetValue(sReg_FolderParsingLevel, R_FolderParseLevel.ToString());
                        rkSubKey.SetValue(sReg_UseNewGroupFeatures, "1");                   /* For this version.. No Setting.. Always True.  For Later versions... Decide What to do*/
                        if (R_RequirePSImport) { rkSubKey.SetValue(sReg_SetExecutionPolicyOrImportModule, "1"); }
                        else { rkSubKey.SetValue(sReg_SetExecutionPolicyOrImportModule, "0"); }
                        rkSubKey.SetValue(sReg_CIPolicyDenyAudit, R_CIPolicyDenyAudit);
                        rkSubKey.SetValue(sReg_CIPolicyPrimaryLevel, R_CIPolicyPrimaryLevel);
                        rkSubKey.SetValue(sReg_CIPolicyFallbackLevel, R_CIPolicyFallbackLevel);
                        if (R_UseAdvancedUI) { rkSubKey.SetValue(sReg_UseAdvancedUI, "1"); }
                        else { rkSubKey.SetValue(sReg_UseAdvancedUI, "0"); }
                        // "NoConfig" reads back as false, because the reader matches only
                        // WITHCONFIG.
                        if (R_SimpleUI_Add_UseCfg) { rkSubKey.SetValue(sReg_SimpleUI_Add, "WithConfig"); }
                        else { rkSubKey.SetValue(sReg_SimpleUI_Add, "NoConfig"); }
                        if (R_SimpleUI_Pub_Global) { rkSubKey.SetValue(sReg_SimpleUI_Pub, "Global"); }
                        else
                        {
                            if (R_SimpleUI_Pub_UserCfg) { rkSubKey.SetValue(sReg_SimpleUI_Pub, "User/WithConfig"); }
                            else { rkSubKey.SetValue(sReg_SimpleUI_Pub, "User/NoConfig"); }
                        }
                        if (R_SimpleUI_Mount) { rkSubKey.SetValue(sReg_SimpleUI_Mount, "True"); }
                        else { rkSubKey.SetValue(sReg_SimpleUI_Mount, "False"); }
                        if (R_SimpleUI_PerformAVScan) { rkSubKey.SetValue(sReg_SimpleUI_ScanAV, "True"); }
                        else { rkSubKey.SetValue(sReg_SimpleUI_ScanAV, "False"); }
                        if (R_SimpleUI_PerformCIScan) { rkSubKey.SetValue(sReg_SimpleUI_ScanCI, "True"); }
                        else { rkSubKey.SetValue(sReg_SimpleUI_ScanCI, "False"); }
                        if (R_SImpleUI_PerformAnalyze) { rkSubKey.SetValue(sReg_SimpleUI_Analyze, "True"); }
                        else { rkSubKey.SetValue(sReg_SimpleUI_Analyze, "False"); }
                        // Role features are written as DWord integers. The reader turns them back
                        // into text, strips '#' and parses, so the round trip keeps each value.
                        rkSubKey.SetValue(sReg_RoleClientCfg, R_RoleTabFeatures.GetClientCfg(), RegistryValueKind.DWord);
                        rkSubKey.SetValue(sReg_RoleClientPkg, R_RoleTabFeatures.GetClientPkg(), RegistryValueKind.DWord);
                        rkSubKey.SetValue(sReg_RolePub, R_RoleTabFeatures.GetPub(), RegistryValueKind.DWord);
                        rkSubKey.SetValue(sReg_RoleConGroup, R_RoleTabFeatures.GetConGroup(), RegistryValueKind.DWord);
                        rkSubKey.SetValue(sReg_RoleDebugPkg, R_RoleTabFeatures.GetDebugPkg(), RegistryValueKind.DWord);
                        rkSubKey.SetValue(sReg_RolePowerShell, R_RoleTabFeatures.GetPowerShell(), RegistryValueKind.DWord);
                        rkSubKey.SetValue(sReg_RoleEvents, R_RoleTabFeatures.GetEvents(), RegistryValueKind.DWord);
                        rkSubKey.SetValue(sReg_RoleDebugEvents, R_RoleTabFeatures.GetDebugEvents(), RegistryValueKind.DWord);
                        rkSubKey.SetValue(sReg_RoleToolConfig, R_RoleTabFeatures.GetToolConfig(), RegistryValueKind.DWord);
                    }
                    catch { }
                    // The key is closed whether or not every write succeeded.
                    rkSubKey.Close();
                }
            }
            else
            {
                MessageBox.Show("Unable to save changes.  You must elevate program using RunAsAdministrator to perform this action.", @"Authorization Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }


        /// <summary>
        /// Get EventViewerDebugLog Display Obects
        /// </summary>
        public ObservableCollection<EventDebugLogName> EventDebugLogName_Collection { get { return _EventDebugLogName_Collection; } }

        /// <summary>
        /// Get the Event Debug Detail Display Object
        /// </summary>
        public ObservableCollection<MyEventRecord> EvDebugDetail_Collection { get { return _EvDebugDetail_Collection; } }



        /// <summary>
        /// Both grids are rebound to whatever collections the properties return at call time. That
        /// matters for the detail grid, because EvtDbg_Read replaces its backing collection object
        /// rather than editing it. The button states are reapplied last.
        /// </summary>
        private void InitTabEventDebugLog()
        {
            DG_EvDbg_List.ItemsSource = EventDebugLogName_Collection;
            DG_EvDbg_List.Items.Refresh();
            DG_EvEbg_Detail.ItemsSource = EvDebugDetail_Collection;
            DG_EvEbg_Detail.Items.Refresh();
            EVDbg_ButtonEnablement();
        }

        /// <summary>
        /// Empties the log name list. With refresh set, the grids are redrawn and the buttons reset
        /// through UpdateTabEventDebugLogName; otherwise only the buttons are reset.
        /// </summary>
        private void ClearTabEventDebugLogName(bool refresh)
        {
            _EventDebugLogName_Collection.Clear();
            if (refresh)
            {
                UpdateTabEventDebugLogName();
            }
            else
            {
                EVDbg_ButtonEnablement();
            }
        }

        /// <summary>
        /// The log name grid is refreshed in place, while the detail grid is rebound in case its
        /// collection object was replaced.
        /// </summary>
        private void UpdateTabEventDebugLogName()
        {
            DG_EvDbg_List.Items.Refresh();
            DG_EvEbg_Detail.ItemsSource = EvDebugDetail_Collection;
            DG_EvEbg_Detail.Items.Refresh();
            EVDbg_ButtonEnablement();
        }

        /* Turn on/OFf Debug Buttons based on RoleFeatures */
        private void EVDbg_ButtonEnablement()
        {
            // All six bulk enable and disable buttons switch together: every one is disabled when
            // the role is view-only, and every one is enabled otherwise.
            if (!R_RoleTabFeatures.ViewOnlyDebugEvents)
            {
                EVD_EnDeb.IsEnabled = true;
                EVD_EnAnal.IsEnabled = true;
                EVD_EnAll.IsEnabled = true;
                EVD_DisDeb.IsEnabled = true;
                EVD_DisAnal.IsEnabled = true;
                EVD_DisAll.IsEnabled = true;
            }
            else
            {
                EVD_EnDeb.IsEnabled = false;
                EVD_EnAnal.IsEnabled = false;
                EVD_EnAll.IsEnabled = false;
                EVD_DisDeb.IsEnabled = false;
                EVD_DisAnal.IsEnabled = false;
                EVD_DisAll.IsEnabled = false;
            }
        }

        private void EVDbg_Refresh_Button_Click(object sender, RoutedEventArgs e)
        {
            // The refresh button is disabled before the background load starts; no code in this
            // file turns it back on.
            EVDbgLog_Refresh_Button.IsEnabled = false;
            GetDebugEventLogNamessInBackground();
        }

        private void listBoxEvtDbg_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DataGrid dataGrid = sender as DataGrid;
                // The clicked TextBlock's DataContext identifies the log row. A click outside any
                // text gives a null TextBlock, and the resulting exception is caught, so the menu
                // items keep their previous visibility.
                TextBlock texBlk = e.OriginalSource as TextBlock;
                EventDebugLogName edln = (EventDebugLogName)texBlk.DataContext;
                if (edln != null)
                {
                    ContextMenuService.SetPlacement(dataGrid, PlacementMode.MousePoint);
                    // Exactly one of Enable or Disable is shown, chosen by the log's current
                    // state. The read and bulk entries are always shown.
                    if (edln.Enabled)
                    {
                        EvtDbg_Enable.Visibility = Visibility.Collapsed;
                        EvtDbg_Disable.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        EvtDbg_Enable.Visibility = Visibility.Visible;
                        EvtDbg_Disable.Visibility = Visibility.Collapsed;
                    }
                    EvtDbg_Read.Visibility = Visibility.Visible;
                    EvtDbg_EnableAll.Visibility = Visibility.Visible;
                    EvtDbg_DisableAll.Visibility = Visibility.Visible;
                    EvtDbg_ReadAll.Visibility = Visibility.Visible;
                }
            }
            catch { }
        }

        private void EvtDbg_Enable_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // SelectedIndex is -1 with no selection, which skips the action. The index is used
                // directly into List_EventDebugLogName, so that list must share the grid's row
                // order.
                int entry = DG_EvDbg_List.SelectedIndex;
                if (entry >= 0 && entry < DG_EvDbg_List.Items.Count)
                {
                    List_EventDebugLogName.SetEventDebugLogEnablement(entry, true);
                    // TheCommand and TheResult are indexed in step, and each pair is added to the
                    // PowerShell results grid, which is refreshed afterwards.
                    for (int i = 0; i < List_EventDebugLogName.TheCommand.Count; i++)
                    {
                        AddPsResultInfo(List_EventDebugLogName.TheCommand[i], List_EventDebugLogName.TheResult[i]);
                    }
                    DG_PSErrors.Items.Refresh();
                    // The log names are reloaded so the Enabled flags shown match the new state.
                    EVDbgLog_Refresh_Button.IsEnabled = false;
                    GetDebugEventLogNamessInBackground();
                }
            }
            catch { }
        }



        private void EvtDbg_Disable_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            try
            {
                int entry = DG_EvDbg_List.SelectedIndex;
                if (entry >= 0 && entry < DG_EvDbg_List.Items.Count)
                {
                    // Same flow as enabling, with false passed: change the log's state, copy the
                    // command output, then reload the names.
                    List_EventDebugLogName.SetEventDebugLogEnablement(entry, false);
                    for (int i = 0; i < List_EventDebugLogName.TheCommand.Count; i++)
                    {
                        AddPsResultInfo(List_EventDebugLogName.TheCommand[i], List_EventDebugLogName.TheResult[i]);
                    }
                    DG_PSErrors.Items.Refresh();
                    EVDbgLog_Refresh_Button.IsEnabled = false;
                    GetDebugEventLogNamessInBackground();
                }
            }
            catch { }
        }

        private void EvtDbg_Read_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            try
            {
                int entry = DG_EvDbg_List.SelectedIndex;
                if (entry >= 0 && entry < DG_EvDbg_List.Items.Count)
                {
                    // The label and the query both use the log name from pList at the selected
                    // index.
                    EventDebugLogDefaul_label.Content = "Log Details for: " + List_EventDebugLogName.pList[entry].Name;
                    DG_EvEbg_Detail.Visibility = Visibility.Visible;
                    // This XPath matches every event that has a System element, which takes in all
                    // events in the log.
                    String query = "*[System/*]";
                    try
                    {
                        var eventLogQuery =
                            new EventLogQuery(List_EventDebugLogName.pList[entry].Name, PathType.LogName, query);
                        // Events are gathered into a temporary collection and swapped in only
                        // after a full read. If the read fails, the previous detail list stays and
                        // the label shows the error message instead.
                        _TEvDebugDetailCollection = new ObservableCollection<MyEventRecord>();
                        var eventLogReader = new EventLogReader(eventLogQuery);
                        var eventRecord = eventLogReader.ReadEvent();
                        while (eventRecord != null)
                        {
                            // Inserting at index 0 reverses the reader's forward order, so the
                            // most recently read event appears first.
                            _TEvDebugDetailCollection.Insert(0, new MyEventRecord(eventRecord));
                            eventRecord = eventLogReader.ReadEvent();
                        }
                        eventLogReader.Dispose();
                        // An empty log gets a single blank record, so the grid shows one row
                        // instead of none.
                        if (_TEvDebugDetailCollection.Count == 0) { _TEvDebugDetailCollection.Insert(0, new MyEventRecord()); }
                        _EvDebugDetail_Collection = _TEvDebugDetailCollection;
                        // Rebinding is needed here because the detail field now refers to a new
                        // collection object.
                        InitTabEventDebugLog();
                    }
                    catch (Exception ex)
                    {
                        EventDebugLogDefaul_label.Content = ex.Message;
                    }
                }
            }
            catch { }
        }


        private void EvtDbg_EnableDebug_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            // Selects logs whose names contain "Debug"; the match is case-sensitive.
            EvtDbg_EnableFiltered("Debug");
        }
        private void EvtDbg_EnableAnalytic_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            EvtDbg_EnableFiltered("Analytic");
        }
        private void EvtDbg_EnableAll_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            // A null filter selects every log in the list.
            EvtDbg_EnableFiltered(null);
        }

        private void EvtDbg_EnableFiltered(string filter)
        {
            try
            {
                // The loop runs over the grid's item count but indexes
                // _EventDebugLogName_Collection, so the two must hold the same rows in the same
                // order.
                for (int i = 0; i < DG_EvDbg_List.Items.Count; i++)
                {
                    if (filter == null || _EventDebugLogName_Collection[i].Name.Contains(filter))
                    {
                        // Logs that are already enabled are skipped, so no command is issued for
                        // them. An exception stops the loop and also skips the reload below.
                        if (!_EventDebugLogName_Collection[i].Enabled)
                        {
                            List_EventDebugLogName.SetEventDebugLogEnablement(i, true);
                            for (int j = 0; j < List_EventDebugLogName.TheCommand.Count; j++)
                            {
                                AddPsResultInfo(List_EventDebugLogName.TheCommand[j], List_EventDebugLogName.TheResult[j]);
                            }
                            DG_PSErrors.Items.Refresh();
                        }
                    }
                }
                // The list is reloaded once after the loop, even when no log changed.
                EVDbgLog_Refresh_Button.IsEnabled = false;
                GetDebugEventLogNamessInBackground();
            }
            catch { }
        }


        private void EvtDbg_DisableDebug_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            EvDbg_DisableFiltered("Debug");
        }
        private void EvtDbg_DisableAnalytic_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            EvDbg_DisableFiltered("Analytic");
        }
        private void EvtDbg_DisableAll_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            EvDbg_DisableFiltered(null);
        }


        /// <summary>
        /// This mirrors EvtDbg_EnableFiltered: only logs that are currently enabled and match the
        /// filter are disabled, and each change's commands are copied into the PowerShell results.
        /// </summary>
        private void EvDbg_DisableFiltered(string filter)
        {
            try
            {
                for (int i = 0; i < DG_EvDbg_List.Items.Count; i++)
                {
                    if (filter == null || _EventDebugLogName_Collection[i].Name.Contains(filter))
                    {
                        if (_EventDebugLogName_Collection[i].Enabled)
                        {
                            List_EventDebugLogName.SetEventDebugLogEnablement(i, false);
                            for (int j = 0; j < List_EventDebugLogName.TheCommand.Count; j++)
                            {
                                AddPsResultInfo(List_EventDebugLogName.TheCommand[j], List_EventDebugLogName.TheResult[j]);
                            }
                            DG_PSErrors.Items.Refresh();
                        }
                    }
                }
                // As with enabling, the refresh button is disabled and one reload follows the
                // loop.
                EVDbgLog_Refresh_Button.IsEnabled = false;
                GetDebugEventLogNamessInBackground();
            }
            catch { }

        }

        private void EvtDbg_ReadDebug_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The single-log detail grid is hidden while every Debug-type log is read by the
                // background reader.
                EventDebugLogDefaul_label.Content = "Log Details for All Debug Logs";
                DG_EvEbg_Detail.Visibility = Visibility.Hidden;
                GetDebugEventLogReadAllInBackground("Debug");
            }
            catch { }
        }
        private void EvtDbg_ReadAnalytic_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same as the Debug read, but for logs of the Analytic type.
                EventDebugLogDefaul_label.Content = "Log Details for All Analytic Logs";
                DG_EvEbg_Detail.Visibility = Visibility.Hidden;
                GetDebugEventLogReadAllInBackground("Analytic");
            }
            catch { }
        }
    }
}
