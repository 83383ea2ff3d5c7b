/*
 * Builds one display row for a COM entry of an App-V manifest, turning its x86 and x64 classes and
 * interfaces, ProgIDs, AppIDs and type libraries into labelled, newline-separated text columns.
 * The constructor works through these parts in a fixed order, and the helper methods append to the
 * same shared fields as it goes. ProgIDs, AppIDs and implemented categories also go into a lazily
 * created tree of extra details. The collected class IDs are then matched against the package's
 * shell extensions, browser plugins and file type associations to tag how each bitness is used.
 * AppIDs are looked up in the sequenced native and Wow registry files, and a RemoteServerName
 * value there marks the row as DCOM.
 */
using AppV_Manage;
using AppV_Manage.AppVManifest;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;

namespace AppV_Manage
{
    /// <summary>
    /// Every string column accumulates across all parts of the COM entry. A later entry on a column
    /// that is already in use goes on its own line, repeating the column's label where it has one.
    /// </summary>
    public class Anal_DisplayComRow
    {
        /// <summary>
        /// EntryType, SubType and Name begin with their labels and gain further labelled lines as
        /// more parts are found; ClassIdOrEquiv and detail1 to detail3 begin empty.
        /// </summary>
        public string EntryType { get; set; }
        public string SubType { get; set; }
        public string ClassIdOrEquiv { get; set; }
        public string Name { get; set; }
        public string detail1 { get; set; }
        public string detail2 { get; set; }
        public string detail3 { get; set; }
        public string Usage { get; set; }
        /// <summary>
        /// Per-bitness usage text. The helpers build it up, and the constructor merges it into
        /// Usage only at its very end.
        /// </summary>
        private string UsageX86 { get; set; }
        private string UsageX64 { get; set; }
        /// <summary>
        /// Created on first need by Create_ExDetailTreSource_IfNeeded. It stays null when the entry
        /// has no ProgIDs, AppIDs or implemented categories.
        /// </summary>
        public Anal_DisplayComExDetails _ExDetailTreeSource; 
        private List<Anal_DisplayComExDetails> _ExDetailTreeSourceList = new List<Anal_DisplayComExDetails>();
        /// <summary>
        /// Exposed as a list so it can serve as a tree source. It holds at most one element, the
        /// detail root, added at the end of the constructor.
        /// </summary>
        public List<Anal_DisplayComExDetails> ExDetailTreeSource => _ExDetailTreeSourceList; 

        /// <summary>
        /// Display texts such as "Has x86: FALSE" or "Has ProgIDs: TRUE (4)", completed by the
        /// constructor.
        /// </summary>
        public string has_x86 { get; set; }
        public string has_x64 { get; set; }
        public string has_progids { get; set; }
        public string has_typelibraries { get; set; }
        public string has_appids { get; set; }
        /// <summary>
        /// Set when any AppID, whether from the AppID list or from a class's appid, has a
        /// RemoteServerName in the registry files.
        /// </summary>
        public bool has_DCOM { get; set; }

        /// <summary>
        /// Initial label texts. Comparing a field's current length or value with these tells
        /// whether anything has been appended to it yet.
        /// </summary>
        private readonly string OrigEntryType = "EntryType: ";
        private readonly string OrigSubType="SubType: ";
        private readonly string OrigUsage = "Usage: ";
        private readonly string OrigName = "Name: ";
        /// <summary>
        /// Order matters here. The class and interface helpers must run before the ProgID and type
        /// library steps, which only fill ClassIdOrEquiv while it is still empty. DisplayCrossUsage
        /// must come after all of them, because it matches against ClassIdOrEquiv and inspects
        /// SubType. It must also come before Usage is assembled from UsageX86 and UsageX64.
        /// </summary>
        public Anal_DisplayComRow(PkgItem p, RegDatFile RegdFile_SeqNative, RegDatFile RegdFile_SeqWow, AppVManifest.ComObject com)
        {
            EntryType= OrigEntryType;
            SubType = OrigSubType;
            ClassIdOrEquiv = "";
            Name = OrigName;
            detail1 = "";
            detail2 = "";
            detail3 = "";
            // Usage stays empty until the end. Both bitness texts start as "Usage: " so that each
            // merged line carries the label.
            Usage = "";
            UsageX86 = OrigUsage;
            UsageX64 = OrigUsage;
            // These local flags are kept apart from the has_x86 and has_x64 display strings; they
            // drive DisplayCrossUsage and the final Usage merge.
            bool has_x86_BOOL = false;
            bool has_x64_BOOL = false;


            has_x86 = "Has x86: ";
            has_x64 = "Has x64: ";
            has_progids = "Has ProgIDs: ";
            has_typelibraries = "Has TypeLibraries: ";
            has_appids = "Has AppIDs: ";

            has_DCOM = false;


            // A present x86 element counts as x86 even if it holds neither a class nor an
            // interface list; has_x86 then reads just "Has x86: TRUE".
            if (com.typex86 != null)
            {
                has_x86_BOOL = true;
                has_x86 += "TRUE";
                #region Process x86 element in manifest
                if (com.typex86.comclasslist != null)
                {
                    // A second entry type starts a new labelled line. After an x86 class list,
                    // EntryType is "EntryType: COM Class "; an x86 interface list then makes it
                    // "EntryType: COM Class \nEntryType: COM Interface ".
                    if (EntryType.Length > OrigEntryType.Length) { EntryType = EntryType + "\n" + OrigEntryType; }
                    EntryType += "COM Class ";
                    // Appends the list size with the current culture's group separators. With
                    // three classes, has_x86 becomes "Has x86: TRUE(cc=3) ".
                    has_x86 = has_x86 + "(cc=" + com.typex86.comclasslist.Count.ToString("N0") + ") ";
                    DisplayRowAsComClasList(false, com.typex86.comclasslist, RegdFile_SeqNative, RegdFile_SeqWow);
                    // detail3 gets one bitness tag per class or interface list processed,
                    // newline-separated, so both x86 lists give "x86\nx86".
                    if (detail3.Length > 0) { detail3 += "\n"; }
                    detail3 += "x86";
                }
                if (com.typex86.cominterfacelist != null)
                {
                    if (EntryType.Length > OrigEntryType.Length) { EntryType = EntryType + "\n" + OrigEntryType; }
                    EntryType += "COM Interface ";
                    has_x86 = has_x86 + "(ci=" + com.typex86.cominterfacelist.Count.ToString("N0") + ") ";
                    // Interfaces append to SubType on its current line without a new label, unlike
                    // the class subtypes added in DisplayRowAsComClasList.
                    SubType += "TypeLibrary Interface ";
                    DisplayRowAsComInterfaceList(com.typex86.cominterfacelist);
                    if (detail3.Length > 0) { detail3 += "\n"; }
                    detail3 += "x86";
                }
                #endregion
            }
            else
            {
                has_x86 += "FALSE";
            }


            // Handled like the x86 branch but passing true to the class helper, so ActiveX usage
            // lands in UsageX64. Its lines follow any x86 lines in every column.
            if (com.typex64 != null)
            {
                has_x64_BOOL = true;
                #region Process x64 element in manifest
                has_x64 += "TRUE";
                if (com.typex64.comclasslist != null)
                {
                    if (EntryType.Length > OrigEntryType.Length) { EntryType = EntryType + "\n" + OrigEntryType; }
                    EntryType += "COM Class ";
                    has_x64 = has_x64 + "(cc=" + com.typex64.comclasslist.Count.ToString("N0") + ") ";
                    DisplayRowAsComClasList(true, com.typex64.comclasslist, RegdFile_SeqNative, RegdFile_SeqWow);
                    if (detail3.Length > 0) { detail3 += "\n"; }
                    detail3 += "x64";
                }
                if (com.typex64.cominterfacelist != null)
                {
                    if (EntryType.Length > OrigEntryType.Length) { EntryType = EntryType + "\n" + OrigEntryType; }
                    EntryType += "COM Interface ";
                    has_x64 = has_x64 + "(ci=" + com.typex64.cominterfacelist.Count.ToString("N0") + ") ";
                    SubType += "TypeLibrary Interface ";
                    DisplayRowAsComInterfaceList(com.typex64.cominterfacelist);
                    if (detail3.Length > 0) { detail3 += "\n"; }
                    detail3 += "x64";
                }
                #endregion
            }
            else
            {
                has_x64 += "FALSE";
            }

            // With no class or interface element, the ProgID becomes its own labelled entry type;
            // otherwise "w/ProgID " is added to the last entry line as a qualifier.
            if (com.ProgIdList != null && com.ProgIdList.Count()>0)
            {
                if (com.typex86 == null && com.typex64 == null)
                {
                    if (EntryType.Length > OrigEntryType.Length) { EntryType = EntryType + "\n" + OrigEntryType; }
                    EntryType += "COM ProgID ";
                }
                else
                {
                    EntryType += "w/ProgID ";
                }
                // Reads "Has ProgIDs: TRUE (2)" for two ProgIDs.
                has_progids = has_progids + "TRUE (" + com.ProgIdList.Count().ToString("N0") + ")";

                #region
                // Ensures the detail root and its three lists exist before the ProgIDs group is
                // added to it.
                Create_ExDetailTreSource_IfNeeded();
                Anal_DisplayComExDetails_ProgIds ProgIds = new Anal_DisplayComExDetails_ProgIds();
                foreach (AppVManifest.ComProgId progid in com.ProgIdList)
                {
                    
                    // A ProgID classid is used only when no class or interface has already filled
                    // ClassIdOrEquiv. Once the first one is written, the length check stops later
                    // ProgIDs from adding theirs.
                    if (progid.classid != null && this.ClassIdOrEquiv.Length == 0)
                    {
                        if (ClassIdOrEquiv.Length > 0) { ClassIdOrEquiv += "\n"; }
                        ClassIdOrEquiv += "ProgId ClassID: " + progid.classid;
                    }
                    // Each ProgID gets its own detail node; fields missing from the manifest are
                    // simply not set on it.
                    Anal_DisplayComExDetails_ProgId ProgId = new Anal_DisplayComExDetails_ProgId();

                    if (progid.classid != null)
                    {
                        ProgId.SetClassId(progid.classid);
                    }
                    if (progid.name != null)
                    {
                        ProgId.SetName(progid.name);
                    }
                    if (progid.description != null)
                    {
                        ProgId.SetDescrption(progid.description);
                    }

                    if (progid.currentversionprogid != null)
                    {
                        ProgId.SetCVP(progid.currentversionprogid);
                    }
                    if (progid.insertableobject != null)
                    {
                        ProgId.SetInsertableObject(progid.insertableobject);
                    }
                    if (progid.StdFileEditingProtocol != null)
                    {
                        // Only the server part of the standard file editing protocol is shown.
                        ProgId.SetSEFP(progid.StdFileEditingProtocol.server);
                    }
                    ProgIds.ProgIDs.Add(ProgId);

                } //foreach (AppVManifest.ComProgId progid in com.ProgIdList)
                // All ProgIDs of this entry go in as a single group under the detail root.
                _ExDetailTreeSource.ProgIDs.Add(ProgIds);
                #endregion
            }
            else
            {
                has_progids += "FALSE";
            }



            // An empty AppID list is treated like a missing one and leaves "Has AppIDs: FALSE".
            if (com.AppIdList != null && com.AppIdList.Count() > 0)
            {

                has_appids = has_appids + "TRUE (" + com.AppIdList.Count().ToString("N0") + ")";
                // Every AppID is checked by its name in both registry files; a single match is
                // enough to mark the row as DCOM.
                bool IsAppIdForDCOMRemoteServer = false;
                foreach (AppVManifest.ComAppId aid in com.AppIdList)
                {
                    if (Analyze_VAppId_ForDCOMRemoteServer(aid.name, RegdFile_SeqNative, RegdFile_SeqWow))
                    {
                        IsAppIdForDCOMRemoteServer = true;
                        has_DCOM = true;
                    }
                }
                // Same placement rule as ProgIDs: its own labelled entry when there is no class
                // element, a qualifier otherwise, carrying the DCOM result in both cases.
                if (com.typex86 == null && com.typex64 == null)
                {
                    if (IsAppIdForDCOMRemoteServer==true)
                    {
                        if (EntryType.Length > OrigEntryType.Length) { EntryType = EntryType + "\n" + OrigEntryType; }
                        EntryType += "AppID(DCOM) ";
                    }
                    else
                    {
                        if (EntryType.Length > OrigEntryType.Length) { EntryType = EntryType + "\n" + OrigEntryType; }
                        EntryType += "AppID(notDCOM) ";
                    }

                }
                else
                {
                    if (IsAppIdForDCOMRemoteServer == true)
                    {
                        EntryType += "w/AppID(DCOM) ";
                    }
                    else
                    {
                        EntryType += "w/AppID(notDCOM) ";
                    }
                }



                #region
                // Called again here because the ProgID step may not have run.
                Create_ExDetailTreSource_IfNeeded();
                // AppIDs get a labelled group with a count; the ProgIDs group above is added
                // without a label or value being set here.
                Anal_DisplayComExDetail_AppIds AppIDs = new Anal_DisplayComExDetail_AppIds();
                AppIDs.Label = "AppIDs: ";
                // For two AppIDs this gives "(2)", shown next to the "AppIDs: " label.
                AppIDs.Value = "(" + com.AppIdList.Count().ToString("N0") + ")";
                foreach (AppVManifest.ComAppId appid in com.AppIdList)
                {
                    // Each AppID node gets only the fields that are present in the manifest.
                    Anal_DisplayComExDetail_AppId AppIdN = new Anal_DisplayComExDetail_AppId();
                    if (appid.appid != null)
                    {
                        AppIdN.SetId(appid.appid);
                    }
                    if (appid.name != null)
                    {
                        AppIdN.SetName(appid.name);
                    }
                    if (appid.runas != null)
                    {
                        AppIdN.SetRunAs(appid.runas);
                    }
                    AppIDs.AppIds.Add(AppIdN);

                }  //foreach (AppVManifest.ComAppId appid in com.AppIdList)
                _ExDetailTreeSource.AppIDs.Add(AppIDs);
                #endregion
            }
            else
            {
                has_appids += "FALSE";
            }



            if (com.TypeLibraries != null && com.TypeLibraries.Count() > 0)
            {

                // Type libraries follow the same own-entry or qualifier rule and add nothing to
                // the extra detail tree.
                if (com.typex86 == null && com.typex64 == null)
                {
                    if (EntryType.Length > OrigEntryType.Length) { EntryType = EntryType + "\n" + OrigEntryType; }
                    EntryType += "COM Library ";
                }
                else
                {
                    EntryType += "w/TypeLibrary ";
                }
                has_typelibraries = has_typelibraries + "TRUE (" + com.TypeLibraries.Count().ToString("N0") + ")";
                foreach (AppVManifest.ComTypeLibrary x in com.TypeLibraries)
                {
                    // Takes only the first type library ID that has a value, and only when
                    // classes, interfaces and ProgIDs left ClassIdOrEquiv empty.
                    if (x.TypeLibraryId != null && this.ClassIdOrEquiv.Length == 0)
                    {
                        if (ClassIdOrEquiv.Length > 0) { ClassIdOrEquiv += "\n"; }
                        ClassIdOrEquiv += "Library ClassID: " + x.TypeLibraryId;
                    }
                }

                
            }
            else
            {
                has_typelibraries += "FALSE";
            }



            // Appends shell extension, browser plugin and file type usage to UsageX86 and
            // UsageX64, and may add a fallback SubType label, so it needs the finished
            // ClassIdOrEquiv and SubType.
            DisplayCrossUsage(p, com, has_x86_BOOL, has_x64_BOOL);


            // Merges the bitness texts: x86 alone gives UsageX86, x64 alone gives UsageX64, and
            // both give, for example, "Usage: ActiveX \nUsage: ". With neither, Usage stays empty.
            Usage = "";
            if (has_x86_BOOL)
            {
                Usage = UsageX86;
            }
            if (has_x64_BOOL)
            {
                if (has_x86_BOOL)
                {
                    Usage += "\n";
                }
                Usage += UsageX64;
            }
            // The detail root is published only if some step created it.
            if (_ExDetailTreeSource != null)
            {
                _ExDetailTreeSourceList.Add(_ExDetailTreeSource);
            }
        }

        /// <summary>
        /// Walks the classes of one bitness and appends to the shared columns: IDs to
        /// ClassIdOrEquiv, names to Name, server kinds to SubType, and their paths and settings to
        /// detail1 and detail2. IsX64 only decides which usage text receives ActiveX. Both registry
        /// files are passed through to the AppID check.
        /// </summary>
        private void DisplayRowAsComClasList(Boolean IsX64, List<AppVManifest.ComClass> comclasslist, RegDatFile RegdFile_SeqNative, RegDatFile RegdFile_SeqWow)
        {
            foreach (AppVManifest.ComClass cl in comclasslist)
            {
                if (cl.classid != null)
                {
                    // Every class ID is kept, one per line, so ClassIdOrEquiv can hold several IDs
                    // for DisplayCrossUsage to search later.
                    if (ClassIdOrEquiv.Length > 0) { ClassIdOrEquiv += "\n"; }
                    ClassIdOrEquiv += "ClassID: " + cl.classid;
                }
                if (cl.name != null)
                {
                    // Names of later classes start a new "Name: " line; a class without a name
                    // adds nothing.
                    if (Name.Length > OrigName.Length) { Name = Name + "\n" + OrigName; }
                    Name = Name + cl.name + " ";
                }
                if (cl.inprocserver != null)
                {
                    // A class can list several server kinds, and each one after the first on the
                    // row starts a new "SubType: " line. An in-process server followed by a local
                    // server gives "SubType: InProcess Server \nSubType: OutOfProcess Server ".
                    if (SubType.Length > OrigSubType.Length) { SubType = SubType + "\n" + OrigSubType; }
                    SubType += "InProcess Server ";
                    if (cl.inprocserver.assembly != null)
                    {
                        // detail1 and detail2 have no label prefix, so the first entry goes in as
                        // is and later ones are newline-separated.
                        if (detail1.Length > 0) { detail1 = detail1 + "\n"; }
                        detail1 = detail1 + "Assembly: " + cl.inprocserver.assembly;
                    }
                    if (cl.inprocserver.library != null)
                    {
                        if (detail1.Length > 0) { detail1 = detail1 + "\n"; }
                        detail1 = detail1 + "Library: " + cl.inprocserver.library;
                    }
                    if (cl.inprocserver.threadingmodel != null)
                    {
                        if (detail2.Length > 0) { detail2 = detail2 + "\n"; }
                        detail2 = detail2 + "ThreadingModel: " + cl.inprocserver.threadingmodel;
                    }

                }
                // An in-process handler's file goes to detail1 under "File: ".
                if (cl.inprochandler != null)
                {
                    if (SubType.Length > OrigSubType.Length) { SubType = SubType + "\n" + OrigSubType; }
                    SubType += "InProcess Handler ";
                    if (detail1.Length > 0) { detail1 = detail1 + "\n"; }
                    detail1 = detail1 + "File: " + cl.inprochandler;
                }

                // For a local server, the command line goes to detail1 and the executable to
                // detail2, so the two columns can end up with different line counts for the same
                // class.
                if (cl.localserver != null)
                {
                    if (SubType.Length > OrigSubType.Length) { SubType = SubType + "\n" + OrigSubType; }
                    SubType += "OutOfProcess Server ";
                    if (cl.localserver.commandline != null)
                    {
                        if (detail1.Length > 0) { detail1 = detail1 + "\n"; }
                        detail1 = detail1 + "CommandLine: " + cl.localserver.commandline;
                    }
                    if (cl.localserver.serverexecutable != null)
                    {
                        if (detail2.Length > 0) { detail2 = detail2 + "\n"; }
                        detail2 = detail2 + "ServerExecutable: " + cl.localserver.serverexecutable;
                    }
                }

                if (cl.activexcontrol != null)
                {
                    // The flag is upper-cased before comparing with "TRUE", so "true" and "True"
                    // both count; any other text adds nothing.
                    if (cl.activexcontrol.ToUpper().Equals("TRUE"))
                    {
                        if (IsX64 == true)
                        {
                            UsageX64 += "ActiveX ";
                        }
                        else
                        {
                            UsageX86 += "ActiveX ";
                        }
                    }
                }

                if (cl.appid != null)
                {
                    // The DCOM verdict is appended to the current SubType line. The ProgID is
                    // shown only when the class also has an AppID.
                    if (Analyze_VAppId_ForDCOMRemoteServer(cl.appid, RegdFile_SeqNative, RegdFile_SeqWow) == true)
                    {
                        SubType = SubType + "+AppID(DCOM) ";
                        has_DCOM = true;
                    }
                    else
                    {
                        SubType = SubType + "+AppID(notDCOM) ";
                    }
                    if (detail1.Length > 0) { detail1 = detail1 + "\n"; }
                    detail1 = detail1 + "AppID: " + cl.appid;
                    if (cl.progid != null)
                    {
                        if (detail2.Length > 0) { detail2 = detail2 + "\n"; }
                        detail2 = detail2 + "ProgID: " + cl.progid;
                    }
                }

                // Each class with categories adds its own group to the detail tree, so two such
                // classes give two groups under ImplCategories.
                if (cl.implementedcategies != null && cl.implementedcategies.Count > 0)
                {
                    SubType = SubType + "w/Categories ";
                    #region
                    // Creates the detail root if needed; the later ProgID and AppID steps in the
                    // constructor reuse it.
                    Create_ExDetailTreSource_IfNeeded();
                    Anal_DisplayComExDetail_Implementations Implementations = new Anal_DisplayComExDetail_Implementations();
                    Implementations.Label = "Implemented Categories ";
                    Implementations.Value = "(" + cl.implementedcategies.Count().ToString("N0") + ")";
                    foreach (AppVManifest.ComImplementedCategory cat in cl.implementedcategies)
                    {
                        Anal_DisplayComExDetail_Implementation Implementation = new Anal_DisplayComExDetail_Implementation();
                        if (cat.id!=null)
                        {
                            Implementation.SetId(cat.id);
                        }
                        if (cat.name != null)
                        {
                            Implementation.SetName(cat.name);
                        }
                        Implementations.AddImp(Implementation);
                    }
                    _ExDetailTreeSource.ImplCategories.Add(Implementations);
                    #endregion
                }





            }
        }


        //In case this needs to be called more than once
        public void Create_ExDetailTreSource_IfNeeded()
        {
            // Repeated calls keep the existing root and only create whichever of its three lists
            // is still null, so groups added earlier are kept.
            if (_ExDetailTreeSource == null)
            {
                _ExDetailTreeSource = new Anal_DisplayComExDetails("Extra Details");
            }
            if (_ExDetailTreeSource.ImplCategories == null)
            {
                _ExDetailTreeSource.ImplCategories = new List<Anal_DisplayComExDetail_Implementations>();
            }
            if (_ExDetailTreeSource.AppIDs == null)
            {
                _ExDetailTreeSource.AppIDs = new List<Anal_DisplayComExDetail_AppIds>();
            }
            if (_ExDetailTreeSource.ProgIDs == null)
            {
                _ExDetailTreeSource.ProgIDs = new List<Anal_DisplayComExDetails_ProgIds>();
            }
        }
        /// <summary>
        /// Appends interface IIDs to detail1, proxy stub class IDs to ClassIdOrEquiv and method
        /// counts to detail2. An interface without an IID is skipped entirely, description and all.
        /// </summary>
        private void DisplayRowAsComInterfaceList(List<AppVManifest.ComInterface> cominterfacelist)
        {
            foreach (AppVManifest.ComInterface cif in cominterfacelist)
            {
                if (cif.interfaceid != null)
                {
                    if (detail1.Length > 0) { detail1 = detail1 + "\n"; }
                    detail1 = detail1 + "InterfaceIID: " + cif.interfaceid;
                    if (cif.description != null)
                    {
                        // The description goes onto the current Name line with no line break of
                        // its own.
                        Name = Name + "Description: " + cif.description;
                    }
                    // Proxy stub IDs sit in ClassIdOrEquiv next to class IDs, so DisplayCrossUsage
                    // also matches handlers against them.
                    if (cif.proxystubclassid != null)
                    {
                        if (ClassIdOrEquiv.Length > 0) { ClassIdOrEquiv += "\n"; }
                        ClassIdOrEquiv += "ProxyClassID: " + cif.proxystubclassid;
                    }
                    // A method count of zero or less is left out.
                    if (cif.nummethods > 0)
                    {
                        if (detail2.Length > 0) { detail2 = detail2 + "\n"; }
                        detail2 = detail2 + "NumMethods: " + cif.nummethods.ToString("N0");
                    }
                }
            }
        }

        /// <summary>
        /// Tags usage by matching entries from the package manifest's extensions against
        /// ClassIdOrEquiv. Each kind found is added to the usage text of every bitness the COM
        /// entry has. Matching is a substring search in the accumulated text, so an ID on any line
        /// of ClassIdOrEquiv counts. A matching handler seen more than once adds its tag more than
        /// once.
        /// </summary>
        private void DisplayCrossUsage(PkgItem p, ComObject com, bool has_x86, bool has_x64)
        {

            //ClassIDs
            if (ClassIdOrEquiv.Length > 0)  
            {
                //Look for shellex handlers...
                foreach (ShellExtension she in p.PkgAppxManifest.manifest.extensions.ShellExtensions)
                {
                    // Every shell extension handler kind is checked the same way. A handler whose
                    // registered class ID is contained in ClassIdOrEquiv adds its tag, for example
                    // "ShellEx_ContextMenu ", to UsageX86 and/or UsageX64 according to has_x86 and
                    // has_x64.
                    foreach (ShellExtension_ColumnHandler ColHandler in she.columnhandlers)
                    {
                        if (ColHandler.registration != null)
                        {
                            if (ColHandler.registration.handler != null)
                            {
                                if (ColHandler.registration.handler.classid != null)
                                {
                                    if (this.ClassIdOrEquiv.Contains(ColHandler.registration.handler.classid))
                                    {
                                        if (has_x86 == true)
                                        {
                                            this.UsageX86 += "ShellEx_Column ";
                                        }
                                        if (has_x64 == true)
                                        {
                                            this.UsageX64 += "ShellEx_Column ";
                                        }
                                    }
                                }
                            }
                        }
                    }
                    foreach (ShellExtension_ContextMenuHandler CmHandler in she.contextmenuhandlers)
                    {
                        if (CmHandler.registration != null)
                        {
                            if (CmHandler.registration.handler != null)
                            {
                                if (CmHandler.registration.handler.classid != null)
                                {
                                    if (this.ClassIdOrEquiv.Contains(CmHandler.registration.handler.classid))
                                    {
                                        if (has_x86 == true)
                                        {
                                            this.UsageX86 += "ShellEx_ContextMenu ";
                                        }
                                        if (has_x64 == true)
                                        {
                                            this.UsageX64 += "ShellEx_ContextMenu ";
                                        }
                                    }
                                }
                            }
                        }
                    }
                    foreach (ShellExtension_DataObjectHandler DoHandler in she.dataobjecthandlers)
                    {
                        if (DoHandler.registration != null)
                        {
                            if (DoHandler.registration.handler != null)
                            {
                                if (DoHandler.registration.handler.classid != null)
                                {
                                    if (this.ClassIdOrEquiv.Contains(DoHandler.registration.handler.classid))
                                    {
                                        if (has_x86 == true)
                                        {
                                            this.UsageX86 += "ShellEx_DataObject ";
                                        }
                                        if (has_x64 == true)
                                        {
                                            this.UsageX64 += "ShellEx_DataObject ";
                                        }
                                    }
                                }
                            }
                        }
                    }
                    foreach (ShellExtension_DragAndDropHandler DragHandler in she.draganddrophandlers)
                    {
                        if (DragHandler.registration != null)
                        {
                            if (DragHandler.registration.handler != null)
                            {
                                if (DragHandler.registration.handler.classid != null)
                                {
                                    if (this.ClassIdOrEquiv.Contains(DragHandler.registration.handler.classid))
                                    {
                                        if (has_x86 == true)
                                        {
                                            this.UsageX86 += "ShellEx_DragAndDrop ";
                                        }
                                        if (has_x64 == true)
                                        {
                                            this.UsageX64 += "ShellEx_DragAndDrop ";
                                        }
                                    }
                                }
                            }
                        }
                    }
                    foreach (ShellExtension_DropTargetHandler DropHandler in she.droptargethandlers)
                    {
                        if (DropHandler.registration != null)
                        {
                            if (DropHandler.registration.handler != null)
                            {
                                if (DropHandler.registration.handler.classid != null)
                                {
                                    if (this.ClassIdOrEquiv.Contains(DropHandler.registration.handler.classid))
                                    {
                                        if (has_x86 == true)
                                        {
                                            this.UsageX86 += "ShellEx_DropTarget ";
                                        }
                                        if (has_x64 == true)
                                        {
                                            this.UsageX64 += "ShellEx_DropTarget ";
                                        }
                                    }
                                }
                            }
                        }
                    }
                    foreach (ShellExtension_IconOverlayHandler IOvHandler in she.iconoverlayhandlers)
                    {
                        if (IOvHandler.registration != null)
                        {
                            if (IOvHandler.registration.handler != null)
                            {
                                if (IOvHandler.registration.handler.classid != null)
                                {
                                    if (this.ClassIdOrEquiv.Contains(IOvHandler.registration.handler.classid))
                                    {
                                        if (has_x86 == true)
                                        {
                                            this.UsageX86 += "ShellEx_IconOverlay ";
                                        }
                                        if (has_x64 == true)
                                        {
                                            this.UsageX64 += "ShellEx_IconOverlay ";
                                        }
                                    }
                                }
                            }
                        }
                    }
                    foreach (ShellExtension_ImageHandler IHandler in she.imagehandlers)
                    {
                        if (IHandler.registration != null)
                        {
                            if (IHandler.registration.handler != null)
                            {
                                if (IHandler.registration.handler.classid != null)
                                {
                                    if (this.ClassIdOrEquiv.Contains(IHandler.registration.handler.classid))
                                    {
                                        if (has_x86 == true)
                                        {
                                            this.UsageX86 += "ShellEx_Image ";
                                        }
                                        if (has_x64 == true)
                                        {
                                            this.UsageX64 += "ShellEx_Image ";
                                        }
                                    }
                                }
                            }
                        }
                    }
                    foreach (ShellExtension_InfoTipHandler ITHandler in she.infotiphandlers)
                    {
                        if (ITHandler.registration != null)
                        {
                            if (ITHandler.registration.handler != null)
                            {
                                if (ITHandler.registration.handler.classid != null)
                                {
                                    if (this.ClassIdOrEquiv.Contains(ITHandler.registration.handler.classid))
                                    {
                                        if (has_x86 == true)
                                        {
                                            this.UsageX86 += "ShellEx_InfoTip ";
                                        }
                                        if (has_x64 == true)
                                        {
                                            this.UsageX64 += "ShellEx_InfoTip ";
                                        }
                                    }
                                }
                            }
                        }
                    }
                    foreach (ShellExtension_PropertySheetHandler PShHandler in she.propertysheethandlers)
                    {
                        if (PShHandler.registration != null)
                        {
                            if (PShHandler.registration.handler != null)
                            {
                                if (PShHandler.registration.handler.classid != null)
                                {
                                    if (this.ClassIdOrEquiv.Contains(PShHandler.registration.handler.classid))
                                    {
                                        if (has_x86 == true)
                                        {
                                            this.UsageX86 += "ShellEx_PropertySheet ";
                                        }
                                        if (has_x64 == true)
                                        {
                                            this.UsageX64 += "ShellEx_PropertySheet ";
                                        }
                                    }
                                }
                            }
                        }
                    }
                    foreach (ShellExtension_ThumbNailImageHandler TnHandler in she.thumbnailimagehandlers)
                    {
                        if (TnHandler.registration != null)
                        {
                            if (TnHandler.registration.handler != null)
                            {
                                if (TnHandler.registration.handler.classid != null)
                                {
                                    if (this.ClassIdOrEquiv.Contains(TnHandler.registration.handler.classid))
                                    {
                                        if (has_x86 == true)
                                        {
                                            this.UsageX86 += "ShellEx_ThumbNailImage ";
                                        }
                                        if (has_x64 == true)
                                        {
                                            this.UsageX64 += "ShellEx_ThumbNailImage ";
                                        }
                                    }
                                }
                            }
                        }
                    }
                } //foreach (ShellExtension she in p.PkgAppxManifest.manifest.extensions.ShellExtensions)

                //Look for BrowserPlugin clids
                foreach (Extension_BrowserPlugin BrowserPlugin in p.PkgAppxManifest.manifest.extensions.BrowserPlugins)
                {
                    // Browser plugins are matched per bitness of the plugin's own class list, not
                    // by this entry's flags. The tag is "BPL_" followed by the plugin's
                    // subcategory.
                    if (BrowserPlugin.com != null)
                    {
                        if (BrowserPlugin.com.typex86 != null && BrowserPlugin.com.typex86.comclasslist != null)
                        {
                            foreach (ComClass cc in BrowserPlugin.com.typex86.comclasslist)
                            {
                                if (cc.classid != null)
                                {
                                    if (this.ClassIdOrEquiv.Contains(cc.classid))
                                    {
                                        UsageX86 += "BPL_" + BrowserPlugin.subcategory;
                                    }
                                }
                            }
                        }
                        if (BrowserPlugin.com.typex64 != null && BrowserPlugin.com.typex64.comclasslist != null)
                        {
                            foreach (ComClass cc in BrowserPlugin.com.typex64.comclasslist)
                            {
                                if (cc.classid != null)
                                {
                                    if (this.ClassIdOrEquiv.Contains(cc.classid))
                                    {
                                        UsageX64 += "BPL_" + BrowserPlugin.subcategory;
                                    }
                                }
                            }
                        }
                    }
                }

                //Look for FileTypeAssociation progIDs
                bool has_FTA_progID = false;
                // Looks for a file type association whose ProgID name or current version ProgID
                // equals one of this entry's ProgID names. The inner break ends the scan of
                // associations, and the outer one stops at the first ProgID that matched.
                if (com.ProgIdList != null && com.ProgIdList.Count() > 0)
                {
                    foreach (AppVManifest.ComProgId coid in com.ProgIdList)
                    {
                        if (coid.name != null)
                        {
                            // Both names are compared with exact, case-sensitive string equality.
                            foreach (FileTypeAssociation Fta in p.PkgAppxManifest.manifest.extensions.FileTypeAssociationList)
                            {
                                if (Fta.progid.name != null)
                                {
                                    if (Fta.progid.name.Equals(coid.name))
                                    {
                                        has_FTA_progID = true;
                                        break;
                                    }
                                }
                                if (Fta.progid.currentversionprogid != null)
                                {
                                    if (Fta.progid.currentversionprogid.Equals(coid.name))
                                    {
                                        has_FTA_progID = true;
                                        break;
                                    }
                                }

                            }
                        }
                        if (has_FTA_progID == true)
                        {
                            break;
                        }
                    }
                }
                // One match is enough; "FTA " is added once for each bitness the entry has.
                if (has_FTA_progID == true)
                {
                    if (has_x86 == true)
                    {
                        UsageX86 += "FTA ";
                    }
                    if (has_x64 == true)
                    {
                        UsageX64 += "FTA ";
                    }
                }


                // When no usage tag and no subtype were added, the row gets "Related to FTA" as a
                // fallback label and the method returns.
                if (UsageX86.Equals(OrigUsage) && UsageX64.Equals(OrigUsage)  && SubType.Equals(OrigSubType))
                {
                    if (SubType.Length > 0) { SubType = SubType + "\n" + OrigSubType; }
                    SubType += "Related to FTA"; 
                    return;
                }
            } 
            else
            {
                // With no class IDs at all, an entry that got no usage or subtype but has AppIDs
                // is labelled "Bookkeeping for App-V".
                if (UsageX86.Equals(OrigUsage) && UsageX64.Equals(OrigUsage) && SubType.Equals(OrigSubType) )
                {
                    if (com.AppIdList != null && com.AppIdList.Count() > 0)
                    {

                        if (SubType.Length > 0) { SubType = SubType + "\n" + OrigSubType; }
                        SubType += "Bookkeeping for App-V";
                    }
                }
            }





        }




        /// <summary>
        /// Returns true when the named AppID key, in either the native or the Wow registry, has a
        /// RemoteServerName value. A name or a brace-wrapped GUID is looked up the same way, and a
        /// null appid finds no key.
        /// </summary>
        public bool Analyze_VAppId_ForDCOMRemoteServer(string appid, RegDatFile RegdFile_SeqNative, RegDatFile RegdFile_SeqWow)
        {
            #region Analyze any AppIds
            // The native registry file is searched first and a hit returns at once, so the Wow
            // file is read only when the native one has no match.
            if (RegdFile_SeqNative != null)
            {
                // Both files are read at the machine-wide Classes\APPID key. A file lacking that
                // key, or whose key has no child node list, counts as no match.
                RKey NSAppIdDef = RegdFile_SeqNative.OpenKey("Registry\\Machine\\Software\\Classes\\APPID");
                if (NSAppIdDef != null)
                {
                    if (NSAppIdDef.ChildNodes != null)
                    {
                        // The appid text is looked up exactly as passed. The AppID list step
                        // passes each AppID's name, while the class step passes the class's appid
                        // value.
                        RKey NSappID = NSAppIdDef.FindSubkey(appid);
                        if (NSappID != null)
                        {
                            // Only the presence of a RemoteServerName value matters; its data is
                            // not read.
                            RValue NSrm = NSappID.FindValueName("RemoteServerName");
                            if (NSrm != null)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            // The Wow file is tried with the same key path and value name.
            if (RegdFile_SeqWow != null)
            {
                RKey WSAppIdDef = RegdFile_SeqWow.OpenKey("Registry\\Machine\\Software\\Classes\\APPID");
                if (WSAppIdDef != null)
                {
                    if (WSAppIdDef.ChildNodes != null)
                    {
                        RKey WSappID = WSAppIdDef.FindSubkey(appid);
                        if (WSappID != null)
                        {
                            RValue WSrm = WSappID.FindValueName("RemoteServerName");
                            if (WSrm != null)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            // Reached when neither file exists, has the key, or has the value.
            return false;
            #endregion
        }

    }

}
