/*
 * Gathers file type associations for a package from two sources and turns them into analysis and
 * display records. AnalyzeFTAs first walks the manifest's FileTypeAssociationList with the package
 * archive open, building an AnalyzedFTA per named extension so icon bytes can be pulled out. It
 * then walks the Classes keys of the native and Wow registry files and sorts each child key into
 * special shell types, dot extensions, skipped structural keys or ProgIDs. AnalyzedFTA has one
 * constructor per source and collects ProgIDs, flagging any that contain a slash. One
 * malformed-association issue is raised if any listed record was flagged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;

namespace AppV_Manage.Analyzer
{

    /// <summary>
    /// One file type association analyzed from either the manifest or a registry key. Which fields
    /// get filled depends on the constructor used.
    /// </summary>
    public class AnalyzedFTA
    {
        #region member vars
            /// <summary>
            /// Raw bytes of the default icon found in the package archive. Left null when there is
            /// no icon reference, no matching entry, or an exception during the lookup.
            /// </summary>
            public byte[] byteme;

        #endregion member vars

        #region ctor
        /// <summary>
        /// Reads entry FTAs[index], so index must be in range, and its fileextension, progid and
        /// openwithProgId objects are dereferenced without null checks. zf must be an open archive
        /// when an icon is referenced. isInAppCapabilitiesList and sCapProgId are stored as given.
        /// </summary>
        public AnalyzedFTA(List<AppVManifest.FileTypeAssociation> FTAs, int index, bool isInAppCapabilitiesList, string sCapProgId, ZipFile zf)
        {
            extensionname = FTAs[index].fileextension.name;
            isOptionalViaAppCapabilities = isInAppCapabilitiesList;
            OptionalAppCapabilityProgId = sCapProgId;

            // ProgIDs are added in this order: name, friendly type name, current version ProgID,
            // extension ProgID, then open-with ProgID. The last three are added only when no
            // existing entry matches ignoring case; name and friendly type name are added without
            // that check.
            if (FTAs[index].progid.name != null)
            {
                ProgIDs.Add(FTAs[index].progid.name);
                // HasBadlyFormedPID starts from this result; later checks can only set it to true.
                HasBadlyFormedPID = CheckForBadlyFormedPid(FTAs[index].progid.name);
            }
            if (FTAs[index].progid.friendlytypename != null)
            {
                // The friendly type name goes into ProgIDs as text, not into friendlytypename, and
                // is not checked for a slash.
                ProgIDs.Add(FTAs[index].progid.friendlytypename);
            }
            if (FTAs[index].progid.description != null)
            {
                description = FTAs[index].progid.description;
            }
            if (FTAs[index].progid.defaulticon != null)
            {
                // any icon needs to be retrieved
                if (FTAs[index].progid.defaulticon.Length > 0)
                {
                    // archiveref is compared against uppercased entry names, so a match needs
                    // archiveref in uppercase form as well.
                    string archiveref = "";
                    try
                    {
                        // convert icon reference to ziparchive reference
                        archiveref = AnalStatics.Convert_FilepathToArchiveRef(FTAs[index].progid.defaulticon);
                        // Scans the archive's entries in order; directory entries are passed over.
                        foreach (ZipEntry ze in zf)
                        {
                            if (ze.IsFile)
                            {
                                if (ze.Name.ToUpper().Equals(archiveref))
                                {
                                    // get bytes 
                                    using (Stream s = zf.GetInputStream(ze))
                                    {
                                        // The buffer is sized from the entry's Size. The break
                                        // leaves the foreach after the using block disposes the
                                        // stream, so only the first matching entry is read.
                                        byteme = new byte[ze.Size];
                                        s.Read(byteme, 0, (int)ze.Size);
                                        break;
                                    }

                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }

            }
            if (FTAs[index].progid.currentversionprogid != null)
            {
                if (FTAs[index].progid.currentversionprogid.Length > 0)
                {
                    bool found = false;
                    foreach(string str in ProgIDs)
                    {
                        if (str.ToUpper().Equals(FTAs[index].progid.currentversionprogid.ToUpper())) { found = true; }
                    }
                    if (found == false)
                    {
                        ProgIDs.Add(FTAs[index].progid.currentversionprogid);
                        // Only a newly added ProgID is checked; a skipped duplicate leaves the
                        // flag as it was.
                        if (CheckForBadlyFormedPid(FTAs[index].progid.currentversionprogid))
                        {
                            this.HasBadlyFormedPID = true;
                        }
                    }
                }
            }
            if (FTAs[index].fileextension.progrid != null)
            {
                if (FTAs[index].fileextension.progrid.Length > 0)
                {

                    bool found = false;
                    foreach (string str in ProgIDs)
                    {
                        if (str.ToUpper().Equals(FTAs[index].fileextension.progrid.ToUpper())) { found = true; }
                    }
                    if (found == false)
                    {
                        ProgIDs.Add(FTAs[index].fileextension.progrid);
                        if (CheckForBadlyFormedPid(FTAs[index].fileextension.progrid))
                        {
                            this.HasBadlyFormedPID = true;
                        }
                    }
                }
            }
            // Both conditions are tested together here. Whichever branch runs, isDefaultoForFTA
            // ends false for manifest entries.
            if (FTAs[index].fileextension.openwithProgId.progid != null && FTAs[index].fileextension.openwithProgId.progid.Length > 0)
            {
                bool found = false;
                foreach (string str in ProgIDs)
                {
                    if (str.ToUpper().Equals(FTAs[index].fileextension.openwithProgId.progid.ToUpper())) { found = true; }
                }
                if (found == false)
                {
                    ProgIDs.Add(FTAs[index].fileextension.openwithProgId.progid);
                    if (CheckForBadlyFormedPid(FTAs[index].fileextension.openwithProgId.progid))
                    {
                        this.HasBadlyFormedPID = true;
                    }
                }
                isDefaultoForFTA = false;
            }
            else
            {
                isDefaultoForFTA = false;
            }
            // shell commands first
            if (FTAs[index].progid.shellcommandsHolder != null)
            {
                if (FTAs[index].progid.shellcommandsHolder.shellcommands != null)
                {
                    if (FTAs[index].progid.shellcommandsHolder.shellcommands.Count > 0)
                    {
                        foreach (AppVManifest.ShellCommandFtaStyle sc in FTAs[index].progid.shellcommandsHolder.shellcommands)
                        {
                            // A command with a friendly name is shown with its first '&' removed,
                            // so &Open becomes Open and Sa&ve As becomes Save As. Only the first
                            // ampersand goes, so A&&B becomes A&B. A command without a friendly
                            // name falls back to its name.
                            if (sc.friendlyname != null && sc.friendlyname.Length > 0)
                            {
                                // remove the accelerator marker
                                string sDisplayFriendlyName = sc.friendlyname;
                                int iampresent = sc.friendlyname.IndexOf('&');
                                if(iampresent == 0)
                                {
                                    sDisplayFriendlyName = sDisplayFriendlyName.Substring(1);
                                }
                                else if(iampresent > 0)
                                {
                                    sDisplayFriendlyName = sDisplayFriendlyName.Substring(0, iampresent) + sDisplayFriendlyName.Substring(iampresent+1);
                                }
                                ShelCommands.Add(sDisplayFriendlyName);
                            }
                            else
                            {
                                ShelCommands.Add(sc.name);
                            }
                        }
                    }
                }
            }

        }
        #endregion ctor

        #region ctor
        /// <summary>
        /// Builds the record from one Classes child key, using the key name as the extension name.
        /// Values are read only when ChildValues is non-null and non-empty, and subkeys only when
        /// ChildNodes is non-null. A missing value or subkey leaves the matching field at its
        /// default.
        /// </summary>
        public AnalyzedFTA(RKey Regkey)
        {
            // this is strictly from regfile load...i don't record all the possible stuff in reg file data

            extensionname = Regkey.Name;
            if (Regkey.ChildValues != null)
            {
                if (Regkey.ChildValues.Count > 0)
                {
                    // Friendly Type Name
                    RValue friend = Regkey.FindValueName("FriendlyTypeName");
                    if (friend != null)
                    {
                        friendlytypename = friend.GetAsString();
                    }
                    // add ContentType
                    RValue ContentType = Regkey.FindValueName("ContentType");
                    if (ContentType != null)
                    {
                        contenttype = ContentType.GetAsString();
                    }
                    // add PerceivedType
                    RValue PerceivedType = Regkey.FindValueName("PerceivedType");
                    if (PerceivedType != null)
                    {
                        perceivedtype = PerceivedType.GetAsString();
                    }
                    // add Description
                    RValue Description = Regkey.FindValueName("Description");
                    if (Description != null)
                    {
                        description = Description.GetAsString();
                    }

                    // Default Value
                    RValue val = Regkey.FindValueName("");
                    // The unnamed default value decides isDefaultoForFTA: any non-empty text sets
                    // it true. Only text that neither starts with CLSID nor ends with .exe is also
                    // taken as a ProgID, so a default of notepad.exe marks the record as default
                    // but adds no ProgID.
                    this.isDefaultoForFTA = false;
                    if (val != null)
                    {
                        defaultvalue = val.GetAsString();
                        if (defaultvalue.Length > 0)
                        {
                            this.isDefaultoForFTA = true;
                            if (!defaultvalue.StartsWith("CLSID") && !defaultvalue.EndsWith(".exe"))
                            {
                                ProgIDs.Add(defaultvalue);
                                this.isDefaultoForFTA = true;
                                if (CheckForBadlyFormedPid(defaultvalue))
                                {
                                    this.HasBadlyFormedPID = true;
                                }
                            }
                        }
                    }

                }
            }

            if (Regkey.ChildNodes != null)
            {
                RKey OpenWithProgidsKey = Regkey.FindSubkey("OpenWithProgids");
                if (OpenWithProgidsKey != null)
                {
                    if (OpenWithProgidsKey.ChildValues != null)
                    {
                        foreach (RValue openwithprogid in OpenWithProgidsKey.ChildValues)
                        {
                            // Value names under OpenWithProgids are taken as ProgIDs. An empty
                            // name, the unnamed default, is skipped. Duplicates here are found by
                            // case-sensitive equality, unlike the manifest constructor.
                            if (openwithprogid.NameLength > 0)
                            {
                                bool found = false;
                                foreach (string s in ProgIDs)
                                {
                                    if (s.Equals(openwithprogid.Name))
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                                if (found == false)
                                {
                                    ProgIDs.Add(openwithprogid.Name);
                                    if (CheckForBadlyFormedPid(openwithprogid.Name))
                                    {
                                        this.HasBadlyFormedPID = true;
                                    }
                                }
                            }
                        }
                    }
                }
                RKey OpenWithListKey = Regkey.FindSubkey("OpenWithList");
                if (OpenWithListKey != null)
                {
                    if (OpenWithListKey.ChildNodes != null)
                    {
                        foreach (RKey child in OpenWithListKey.ChildNodes)
                        {
                            // Only the subkey names of OpenWithList are kept; its values are not
                            // read.
                            analyzedopenwithlist.Add(child.Name);
                        }
                    }
                }               

                // GET SHELL COMMANDS
                RKey ShellKey  = Regkey.FindSubkey("Shell");
                if (ShellKey != null)
                {
                    if (ShellKey.ChildNodes != null)
                    {
                        // Each verb subkey is stored twice. Its name goes into ShelCommands, and a
                        // DisplayAnalyzedShellCommand built from the whole key goes into
                        // analyzedshellcommands, which ShellCommandsList formats.
                        foreach (RKey child in ShellKey.ChildNodes)
                        {
                            // currently overloaded but basically only gets name
                            ShelCommands.Add(child.Name);

                            DisplayAnalyzedShellCommand shell_child = new DisplayAnalyzedShellCommand(child);
                            analyzedshellcommands.Add(shell_child);
                        }
                    }
                }

                // GET SHELL EXTENSIONS
                RKey ShellExKey = Regkey.FindSubkey("ShellEx");
                if (ShellExKey != null)
                {
                    // get subkeys of ShellEx
                    if (ShellExKey.ChildNodes != null)
                    {
                        foreach (RKey ShellExChild in ShellExKey.ChildNodes)
                        {
                            // two choices here...each of them has huge differences...
                            string shexName = ShellExChild.Name;

                            // A ShellEx child with a subkey list gets one entry per leaf, each
                            // labelled with the child's name. A child whose ChildNodes is null
                            // gets one entry from its own default value, or an empty string if it
                            // has none. A non-null but empty subkey list adds nothing.
                            if (ShellExChild.ChildNodes != null)
                            {
                                foreach (RKey leaf in ShellExChild.ChildNodes)
                                {
                                    DisplayAnalyzedShellEx disShElx = new DisplayAnalyzedShellEx(shexName, leaf);
                                    analyzedshellextensions.Add(disShElx);
                                }
                            }
                            else
                            {
                                string Val = "";
                                if (ShellExChild.ChildValues != null)
                                {
                                    RValue val = ShellExChild.FindValueName("");
                                    if (val != null)
                                    {
                                        Val = val.GetAsString();
                                    }
                                }
                                DisplayAnalyzedShellEx disShElx = new DisplayAnalyzedShellEx(shexName, Val);
                                analyzedshellextensions.Add(disShElx);
                            }

                        }
                    }
                }

                // ShellNew Handling
                RKey ShellNewKey = Regkey.FindSubkey("ShellNew");
                if (ShellNewKey != null)
                {
                    if (ShellNewKey.ChildValues != null)
                    {
                        // A ShellNew key is analyzed only when it has a values list; otherwise
                        // analyzedshellnew stays null.
                        analyzedshellnew = new DisplayAnalyzedShellNew(ShellNewKey);
                    }
                }

                // PersistentHandlerKey
                RKey PersistentHandlerKey = Regkey.FindSubkey("PersistentHandler");
                if (PersistentHandlerKey != null)
                {
                    if (PersistentHandlerKey.ChildValues != null)
                    {
                        // Only the PersistentHandler key's default value is kept, as text.
                        RValue val = PersistentHandlerKey.FindValueName("");
                        if (val != null)
                        {
                            persistenthandler = val.GetAsString();
                        }
                    }
                }
            }
        }
        #endregion ctor


        /// <summary>
        /// Flags a ProgID as malformed when it contains '/'. For example, App/Doc.1 gives true and
        /// App.Doc.1 gives false; null gives false.
        /// </summary>
        private bool CheckForBadlyFormedPid(string ProgId)
        {
            if (ProgId != null)
            {
                if (ProgId.Contains('/'))
                {
                    return true;
                }
            }
            return false;
        }

        // AppV Manifest Data
        public string extensionname = "";
        public string friendlytypename = "";
        /// <summary>
        /// contenttype, perceivedtype and friendlytypename are filled only by the registry
        /// constructor, so manifest records leave them empty.
        /// </summary>
        public string contenttype = "";
        public string perceivedtype = "";
        public string description = "";
        /// <summary>
        /// Filled by both constructors in the order the IDs are found, following each constructor's
        /// own duplicate rule.
        /// </summary>
        public List<string> ProgIDs = new List<string>();
        public string defaultvalue = "";
        public bool isDefaultoForFTA = false;
        public bool isOptionalViaAppCapabilities = false;
        public string OptionalAppCapabilityProgId = "";

        // display data
        /// <summary>
        /// Gets a display list of open with extensions!
        /// </summary>
        public string OpenWithList
        {
            // Joins the open-with names one per line and trims newlines only at the ends. For
            // example, [a, b] gives a and b on two lines, and an empty list gives an empty string.
            get
            {
                string ow = "";
                foreach (string s in analyzedopenwithlist)
                {
                    ow = ow + s + "\n";
                }
                return ow.Trim(new char[] { '\n' });
            }
        }
        
        /// <summary>
        /// Gets analyzed shell extension list!
        /// </summary>
        public string ShellExList
        {
            // Each line reads type: name ==> COM Guid clsid, taken from the DisplayAnalyzedShellEx
            // fields. Newlines go only between lines, so no entries gives an empty string.
            get
            {
                string shex = "";
                foreach (DisplayAnalyzedShellEx shell in analyzedshellextensions)
                {
                    if(shex.Length > 0)
                    {
                        shex += "\n";
                    }
                    shex = shex + shell.shex_type + ": " + shell.shex_name + " ==> COM Guid " + shell.shex_clsId;
                }
                return shex;
            }
        }

        /// <summary>
        /// Gets shell commands from analyzed code
        /// </summary>
        public string ShellCommandsList
        {
            // Each line reads verb = command. Only the registry constructor fills
            // analyzedshellcommands, so manifest records give an empty string.
            get
            {
                string shcmd = "";
                foreach (DisplayAnalyzedShellCommand shell in analyzedshellcommands)
                {
                    if (shcmd.Length > 0)
                    {
                        shcmd += "\n";
                    }
                    shcmd = shcmd + shell.verb + " = " + shell.command;
                }
                return shcmd;
            }
        }

        // analyzed data
        public List<string> analyzedopenwithlist = new List<string>();
        public List<DisplayAnalyzedShellEx> analyzedshellextensions = new List<DisplayAnalyzedShellEx>();
        public DisplayAnalyzedShellNew analyzedshellnew { get; set; }
        /// <summary>
        /// Plain command labels: friendly or verb names from the manifest, subkey names from the
        /// registry.
        /// </summary>
        public List<string> ShelCommands = new List<string>();
        public List<DisplayAnalyzedShellCommand> analyzedshellcommands = new List<DisplayAnalyzedShellCommand>();
        public string persistenthandler { get; set; }   
        /// <summary>
        /// Set by any ProgID check during construction; AnalyzeFTAs reads it to set its
        /// package-level flag.
        /// </summary>
        public bool HasBadlyFormedPID = false;

    }

    public class AnalyzeFTAs
    {
        #region member vars
        /// <summary>
        /// True once any record added to ftalist reports a malformed ProgID. Dot-extension records
        /// never affect it, because they are not added to ftalist.
        /// </summary>
        public bool HasABadlyFormedPID = false;
        /// <summary>
        /// Number of special entries at the end of displayAnalyzedFtaList; dot extensions are
        /// inserted in front of them using this count.
        /// </summary>
        int numberofSpecialinFtaList = 0;
        /// <summary>
        /// Holds the manifest records first, then registry records for the special keys only.
        /// </summary>
        public List<AnalyzedFTA> ftalist = new List<AnalyzedFTA>();
        public List<DisplayAnalyzedFTA> displayAnalyzedFtaList = new List<DisplayAnalyzedFTA>();
        public List<DisplayAnalyzedProgID> displayAnalyzedProgIdList = new List<DisplayAnalyzedProgID>();
        #endregion member vars

        #region ctor

        /// <summary>
        /// p's FilePathName is opened as a zip archive, so it must point at a readable archive. acs
        /// must be non-null. Each registry file may be null and is then skipped.
        /// </summary>
        public AnalyzeFTAs(PkgItem p, AnalyzeApplicationCapabilities acs, RegDatFile RegdFile_SeqNative, RegDatFile RegdFile_SeqWow, Analyze_IssueTracking IssueList)
        {
            // The archive stays open for every manifest entry so each AnalyzedFTA can read its
            // icon from it. The using block closes it before any registry key is read.
            using (ZipFile zf = new ZipFile(p.FilePathName))
            {
                // this is data form the Manifest

                for (int i = 0; i < p.PkgAppxManifest.manifest.extensions.FileTypeAssociationList.Count; i++)
                {
                    // Entries with a null or empty extension name are skipped entirely.
                    if (p.PkgAppxManifest.manifest.extensions.FileTypeAssociationList[i].fileextension.name != null)
                    {
                        if (p.PkgAppxManifest.manifest.extensions.FileTypeAssociationList[i].fileextension.name.Length > 0)
                        {
                            // Both the membership test and the ProgID lookup compare extension
                            // text exactly, case included.
                            bool isInCapabilities = IsInCapabilities(p.PkgAppxManifest.manifest.extensions.FileTypeAssociationList[i].fileextension.name, acs.ftas);
                            string szProgId = "";
                            if (isInCapabilities)
                            {
                                szProgId = GetProgIDFromCapabilities(p.PkgAppxManifest.manifest.extensions.FileTypeAssociationList[i].fileextension.name, acs.ftas);
                            }
                            // The whole list and the index are passed rather than the entry, and
                            // AnalyzedFTA reads the entry itself.
                            AnalyzedFTA ftaa = new AnalyzedFTA(p.PkgAppxManifest.manifest.extensions.FileTypeAssociationList, i, isInCapabilities, szProgId, zf);
                            this.ftalist.Add(ftaa);
                            if (ftaa.HasBadlyFormedPID)
                            {
                                HasABadlyFormedPID = true;
                            }
                        }
                    }
                }
            }           

            // OK Now deal with registries, do it "after" we do the file assocs, because then any preregistered file referencs still override some of the file assocs....
            // in case file assocs point to .... advertisee extensions or something

            // native ones

            if (RegdFile_SeqNative != null)
            {
                // Machine Classes is read before user Classes, and the native file before the Wow
                // file. AnalyzeFTA_ChildNode appends as it goes, so this order sets the order of
                // the display lists.
                RKey ClassesKey = RegdFile_SeqNative.OpenKey(@"Registry\Machine\Software\Classes");
                if (ClassesKey != null)
                {
                    if (ClassesKey.ChildNodes != null)
                    {
                        foreach (RKey child in ClassesKey.ChildNodes)
                        {
                            AnalyzeFTA_ChildNode(child);
                        }
                    }
                }
                RKey UserClassesKey = RegdFile_SeqNative.OpenKey(@"Registry\User\Software\Classes");
                if (UserClassesKey != null)
                {
                    if (UserClassesKey.ChildNodes != null)
                    {
                        foreach (RKey child in UserClassesKey.ChildNodes)
                        {
                            AnalyzeFTA_ChildNode(child);
                        }
                    }
                }
            }

            // WOW ones
            if (RegdFile_SeqWow != null)
            {
                // The WoW section opens the same Classes keys from RegdFile_SeqWow, as the other
                // analyzers read that file.
                RKey ClassesKey = RegdFile_SeqWow.OpenKey(@"Registry\Machine\Software\Classes");
                if (ClassesKey != null)
                {
                    if (ClassesKey.ChildNodes != null)
                    {
                        foreach (RKey child in ClassesKey.ChildNodes)
                        {
                            AnalyzeFTA_ChildNode(child);
                        }
                    }
                }
                RKey UserClassesKey = RegdFile_SeqWow.OpenKey(@"Registry\User\Software\Classes");
                if (UserClassesKey != null)
                {
                    if (UserClassesKey.ChildNodes != null)
                    {
                        foreach (RKey child in UserClassesKey.ChildNodes)
                        {
                            AnalyzeFTA_ChildNode(child);
                        }
                    }
                }
            }
            // Raised once for the whole package, however many records were flagged.
            if (HasABadlyFormedPID)
            {
               IssueList.AddIssue(Analyze_IssueTracking.Issue.MALFORMED_FILE_ASSOCIATIONS);
            }
        }

        /// <summary>
        /// Sorts one Classes child by name, and ignores keys with a deletion marker. The name * and
        /// the names Directory, Drive, Folder and Partition (these four ignoring case) make a full
        /// record appended to ftalist and to the display list. Names starting with a dot become
        /// display-only records, a set of structural names is skipped, and any other name becomes a
        /// DisplayAnalyzedProgID.
        /// </summary>
        void AnalyzeFTA_ChildNode(RKey child)
        {
            try
            {
                if (!child.KeyHas_DeletionMarker)
                {
                    if (child.Name.Equals("*"))
                    {
                        AnalyzedFTA fa = new AnalyzedFTA(child);
                        this.ftalist.Add(fa);
                        if(fa.HasBadlyFormedPID)
                        {
                            HasABadlyFormedPID = true;
                        }
                        DisplayAnalyzedFTA df = new DisplayAnalyzedFTA(fa, true);
                        displayAnalyzedFtaList.Add(df);
                        numberofSpecialinFtaList++;
                    }
                    else if (child.Name.ToUpper().Equals("DIRECTORY"))
                    {
                        AnalyzedFTA fa = new AnalyzedFTA(child);
                        this.ftalist.Add(fa);
                        if (fa.HasBadlyFormedPID)
                        {
                            HasABadlyFormedPID = true;
                        }
                        DisplayAnalyzedFTA df = new DisplayAnalyzedFTA(fa, true);
                        displayAnalyzedFtaList.Add(df);
                        numberofSpecialinFtaList++;
                    }
                    else if (child.Name.ToUpper().Equals("DRIVE"))
                    {
                        AnalyzedFTA fa = new AnalyzedFTA(child);
                        this.ftalist.Add(fa);
                        if (fa.HasBadlyFormedPID)
                        {
                            HasABadlyFormedPID = true;
                        }
                        DisplayAnalyzedFTA df = new DisplayAnalyzedFTA(fa, true);
                        displayAnalyzedFtaList.Add(df);
                        numberofSpecialinFtaList++;
                    }
                    else if (child.Name.ToUpper().Equals("FOLDER"))
                    {
                        AnalyzedFTA fa = new AnalyzedFTA(child);
                        this.ftalist.Add(fa);
                        if (fa.HasBadlyFormedPID)
                        {
                            HasABadlyFormedPID = true;
                        }
                        DisplayAnalyzedFTA df = new DisplayAnalyzedFTA(fa, true);
                        displayAnalyzedFtaList.Add(df);
                        numberofSpecialinFtaList++;
                    }
                    else if (child.Name.ToUpper().Equals("PARTITION"))
                    {
                        AnalyzedFTA fa = new AnalyzedFTA(child);
                        this.ftalist.Add(fa);
                        if(fa.HasBadlyFormedPID)
                        {
                            HasABadlyFormedPID = true;
                        }
                        DisplayAnalyzedFTA df = new DisplayAnalyzedFTA(fa, true);
                        displayAnalyzedFtaList.Add(df);
                        numberofSpecialinFtaList++;
                    }
                    else if (child.Name.StartsWith("."))
                    {
                        DisplayAnalyzedFTA df = new DisplayAnalyzedFTA(new AnalyzedFTA(child), false);
                        // Inserting at Count minus the special count keeps special entries last.
                        // With [.doc, *, Folder], Count is 3 and the special count 2, so a new
                        // .txt goes to index 1, giving [.doc, .txt, *, Folder].
                        displayAnalyzedFtaList.Insert(displayAnalyzedFtaList.Count - numberofSpecialinFtaList, df);
                    }

                    // skip these guys...
                    else if (child.Name.ToUpper().Equals("CLSID") ||
                        child.Name.ToUpper().Equals("INTERFACE") ||
                        child.Name.ToUpper().Equals("APPLICATION") ||
                        child.Name.ToUpper().Equals("APPLICATIONS") ||
                        child.Name.ToUpper().Equals("TYPELIB") ||
                        child.Name.ToUpper().Equals("APPID") ||
                        child.Name.ToUpper().Equals("DIRECTSHOW") ||
                        child.Name.ToUpper().Equals("INSTALLER") ||
                        child.Name.ToUpper().Equals("MIME") ||
                        child.Name.ToUpper().Equals("SOFTWARE") ||
                        child.Name.ToUpper().Equals("PROTOCOLS") ||
                        child.Name.ToUpper().Equals("WOW6432NODE"))
                    {
                        // I don't analyze these, they are reg data, that have a substructure
                        // I don't display them in vanilla File Assoc, also same goes for "Local Settings", "FileType", "Licenses", below.
                        child.Name.ToString();
                    }
                    else if (child.Name.Equals("FileType") ||
                        child.Name.Equals("Licenses") ||
                        child.Name.Equals("Local Settings"))
                    {
                        // skip these guys...
                        child.Name.ToString();
                    }
                    else
                    {
                        //only display prog ids
                        DisplayAnalyzedProgID df = new DisplayAnalyzedProgID(child);
                        // Every name not matched above ends up here, so this list holds all
                        // remaining Classes children.
                        displayAnalyzedProgIdList.Add(df);
                    }
                }
            }
            catch(Exception ex)
            {
                // Any exception drops the rest of this key's handling. Its message is only kept in
                // a local, and any record appended before the failure stays in the lists.
                string s = ex.Message;
            }
        }

        #endregion ctor


        /// <summary>
        /// Returns true on the first extension equal to s, case-sensitive. An empty ftas gives
        /// false.
        /// </summary>
        public bool IsInCapabilities(string s, List<AnalyzedAC_FileAssociation> ftas)
        {
            foreach(AnalyzedAC_FileAssociation item in ftas)
            {
                if(s.Equals(item.extension))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses only the first matching entry and returns its progid, or an empty string when that
        /// progid is null. No match also gives an empty string, so the result alone cannot tell the
        /// two cases apart.
        /// </summary>
        public string GetProgIDFromCapabilities(string s, List<AnalyzedAC_FileAssociation> ftas)
        {
            foreach (AnalyzedAC_FileAssociation item in ftas)
            {
                if (s.Equals(item.extension))
                {
                    if(item.progid != null)
                    {
                        return item.progid;
                    }
                    return "";
                }
            }
            return "";
        }
    }
}
