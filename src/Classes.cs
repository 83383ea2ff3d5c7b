/*
 * Builds file and folder inventories for package folder trees and for user data folders, and
 * compares them to sort user items into new, updated and deleted. It also parses package XML: the
 * history stream and the manifest. It also holds a WPF string-picker dialog and plain row objects
 * for display. PackageFileFolderList walks each base folder into LocatedVirtualFileFolder entries.
 * UserFileFolderList then walks a user folder, rewrites each path into package form by base-folder
 * substitution and SpecialPathStringReplace, and classifies it with the package list's
 * ExistsAlready. The package list must be filled before the user list is constructed, because the
 * user walk runs inside that constructor. PkgManifest reads the manifest forward once and hands
 * each matched element's subtree to a small parser class.
 */
using System;
using System.Windows;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace AppV_Manage
{
    /// <summary>
    /// One file or folder entry. PackageLocation is the path in package form that ExistsAlready
    /// matches on, and UserDataLocation is where the item was found on disk. Package-side entries
    /// set both to the same full path. User-side entries set PackageLocation to the mapped path.
    /// </summary>
    public class LocatedVirtualFileFolder
    {
        public bool isFolder;
        public bool isNew;
        public bool isDeleted;
        public string PackageLocation;
        public string UserDataLocation;
        /// <summary>
        /// File length in bytes taken from FileInfo.Length; every folder entry is created with 0.
        /// </summary>
        public Int64 Size;
        /// <summary>
        /// LastWriteTime for walked items; the entries built from base-path segments get
        /// DateTime.MinValue.
        /// </summary>
        public DateTime ModifiedDateTime;

        public LocatedVirtualFileFolder(string PkgLoc, string UserDataLoc, bool isAFolder, bool isItNew, bool isItDeleted, long size, DateTime moddatetime)
        {
            PackageLocation = PkgLoc;
            UserDataLocation = UserDataLoc;
            isFolder = isAFolder;
            isNew = isItNew;
            isDeleted = isItDeleted;
            Size = size;
            ModifiedDateTime = moddatetime;
        }
    }

    /// <summary>
    /// Inventory of one or more package folder trees. BaseFolders, the counters and LVVFs all
    /// accumulate across calls to ProcessPackageToList and are never cleared.
    /// </summary>
    public class PackageFileFolderList
    {
        /// <summary>
        /// These count only items found by the recursive walk; the segment entries made from the
        /// base path itself are not counted.
        /// </summary>
        public int BaseFolderCount = 0;
        public int BaseFileCount = 0;
        /// <summary>
        /// Every base folder passed in, in call order. UserFileFolderList maps each user item once
        /// per entry in this list.
        /// </summary>
        public List<string> BaseFolders = new List<string>();

        public List<LocatedVirtualFileFolder> LVVFs = new List<LocatedVirtualFileFolder>();

        public PackageFileFolderList() { }


        /// <summary>
        /// Walks the tree at once; the parameterless constructor leaves everything empty until
        /// ProcessPackageToList is called.
        /// </summary>
        public PackageFileFolderList(string thebasefolder)
        {
            ProcessPackageToList(thebasefolder);
        }

        /// <summary>
        /// Records the base folder, adds a folder entry for every prefix of its path, then walks
        /// the tree below it.
        /// </summary>
        public void ProcessPackageToList(string thebasefolder)
        {
            // add this (base folder to the basefolders list
            BaseFolders.Add(thebasefolder);

            // add the root(s) as location folders
            string[] roots = thebasefolder.Split(new char[] { '\\' });
            // Example: "C:\Pkg\Root" splits into "C:", "Pkg", "Root" and yields folder entries
            // "C:", "C:\Pkg" and "C:\Pkg\Root". ExistsAlready can then match the base and its
            // ancestors as folders. A trailing backslash adds one more entry ending in "\".
            string agregatedLocation = "";
            foreach (string root in roots)
            {
                // The separator goes only between segments, so the first entry has no leading
                // backslash.
                if (agregatedLocation.Length > 0) agregatedLocation += "\\";
                agregatedLocation += root;
                LocatedVirtualFileFolder lvfolder = new LocatedVirtualFileFolder(agregatedLocation, agregatedLocation, true, false, false, 0, DateTime.MinValue);
                LVVFs.Add(lvfolder);
            }

            // A missing or unreadable base folder is swallowed here, leaving only the segment
            // entries for it.
            try
            {
                DirectoryInfo di = new DirectoryInfo(thebasefolder);
                Add2LVWFolderRecursive(di);
            }
            catch { }
        }

        /// <summary>
        /// Pre-order walk: the files of a folder come first, then each subfolder's entry, followed
        /// by that subfolder's own contents.
        /// </summary>
        public void Add2LVWFolderRecursive(DirectoryInfo di)
        {
            // files in this folder..
            try
            {
                // This inner try lets a folder whose files can't be listed still have its
                // subfolders walked.
                try
                {
                    foreach (FileInfo f in di.EnumerateFiles())
                    {
                        LocatedVirtualFileFolder lvfile = new LocatedVirtualFileFolder(f.FullName, f.FullName, false, false, false, f.Length, f.LastWriteTime);
                        LVVFs.Add(lvfile);
                        BaseFileCount++;
                    }
                }
                catch { }

                // reurse sub folders..
                foreach (DirectoryInfo d in di.EnumerateDirectories())
                {
                    // A failure inside one subfolder stops only that branch; entries already added
                    // from it stay in the list.
                    try
                    {
                        LocatedVirtualFileFolder lvfolder = new LocatedVirtualFileFolder(d.FullName, d.FullName, true, false, false, 0, d.LastWriteTime);
                        LVVFs.Add(lvfolder);
                        BaseFolderCount++;
                        Add2LVWFolderRecursive(d);
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Linear scan with case-sensitive ordinal comparison. Both the path and the file/folder
        /// kind must match, so a file and a folder with the same path are kept apart. An empty list
        /// gives false. It is called once per mapped user item, so cost grows with the product of
        /// the two list sizes.
        /// </summary>
        public bool ExistsAlready(string path, bool isfolder)
        {
            foreach (LocatedVirtualFileFolder lvvf in LVVFs)
            {
                if (path.Equals(lvvf.PackageLocation))
                    if (lvvf.isFolder == isfolder)
                        return true;
            }
            return false;
        }
    }


    /// <summary>
    /// Walks a user data folder and classifies each item against a PackageFileFolderList, keeping
    /// per-kind counters.
    /// </summary>
    public class UserFileFolderList
    {
        /// <summary>
        /// Text replaced in each user path to reach package form; the replacement is exact and
        /// case-sensitive.
        /// </summary>
        public string UffBaseFolder;
        /// <summary>
        /// Counters are bumped once per base folder for the same user item, so two base folders can
        /// double them. Folders already in the package are not counted at all.
        /// </summary>
        public int NewFolderCount = 0;
        public int UpdatedFileCount = 0;
        public int NewFileCount = 0;
        public int DeletedFileCount = 0;
        /// <summary>
        /// Set only by the second constructor; all new/existing decisions look up this list, not
        /// this class's own LVVFs.
        /// </summary>
        PackageFileFolderList PackageFFL;

        /// <summary>
        /// Path segment names that SpecialPathStringReplace moves under "VFS". They are scanned in
        /// array order and the first match wins.
        /// </summary>
        public readonly string[] VFSReplacements = new string[] { "Common AppData", "ProgramFilesX86", "ProgramFilesX64", "ProgramFiles", "ProgramFilesCommonX86", "ProgramFilesCommonX64", "ProgramFilesCommon", "Default Gadgets", "Device Metadata Store", "PublicGameTasks", "CommonRingtones", "Common Start Menu", "Common Programs", "Common Administrative Tools", "Common Startup", "Common Templates", "AppVAllUsersDir", "Profile", "Local AppData", "LocalAppDataLow", "Gadgets", "CD Burning", "GameTasks", "History", "Ringtones", "Cache", "AppData", "CredentialManager", "Quick Launch", "User Pinned", "ImplicitAppShortcuts", "DpApiKeys", "SystemCertificates", "Cookies", "Libraries", "DocumentLibrary", "MusicLibrary", "PicturesLibrary", "VideosLibrary", "NetHood", "PrintHood", "Recent", "Start Menu", "Programs", "Administrative Tools", "Startup", "SendTo", "Templates", "Contacts", "Personal", "Downloads", "Desktop", "ThisPVDesktopFolder", "Favorites", "Links", "My Music", "My Pictures", "SavedGames", "Searches", "My Video", "Public", "Common Documents", "CommonDownloads", "Common Desktop", "Public Libraries", "RecordedTVLibrary", "CommonMusic", "SampleMusic", "CommonPictures", "SamplePictures", "CommonVideo", "SampleVideos", "Windows", "Fonts", "ResourceDir", "SystemX86", "System", "AppVSystem32Driverstore", "AppVSystem32Catroot", "AppVSystem32Catroot2", "AppVSystem32DriversEtc", "AppVSystem32Logfiles", "AppVSystem32Spool", "Application Shortcuts", "Roaming Tiles", "AccountPictures" };

        /// <summary>
        /// One entry per user item per base folder in PackageFFL.
        /// </summary>
        public List<LocatedVirtualFileFolder> LVVFs = new List<LocatedVirtualFileFolder>();

        public UserFileFolderList() { }

        // constructor, compare of user file system to a package file system
        public UserFileFolderList(string uffBaseFolder, PackageFileFolderList packageFFL)
        {
            // The walk happens here, so PackageFFL must already be filled; items added to it later
            // do not reclassify anything.
            UffBaseFolder = uffBaseFolder;
            PackageFFL = packageFFL;
            try
            {
                DirectoryInfo di = new DirectoryInfo(UffBaseFolder);
                // interrogate the folder items recursively
                Add2LVWFolderRecursive(di);
            }
            catch { }
        }

        /// <summary>
        /// Same pre-order walk as the package side, but every item is first mapped to package form
        /// and checked against PackageFFL.
        /// </summary>
        public void Add2LVWFolderRecursive(DirectoryInfo di)
        {
            // folders only in UFF
            try
            {
                // --- files first ---
                try
                {
                    // Base folders form the outer loop and files the inner one, so this folder's
                    // files are listed again for each base folder. With two base folders, each
                    // file yields two entries, one per mapping.
                    foreach (string folderName in PackageFFL.BaseFolders)
                    {
                        foreach (FileInfo f in di.EnumerateFiles())
                        {
                            // for file name convert the UniversalvPackageFolder[VFS or APPV_ROOT] to the equivalent
                            string pkgFileLoc = f.FullName.Replace(UffBaseFolder, folderName);
                            // Example: with UffBaseFolder "D:\U" and base folder "C:\P\Root",
                            // "D:\U\ProgramFilesX86\a.txt" becomes
                            // "C:\P\Root\ProgramFilesX86\a.txt". This call then turns it into
                            // "C:\P\Root\VFS\ProgramFilesX86\a.txt", the form stored in the
                            // package list.
                            pkgFileLoc = SpecialPathStringReplace(pkgFileLoc);

                            bool isFolder = false;
                            // New means no package entry of file kind has exactly this mapped
                            // path.
                            bool isNew = !PackageFFL.ExistsAlready(pkgFileLoc, isFolder);
                            bool isDeleted = false;

                            // zero length files are treated as deleted
                            if (f.Length == 0)
                            {
                                // This flag is set whether or not the file is new.
                                isDeleted = true;
                            }

                            LocatedVirtualFileFolder lvfolder = new LocatedVirtualFileFolder(pkgFileLoc, f.FullName, isFolder, isNew, isDeleted, f.Length, f.LastWriteTime);
                            LVVFs.Add(lvfolder);

                            // isNew wins: a new zero-length file counts only as new, though its
                            // entry still carries isDeleted. Any existing non-empty file counts as
                            // updated; size and time are not compared.
                            if (isNew)
                                NewFileCount += 1;
                            else if (isDeleted)
                                DeletedFileCount += 1;
                            else
                                UpdatedFileCount += 1;
                        }
                    }
                }
                catch { }

                // --- folders next ---
                // reurse sub folders..
                foreach (DirectoryInfo sf in di.EnumerateDirectories())
                {
                    // This per-subfolder try also covers the recursion, so a mapping failure for a
                    // subfolder skips its whole subtree.
                    try
                    {
                        // Subfolders are also handled once per base folder; the subtree itself is
                        // walked once, after this loop.
                        foreach (string folderName in PackageFFL.BaseFolders)
                        {
                            // for folder name convert from the User profile folder equivalent to a package equivalent
                            string pkgLocOfSouceUffFolder = sf.FullName.Replace(UffBaseFolder, folderName); // for package folder name convert from , de-profiled (blank out profile folder)
                            // Same two-step mapping as for files, giving the path compared as a
                            // folder.
                            pkgLocOfSouceUffFolder = SpecialPathStringReplace(pkgLocOfSouceUffFolder);

                            // check if folder exists in package
                            bool isFolder = true;
                            // Only a package entry marked as a folder counts as a match here.
                            bool isNew = !PackageFFL.ExistsAlready(pkgLocOfSouceUffFolder, isFolder);
                            bool isDeleted = false;

                            LocatedVirtualFileFolder lvfolder = new LocatedVirtualFileFolder(pkgLocOfSouceUffFolder, sf.FullName, isFolder, isNew, isDeleted, 0, sf.LastWriteTime);
                            LVVFs.Add(lvfolder);

                            // Existing folders add an entry but bump no counter.
                            if (isNew)
                                NewFolderCount++;
                        }
                        // Recursion runs once per subfolder, after all base-folder mappings of it
                        // are added.
                        Add2LVWFolderRecursive(sf);
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Rewrites a mapped path to the package's layout. "\APPV_ROOTS" or "\APPV_ROOT" is
        /// stripped; otherwise the first VFSReplacements name found after "Root\" gets "VFS\"
        /// inserted before it.
        /// </summary>
        public string SpecialPathStringReplace(string pkgloc)
        {
            // "\APPV_ROOTS" is removed first; otherwise the "\APPV_ROOT" replace below would leave
            // a stray "S". The test ignores the backslash, but only text with the leading
            // backslash is removed.
            if (pkgloc.Contains("APPV_ROOTS"))
                pkgloc = pkgloc.Replace("\\APPV_ROOTS", "");

            // A path still holding "APPV_ROOT" loses "\APPV_ROOT" and skips VFS mapping. Example:
            // "C:\P\Root\APPV_ROOT\x.exe" becomes "C:\P\Root\x.exe".
            if (pkgloc.Contains("APPV_ROOT"))
                pkgloc = pkgloc.Replace("\\APPV_ROOT", "");
            else foreach (string s in VFSReplacements)
                {
                    // For each name the S-suffixed form is tried first, and the S is dropped.
                    // Example: "Root\ProgramFilesS\x" fails the X86 and X64 names, then becomes
                    // "Root\VFS\ProgramFiles\x". Replace changes every occurrence of the matched
                    // text.
                    if (pkgloc.Contains(@"Root\" + s + "S"))
                    {
                        pkgloc = pkgloc.Replace(@"Root\" + s + "S", @"Root\VFS\" + s);
                        break;
                    }
                    else if (pkgloc.Contains(@"Root\" + s))
                    {
                        // Plain form, for example "Root\Fonts\a.ttf" becomes
                        // "Root\VFS\Fonts\a.ttf". Matching is by substring, so a name also matches
                        // the start of a longer segment.
                        pkgloc = pkgloc.Replace(@"Root\" + s, @"Root\VFS\" + s);
                        break;
                    }
                }
            return pkgloc;
        }

        /// <summary>
        /// Same rules as PackageFileFolderList.ExistsAlready, but it searches this user list.
        /// </summary>
        public bool ExistsAlready(string path, bool isfolder)
        {
            foreach (LocatedVirtualFileFolder lvvf in LVVFs)
            {
                if (path.Equals(lvvf.PackageLocation))
                    if (lvvf.isFolder == isfolder)
                        return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Raw attribute text of one history element; a field stays null when its attribute is absent.
    /// </summary>
    public class PackageHistoryItem
    {
        public string Time;
        public string PackageVersion;
        public string SequencerVersion;
        public string SequencerUser;
        public string SequencingStation;
        public string WindowsVersion;
        public string SystemFolder;
        public string WindowsFolder;
        public string UserFolder;
        public string SystemType;
        public string Processor;
        public string LastRebootNormal;
        public string TerminalServices;
        public string RemoteSession;
        public string NetFrameworkVersion;
        public string IEVersion;
        public string PackageOSBitness;
        public string PackagingEngine;
        public string Locale;
        public string InUpgrade;
        public string SaveMode;

        public PackageHistoryItem()
        { }
    }

    /// <summary>
    /// Parses history entries from an XML stream into HistoryItems, in document order.
    /// </summary>
    public class PackageHistroy
    {
        public List<PackageHistoryItem> HistoryItems = new List<PackageHistoryItem>();
        /// <summary>
        /// The reader is created without settings, so the caller's stream is left open after
        /// parsing.
        /// </summary>
        public PackageHistroy(Stream fs)
        {
            // Malformed XML ends parsing here; items read before the error remain in HistoryItems.
            try
            {
                using (XmlReader xR = XmlReader.Create(fs))
                {
                    while (xR.Read())
                    {
                        switch (xR.NodeType)
                        {
                            case XmlNodeType.Element:
                                // The qualified name is upper-cased, so any case matches, but a
                                // prefixed name does not.
                                if (xR.Name.ToUpper() == "PACKAGEHISTORYITEM")
                                {
                                    PackageHistoryItem hag = new PackageHistoryItem();
                                    // read attribtes...
                                    if (xR.HasAttributes)
                                    {
                                        // GetAttribute gives null for a missing attribute. The
                                        // per-attribute try keeps one failure from losing the
                                        // other fields.
                                        try { hag.Time = xR.GetAttribute("Time"); } catch { }
                                        try { hag.PackageVersion = xR.GetAttribute("PackageVersion"); } catch { }
                                        try { hag.SequencerVersion = xR.GetAttribute("SequencerVersion"); } catch { }
                                        try { hag.SequencerUser = xR.GetAttribute("SequencerUser"); } catch { }
                                        try { hag.SequencingStation = xR.GetAttribute("SequencingStation"); } catch { }
                                        try { hag.WindowsVersion = xR.GetAttribute("WindowsVersion"); } catch { }
                                        try { hag.SystemFolder = xR.GetAttribute("SystemFolder"); } catch { }
                                        try { hag.WindowsFolder = xR.GetAttribute("WindowsFolder"); } catch { }
                                        try { hag.UserFolder = xR.GetAttribute("UserFolder"); } catch { }
                                        try { hag.SystemType = xR.GetAttribute("SystemType"); } catch { }
                                        try { hag.Processor = xR.GetAttribute("Processor"); } catch { }
                                        try { hag.LastRebootNormal = xR.GetAttribute("LastRebootNormal"); } catch { }
                                        try { hag.TerminalServices = xR.GetAttribute("TerminalServices"); } catch { }
                                        try { hag.RemoteSession = xR.GetAttribute("RemoteSession"); } catch { }
                                        try { hag.NetFrameworkVersion = xR.GetAttribute("NetFrameworkVersion"); } catch { }
                                        try { hag.IEVersion = xR.GetAttribute("IEVersion"); } catch { }
                                        try { hag.PackageOSBitness = xR.GetAttribute("PackageOSBitness"); } catch { }
                                        try { hag.PackagingEngine = xR.GetAttribute("PackagingEngine"); } catch { }
                                        try { hag.Locale = xR.GetAttribute("Locale"); } catch { }
                                        try { hag.InUpgrade = xR.GetAttribute("InUpgrade"); } catch { }
                                        try { hag.SaveMode = xR.GetAttribute("SaveMode"); } catch { }
                                        // Items are added only when the element has attributes;
                                        // attribute-less history elements are skipped.
                                        HistoryItems.Add(hag);
                                    }
                                }
                                // This continue goes to the next Read, the same as falling out of
                                // the switch.
                                continue;
                        }
                    }
                }
            }
            catch { }
        }
    }

    /// <summary>
    /// Parses one Application subtree handed over by PkgManifest, logging each step to DbgResults.
    /// </summary>
    class PkgApplication
    {
        public string ApplicationId;
        public string Target;
        public PkgAppVisualElement VisualElement;

        /// <summary>
        /// CRLF-terminated trace lines, appended afterwards to the manifest's own log.
        /// </summary>
        public string DbgResults = "";
        public PkgApplication(XmlReader xRpa)
        {
            try
            {
                // Reads until the subtree reader is exhausted, so the reader is fully consumed on
                // return.
                while (xRpa.Read())
                {
                    // check applicationId attribute
                    if (xRpa.HasAttributes)
                        if (xRpa.MoveToFirstAttribute())
                        {
                            // Walks every attribute of the current node. Any attribute named "ID"
                            // in any case sets ApplicationId, and a later one overwrites an
                            // earlier one.
                            bool LoopFlag = false;
                            while (!LoopFlag)
                            {
                                if (xRpa.Name.ToUpper() == "ID")
                                {
                                    DbgResults += @"  Application Attribute ID found." + "\r\n";

                                    ApplicationId = xRpa.Value;
                                }

                                if (!xRpa.MoveToNextAttribute())
                                {
                                    LoopFlag = true;
                                }
                            }
                        }

                    switch (xRpa.NodeType)
                    {
                        case XmlNodeType.Element:
                            // Upper-cased qualified names are compared, so "TARGET" and
                            // "VISUALELEMENTS" match only unprefixed elements.
                            switch (xRpa.Name.ToUpper())
                            {
                                case "TARGET":
                                    DbgResults += @"  Application element Target found." + "\r\n";
                                    // Reads the element's text and moves the reader past its end
                                    // tag.
                                    Target = xRpa.ReadElementContentAsString();
                                    break;
                                case "VISUALELEMENTS":
                                    DbgResults += @"  Application element VISUAL ELEMENTS found." + "\r\n";
                                    // pestering away at the same line
                                    using (XmlReader xRpm = xRpa.ReadSubtree())
                                    {
                                        while (xRpm.Read())
                                        {
                                            if (xRpm.NodeType == XmlNodeType.Element)
                                            {
                                                switch (xRpm.Name.ToUpper())
                                                {
                                                    case "NAME":
                                                        DbgResults += @"  Application element VISUAL ELEMENTS.NAME found." + "\r\n";
                                                        VisualElement.Name = xRpm.ReadElementContentAsString();
                                                        DbgResults += @"  Application element VISUAL ELEMENTS.NAME=" + VisualElement.Name + "\r\n";
                                                        break;
                                                    case "VERSION":
                                                        DbgResults += @"  Application element VISUAL ELEMENTS.VERSION found." + "\r\n";
                                                        VisualElement.Version = xRpm.ReadElementContentAsString();
                                                        break;
                                                    case "ICON":
                                                        DbgResults += @"  Application element VISUAL ELEMENTS.ICON found." + "\r\n";
                                                        VisualElement.Icon = xRpm.ReadElementContentAsString();
                                                        break;
                                                    case "DESCRIPTION":
                                                        DbgResults += @"  Application element VISUAL ELEMENTS.DESCRIPTION found." + "\r\n";
                                                        VisualElement.Description = xRpm.ReadElementContentAsString();
                                                        break;
                                                }
                                            }

                                        }
                                    }
                                    break;
                            }
                            // Goes on to the next Read.
                            continue;
                    }
                }
            }
            catch (Exception ex)
            {
                // Fields set before the error are kept, and the message is logged instead of
                // thrown.
                DbgResults += @"  Application ERROR=" + ex.Message + "\r\n";
            }
        }
    }

    /*      <appv:target>%AppVPackageRoot%\Sound Recorder.exe</appv:target>
            <appv:icon>%AppVPackageRoot%\Sound Recorder.exe</appv:icon>
            <appv:arguments></appv:arguments>
            <appv:workingDirectory></appv:workingDirectory>
            <appv:hotkey></appv:hotkey>
            <appv:showCommand>SW_SHOWNORMAL</appv:showCommand>
            <appv:applicationId>MSSoundRecorder</appv:applicationId>*/
    class PkgShortcut
    {
        /// <summary>
        /// Text of the "appv"-prefixed shortcut children. Names are compared upper-cased, so the
        /// prefix must be literally "appv". Unmatched fields stay null, and a repeated element
        /// overwrites the earlier value.
        /// </summary>
        public string File;
        public string Target;
        public string Icon;
        public string Arguments;
        public string WorkingDirectory;
        public string Hotkey;
        public string ShowCommand;
        public string ApplicationId;

        /// <summary>
        /// Consumes the whole subtree reader it is given; any error ends parsing quietly, keeping
        /// what was read.
        /// </summary>
        public PkgShortcut(XmlReader xRps)
        {
            try
            {
                while (xRps.Read())
                {
                    switch (xRps.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (xRps.Name.ToUpper())
                            {
                                case "APPV:FILE":
                                    // Reads the text and moves past the end tag.
                                    File = xRps.ReadElementContentAsString();
                                    break;
                                case "APPV:TARGET":
                                    Target = xRps.ReadElementContentAsString();
                                    break;
                                case "APPV:ICON":
                                    Icon = xRps.ReadElementContentAsString();
                                    break;
                                case "APPV:ARGUMENTS":
                                    Arguments = xRps.ReadElementContentAsString();
                                    break;
                                case "APPV:WORKINGDIRECTORY":
                                    WorkingDirectory = xRps.ReadElementContentAsString();
                                    break;
                                case "APPV:HOTKEY":
                                    Hotkey = xRps.ReadElementContentAsString();
                                    break;
                                case "APPV:SHOWCOMMAND":
                                    ShowCommand = xRps.ReadElementContentAsString();
                                    break;
                                case "APPV:APPLICATIONID":
                                    ApplicationId = xRps.ReadElementContentAsString();
                                    break;
                            }
                            // Ends the switch; the loop goes on reading.
                            break;
                    }
                }
            }
            catch { }
        }
    }

    /// <summary>
    /// File-extension entry: the extension name and its ProgId text, taken from appv:Name and
    /// appv:ProgId children.
    /// </summary>
    class PkgFTA
    {
        public string ExtName;
        public string ExtProgId;
        public PkgFTA(XmlReader xRfta)
        {
            try
            {
                while (xRfta.Read())
                {
                    switch (xRfta.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (xRfta.Name.ToUpper())
                            {
                                case "APPV:NAME":
                                    ExtName = xRfta.ReadElementContentAsString();
                                    break;
                                case "APPV:PROGID":
                                    ExtProgId = xRfta.ReadElementContentAsString();
                                    break;
                            }
                            break;
                    }
                }
            }
            catch { }
        }
    }

    /// <summary>
    /// ProgId entry holding the text of its appv:Name and appv:Description children; other children
    /// are ignored.
    /// </summary>
    class PkgProgId
    {
        public string Name;
        public string Description;

        public PkgProgId(XmlReader xRPid)
        {
            try
            {
                while (xRPid.Read())
                {
                    switch (xRPid.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (xRPid.Name.ToUpper())
                            {
                                case "APPV:NAME":
                                    Name = xRPid.ReadElementContentAsString();
                                    break;
                                case "APPV:DESCRIPTION":
                                    Description = xRPid.ReadElementContentAsString();
                                    break;
                            }
                            break;
                    }
                }
            }
            catch { }
        }
    }

    /// <summary>
    /// Holds only the Subcategory attribute, which PkgManifest sets after construction; the
    /// constructor does nothing.
    /// </summary>
    class ShellExt
    {
        public string Subcategory;

        public ShellExt()
        {
            /*
    <appv:ShellExtension Subcategory="{b57251ec-b3fd-4a70-a75d-b3f6dfb8e11b}">
      <appv:Name>CastToDeviceHandler</appv:Name>
      <appv:Clsid>{b57251ec-b3fd-4a70-a75d-b3f6dfb8e11b}</appv:Clsid>
      <appv:File>%AppVPackageRoot%\system32\urplay.dll</appv:File>
      <appv:ThreadModel>Apartment</appv:ThreadModel>
      <appv:ProgId>Shell.CastToDevice</appv:ProgId>
      <appv:FriendlyTypeName />
      <appv:DefaultIcon />
      <appv:Order>
        <appv:Where>Back</appv:Where>
        <appv:AnchorId>{b57251ec-b3fd-4a70-a75d-b3f6dfb8e11b}</appv:AnchorId>
        <appv:WherePartGroupId>RunSwitches</appv:WherePartGroupId>
      </appv:Order>
    </appv:ShellExtension>
             * */
        }
    }
    /// <summary>
    /// Empty marker; one is added per appv:ActiveX element, so the list length is the count.
    /// </summary>
    class SEActiveX
    {
        public SEActiveX()
        {
        }
    }
    /// <summary>
    /// Empty marker; one is added per appv:BrowserHelperObject element, so the list length is the
    /// count.
    /// </summary>
    class SEBHO
    {
        public SEBHO()
        {
            /*<appv:BrowserHelperObject Clsid="{d30b4c09-1fc5-42fe-b231-cce7b3580f89}">
                <appv:Name>ExpanDrive 4 - Mapped Drives - BHO</appv:Name>
                <appv:File>%AppVPackageRoot%\ProgramFilesX86\ExpanDrive\ExpanDrive 4\shell\viewonline.dll</appv:File>
                <appv:ThreadModel>Apartment</appv:ThreadModel>
              </appv:BrowserHelperObject>*/ 
        }
    }

    /// <summary>
    /// main class to read a manifest file
    /// </summary>
    class PkgManifest
    {
        /// <summary>
        /// CRLF-terminated trace of what the parse met, including child logs and any error message.
        /// </summary>
        public string DbgResults = "";

        string c_FileName = "";

        /// <summary>
        /// list of applications
        /// </summary>
        public List<PkgApplication> c_PkgApplications = new List<PkgApplication>();

        /// <summary>
        /// One list per handled element kind, filled in document order during the constructor.
        /// </summary>
        public List<PkgShortcut> c_PkgShortcuts = new List<PkgShortcut>();
        public List<PkgFTA> c_PkgFTAs = new List<PkgFTA>();
        public List<PkgProgId> c_PkgProgIDs = new List<PkgProgId>();
        public List<ShellExt> c_ShellExts = new List<ShellExt>();
        public List<SEActiveX> c_SEActiveXs = new List<SEActiveX>();
        public List<SEBHO> c_SEBhos = new List<SEBHO>();
        /// <summary>
        /// creator
        /// </summary>
        public PkgManifest(string FileName)
        {
            // The whole manifest is parsed here in a single forward pass.
            c_FileName = FileName;
            try
            {
                // Opens the file by path; the reader and file are released when the using block
                // ends.
                using (XmlReader xR = XmlReader.Create(c_FileName))
                {
                    DbgResults += "Opened file.\r\n";
                    while (xR.Read())
                    {
                        switch (xR.NodeType)
                        {
                            case XmlNodeType.Element:
                                // Case-insensitive but prefix-sensitive: "APPLICATION" must be
                                // unprefixed, the rest need the "appv:" prefix.
                                switch (xR.Name.ToUpper())
                                {
                                    //<Application>
                                    case "APPLICATION":
                                        DbgResults += "@Application\r\n";
                                        // The child parser sees only this element. Disposing the
                                        // subtree reader leaves the outer reader on the element's
                                        // end tag, so the loop resumes after it.
                                        using (XmlReader xRa = xR.ReadSubtree())
                                        {
                                            PkgApplication app = new PkgApplication(xRa);
                                            c_PkgApplications.Add(app);
                                            DbgResults += app.DbgResults;
                                        }
                                        break;
                                    

                                    case "APPV:SHORTCUT":
                                        DbgResults += @"@Shortcut" + "\r\n";
                                        using (XmlReader xRs = xR.ReadSubtree())
                                        {
                                            c_PkgShortcuts.Add(new PkgShortcut(xRs));
                                        }
                                        break;
                                    case "APPV:FILEEXTENSION":
                                        DbgResults += @"@FIleextension" + "\r\n";
                                        using (XmlReader xRfta = xR.ReadSubtree())
                                        {
                                            c_PkgFTAs.Add(new PkgFTA(xRfta));
                                        }
                                        break;
                                    case "APPV:PROGID":
                                        DbgResults += @"@ProgId" + "\r\n";
                                        using (XmlReader xRpId = xR.ReadSubtree())
                                        {
                                            c_PkgProgIDs.Add(new PkgProgId(xRpId));
                                        }
                                        break;
                                    case "APPV:SHELLEXTENSION":
                                        DbgResults += @"@ShellExtension" + "\r\n";
                                        // No subtree is taken, so this element's children are
                                        // visited by this same loop. A nested child with a handled
                                        // name, such as appv:ProgId, is then parsed as its own
                                        // entry.
                                        if (xR.HasAttributes)
                                        {
                                            try
                                            {
                                                ShellExt shex = new ShellExt();
                                                // GetAttribute gives null when Subcategory is
                                                // absent.
                                                shex.Subcategory = xR.GetAttribute("Subcategory");
                                                c_ShellExts.Add(shex);
                                            }
                                            catch { }
                                        }
                                        break;
                                    case "APPV:ACTIVEX":
                                        DbgResults += @"@ActiveX" + "\r\n";
                                        c_SEActiveXs.Add(new SEActiveX());
                                        break;
                                    case "APPV:BROWSERHELPEROBJECT":
                                        DbgResults += @"@BHO" + "\r\n";
                                        c_SEBhos.Add(new SEBHO());
                                        break;
                                }
                                // Moves on to the next Read.
                                continue;
                         }    
                    }

                }
            }
            catch (Exception ex)
            {
                // Entries parsed before the error stay in their lists.
                DbgResults += ex.Message + "\r\n";
            }
        }
    }

    /// <summary>
    /// Wraps a string in a property so a list box can bind to it.
    /// </summary>
    public class SelectionItem
    {
        public string Item { get; set; }
        public SelectionItem(string s)
        {
            Item = s;
        }
    }
    
    
    /// <summary>
    /// Interaction logic for SelectFromStrings.xaml
    /// </summary>
    public partial class SelectFromStrings : Window
    {
        /// <summary>
        /// Null until AddList is called.
        /// </summary>
        private ObservableCollection<SelectionItem> _ListCollection;
        private ObservableCollection<SelectionItem> ListCollection { get { return _ListCollection; } }

        /// <summary>
        /// 0 means OK was pressed with a row selected; -1 covers cancel, OK with no selection and
        /// closing the window.
        /// </summary>
        public int ExitCode = -1;
        /// <summary>
        /// Index into the list given to AddList; stays -1 until OK is pressed with a selection.
        /// </summary>
        public int Selection = -1;

        public SelectFromStrings(string title, string prompt)
        {
            // Must run first, since The_label and listBoxSelections come from the XAML.
            InitializeComponent();

            Title = title;
            The_label.Content = prompt;
        }

        /// <summary>
        /// Replaces any earlier list; row order matches the input, so Selection indexes the
        /// caller's list directly.
        /// </summary>
        public void AddList(List<string> items)
        {
            _ListCollection = new ObservableCollection<SelectionItem>();
            foreach(string s in items)
            {
                SelectionItem si = new SelectionItem(s);
                _ListCollection.Add(si);
            }

            listBoxSelections.ItemsSource = ListCollection;
        }

        private void Select_OK_Click(object sender, RoutedEventArgs e)
        {
            // OK with nothing selected acts like cancel, and Selection keeps its previous value.
            if(listBoxSelections.SelectedIndex >= 0)
            {
                Selection = listBoxSelections.SelectedIndex;
                ExitCode = 0;
            }
            else
                ExitCode = -1;

            this.Close();
        }

        private void Select_Cancel_Click(object sender, RoutedEventArgs e)
        {
            ExitCode = -1;
            this.Close();
        }

        /// <summary>
        /// Keeps the list box 30 units narrower than the window, for example 400 gives 370.
        /// </summary>
        private void OnWindowResize(object sender, SizeChangedEventArgs e)
        {
            double actual = e.NewSize.Width;
            double width = actual - 30;

            // A window under 30 wide gives a negative width, which WPF rejects; the catch ignores
            // that.
            try
            {
                listBoxSelections.Width = width;
            }
            catch { }
        }
    }

    /// <summary>
    /// client config item for AppV client settings
    /// </summary>
    public class ClientConfigItem
    {
        /// <summary>
        /// One client setting with its value, and whether group policy set it.
        /// </summary>
        public string setting { get; set; }
        public string value { get; set; }
        public bool SetByGroupPolicy { get; set; }
    }


    /// <summary>
    /// vile entry object for getting running virtual apps
    /// </summary>
    public class RunVirtualEntry
    {
        /// <summary>
        /// One running virtual application, with its package and version ids and flags.
        /// </summary>
        public string name { get; set; }
        public string PkgId { get; set; }
        public string PkgVerId { get; set; }
        public bool PerUser { get; set; }
        public bool PkgIsActive { get; set; }
    }

    /// <summary>
    /// class for display of Connectiongroup details
    /// </summary>
    public class DisplayConnectionGroupPropertyRow
    {
        public string PropertyName { get; set; }
        public string PropertyDetail { get; set; }
        /// <summary>
        /// One name/detail row for connection group display.
        /// </summary>
        public DisplayConnectionGroupPropertyRow(string name, string detail)
        {
            PropertyName = name;
            PropertyDetail = detail;
        }
    }
    
    /// <summary>
    /// class to create names and priorities for connection group details
    /// </summary>
    public class CG_GroupNamePrioItem
    {
        /// <summary>
        /// Group name paired with an unsigned priority.
        /// </summary>
        public string Name{ get; set; }
        public uint Priority{ get; set; }
    }

    /// <summary>
    /// class for display of package details
    /// </summary>
    public class DisplayPropertyRow
    {
        public string PropertyName { get; set; }
        public string PropertyDetail { get; set; }

        public string HighlightMe { get; set; }
        /// <summary>
        /// HighlightMe is a string, not a bool, and defaults to "False" unless the caller passes
        /// another value.
        /// </summary>
        public DisplayPropertyRow(string name, string detail, string HighlightEntry = "False")
        {
            PropertyName = name;
            PropertyDetail = detail;
            HighlightMe = HighlightEntry;
        }
    }

    /// <summary>
    /// PowerShell Error 
    /// </summary>
    public class PSError
    {
        /// <summary>
        /// One recorded PowerShell failure: its sequence number, the command text and the result
        /// text.
        /// </summary>
        public int RecordNo { get; set; }
        public string TheCommand { get; set; }
        public string TheResult { get; set; }
    }


}
