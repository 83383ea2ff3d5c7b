/*
 * Fills the package statistics popup with analysis results and switches which of its panels is
 * shown. Script rows and counts come from the machine and user script sections of the package
 * manifest. Each fix option in the automated-fix section is enabled or greyed out from its own
 * flag in HavePossibleFixes. Click handlers show one content panel and its matching indicator
 * after collapsing all of them. Other methods report package-name and browser plug-in problems to
 * an issue tracker, fill add-in counts, save a .docx report, open registry and file viewers, and
 * examine .NET files on demand, keeping the result in analyzed_DotNetFilesCached.
 */
using AppV_Manage.AppVManifest;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace AppV_Manage
{
    public partial class PkgStatsPopup
    {
        /// <summary>
        /// Builds one grid row for each script slot present in the manifest, and one count box per
        /// slot. Each slot is checked once, so every counter ends at 0 or 1. For example, a
        /// manifest with only a machine add script and a user publish script shows two rows and 1
        /// in those two boxes, with 0 elsewhere. Only MachineScripts, UserScripts and their slots
        /// are null-checked, so p.PkgAppxManifest.manifest itself must be non-null.
        /// </summary>
        private void DisplayNewScripts(PkgItem p)
        {
            int AddCount = 0;
            int RemoveCount = 0;
            int PublishGlobalCount = 0;
            int UnPublishGlobalCount = 0;
            int PublishUserCount = 0;
            int UnPublishUserCount = 0;
            int StartVeCount = 0;
            int TermVeCount = 0;
            int StartAppCount = 0;
            int TermAppCount = 0;
            // Clearing first means a repeat call rebuilds the list rather than appending duplicate
            // rows to the shared collection.
            _Anal_DisplayScriptRow.Clear();

            // A missing machine section leaves its four counters at zero and adds no rows; the
            // user section is still checked on its own below.
            if (p.PkgAppxManifest.manifest.MachineScripts != null)
            {
                if (p.PkgAppxManifest.manifest.MachineScripts.add != null)
                {
                    // The label string is what the grid shows for the row. The order of these Add
                    // calls sets row order: machine scripts come first, then user scripts.
                    _Anal_DisplayScriptRow.Add(new Anal_DisplayScriptRow("Add", p.PkgAppxManifest.manifest.MachineScripts.add.scriptdetails));
                    AddCount++;
                }
                if (p.PkgAppxManifest.manifest.MachineScripts.remove != null)
                {
                    _Anal_DisplayScriptRow.Add(new Anal_DisplayScriptRow("Remove", p.PkgAppxManifest.manifest.MachineScripts.remove.scriptdetails));
                    RemoveCount++;
                }
                if (p.PkgAppxManifest.manifest.MachineScripts.publish != null)
                {
                    _Anal_DisplayScriptRow.Add(new Anal_DisplayScriptRow("Publish (Global)", p.PkgAppxManifest.manifest.MachineScripts.publish.scriptdetails));
                    PublishGlobalCount++;
                }
                if (p.PkgAppxManifest.manifest.MachineScripts.unpublish != null)
                {
                    _Anal_DisplayScriptRow.Add(new Anal_DisplayScriptRow("Unpublish (Global)", p.PkgAppxManifest.manifest.MachineScripts.unpublish.scriptdetails));
                    UnPublishGlobalCount++;
                }
            }

            // User scripts cover publish and unpublish plus the virtual-environment and process
            // start and exit events, six slots in all.
            if (p.PkgAppxManifest.manifest.UserScripts != null)
            {
                if (p.PkgAppxManifest.manifest.UserScripts.publish != null)
                {
                    _Anal_DisplayScriptRow.Add(new Anal_DisplayScriptRow("Publish (User)", p.PkgAppxManifest.manifest.UserScripts.publish.scriptdetails));
                    PublishUserCount++;
                }
                if (p.PkgAppxManifest.manifest.UserScripts.unpublish != null)
                {
                    _Anal_DisplayScriptRow.Add(new Anal_DisplayScriptRow("Unpublish (User)", p.PkgAppxManifest.manifest.UserScripts.unpublish.scriptdetails));
                    UnPublishUserCount++;
                }
                if (p.PkgAppxManifest.manifest.UserScripts.startvirtualenvironment != null)
                {
                    _Anal_DisplayScriptRow.Add(new Anal_DisplayScriptRow("StartVirtualEnvironment", p.PkgAppxManifest.manifest.UserScripts.startvirtualenvironment.scriptdetails));
                    StartVeCount++;
                }
                if (p.PkgAppxManifest.manifest.UserScripts.terminatevirtualenvironment != null)
                {
                    _Anal_DisplayScriptRow.Add(new Anal_DisplayScriptRow("TerminateVirtualEnvironment", p.PkgAppxManifest.manifest.UserScripts.terminatevirtualenvironment.scriptdetails));
                    TermVeCount++;
                }
                if (p.PkgAppxManifest.manifest.UserScripts.startprocess != null)
                {
                    _Anal_DisplayScriptRow.Add(new Anal_DisplayScriptRow("StartProcess", p.PkgAppxManifest.manifest.UserScripts.startprocess.scriptdetails));
                    StartAppCount++;
                }
                if (p.PkgAppxManifest.manifest.UserScripts.exitprocess != null)
                {
                    _Anal_DisplayScriptRow.Add(new Anal_DisplayScriptRow("ExitProcess", p.PkgAppxManifest.manifest.UserScripts.exitprocess.scriptdetails));
                    TermAppCount++;
                }
            }

            // "N0" formats with group separators and no decimals, so these show "0" or "1".
            DISP_SCR_Add.Text = AddCount.ToString("N0");
            DISP_SCR_REMOVE.Text = RemoveCount.ToString("N0");
            DISP_SCR_PUB_GLOBAL.Text = PublishGlobalCount.ToString("N0");
            DISP_SCR_UNPUB_GLOBAL.Text = UnPublishGlobalCount.ToString("N0");
            DISP_SCR_PUB_USER.Text = PublishUserCount.ToString("N0");
            DISP_SCR_UNPUB_USER.Text = UnPublishUserCount.ToString("N0");
            DISP_SCR_START_VE.Text = StartVeCount.ToString("N0");
            DISP_SCR_TERM_VE.Text = TermVeCount.ToString("N0");
            DISP_SCR_START_APP.Text = StartAppCount.ToString("N0");
            DISP_SCR_TERM_APP.Text = TermAppCount.ToString("N0");


            // Items.Refresh makes the grid re-read its source so that it shows the rows rebuilt
            // above.
            AVD_Scripts.ItemsSource = Anal_DisplayScriptRow;
            AVD_Scripts.Items.Refresh();
        }

        /// <summary>
        /// Enables the fix button only when HavePossibleFixes reports at least one candidate.
        /// Otherwise the button's enabled state is left as it was and a tooltip explains why
        /// nothing applies. Each of the eight section helpers then reads only its own flag and
        /// touches only its own controls, so their order does not matter. HavePossibleFixes must be
        /// populated before this runs. p is passed on, but the helpers shown do not read it.
        /// </summary>
        private void DisplayBigFix(PkgItem p)
        {
            if (HavePossibleFixes.AreThereAny())
            {
                B_BigFix.IsEnabled = true;
            }
            else
            {
                B_BigFix.ToolTip = "Great news! No situations that can use the automated fix script were identified in this package.";
            }

            DisplayShortcutFixes(p);

            DisplayApplicationCapabilitiesFixes(p);

            DisplayAppPathFixes(p);

            DisplayPathFixes(p);

            DisplayPolicyFixes(p);

            DisplayInstallerCacheFixes(p);

            DisplayServiceAccountsFixes(p);

            DisplayDotNetFixes(p);

            // Each time this view is filled, the HKCU option starts unchecked, whatever was chosen
            // before.
            Rad_Fix4HKCU.IsChecked = false;
        }

        /// <summary>
        /// All eight Display*Fixes helpers follow one pattern. When the flag is set, the expander
        /// opens, the radio button is enabled and preselected, and the gray overlay is removed.
        /// Otherwise the radio button is disabled and unchecked, and the area is covered by
        /// brush_grayoverlay. The false branch never collapses the expander, so it keeps whatever
        /// expanded state it already had.
        /// </summary>
        private void DisplayShortcutFixes(PkgItem p)
        {
            if (HavePossibleFixes.HavePossibleShortcutFix)
            {
                Expander_Fix_Shortcut.IsExpanded = true;
                Rad_FixShortcut.IsEnabled = true;
                Rad_FixShortcut.IsChecked = true;

                // A null Background lets the parent show through, which is how the overlay is
                // removed.
                Area_Fix_Shortcut.Background = null;
            }
            else
            {
                Rad_FixShortcut.IsEnabled = false;
                Rad_FixShortcut.IsChecked = false;

                Area_Fix_Shortcut.Background = brush_grayoverlay;
            }
        }

        /// <summary>
        /// Same pattern, driven by HavePossibleApplicationCapabilitiesFix.
        /// </summary>
        private void DisplayApplicationCapabilitiesFixes(PkgItem p)
        {
            if (HavePossibleFixes.HavePossibleApplicationCapabilitiesFix)
            {
                Expander_Fix_ApplicationCapabilities.IsExpanded = true;
                Rad_FixApplicationCapabilities.IsEnabled = true;
                Rad_FixApplicationCapabilities.IsChecked = true;

                Area_Fix_ApplicationCapabilities.Background = null;
            }
            else
            {
                Rad_FixApplicationCapabilities.IsEnabled = false;
                Rad_FixApplicationCapabilities.IsChecked = false;

                Area_Fix_ApplicationCapabilities.Background = brush_grayoverlay;
            }
        }

        /// <summary>
        /// Same pattern, driven by HavePossibleAppPathFix.
        /// </summary>
        private void DisplayAppPathFixes(PkgItem p)
        {
            if (HavePossibleFixes.HavePossibleAppPathFix)
            {
                Expander_Fix_AppPath.IsExpanded = true;
                Rad_FixAppPath.IsEnabled = true;
                Rad_FixAppPath.IsChecked = true;

                Area_Fix_AppPath.Background = null;
            }
            else
            {
                Rad_FixAppPath.IsEnabled = false;
                Rad_FixAppPath.IsChecked = false;

                Area_Fix_AppPath.Background = brush_grayoverlay;
            }
        }

        /// <summary>
        /// Same pattern; the Path controls here are driven by the HavePossibleEnvFix flag.
        /// </summary>
        private void DisplayPathFixes(PkgItem p)
        {
            if (HavePossibleFixes.HavePossibleEnvFix)
            {
                Expander_Fix_Path.IsExpanded = true;
                Rad_FixPath.IsEnabled = true;
                Rad_FixPath.IsChecked = true;

                Area_Fix_Path.Background = null;
            }
            else
            {
                Rad_FixPath.IsEnabled = false;
                Rad_FixPath.IsChecked = false;

                Area_Fix_Path.Background = brush_grayoverlay;
            }
        }

        /// <summary>
        /// Same pattern, driven by HavePossiblePoliciesFix.
        /// </summary>
        private void DisplayPolicyFixes(PkgItem p)
        {
            if (HavePossibleFixes.HavePossiblePoliciesFix)
            {
                Expander_Fix_Policies.IsExpanded = true;
                Rad_FixPolicies.IsEnabled = true;
                Rad_FixPolicies.IsChecked = true;

                Area_Fix_Policies.Background = null;
            }
            else
            {
                Rad_FixPolicies.IsEnabled = false;
                Rad_FixPolicies.IsChecked = false;

                Area_Fix_Policies.Background = brush_grayoverlay;
            }
        }

        /// <summary>
        /// Same pattern, plus the SomeInstallerCacheFilesReferenced note, which depends on
        /// analyzed_installercachefiles.anyReferenced. There are four cases. With a fix and
        /// referenced files, the note is left as it is. With a fix and no referenced files, it is
        /// hidden. With no fix but referenced files, its text is replaced. With neither, it is
        /// hidden.
        /// </summary>
        private void DisplayInstallerCacheFixes(PkgItem p)
        {
            if (HavePossibleFixes.HavePossibleInstallerCacheFix)
            {
                Expander_Fix_InstallerCache.IsExpanded = true;
                Rad_FixInstallerCache.IsEnabled = true;
                Rad_FixInstallerCache.IsChecked = true;

                Area_Fix_InstallerCache.Background = null;

                // The note is hidden only when nothing is referenced; otherwise it keeps its
                // existing text and visibility.
                if (!analyzed_installercachefiles.anyReferenced)
                    SomeInstallerCacheFilesReferenced.Visibility = Visibility.Collapsed;
            }
            else
            {
                Rad_FixInstallerCache.IsEnabled = false;
                Rad_FixInstallerCache.IsChecked = false;

                Area_Fix_InstallerCache.Background = brush_grayoverlay;

                // Here no fix applies but cache files exist. The replacement text says that every
                // file found had a Reference, which is why nothing can be fixed.
                if (analyzed_installercachefiles.anyReferenced)
                    SomeInstallerCacheFilesReferenced.Text = "Note: There are files in the installer cache, but no files were located that did not have a Reference.";
                else
                    SomeInstallerCacheFilesReferenced.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Same pattern, driven by HavePossibleServiceAccountsFix.
        /// </summary>
        private void DisplayServiceAccountsFixes(PkgItem p)
        {
            if (HavePossibleFixes.HavePossibleServiceAccountsFix)
            {
                Expander_Fix_ServiceAccounts.IsExpanded = true;
                Rad_FixServiceAccounts.IsEnabled = true;
                Rad_FixServiceAccounts.IsChecked = true;

                Area_Fix_ServiceAccounts.Background = null;
            }
            else
            {
                Rad_FixServiceAccounts.IsEnabled = false;
                Rad_FixServiceAccounts.IsChecked = false;

                Area_Fix_ServiceAccounts.Background = brush_grayoverlay;
            }
        }

        /// <summary>
        /// Same pattern, driven by HavePossibleDotNetFix.
        /// </summary>
        private void DisplayDotNetFixes(PkgItem p)
        {
            if (HavePossibleFixes.HavePossibleDotNetFix)
            {
                Expander_Fix_DotNet.IsExpanded = true;
                Rad_FixDotNet.IsEnabled = true;
                Rad_FixDotNet.IsChecked = true;

                Area_Fix_DotNet.Background = null;
            }
            else
            {
                Rad_FixDotNet.IsEnabled = false;
                Rad_FixDotNet.IsChecked = false;
                Area_Fix_DotNet.Background = brush_grayoverlay;
            }
        }

        /// <summary>
        /// Collapses every content panel so that a handler can then make exactly one visible.
        /// Collapsed, unlike Hidden, also removes the panel from layout. A new panel must be added
        /// here, in hideAllPathIndicators and in a handler of its own.
        /// </summary>
        private void hideAllPanels()
        {
            AVD_Summary.Visibility = Visibility.Collapsed;
            AVDisp_Apps.Visibility = Visibility.Collapsed;
            AVDisp_Shortcuts.Visibility = Visibility.Collapsed;
            AVDisp_Ftas.Visibility = Visibility.Collapsed;
            AVDisp_Urls.Visibility = Visibility.Collapsed;
            AVDisp_Bpls.Visibility = Visibility.Collapsed;
            AVDisp_Axs.Visibility = Visibility.Collapsed;
            AVDisp_ShellExts.Visibility = Visibility.Collapsed;
            AVDisp_Com.Visibility = Visibility.Collapsed;
            AVDisp_AppCaps.Visibility = Visibility.Collapsed;
            AVDisp_AppPaths.Visibility = Visibility.Collapsed;
            AVDisp_SoftClients.Visibility = Visibility.Collapsed;
            AVDisp_SxSs.Visibility = Visibility.Collapsed;
            AVDisp_Services.Visibility = Visibility.Collapsed;
            AVDisp_Fonts.Visibility = Visibility.Collapsed;
            AVDisp_EnvVars.Visibility = Visibility.Collapsed;
            AVDisp_Objs.Visibility = Visibility.Collapsed;
            AVDisp_Scripts.Visibility = Visibility.Collapsed;
            AVDisp_BigFix.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Collapses every AM_ indicator. Each indicator pairs with one panel in hideAllPanels, and
        /// both lists must stay in step.
        /// </summary>
        private void hideAllPathIndicators()
        {
            AM_AC.Visibility = Visibility.Collapsed;
            AM_AP.Visibility = Visibility.Collapsed;
            AM_Apps.Visibility = Visibility.Collapsed;
            AM_AX.Visibility = Visibility.Collapsed;
            AM_BPL.Visibility = Visibility.Collapsed;
            AM_BIGFIX.Visibility = Visibility.Collapsed;
            AM_COM.Visibility = Visibility.Collapsed;
            AM_ENV.Visibility = Visibility.Collapsed;
            AM_FONT.Visibility = Visibility.Collapsed;
            AM_FTA.Visibility = Visibility.Collapsed;
            AM_OBJ.Visibility = Visibility.Collapsed;
            AM_SCRIPT.Visibility = Visibility.Collapsed;
            AM_SHEX.Visibility = Visibility.Collapsed;
            AM_Shortcuts.Visibility = Visibility.Collapsed;
            AM_Summary.Visibility = Visibility.Collapsed;
            AM_SVC.Visibility = Visibility.Collapsed;
            AM_SWC.Visibility = Visibility.Collapsed;
            AM_SXS.Visibility = Visibility.Collapsed;
            AM_URL.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Every LV_*_MouseLeftButtonUp handler hides everything first and then shows one panel and
        /// its indicator. Reversing that order would collapse the element just shown. sender and e
        /// are not used.
        /// </summary>
        private void LV_Summary_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            hideAllPanels();
            hideAllPathIndicators();
            AVD_Summary.Visibility = Visibility.Visible;
            AM_Summary.Visibility = Visibility.Visible;
        }

        private void LV_Apps_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            hideAllPanels();
            hideAllPathIndicators();
            AVDisp_Apps.Visibility = Visibility.Visible;
            AM_Apps.Visibility = Visibility.Visible;
        }

        private void LV_Shortcuts_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            hideAllPanels();
            hideAllPathIndicators();
            AVDisp_Shortcuts.Visibility = Visibility.Visible;
            AM_Shortcuts.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The file-type panel AVDisp_Ftas pairs with the AM_FTA indicator.
        /// </summary>
        private void LV_FTAs_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            hideAllPanels();
            hideAllPathIndicators();
            AVDisp_Ftas.Visibility = Visibility.Visible;
            AM_FTA.Visibility = Visibility.Visible;
        }

        private void LV_URLs_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            hideAllPanels();
            hideAllPathIndicators();
            AVDisp_Urls.Visibility = Visibility.Visible;
            AM_URL.Visibility = Visibility.Visible;
        }

        private void LV_BPLs_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            hideAllPanels();
            hideAllPathIndicators();
            AVDisp_Bpls.Visibility = Visibility.Visible;
            AM_BPL.Visibility = Visibility.Visible;
        }

        private void LV_Axs_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            hideAllPanels();
            hideAllPathIndicators();
            AVDisp_Axs.Visibility = Visibility.Visible;
            AM_AX.Visibility = Visibility.Visible;
        }

        private void LV_ShellExs_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            hideAllPanels();
            hideAllPathIndicators();
            AVDisp_ShellExts.Visibility = Visibility.Visible;
            AM_SHEX.Visibility = Visibility.Visible;
        }

        private void LV_Coms_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            hideAllPanels();
            hideAllPathIndicators();
            AVDisp_Com.Visibility = Visibility.Visible;
            AM_COM.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The AVDisp_AppCaps panel pairs with AM_AC, and AppPaths with AM_AP below; the pairings
        /// are not alphabetical.
        /// </summary>
        private void LV_AppCapabilities_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            hideAllPanels();
            hideAllPathIndicators();
            AVDisp_AppCaps.Visibility = Visibility.Visible;
            AM_AC.Visibility = Visibility.Visible;
        }

        private void LV_AppPaths_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            hideAllPanels();
            hideAllPathIndicators();
            AVDisp_AppPaths.Visibility = Visibility.Visible;
            AM_AP.Visibility = Visibility.Visible;
        }

        private void LV_SwClients_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            hideAllPanels();
            hideAllPathIndicators();
            AVDisp_SoftClients.Visibility = Visibility.Visible;
            AM_SWC.Visibility = Visibility.Visible;
        }

        private void LV_SxSs_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            hideAllPanels();
            hideAllPathIndicators();
            AVDisp_SxSs.Visibility = Visibility.Visible;
            AM_SXS.Visibility = Visibility.Visible;
        }

        private void LV_Services_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            hideAllPanels();
            hideAllPathIndicators();
            AVDisp_Services.Visibility = Visibility.Visible;
            AM_SVC.Visibility = Visibility.Visible;
        }

        private void LV_Fonts_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            hideAllPanels();
            hideAllPathIndicators();
            AVDisp_Fonts.Visibility = Visibility.Visible;
            AM_FONT.Visibility = Visibility.Visible;
        }

        private void LV_Envs_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            hideAllPanels();
            hideAllPathIndicators();
            AVDisp_EnvVars.Visibility = Visibility.Visible;
            AM_ENV.Visibility = Visibility.Visible;
        }

        private void LV_Objs_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            hideAllPanels();
            hideAllPathIndicators();
            AVDisp_Objs.Visibility = Visibility.Visible;
            AM_OBJ.Visibility = Visibility.Visible;
        }

        private void LV_Scripts_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            hideAllPanels();
            hideAllPathIndicators();
            AVDisp_Scripts.Visibility = Visibility.Visible;
            AM_SCRIPT.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows the automated-fix panel filled by DisplayBigFix.
        /// </summary>
        private void LV_BigFix_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            hideAllPanels();
            hideAllPathIndicators();
            AVDisp_BigFix.Visibility = Visibility.Visible;
            AM_BIGFIX.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Adds issue 1 when the package name contains any listed character. IndexOfAny returns -1
        /// when none is found, so any result of 0 or more means at least one match. For example,
        /// "My App" matches on the space, while "MyApp" raises nothing. The issue is added once
        /// however many characters match. p.Name must be non-null.
        /// </summary>
        public void AnalyzePackageName(PkgItem p, Analyzer.Analyze_IssueTracking IssueTrack)
        {
          // The set covers wildcards, brackets, path and drive separators, shell and redirection
          // characters, and also space, '-' and '='.
          char[] restrictedCharacters = { '%', '*', '&', '(', ')', '[', ']', '{', '}', '<', '>', '$', ':', ';', ',', '/', '\\', '?', '|', ' ', '-', '=' };
          if (p.Name.IndexOfAny(restrictedCharacters) >= 0)
          {
            IssueTrack.AddIssue(1);
          }
        }

        // unidentified browser extensions
        public void Analyze_UnknownBrowserExtensions(PkgItem p, Analyzer.Analyze_IssueTracking IssueTrack)
        {
          // A single flag ensures issue 19 is added at most once, however many plug-ins qualify.
          bool haveUnknownExtension = false;

          // Expects extensions and BrowserPlugins to be non-null, and each item's subcategory too,
          // since Equals is called on it.
          foreach (var o in p.PkgAppxManifest.manifest.extensions.BrowserPlugins)
          {
            // A plug-in counts as unknown only when both tests pass. Its subcategory must be none
            // of the three known strings, compared by ordinal and case-sensitive. It must also
            // have a registration and category that none of the five Is* checks recognizes. A
            // plug-in with a null registration or category is never flagged. For example,
            // subcategory "ExplorerBar" is never flagged, whatever its category.
            if (!o.subcategory.Equals("BrowserContextMenu") &&
                !o.subcategory.Equals("BrowserHelperObject") &&
                !o.subcategory.Equals("ExplorerBar") &&
                o.registration != null && o.registration.category != null &&
                !o.registration.category.IsExplorerBar() &&
                !o.registration.category.IsToolBand() &&
                !o.registration.category.IsBrowserHelperObject() &&
                !o.registration.category.IsBrowserExtension() &&
                !o.registration.category.IsBrowserContextMenu())
            {
              haveUnknownExtension = true;
            }
          }

          if (haveUnknownExtension == true)
            IssueTrack.AddIssue(19);
        }

        /// <summary>
        /// Fills four values for each of seven host names from
        /// analyzed_officeplugins.OfficePlugIns: the plug-in count, the count tooltip, the override
        /// text and the override tooltip. Each host string must match the names that object counts
        /// by.
        /// </summary>
        private void AnalyzeVOfficePlugins()
        {
            AVS_Off_Word_Count.Text = analyzed_officeplugins.OfficePlugIns.CountPlugins("Word").ToString("N0");
            AVS_Off_Excel_Count.Text = analyzed_officeplugins.OfficePlugIns.CountPlugins("Excel").ToString("N0");
            AVS_Off_PowerPoint_Count.Text = analyzed_officeplugins.OfficePlugIns.CountPlugins("PowerPoint").ToString("N0");
            AVS_Off_InfoPath_Count.Text = analyzed_officeplugins.OfficePlugIns.CountPlugins("InfoPath").ToString("N0");
            AVS_Off_Outlook_Count.Text = analyzed_officeplugins.OfficePlugIns.CountPlugins("Outlook").ToString("N0");
            AVS_Off_Visio_Count.Text = analyzed_officeplugins.OfficePlugIns.CountPlugins("Visio").ToString("N0");
            AVS_Off_Project_Count.Text = analyzed_officeplugins.OfficePlugIns.CountPlugins("Project").ToString("N0");

            AVS_Off_Word_Count.ToolTip = analyzed_officeplugins.OfficePlugIns.GetCountTooltip("Word");
            AVS_Off_Excel_Count.ToolTip = analyzed_officeplugins.OfficePlugIns.GetCountTooltip("Excel");
            AVS_Off_PowerPoint_Count.ToolTip = analyzed_officeplugins.OfficePlugIns.GetCountTooltip("PowerPoint");
            AVS_Off_InfoPath_Count.ToolTip = analyzed_officeplugins.OfficePlugIns.GetCountTooltip("InfoPath");
            AVS_Off_Outlook_Count.ToolTip = analyzed_officeplugins.OfficePlugIns.GetCountTooltip("Outlook");
            AVS_Off_Visio_Count.ToolTip = analyzed_officeplugins.OfficePlugIns.GetCountTooltip("Visio");
            AVS_Off_Project_Count.ToolTip = analyzed_officeplugins.OfficePlugIns.GetCountTooltip("Project");

            AVS_Off_Word_ORide.Text = analyzed_officeplugins.OfficePlugIns.GetOverrideStory("Word");
            AVS_Off_Excel_ORide.Text = analyzed_officeplugins.OfficePlugIns.GetOverrideStory("Excel");
            AVS_Off_PowerPoint_ORide.Text = analyzed_officeplugins.OfficePlugIns.GetOverrideStory("PowerPoint");
            AVS_Off_InfoPath_ORide.Text = analyzed_officeplugins.OfficePlugIns.GetOverrideStory("InfoPath");
            AVS_Off_Outlook_ORide.Text = analyzed_officeplugins.OfficePlugIns.GetOverrideStory("Outlook");
            AVS_Off_Visio_ORide.Text = analyzed_officeplugins.OfficePlugIns.GetOverrideStory("Visio");
            AVS_Off_Project_ORide.Text = analyzed_officeplugins.OfficePlugIns.GetOverrideStory("Project");

            // GetOverrideToolTip takes no host, so all seven override boxes get the same tooltip.
            AVS_Off_Word_ORide.ToolTip = analyzed_officeplugins.OfficePlugIns.GetOverrideToolTip();
            AVS_Off_Excel_ORide.ToolTip = analyzed_officeplugins.OfficePlugIns.GetOverrideToolTip();
            AVS_Off_PowerPoint_ORide.ToolTip = analyzed_officeplugins.OfficePlugIns.GetOverrideToolTip();
            AVS_Off_InfoPath_ORide.ToolTip = analyzed_officeplugins.OfficePlugIns.GetOverrideToolTip();
            AVS_Off_Outlook_ORide.ToolTip = analyzed_officeplugins.OfficePlugIns.GetOverrideToolTip();
            AVS_Off_Visio_ORide.ToolTip = analyzed_officeplugins.OfficePlugIns.GetOverrideToolTip();
            AVS_Off_Project_ORide.ToolTip = analyzed_officeplugins.OfficePlugIns.GetOverrideToolTip();
        }

        /// <summary>
        /// Prefills the save dialog from the package's own path and name, then creates the report
        /// on OK. Constructing Analyze_CreateWordDoc is the entire save step; no method is called
        /// on FG afterwards.
        /// </summary>
        private void SaveReport_Button_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            // Configure save file dialog box
            Microsoft.Win32.SaveFileDialog saveFileDialog1 = new Microsoft.Win32.SaveFileDialog();

            // LastIndexOf returns -1 when there is no backslash. The > 0 test also skips a slash
            // at index 0, leaving the dialog's default folder. For example, "C:\Pkgs\App.pkg"
            // gives 7, so the folder is "C:\Pkgs".
            int lastslash = pkgitem.FilePathName.LastIndexOf('\\');
            if (lastslash > 0)
            {
                string directoryfolder = pkgitem.FilePathName.Substring(0, lastslash);
                saveFileDialog1.InitialDirectory = directoryfolder;
            }
            // The suggested name is the package Name plus "_AnalysisReport". The filter allows
            // only .docx, and DefaultExt supplies it when the user omits an extension.
            saveFileDialog1.FileName = pkgitem.Name + "_AnalysisReport";
            saveFileDialog1.DefaultExt = ".docx";
            saveFileDialog1.Filter = "Word documents (.docx)|*.docx";

            // Show save file dialog box
            bool? result = saveFileDialog1.ShowDialog();

            // Process save file dialog box results
            if (result == true)
            {
                // Save document
                try
                {
                    Analyzer.Analyze_CreateWordDoc FG = new Analyzer.Analyze_CreateWordDoc(saveFileDialog1.FileName, pkgitem, this, IssueTrack);
                }
                catch (Exception ex)
                {
                    // Any exception from report creation appears as its message only, and the
                    // popup stays open.
                    MessageBox.Show(ex.Message, "Analyzer Report Generation Error");
                }
            }
        }

        /// <summary>
        /// The viewer receives both registry data fields before opening. ShowDialog blocks until
        /// the viewer is closed.
        /// </summary>
        private void Click_ViewVirtualRegistry(object sender, RoutedEventArgs e)
        {
          Analyzer.ViewVirtualRegistry zzViewer = new Analyzer.ViewVirtualRegistry();
          zzViewer.ProcessRegDat (RegdFile_SeqNative, RegdFile_SeqWow);
          zzViewer.ShowDialog();
        }

        /// <summary>
        /// The file viewer is given the package's file path to read folders from.
        /// </summary>
        private void Click_ViewVirtualFiles(object sender, RoutedEventArgs e)
        {
            Analyzer.ViewVirtualFiles zzViewer = new Analyzer.ViewVirtualFiles();
            zzViewer.ProcessFolders(pkgitem.FilePathName);
            zzViewer.ShowDialog();
        }

        /// <summary>
        /// The wait cursor is set and the button disabled before the synchronous analysis, so a
        /// second click cannot start it again. The button is not re-enabled here. The bool result
        /// is ignored; the outcome is judged from analyzed_DotNetFilesCached instead.
        /// </summary>
        private void Click_ExamineDotNet(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            ButtonExamineDotNet.IsEnabled = false;

            Analyze_ExamineDotNet();

            // Setting OverrideCursor back to null restores each element's own cursor.
            Mouse.OverrideCursor = null;

            // The view button appears only when the analysis holds at least one item. A null
            // result, which means construction failed on the first run, or an empty one shows the
            // CouldNotExamineDotNet message instead.
            if (analyzed_DotNetFilesCached != null && analyzed_DotNetFilesCached.Items.Count > 0)
            {
                ButtonViewDotNet.Visibility = Visibility.Visible;
                CouldNotExamineDotNet.Visibility = Visibility.Collapsed;
            }
            else
            {
                ButtonViewDotNet.Visibility = Visibility.Collapsed;
                CouldNotExamineDotNet.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Builds an AnalyzeDotNetCached from pkgitem and analyzed_applications and stores it in
        /// the field. It then tallies its .NET items and writes the counts into the summary boxes.
        /// It returns true when any .NET exe or dll has MissingNIInPackage set.
        /// </summary>
        private bool Analyze_ExamineDotNet()
        {
            bool InGACFound = false;

            try
            {
                analyzed_DotNetFilesCached = new Analyzer.AnalyzeDotNetCached(pkgitem, analyzed_applications);
            }
            catch (Exception ex)
            {
                // The error is logged at level 1 and swallowed. The field then keeps its earlier
                // value, so on a first run it stays null and every box shows 0.
                MainWindow.DumpToTextLog(1, "Error in NonGACDotNet Analysis: " + ex.Message);
            }

            int NonGAC_Exe_count = 0;
            int NonGAC_Dll_count = 0;
            int InPkg_Exe_count = 0;
            int InPkg_Dll_count = 0;
            int AnyV10 = 0;
            int AnyV11 = 0;
            int AnyV2 = 0;
            int AnyV35 = 0;
            int AnyV4 = 0;
            int AnyV5 = 0;
            if (analyzed_DotNetFilesCached != null && analyzed_DotNetFilesCached.Items != null)
            {
                foreach (var a in analyzed_DotNetFilesCached.Items)
                {
                    // Items that are not .NET are skipped entirely, including their version flags.
                    if (a.IsDotNet)
                    {
                        // IsExe and IsDll are tested separately, so an item with both flags counts
                        // in both tallies.
                        if (a.IsExe)
                        {
                            NonGAC_Exe_count++;
                            // A file with MissingNIInPackage counts toward the first tally but not
                            // the second, so their difference is the number missing. For example,
                            // five exes with two missing give "5/3".
                            if (a.MissingNIInPackage)
                            {
                                InGACFound = true;
                            }
                            else
                                InPkg_Exe_count++;
                        }
                        if (a.IsDll)
                        {
                            NonGAC_Dll_count++;
                            if (a.MissingNIInPackage)
                            {
                                InGACFound = true;
                            }
                            else
                                InPkg_Dll_count++;
                        }

                        // Each version flag is counted on its own, so a file needing both 2 and 4
                        // adds one to each.
                        if (a.NeedsV10)
                            AnyV10++;
                        if (a.NeedsV11)
                            AnyV11++;
                        if (a.NeedsV2)
                            AnyV2++;
                        if (a.NeedsV35)
                            AnyV35++;
                        if (a.NeedsV4)
                            AnyV4++;
                        if (a.NeedsV5)
                            AnyV5++;
                    }
                }
            }
            // Shown as "total/in-package". A mismatch means some files had MissingNIInPackage and
            // gets brush_Warning plus a longer tooltip. The equal branch sets only the tooltip and
            // leaves the background as it is.
            AVS_NET_EXE.Text = NonGAC_Exe_count.ToString("N0") + "/" + InPkg_Exe_count.ToString("N0");
            if (NonGAC_Exe_count == InPkg_Exe_count)
            {
                AVS_NET_EXE.ToolTip = ("The number of .Net exe files found outside GAC/NativeImage copies.");
            }
            else
            {
                AVS_NET_EXE.ToolTip = ("The number of .Net exe files found outside GAC/NativeImage copies.\nMay cause degraded app performance.");
                AVS_NET_EXE.Background = brush_Warning;
            }
            AVS_NET_DLL.Text = NonGAC_Dll_count.ToString("N0") + "/" + InPkg_Dll_count.ToString("N0");
            if (NonGAC_Dll_count == InPkg_Dll_count)
            {
                AVS_NET_DLL.ToolTip = ("The number of .Net dll files found outside GAC/NativeImage copies.");
            }
            else
            {
                AVS_NET_DLL.ToolTip = ("The number of .Net dll files found outside GAC/NativeImage copies.\nMay cause degraded app performance.");
                AVS_NET_DLL.Background = brush_Warning;
            }
            AVS_NET_NeedsV10.Text = AnyV10.ToString("N0");
            AVS_NET_NeedsV10.ToolTip = ("The number of .Net files with .NET 1.0 dependencies.");
            AVS_NET_NeedsV11.Text = AnyV11.ToString("N0");
            AVS_NET_NeedsV11.ToolTip = ("The number of .Net files with .NET 1.1 dependencies.");
            AVS_NET_NeedsV2.Text = AnyV2.ToString("N0");
            AVS_NET_NeedsV2.ToolTip = ("The number of .Net files with .NET 2 dependencies.");
            // The 3.5 tally goes into the box named NeedsV3.
            AVS_NET_NeedsV3.Text = AnyV35.ToString("N0");
            AVS_NET_NeedsV3.ToolTip = ("The number of .Net files with .NET 3.5 dependencies.");
            AVS_NET_NeedsV4.Text = AnyV4.ToString("N0");
            AVS_NET_NeedsV4.ToolTip = ("The number of .Net files with .NET 4 dependencies.");
            // True means at least one .NET exe or dll had MissingNIInPackage set.
            return InGACFound;
        }

    }
}
