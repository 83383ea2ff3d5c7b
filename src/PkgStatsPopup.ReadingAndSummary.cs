/*
 * Reads a package archive's virtual registry files and fills the summary, size, configuration and
 * issue panels of the statistics window. Read_VRegistry opens the archive with SharpZipLib and
 * adds counts and tooltip text from Registry.dat and Registry64.dat into the window's count and
 * list fields. DisplayNewExtraCounts later shows those fields, so the reading must come first.
 * DisplayNewSumary runs the display methods in a fixed order, and each writes text and tooltips to
 * named controls from a PkgItem and from analysis objects held by the window. The methods here
 * only set backgrounds, with the warning, error or interesting brush; they do not clear them.
 */
using AppV_Manage.Analyzer;
using AppV_Manage.AppVManifest;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.IO;
using System.Windows;

namespace AppV_Manage
{
    /// <summary>
    /// Interaction logic for PkgStatsPopup.xaml
    /// </summary>
    /// 

    public partial class PkgStatsPopup : Window
    {
        /// <summary>
        /// Resets the registry counts and lists, then walks every entry of the zip at FilePathName
        /// and parses the two registry files it recognizes. Counts from both files are summed into
        /// the same fields. Each list is filled by the root key's enumerate methods with a "Native"
        /// or "Wow6432" label, or replaced by a placeholder once its count reaches 30. Any
        /// exception, including one from opening the file, is swallowed. The fields then keep
        /// whatever was gathered before it, so an archive that cannot be opened leaves all counts
        /// at zero and all lists empty.
        /// </summary>
        private void Read_VRegistry(string FilePathName)
        {
            try
            {
                // The counts and lists are cleared first because both registry files add to them;
                // without this a second call would add onto the totals of the previous package.
                Count_RegMergeKeys = 0;
                Count_RegOverrideKeys = 0;
                Count_RegDeletionKeys = 0;
                Count_RegValues = 0;
                Count_RegDeletionValues = 0;
                ListOfDeletionKeys = "";
                ListOfDeletionValues = "";
                ListOfOverrideKeys = "";
                ListOfMergeKeys = "";
                ListOfNormalValues = "";
                // The using block disposes the ZipFile, which releases the archive when the loop
                // ends or when an exception leaves the block.
                using (ZipFile zip = new ZipFile(FilePathName))
                {
                    // Every entry is visited even after both registry files have been found, since
                    // the loop has no early exit.
                    foreach (ZipEntry ze in zip)
                    {
                        // Directory entries are skipped; only file entries are compared by name.
                        if (ze.IsFile)
                        {
                            // The comparison is on the whole upper-cased entry name. Only an entry
                            // named exactly Registry.dat, in any letter case and with no folder
                            // prefix, matches; a file of that name inside a folder is passed over.
                            if (ze.Name.ToUpper().Equals(@"REGISTRY.DAT"))
                            {
                                // The parsed file is kept in RegdFile_SeqNative, replacing any
                                // file parsed on an earlier call.
                                RegdFile_SeqNative = new RegDatFile(zip, ze);
                                if (RegdFile_SeqNative != null)
                                {
                                    Count_RegMergeKeys += RegdFile_SeqNative.Count_OfMergeKeys;
                                    Count_RegOverrideKeys += RegdFile_SeqNative.Count_OfOverrideKeys;
                                    Count_RegDeletionKeys += RegdFile_SeqNative.Count_OfDeletionKeys;
                                    Count_RegValues += RegdFile_SeqNative.Count_OfValues;
                                    Count_RegDeletionValues += RegdFile_SeqNative.Count_OfDeletionValues;

                                    // The limit is tested on the running total after this file's
                                    // counts are added. With 35 deletion keys, for example, the
                                    // list becomes just the placeholder text instead of a tooltip
                                    // naming every key.
                                    if (Count_RegDeletionKeys < 30)
                                    {
                                        // The current list is passed in and the returned string
                                        // replaces it; since the list was cleared above, this is
                                        // the first text the deletion-key list receives.
                                        ListOfDeletionKeys = RegdFile_SeqNative.RootKey.EnumerateDeletedKeys("Native", ListOfDeletionKeys);
                                    }
                                    else
                                    {
                                        // On the Native pass the placeholder replaces the list
                                        // outright, while the Wow6432 pass below appends it after
                                        // a newline.
                                        ListOfDeletionKeys = "[Too many to display as tooltip]";
                                    }

                                    if (Count_RegDeletionValues < 30)
                                    {
                                        ListOfDeletionValues = RegdFile_SeqNative.RootKey.EnumerateDeletedValues("Native", ListOfDeletionValues);
                                    }
                                    else
                                    {
                                        ListOfDeletionValues = "[Too many to display as tooltip]";
                                    }

                                    if (Count_RegOverrideKeys < 30)
                                    {
                                        ListOfOverrideKeys = RegdFile_SeqNative.RootKey.EnumerateOverrideKeys("Native", ListOfOverrideKeys);
                                    }
                                    else
                                    {
                                        ListOfOverrideKeys = "[Too many to display as tooltip]";
                                    }

                                    if (Count_RegMergeKeys < 30)
                                    {
                                        ListOfMergeKeys = RegdFile_SeqNative.RootKey.EnumerateMergeKeys("Native", ListOfMergeKeys);
                                    }
                                    else
                                    {
                                        ListOfMergeKeys = "[Too many to display as tooltip]";
                                    }

                                    if (Count_RegValues < 30)
                                    {
                                        ListOfNormalValues = RegdFile_SeqNative.RootKey.EnumerateNormalValues("Native", ListOfNormalValues);
                                    }
                                    else
                                    {
                                        ListOfNormalValues = "[Too many to display as tooltip]";
                                    }
                                }
                            }
                            else
                            if (ze.Name.ToUpper().Equals(@"REGISTRY64.DAT"))
                            {
                                // Registry64.dat is parsed into the separate RegdFile_SeqWow field
                                // and labelled "Wow6432" below. Its counts are added onto the same
                                // totals as Registry.dat, in whichever order the zip lists the two
                                // files.
                                RegdFile_SeqWow = new RegDatFile(zip, ze);
                                if (RegdFile_SeqWow != null)
                                {
                                    Count_RegMergeKeys += RegdFile_SeqWow.Count_OfMergeKeys;
                                    Count_RegOverrideKeys += RegdFile_SeqWow.Count_OfOverrideKeys;
                                    Count_RegDeletionKeys += RegdFile_SeqWow.Count_OfDeletionKeys;
                                    Count_RegValues += RegdFile_SeqWow.Count_OfValues;
                                    Count_RegDeletionValues += RegdFile_SeqWow.Count_OfDeletionValues;

                                    // The totals now include both files, so the threshold covers
                                    // the pair. For example, 20 deletion keys in Registry.dat and
                                    // 15 in Registry64.dat give 35: the Native list stays as built
                                    // and the placeholder is appended on a new line.
                                    if (Count_RegDeletionKeys < 30)
                                    {
                                        // Here the returned text is appended with += rather than
                                        // assigned, and the existing list is also passed in as the
                                        // argument.
                                        ListOfDeletionKeys += RegdFile_SeqWow.RootKey.EnumerateDeletedKeys(@"Wow6432", ListOfDeletionKeys);
                                    }
                                    else
                                    {
                                        ListOfDeletionKeys += "\n[Too many to display as tooltip]";
                                    }

                                    if (Count_RegDeletionValues < 30)
                                    {
                                        ListOfDeletionValues += RegdFile_SeqWow.RootKey.EnumerateDeletedValues(@"Wow6432", ListOfDeletionValues);
                                    }
                                    else
                                    {
                                        ListOfDeletionValues += "\n[Too many to display as tooltip]";
                                    }

                                    if (Count_RegOverrideKeys < 30)
                                    {
                                        ListOfOverrideKeys += RegdFile_SeqWow.RootKey.EnumerateOverrideKeys(@"Wow6432", ListOfOverrideKeys);
                                    }
                                    else
                                    {
                                        ListOfOverrideKeys += "\n[Too many to display as tooltip]";
                                    }

                                    if (Count_RegMergeKeys < 30)
                                    {
                                        ListOfMergeKeys += RegdFile_SeqWow.RootKey.EnumerateMergeKeys(@"Wow6432", ListOfMergeKeys);
                                    }
                                    else
                                    {
                                        ListOfMergeKeys += "\n[Too many to display as tooltip]";
                                    }

                                    if (Count_RegValues < 30)
                                    {
                                        // Unlike the other four lists, normal values get an
                                        // explicit newline between the existing text and the
                                        // Wow6432 result.
                                        ListOfNormalValues = ListOfNormalValues + "\n" + RegdFile_SeqWow.RootKey.EnumerateNormalValues(@"Wow6432", ListOfNormalValues);
                                    }
                                    else
                                    {
                                        ListOfNormalValues += "\n[Too many to display as tooltip]";
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Builds an AnalyzePackageHistory from the .appv path and stores it in
        /// AnalOfPackageHistory, replacing any earlier analysis. An exception from that constructor
        /// reaches the caller, as there is no catch here.
        /// </summary>
        private void Read_PackageHistory(string AppVFilePathName)
        {
            AnalOfPackageHistory = new AnalyzePackageHistory(AppVFilePathName);
        }


        /// <summary>
        /// Fills every summary panel for package p in a fixed order. The four flags go only to
        /// DisplayNewSummaryCounts, where they decide which of its counts get a warning or error
        /// colour.
        /// </summary>
        public void DisplayNewSumary(PkgItem p, bool warnFTAs, bool warnShortcuts, bool warnCOM, bool warnFonts)
        {
            // DisplayNewExtraCounts, further down this sequence, shows the registry fields, so
            // Read_VRegistry should already have run for this package.
            DisplayNewSummaryCounts(p, warnFTAs, warnShortcuts, warnCOM, warnFonts);
            DisplayNewSummarySizes(p);
            DisplayNewSummaryConfigurations(p);
            DisplayNewExtraCounts(p);
            DisplayNewUnsupporteds();
            DisplayInterestingButSupporteds();
        }

        /// <summary>
        /// Sets each publishing-related count from p or from the window's analysis results, each
        /// with a tooltip explaining it. The caller's flags colour Shortcuts and FTAs with the
        /// error brush and COM and Fonts with the warning brush. The other colours are decided here
        /// from row warnings and analysis counts.
        /// </summary>
        public void DisplayNewSummaryCounts(PkgItem p, bool WarnFTAs, bool WarnShortcuts, bool WarnCOM, bool WarnFonts)
        {
            // The "N0" format adds group separators and no decimals, so 1234 shows as "1,234"
            // under a culture that groups with commas.
            AVN_Apps.Text = p.Archive_NumAppIDs.ToString("N0");
            AVN_Apps.ToolTip = "The total number of ApplicationIds found in the package.";
            // The flag becomes true if any application row or non-application row has non-empty
            // warnings; both loops check every row without stopping early.
            bool aWarningAppsAttached = false;
            foreach (Anal_DisplayApplicationRow anal_DisplayApplicationRow in _Anal_DisplayApplicationRow)
            {
                if (anal_DisplayApplicationRow.mywarnings.Length > 0)
                {
                    aWarningAppsAttached = true;
                }
            }

            foreach (Anal_DisplayNonApplicationRow anal_DisplayNonApplicationRow in _Anal_DisplayNonApplicationRow)
            {
                if (anal_DisplayNonApplicationRow.mywarnings.Length > 0)
                {
                    aWarningAppsAttached = true;
                }
            }

            if (aWarningAppsAttached)
            {
                AVN_Apps.Background = brush_Warning;
                // The elevation note is appended to the tooltip set above, so the tooltip keeps
                // its general description.
                AVN_Apps.ToolTip += " One or more exes (including those without AppIDs) have manifests with Administrator or UIAccess elevation.";
            }

            AVN_Shortcuts.Text = p.Archive_NumShortcuts.ToString("N0");
            AVN_Shortcuts.ToolTip = "The total number of Shortcut lnk objects defined in the package. These are exposable via publishing.";
            if (WarnShortcuts == true)
            {
                AVN_Shortcuts.Background = brush_Error;
            }

            // The FTA count comes from the window's nTotalFTAProgIdItems field, not from p like
            // the counts around it.
            AVN_FTA.Text = nTotalFTAProgIdItems.ToString("N0");
            AVN_FTA.ToolTip = "The total number of File Type Association/ProgID objects exposable via publishing.";
            if (WarnFTAs == true)
            {
                AVN_FTA.Background = brush_Error;
            }

            AVN_URL.Text = p.Archive_NumProto.ToString("N0");
            AVN_URL.ToolTip = "The total number of URL Protocol Handlers exposable via publishing.";
            // Each URL protocol name from the manifest extensions is appended on its own indented
            // tooltip line, so the tooltip grows with the number of protocols.
            foreach (AppV_Manage.AppVManifest.UrlProtocol u in p.PkgAppxManifest.manifest.extensions.UrlProtocolList)
            {
                AVN_URL.ToolTip += "\n    " + u.name;
            }

            // The browser plug-in count is the number of rows built for display, not a value read
            // from p.
            AVN_BPL.Text = _Anal_DisplayBplRow.Count.ToString("N0");
            AVN_BPL.ToolTip = "The total number of Browser Plug-Ins exposable via publishing.";
            bool aWarningAppsAttached2 = false;
            foreach (Anal_DisplayBplRow anal_DisplayBplRow in _Anal_DisplayBplRow)
            {
                if (anal_DisplayBplRow.mywarnings.Length > 0)
                {
                    aWarningAppsAttached2 = true;
                }
            }

            // The warning colour applies if any plug-in row has warnings or any of the four
            // browser-extension issue counts is above zero. A package with no flagged rows can
            // therefore still be marked by its extension analysis.
            if (aWarningAppsAttached2 || (analyzed_browserExtensions.Count_BrowserExtensionsExtenallyPublishedBadly > 0 || analyzed_browserExtensions.Count_BrowserExtensionsInternalOnly > 0 || analyzed_browserExtensions.Count_BrowserIssuesOverides > 0 || analyzed_browserExtensions.Count_BrowserIssuesDeletions > 0))
            {
                AVN_BPL.Background = brush_Warning;
            }

            // ActiveX, shell extension and COM counts come straight from p; of these only COM can
            // be coloured, and only through the WarnCOM flag.
            AVN_AX.Text = p.Archive_NumActiveX.ToString("N0");
            AVN_AX.ToolTip = "The total number of ActiveX Plug-In Objects exposable via publishing.";
            AVN_SHEX.Text = p.Archive_NumShellEx.ToString("N0");
            AVN_SHEX.ToolTip = "The total number of ShellExtensions exposable via publishing.";
            AVN_COM.Text = p.Archive_NumCom.ToString("N0");
            AVN_COM.ToolTip = "The total number of exposable COM objects defined in the package.";
            if (WarnCOM == true)
            {
                AVN_COM.Background = brush_Warning;
            }

            // Application capabilities, App Paths and software clients are shown without any
            // colouring.
            AVN_AC.Text = p.Archive_NumApplicationCapabilities.ToString("N0");
            AVN_AC.ToolTip = "The total number of ApplicationCapabilities registrations defined in the package.";
            AVN_AP.Text = p.Archive_NumAppPaths.ToString("N0");
            AVN_AP.ToolTip = "The total number of AppPath registrations defined in the package.  Affects search and package internal paths.";
            AVN_SWC.Text = p.Archive_NumSoftwareClients.ToString("N0");
            AVN_SWC.ToolTip = "The total number of SoftwareClient registrations defined in the package.  These replace OS registered equivalents.";

            // Shown as "SxS count-VC++ runtime files", so 2 SxS packages and 5 runtime files give
            // "2-5".
            AVN_SXS.Text = p.Archive_NumSxS.ToString("N0") + "-" + analyzed_vcruntimes.anal_vcRuntimeFiles.Count.ToString("N0");
            bool aWarningAppsAttached3 = false;
            bool aErrorAppsAttached = false;
            // Every runtime file is checked: one incompatible file is enough for an error, and one
            // with a known vulnerability is enough for a warning.
            foreach (AppV_Manage.Analyzer.anal_vcRuntimeFile a in analyzed_vcruntimes.anal_vcRuntimeFiles)
            {
                if (a.Incompatible == true)
                {
                    aErrorAppsAttached = true;
                }

                if (a.KnownVulnerability == true)
                {
                    aWarningAppsAttached3 = true;
                }
            }

            // Error takes precedence, so a package with both an incompatible and a vulnerable
            // runtime file gets only the error colour.
            if (aErrorAppsAttached == true)
            {
                AVN_SXS.Background = brush_Error;
            }
            else if (aWarningAppsAttached3 == true)
            {
                AVN_SXS.Background = brush_Warning;
            }

            AVN_SXS.ToolTip = "The total number of 'SxS packages'-'VC++ Runtime files' defined in the package. SxS are deployed during publishing.";

            AVN_SVC.Text = p.Archive_NumServices.ToString("N0");
            AVN_SVC.ToolTip = "The total number of virtual services defined for use internal to the virtual environment of the package.";
            // The warning colour applies when the services analysis reports a non-zero
            // Count_ServicesNotLocalMachine.
            if (analyzedServices.Count_ServicesNotLocalMachine > 0)
            {
                AVN_SVC.Background = brush_Warning;
            }

            AVN_FONT.Text = p.Archive_NumFonts.ToString("N0");
            AVN_FONT.ToolTip = "The total number of fonts defined for use internal to the virtual environment of the package.";
            if (WarnFonts == true)
            {
                AVN_FONT.Background = brush_Warning;
            }

            AVN_ENV.Text = p.Archive_NumEnv.ToString("N0");
            AVN_ENV.ToolTip = "The total number of environment variable changes to be applied internal to the virtual environment of the package.";

            // Shows the manifest's object count as a plain number; the tooltip describes what the
            // values 0 and 1 usually mean.
            AVN_OBJ.Text = p.Archive_NumObjects.ToString("N0");
            AVN_OBJ.ToolTip = "The total number of kernel named objects package exclusions which may not be renamed internal to the virtual environment.  Typically a value of 1 indicates all are excluded, a value of 0 means that only those registered at the client are excluded.";

            // find number of scripts
            int scriptCount = 0;
            // Counts which script slots in the manifest are present, not how many commands each
            // holds. There are up to four machine slots and six user slots, for a maximum of ten,
            // and a null MachineScripts or UserScripts section adds nothing.
            if (p.PkgAppxManifest.manifest.MachineScripts is not null)
            {
                if (p.PkgAppxManifest.manifest.MachineScripts.add is not null)
                {
                    scriptCount++;
                }

                if (p.PkgAppxManifest.manifest.MachineScripts.publish is not null)
                {
                    scriptCount++;
                }

                if (p.PkgAppxManifest.manifest.MachineScripts.remove is not null)
                {
                    scriptCount++;
                }

                if (p.PkgAppxManifest.manifest.MachineScripts.unpublish is not null)
                {
                    scriptCount++;
                }
            }

            if (p.PkgAppxManifest.manifest.UserScripts is not null)
            {
                if (p.PkgAppxManifest.manifest.UserScripts.publish is not null)
                {
                    scriptCount++;
                }

                if (p.PkgAppxManifest.manifest.UserScripts.unpublish is not null)
                {
                    scriptCount++;
                }

                if (p.PkgAppxManifest.manifest.UserScripts.startvirtualenvironment is not null)
                {
                    scriptCount++;
                }

                if (p.PkgAppxManifest.manifest.UserScripts.terminatevirtualenvironment is not null)
                {
                    scriptCount++;
                }

                if (p.PkgAppxManifest.manifest.UserScripts.startprocess is not null)
                {
                    scriptCount++;
                }

                if (p.PkgAppxManifest.manifest.UserScripts.exitprocess is not null)
                {
                    scriptCount++;
                }
            }

            AVN_SCRIPT.Text = scriptCount.ToString("N0");
            AVN_SCRIPT.ToolTip = "The total number of scripts defined internal to the manifest (independent of those in Configuration.xml files).";
        }

        /// <summary>
        /// Shows each stored part's compressed size, uncompressed size and the ratio of the two,
        /// dividing uncompressed by compressed. Registry64, PackageHistory and SequencerTemplate
        /// check for a zero compressed size first, since these parts can be absent. Registry64 and
        /// the template then show "n/a", while history shows a ratio of 1.
        /// </summary>
        public void DisplayNewSummarySizes(PkgItem p)
        {

            //  Display basic sizes

            // App-V Archive Size
            AVS_Arch1.Text = p.Archive_Size.ToString("N0");
            AVS_Arch1.ToolTip = "Size of the compressed .AppV file.";
            AVS_Arch2.Text = p.Archive_SizeUncompressed.ToString("N0");
            AVS_Arch2.ToolTip = "Size if the AppV file were decompressed.";
            // The cast to double makes this a floating-point division, so 300,000 uncompressed
            // over 100,000 compressed shows "3.00 to 1" with its fraction kept for the N2 format.
            double Ratio1 = p.Archive_SizeUncompressed / (double)p.Archive_Size;
            AVS_Arch3.Text = Ratio1.ToString("N2") + " to 1";

            // Central Directory size
            AVS_CD1.Text = p.Archive_CentralDirectorySize.ToString("N0");
            AVS_CD1.ToolTip = "Size of the Central Directory inside the Archive. This directory lists all files inside the archive. It is not compressed in App-V.";
            // Both central directory columns show the same stored value and the ratio is fixed at
            // "1 to 1", as no separate uncompressed size is read.
            AVS_CD2.Text = p.Archive_CentralDirectorySize.ToString("N0");
            AVS_CD2.ToolTip = "Size of the Central Directory inside the Archive. As App-V does not compress the Central Directory, it is the same.";
            AVS_CD3.Text = "1 to 1";

            // BlockMap size
            AVS_BM1.Text = p.Archive_BlockMapCompressed.ToString("N0");
            AVS_BM1.ToolTip = "Size of the AppXBlockMap.xml file inside the package. It provides mapping of internal file offsets to the appropriate compression block,"
                + " enabling streaming of portions of a file. This file must be read in by the App-V Client and information retained in memory while the package is open.";

            AVS_BM2.Text = p.Archive_BlockMapUnCompressed.ToString("N0");
            AVS_BM2.ToolTip = "Uncompressed size of the BlockMap.";
            double Ratio2 = p.Archive_BlockMapUnCompressed / (double)p.Archive_BlockMapCompressed;
            AVS_BM3.Text = Ratio2.ToString("N2") + " to 1";


            // StreamMap size
            AVS_SM1.Text = p.Archive_StreamMapCompressed.ToString("N0");
            AVS_SM1.ToolTip = "Size of the StreamMap.xml file inside the package. It provides information of assets required to be streamed as part of"
                + " the Primary Block (at Add-AppVClientPackage time) or Publishing Block (at Publish-AppVClientPackage time).";
            AVS_SM2.Text = p.Archive_StreamMapUnCompressed.ToString("N0");
            AVS_SM2.ToolTip = "Uncompressed size of the StreamMap.";
            double Ratio3 = p.Archive_StreamMapUnCompressed / (double)p.Archive_StreamMapCompressed;
            AVS_SM3.Text = Ratio3.ToString("N2") + " to 1";

            // Manifest size
            AVS_AxM1.Text = p.Archive_ManifestCompressed.ToString("N0");
            AVS_AxM1.ToolTip = "Size of the AppXManifest.xml file inside the package. It is an App-V specific XML file providing information to the client on"
                + " package extensions, and is used when a dynamic configuration file is not applied.";
            AVS_AxM2.Text = p.Archive_ManifestUnCompressed.ToString("N0");
            AVS_AxM2.ToolTip = "Uncompressed size of the AppXManifest.";
            double Ratio4 = p.Archive_ManifestUnCompressed / (double)p.Archive_ManifestCompressed;
            AVS_AxM3.Text = Ratio4.ToString("N2") + " to 1";

            // Registry size
            AVS_Reg1.Text = p.Archive_RegistryCompressed.ToString("N0");
            AVS_Reg1.ToolTip = "Size of the Registry.DAT file inside the package. ";
            // When the file is present, its compressed size is also repeated inside the tooltip.
            if (p.Archive_RegistryCompressed != 0)
            {
                AVS_Reg1.ToolTip += "\nThe Registry.Dat file is " + p.Archive_RegistryCompressed.ToString("N0") + " bytes.";
            }

            AVS_Reg2.Text = p.Archive_RegistryUnCompressed.ToString("N0");
            AVS_Reg2.ToolTip = "Uncompressed size of the Registry.DAT.";
            double Ratio5 = p.Archive_RegistryUnCompressed / (double)p.Archive_RegistryCompressed;
            AVS_Reg3.Text = Ratio5.ToString("N2") + " to 1";
            AVS_Reg641.Text = p.Archive_Registry64Compressed.ToString("N0");
            AVS_Reg641.ToolTip = "Size of the Registry64.DAT file inside the package, if present. ";
            if (p.Archive_Registry64Compressed != 0)
            {
                AVS_Reg641.ToolTip += "\nThe Registry64.Dat file is " + p.Archive_Registry64Compressed.ToString("N0") + " bytes.";
            }

            AVS_Reg642.Text = p.Archive_Registry64UnCompressed.ToString("N0");
            AVS_Reg642.ToolTip = "Uncompressed size of the Registry64.dat.";
            // A zero compressed size means the package has no Registry64.dat, so no ratio is
            // computed and "n/a" is shown.
            if (p.Archive_Registry64Compressed > 0)
            {
                double Ratio6 = p.Archive_Registry64UnCompressed / (double)p.Archive_Registry64Compressed;
                AVS_Reg643.Text = Ratio6.ToString("N2") + " to 1";
            }
            else
            {
                AVS_Reg643.Text = "n/a";
            }

            // FilesystemMetadata size
            AVS_Meta1.Text = p.Archive_FilesystemMetadataCompressed.ToString("N0");
            AVS_Meta1.ToolTip = "Size of the FilesystemMetadataCompressed.xml file inside the package. It contains XML information that enhances the file system data located in the Central\n" +
                "Archive. It contains a list of additional empty folders, and a list of folders (either in the central directory or empty\nlist) that are marked 'opaque' (override local).";
            AVS_Meta2.Text = p.Archive_FilesystemMetadataUnCompressed.ToString("N0");
            AVS_Meta2.ToolTip = "Uncompressed size of the FilesystemMetadata.xml file.";
            double Ratio7 = p.Archive_FilesystemMetadataUnCompressed / (double)p.Archive_FilesystemMetadataCompressed;
            AVS_Meta3.Text = Ratio7.ToString("N2") + " to 1";


            // package history
            AVS_PH1.Text = p.Archive_PackageHistoryCompressed.ToString("N0");
            AVS_PH1.ToolTip = "Size of the PackageHistory.xml file inside the package. It contains XML information that identifies users and machines used in the sequencing"
                + " of this package and all 'ActiveUpdate' versions, cpatured automatically by the sequencer.";
            // When history was loaded, each history item adds a tooltip line with its time,
            // sequencer user, sequencer version and Windows version.
            if (p.PkgHist != null)
            {
                foreach (PackageHistoryItem phi in p.PkgHist.HistoryItems)
                {
                    AVS_PH1.ToolTip += "\n Date=" + phi.Time + " by " + phi.SequencerUser + " on SeqVersion" + phi.SequencerVersion + " os=" + phi.WindowsVersion;
                }
            }

            AVS_PH2.Text = p.Archive_PackageHistoryUnCompressed.ToString("N0");
            AVS_PH2.ToolTip = "Uncompressed size of the PackageHistory.xml file.";
            double Ratio8;
            // With no history file the ratio is shown as "1.00 to 1" rather than "n/a".
            if (p.Archive_PackageHistoryCompressed != 0)
            {
                Ratio8 = p.Archive_PackageHistoryUnCompressed / (double)p.Archive_PackageHistoryCompressed;
            }
            else
            {
                Ratio8 = 1;
            }

            AVS_PH3.Text = Ratio8.ToString("N2") + " to 1";

            // SequencerTemplate size
            AVS_Template1.Text = p.Archive_SequencerTemplateCompressed.ToString("N0");
            AVS_Template1.ToolTip = "Size of the SequencerTemplate.appvt file inside the package (if present). It contains a custom sequencer template that is cpatured"
                + " automatically by the sequencer. It is automatically used on updates to this package.";
            AVS_Template2.Text = p.Archive_SequencerTemplateUnCompressed.ToString("N0");
            AVS_Template2.ToolTip = "Uncompressed size of the SequencerTemplate.appvt file.";

            // As with Registry64, a package with no template file shows "n/a" instead of a ratio.
            if (p.Archive_SequencerTemplateCompressed != 0)
            {
                double Ratio9 = p.Archive_SequencerTemplateUnCompressed / (double)p.Archive_SequencerTemplateCompressed;
                AVS_Template3.Text = Ratio9.ToString("N2") + " to 1";
            }
            else
            {
                AVS_Template3.Text = "n/a";
            }
        }

        /// <summary>
        /// Shows the package's configuration settings, read from the manifest as the report's
        /// settings page reads them. A Default COM mode is shown as Isolated.
        /// </summary>
        public void DisplayNewSummaryConfigurations(PkgItem p)
        {
            // Every setting below comes from the manifest's extensions configuration, properties
            // or prerequisites, apart from the object mode, which is copied from another control.
            AppVManifest.ExtensionsConfiguration ec = p.PkgAppxManifest.manifest.extensionsconfiguration;
            // For example, a manifest with Default mode shows "Isolated", while Integrated or Off
            // show the enum name as is.
            AVC_ComMode.Text = (ec.com_mode == AppVManifest.COMMode.Default) ? "Isolated" : ec.com_mode.ToString();
            AVC_ComMode.ToolTip = "The COM Mode of the package. Isolated spoofs GUIDs inside the virtual COM server, Integrated does not, Off disables virtual COM.";
            // The InProc and OutOfProc publishing flags only take effect in Integrated mode.
            AVC_ComInProc.Text = (ec.com_mode == AppVManifest.COMMode.Integrated) ? ec.inprocessenabled.ToString() : "n/a";
            AVC_ComInProc.ToolTip = "In Integrated COM mode, whether In-process COM objects are published and available externally.";
            AVC_ComOutProc.Text = (ec.com_mode == AppVManifest.COMMode.Integrated) ? ec.outofprocessenabled.ToString() : "n/a";
            AVC_ComOutProc.ToolTip = "In Integrated COM mode, whether OutOf-process COM objects are published and available externally.";
            // The kernel-object mode follows the same rule as the Objects panel.
            AVC_ObjMode.Text = DISP_OBJS_CONFIG.Text;
            AVC_ObjMode.ToolTip = DISP_OBJS_CONFIG.ToolTip;
            // The VFS write mode text is shown exactly as stored in the manifest properties, with
            // no mapping.
            AVC_VFSWRITE.Text = p.PkgAppxManifest.manifest.properties.FullVFSWriteMode;
            AVC_VFSWRITE.ToolTip = "The VFS Write Mode. The default setting redirects writes to VFS files into the user profile using Copy-On-Write; the advanced setting allows the user to overwrite non-binary files.";
            // Only a value longer than one character is shown; a null, empty or single-character
            // value shows "Not specified".
            if (p.PkgAppxManifest.manifest.properties.AppVInProcExt != null && p.PkgAppxManifest.manifest.properties.AppVInProcExt.Length > 1)
                AVC_InProcExt.Text = p.PkgAppxManifest.manifest.properties.AppVInProcExt;
            else
                AVC_InProcExt.Text = "Not specified";
            AVC_InProcExt.ToolTip = "The InProcessExt Mode (only set in Office2013).";
            // SequencedOnX64 being true restricts the package to x64 clients; otherwise both
            // bitnesses are allowed.
            AVC_Bitness.Text = p.PkgAppxManifest.manifest.prerequisites.SequencedOnX64 ? "x64 Clients Only" : "x86/x64 Clients allowed";
            AVC_Bitness.ToolTip = "A package sequenced on x64 may only be used on x64 clients.";
            AVC_OsMinimum.Text = p.PkgAppxManifest.manifest.prerequisites.OsMinVersion;
            AVC_OsMinimum.ToolTip = "The minimum client OS version the package requires.";
            AVC_OsLimited.Text = p.PkgAppxManifest.manifest.prerequisites.AllOsAreOK ? "All OS Versions OK" : "Limited";
            AVC_OsLimited.ToolTip = "Whether the package is limited to a list of target client OS versions (listed in the report).";
            // The template's presence is judged by a non-zero compressed size, the same test
            // DisplayNewSummarySizes uses for its ratio.
            AVC_CustomTemplate.Text = (p.Archive_SequencerTemplateCompressed != 0) ? "Yes" : "No";
            AVC_CustomTemplate.ToolTip = "Whether the package holds a SequencerTemplate.appvt, which is used automatically on updates to this package.";
        }

        /// <summary>
        /// Shows the file, registry and .NET counts. Each registry count carries the matching list
        /// gathered by Read_VRegistry as its tooltip.
        /// </summary>
        public void DisplayNewExtraCounts(PkgItem p)
        {
            // Shows archive structure counts from p and the registry and .NET counts held by the
            // window; the registry figures belong to whichever archive Read_VRegistry last read.
            AVS_CDEntries.Text = p.Archive_NumberEntries.ToString("N0");
            AVS_CDEntries.ToolTip = "The number of entries (files and folders) in the Central Directory of the archive.";
            AVS_FldrsEmpty.Text = p.Archive_NumEmptyDirs.ToString("N0");
            AVS_FldrsEmpty.ToolTip = "The number of empty folders listed in FilesystemMetadata.xml.";
            AVS_FldsrOpaque.Text = p.Archive_NumOpaqueDirs.ToString("N0");
            AVS_FldsrOpaque.ToolTip = "The number of folders marked opaque (override local) in FilesystemMetadata.xml.";
            AVS_LongestFilePath.Text = p.Archive_LongestEntriesFilepathLength.ToString("N0");
            AVS_LongestFilePath.ToolTip = "The length of the longest file path inside the archive.";

            // Each tooltip is a heading followed by the list built by Read_VRegistry, which holds
            // either the enumerated entries or the placeholder once the count reached 30.
            AVS_RegistryKeysMerge.Text = Count_RegMergeKeys.ToString("N0");
            AVS_RegistryKeysMerge.ToolTip = "Registry keys that merge with local keys:\n" + ListOfMergeKeys;
            AVS_RegistryKeysOverride.Text = Count_RegOverrideKeys.ToString("N0");
            AVS_RegistryKeysOverride.ToolTip = "Registry keys that override (hide) local keys:\n" + ListOfOverrideKeys;
            AVS_RegistryDeletionKeys.Text = Count_RegDeletionKeys.ToString("N0");
            AVS_RegistryDeletionKeys.ToolTip = "Registry keys marked as deleted:\n" + ListOfDeletionKeys;
            AVS_RegistryValues.Text = Count_RegValues.ToString("N0");
            AVS_RegistryValues.ToolTip = "Registry values:\n" + ListOfNormalValues;
            AVS_RegistryDeletionValues.Text = Count_RegDeletionValues.ToString("N0");
            AVS_RegistryDeletionValues.ToolTip = "Registry values marked as deleted:\n" + ListOfDeletionValues;

            // The GAC counts come from the .NET file analysis, one count per GAC folder kind.
            AVS_GAC_DLL.Text = analyzed_DotNetFiles.Num_GAC_dll.ToString("N0");
            AVS_GAC_DLL.ToolTip = "The number of dlls in the package's GAC folders.";
            AVS_GAC32_DLL.Text = analyzed_DotNetFiles.Num_GAC_32_dll.ToString("N0");
            AVS_GAC32_DLL.ToolTip = "The number of dlls in the package's GAC_32 folders.";
            AVS_GAC64_DLL.Text = analyzed_DotNetFiles.Num_GAC_64_dll.ToString("N0");
            AVS_GAC64_DLL.ToolTip = "The number of dlls in the package's GAC_64 folders.";
            AVS_GAC_MSIL_DLL.Text = analyzed_DotNetFiles.Num_GAC_MSIL_dll.ToString("N0");
            AVS_GAC_MSIL_DLL.ToolTip = "The number of dlls in the package's GAC_MSIL folders.";
            // Native images are shown as "images/Aux companions"; a Native Image without its Aux
            // companion is ignored by the client, so a difference brings the warning.
            DisplayNativeImageCount(AVS_V2_DLL, analyzed_DotNetFiles.Num_NI_V2_dll, analyzed_DotNetFiles.Num_NI_V2_dll_aux, ".Net 2 Native Image dlls");
            DisplayNativeImageCount(AVS_V2_EXE, analyzed_DotNetFiles.Num_NI_V2_exe, analyzed_DotNetFiles.Num_NI_V2_exe_aux, ".Net 2 Native Image exes");
            DisplayNativeImageCount(AVS_V4_DLL, analyzed_DotNetFiles.Num_NI_V4_dll, analyzed_DotNetFiles.Num_NI_V4_dll_aux, ".Net 4 Native Image dlls");
            DisplayNativeImageCount(AVS_V4_EXE, analyzed_DotNetFiles.Num_NI_V4_exe, analyzed_DotNetFiles.Num_NI_V4_exe_aux, ".Net 4 Native Image exes");
        }

        /// <summary>
        /// Writes "images/aux" into tb. For example, 3 images and 2 Aux files give "3/2" with the
        /// warning colour, while 4 and 4 give "4/4" and leave the background unchanged.
        /// </summary>
        private void DisplayNativeImageCount(System.Windows.Controls.TextBlock tb, int images, int aux, string what)
        {
            tb.Text = images.ToString("N0") + "/" + aux.ToString("N0");
            tb.ToolTip = "The number of " + what + " and of their Aux companion files.";
            // The test is for inequality only, so more Aux files than images also brings the
            // warning.
            if (images != aux)
            {
                tb.Background = brush_Warning;
            }
        }

        /// <summary>
        /// Shows the counts of items that App-V does not support. Any non-zero count gets the
        /// colour of the issue it raises.
        /// </summary>
        public void DisplayNewUnsupporteds()
        {
            // Any driver gives the error colour, the only error brush among these unsupported
            // items.
            AVS_DeviceDriver.Text = analyzed_drivers.DriverCount.ToString("N0");
            AVS_DeviceDriver.ToolTip = "Driver files/references detected. Drivers cannot be virtualized; if required, extract the driver and install it natively.";
            if (analyzed_drivers.DriverCount > 0) AVS_DeviceDriver.Background = brush_Error;

            // The displayed number counts providers only, while the tooltip adds the number of MOF
            // files.
            AVS_UNSP_WMI_Count.Text = analyzed_wmiproviders.ProviderList.Count.ToString("N0");
            AVS_UNSP_WMI_Count.ToolTip = "WMI Providers registered in the package (" + analyzed_wmiproviders.MofList.Count.ToString("N0") + " MOF files). The WMI Provider will not function under App-V.";
            // MOF files alone also warn, so a displayed count of 0 can still carry the warning
            // colour when MOF files were found.
            if (analyzed_wmiproviders.ProviderList.Count > 0 || analyzed_wmiproviders.MofList.Count > 0) AVS_UNSP_WMI_Count.Background = brush_Warning;

            AVS_UNSP_SchedTask_Count.Text = analyzed_timedtasks.Paths.Count.ToString("N0");
            AVS_UNSP_SchedTask_Count.ToolTip = "Scheduled Tasks in the package. These are unsupported in App-V.";
            // The colour follows the HasScheduledTasks flag, not the displayed Paths count.
            if (analyzed_timedtasks.HasScheduledTasks) AVS_UNSP_SchedTask_Count.Background = brush_Warning;

            // Run and RunOnce entries are counted separately, and each gets the warning colour
            // when its own count is above zero.
            AVS_UNSP_RunKey_Count.Text = analyzed_runkeys.Count_RunKeys.ToString("N0");
            AVS_UNSP_RunKey_Count.ToolTip = "\"Run\" key entries in the package. These will be ineffective.";
            if (analyzed_runkeys.Count_RunKeys > 0) AVS_UNSP_RunKey_Count.Background = brush_Warning;

            AVS_UNSP_RunOnceKey_Count.Text = analyzed_runoncekeys.Count_RunOnceKeys.ToString("N0");
            AVS_UNSP_RunOnceKey_Count.ToolTip = "\"RunOnce\" key entries in the package. These will be ineffective.";
            if (analyzed_runoncekeys.Count_RunOnceKeys > 0) AVS_UNSP_RunOnceKey_Count.Background = brush_Warning;
        }

        /// <summary>
        /// Shows the registry policies and Installer Cache files. These work, but can be removed by
        /// the fix script, so they also set the matching possible fixes.
        /// </summary>
        public void DisplayInterestingButSupporteds()
        {
            // Policy items found by the policies analysis; any of them colours the count and marks
            // the policies fix as possible.
            int nPolicies = analyzed_policies.anal_RemovePolicies.Count;
            AVS_RegistryPolicyValues.Text = nPolicies.ToString("N0");
            AVS_RegistryPolicyValues.ToolTip = "Registry \"Policy\" items in the package that you might not want in the package.";
            if (nPolicies > 0)
            {
                AVS_RegistryPolicyValues.Background = brush_Interesting;
                // This flag is only set to true here; the method does not clear it when there are
                // no policies.
                HavePossibleFixes.HavePossiblePoliciesFix = true;
            }

            // Any installer cache file colours the count, but the fix is offered only when the
            // analysis found at least one unreferenced file.
            AVS_InstallerCacheFiles.Text = analyzed_installercachefiles.InstallerCacheFiles.Count.ToString("N0");
            AVS_InstallerCacheFiles.ToolTip = "Files in the Installer Cache location of the package. Only those without a detected reference can be removed.";
            if (analyzed_installercachefiles.InstallerCacheFiles.Count > 0)
            {
                AVS_InstallerCacheFiles.Background = brush_Interesting;
            }
            if (analyzed_installercachefiles.anyUnReferenced)
            {
                HavePossibleFixes.HavePossibleInstallerCacheFix = true;
            }
        }
    }
}
