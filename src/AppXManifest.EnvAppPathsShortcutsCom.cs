/*
 * Parses the extension sections of an AppX manifest into the shared manifest object: environment
 * variables, app paths, shortcuts and COM objects. Each method walks its XmlReader node by node
 * and dispatches on the element name as normalized by ElementStripAndUpper. Nested sections are
 * handed to deeper parsers through ReadSubtree, so each parser sees only its own element and its
 * descendants. Results go either straight into manifest.extensions lists or into objects that the
 * COM parsers build and return or fill in place. Field read errors are caught and logged at level
 * 10, and unknown elements at level 11 together with Unknown4Debug, so bad input mostly turns into
 * missing data rather than an exception.
 */
using System;
using System.Collections.Generic;

using System.IO;

using System.Management.Automation;
using System.Management.Automation.Runspaces;

using System.Net.NetworkInformation;

using System.Xml;
using System.Xml.Serialization;

using System.Security.Cryptography;


namespace AppV_Manage
{
    public partial class AppXManifest
    {
        //contains information within the AppxManifest regarding the package data
        //the AppxManifest is embedded into the AppX file and also contained in a sidecar signature xml file

        private void ParseEnvironmentVariables(XmlReader xO)
        {
            // Collects every VARIABLE element in the reader into
            // manifest.extensions.EnvironmentVarChanges, in document order. bInclude records
            // whether the most recent INCLUDE or DELETE start tag was an include, and each
            // VARIABLE takes that mode. It starts false, so a VARIABLE that appears before either
            // tag is stored as a delete. Example: <Include><Variable Name="A"
            // Value="1"/></Include><Delete><Variable Name="B"/></Delete> yields A as an include
            // with value "1" and B as a delete whose value is null, because GetAttribute returns
            // null for a missing attribute rather than throwing.
            bool bInclude = false;

            // Read visits every node of the reader, descendants included, so VARIABLE elements are
            // found at any depth below the root; the loop ends when the reader is exhausted.
            while (xO.Read())
            {
                switch (xO.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xO.Name))
                        {
                            case "EXTENSION":
                                break;
                            case "ENVIRONMENTVARIABLES":        //root element
                                break;
                            case "INCLUDE":
                                // The flag changes only on a start tag and is not reset by the
                                // matching end tag, so the mode carries over until the next
                                // INCLUDE or DELETE element.
                                bInclude = true; 
                                break;
                            case "DELETE":
                                bInclude = false;
                                break;
                            case "VARIABLE":
                                // Both branches read attributes only and do not move the reader,
                                // so the outer Read loop continues normally afterwards. An
                                // exception before the Add drops just that variable and is logged
                                // at level 10.
                                try
                                {
                                    if (bInclude)
                                    {
                                        AppVManifest.EnvironmentVariableChange evcInclude = new AppVManifest.EnvironmentVariableChange();
                                        evcInclude.isInclude = true;
                                        evcInclude.name = xO.GetAttribute("Name");
                                        evcInclude.value = xO.GetAttribute("Value");
                                        manifest.extensions.EnvironmentVarChanges.Add(evcInclude);
                                    }
                                    else
                                    {
                                        AppVManifest.EnvironmentVariableChange evcDelete = new AppVManifest.EnvironmentVariableChange();
                                        evcDelete.isInclude = false;
                                        evcDelete.name = xO.GetAttribute("Name");
                                        // The inner catch gives the delete entry an empty value
                                        // only if reading the attribute throws; a merely absent
                                        // attribute yields null.
                                        try { evcDelete.value = xO.GetAttribute("Value"); }
                                        catch { evcDelete.value = ""; }
                                        manifest.extensions.EnvironmentVarChanges.Add(evcDelete);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    this.ManifestDebugToLog(10, "AppXManifest:EnvironmentVariables ERR=" + ex.Message);
                                }
                                break;
                            default:
                                // Any other element is reported to the unknown-element tracker and
                                // to the level 11 log, then skipped; its children are still
                                // visited by the next Read.
                                this.Unknown4Debug(xO.Name);
                                this.ManifestDebugToLog(11, "AppXManifest:Extensions.EnvironmentVariables Unknown element=" + xO.Name);
                                break;
                        }
                        break;
                    // Read never stops on attribute nodes, and Whitespace and EndElement carry
                    // nothing needed here, so these cases exist only to keep such nodes out of the
                    // default report.
                    case XmlNodeType.Attribute:
                        break;
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.EndElement:
                        break;
                    default:
                        // Remaining node types, such as comments, text or the XML declaration, are
                        // passed by type name to Unknown4DebugType and otherwise ignored.
                        this.Unknown4DebugType(xO.NodeType.ToString());
                        break;
                }
            }
        }

        /// <summary>
        /// Scans a reader for APPPATH elements and passes each one, as its own subtree reader, to
        /// ParseAnAppPathDetail, which adds at most one entry to the app path list per call.
        /// EXTENSION wrappers are passed over so that APPPATH elements nested inside them are still
        /// found.
        /// </summary>
        private void ParseAnAppPath(XmlReader xP)
        {
            //<AppPath> can be one of many

            while (xP.Read())
            {
                switch (xP.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xP.Name))
                        {
                            case "EXTENSION":
                                break;
                            case "APPPATH":     //root element
                                // ReadSubtree limits the detail parser to this APPPATH element and
                                // its descendants, so the fields of one app path cannot mix with
                                // those of the next.
                                this.ParseAnAppPathDetail(xP.ReadSubtree());
                                break;
                            default:
                                this.Unknown4Debug(xP.Name);
                                // Unknown elements here are logged and skipped, but the outer Read
                                // still walks into their children.
                                this.ManifestDebugToLog(11, "AppXManifest:AppPaths Unknown element=" + xP.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.Attribute:
                        break;
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.EndElement:
                        break;
                    default:
                        this.Unknown4DebugType(xP.NodeType.ToString());
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the fields of one APPPATH element into local strings and, once the subtree is
        /// exhausted, adds a single AppPath built from them. szName starts as an empty string while
        /// the other fields start null, so a missing or unreadable NAME leaves its Length at zero
        /// and the entry is skipped. Optional fields that never appear stay null and are passed on
        /// as null.
        /// </summary>
        private void ParseAnAppPathDetail(XmlReader xD)
        {
            string szName="";
            string szApplicationPath=null;
            string szApplicationID=null;
            string szPathEnvironmentVariablePrefix=null;
            string szCanAcceptURL=null;
            string szSaveURL=null;

            while (xD.Read())
            {
                switch (xD.NodeType)
                {
                    case XmlNodeType.Element:
                        string szElementName;
                        switch (this.ElementStripAndUpper(xD.Name))
                        {
                            // The APPPATH start tag is the first node of the subtree; it holds no
                            // value, so it is just passed over.
                            case "APPPATH":     //root element
                                break;
                            case "NAME":
                            case "APPLICATIONPATH":
                            case "PATHENVIRONMENTVARIABLEPREFIX":
                            case "APPLICATIONID":
                            case "CANACCEPTURL":
                            case "SAVEURL":
                                // ReadElementContentAsString consumes the whole element and leaves
                                // the reader on the node after its end tag. When sibling elements
                                // follow with no whitespace between them, that node is already the
                                // next element, and an outer Read would step past it unseen; the
                                // do/while handles it in place instead. Example:
                                // <Name>x</Name><ApplicationId>y</ApplicationId> sets szName to
                                // "x", finds the reader on ApplicationId, and loops once more to
                                // set szApplicationID to "y".
                                do
                                {
                                    // szElementName is refreshed on each pass so the exit test
                                    // compares the current node with the element that was just
                                    // handled.
                                    szElementName = this.ElementStripAndUpper(xD.Name);
                                    switch (szElementName)
                                    {
                                        case "NAME":
                                            // If this read fails, szName stays empty, which later
                                            // stops the entry from being added at all.
                                            try { szName = xD.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:AppPath.Name ERR=" + ex.Message); }
                                            break;
                                        case "CANACCEPTURL":
                                            try { szCanAcceptURL = xD.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:AppPath.CanCaptureURL ERR=" + ex.Message); }
                                            break;
                                        case "SAVEURL":
                                            try { szSaveURL = xD.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:AppPath.SaveURL ERR=" + ex.Message); }
                                            break;
                                        case "APPLICATIONPATH":
                                            try { szApplicationPath = xD.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:AppPath.ApplicationPath ERR=" + ex.Message); }
                                            break;
                                        case "PATHENVIRONMENTVARIABLEPREFIX":
                                            try { szPathEnvironmentVariablePrefix = xD.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:AppPath.PATHEnvironmentVariablePrefix ERR=" + ex.Message); }
                                            break;
                                        case "APPLICATIONID":
                                            try { szApplicationID = xD.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:AppPath.ApplicationId ERR=" + ex.Message); }
                                            break;
                                        default:
                                            // An unlisted sibling reached through the loop is
                                            // logged and not consumed. Since szElementName now
                                            // equals its name, the loop condition is false and
                                            // control returns to the outer Read, which walks into
                                            // that element's children.
                                            this.Unknown4Debug(xD.Name);
                                            this.ManifestDebugToLog(11, "AppXManifest:AppPath Unknown element=" + xD.Name);
                                            break;
                                    }
                                }
                                while ((xD.NodeType == XmlNodeType.Element) && (!szElementName.Equals(ElementStripAndUpper(xD.Name))));
                                break;
                            default:
                                // Unknown children of APPPATH met by the outer Read are logged and
                                // skipped here.
                                this.Unknown4Debug(xD.Name);
                                this.ManifestDebugToLog(11, "AppXManifest:AppPath Unknown element=" + xD.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.Attribute:
                        break;
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.EndElement:
                        break;
                    default:
                        this.Unknown4DebugType(xD.NodeType.ToString());
                        break;
                }
            }

            try
            {
                // Only entries with a non-empty name are added. AddNew receives
                // AppPathSource.AppVManifest as the source and RegistryDest.UNKNOWN as the
                // destination, and any exception it throws is logged at level 11 instead of
                // escaping.
                if (szName.Length > 0)
                    manifest.extensions.ManifestAppPathList.AddNew(new AppPath(AppPathSource.AppVManifest, szName, szApplicationPath, szPathEnvironmentVariablePrefix,szApplicationID, szCanAcceptURL, szSaveURL, RegistryDest.UNKNOWN));
            }
            catch (Exception ex)
            {
                ManifestDebugToLog(11, "AppXManifest:AppPath ERR=" + ex.Message);
            }
        }

        /// <summary>
        /// Builds one Shortcut from every recognised field element in the reader and appends it to
        /// manifest.extensions.ShortcutList once the reader is exhausted. All fields go into the
        /// same object, so a field element that appears twice keeps the later value, and the
        /// shortcut is appended even if no field was found.
        /// </summary>
        private void ParseAShortcut(XmlReader xS)
        {
            // szLevel holds the kind of the last notable node seen: "mid" after FILE, "hi" after a
            // Text node reached by the outer loop, "lo" after an EndElement. It is only tested for
            // being empty at the end.
            string szLevel = "";

            AppVManifest.Shortcut newShortcut = new AppVManifest.Shortcut();

            while (xS.Read())
            {
                switch (xS.NodeType)
                {
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.Element:
                        string szElementName;
                        switch (this.ElementStripAndUpper(xS.Name))
                        {
                            case "EXTENSION":
                                break;
                            // EXTENSION and SHORTCUT wrappers carry no data of their own; their
                            // children are reached by the following Reads.
                            case "SHORTCUT":
                                break;
                            case "ARGUMENTS":
                            case "FILE":
                            case "ICON":
                            case "TARGET":
                            case "HOTKEY":
                            case "WORKINGDIRECTORY":
                            case "DESCRIPTION":
                            case "SHOWCOMMAND":
                            case "APPUSERMODELID":
                            case "APPLICATIONID":
                            case "APPUSERMODELEXCLUDEFROMSHOWINNEWINSTALL":
                            case "APPUSERMODELSTARTPINOPTION":
                                // Same sibling-handling loop as in ParseAnAppPathDetail: each
                                // ReadElementContentAsString leaves the reader on the following
                                // node, and an adjacent element is handled here without another
                                // Read. The inner switch has no default, so an unlisted adjacent
                                // element is left unread and ends the loop because its name
                                // matches szElementName.
                                do
                                {
                                    szElementName = this.ElementStripAndUpper(xS.Name);
                                    switch (this.ElementStripAndUpper(xS.Name))
                                    {
                                        case "FILE":
                                            try { newShortcut.file = xS.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:Shortcut.File ERR=" + ex.Message); }
                                            // Set only for FILE, after the read attempt, whether
                                            // it succeeded or not.
                                            szLevel = "mid";
                                            break;
                                        case "TARGET":
                                            try { newShortcut.target = xS.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:Shortcut.Target ERR=" + ex.Message); }
                                            break;
                                        case "ICON":
                                            try { newShortcut.icon = xS.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:Shortcut.Icon ERR=" + ex.Message); }
                                            break;
                                        case "ARGUMENTS":
                                            try { newShortcut.arguments = xS.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:Shortcut.Arguments ERR=" + ex.Message); }
                                            break;
                                        case "WORKINGDIRECTORY":
                                            try { newShortcut.workingdirectory = xS.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:Shortcut.WorkingDirectory ERR=" + ex.Message); }
                                            break;
                                        case "DESCRIPTION":
                                            try { newShortcut.description = xS.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:Shortcut.Discription ERR=" + ex.Message); }
                                            break;
                                        case "APPUSERMODELID":
                                            try { newShortcut.appusermodelid = xS.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:Shortcut.AppUserModelId ERR=" + ex.Message); }
                                            break;
                                        case "SHOWCOMMAND":
                                            try { newShortcut.showcommand = xS.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:Shortcut.AppUserModelId ERR=" + ex.Message); }
                                            break;
                                        case "APPLICATIONID":
                                            try { newShortcut.applicationid = xS.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:Shortcut.ApplicationId ERR=" + ex.Message); }
                                            break;
                                        case "HOTKEY":
                                            try { newShortcut.hotkey = xS.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:Shortcut.Hotkey ERR=" + ex.Message); }
                                            break;
                                        case "APPUSERMODELEXCLUDEFROMSHOWINNEWINSTALL":
                                            try { newShortcut.aumefsini = xS.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:Shortcut.AUM excfromshownewinstall ERR=" + ex.Message); }
                                            break;
                                        case "APPUSERMODELSTARTPINOPTION":
                                            try { newShortcut.aumspo = xS.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:Shortcut.AUM StartPinOption ERR=" + ex.Message); }
                                            break;
                                    }
                                }
                                while ((xS.NodeType == XmlNodeType.Element) && (!szElementName.Equals(ElementStripAndUpper(xS.Name))));
                                break;
                            default:
                                this.Unknown4Debug(xS.Name);
                                this.ManifestDebugToLog(11, "AppXManifest:Shortcut Unknown element=" + xS.Name);
                                break;
                        }
                        break;
                    // Text reaches this switch only when ReadElementContentAsString did not
                    // consume it, for example text directly inside SHORTCUT or inside an
                    // unrecognised element.
                    case XmlNodeType.Text:
                        szLevel = "hi";
                        break;
                    case XmlNodeType.Attribute:
                        break;
                    case XmlNodeType.EndElement:
                        // Any end tag, including the closing tag of the shortcut itself, sets this
                        // marker.
                        szLevel = "lo";
                        break;
                    default:
                        this.Unknown4DebugType(xS.NodeType.ToString());
                        break;
                }
            }


            // The list is created on first use, so repeated calls for several shortcuts all add to
            // the same list.
            if (manifest.extensions.ShortcutList == null)
                manifest.extensions.ShortcutList = new List<AppVManifest.Shortcut>();

            manifest.extensions.ShortcutList.Add(newShortcut);

            // szLevel is still empty only if no FILE element, stray Text node or EndElement was
            // seen; that case is reported through Unknown4DebugType with a fixed marker string.
            if (szLevel.Equals(""))
                this.Unknown4DebugType("blah");
        }

        /// <summary>
        /// Builds and returns a new ComObject from one COM section. X86 and X64 subtrees fill the
        /// object in place through ParseAComX86 and ParseAComX64, while ProgIds, TypeLibraries and
        /// AppIds are parsed into lists and copied into it. Each branch has its own try/catch, so a
        /// failure in one section is logged at level 10 and the other sections still load. The
        /// object is returned even if nothing was found.
        /// </summary>
        private AppVManifest.ComObject ParseAComObject(XmlReader xC)
        {
            AppVManifest.ComObject ComObjectNew = new AppVManifest.ComObject();

            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (this.ElementStripAndUpper(xC.Name))
                        {
                            case "EXTENSION":
                                break;
                            case "COM":
                                break;
                            case "X86":
                                // The same ComObjectNew is passed in, and ParseAComX86 keeps an
                                // existing typex86, so a second X86 element adds to the first
                                // instead of replacing it.
                                try { this.ParseAComX86(xC.ReadSubtree(), ComObjectNew); }
                                catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:COM.X86 ERR=" + ex.Message); }
                                break;
                            case "X64":
                                try { this.ParseAComX64(xC.ReadSubtree(), ComObjectNew); }
                                catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:COM.X64 ERR=" + ex.Message); }
                                break;
                            case "PROGIDS":
                                // ProgIdList is added to without a null check here. Any exception,
                                // including one from a missing list, is caught and logged, and
                                // ProgIds added before it stay in the list.
                                try { foreach (AppVManifest.ComProgId p in this.ParseComProgIds(xC.ReadSubtree())) { ComObjectNew.ProgIdList.Add(p); } }
                                catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:COM.ProgIds ERR=" + ex.Message); }
                                break;
                            case "TYPELIBRARIES":
                                try 
                                {
                                    List <AppVManifest.ComTypeLibrary> lCTL = this.ParseATypeLibraries(xC.ReadSubtree());
                                    // TypeLibraries is created only when a TYPELIBRARIES section
                                    // yields at least one library, so it stays null for a COM
                                    // object without any.
                                    if (lCTL.Count>0)
                                    {
                                        if (ComObjectNew.TypeLibraries == null)
                                            ComObjectNew.TypeLibraries = new List<AppVManifest.ComTypeLibrary>();
                                        foreach (AppVManifest.ComTypeLibrary CTL in lCTL)
                                        { ComObjectNew.TypeLibraries.Add(CTL); }
                                    }
                                }
                                catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:COM Typelibraries ERR=" + ex.Message); }
                                break;
                            case "APPIDS":
                                // AppIds follow the same pattern as ProgIds: appended one by one
                                // to AppIdList with no null check, and any exception is logged.
                                try { foreach (AppVManifest.ComAppId c in this.ParseComAppIds(xC.ReadSubtree())) { ComObjectNew.AppIdList.Add(c); } }
                                catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:COM.AppIds ERR=" + ex.Message); }
                                break;
                            default:
                                this.Unknown4Debug(xC.Name);
                                // Unknown elements are logged and skipped; the outer Read still
                                // walks into their children, which may be logged as unknown in
                                // turn.
                                this.ManifestDebugToLog(11, "AppXManifest:COM Unknown element=" + xC.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.Attribute:
                        break;
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.EndElement:
                        break;
                    default:
                        this.Unknown4DebugType(xC.NodeType.ToString());
                        break;
                }
            }

            return ComObjectNew;
        }

        //  COM Object      x86
        private void ParseAComX86(XmlReader xC, AppVManifest.ComObject com)
        {
            // Fills com.typex86 from an X86 subtree. The root X86 element is the first node read,
            // so typex86 exists before any CLASS or INTERFACES child dereferences it; if it were
            // null, that child's exception would be caught and logged by its own handler. An
            // existing typex86 is kept, so a second X86 section adds to the same lists.
            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (this.ElementStripAndUpper(xC.Name))
                        {
                            case "X86":
                                if (com.typex86 == null)
                                {
                                    com.typex86 = new AppVManifest.Comx86();
                                }
                                break;
                            case "CLASS":
                                try
                                {
                                    // Each CLASS subtree becomes one ComClass. comclasslist is
                                    // created on the first non-null result, and classes keep
                                    // document order.
                                    AppVManifest.ComClass c = this.ParseAComXClass(xC.ReadSubtree());
                                    if (c != null)
                                    {
                                        if (com.typex86.comclasslist == null)
                                            com.typex86.comclasslist = new List<AppVManifest.ComClass>();
                                        com.typex86.comclasslist.Add(c);
                                    }
                                }
                                catch (Exception ex)   { ManifestDebugToLog(10, "AppXManifest:COM.X86.Class ERR=" + ex.Message); }
                                break;
                            case "INTERFACES":
                                try
                                {
                                    // Interfaces are copied only when the parsed list is
                                    // non-empty, so cominterfacelist stays null for an X86 section
                                    // without interfaces; a null list from the parser would throw
                                    // on Count and be logged.
                                    List<AppVManifest.ComInterface> lCI= this.ParseAComXInterfaces(xC.ReadSubtree());
                                    if (lCI.Count > 0)
                                    {
                                        if (com.typex86.cominterfacelist == null)
                                            com.typex86.cominterfacelist = new List<AppVManifest.ComInterface>();
                                        foreach (AppVManifest.ComInterface CI in lCI)
                                            com.typex86.cominterfacelist.Add(CI);
                                    }
                                }
                                catch (Exception ex)   { ManifestDebugToLog(10, "AppXManifest:COM.X86.Interfaces ERR=" + ex.Message); }
                                break;
                            case "APPIDS":
                                // APPIDS under X86 is only recorded through Unknown4Debug, without
                                // a log line or parsing; its children are then visited by the
                                // outer Read and fall to the default case.
                                this.Unknown4Debug(xC.Name);
                                break;
                            default:
                                this.Unknown4Debug(xC.Name);
                                this.ManifestDebugToLog(11, "AppXManifest:COM.x86 Unknown element=" + xC.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.Attribute:
                        break;
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.EndElement:
                        break;
                    default:
                        this.Unknown4DebugType(xC.NodeType.ToString());
                        break;
                }
            }
        }

        //  COM Object      x64
        private void ParseAComX64(XmlReader xC, AppVManifest.ComObject com)
        {
            // Mirrors ParseAComX86 for com.typex64: the root X64 element creates the object if
            // needed, then CLASS and INTERFACES children are added to its lists. Unlike the x86
            // parser there is no APPIDS case here, so such an element is logged as unknown at
            // level 11.
            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (this.ElementStripAndUpper(xC.Name))
                        {
                            case "X64":
                                if (com.typex64 == null)
                                {
                                    com.typex64 = new AppVManifest.Comx64();
                                }
                                break;
                            case "CLASS":
                                try
                                {
                                    // Classes are created lazily into comclasslist in document
                                    // order, exactly as for x86.
                                    AppVManifest.ComClass c = this.ParseAComXClass(xC.ReadSubtree());
                                    if (c != null)
                                    {
                                        if (com.typex64.comclasslist == null)
                                            com.typex64.comclasslist = new List<AppVManifest.ComClass>();
                                        com.typex64.comclasslist.Add(c);
                                    }
                                }
                                catch (Exception ex)   { ManifestDebugToLog(10, "AppXManifest:COM.X64.Class ERR=" + ex.Message); }
                                break;
                            case "INTERFACES":
                                try
                                {
                                    // cominterfacelist stays null unless a non-empty interface
                                    // list is parsed.
                                    List<AppVManifest.ComInterface> lCI = this.ParseAComXInterfaces(xC.ReadSubtree());
                                    if (lCI.Count > 0)
                                    {
                                        if (com.typex64.cominterfacelist == null)
                                            com.typex64.cominterfacelist = new List<AppVManifest.ComInterface>();
                                        foreach (AppVManifest.ComInterface CI in lCI)
                                            com.typex64.cominterfacelist.Add(CI);
                                    }
                                }
                                catch (Exception ex)   { ManifestDebugToLog(10, "AppXManifest:COM.X64.Interfaces ERR=" + ex.Message); }
                                break;
                            default:
                                this.Unknown4Debug(xC.Name);
                                this.ManifestDebugToLog(11, "AppXManifest:COM.x64 Unknown element=" + xC.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.Attribute:
                        break;
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.EndElement:
                        break;
                    default:
                        this.Unknown4DebugType(xC.NodeType.ToString());
                        break;
                }
            }
        }

        //  COM Object      COMClass
        private AppVManifest.ComClass ParseAComXClass(XmlReader xC)
        {
            // Parses one CLASS subtree into a new ComClass and returns it. Simple fields are read
            // as element text. INPROCSERVER, LOCALSERVER, DATAFORMAT, MISCSTATUS, VERBS,
            // CONVERSION, IMPLEMENTEDCATEGORIES and ENABLEFULLPAGE are handed as subtrees to their
            // own parsers. Each field has its own try/catch, so a bad field is logged at level 10
            // and the rest of the class still loads.
            AppVManifest.ComClass comclass = new AppVManifest.ComClass();

            // Declared outside the loop because the do/while condition reads the value set during
            // its last pass.
            string szElementName;

            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (this.ElementStripAndUpper(xC.Name))
                        {
                            // The CLASS start tag is the root of the subtree and carries no value
                            // of its own.
                            case "CLASS":
                                break;
                            case "CLASSID":
                            case "NAME":
                            case "PROGID":
                            case "VERSIONINDEPENDENTPROGID":
                            case "TYPELIBRARYID":
                            case "INPROCSERVER":
                            case "INPROCHANDLER":
                            case "LOCALSERVER":
                            case "SHORTDISPLAYNAME":
                            case "APPLICATIONNAME":
                            case "DATAFORMAT":
                            case "DEFAULTICON":
                            case "INSERTABLEOBJECT":
                            case "MISCSTATUS":
                            case "VERBS":
                            case "DEFAULTEXTENSION":
                            case "ACTIVEXCONTROL":
                            case "APPID":
                            case "TOOLBOXBITMAP32":
                            case "VERSION":
                            case "DISPLAYNAME":
                            case "DISABLELOWILPROCESSISOLATION":
                            case "AUTOTREATAS":
                            case "TREATAS":
                            case "AUTOCONVERTTO":
                            case "CONVERSION":
                            case "IMPLEMENTEDCATEGORIES":
                            case "ENABLEFULLPAGE":
                                // Adjacent field elements are handled without an outer Read, as in
                                // ParseAnAppPathDetail; the loop stops on a non-element node or on
                                // an element whose name equals the one just processed.
                                do
                                {
                                    szElementName = this.ElementStripAndUpper(xC.Name);
                                    switch (szElementName)
                                    {
                                        case "CLASSID":
                                            try { comclass.classid = xC.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:COM.X.Class.ClassId ERR=" + ex.Message); }
                                            break;
                                        case "NAME":
                                            try { comclass.name = xC.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:COM.X.Class.Name ERR=" + ex.Message); }
                                            break;
                                        case "PROGID":
                                            try { comclass.progid = xC.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:COM.X.Class.ProgId ERR=" + ex.Message); }
                                            break;
                                        case "VERSIONINDEPENDENTPROGID":
                                            try { comclass.versionindependentprogid = xC.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:COM.X.Class.VersionIndependentProgId ERR=" + ex.Message); }
                                            break;
                                        case "TYPELIBRARYID":
                                            try { comclass.typelibraryid = xC.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:COM.X.Class.TypeLibraryId ERR=" + ex.Message); }
                                            break;
                                        case "INPROCSERVER":
                                            // INPROCSERVER and LOCALSERVER are parsed as subtrees
                                            // into structured objects, while INPROCHANDLER below
                                            // is read as plain text.
                                            try { comclass.inprocserver = this.ParseAComXInprocServer(xC.ReadSubtree()); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:COM.X.Class.InprocServer ERR=" + ex.Message); }
                                            break;
                                        case "INPROCHANDLER":
                                            try { comclass.inprochandler = xC.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:COM.X.Class.InprocHandler ERR=" + ex.Message); }
                                            break;
                                        case "LOCALSERVER":
                                            try { comclass.localserver = this.ParseAComXLocalServer(xC.ReadSubtree()); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:COM.X.Class.LocalServer ERR=" + ex.Message); }
                                            break;
                                        case "SHORTDISPLAYNAME":
                                            try { comclass.shortdisplayname = xC.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:COM.X.Class.ShortDisplayName ERR=" + ex.Message); }
                                            break;
                                        case "APPLICATIONNAME":
                                            try { comclass.applicationname = xC.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:COM.X.Class.ApplicationName ERR=" + ex.Message); }
                                            break;
                                        case "DATAFORMAT":
                                            // DataFormat and MiscStatus are replaced rather than
                                            // merged, so a repeated element keeps only the last
                                            // parsed result.
                                            try { comclass.DataFormat = this.ParseCommDataFormat(xC.ReadSubtree()); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:COM.X.Class.DataFormat ERR=" + ex.Message); }
                                            break;
                                        case "DEFAULTICON":
                                            try { comclass.defaulticon = xC.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:COM.X.Class.DefaultIcon ERR=" + ex.Message); }
                                            break;
                                        case "INSERTABLEOBJECT":
                                            try { comclass.insertableobject = xC.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:COM.X.Class.InsertableObject ERR=" + ex.Message); }
                                            break;
                                        case "MISCSTATUS":
                                            try { comclass.MiscStatus = this.ParseComMiscStatus(xC.ReadSubtree()); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:COM.X.Class.MiscStatus ERR=" + ex.Message); }
                                            break;
                                        case "VERBS":
                                            try 
                                            {
                                                List<AppVManifest.ComVerb> lCV = this.ParseComVerbs(xC.ReadSubtree());
                                                // VerbList is created only when verbs are found, and
                                                // verbs from several VERBS elements accumulate in
                                                // the same list.
                                                if (lCV.Count > 0)
                                                {
                                                    if (comclass.VerbList == null)
                                                        comclass.VerbList = new List<AppVManifest.ComVerb>();
                                                    foreach (AppVManifest.ComVerb cv in lCV)
                                                        comclass.VerbList.Add(cv);
                                                }

                                            }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:COM.X.Class.Verbs ERR=" + ex.Message); }
                                            break;
                                        case "DEFAULTEXTENSION":
                                            try { comclass.defaultextension = xC.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:COM.X.Class.DefaultExtension ERR=" + ex.Message); }
                                            break;
                                        case "ACTIVEXCONTROL":
                                            try { comclass.activexcontrol = xC.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:COM.X.Class.ActiveXControl ERR=" + ex.Message); }
                                            break;
                                        case "APPID":
                                            try { comclass.appid = xC.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:COM.X.Class.AppId ERR=" + ex.Message); }
                                            break;
                                        case "TOOLBOXBITMAP32":
                                            try { comclass.toolboxbitmap32 = xC.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:COM.X.Class.ToolboxBitmap32 ERR=" + ex.Message); }
                                            break;
                                        case "VERSION":
                                            try { comclass.version = xC.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:COM.X.Class.Version ERR=" + ex.Message); }
                                            break;
                                        case "DISPLAYNAME":
                                            try { comclass.displayname = xC.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:COM.X.Class.DisplayName ERR=" + ex.Message); }
                                            break;
                                        case "DISABLELOWILPROCESSISOLATION":
                                            try { comclass.disablelowilprocessisolation = xC.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:COM.X.Class.DisableLowIlProcessIsolation ERR=" + ex.Message); }
                                            break;
                                        case "AUTOTREATAS":
                                            try { comclass.autotreatas = xC.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:COM.X.Class.AutoTreatAs ERR=" + ex.Message); }
                                            break;
                                        case "TREATAS":
                                            try { comclass.treatas = xC.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:COM.X.Class.TreatAs ERR=" + ex.Message); }
                                            break;
                                        case "AUTOCONVERTTO":
                                            try { comclass.autoconvertto = xC.ReadElementContentAsString(); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:COM.X.Class.AutoConvertTo ERR=" + ex.Message); }
                                            break;
                                        case "CONVERSION":
                                            // Conversion and implemented categories are each
                                            // replaced by the result of their subtree parser, so
                                            // the last such element wins.
                                            try { comclass.conversion = this.ParseAComXConversion(xC.ReadSubtree()); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:COM.X.Class.Conversion ERR=" + ex.Message); }
                                            break;
                                        case "IMPLEMENTEDCATEGORIES":
                                            try { comclass.implementedcategies = this.ParseComXImplementedCategories(xC.ReadSubtree()); }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:COM.X.Class.ImplementedCategories ERR=" + ex.Message); }
                                            break;
                                        case "ENABLEFULLPAGE":
                                            try 
                                            {
                                                AppVManifest.ComEnableFullPage o = this.ParseComXEnableFullPage(xC.ReadSubtree());
                                                // enablefullpages is added to without being created
                                                // here, and each ENABLEFULLPAGE element adds one
                                                // entry; a null result from the parser is skipped. A
                                                // failure is logged with the "AppxManifest" prefix
                                                // spelled this way, which matters when searching
                                                // logs.
                                                if (o != null) { comclass.enablefullpages.Add(o); }
                                            }
                                            catch (Exception ex) { ManifestDebugToLog(10, "AppxManifest:COM.X.Class.EnableFullPage ERR=" + ex.Message); }
                                            break;
                                        default:

                                            // An unlisted element met inside the loop is logged
                                            // and left unread, which ends the loop because its
                                            // name now matches szElementName.
                                            this.Unknown4Debug(xC.Name);
                                            this.ManifestDebugToLog(11, "AppXManifest:COM.X.Class Unknown element=" + xC.Name);
                                            break;
                                    }
                                }
                                while ((xC.NodeType == XmlNodeType.Element) && (!szElementName.Equals(ElementStripAndUpper(xC.Name))));
                                break;
                            default:
                                // Unknown children of CLASS reached by the outer Read are logged
                                // and skipped; their own content is still walked by later Reads.
                                this.Unknown4Debug(xC.Name);
                                this.ManifestDebugToLog(11, "AppXManifest:COM.X.Class Unknown element=" + xC.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.Attribute:
                        break;
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.EndElement:
                        break;
                    default:
                        this.Unknown4DebugType(xC.NodeType.ToString());
                        break;
                }
            }

            // The class is returned even when no field was read, so callers receive an object with
            // its default field values.
            return comclass;
        }
    }
}
