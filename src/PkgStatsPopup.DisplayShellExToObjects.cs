/*
 * Fills the statistics popup's extension sections for one package, one method per section: shell
 * extensions, COM objects, application capabilities, App Paths, software clients, side-by-side
 * assemblies and VC++ runtimes, services, fonts, environment variables and named objects. Each
 * method writes summary counts and tooltips into labels, refills a row list from the package
 * manifest or from an earlier analysis result (the analyzed_* fields and analyzedServices), binds
 * that list to its grid and refreshes it. Several methods also set HavePossibleFixes flags or
 * highlight brushes. Those flags are only ever set to true here, and the analysis fields are read
 * as they stand, so they need filling before these methods run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AppV_Manage.AppVManifest;
using AppV_Manage.Analyzer;

namespace AppV_Manage
{
    public partial class PkgStatsPopup : Window
    {

        /// <summary>
        /// Show all the Shell Extensions
        /// </summary>
        /// <param name="p"></param>
        public void DisplayNewSexts(PkgItem p)
        {
            // Summary totals come from counters already stored on the PkgItem, not from the
            // manifest loop below, so the labels and the grid rows are built from separate
            // sources. The "N0" format adds group separators and no decimals in the current
            // culture, for example 1234 shows as "1,234".
            SEXT_TotalCount.Text = "Total Shell Extensions: " + p.Archive_NumShellEx.ToString("N0");
            SEXT_TotalCount.ToolTip = "The number of shell extensions defined in the package.  This is a total for the values that follow.";
            SEXT_ColumnHandlers.Text = "# Column: " + p.Archive_NumColumnHandlers.ToString("N0");
            SEXT_ColumnHandlers.ToolTip = "The number of shell extensions that are Column Handlers.  A Column Handler is loaded by the windows explorer when showing\na folder in detail view. It would add an extra column to the display when a file of appropriate type is present.";
            SEXT_ContextHandlers.Text = "# Context Menu: " + p.Archive_NumContextHandlers.ToString("N0");
            SEXT_ContextHandlers.ToolTip = "The number of shell extensions that are Context Handlers.  Context Handlers are dlls loaded by the Windows Explorer shell\nwhen right-clicking on an associated file. A Context Handler provides software logic to decide if it should add a right-\nclick menu item (and if so what the item label says).";
            SEXT_CopyHookHandlers.Text = "# Copy Hook: " + p.Archive_NumCopyHookHandlers.ToString("N0");
            SEXT_CopyHookHandlers.ToolTip = "The number of shell extensions that are Copy Hook Handlers. Used when you see a supported file.";
            SEXT_DataObjectsHandlers.Text = "# Data Object: " + p.Archive_NumDataObjectHandlers.ToString("N0");
            SEXT_DataObjectsHandlers.ToolTip = "The number of shell extensions that are Data Object Handlers.  I have no idea what they do.";
            SEXT_DragDropHandlers.Text = "# Drag and Drop: " + p.Archive_NumDragDropHandlers.ToString("N0");
            SEXT_DragDropHandlers.ToolTip = "The number of shell extensions that are Drag and Drop Handlers. These extensions are associated with a file that is being\ncopied.  Generally, these provide graphic clues for the user.";
            SEXT_DropTargetHandlers.Text = "# Drop Target: " + p.Archive_NumDropTargethandlers.ToString("N0");
            SEXT_DropTargetHandlers.ToolTip = "The number of shell extensions that are Drop Targer Handlers.  These extensions are associated with an object that has files\ndropped on it and process the dropping. An example might be a printer or the recycling bin.";
            SEXT_IconHandlers.Text = "# Icon: " + p.Archive_NumIconHandlers.ToString("N0");
            SEXT_IconHandlers.ToolTip = "The number of shell extensions that are Icon Handlers.  These are used by explorer when displaying associated files in ICON view?.";
            SEXT_IconOverlayHandlers.Text = "# Icon Overlay: " + p.Archive_NumIconOverlayHandlers.ToString("N0");
            SEXT_IconOverlayHandlers.ToolTip = "The number of shell extensions that are Icon Overlay Handlers.  These are used by explorer when displaying associated files in ICON view?.";
            SEXT_ImageHandlers.Text = "# Image: " + p.Archive_NumImageHandlers.ToString("N0");
            SEXT_ImageHandlers.ToolTip = "The number of shell extensions that are Image Handlers.  These are used by explorer when displaying assciated files in ICON view.";
            SEXT_InfoTipHandlers.Text = "# Info Tip: " + p.Archive_NumInfoTipHandlers.ToString("N0");
            SEXT_InfoTipHandlers.ToolTip = "The number of shell extensions that are InfoTip Handlers. These do something too.";
            SEXT_PropertySheetHandlers.Text = "# Property Sheet: " + p.Archive_NumPropertySheetHandlers.ToString("N0");
            SEXT_PropertySheetHandlers.ToolTip = "The number of shell extensions that are Property Sheet Handlers. Used when you right click on a supported file and select\nproperties; it adds an extra tab to the property sheet.";
            SEXT_ThumbNailImageHandlers.Text = "# Thumbnail Image: " + p.Archive_NumThumbNailImageHandlers.ToString("N0");
            SEXT_ThumbNailImageHandlers.ToolTip = "The number of shell extensions that are ThumbNail Image Handlers. Used when you see a supported file.";
            SEXT_ShellLinkAnsiHandlers.Text = "# ShellLinkAnsi: " + p.Archive_NumShellLinkAnsiHandlers.ToString("N0");
            SEXT_ShellLinkAnsiHandlers.ToolTip = "The number of shell extensions that are Shell Link Ansi Handlers.";
            SEXT_ShellLinkHandlers.Text = "# ShellLink: " + p.Archive_NumShellLinkHandlers.ToString("N0");
            SEXT_ShellLinkHandlers.ToolTip = "The number of shell extensions that are ShellLink Handlers.";
            SEXT_OtherHandlers.Text = "# Other: " + p.Archive_NumOtherHandlers.ToString("N0");
            SEXT_OtherHandlers.ToolTip = "The number of other types of shell extensions present.  We THINK these are unsupported at this time.";

            // The row list is cleared before refilling, so calling this again for the same or
            // another package replaces the rows instead of appending to them.
            _Anal_DisplaySextRow.Clear();
            foreach (AppVManifest.ShellExtension si in p.PkgAppxManifest.manifest.extensions.ShellExtensions)
            {
                _Anal_DisplaySextRow.Add(new Anal_DisplaySextRow(si));
            }
            // The grid is bound to the Anal_DisplaySextRow member after its backing list has been
            // refilled; Items.Refresh makes the grid re-read the rows, so newly added rows appear
            // even when the same collection is already bound.
            AVD_Sexts.ItemsSource = Anal_DisplaySextRow;
            AVD_Sexts.Items.Refresh();
        }


        /// <summary>
        /// Show all the com elements
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public bool DisplayNewComs(PkgItem p)
        {
            // Becomes true as soon as any COM row reports DCOM; the method returns it, and only
            // then is the DCOM label changed.
            bool retval_dcom = false;
            // As with the shell extension section, these counts are the PkgItem's stored archive
            // counters; only the FTA-related count is computed in this method.
            DISP_COM.Text = "Total COM Exts: " + p.Archive_NumCom.ToString("N0");
            DISP_COM.ToolTip = "The total number of Extension COM objects defined in the package.";
            DISP_COM_Internal.Text = "InProcess: " + p.Archive_NumComInternal.ToString("N0");
            DISP_COM_Internal.ToolTip = "The number of InProcess (dll) com objects included in total com objects.\nThese objects have declared bitness and are also included in the x86/x64 counts.";
            DISP_COM_External.Text = "OutOfProcess: " + p.Archive_NumComExternal.ToString("N0");
            DISP_COM_External.ToolTip = "The number of out-of-process (localserver exe and dll hosted via DllHost) com objects included in total com objects.\nThese objects have declared bitness and are also included in the x86/x64 counts.";
            DISP_COM_Interfaces.Text = "Interfaces: " + p.Archive_NumComInterfaces.ToString("N0");
            DISP_COM_Interfaces.ToolTip = "The number of com 'interface' only objects included in total com objects, but not InProc/OutOfProc counts.\nThese objects have declared bitness and are also included in the x86/x64 counts.\nThese may be a different form of InProcess dlls, but I'm not really sure how the client handles them.";
            DISP_COM_Flotsam.Text = "Unknown Types: " + p.Archive_NumComFlotsam.ToString("N0");
            DISP_COM_Flotsam.ToolTip = "The number of com objects in the manifest without a PE format reference, for example an 'AppID' only object, included in total com objects but not InProc/OutOfProc/Interface counts.\nThese objects are perhaps not real COM objects, but are more like App-V bookkeeping associated with  a real COM object.";
            DISP_COM_X86.Text = "x86: " + p.Archive_NumComx86.ToString("N0");
            DISP_COM_X86.ToolTip = "The number of com objects that are x86.";
            DISP_COM_X64.Text = "x64: " + p.Archive_NumComx64.ToString("N0");
            DISP_COM_X64.ToolTip = "The number of com objects that are x64.";

            _Anal_DisplayComRow.Clear();
            // Counts the rows whose SubType text marks them as related to file type associations.
            int sn_FtaRelated = 0;
            foreach (AppVManifest.ComObject comObject in p.PkgAppxManifest.manifest.extensions.ComObjectlist)
            {
                // Each row is built from the package, the popup's RegdFile_SeqNative and
                // RegdFile_SeqWow members and the manifest COM object, so those members must be
                // set before this method runs.
                Anal_DisplayComRow dr = new Anal_DisplayComRow ( p, RegdFile_SeqNative, RegdFile_SeqWow, comObject);
                _Anal_DisplayComRow.Add(dr);
                // The match is on the exact, case-sensitive text "Type: Related to FTA"; if the
                // row class words its SubType differently, the FTA count stays at zero.
                if (dr.SubType.Equals("Type: Related to FTA"))
                {
                    sn_FtaRelated++;
                }
                if (dr.has_DCOM)
                {
                    retval_dcom = true;
                }

            }
            // The label shows only after the whole list has been walked, because the count is
            // accumulated row by row.
            DISP_COM_FtaRelated.Text = "FTA Related: " + sn_FtaRelated.ToString("N0");
            DISP_COM_FtaRelated.ToolTip = "The number of ClassID included in total com objects that are only in reference to File Type Associations, and possibly nor real COM objects.";


            // When no DCOM is found, DISP_DCOM is not touched, so its text, tooltip and background
            // stay as they were before the call.
            if (retval_dcom)
            {
                DISP_DCOM.Text = "DCOM Present";
                DISP_DCOM.ToolTip = "The package contains a DCOM (com to remote server) registration.  Microsoft App-V support for DCOM is unclear at this time.";
                DISP_DCOM.Background = brush_Error;

            }

            AVD_Coms.ItemsSource = Anal_DisplayComRow;
            AVD_Coms.Items.Refresh();
            // Returns whether any COM object in the manifest carries DCOM, so the caller can react
            // to it.
            return retval_dcom;
        }

        /// <summary>
        /// Show all of the Application Capability and associated items
        /// </summary>
        /// <param name="p"></param>
        public void DisplayNewACs(PkgItem p)
        {
            // The total is the package's stored capability count; the native, Wow and association
            // counts below are derived by walking the manifest lists.
            DISP_AC_TotalCount.Text = "Total Registrations: " + p.Archive_NumApplicationCapabilities.ToString("N0");
            DISP_AC_TotalCount.ToolTip = "When present, application capabilities describe certain capabilities of an application. This is primarily used to allow\nthe end-user to select which FTAs should become the default using SPAD 'Default Programs'.";
            // Native and Wow counts split capabilities by the list they sit in, while the FTA,
            // MIME and URL counts add together both lists.
            int retval_nRegNative = 0, retval_nRegWow = 0;
            int retval_nFTA = 0, retval_nMime = 0, retval_nUrl = 0;

            _Anal_DisplayACRow.Clear();
            // One grid row is added per ApplicationCapabilities entry, whether or not it has a
            // capability group.
            foreach (AppVManifest.ApplicationCapabilities ac in p.PkgAppxManifest.manifest.extensions.ApplicationCapabilitiesList)
            {
                _Anal_DisplayACRow.Add(new Anal_DisplayACRow(ac));
                // Entries without a capability group add a row but add nothing to any of the
                // counts.
                if (ac.capabilitygroup != null)
                {
                    // Each capability in capabilitieslist counts once as a native registration;
                    // for example, two native capabilities with three file associations each give
                    // 2 native and 6 FTAs.
                    foreach (AppVManifest.ApplicationCapability capability in ac.capabilitygroup.capabilitieslist)
                    {
                        retval_nRegNative++;
                        // The MIME and URL lists are walked only inside this check, so a
                        // capability with no FileAssociationList adds no MIME or URL counts
                        // either.
                        if (capability.FileAssociationList != null)
                        {
                            foreach (AppVManifest.ACFileAssociation fa in capability.FileAssociationList)
                            {
                                retval_nFTA++;
                            };
                            foreach (AppVManifest.ACMimeAssociation ma in capability.MimeAssociationList)
                            {
                                retval_nMime++;
                            };
                            foreach (AppVManifest.ACUrlAssociation ua in capability.UrlAssociationList)
                            {
                                retval_nUrl++;
                            };
                        }
                    }
                    // Same counting for capabilitieslistWow64; continuing the example, one Wow
                    // capability with one file association makes it 1 Wow registration and 7 FTAs
                    // in total.
                    foreach (AppVManifest.ApplicationCapability capability in ac.capabilitygroup.capabilitieslistWow64)
                    {
                        retval_nRegWow++;
                        if (capability.FileAssociationList != null)
                        {
                            foreach (AppVManifest.ACFileAssociation fa in capability.FileAssociationList)
                            {
                                retval_nFTA++;
                            };
                            foreach (AppVManifest.ACMimeAssociation ma in capability.MimeAssociationList)
                            {
                                retval_nMime++;
                            };
                            foreach (AppVManifest.ACUrlAssociation ua in capability.UrlAssociationList)
                            {
                                retval_nUrl++;
                            };
                        }
                    }
                }
            }

            // The counts are written only after every capability group has been walked.
            DISP_AC_nNative.Text = "Native Registrations: " + retval_nRegNative.ToString("N0");
            DISP_AC_nNative.ToolTip = "The number of ApplicationCapabilities under the \"native\" HKLM\\Software\\ApplicationCapabilities";
            DISP_AC_nWow.Text = "Wow Registrations: " + retval_nRegWow.ToString("N0");
            DISP_AC_nWow.ToolTip = "The number of ApplicationCapabilities under the \"Wow\" HKLM\\Software\\Wow6432Node\\ApplicationCapabilities";

            DISP_AC_nFta.Text = "FTAs Referenced: " + retval_nFTA.ToString("N0");
            DISP_AC_nFta.ToolTip = "The number of File Type Associations available under this Capabilities Registration";
            DISP_AC_nUrl.Text = "URLs Referenced: " + retval_nUrl.ToString("N0");
            DISP_AC_nUrl.ToolTip = "The number of URL Protocol Associations available under this Capabilities Registration";
            DISP_AC_nMime.Text = "Mime Types Referenced: " + retval_nMime.ToString("N0");
            DISP_AC_nMime.ToolTip = "The number of Mime Type Associations available under this Capabilities Registration";

            AVD_AppCaps.ItemsSource = Anal_DisplayACRow;
            AVD_AppCaps.Items.Refresh();

            // Flags a possible fix when the package declares no application capabilities but the
            // FTA analysis found file type associations; it reads analyzed_ftas as it stands when
            // this runs.
            if (0 == p.Archive_NumApplicationCapabilities && 0 < analyzed_ftas.displayAnalyzedFtaList.Count)
            {
                HavePossibleFixes.HavePossibleApplicationCapabilitiesFix = true;
            }
        }

        /// <summary>
        /// Counts App Paths that enable search and that add to the path, fills the App Path grid,
        /// then checks whether any application's target executable has a matching App Path entry.
        /// </summary>
        private void DisplayNewAPs(PkgItem p) 
        {
            int apSearch = 0;
            int apPath = 0;

            _Anal_DisplayAPRow.Clear();
            // One grid row is added per App Path entry, whatever it contains.
            foreach (AppPath ap in p.PkgAppxManifest.manifest.extensions.ManifestAppPathList._AppPathList )
            {
                // An entry counts as search-enabled when its Default value is non-null and not
                // empty; a null or empty Default adds nothing.
                if (null != ap.Default && 0 < ap.Default.Length) 
                {
                    apSearch++;
                }
                // An entry counts as path-augmenting when its Paths value is non-null and not
                // empty; one entry can count under both headings.
                if (null != ap.Paths && 0 < ap.Paths.Length)
                {
                    apPath++;
                }
                _Anal_DisplayAPRow.Add(new Anal_DisplayAPRow(ap));
            }

            AVD_AppPaths.ItemsSource = Anal_DisplayAPRow;
            AVD_AppPaths.Items.Refresh();

            // The total shows the package's stored App Path counter, while the search and path
            // counts come from the loop above.
            DISP_AP_TotalCount.Text = "Total Registrations: " + p.Archive_NumAppPaths.ToString("N0");
            DISP_AP_TotalCount.ToolTip = "When present, an AppPath aids start menu search and optionally augments the path variable for a specific variable with a string that is PrePended to the existing Path Variable.";
            DISP_AP_Search.Text = "Search Enabled: " + apSearch.ToString("N0");
            DISP_AP_Search.ToolTip = "When present, aids in start menu search to find this app.";
            DISP_AP_Path.Text = "Path Augmented: " + apPath.ToString("N0");
            DISP_AP_Path.ToolTip = "When present, value is prepended to path variable for named process only.";

            // The App Path check runs only when applications were analyzed and the package
            // declares App Paths; a fix is flagged when one of them names an application's target.
            if (0 < analyzed_applications.applist.Count && 0 < p.Archive_NumAppPaths)
            {
                // Counts every pair of an application target and an App Path name that match, so
                // two App Path entries with the same name and one target give 2.
                int target_match_count = 0;
                foreach (Analyzer.AnalyzedApplication aa in analyzed_applications.applist )
                {
                    // Only applications whose target is inside the package and ends in ".EXE" in
                    // any letter case are compared; the upper-casing is used only for this test.
                    if (aa.app.targetinpackage &&
                        aa.app.target.ToUpper().EndsWith(".EXE"))
                    {
                        // Keeps the file name after the last backslash; for "C:\Pkg\app.exe" that
                        // is "app.exe", and with no backslash LastIndexOf returns -1, so the whole
                        // target is kept.
                        string target_name_only = aa.app.target.Substring(aa.app.target.LastIndexOf("\\") + 1);
                        foreach (AppPath ap in p.PkgAppxManifest.manifest.extensions.ManifestAppPathList._AppPathList)
                        {
                            // string.Equals here is an ordinal, case-sensitive comparison, so
                            // "App.exe" does not match an App Path named "app.exe".
                            if (target_name_only.Equals(ap.Name)) 
                            { 
                                target_match_count++;
                            }
                        }
                    }
                }
                // The fix flag is set only when at least one pair matched.
                if (0 < target_match_count) 
                {
                    HavePossibleFixes.HavePossibleAppPathFix = true;
                }
            }
        }

        /// <summary>
        /// Fills the software client grid and counts clients by type, placing each client under at
        /// most one type.
        /// </summary>
        private void DisplayNewSCs(PkgItem p)
        {
            DISP_SC_TotalCount.Text = "Total: " + p.Archive_NumSoftwareClients.ToString("N0");
            DISP_SC_TotalCount.ToolTip = "When present, software clients define applications that provide a feature replacing one of several OS features. These include\nfeatures such as the default email client, web browser, etc.";
            // The five counters need not add up to the total, because a client that fits none of
            // the checks below is counted under none of them.
            int retval_email = 0, retval_browser = 0, retval_mediaplayer = 0, retval_instantmessaging = 0, retval_jvm = 0;

            _Anal_DisplaySCRow.Clear();
            foreach (AppVManifest.SoftwareClient sc in p.PkgAppxManifest.manifest.extensions.SoftwareClientList)
            {
                _Anal_DisplaySCRow.Add(new Anal_DisplaySCRow(sc));
                // The checks run in order Email, Browser, MediaPlayer, InstantMessaging,
                // JavaVirtualMachine, and the first match wins; a client with both an Email and a
                // Browser name counts only as Email.
                if (sc.Email.name != null)                    
                {
                    retval_email++;
                }
                else if (sc.Browser.name != null)
                {
                    retval_browser++;
                }
                else if (sc.MediaPlayer.innerxml != null)
                {
                    retval_mediaplayer++;
                }
                else if (sc.InstantMessaging.innerxml != null)
                {
                    retval_instantmessaging++;
                }
                else if (sc.JavaVirtualMachine.innerxml != null)
                {
                    retval_jvm++;
                }
            }

            // Only the total label gets a tooltip in this method; the per-type labels get text
            // only.
            DISP_SC_EMAILCOUNT.Text = "# Email: " + retval_email.ToString("N0");
            DISP_SC_BROWSERCOUNT.Text = "# Browser: " + retval_browser.ToString("N0");
            DISP_SC_MEDIAPLAYERCOUNT.Text = "# MediaPlayer: " + retval_mediaplayer.ToString("N0");
            DISP_SC_INSTANTMESSAGINGCOUNT.Text = "# InstantMessaging: " + retval_instantmessaging.ToString("N0");
            DISP_SC_JAVAVIRTUALMACHINECOUNT.Text = "# JavaVM: " + retval_jvm.ToString("N0");

            // Bound after the loop so the grid shows every client row added above.
            AVD_SoftClients.ItemsSource = Anal_DisplaySCRow;
            AVD_SoftClients.Items.Refresh();

        }

        /// <summary>
        /// Fills two related sections: side-by-side assemblies from the manifest, and VC++ runtime
        /// files from the earlier runtime analysis.
        /// </summary>
        private void DisplayNewSxSs(PkgItem p)
        {
            DISP_SXS_TotalCount.Text = "Packages: " + p.Archive_NumSxS.ToString("N0");
            DISP_SXS_TotalCount.ToolTip = "The number of SideBySide assemblies detected by the 5.0 SP2 or above Sequencer.  These will be natively deployed as part of\nthe Publish-AppVClientPackage step if not present at the client. The Sequencer detects certain VC++ and MSXML Runtime\nassemblies that require deployment. Each assembly will contain multiple files to be deployed.  For Pre-SP2 packages, the\nclient will perform legacy detection not counted here.";
            _Anal_DisplaySxSRow.Clear();
            // Counts payload files across every assembly; an assembly with a null payload list
            // adds a row but no files.
            int retval_FileCount = 0;
            foreach (AppVManifest.Extension_SxSAssembly sxs in p.PkgAppxManifest.manifest.extensions.SxSAssemblies)
            {
                _Anal_DisplaySxSRow.Add(new Anal_DisplaySxSRow(sxs));
                if (sxs.payloadfiles != null)
                {
                    foreach (AppVManifest.SxS_PayloadFile pf in sxs.payloadfiles)
                    {
                        retval_FileCount++;
                    }
                }
            }

            // These counters read analyzed_vcruntimes, not the manifest, so they reflect whatever
            // that analysis holds when this method runs.
            int retval_Incompat = 0;
            int retval_KnownVuln = 0;
            int retval_x64 = 0;
            int retval_x86 =  0;
            // One file can count as both incompatible and vulnerable.
            foreach (anal_vcRuntimeFile vcf in analyzed_vcruntimes.anal_vcRuntimeFiles)
            {
                if (vcf.Incompatible)
                {
                    retval_Incompat++;
                }
                if (vcf.KnownVulnerability)
                {
                    retval_KnownVuln++;
                }
                // Every file counts as either x64 or x86, so the two counts always add up to the
                // total shown for the runtime files.
                if (vcf.is64bit)
                {
                    retval_x64++;
                }
                else
                {
                    retval_x86++;
                }
            }

            DISP_SXS_FILECOUNT.Text = "Files: " + retval_FileCount.ToString("N0");
            DISP_SXS_FILECOUNT.ToolTip = "The total number of assembly files to be deployed with package publishing unless option to not deploy set.";
            // The runtime total is the size of the analyzed file list itself, not a package
            // counter.
            DISP_VCS_TotalCount.Text = "Files: " + analyzed_vcruntimes.anal_vcRuntimeFiles.Count.ToString("N0");
            DISP_VCS_TotalCount.ToolTip = "The total number of VC++ Runtime files identified in the package.";
            DISP_VCS_x86Count.Text = "x86: " + retval_x86.ToString("N0");
            DISP_VCS_x86Count.ToolTip = "The number of x86 VC++ Runtime files identified in the package.";
            DISP_VCS_x64Count.Text = "x64: " + retval_x64.ToString("N0");
            DISP_VCS_x64Count.ToolTip = "The number of x64 VC++ Runtime files identified in the package.";
            DISP_VCS_INCOMPAT.Text = "Incompatibles:" + retval_Incompat.ToString("N0");
            // The error brush is applied only when there is at least one incompatible file; with
            // zero, the background is left as it was.
            if (0 < retval_Incompat) { DISP_VCS_INCOMPAT.Background = brush_Error; }
            DISP_VCS_INCOMPAT.ToolTip = "Number of VC++ Runtime files that require external deployment.";
            DISP_VCS_SECWARN.Text = "Vulerabilities:" + retval_KnownVuln.ToString("N0");
            // Known vulnerabilities use the warning brush rather than the error brush, again only
            // when the count is above zero.
            if (0 < retval_KnownVuln) { DISP_VCS_SECWARN.Background = brush_Warning; }
            DISP_VCS_SECWARN.ToolTip = "Number of VC++ Runtime files with known vulnerabilities in the package.";

            AVD_SxSs.ItemsSource = Anal_DisplaySxSRow;
            AVD_SxSs.Items.Refresh();

            // The runtime grid binds straight to the analysis list rather than to a separate row
            // list.
            AVD_VCRuntimes.ItemsSource = analyzed_vcruntimes.anal_vcRuntimeFiles;
            AVD_VCRuntimes.Items.Refresh();
        }

        /// <summary>
        /// Splits the analyzed services into two grids, those found in the manifest and those not
        /// found, and shows the start-type and dependency counts held by analyzedServices.
        /// </summary>
        private void DisplayNewSvcs(PkgItem p)
        {
            DISP_SVC_TotalCount.Text = "Services: " + p.Archive_NumServices.ToString("N0");
            DISP_SVC_TotalCount.ToolTip = "The number of virtual services listed in the package.  This includes AutoStart, Demand, and Disabled services.";
            // Both lists are cleared before refilling, so a repeated call does not duplicate rows
            // in either grid.
            _Anal_DisplaySvcRow.Clear();
            _Anal_DisplaySvcUnsupportedRow.Clear();
            foreach (VRegistryService vrs in analyzedServices.VRegistryServiceList)
            {
                // Each analyzed service goes into exactly one of the two lists, chosen by whether
                // it was found in the manifest.
                if (vrs.FoundInManifest)
                {
                    _Anal_DisplaySvcRow.Add(new Anal_DisplaySvcRow(vrs));
                }
                else 
                {
                    // Any service missing from the manifest lands in the unsupported grid and
                    // flags a possible service-account fix.
                    _Anal_DisplaySvcUnsupportedRow.Add(new Anal_DisplaySvcRow(vrs));
                    HavePossibleFixes.HavePossibleServiceAccountsFix = true;
                }
                
            }

            // These counts are fields of analyzedServices, not counted from the loop above.
            DISP_SVC_AUTO.Text = "Automatic: " + analyzedServices.autostart.ToString("N0");
            DISP_SVC_AUTO.ToolTip = "The total number of virtual services set to Automatically Start with the virtual environment.";
            DISP_SVC_MANUAL.Text = "Manual: " + analyzedServices.manual.ToString("N0");
            DISP_SVC_MANUAL.ToolTip = "The total number of virtual services set for Manual Start with the virtual environment.";
            DISP_SVC_DISABLED.Text = "Disabled: " + analyzedServices.disabled.ToString("N0");
            DISP_SVC_DISABLED.ToolTip = "The total number of virtual services set to Dsabled with the virtual environment.";
            DISP_SVC_DEPS.Text = "Dependencies: " + analyzedServices.depcount.ToString("N0");
            DISP_SVC_DEPS.ToolTip = "The total number of dependency services configured in the package.";
            DISP_SVC_IGNORED.Text = "Ignored: " + analyzedServices.Count_ServicesNotLocalMachine.ToString("N0");
            DISP_SVC_IGNORED.ToolTip = "The total number of services ignored due to incorrect service logon accounts (ObjectName).";

            // Both the ignored count and the unsupported grid's label turn to the warning colour
            // when any service was ignored for its logon account.
            if (0 < analyzedServices.Count_ServicesNotLocalMachine) 
            {
                DISP_SVC_IGNORED.Background = brush_Warning;
                AVD_ServicesUnsupportedLabel.Background = brush_Warning;
            }


            AVD_Services.ItemsSource = Anal_DisplaySvcRow;
            AVD_Services.Items.Refresh();

            AVD_ServicesUnsupported.ItemsSource = Anal_DisplaySvcUnsupportedRow;
            AVD_ServicesUnsupported.Items.Refresh();
        }

        /// <summary>
        /// Fills the font grid from the font analysis and shows the total, DelayLoad and
        /// installable counts; the returned flag is never set to true in this method.
        /// </summary>
        private bool DisplayNewFonts(PkgItem p)
        {
            bool retval = false;
            DISP_FONTS_TotalCount.Text = "Total: " + p.Archive_NumFonts.ToString("N0");
            DISP_FONTS_TotalCount.ToolTip = "The number of FONT files contained in the package, whether or not they are installed fonts. Virtual fonts require processing when the\nvirtual environment opens each time.";
            _Anal_DisplayFontRow.Clear();
            // Rows come from analyzed_Fonts rather than from the manifest.
            foreach (AnalyzedFont af in analyzed_Fonts.analyzedfontlist)
            {
                _Anal_DisplayFontRow.Add(new Anal_DisplayFontRow(af));
            }

            DISP_FONTS_DelayLoadCount.Text = "DelayLoad: " + analyzed_Fonts.CountDelayLoad.ToString("N0");
            DISP_FONTS_DelayLoadCount.ToolTip = "The number of FONT files contained in the package marked as \"DelayLoad\"";
            // Installable is the number of analyzed fonts minus those counted as not installed;
            // for example, 5 fonts with 2 not installed show 3.
            DISP_FONTS_SupportedCount.Text = "Installable: " + (analyzed_Fonts.analyzedfontlist.Count - analyzed_Fonts.CountNotInstalled).ToString("N0"); ;
            DISP_FONTS_SupportedCount.ToolTip = "This count excludes font files detected in the package but were not installed.";

            AVD_Fonts.ItemsSource = Anal_DisplayFontRow;
            AVD_Fonts.Items.Refresh();

            return retval;
        }

        /// <summary>
        /// Fills the environment variable grid, splits changes into add/change and delete, and
        /// flags Path changes found by the environment analysis.
        /// </summary>
        private void DisplayNewEnvs(PkgItem p)
        {
            DISP_ENVS_TotalCount.Text = "Total Changes: " + p.Archive_NumEnv.ToString("N0");
            DISP_ENVS_TotalCount.ToolTip = "The number of environment variables defined inside the package.";
            int retval_include = 0;
            int retval_exclude = 0;
            _Anal_DisplayEnvRow.Clear();
            foreach (AppVManifest.EnvironmentVariableChange envChange in p.PkgAppxManifest.manifest.extensions.EnvironmentVarChanges)
            {
                _Anal_DisplayEnvRow.Add(new Anal_DisplayEnvRow(envChange));
                // Every change counts under exactly one heading: an include is an add or change,
                // anything else is a delete.
                if (envChange.isInclude)
                {
                    retval_include++;
                }
                else
                {
                    retval_exclude++;
                }
            }
            DISP_ENVS_IncludeCount.Text = "Add/Change: " + retval_include.ToString("N0");
            DISP_ENVS_IncludeCount.ToolTip = "Number of new or changed environment variables.  Whether system or user oriented, they are effectively user inside the virtual environment.";
            DISP_ENVS_DeleteCount.Text = "Delete: " + retval_exclude.ToString("N0");
            DISP_ENVS_DeleteCount.ToolTip = "Number of removed environment variables.  Whether system or user oriented, they are effectively hide any native user or system variable inside the virtual environment.";

            AVD_EnvVars.ItemsSource = Anal_DisplayEnvRow;
            AVD_EnvVars.Items.Refresh();

            // Reads analyzed_envvars, so a Path change is flagged only if that analysis has
            // already recorded one.
            if (0 < analyzed_envvars.anal_PathChange.Count)
            {
                DISP_ENVS_IncludeCount.Background = brush_Interesting;
                // Appends to the tooltip set above; because that tooltip is first reset with "=",
                // repeated calls do not pile up the extra sentence.
                DISP_ENVS_IncludeCount.ToolTip += "\n\nChanges include a change to the Path Variable, moving this to an AppPath is preferred.";
                AVN_ENV.Background = brush_Interesting;
                AVN_ENV.ToolTip = "Changes include a change to the Path Variable, moving this to an AppPath is preferred.";
                HavePossibleFixes.HavePossibleEnvFix = true;
            }

        }

        /// <summary>
        /// Shows the named kernel object isolation setting and lists any object names excluded from
        /// isolation.
        /// </summary>
        private void DisplayNewObjects(PkgItem p)
        {
            // The tooltip is reset here before the branches below append to it, so the order of
            // these statements matters.
            DISP_OBJS_CONFIG.ToolTip = "The overall configuration setting for named kernel objects in this package.";
            // No NoIsolate element means every named object is isolated.
            if (null != p.PkgAppxManifest.manifest.extensions.ObjectsExtension.NoIsolate)
            {
                // Isolation counts as disabled only when the single name is "*"; names "*" and
                // "Foo" together show as Partial Isolation, because the count is 2.
                if (1 == p.PkgAppxManifest.manifest.extensions.ObjectsExtension.NoIsolate.names.Count &&
                    p.PkgAppxManifest.manifest.extensions.ObjectsExtension.NoIsolate.names[0].Equals("*"))
                {
                    DISP_OBJS_CONFIG.Text = "Isolation Disabled";
                    DISP_OBJS_CONFIG.ToolTip += " Renaming of kernel named objects will not be performed.";
                }
                else
                {
                    DISP_OBJS_CONFIG.Text = "Partial Isolation";
                    DISP_OBJS_CONFIG.ToolTip += " Renaming of kernel named objects will not be performed on certain objects.";
                }
            }
            else
            {
                DISP_OBJS_CONFIG.Text = "Isolate All";
                DISP_OBJS_CONFIG.ToolTip += " Renaming of kernel named objects will be performed (except for client registry based exclusions).";
            }

            // The object extension grid always gets exactly one row, for the manifest's
            // ObjectsExtension.
            _Anal_DisplayObjExtRow.Clear();
            _Anal_DisplayObjExtRow.Add(new Anal_DisplayObjExtRow(p.PkgAppxManifest.manifest.extensions.ObjectsExtension));
            _Anal_DisplayObjExtNameRow.Clear();
            // Without NoIsolate the name list stays empty, so the grid shows no names.
            if (null != p.PkgAppxManifest.manifest.extensions.ObjectsExtension.NoIsolate)
            {
                foreach (string name in p.PkgAppxManifest.manifest.extensions.ObjectsExtension.NoIsolate.names)
                {
                    _Anal_DisplayObjExtNameRow.Add(name);
                }
            }
            // The AVD_Objs grid binds to the name list, not to the single object extension row
            // built above.
            AVD_Objs.ItemsSource = Anal_DisplayObjExtNameRow;
            AVD_Objs.Items.Refresh();

        }
    }
}
