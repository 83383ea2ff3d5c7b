/*
 * Scans a folder tree for .appv package files and fills an observable collection with one PkgItem
 * per package, reporting progress through a BackgroundWorker as it goes. GetCollection counts the
 * package files first to size each progress step, then hands the root folder to ProcessDI.
 * ProcessDI lists each folder's package and config XML files, builds the packages, and recurses
 * into subfolders up to a depth limit. A package already present in a previous collection, matched
 * by full path, is reused as it is; a new one is opened as a zip archive and its entries and
 * manifest are read to fill size and content counts. Failures are logged and absorbed at each
 * level, so one bad package or folder does not end the scan.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Schema;
using System.Windows.Controls.Primitives;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Net.NetworkInformation;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Xml.XPath;
using System.Resources;
using Microsoft.Win32;
using DiagnosticsTracing = Microsoft.Diagnostics.Tracing;
using System.Runtime.CompilerServices;
using System.Management;
using AppV_Manage;
using System.Diagnostics.Eventing.Reader;
using System.ServiceProcess;

namespace AppV_Manage
{
    /// <summary>
    /// Holds the root folder to scan and the status text of the last scan. One instance can run
    /// several scans, with SetNewUncPath changing the root between calls to GetCollection.
    /// </summary>
    class List_UncPkg
    {
        /// <summary>
        /// Record for one .appv file seen while listing a folder. ProcessDI gathers these in a
        /// first pass so that the folder's config XML lists are complete before any package is
        /// built from them.
        /// </summary>
        private class UNC_Tpkg
        {
            /// <summary>
            /// File name with extension; ProcessDI cuts its last five characters off to form the
            /// package name.
            /// </summary>
            public string gotAppvFile = "";
            /// <summary>
            /// Full path, used both to match packages from the previous scan and to open the
            /// archive.
            /// </summary>
            public string gotAppvFullFile = "";
            /// <summary>
            /// Folder holding the file, stored on the package as its UNC path.
            /// </summary>
            public string gotAppvDir = "";
        }

        /// <summary>
        /// Root of the scan. RelativePathName is built by cutting this many characters off each
        /// package's full path, so it reads correctly only when the enumerated full paths start
        /// with this exact text.
        /// </summary>
        string _Path;
        public List<PkgItem> pList = new List<PkgItem>();


        /// <summary>
        /// Status text for the caller: the step being run and, after GetCollection, either the
        /// package count or the message of the exception that stopped the scan.
        /// </summary>
        public string TheCommand = "";
        public string TheResult = "";

        /// <summary>
        /// Stores the root folder only; nothing is read from disk until GetCollection runs.
        /// </summary>
        public List_UncPkg(string Path)
        {
            _Path = Path;
        }
        
        /// <summary>
        /// Replaces the root for the next GetCollection, which also changes the prefix length used
        /// to build RelativePathName.
        /// </summary>
        public void SetNewUncPath(String Path)
        {
            _Path = Path;
        }
        /// <summary>
        /// Rebuilds coll from the tree under the root and returns false only when an exception
        /// escapes the counting and scanning steps. Progress is reported between min and max. When
        /// oldcoll is not null it supplies packages to reuse instead of re-reading their archives.
        /// MaxParseDepth limits how many folder levels below the root are entered, and 0 means no
        /// limit. The worker must have WorkerReportsProgress set, since ReportProgress throws
        /// otherwise.
        /// </summary>
        public bool GetCollection(ObservableCollection<PkgItem> oldcoll, ObservableCollection<PkgItem> coll, BackgroundWorker worker, int min, int max, int MaxParseDepth)
        {
            // Becomes false only in the outer catch below.
            bool retVal = true;
            // Kept as a double so steps smaller than 1 build up instead of being lost: with min 0,
            // max 100 and 500 files, each package adds (100 - 1) / 500 = 0.198.
            double overallprogress = min;
            try
            {
                TheCommand = "Enumerate UNC folder";
                // The collection is emptied before the scan, so after any failure it holds only
                // the packages added before the error.
                coll.Clear();
                MainWindow.DumpToTextLog(8, "Begin UNC Collection");
                // A missing root folder makes the count below fail, which is logged, and makes
                // ProcessDI log ERROR2. GetCollection then still returns true with zero packages.
                DirectoryInfo path = new DirectoryInfo(_Path);
                int fcount = 0;
                try
                {
                    // Counts .appv files in the whole tree, ignoring MaxParseDepth, only to size
                    // each progress step. With a depth limit, fewer packages may be processed than
                    // counted, so progress can stop short of max until the final report. If
                    // counting throws, for example on an unreadable subfolder, fcount stays 0 and
                    // the scan still runs.
                    fcount = path.EnumerateFileSystemInfos("*.AppV", SearchOption.AllDirectories).Count();
                }
                catch (Exception ex)
                {
                    MainWindow.DumpToTextLog(1, "UncPkg count warning = " + ex.Message);
                }

                // Moves one step past min to show the count is done, unless min has already
                // reached max.
                if (overallprogress < max )
                {
                    // Increment the progress, ensure that we stay within bounds.
                    overallprogress++;
                }
                worker.ReportProgress((int)overallprogress);

                double OverallIncrement;

                if (fcount > 0)
                {
                    // Spreads the rest of the range evenly over the counted files, using double
                    // arithmetic. For min 10, max 90 and 4 files, progress is 11 after the step
                    // above, so each package adds (90 - 11) / 4 = 19.75.
                    OverallIncrement = (max - overallprogress) / fcount;
                }
                else
                {
                    // With no files there is nothing to divide, so a step of 1 avoids dividing by
                    // zero. Packages use it only when the count could not be taken.
                    OverallIncrement = 1;
                }

                // Starts the walk at depth 0 and takes back the progress value reached.
                // LastReported starts at the value just reported, so the first package reports
                // only when it moves past it.
                overallprogress = ProcessDI(path, oldcoll, coll, worker, overallprogress, max, OverallIncrement, (int)overallprogress, MaxParseDepth, 0);


                // The count covers every item added, whether reused from oldcoll or newly read.
                TheResult = coll.Count.ToString() + " Packages Located under the folder.";
            }
            catch(Exception ex)
            {
                // An exception here ends the scan, and coll keeps whatever was added before it.
                TheResult = ex.Message;
                MainWindow.DumpToTextLog(1, "UncPkg ERROR = " + ex.Message);
                retVal = false;
            }

            // Always reports max at the end, even after a failure, so the bar finishes. This call
            // is outside the try, so an exception from it reaches the caller.
            worker.ReportProgress(max);
            return retVal;

        }

        /// <summary>
        /// Adds a PkgItem to coll for each .appv file directly in folder, then recurses into each
        /// subfolder while the depth limit allows, and returns the progress value reached. Progress
        /// arrives in start and leaves as the return value. LastReported is passed by value, so
        /// reports made inside a subfolder do not update the caller's copy. Any exception reaching
        /// the catch is logged and the value so far returned, so a failing folder skips its
        /// remaining work but not its siblings.
        /// </summary>
        public double ProcessDI(DirectoryInfo folder, ObservableCollection<PkgItem> oldcoll, ObservableCollection<PkgItem> coll, BackgroundWorker worker, double start, double max, double inc, int LastReported, int  MaxParseDepth , int  CurrDepth)
        {            
            double retVal = start;
            MainWindow.DumpToTextLog(5, "UNC Path Found=" + folder.FullName);
            try
            {
                // Filled during the first pass over this folder's files; packages are built only
                // in the second pass below.
                List<UNC_Tpkg> foundAppVFiles = new List<UNC_Tpkg>();

                // Full paths of XML files in this folder whose names contain DEPLOYMENTCONFIG or
                // USERCONFIG, matched regardless of case. A name containing both words goes into
                // both lists.
                List<string> DeploymentCfgFile = new List<string>();
                List<string> UserCfgFile = new List<string>();

                // Only this folder's own files are listed here; subfolders are handled by the
                // recursion at the end.
                foreach (FileInfo file in folder.EnumerateFiles())
                {
                    // Upper-casing makes the test case-insensitive, so .appv, .AppV and .APPV all
                    // match.
                    if (file.Extension.ToUpper().EndsWith("APPV") == true)
                    {
                        UNC_Tpkg t = new UNC_Tpkg();
                        // Name, full path and folder are kept apart so later steps need not split
                        // the path again.
                        t.gotAppvFile = file.Name;
                        t.gotAppvFullFile = file.FullName;
                        t.gotAppvDir = file.DirectoryName;
                        foundAppVFiles.Add(t);

                    }
                    // Only XML files are sorted into the config lists; files of any other type are
                    // ignored.
                    if (file.Extension.ToUpper().EndsWith("XML") == true)
                    {
                        if (file.Name.ToUpper().Contains("DEPLOYMENTCONFIG") == true)
                        {
                            DeploymentCfgFile.Add(file.FullName);
                        }
                        if (file.Name.ToUpper().Contains("USERCONFIG") == true)
                        {
                            UserCfgFile.Add(file.FullName);
                        }
                    }
                }
                // Now check Each file to see if it is known;
                foreach (UNC_Tpkg fcheck in foundAppVFiles)
                {
                    if (fcheck.gotAppvFile.Length > 0)
                    {
                        // See if it is a new package ...
                        PkgItem appvFile = null;
                        if (oldcoll != null)  // If null then we should scan EVERY Package.
                        {
                            // Linear search of the previous collection. The first match wins, and
                            // its stored details are reused without opening the archive again.
                            foreach (PkgItem oldPKG in oldcoll)
                            {
                                // The comparison is ordinal and case-sensitive on the whole path.
                                if (oldPKG.FilePathName.Equals(fcheck.gotAppvFullFile))
                                {
                                    MainWindow.DumpToTextLog(9, "UNC Package Previously Identified " + fcheck.gotAppvFile);
                                    appvFile = oldPKG;
                                    break;
                                }
                            }
                        }

                        if (appvFile == null) // apparently we did NOT match any existing package, so we add it.
                        {
                            // So add up any other info that may be available if we read the file directly as opposed to the app_v client
                            appvFile = new PkgItem();
                            // Drops the last five characters, the length of ".appv": for Word.appv
                            // (9 characters) the name becomes Word.
                            appvFile.Name = fcheck.gotAppvFile.Substring(0, fcheck.gotAppvFile.Length - 5);
                            MainWindow.DumpToTextLog(9, "UNC Package Identified " + fcheck.gotAppvFile);
                            appvFile.PubState = "";
                            // Assigns the lists gathered for the whole folder in the first pass.
                            // When a folder holds several packages, each one gets these same
                            // lists, whichever package the config files belong to.
                            appvFile.DeploymentCfgFile = DeploymentCfgFile;
                            appvFile.UserCfgFile = UserCfgFile;
                            // Sets fixed flags for a package found on disk: not at the client, in
                            // the content store, and in no connection group.
                            appvFile.IsAtClient = false;
                            appvFile.IsInContentStore = true;
                            appvFile.UNCPath = fcheck.gotAppvDir;
                            appvFile.IsInAnyConnGroup = false;
                            appvFile.FilePathName = fcheck.gotAppvFullFile;
                            // Keeps the part of the path after the root, with a leading ellipsis.
                            // A root of \\srv\pkgs and a file \\srv\pkgs\Office\Word.appv give
                            // ...\Office\Word.appv.
                            appvFile.RelativePathName = "..." + fcheck.gotAppvFullFile.Substring(_Path.Length);

                            // So now, read the AppvFile in a bit deeper.
                            try
                            {
                                // Opens the package as a zip archive, and the using block closes
                                // it. If it cannot be opened, the catch below logs Warning2 and
                                // the item is still added with only the fields set above.
                                using (ICSharpCode.SharpZipLib.Zip.ZipFile ZipFile = new ICSharpCode.SharpZipLib.Zip.ZipFile(fcheck.gotAppvFullFile))
                                {
                                    // Length in characters of the longest entry name found in the
                                    // archive.
                                    int LongestName = 0;

                                    appvFile.Archive_Size = ZipFile.Get_OverallFileSize();
                                    // Reset before summing the uncompressed size of every entry,
                                    // each cast from long to ulong.
                                    appvFile.Archive_SizeUncompressed = 0;
                                    // Walks every entry once to total the uncompressed bytes and
                                    // track the longest name. Entries of 100 and 250 bytes give a
                                    // total of 350.
                                    foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry item in ZipFile)
                                    {
                                        appvFile.Archive_SizeUncompressed = appvFile.Archive_SizeUncompressed + (ulong)item.Size;
                                        if (item.Name.Length > LongestName)
                                        {
                                            LongestName = item.Name.Length;
                                        }
                                    }
                                    // Number of entries in the archive.
                                    appvFile.Archive_NumberEntries = ZipFile.Count;
                                    appvFile.Archive_LongestEntriesFilepathLength = LongestName;

                                    appvFile.Archive_CentralDirectorySize = ZipFile.Get_CentralDirSize();

                                    // now read the package level information if available ...
                                    try
                                    {
                                        // Each entry section below has its own try, so a missing
                                        // or unreadable part leaves only its own fields unset.
                                        // When an entry is absent, GetEntry returns null and
                                        // reading its sizes throws. For this entry that is logged
                                        // as Warning5.
                                        ICSharpCode.SharpZipLib.Zip.ZipEntry item = ZipFile.GetEntry("PackageHistory.xml");
                                        appvFile.Archive_PackageHistoryCompressed = item.CompressedSize;
                                        appvFile.Archive_PackageHistoryUnCompressed = item.Size;

                                        // Only entries whose compression method the library can
                                        // decode are parsed; the sizes above are recorded either
                                        // way.
                                        if (item.IsCompressionMethodSupported() == true)
                                        {
                                            using (Stream Instream = ZipFile.GetInputStream(item))
                                            {
                                                // The stream is closed as soon as the PackageHistroy
                                                // constructor returns.
                                                appvFile.PkgHist = new PackageHistroy(Instream);
                                            }
                                        }
                                        else
                                        {
                                            MainWindow.DumpToTextLog(2, "Info5: PackageHistory.Xml compression format not supported.");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        MainWindow.DumpToTextLog(1, "Warning5 = " + ex.Message);
                                    }

                                    // Read Main Manifest XML data
                                    try
                                    {
                                        // Supplies the identity fields and the content counts. A
                                        // failure anywhere in this block is logged as Warning6,
                                        // and the fields not yet assigned at that point keep their
                                        // earlier values.
                                        ICSharpCode.SharpZipLib.Zip.ZipEntry item = ZipFile.GetEntry("AppxManifest.xml");
                                        appvFile.Archive_ManifestCompressed = item.CompressedSize;
                                        appvFile.Archive_ManifestUnCompressed = item.Size;

                                        if (item.IsCompressionMethodSupported() == true)
                                        {
                                            using (Stream Instream = ZipFile.GetInputStream(item))
                                            {
                                                // The parsed manifest is kept on the item, and every
                                                // value below is read from it.
                                                appvFile.PkgAppxManifest = new AppXManifest(Instream);

                                                // The identity values shown for the package come
                                                // from the manifest, not from the file name.
                                                appvFile.DisplayName = appvFile.PkgAppxManifest.manifest.properties.DisplayName;
                                                appvFile.PackageId = appvFile.PkgAppxManifest.manifest.identity.PackageId;
                                                appvFile.VersionId = appvFile.PkgAppxManifest.manifest.identity.VersionId;
                                                appvFile.Version = appvFile.PkgAppxManifest.manifest.identity.Version;

                                                // A manifest with no Applications list gives zero
                                                // app IDs.
                                                if (appvFile.PkgAppxManifest.manifest.Applications != null)
                                                {
                                                    appvFile.Archive_NumAppIDs = appvFile.PkgAppxManifest.manifest.Applications.Count();
                                                }
                                                else
                                                {
                                                    appvFile.Archive_NumAppIDs = 0;
                                                }
                                                        
                                                // These lists have no null check except where one is
                                                // shown. A null list throws and ends the block at
                                                // the Warning6 catch.
                                                appvFile.Archive_NumActiveX = appvFile.PkgAppxManifest.manifest.extensions.ActiveXs.Count;
                                                appvFile.Archive_NumApplicationCapabilities = appvFile.PkgAppxManifest.manifest.extensions.ApplicationCapabilitiesList.Count;
                                                // App paths are counted only when the manifest
                                                // reports that it has them; otherwise the count is
                                                // zero.
                                                if (appvFile.PkgAppxManifest.manifest.extensions.HasAppPaths == true)
                                                {
                                                    appvFile.Archive_NumAppPaths = appvFile.PkgAppxManifest.manifest.extensions.ManifestAppPathList._AppPathList.Count;
                                                }
                                                else
                                                {
                                                    appvFile.Archive_NumAppPaths = 0;
                                                }
                                                // Each of these is a plain count of the matching
                                                // manifest list.
                                                appvFile.Archive_NumBPL = appvFile.PkgAppxManifest.manifest.extensions.BrowserPlugins.Count;
                                                appvFile.Archive_NumCom = appvFile.PkgAppxManifest.manifest.extensions.ComObjectlist.Count;
                                                appvFile.Archive_NumEnv = appvFile.PkgAppxManifest.manifest.extensions.EnvironmentVarChanges.Count;
                                                appvFile.Archive_NumFonts = appvFile.PkgAppxManifest.manifest.extensions.FontList.Count;
                                                appvFile.Archive_NumFTA = appvFile.PkgAppxManifest.manifest.extensions.FileTypeAssociationList.Count;
                                                appvFile.Archive_NumProto = appvFile.PkgAppxManifest.manifest.extensions.UrlProtocolList.Count;
                                                // Counts only the names under NoIsolate, and gives
                                                // zero when that part is absent.
                                                if (appvFile.PkgAppxManifest.manifest.extensions.ObjectsExtension.NoIsolate != null)
                                                {
                                                    appvFile.Archive_NumObjects = appvFile.PkgAppxManifest.manifest.extensions.ObjectsExtension.NoIsolate.names.Count;
                                                }
                                                else
                                                {
                                                    appvFile.Archive_NumObjects = 0;
                                                }
                                                appvFile.Archive_NumServices = appvFile.PkgAppxManifest.manifest.extensions.ServiceList.Count;
                                                appvFile.Archive_NumShellEx = appvFile.PkgAppxManifest.manifest.extensions.ShellExtensions.Count;
                                                appvFile.Archive_NumShortcuts = appvFile.PkgAppxManifest.manifest.extensions.ShortcutList.Count;
                                                appvFile.Archive_NumSxS = appvFile.PkgAppxManifest.manifest.extensions.SxSAssemblies.Count;

                                                appvFile.Archive_NumSoftwareClients = appvFile.PkgAppxManifest.manifest.extensions.SoftwareClientList.Count;

                                                // Shell Extensions Sub-Breakdown ...
                                                appvFile.Archive_NumColumnHandlers = 0;
                                                // Every handler counter is reset before summing, so
                                                // each kind has a value even when there are no shell
                                                // extensions.
                                                appvFile.Archive_NumContextHandlers = 0;
                                                appvFile.Archive_NumCopyHookHandlers = 0;
                                                appvFile.Archive_NumDataObjectHandlers = 0;
                                                appvFile.Archive_NumDragDropHandlers = 0;
                                                appvFile.Archive_NumDropTargethandlers = 0;
                                                appvFile.Archive_NumIconHandlers = 0;
                                                appvFile.Archive_NumIconOverlayHandlers = 0;
                                                appvFile.Archive_NumImageHandlers = 0;
                                                appvFile.Archive_NumInfoTipHandlers = 0;
                                                appvFile.Archive_NumPropertySheetHandlers = 0;
                                                appvFile.Archive_NumThumbNailImageHandlers = 0;
                                                appvFile.Archive_NumShellLinkAnsiHandlers = 0;
                                                appvFile.Archive_NumShellLinkHandlers = 0;
                                                appvFile.Archive_NumOtherHandlers = 0;

                                                // Sums each handler kind across all shell extensions
                                                // and skips any list that is null. Two extensions
                                                // with 2 and 1 context menu handlers give
                                                // Archive_NumContextHandlers 3. Handlers of a type
                                                // not listed separately go into
                                                // Archive_NumOtherHandlers.
                                                foreach (var item1 in appvFile.PkgAppxManifest.manifest.extensions.ShellExtensions)
                                                {
                                                    if (item1.columnhandlers != null) appvFile.Archive_NumColumnHandlers = appvFile.Archive_NumColumnHandlers + item1.columnhandlers.Count;
                                                    if (item1.contextmenuhandlers != null) appvFile.Archive_NumContextHandlers = appvFile.Archive_NumContextHandlers + item1.contextmenuhandlers.Count;
                                                    if (item1.copyhookhandlers != null) appvFile.Archive_NumCopyHookHandlers = appvFile.Archive_NumCopyHookHandlers + item1.copyhookhandlers.Count;
                                                    if (item1.dataobjecthandlers != null) appvFile.Archive_NumDataObjectHandlers = appvFile.Archive_NumDataObjectHandlers + item1.dataobjecthandlers.Count;
                                                    if (item1.draganddrophandlers != null) appvFile.Archive_NumDragDropHandlers = appvFile.Archive_NumDragDropHandlers + item1.draganddrophandlers.Count;
                                                    if (item1.droptargethandlers != null) appvFile.Archive_NumDropTargethandlers = appvFile.Archive_NumDropTargethandlers + item1.droptargethandlers.Count;
                                                    if (item1.iconhandlers != null) appvFile.Archive_NumIconHandlers = appvFile.Archive_NumIconHandlers + item1.iconhandlers.Count;
                                                    if (item1.iconoverlayhandlers != null) appvFile.Archive_NumIconOverlayHandlers = appvFile.Archive_NumIconOverlayHandlers + item1.iconoverlayhandlers.Count;
                                                    if (item1.imagehandlers != null) appvFile.Archive_NumImageHandlers = appvFile.Archive_NumImageHandlers + item1.imagehandlers.Count;
                                                    if (item1.infotiphandlers != null) appvFile.Archive_NumInfoTipHandlers = appvFile.Archive_NumInfoTipHandlers + item1.infotiphandlers.Count;
                                                    if (item1.propertysheethandlers != null) appvFile.Archive_NumPropertySheetHandlers = appvFile.Archive_NumPropertySheetHandlers + item1.propertysheethandlers.Count;
                                                    if (item1.thumbnailimagehandlers != null) appvFile.Archive_NumThumbNailImageHandlers = appvFile.Archive_NumThumbNailImageHandlers + item1.thumbnailimagehandlers.Count;
                                                    if (item1.shelllinkansihandlers != null) appvFile.Archive_NumShellLinkAnsiHandlers = appvFile.Archive_NumShellLinkAnsiHandlers + item1.shelllinkansihandlers.Count;
                                                    if (item1.shelllinkhandlers != null) appvFile.Archive_NumShellLinkHandlers = appvFile.Archive_NumShellLinkHandlers + item1.shelllinkhandlers.Count;
                                                    if (item1.unknowntypehandlers != null) appvFile.Archive_NumOtherHandlers = appvFile.Archive_NumOtherHandlers + item1.unknowntypehandlers.Count;
                                                }


                                                // Com Elements Sub-Breakdown
                                                appvFile.Archive_NumComInternal = 0;
                                                // After the loop, Archive_NumComx86 and
                                                // Archive_NumComx64 each count the classes that have
                                                // a server plus the interfaces of that bitness.
                                                appvFile.Archive_NumComExternal = 0;
                                                appvFile.Archive_NumComInterfaces = 0;
                                                appvFile.Archive_NumComFlotsam = 0;
                                                appvFile.Archive_NumComx86 = 0;
                                                appvFile.Archive_NumComx64 = 0;

                                                // Each COM object can add to the x86 counts, the x64
                                                // counts, or both, depending on which type entries
                                                // it has.
                                                foreach (var item1 in appvFile.PkgAppxManifest.manifest.extensions.ComObjectlist)
                                                {
                                                    // An object with neither bitness counts once as
                                                    // flotsam when it has an AppId, ProgId or type
                                                    // library list. The else-if chain stops at the first
                                                    // list found, so an object with all three still adds
                                                    // only one. An object with none of them adds
                                                    // nothing.
                                                    if ((item1.typex86 == null) && (item1.typex64 == null))
                                                    {
                                                        if (item1.AppIdList != null)
                                                        {
                                                            appvFile.Archive_NumComFlotsam++;
                                                        }
                                                        else if (item1.ProgIdList != null)
                                                        {
                                                            appvFile.Archive_NumComFlotsam++;
                                                        }
                                                        else if (item1.TypeLibraries != null)
                                                        {
                                                            appvFile.Archive_NumComFlotsam++;
                                                        }
                                                    }
                                                    // An object with an x86 entry never counts as
                                                    // flotsam.
                                                    if (item1.typex86 != null)
                                                    {
                                                        // The class list and the interface list may each be
                                                        // null, and a null list is skipped.
                                                        if (item1.typex86.comclasslist!=null)
                                                        { 
                                                            foreach (var item2 in item1.typex86.comclasslist)
                                                            {
                                                                // A class is Internal when it has an in-process
                                                                // server or handler, and External when it has a
                                                                // local server.
                                                                bool Internal = false;
                                                                bool External = false;

                                                                // This reading sits in a try with an empty catch, so
                                                                // an exception leaves Internal false and the loop
                                                                // goes on.
                                                                try
                                                                {
                                                                    // With an in-process server, a non-empty assembly
                                                                    // decides. The library is checked only when assembly
                                                                    // is null, so an empty assembly string leaves the
                                                                    // class not Internal. With no server, a non-empty
                                                                    // in-process handler makes the class Internal.
                                                                    if (item2.inprocserver != null)
                                                                    {
                                                                        if (item2.inprocserver.assembly != null)
                                                                        {
                                                                            if (item2.inprocserver.assembly.Length > 0)
                                                                            {
                                                                                Internal = true;
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            if (item2.inprocserver.library != null)
                                                                            {
                                                                                if (item2.inprocserver.library.Length > 0)
                                                                                {
                                                                                    Internal = true;
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        if (item2.inprochandler != null)
                                                                        {
                                                                            if (item2.inprochandler.Length > 0)
                                                                            {
                                                                                Internal = true;
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                catch
                                                                {                                         
                                                                }

                                                                // External needs a non-empty command line or server
                                                                // executable. An exception while reading them is
                                                                // swallowed the same way and leaves External false.
                                                                try
                                                                {
                                                                    if (item2.localserver != null)
                                                                    {
                                                                        if ((item2.localserver.commandline != null) || (item2.localserver.serverexecutable != null))
                                                                        {
                                                                            if ((item2.localserver.commandline.Length > 0) || (item2.localserver.serverexecutable.Length > 0))
                                                                            {
                                                                                External = true;                                                           
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                catch
                                                                {

                                                                }

                                                                if (Internal == true)
                                                                {
                                                                    appvFile.Archive_NumComInternal++;
                                                                }
                                                                if (External == true)
                                                                {
                                                                    appvFile.Archive_NumComExternal++;
                                                                }
                                                                // A class with an in-process DLL and a local server
                                                                // adds 1 to Internal, 1 to External and only 1 to
                                                                // Archive_NumComx86. A class with neither adds
                                                                // nothing.
                                                                if ((Internal == true) || (External == true) )
                                                                {
                                                                    appvFile.Archive_NumComx86++;
                                                                }
                                                            }
                                                        }
                                                        // Each interface adds 1 to the interface count and 1
                                                        // to the x86 total, with no Internal or External
                                                        // test.
                                                        if (item1.typex86.cominterfacelist != null)
                                                        { 
                                                            foreach (var item2 in item1.typex86.cominterfacelist)
                                                            {
                                                                appvFile.Archive_NumComInterfaces++;
                                                                appvFile.Archive_NumComx86++;
                                                            }
                                                        }
                                                    }
                                                    // Follows the same rules as the x86 branch above,
                                                    // but counts into Archive_NumComx64.
                                                    if (item1.typex64 != null)
                                                    {
                                                        if (item1.typex64.comclasslist != null)
                                                        { 
                                                            foreach (var item2 in item1.typex64.comclasslist)
                                                            {
                                                                bool Internal = false;
                                                                bool External = false;

                                                                try
                                                                {
                                                                    if (item2.inprocserver != null)
                                                                    {
                                                                        if (item2.inprocserver.assembly != null)
                                                                        {
                                                                            if (item2.inprocserver.assembly.Length > 0)
                                                                            {
                                                                                Internal = true;
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            if (item2.inprocserver.library != null)
                                                                            {
                                                                                if (item2.inprocserver.library.Length > 0)
                                                                                {
                                                                                    Internal = true;
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        if (item2.inprochandler != null)
                                                                        {
                                                                            if (item2.inprochandler.Length > 0)
                                                                            {
                                                                                Internal = true;
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                catch
                                                                {

                                                                }

                                                                try
                                                                {
                                                                    if (item2.localserver != null)
                                                                    {
                                                                        if ((item2.localserver.commandline != null) || (item2.localserver.serverexecutable != null))
                                                                        {
                                                                            if ((item2.localserver.commandline.Length > 0) || (item2.localserver.serverexecutable.Length > 0))
                                                                            {
                                                                                External = true;
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                catch
                                                                {

                                                                }

                                                                if (Internal == true)
                                                                {
                                                                    appvFile.Archive_NumComInternal++;
                                                                }
                                                                if (External == true)
                                                                {
                                                                    appvFile.Archive_NumComExternal++;
                                                                }
                                                                if ((Internal == true) || (External == true))
                                                                {
                                                                    appvFile.Archive_NumComx64++;
                                                                }

                                                            }
                                                        }
                                                        if (item1.typex64.cominterfacelist != null)
                                                        { 
                                                            foreach (var item2 in item1.typex64.cominterfacelist)
                                                            {
                                                                appvFile.Archive_NumComInterfaces++;
                                                                appvFile.Archive_NumComx64++;
                                                            }
                                                        }
                                                    }
                                                }     
                                            }
                                        }
                                        else
                                        {
                                            MainWindow.DumpToTextLog(2, "Info6: AppxManifest.Xml compression format not supported.");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        MainWindow.DumpToTextLog(1, "Warning6 = " + ex.Message);
                                    }

                                    // Blockmap data
                                    try
                                    {
                                        // Records sizes only, without parsing. A missing entry
                                        // throws on the null, and the empty catch leaves these
                                        // fields as the new item had them.
                                        ICSharpCode.SharpZipLib.Zip.ZipEntry item = ZipFile.GetEntry("AppXBlockMap.xml");
                                        appvFile.Archive_BlockMapCompressed = item.CompressedSize;
                                        appvFile.Archive_BlockMapUnCompressed = item.Size;
                                    }
                                    catch
                                    {

                                    }

                                    // FileSystemMetaData Data
                                    try
                                    {
                                        // Parsed for the empty-folder count, the opaque-folder
                                        // count and Archive_PVAD. If the compression method is
                                        // unsupported, nothing is logged and these fields stay
                                        // unset.
                                        ICSharpCode.SharpZipLib.Zip.ZipEntry item = ZipFile.GetEntry("FilesystemMetadata.xml");
                                        appvFile.Archive_FilesystemMetadataCompressed = item.CompressedSize;
                                        appvFile.Archive_FilesystemMetadataUnCompressed = item.Size;

                                        if (item.IsCompressionMethodSupported() == true)
                                        {
                                            using (Stream Instream = ZipFile.GetInputStream(item))
                                            {
                                                FileSystemMetadata fs = new FileSystemMetadata(Instream);
                                                // The three values are copied out, and the parsed
                                                // metadata object is not kept.
                                                appvFile.Archive_NumEmptyDirs = fs.Empty_Count;
                                                appvFile.Archive_NumOpaqueDirs = fs.Opaque_Count;
                                                appvFile.Archive_PVAD = fs.PVAD_Long;
                                            }
                                        }
                                    }
                                    catch
                                    {

                                    }

                                    // StreamMap Data
                                    try
                                    {
                                        // Records sizes only, and a missing entry is absorbed
                                        // silently in the same way.
                                        ICSharpCode.SharpZipLib.Zip.ZipEntry item = ZipFile.GetEntry("StreamMap.xml");
                                        appvFile.Archive_StreamMapCompressed = item.CompressedSize;
                                        appvFile.Archive_StreamMapUnCompressed = item.Size;
                                    }
                                    catch
                                    {

                                    }
                                    // Registry.Dat
                                    try
                                    {
                                        // Records sizes only; a missing Registry.dat is absorbed
                                        // silently like the block map.
                                        ICSharpCode.SharpZipLib.Zip.ZipEntry item = ZipFile.GetEntry("Registry.dat");
                                        appvFile.Archive_RegistryCompressed = item.CompressedSize;
                                        appvFile.Archive_RegistryUnCompressed = item.Size;
                                    }
                                    catch
                                    {

                                    }
                                    // Registry64.Dat
                                    try
                                    {
                                        ICSharpCode.SharpZipLib.Zip.ZipEntry item = ZipFile.GetEntry("Registry64.dat");
                                        // Unlike the entries above, this one is tested for null.
                                        // Both absence and failure set the sizes to 0, so these
                                        // fields always have a value on a new item.
                                        if (item != null)
                                        {
                                            appvFile.Archive_Registry64Compressed = item.CompressedSize;
                                            appvFile.Archive_Registry64UnCompressed = item.Size;
                                        }
                                        else
                                        {
                                            appvFile.Archive_Registry64Compressed = 0;
                                            appvFile.Archive_Registry64UnCompressed = 0;
                                        }
                                    }
                                    catch
                                    {
                                        appvFile.Archive_Registry64Compressed = 0;
                                        appvFile.Archive_Registry64UnCompressed = 0;
                                    }

                                    // Sequencer Template
                                    try
                                    {
                                        // Handled like Registry64.dat: an absent or unreadable
                                        // template gives sizes of 0.
                                        ICSharpCode.SharpZipLib.Zip.ZipEntry item = ZipFile.GetEntry("SequencerTemplate.appvt");
                                        if (item != null)
                                        {
                                            appvFile.Archive_SequencerTemplateCompressed = item.CompressedSize;
                                            appvFile.Archive_SequencerTemplateUnCompressed = item.Size;
                                        }
                                        else
                                        {
                                            appvFile.Archive_SequencerTemplateCompressed = 0; ;
                                            appvFile.Archive_SequencerTemplateUnCompressed = 0;
                                        }
                                    }
                                    catch
                                    {
                                        appvFile.Archive_SequencerTemplateCompressed = 0; ;
                                        appvFile.Archive_SequencerTemplateUnCompressed = 0;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Reached when the archive cannot be opened or an exception
                                // escapes the entry sections. The item keeps what was already set
                                // and is still added below.
                                MainWindow.DumpToTextLog(1, "Warning2 = " + ex.Message);
                            }



                        }


                        // The item is added whether it was reused from oldcoll or newly read, so a
                        // file that failed to open still appears.
                        coll.Add(appvFile);
                        MainWindow.DumpToTextLog(6, "UNC Item added " + appvFile.Name);



                        // Update the progress now that we have added the package.
                        if (retVal < max)
                        {
                            // Increment the progress, ensure that we stay within bounds.
                            retVal = retVal + inc;
                            // Clamps at max, which can be reached early when more packages are
                            // found than were counted, as happens with a step of 1 after a failed
                            // count.
                            if (retVal > max)
                            {
                                retVal = max;
                            }
                            // Reports only when the whole-number part rises. With the 19.75 step
                            // from 11, the reports are 30, 50, 70 and 90. A step below 1 lets
                            // several packages pass before the next report.
                            if ((int)retVal > LastReported)
                            {
                                // Report the incremental overallprogress update.
                                worker.ReportProgress((int)retVal);
                                LastReported = (int)retVal;
                            }

                        }
                    }
                }
                // Subfolders are visited after this folder's packages, in enumeration order, each
                // one level deeper.
                foreach (DirectoryInfo dir in folder.EnumerateDirectories())
                {
                    // A MaxParseDepth of 0 means no limit. Otherwise a folder descends only while
                    // its own depth is below MaxParseDepth. With 2, the root (depth 0) enters
                    // depth 1, depth 1 enters depth 2, and depth-2 folders are scanned but not
                    // descended further.
                    if (MaxParseDepth == 0 || (MaxParseDepth > CurrDepth))
                    {
                        // Carries the progress value through the recursion, so later siblings
                        // continue from where this subfolder left off.
                        retVal = ProcessDI(dir, oldcoll, coll, worker, retVal, max, inc, LastReported, MaxParseDepth, CurrDepth + 1);
                    }
                }
            }
            catch(Exception ex)
            {
                // Logs the error and returns the progress reached so far; the caller goes on with
                // its next subfolder.
                MainWindow.DumpToTextLog(1, "ERROR2 = " + ex.Message);

            }
            return retVal;
        }
     }


    /// <summary>
    /// Plain data holder with two source strings and two target strings, all null until set; no
    /// behavior is defined here.
    /// </summary>
    public class UserFileRedirects
    {
        public string SourceVolumeName;
        public string SourceLongName;
        public string TargetVolumeName;
        public string TargetLongName;

    } // class UserFileRedirects

}
