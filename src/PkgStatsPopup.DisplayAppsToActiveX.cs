/*
 * Fills the package statistics window with summary counts and detail grids for one package's
 * executables, shortcuts, file type associations, URL protocols, browser plugins and ActiveX
 * controls. Each Display method reads either the package's AppV manifest extensions, reached
 * through the PkgItem argument, or analyzer results already stored on the window, such as
 * analyzed_applications, analyzed_ftas and analyzed_browserExtensions, so those must be filled
 * before the call. For each item it adds a display row to a backing list on the window and bumps
 * local counters. It then writes the counters into text blocks as "Label: N0" strings, paints a
 * warning or error brush on labels with problems, and binds each list to its grid.
 * DisplayNewShortcuts and DisplayNewFTAs return whether problems were found, and the shortcut pass
 * can also raise the shared HavePossibleFixes flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;

using AppV_Manage.AppVManifest;
using AppV_Manage.Analyzer;

namespace AppV_Manage
{
    /// <summary>
    /// Interaction logic for PkgStatsPopup.xaml
    /// </summary>
    public partial class PkgStatsPopup : Window
    {
        /// <summary>
        /// Tallies exes and dlls from analyzed_applications by bitness. Exes from the exposed
        /// application list and from the non-application list go into the same bitness counters,
        /// while dlls get their own set. Only exes are checked for a requireAdministrator run level
        /// or UIAccess in their manifests.
        /// </summary>
        public void DisplayNewApps(PkgItem p)
        {
            // The four exe bitness counters split every exe between them, because the switch
            // default catches anything that is not x86, x64 or AnyCPU. So nx86s + nx64s + nAnyCpus
            // + nUnks equals the applist count plus the nonapplist count.
            int nx86s = 0;
            int nx64s = 0;
            int nAnyCpus = 0;
            int nUnks = 0;
            // These are the dll counterparts of the exe bitness counters and are filled only from
            // dlllist.
            int ndx86s = 0;
            int ndx64s = 0;
            int ndAnyCpus = 0;
            int ndUnks = 0;
            // nbadraC counts exes whose manifest asks for requireAdministrator, and nbadUIA counts
            // exes whose manifest sets UIAccess to true. One exe can add to both.
            int nbadraC = 0;
            int nbadUIA = 0;

            // This loop and the next differ only in the list they read. A change to how exes are
            // classified has to be made in both.
            foreach (Analyzer.AnalyzedApplication analz in analyzed_applications.applist)
            {
                switch (analz.bitwin.exebittype)
                {
                    case Analyzer.ExeBitType.x86:
                        nx86s++; break;
                    case Analyzer.ExeBitType.x64:
                        nx64s++; break;
                    case Analyzer.ExeBitType.AnyCPU:
                        nAnyCpus++; break;
                    // Any other ExeBitType value lands here, so a newly added enum member is
                    // reported as Unknown until it gets its own case.
                    default:
                        nUnks++; break;
                }
                // ManifestHasElevation holds a run level despite its name. Only
                // RequireAdministrator is counted, and any other run level is ignored.
                if (analz.AnalyzedExeManifest.ManifestHasElevation == Analyzer.ManifestRunLevels.RequireAdministrator)
                {
                    nbadraC++;
                }
                if (analz.AnalyzedExeManifest.ManifestUIAccess == Analyzer.ManifestUIAcccesses.True)
                {
                    nbadUIA++;
                }
            }
            // These are the same tallies for exes that are not exposed through extensions. The
            // results merge into the same counters, so the x86/x64/AnyCPU/Unknown labels describe
            // all exes, not only applications.
            foreach (Analyzer.AnalyzedNonApplication analz in analyzed_applications.nonapplist)
            {
                switch (analz.bitwin.exebittype)
                {
                    case Analyzer.ExeBitType.x86:
                        nx86s++; break;
                    case Analyzer.ExeBitType.x64:
                        nx64s++; break;
                    case Analyzer.ExeBitType.AnyCPU:
                        nAnyCpus++; break;
                    default:
                        nUnks++; break;
                }
                if (analz.AnalyzedExeManifest.ManifestHasElevation == Analyzer.ManifestRunLevels.RequireAdministrator)
                {
                    nbadraC++;
                }
                if (analz.AnalyzedExeManifest.ManifestUIAccess == Analyzer.ManifestUIAcccesses.True)
                {
                    nbadUIA++;
                }
            }
            // Dlls are classified by bitness only. Their manifests are not inspected for run level
            // or UIAccess.
            foreach (Analyzer.AnalyzedDll analz in analyzed_applications.dlllist)
            {
                switch (analz.bitwin.exebittype)
                {
                    case Analyzer.ExeBitType.x86:
                        ndx86s++; break;
                    case Analyzer.ExeBitType.x64:
                        ndx64s++; break;
                    case Analyzer.ExeBitType.AnyCPU:
                        ndAnyCpus++; break;
                    default:
                        ndUnks++; break;
                }
            }
            // N0 formats with group separators and no decimals for the current culture; for
            // example, 1234 shows as "1,234" under en-US.
            DISP_APPS_TotalCount.Text = "Total ApplicationIDs: " + analyzed_applications.applist.Count().ToString("N0");
            DISP_APPS_TotalCount.ToolTip = "The number of exe files that are exposed via App-V extensions.";
            DISP_APPS_NonAppsCount.Text = "Non Application Exes: " + analyzed_applications.nonapplist.Count().ToString("N0");
            DISP_APPS_NonAppsCount.ToolTip = "The number of exe files in the package that are not externally exposed via extensions.";
            DISP_APPS_DllCount.Text = "Dlls: " + analyzed_applications.dlllist.Count().ToString("N0");
            DISP_APPS_DllCount.ToolTip = "The number of dll files in the package.";
            // Example: 3 applications (two x86, one x64) and 2 non-application exes (one x86, one
            // AnyCPU) show x86 3, x64 1, AnyCPU 1 and Unknown 0.
            DISP_APPS_Nx86sCount.Text = "Number x86 exes: " + nx86s.ToString("N0");
            DISP_APPS_Nx86sCount.ToolTip = "Total number of exe files that are 32-bit.";
            DISP_APPS_Nx64sCount.Text = "Number x64 exes: " + nx64s.ToString("N0");
            DISP_APPS_Nx64sCount.ToolTip = "Total number of exe files that are 64-bit.";
            DISP_APPS_NAnyCPUsCount.Text = "Number AnyCPU  exes: " + nAnyCpus.ToString("N0");
            DISP_APPS_NAnyCPUsCount.ToolTip = "Total number of exe files that are \"AnyCPU\".";
            DISP_APPS_NUnksCount.Text = "Number Unknown exes: " + nUnks.ToString("N0");
            DISP_APPS_NUnksCount.ToolTip = "Total number of exe files that are of unknown format.";

            DISP_DLLS_Nx86sCount.Text = "Number x86 dlls: " + ndx86s.ToString("N0");
            DISP_DLLS_Nx86sCount.ToolTip = "Total number of dll files that are 32-bit.";
            DISP_DLLS_Nx64sCount.Text = "Number x64 dlls: " + ndx64s.ToString("N0");
            DISP_DLLS_Nx64sCount.ToolTip = "Total number of dll files that are 64-bit.";
            DISP_DLLS_NAnyCPUsCount.Text = "Number AnyCPU  dlls: " + ndAnyCpus.ToString("N0");
            DISP_DLLS_NAnyCPUsCount.ToolTip = "Total number of dll files that are \"AnyCPU\".";
            DISP_DLLS_NUnksCount.Text = "Number Unknown dlls: " + ndUnks.ToString("N0");
            DISP_DLLS_NUnksCount.ToolTip = "Total number of dll files that are of unknown format.";

            DISP_APPS_NRequireAdminCount.Text = "Number RequireAdmin: " + nbadraC.ToString("N0");
            DISP_APPS_NRequireAdminCount.ToolTip = "Total number of exe files that contain a manifest set with RunAsAdministrator";
            // The label is painted only when at least one exe requires elevation. With a count of
            // zero, the background is left as it was.
            if (nbadraC > 0)
            {
                DISP_APPS_NRequireAdminCount.Background = brush_Warning;
            }
            DISP_APPS_NUIAccess.Text = "Number UIAccess: " + nbadUIA.ToString("N0");
            DISP_APPS_NUIAccess.ToolTip = "Total number of exe files that contain a manifest set with UIAccess=True";
            if (nbadUIA > 0)
            {
                DISP_APPS_NUIAccess.Background = brush_Warning;
            }
            // Rows are built in list order, one per analyzed application, non-application exe and
            // dll, so each grid's order follows the analyzer lists.
            _Anal_DisplayApplicationRow.Clear();
            foreach (Analyzer.AnalyzedApplication analz in analyzed_applications.applist)
            {
                Anal_DisplayApplicationRow dusr = new Anal_DisplayApplicationRow(analz);
                _Anal_DisplayApplicationRow.Add(dusr);
            }

            foreach (Analyzer.AnalyzedNonApplication analz in analyzed_applications.nonapplist)
            {
                Anal_DisplayNonApplicationRow dusr = new Anal_DisplayNonApplicationRow(analz);
                _Anal_DisplayNonApplicationRow.Add(dusr);
            }
            foreach (Analyzer.AnalyzedDll analz in analyzed_applications.dlllist)
            {
                Anal_DisplayDllRow dusr = new Anal_DisplayDllRow(analz);
                _Anal_DisplayDllRow.Add(dusr);
            }
            // Assigning the same collection object to ItemsSource again does not by itself reload
            // a WPF ItemsControl. Items.Refresh rebuilds the view from the collection's current
            // contents, which is why every binding in this class is followed by it.
            AVD_Apps.ItemsSource = this.Anal_DisplayApplicationRow;
            AVD_Apps.Items.Refresh();

            AVD_NonApps.ItemsSource = this.Anal_DisplayNonApplicationRow;
            AVD_NonApps.Items.Refresh();

            AVD_NonAppDlls.ItemsSource = this.Anal_DisplayDllRow;
            AVD_NonAppDlls.Items.Refresh();
        }
        /// <summary>
        /// Lists the package's manifest shortcuts and counts distinct targets, shortcuts pinned to
        /// Start through the aumspo attribute, and shortcuts whose display row flags them as bad.
        /// The reasons for bad shortcuts are named in the tooltip and decide the count label's
        /// colour. The method returns true when at least one shortcut is bad.
        /// </summary>
        public bool DisplayNewShortcuts(PkgItem p)
        {
            DISP_SHORTS_TotalCount.Text = "Total Shortcuts: " + p.PkgAppxManifest.manifest.extensions.ShortcutList.Count().ToString("N0");
            int Ncount_AUMSP = 0;
            int Ncount_Unique = 0;
            int BadShorts_Count = 0;
            int BadShorts_Space_Count = 0;
            int BadShorts_Pct_Count = 0;
            int BadShorts_Cmdbat_Count = 0;
            int BadShorts_Reg_Count = 0;
            // Holds the targets seen so far. It is searched linearly, so the uniqueness check
            // grows quadratically with the number of shortcuts.
            List<string> uniques = new List<string>();
            // The shortcut rows are cleared first so that a second call does not append to an
            // earlier package's rows. A row is added even for a duplicate target, so the grid
            // shows every shortcut.
            _Anal_DisplayShortcutRow.Clear();
            foreach (AppVManifest.Shortcut sc in p.PkgAppxManifest.manifest.extensions.ShortcutList)
            {
                Anal_DisplayShortcutRow dusr = new Anal_DisplayShortcutRow(sc);
                _Anal_DisplayShortcutRow.Add(dusr);

                // A shortcut is a duplicate when its target equals a target already stored. A null
                // target never matches and is never stored, so every shortcut without a target
                // adds one to the unique count. Example: targets "a.exe", "b.exe", "a.exe" and
                // null give Unique Apps 3.
                bool dup = false;
                foreach (string uq in uniques)
                {
                    if (uq.Equals(sc.target))
                    {
                        dup = true;
                    }
                }
                if (!dup)
                {
                    Ncount_Unique++;
                    if (sc.target != null) uniques.Add(sc.target);
                }
                // Only the exact string "1" counts as pinned. A null or any other value does not.
                if (sc.aumspo != null && sc.aumspo.Equals("1")) Ncount_AUMSP++;

                // The reason counters advance only for shortcuts already flagged bad. One shortcut
                // can add to several of them, so they need not add up to BadShorts_Count.
                if (dusr.shortcutisbadbool)
                {
                    BadShorts_Count++;
                    if (dusr.shortcutisbad_Space_bool) BadShorts_Space_Count++;
                    if (dusr.shortcutisbad_Pct_bool) BadShorts_Pct_Count++;
                    if (dusr.shortcutisbad_CmdBat_bool) BadShorts_Cmdbat_Count++;
                    if (dusr.shortcutisbad_Reg_bool) BadShorts_Reg_Count++;
                }
            }
            DISP_SHORTS_UniqueCount.Text = "Unique Apps: " + Ncount_Unique.ToString("N0");
            DISP_SHORTS_UniqueCount.ToolTip = "The number of shortcuts with different target executables.";
            DISP_SHORTS_StartPinCount.Text = "Pinned to Start: " + Ncount_AUMSP.ToString("N0");
            DISP_SHORTS_StartPinCount.ToolTip = "The number of shortcuts with App User Model Pin to Start Menu.";
            DISP_SHORTS_BadCount.Text = "Bad Shortcuts: " + BadShorts_Count.ToString("N0");
            // The tooltip names each reason once, however many shortcuts have it. The background
            // colour is set by the last matching check. The cmd/bat and reg checks come after the
            // space and percent checks, so the error brush wins over the warning brush. Example:
            // one shortcut flagged for a trailing space and one for a reg target give "The number
            // of badly formed shortcuts (EndsWithSpace TargetIsReg)" on an error background.
            string tooltip = "The number of badly formed shortcuts";
            if (BadShorts_Count == 0)
            {
                DISP_SHORTS_BadCount.ToolTip = tooltip;
            }
            else
            {
                tooltip += " (";
                if (BadShorts_Space_Count > 0)
                {
                    tooltip += "EndsWithSpace ";
                    DISP_SHORTS_BadCount.Background = brush_Warning;
                }
                if (BadShorts_Pct_Count > 0)
                {
                    tooltip += "TargetContains% ";
                    DISP_SHORTS_BadCount.Background = brush_Warning;
                }
                if (BadShorts_Cmdbat_Count > 0)
                {
                    tooltip += "TargetIsCmdOrBat";
                    DISP_SHORTS_BadCount.Background = brush_Error;
                }
                if (BadShorts_Reg_Count > 0)
                {
                    tooltip += "TargetIsReg";
                    DISP_SHORTS_BadCount.Background = brush_Error;
                }
                tooltip += ")";
                DISP_SHORTS_BadCount.ToolTip = tooltip;
            }

            AVD_Shortcuts.ItemsSource = this.Anal_DisplayShortcutRow;
            AVD_Shortcuts.Items.Refresh();

            // A possible shortcut fix is signalled for cmd/bat, reg and trailing-space problems. A
            // percent sign in the target alone does not set it. The flag is only ever set to true
            // here, never back to false.
            if ((BadShorts_Cmdbat_Count != 0) || (BadShorts_Reg_Count != 0) || (BadShorts_Space_Count != 0))
            {
                HavePossibleFixes.HavePossibleShortcutFix = true;
            }

            if (BadShorts_Count > 0) return true;
            return false;
        }
        /// <summary>
        /// Counts the manifest's file type associations whose ProgID name contains '/', which are
        /// shown as incorrect. It then binds the analyzer's separate lists of file extensions and
        /// ProgIDs to two grids and shows their counts. Returns true exactly when at least one
        /// incorrect ProgID was found.
        /// </summary>
        public bool DisplayNewFTAs(PkgItem p)
        {
            int nProgId = 0;
            int nFta = 0;
            int nBadProgIds = 0;

            _Anal_DisplayFtaRow.Clear();
            foreach (AppVManifest.FileTypeAssociation fta in p.PkgAppxManifest.manifest.extensions.FileTypeAssociationList)
            {
                Anal_DisplayFtaRow dusr = new Anal_DisplayFtaRow(fta);
                _Anal_DisplayFtaRow.Add(dusr);

                // Only associations with a non-empty ProgID name are examined, so an empty or null
                // name is never counted as incorrect.
                if ((fta.progid.name != null) && (fta.progid.name.Length > 0)) nProgId++;
                if ((fta.progid.name != null) && (fta.progid.name.Length > 0))
                {
                    nFta++;
                    // A '/' anywhere in the name marks it: "Foo/Bar.1" is counted while
                    // "Foo.Bar.1" is not.
                    if (fta.progid.name.Contains('/')) nBadProgIds++;
                }
            }
            DISP_FTAs_BadProgIDs.Text = "Incorrect ProgIDs: " + nBadProgIds.ToString("N0");
            if (nBadProgIds > 0)
            {
                DISP_FTAs_BadProgIDs.Background = brush_Error;
            }

            // nFTANormal, nFTASpecial, nFTAOnly, nProgIdOnly and nTotalFTAProgIdItems are members
            // of the window, not locals, and they are not zeroed in this method. The numbers shown
            // therefore add to whatever these members held on entry.
            _Anal_DisplayAnalyzedFtaRow.Clear();
            // load only those that are FTAs
            foreach (AppV_Manage.Analyzer.DisplayAnalyzedFTA f in analyzed_ftas.displayAnalyzedFtaList)
            {
                this._Anal_DisplayAnalyzedFtaRow.Add(f);
                // Each analyzed FTA counts as either normal or special. For the items added in
                // this loop, Normal FTAs plus Special FTAs equals File Extensions.
                if (f.IsNormalFTA)
                {
                    nFTANormal++;
                }
                else
                {
                    nFTASpecial++;
                }
                nFTAOnly++;
                nTotalFTAProgIdItems++;
            }
            AVD_FTAsOnly.ItemsSource = Anal_DisplaAnalyzedFtaRow;
            AVD_FTAsOnly.Items.Refresh();

            // ProgIDs from the analyzer go into their own list and grid, and each one also adds to
            // the total it shares with the extensions.
            _Anal_DisplayAnalyzedProdIdRow.Clear();
            foreach (AppV_Manage.Analyzer.DisplayAnalyzedProgID f in analyzed_ftas.displayAnalyzedProgIdList)
            {
                this._Anal_DisplayAnalyzedProdIdRow.Add(f);
                nProgIdOnly++;
                nTotalFTAProgIdItems++;
            }
            AVD_ProgIdsOnly.ItemsSource = Anal_DisplayAnalyzedProgIdRow;
            AVD_ProgIdsOnly.Items.Refresh();

            // The total combines both lists; for example, 4 extensions and 3 ProgIDs, starting
            // from zero, show Total 7.
            DISP_FTAS_TotalCount.Text = "Total: " + nTotalFTAProgIdItems.ToString("N0");
            DISP_FTAS_Extensions.Text = "File Extensions: " + nFTAOnly.ToString("N0");
            DISP_FTAS_ExtensionsNormal.Text = "Normal FTAs: " + nFTANormal.ToString("N0");
            DISP_FTAS_ExtensionsSpecial.Text = "Special FTAs: " + nFTASpecial.ToString("N0");
            DISP_FTAs_ProgIDs.Text = "ProgIDs: " + nProgIdOnly.ToString("N0");
            if (nBadProgIds == 0) return false;
            return true;
        }
        /// <summary>
        /// Shows the total count and one grid row per URL protocol in the manifest, in manifest
        /// order.
        /// </summary>
        public void DisplayNewURLs(PkgItem p)
        {
            DISP_URLS_TotalCount.Text = "Total URLs: " + p.PkgAppxManifest.manifest.extensions.UrlProtocolList.Count().ToString("N0");
            _Anal_DisplayUrlRow.Clear();
            foreach (AppVManifest.UrlProtocol url in p.PkgAppxManifest.manifest.extensions.UrlProtocolList)
            {
                _Anal_DisplayUrlRow.Add(new Anal_DisplayUrlRow(url));
            }
            AVD_Urls.ItemsSource = this.Anal_DisplayUrlRow;
            AVD_Urls.Items.Refresh();
        }
        /// <summary>
        /// Counts and lists browser plugins from two sources: browser extensions found by the
        /// registry analyzer, and the manifest's BrowserPlugins list. Counts are split by category,
        /// browser extensions are further split into COM, script or exec based, and a category
        /// label gets the warning brush when any of its rows carries warnings. The Total label
        /// counts only manifest plugins. So 2 manifest plugins plus 1 unmatched analyzer extension
        /// show Total 2 while the categories add up to 3.
        /// </summary>
        public void DisplayNewBPLs(PkgItem p)
        {
            DISP_BPLS_TotalCount.Text = "Total: " + p.PkgAppxManifest.manifest.extensions.BrowserPlugins.Count().ToString("N0");

            // Each category has one counter and one have-warning flag. The flag decides only the
            // label colour; the counter gives the number.
            int nBPL_EB = 0;
            int nBPL_TB = 0;
            int nBPL_BHO = 0;
            int nBPL_BE = 0;
            int nBPL_BE_Com = 0;
            int nBPL_BE_Script = 0;
            int nBPL_BE_Exec = 0;
            int nBPL_BCM = 0;
            int nBPL_Other = 0;
            bool haveEB = false;
            bool haveTB = false;
            bool haveBHO = false;
            bool haveBE = false;
            bool haveBE_Com = false;
            bool haveBE_Script = false;
            bool haveBE_Exec = false;
            bool haveBCM = false;

            // Load Browser plugins, both extensions and HHO/EB/toolbands. Use analyzed_browserExtensions list and
            // also the registration list. The first, analyzed_browserExtensions, may have entries that do not exist
            // in the registration list (if they are not required for the browser package).
            _Anal_DisplayBplRow.Clear();
            // First pass: an analyzer extension is shown here only if no manifest plugin in the
            // BROWSEREXTENSION category has an id equal to its RegKey. Matched extensions are left
            // to the second pass, so they are not listed twice.
            foreach (AppV_Manage.Analyzer.VRegistryBrowserExtension bext in analyzed_browserExtensions.VRegistryBrowserExtensionList)
            {
                bool appeared_in_reglist = false;
                foreach (AppVManifest.Extension_BrowserPlugin rex in p.PkgAppxManifest.manifest.extensions.BrowserPlugins)
                {
                    // The null checks guard each step of the chain, so a plugin lacking a
                    // subcategory, registration or category is never treated as a match.
                    if (rex.subcategory != null && rex.registration != null && rex.registration.category != null && rex.registration.category.IsBrowserExtension()) // category BROWSEREXTENSION
                    {
                        if (rex.registration.BrowserExtension != null
                            && rex.registration.BrowserExtension.id.Equals(bext.RegKey))
                        {
                            appeared_in_reglist = true;
                        }
                    }
                }
                if (appeared_in_reglist == false)
                {
                    // A manifest entry is built in memory so that the same row class can display
                    // extensions found only in the registry. Only one of the x86 and x64 locations
                    // is filled, chosen by bext.isX64, and be_internalonly is set to true on every
                    // such entry.
                    AppVManifest.Extension_BrowserPlugin FakePlugin = new AppVManifest.Extension_BrowserPlugin();
                    FakePlugin.subcategory = "BrowserExtension";

                    FakePlugin.registration = new AppVManifest.BPL_Registration();
                    FakePlugin.registration.category = new AppVManifest.BPL_CATEGORY("BROWSEREXTENSION");
                    FakePlugin.registration.BrowserExtension = new AppVManifest.BPL_Reg_BExtension();
                    FakePlugin.registration.BrowserExtension.id = bext.RegKey;
                    FakePlugin.registration.BrowserExtension.be_internalonly = true;
                    FakePlugin.registration.BrowserExtension.location = new AppVManifest.BPL_BE_Location();
                    if (bext.isX64)
                    {
                        FakePlugin.registration.BrowserExtension.location.x64 = new AppVManifest.BPL_BE_X64();
                        // Both bandclassid and classid take the analyzer's CLSID. name takes
                        // RegKey, the same value used as the id.
                        FakePlugin.registration.BrowserExtension.location.x64.bandclassid = bext.CLSID;
                        FakePlugin.registration.BrowserExtension.location.x64.buttontext = bext.buttontext;
                        FakePlugin.registration.BrowserExtension.location.x64.classid = bext.CLSID;
                        FakePlugin.registration.BrowserExtension.location.x64.classidextension = bext.clsidextension;
                        // be_comincluded is set only when a clsidextension value exists. Otherwise
                        // it keeps the default of the new object.
                        if (bext.clsidextension != null)
                        {
                            FakePlugin.registration.BrowserExtension.be_comincluded = true;
                        }
                        FakePlugin.registration.BrowserExtension.location.x64.defaultvisible = bext.defaultvisible;
                        FakePlugin.registration.BrowserExtension.location.x64.exec = bext.exec;
                        FakePlugin.registration.BrowserExtension.location.x64.hoticon = bext.hoticon;
                        FakePlugin.registration.BrowserExtension.location.x64.icon = bext.icon;
                        FakePlugin.registration.BrowserExtension.location.x64.menustatusbar = bext.menustatusbar;
                        FakePlugin.registration.BrowserExtension.location.x64.menutext = bext.menutext;
                        FakePlugin.registration.BrowserExtension.location.x64.name = bext.RegKey;
                    }
                    else
                    {
                        FakePlugin.registration.BrowserExtension.location.x86 = new AppVManifest.BPL_BE_X86();
                        FakePlugin.registration.BrowserExtension.location.x86.bandclassid = bext.CLSID;
                        FakePlugin.registration.BrowserExtension.location.x86.buttontext = bext.buttontext;
                        FakePlugin.registration.BrowserExtension.location.x86.classid = bext.CLSID;
                        FakePlugin.registration.BrowserExtension.location.x86.classidextension = bext.clsidextension;
                        if (bext.clsidextension != null)
                        {
                            FakePlugin.registration.BrowserExtension.be_comincluded = true;
                        }
                        FakePlugin.registration.BrowserExtension.location.x86.defaultvisible = bext.defaultvisible;
                        FakePlugin.registration.BrowserExtension.location.x86.exec = bext.exec;
                        FakePlugin.registration.BrowserExtension.location.x86.hoticon = bext.hoticon;
                        FakePlugin.registration.BrowserExtension.location.x86.icon = bext.icon;
                        FakePlugin.registration.BrowserExtension.location.x86.menustatusbar = bext.menustatusbar;
                        FakePlugin.registration.BrowserExtension.location.x86.menutext = bext.menutext;
                        FakePlugin.registration.BrowserExtension.location.x86.name = bext.RegKey;
                    }



                    // For these built entries, the row's two lock flags come straight from the
                    // analyzer record rather than from the lookup the second pass does.
                    Anal_DisplayBplRow dusr = new Anal_DisplayBplRow(FakePlugin, bext.islocalmachinebased, bext.regkeywasoverridelocal);
                    _Anal_DisplayBplRow.Add(dusr);

                    nBPL_BE++;
                    if (dusr.mywarnings.Length > 0)
                    {
                        haveBE = true;
                    }

                    // Within one architecture the checks are exclusive and ordered: clsidextension
                    // wins over script, and script wins over exec. A location with none of them
                    // adds to no sub-type count, though it is still counted as a BrowserExtension.
                    if (FakePlugin.registration != null && FakePlugin.registration.BrowserExtension != null && FakePlugin.registration.BrowserExtension.location != null)
                    {
                        if (FakePlugin.registration.BrowserExtension.location.x86 != null)
                        {
                            if (FakePlugin.registration.BrowserExtension.location.x86.classidextension != null)
                            {
                                nBPL_BE_Com++;
                                if (dusr.mywarnings.Length > 0) haveBE_Com = true;
                            }
                            else if (FakePlugin.registration.BrowserExtension.location.x86.script != null)
                            {
                                nBPL_BE_Script++;
                                if (dusr.mywarnings.Length > 0) haveBE_Script = true;
                            }
                            else if (FakePlugin.registration.BrowserExtension.location.x86.exec != null)
                            {
                                nBPL_BE_Exec++;
                                if (dusr.mywarnings.Length > 0) haveBE_Exec = true;
                            }
                        }
                        if (FakePlugin.registration.BrowserExtension.location.x64 != null)
                        {
                            if (FakePlugin.registration.BrowserExtension.location.x64.classidextension != null)
                            {
                                nBPL_BE_Com++;
                                if (dusr.mywarnings.Length > 0) haveBE_Com = true;
                            }
                            else if (FakePlugin.registration.BrowserExtension.location.x64.script != null)
                            {
                                nBPL_BE_Script++;
                                if (dusr.mywarnings.Length > 0) haveBE_Script = true;
                            }
                            else if (FakePlugin.registration.BrowserExtension.location.x64.exec != null)
                            {
                                nBPL_BE_Exec++;
                                if (dusr.mywarnings.Length > 0) haveBE_Exec = true;
                            }
                        }
                    }
                }
            }
            // Second pass: every manifest plugin gets a row, whether or not the analyzer saw it.
            foreach (AppVManifest.Extension_BrowserPlugin rex in p.PkgAppxManifest.manifest.extensions.BrowserPlugins)
            {
                // These are the defaults for a plugin with no matching analyzer extension: a
                // warning for the HKLM lock, but not locked. When several analyzer entries share
                // the id, the last one in the list decides.
                bool haveWarningForHklmLock = true;
                bool isHKLMLocked = false;
                foreach (AppV_Manage.Analyzer.VRegistryBrowserExtension bext in analyzed_browserExtensions.VRegistryBrowserExtensionList)
                {
                    if (rex.registration != null && rex.registration.BrowserExtension != null && rex.registration.BrowserExtension.id != null
                        && bext.RegKey.Equals(rex.registration.BrowserExtension.id))
                    {
                        haveWarningForHklmLock = bext.islocalmachinebased;
                        isHKLMLocked = bext.regkeywasoverridelocal;
                    }
                }
                // These overrides work per subcategory, not per plugin. If the analyzer found any
                // key override for context menus, helper objects or explorer bars, every manifest
                // plugin of that subcategory is marked locked.
                if (rex.subcategory.Equals("BrowserContextMenu") && analyzed_browserContextMenus.Count_KeyOverrides > 0)
                {
                    isHKLMLocked = true;
                }
                if (rex.subcategory.Equals("BrowserHelperObject") && analyzed_browserHelperObjects.Count_KeyOverrides > 0)
                {
                    isHKLMLocked = true;
                }
                if (rex.subcategory.Equals("ExplorerBar") && analyzed_browserExplorerBars.Count_KeyOverrides > 0)
                {
                    isHKLMLocked = true;
                }

                Anal_DisplayBplRow dusr = new Anal_DisplayBplRow(rex, haveWarningForHklmLock, isHKLMLocked);
                _Anal_DisplayBplRow.Add(dusr);

                // A plugin whose registration or category is null still gets a row but adds to no
                // counter, not even Other.
                if (rex.registration != null && rex.registration.category != null)
                {
                    // The category tests run in this order and the first true one wins, so a
                    // category that answers true to two tests is counted once.
                    if (rex.registration.category.IsExplorerBar())
                    {
                        nBPL_EB++;
                        if (dusr.mywarnings.Length > 0)
                        {
                            haveEB = true;
                        }
                    }
                    else if (rex.registration.category.IsToolBand())
                    {
                        nBPL_TB++;
                        if (dusr.mywarnings.Length > 0)
                        {
                            haveTB = true;
                        }
                    }
                    else if (rex.registration.category.IsBrowserHelperObject())
                    {
                        nBPL_BHO++;
                        if (dusr.mywarnings.Length > 0)
                        {
                            haveBHO = true;
                        }
                    }
                    else if (rex.registration.category.IsBrowserExtension())
                    {
                        nBPL_BE++;
                        if (dusr.mywarnings.Length > 0)
                        {
                            haveBE = true;
                        }
                        // A manifest extension can carry both x86 and x64 locations, and then it
                        // adds to the sub-type counts once per architecture. COM-based x86 and x64
                        // locations on one extension give BrowserExtensions 1 but COM-based BExt
                        // 2.
                        if (rex.registration != null && rex.registration.BrowserExtension != null && rex.registration.BrowserExtension.location != null)
                        {
                            if (rex.registration.BrowserExtension.location.x86 != null)
                            {
                                if (rex.registration.BrowserExtension.location.x86.classidextension != null)
                                {
                                    nBPL_BE_Com++;
                                    if (dusr.mywarnings.Length > 0) haveBE_Com = true;
                                }
                                else if (rex.registration.BrowserExtension.location.x86.script != null)
                                {
                                    nBPL_BE_Script++;
                                    if (dusr.mywarnings.Length > 0) haveBE_Script = true;
                                }
                                else if (rex.registration.BrowserExtension.location.x86.exec != null)
                                {
                                    nBPL_BE_Exec++;
                                    if (dusr.mywarnings.Length > 0) haveBE_Exec = true;
                                }
                            }
                            if (rex.registration.BrowserExtension.location.x64 != null)
                            {
                                if (rex.registration.BrowserExtension.location.x64.classidextension != null)
                                {
                                    nBPL_BE_Com++;
                                    if (dusr.mywarnings.Length > 0) haveBE_Com = true;
                                }
                                else if (rex.registration.BrowserExtension.location.x64.script != null)
                                {
                                    nBPL_BE_Script++;
                                    if (dusr.mywarnings.Length > 0) haveBE_Script = true;
                                }
                                else if (rex.registration.BrowserExtension.location.x64.exec != null)
                                {
                                    nBPL_BE_Exec++;
                                    if (dusr.mywarnings.Length > 0) haveBE_Exec = true;
                                }
                            }
                        }
                    }
                    else if (rex.registration.category.IsBrowserContextMenu())
                    {
                        nBPL_BCM++;
                        if (dusr.mywarnings.Length > 0)
                        {
                            haveBCM = true;
                        }
                    }
                    else
                    {
                        // Anything outside the five known categories is counted as Other. It needs
                        // no have-flag, because any nonzero Other count is painted with the
                        // warning brush below.
                        nBPL_Other++;
                    }
                }
            }
            // A label is painted only when its flag is set. A label whose flag is false keeps its
            // existing background.
            DISP_BPLS_nEB.Text = "ExplorerBars: " + nBPL_EB.ToString("N0");
            if (haveEB)
            {
                DISP_BPLS_nEB.Background = brush_Warning;
            }
            DISP_BPLS_nTB.Text = "ToolBands: " + nBPL_TB.ToString("N0");
            if (haveTB)
            {
                DISP_BPLS_nTB.Background = brush_Warning;
            }
            DISP_BPLS_nBHO.Text = "BrowserHelperObjects: " + nBPL_BHO.ToString("N0");
            if (haveBHO)
            {
                DISP_BPLS_nBHO.Background = brush_Warning;
            }
            DISP_BPLS_nBE.Text = "BrowserExtensions: " + nBPL_BE.ToString("N0");
            if (haveBE)
            {
                DISP_BPLS_nBE.Background = brush_Warning;
            }
            DISP_BPLS_nBE_Com.Text = "COM-based BExt: " + nBPL_BE_Com.ToString("N0");
            if (haveBE_Com)
            {
                DISP_BPLS_nBE_Com.Background = brush_Warning;
            }
            DISP_BPLS_nBE_Script.Text = "Script-based BExt: " + nBPL_BE_Script.ToString("N0");
            if (haveBE_Script)
            {
                DISP_BPLS_nBE_Script.Background = brush_Warning;
            }
            DISP_BPLS_nBE_Exec.Text = "Exec-based BExt: " + nBPL_BE_Exec.ToString("N0");
            if (haveBE_Exec)
            {
                DISP_BPLS_nBE_Exec.Background = brush_Warning;
            }

            DISP_BPLS_nBCM.Text = "BrowserContextMenus: " + nBPL_BCM.ToString("N0");
            if (haveBCM)
            {
                DISP_BPLS_nBCM.Background = brush_Warning;
            }
            DISP_BPLS_nOther.Text = "Other(unknown): " + nBPL_Other.ToString("N0");
            if (nBPL_Other > 0)
            {
                DISP_BPLS_nOther.Background = brush_Warning;
            }
            AVD_Bpls.ItemsSource = this.Anal_DisplayBplRow;
            AVD_Bpls.Items.Refresh();
        }
        /// <summary>
        /// Lists the manifest's ActiveX registrations and counts them per architecture. A control
        /// registered for both x86 and x64 adds to both architecture counts, and PreApproved and
        /// FileExtensions are also summed per architecture. Example: one control with a preapproved
        /// x86 registration having 2 file extensions and an x64 registration with 1 file extension
        /// shows x86 1, x64 1, PreApproved 1 and FileExtensions 3.
        /// </summary>
        public void DisplayNewAXs(PkgItem p)
        {
            DISP_AXS_TotalCount.Text = "Total ActiveX: " + p.PkgAppxManifest.manifest.extensions.ActiveXs.Count().ToString("N0");

            int nAX_32bin = 0;
            int nAX_64bin = 0;
            int nAX_PreApprove = 0;
            int nAX_FExts = 0;
            _Anal_DisplayAxRow.Clear();
            foreach (AppVManifest.Extension_ActiveX ax in p.PkgAppxManifest.manifest.extensions.ActiveXs)
            {
                _Anal_DisplayAxRow.Add(new Anal_DisplayAxRow(ax));
                // A control without a registration still gets a grid row but adds nothing to the
                // counts. So x86 plus x64 can be lower than Total ActiveX, or higher when controls
                // carry both architectures.
                if (ax.registration != null)
                {
                    if (ax.registration.x86 != null)
                    {
                        nAX_32bin++;
                        // Only the presence of a preapproved value is counted, whatever its
                        // content.
                        if (ax.registration.x86.preapproved != null) nAX_PreApprove++;
                        if (ax.registration.x86.fileextensions != null) nAX_FExts += ax.registration.x86.fileextensions.Count();
                    }
                    if (ax.registration.x64 != null)
                    {
                        nAX_64bin++;
                        if (ax.registration.x64.preapproved != null) nAX_PreApprove++;
                        if (ax.registration.x64.fileextensions != null) nAX_FExts += ax.registration.x64.fileextensions.Count();
                    }
                }
            }
            DISP_AXS_n86.Text = "x86: " + nAX_32bin.ToString("N0");
            DISP_AXS_n64.Text = "x64: " + nAX_64bin.ToString("N0");
            DISP_AXS_nPre.Text = "PreApproved: " + nAX_PreApprove.ToString("N0");
            DISP_AXS_nFext.Text = "FileExtensions: " + nAX_FExts.ToString("N0");

            AVD_Axs.ItemsSource = this.Anal_DisplayAxRow;
            AVD_Axs.Items.Refresh();
        }
    }
}
