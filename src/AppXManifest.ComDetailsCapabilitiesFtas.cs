/*
 * Turns parts of an XML manifest into objects with a forward-only XmlReader. It covers COM detail
 * blocks (implemented categories, data formats, misc status, verbs, full-page extensions, file
 * editing protocol, type library versions), application capabilities and file type associations.
 * Each method gets a reader limited to one element, usually from its caller's ReadSubtree, and
 * walks it with Read. Nested blocks go one method down through another ReadSubtree, leaf text is
 * taken with ReadElementContentAsString, and attribute-only elements are read with GetAttribute.
 * ParseAnApplicationCapabilities and ParseAnFileTypeAssociation append to shared
 * manifest.extensions lists. Caught exceptions are logged, so the parts already read are kept.
 */
using AppV_Manage.AppVManifest;
using System;
using System.Collections.Generic;
using System.Management.Automation.Runspaces;
using System.Runtime.Remoting.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;
using static System.Net.Mime.MediaTypeNames;

namespace AppV_Manage
{
    public partial class AppXManifest
    {
        //*****************************************************
        // COM ImplementedCategories subroutines
        //*****************************************************
        private ComImplementedCategory ParseAComImplementedCategory(XmlReader xC)
        {
            // Builds one ComImplementedCategory from a Category subtree: the Id text goes to
            // ci.id, and the Name goes to ci.name through ParseAComNameAsString. The object is
            // returned even when no child matched, so a caller may get one with both fields never
            // set by this method.
            ComImplementedCategory ci = new ComImplementedCategory();
            // The reader is a subtree reader, so Read returns false right after the Category end
            // tag and the loop cannot run on into sibling categories or the rest of the document.
            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case XmlNodeType.Element:
                        string comEle;
                        // The name is compared only after ElementStripAndUpper, which is why every
                        // case label here and below is written in upper case.
                        switch (ElementStripAndUpper(xC.Name))
                        {
                            // Category is the subtree root and nothing is taken from it, so it is
                            // passed over and the next Read steps into its children.
                            case "CATEGORY":
                                break;
                            case "ID":
                            case "NAME":
                                bool com4 = true;
                                // ReadElementContentAsString leaves the reader on the node after
                                // the end tag. If that node is a sibling element, because no
                                // whitespace separates the tags, the outer Read would step past it
                                // unseen. This loop handles it in place. Example: with
                                // <Id>a</Id><Name>b</Name>, after Id the reader already sits on
                                // Name, so the next pass sets comEle to NAME and reads it.
                                while (com4)
                                {
                                    comEle = ElementStripAndUpper(xC.Name);
                                    switch (comEle)
                                    {
                                        case "ID":
                                            try
                                            {
                                                // On success the reader moves past the Id end tag.
                                                // An Id holding child elements makes the call throw;
                                                // that is logged at level 10 and ci.id keeps its
                                                // prior value.
                                                ci.id = xC.ReadElementContentAsString();
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:COM.x.ImplementedCategories.Category.Id ERR=" + eE.Message);
                                            }
                                            break;
                                        case "NAME":
                                            // we either get element "Name" or "Name/Name".
                                            // solution: shove it into a subreader loop.
                                            try
                                            {
                                                // The child reader is never closed here. Once
                                                // ParseAComNameAsString has read it to the end, this
                                                // reader rests on the Name end tag, whose name
                                                // matches comEle, so the check below ends the loop.
                                                ci.name = ParseAComNameAsString(xC.ReadSubtree());
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:COM.x.ImplementedCarigories.Category.Name ERR=" + eE.Message);
                                            }
                                            break;
                                        default:
                                            // Reached only for an element the reader moved onto
                                            // after an earlier read in this loop. Nothing here
                                            // moves the reader, so the check below ends the loop
                                            // and the outer Read steps into that element next.
                                            Unknown4Debug(xC.Name);
                                            ManifestDebugToLog(11, "AppXManifest:COM.x.AspectList.Aspect Unknown element=" + xC.Name);
                                            break;

                                    }
                                    // The loop stops when the reader did not move (the same name
                                    // is still current) or when it moved onto a node that is not
                                    // an element, such as whitespace or the parent's end tag. Only
                                    // a move onto a different element keeps it going.
                                    if (comEle.Equals(ElementStripAndUpper(xC.Name)) || xC.NodeType != XmlNodeType.Element)
                                    {
                                        com4 = false;
                                    }

                                }
                                break;
                            default:
                                // Any other element inside the category is logged at level 11 and
                                // not read. Its children still arrive one by one through the outer
                                // Read and are handled by name.
                                Unknown4Debug(xC.Name);
                                ManifestDebugToLog(11, "AppXManifest:COM.x.AspectList.Aspect Unknown element=" + xC.Name);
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
                        // Node types without a case, for example the text inside an element that
                        // was only logged as unknown, are passed by type name to
                        // Unknown4DebugType.
                        Unknown4DebugType(xC.NodeType.ToString());
                        break;
                }
            }
            return ci;
        }

        /// <summary>
        /// Returns the text of the last inner Name element in the subtree, or the outer Name's own
        /// text when there is no inner Name, or null when neither is found. The outer Name start
        /// tag is the subtree root and is skipped without reading its content.
        /// </summary>
        private string ParseAComNameAsString(XmlReader xC)
        {
            // Stays null unless a depth-1 text node or a depth-1 Name element is found. A later
            // inner Name overwrites whatever was stored before.
            string rString = null;
            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xC.Name))
                        {
                            case "NAME":
                                // Depth is counted from the subtree root, so depth 0 is the outer
                                // Name. Returning without reading its content lets the following
                                // Read step onto whatever it contains.
                                if (xC.Depth == 0)
                                {
                                    break;
                                }
                               
                                try
                                {
                                    // For <Name><Name>Word</Name></Name> this returns Word and
                                    // leaves the reader on the outer end tag, after which Read
                                    // reports the end of the subtree.
                                    rString = xC.ReadElementContentAsString();
                                }
                                catch (Exception eE)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:COM.x.ImplementedCarigories.Category.Name ERR=" + eE.Message);
                                }
                                break;
                            default:
                                Unknown4Debug(xC.Name);
                                // An element other than Name inside the Name subtree is only
                                // logged; its text sits at depth 2 or deeper and is ignored by the
                                // Text case.
                                ManifestDebugToLog(11, "AppXManifest:COM.x.AspectList.Aspect Unknown element=" + xC.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.Attribute:
                        break;
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.EndElement:
                        break;
                    case XmlNodeType.Text:
                        // Only text directly inside the outer Name counts. Text inside an inner
                        // Name sits at depth 2 and is picked up by the Name case instead. For
                        // <Name>Word</Name> the text node is at depth 1 and Word becomes the
                        // result. The null check keeps the first such text node.
                        if (xC.Depth == 1 && rString == null)
                        {
                            rString = xC.Value;
                        }
                        break;
                    default:
                        Unknown4DebugType(xC.NodeType.ToString());
                        break;
                }
            }
            return rString;
        }

        //*****************************************************
        // COM Class and ProgId detail subroutines
        //*****************************************************
        /// <summary>
        /// Reads a DataFormat subtree: the Default text and each Format (Index and Value
        /// attributes) in document order.
        /// </summary>
        private ComDataFormat ParseCommDataFormat(XmlReader xC)
        {
            // df.FormatsList is only appended to and never created here, so a new ComDataFormat
            // has to come with the list already in place.
            ComDataFormat df = new ComDataFormat();
            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case XmlNodeType.Element:
                        string comEle;
                        switch (ElementStripAndUpper(xC.Name))
                        {
                            // DataFormat is the subtree root and carries nothing read here, so the
                            // next Read moves into its children.
                            case "DATAFORMAT":
                                break;
                            case "DEFAULT":
                            case "FORMAT":
                                bool com4 = true;
                                while (com4)
                                {
                                    // Same stay-in-place loop as in ParseAComImplementedCategory:
                                    // after Default is read the reader may already sit on a Format
                                    // sibling, and the next pass handles it without another Read.
                                    comEle = ElementStripAndUpper(xC.Name);
                                    switch (comEle)
                                    {
                                        case "DEFAULT":
                                            try
                                            {
                                                // Reads the Default text and moves past its end tag.
                                                // Child elements inside Default make this throw,
                                                // which is logged, and df.Default is then left
                                                // unchanged.
                                                df.Default = xC.ReadElementContentAsString();
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:COM.x.DataFormat.Default ERR=" + eE.Message);
                                            }
                                            break;
                                        case "FORMAT":
                                            // Attributes only, so the reader does not move and the
                                            // check below ends the loop.
                                            ComFormat cf = new ComFormat();
                                            // GetAttribute returns null for a missing attribute,
                                            // so a Format with no Index or Value is still added,
                                            // with that field null.
                                            cf.index = xC.GetAttribute("Index");
                                            cf.value = xC.GetAttribute("Value");
                                            df.FormatsList.Add(cf);
                                            break;
                                        default:
                                            Unknown4Debug(xC.Name);
                                            ManifestDebugToLog(11, "AppXManifest:COM.x.DataFormat Unknown element=" + xC.Name);
                                            break;
                                    }
                                    // Stops when the reader did not move, as after a Format or an
                                    // unknown element, or when it landed on a non-element node. A
                                    // move onto another element runs the switch again for that
                                    // element.
                                    if (comEle.Equals(ElementStripAndUpper(xC.Name)) || xC.NodeType != XmlNodeType.Element)
                                    {
                                        com4 = false;
                                    }
                                }
                                break;
                            default:
                                Unknown4Debug(xC.Name);
                                // Elements other than Default and Format are logged at level 11.
                                // Their content is not consumed, so the outer Read walks through
                                // their children next.
                                ManifestDebugToLog(11, "AppXManifest:COM.x.DataFormat Unknown element=" + xC.Name);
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
                        Unknown4DebugType(xC.NodeType.ToString());
                        break;
                }
            }
            return df;
        }

        /// <summary>
        /// Reads a MiscStatus subtree: the Default text and each Aspect (Value and OleMisc
        /// attributes). AspectList is created with the first Aspect, so it stays null without one.
        /// </summary>
        private ComMiscStatus ParseComMiscStatus(XmlReader xC)
        {
            // Default and AspectList stay as the ComMiscStatus constructor leaves them unless
            // matching children are found in the subtree.
            ComMiscStatus ms = new ComMiscStatus();
            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case XmlNodeType.Element:
                        string comEle;
                        switch (ElementStripAndUpper(xC.Name))
                        {
                            // MiscStatus is the subtree root and holds only children, so it is
                            // passed over.
                            case "MISCSTATUS":
                                break;
                            case "DEFAULT":
                            case "ASPECT":
                                bool com4 = true;
                                while (com4)
                                {
                                    comEle = ElementStripAndUpper(xC.Name);
                                    // comEle holds the name seen at the start of this pass, so the
                                    // check after the switch can tell whether a read moved the
                                    // reader onto a new element.
                                    switch (comEle)
                                    {
                                        case "DEFAULT":
                                            try
                                            {
                                                // Moves the reader past the Default end tag,
                                                // possibly onto an Aspect that this loop then reads
                                                // in the next pass.
                                                ms.Default = xC.ReadElementContentAsString();
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:COM.x.MiscStatus.Default ERR=" + eE.Message);
                                            }
                                            break;
                                        case "ASPECT":
                                            ComAspect ca = new ComAspect();
                                            // Value and OleMisc are kept as strings exactly as
                                            // written; a missing attribute gives null, and the
                                            // Aspect is added either way.
                                            ca.aspectvalue = xC.GetAttribute("Value");
                                            ca.olemisc = xC.GetAttribute("OleMisc");
                                            if (ms.AspectList == null)
                                                ms.AspectList = new List<ComAspect>();
                                            ms.AspectList.Add(ca);
                                            break;
                                        default:
                                            Unknown4Debug(xC.Name);
                                            ManifestDebugToLog(11, "AppXManifest:COM.x.AspectList.Aspect Unknown element=" + xC.Name);
                                            break;
                                    }
                                    // An Aspect is read with GetAttribute only, so the reader
                                    // stays on it, the name still matches and the loop ends; the
                                    // outer Read then moves on to the next sibling.
                                    if (comEle.Equals(ElementStripAndUpper(xC.Name)) || xC.NodeType != XmlNodeType.Element)
                                    {
                                        com4 = false;
                                    }
                                }
                                break;
                            default:
                                Unknown4Debug(xC.Name);
                                ManifestDebugToLog(11, "AppXManifest:COM.x.MiscStatus Unknown element=" + xC.Name);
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
                        Unknown4DebugType(xC.NodeType.ToString());
                        break;
                }
            }
            return ms;
        }

        /// <summary>
        /// Reads a Verbs subtree into a list of ComVerb (Index and Value attributes of each Verb).
        /// The list is empty, not null, when there are no verbs.
        /// </summary>
        private List<ComVerb> ParseComVerbs(XmlReader xC)
        {
            // The list is created up front and returned as is, so callers get an empty list, never
            // null, for a Verbs element with no Verb children.
            List<ComVerb> vl = new List<ComVerb>();
            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xC.Name))
                        {
                            // Verbs is the subtree root; only its Verb children are collected.
                            case "VERBS":
                                break;
                            case "VERB":
                                // Verb carries only attributes. GetAttribute leaves the reader on
                                // the Verb element, so no stay-in-place loop is needed: the next
                                // Read simply moves on.
                                ComVerb cv = new ComVerb();
                                // A missing Index or Value attribute gives null in that field; the
                                // verb is added regardless, in document order.
                                cv.Index = xC.GetAttribute("Index");
                                cv.Value = xC.GetAttribute("Value");
                                vl.Add(cv);
                                break;
                            default:
                                Unknown4Debug(xC.Name);
                                ManifestDebugToLog(11, "AppXManifest:COM.x.Verbs Unknown element=" + xC.Name);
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
                        Unknown4DebugType(xC.NodeType.ToString());
                        break;
                }
            }
            return vl;
        }

        /// <summary>
        /// Reads an ImplementedCategories subtree. Each Category is handed to
        /// ParseAComImplementedCategory through its own subtree; a failure on one is logged and the
        /// others are still read.
        /// </summary>
        private List<ComImplementedCategory> ParseComXImplementedCategories(XmlReader xC)
        {
            // Starts empty, so an ImplementedCategories element without Category children yields
            // an empty list.
            List<ComImplementedCategory> cl = new List<ComImplementedCategory>();
            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xC.Name))
                        {
                            // ImplementedCategories is the subtree root and holds only Category
                            // children.
                            case "IMPLEMENTEDCATEGORIES":
                                break;
                            case "CATEGORY":
                                try
                                {
                                    // The child reader is scoped to this one Category. When it has
                                    // been read to the end, this reader rests on the Category end
                                    // tag, so the next Read continues with the following sibling
                                    // instead of re-entering the category.
                                    ComImplementedCategory ci = ParseAComImplementedCategory(xC.ReadSubtree());
                                    if (ci != null)
                                    {
                                        cl.Add(ci);
                                    }
                                }
                                catch (Exception eE)
                                {
                                    // A failure in one category, for example malformed XML inside
                                    // it, skips only that entry; the entries already in cl are
                                    // kept.
                                    ManifestDebugToLog(10, "AppXManifest:COM.x.ImplementedCategories.Category ERR=" + eE.Message);
                                }
                                break;
                            default:
                                Unknown4Debug(xC.Name);
                                ManifestDebugToLog(11, "AppXManifest:COM.x.ImplementedCategories Unknown element=" + xC.Name);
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
                        Unknown4DebugType(xC.NodeType.ToString());
                        break;
                }
            }
            return cl;
        }

        /// <summary>
        /// Reads an EnableFullPage subtree: each Extension (Name and Desc attributes) in document
        /// order.
        /// </summary>
        private ComEnableFullPage ParseComXEnableFullPage(XmlReader xC)
        {
            // fp.extensions is only appended to here, so ComEnableFullPage has to provide the list
            // when it is created.
            ComEnableFullPage fp = new ComEnableFullPage();
            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xC.Name))
                        {
                            // EnableFullPage is the subtree root; only its Extension children are
                            // read.
                            case "ENABLEFULLPAGE":
                                break;
                            case "EXTENSION":
                                CommFullPageExtension fe = new CommFullPageExtension();
                                // Name and Desc come from attributes. A missing one gives null,
                                // and the entry is still added. The reader does not move, so the
                                // next Read continues with the next sibling.
                                fe.Name = xC.GetAttribute("Name");
                                fe.Desc = xC.GetAttribute("Desc");
                                fp.extensions.Add(fe);
                                break;
                            default:
                                Unknown4Debug(xC.Name);
                                ManifestDebugToLog(11, "AppXManifest:COM.x.EnableFullPage Unknown element=" + xC.Name);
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
                        Unknown4DebugType(xC.NodeType.ToString());
                        break;
                }
            }
            return fp;
        }

        /// <summary>
        /// Reads a ProgId's StdFileEditingProtocol subtree: the Server text and the Verbs list.
        /// </summary>
        private ComStdFileEditingProtocol ParseComStdFileEditingProtocol(XmlReader xC)
        {
            // Starts with server and verblist as the ComStdFileEditingProtocol constructor leaves
            // them; each is set only when its child element is found.
            ComStdFileEditingProtocol sp = new ComStdFileEditingProtocol();
            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case XmlNodeType.Element:
                        string comEle;
                        switch (ElementStripAndUpper(xC.Name))
                        {
                            case "STDFILEEDITINGPROTOCOL":
                                break;
                            case "SERVER":
                            case "VERBS":
                                bool com4 = true;
                                while (com4)
                                {
                                    // Same stay-in-place loop as the COM readers above: a Server
                                    // read can leave the reader on an adjacent Verbs element,
                                    // which the next pass then handles.
                                    comEle = ElementStripAndUpper(xC.Name);
                                    switch (comEle)
                                    {
                                        case "SERVER":
                                            try
                                            {
                                                // Moves past the Server end tag. A Server with child
                                                // elements throws, which is logged at level 10 while
                                                // the rest of the protocol is still read.
                                                sp.server = xC.ReadElementContentAsString();
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:COM.ProgId.StdFileEditingProtocol.Server ERR=" + eE.Message);
                                            }
                                            break;
                                        case "VERBS":
                                            try
                                            {
                                                // Verbs is nested, so it gets its own subtree
                                                // reader. Afterwards this reader sits on the Verbs
                                                // end tag, and the name check below ends the loop.
                                                sp.verblist = ParseComVerbs(xC.ReadSubtree());
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:COM.ProgId.StdFileEditingProtocol.Verbs ERR=" + eE.Message);
                                            }
                                            break;
                                        default:
                                            Unknown4Debug(xC.Name);
                                            ManifestDebugToLog(11, "AppXManifest:COM.ProgId.StdFileEditingProtocol Unknown element=" + xC.Name);
                                            break;
                                    }
                                    if (comEle.Equals(ElementStripAndUpper(xC.Name)) || xC.NodeType != XmlNodeType.Element)
                                    {
                                        com4 = false;
                                    }
                                }
                                break;
                            default:
                                // Any other element in the protocol is logged at level 11 and not
                                // read; its children pass through the outer Read.
                                Unknown4Debug(xC.Name);
                                ManifestDebugToLog(11, "AppXManifest:COM.ProgId.StdFileEditingProtocol Unknown element=" + xC.Name);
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
                        Unknown4DebugType(xC.NodeType.ToString());
                        break;
                }
            }
            return sp;
        }

        /// <summary>
        /// Reads one type library Version subtree: VersionNumber, Name, Flags and HelpDirectory
        /// texts, and each Library (Index, Win32 and Win64 attributes) in document order.
        /// </summary>
        private ComTypeLibraryVersion ParseAnComTypeLibraryVersion(XmlReader xC)
        {
            // tv.libraries is only appended to, so ComTypeLibraryVersion has to create that list
            // itself.
            ComTypeLibraryVersion tv = new ComTypeLibraryVersion();
            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case XmlNodeType.Element:
                        string comEle;
                        switch (ElementStripAndUpper(xC.Name))
                        {
                            // Version is the subtree root and Libraries only groups Library
                            // elements, so both are passed over and their children are reached by
                            // the next Read.
                            case "VERSION":
                            case "LIBRARIES":
                                break;
                            case "VERSIONNUMBER":
                            case "NAME":
                            case "FLAGS":
                            case "HELPDIRECTORY":
                            case "LIBRARY":
                                // Text children and Library entries share one stay-in-place loop,
                                // so a Library that directly follows, say, HelpDirectory is read
                                // without being stepped over.
                                bool com4 = true;
                                while (com4)
                                {
                                    comEle = ElementStripAndUpper(xC.Name);
                                    switch (comEle)
                                    {
                                        case "VERSIONNUMBER":
                                            try
                                            {
                                                // VersionNumber is stored as the raw text; nothing
                                                // here parses it as a number.
                                                tv.versionnumber = xC.ReadElementContentAsString();
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:COM.TypeLibrary.Version.VersionNumber ERR=" + eE.Message);
                                            }
                                            break;
                                        case "NAME":
                                            try
                                            {
                                                tv.name = xC.ReadElementContentAsString();
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:COM.TypeLibrary.Version.Name ERR=" + eE.Message);
                                            }
                                            break;
                                        case "FLAGS":
                                            try
                                            {
                                                // Flags is stored as text. A Flags element with
                                                // child elements throws, which is logged, and
                                                // tv.flags stays unchanged.
                                                tv.flags = xC.ReadElementContentAsString();
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:COM.TypeLibrary.Version.Flags ERR=" + eE.Message);
                                            }
                                            break;
                                        case "HELPDIRECTORY":
                                            try
                                            {
                                                tv.helpdirectory = xC.ReadElementContentAsString();
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:COM.TypeLibrary.Version.HelpDirectory ERR=" + eE.Message);
                                            }
                                            break;
                                        case "LIBRARY":
                                            ComTypeLibraryVersionLibrary tl = new ComTypeLibraryVersionLibrary();
                                            // Index, Win32 and Win64 are taken from attributes,
                                            // each null when absent. The Library is added in
                                            // document order, and the reader stays on it.
                                            tl.index = xC.GetAttribute("Index");
                                            tl.win32 = xC.GetAttribute("Win32");
                                            tl.win64 = xC.GetAttribute("Win64");
                                            tv.libraries.Add(tl);
                                            break;
                                        default:
                                            Unknown4Debug(xC.Name);
                                            ManifestDebugToLog(11, "AppXManifest:COM.TypeLibrary.Version Unknown element=" + xC.Name);
                                            break;
                                    }
                                    // Stops when the reader did not move (a Library, an unknown
                                    // element or a failed read) or moved onto a non-element node;
                                    // otherwise it loops for the element it moved onto.
                                    if (comEle.Equals(ElementStripAndUpper(xC.Name)) || xC.NodeType != XmlNodeType.Element)
                                    {
                                        com4 = false;
                                    }
                                }
                                break;
                            default:
                                Unknown4Debug(xC.Name);
                                ManifestDebugToLog(11, "AppXManifest:COM.TypeLibrary.Version Unknown element=" + xC.Name);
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
                        Unknown4DebugType(xC.NodeType.ToString());
                        break;
                }
            }
            return tv;
        }

        //*****************************************************
        // Extensions subroutines
        //*****************************************************
        private void ParseAnApplicationCapabilities(XmlReader xF)
        {
            // Collects one application capabilities block. After the whole subtree has been read,
            // the block is appended to manifest.extensions.ApplicationCapabilitiesList, so each
            // call that returns normally adds exactly one entry, even when parts of it failed and
            // were logged.
            ApplicationCapabilities selfHolder = new ApplicationCapabilities();
            while (xF.Read())
            {
                switch (xF.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xF.Name))
                        {
                            // Extension and ApplicationCapabilities are both wrappers here.
                            // Whichever of them appears is passed over, and its children are
                            // reached by the next Read.
                            case "EXTENSION":
                                break;
                            case "APPLICATIONCAPABILITIES":
                                break;
                            case "REFERENCE":
                                try
                                {
                                    // The field is assigned, not appended, so a second Reference
                                    // in the same block replaces the first.
                                    selfHolder.reference = ParseAnAcReference(xF.ReadSubtree());
                                }
                                catch (Exception eE)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:ApplicationCapabilities.Reference ERR=" + eE.Message);
                                }
                                break;
                            case "CAPABILITYGROUP":
                                try
                                {
                                    // As with Reference, only the last CapabilityGroup in the
                                    // block is kept. Its own subtree reader leaves this reader on
                                    // the CapabilityGroup end tag.
                                    selfHolder.capabilitygroup  = ParseAnACCapabilityGroup(xF.ReadSubtree());
                                }
                                catch (Exception eE)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:ApplicationCapabilities.CapabilityGroup ERR=" + eE.Message);
                                }
                                break;
                            default:
                                Unknown4Debug(xF.Name);
                                ManifestDebugToLog(11, "AppXManifest:ApplicationCapabilities Unknown element=" + xF.Name);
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
                        Unknown4DebugType(xF.NodeType.ToString());
                        break;
                }
            }
            // Added only after the loop has finished. If Read itself throws on malformed XML, the
            // exception leaves the method and nothing is added.
            manifest.extensions.ApplicationCapabilitiesList.Add(selfHolder);
        }
        /// <summary>
        /// Reads a Reference subtree into rs.name and rs.path. It uses the same stay-in-place loop
        /// as the COM readers, so adjacent Name and Path elements are both read even without
        /// whitespace between them.
        /// </summary>
        private ApplicationCabilitiesReference ParseAnAcReference(XmlReader xA)
        {
            ApplicationCabilitiesReference rs = new ApplicationCabilitiesReference();
            while (xA.Read())
            {
                switch (xA.NodeType)
                {
                    case XmlNodeType.Element:
                        string refEle;
                        switch (ElementStripAndUpper(xA.Name))
                        {
                            // Reference is the subtree root and carries nothing read here.
                            case "REFERENCE":
                                break;
                            case "NAME":
                            case "PATH":
                                bool r4 = true;
                                while (r4)
                                {
                                    refEle = ElementStripAndUpper(xA.Name);
                                    switch (refEle)
                                    {
                                        case "NAME":
                                            try
                                            {
                                                // Moves the reader past the Name end tag. The node
                                                // it lands on decides, through the check further
                                                // down, whether the loop handles a following Path
                                                // right away.
                                                rs.name = xA.ReadElementContentAsString();
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:ApplicationCapabilities.Reference.Name ERR=" + eE.Message);
                                            }
                                            break;
                                        case "PATH":
                                            try
                                            {
                                                // Path is stored as written; nothing here checks or
                                                // changes it.
                                                rs.path = xA.ReadElementContentAsString();
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:ApplicationCapabilities.Reference.path ERR=" + eE.Message);
                                            }
                                            break;

                                        default:
                                            Unknown4Debug(xA.Name);
                                            ManifestDebugToLog(11, "AppXManifest:ApplicationCapabilities.Reference Unknown element=" + xA.Name);
                                            break;

                                    }
                                    // refEle is the name at the start of the pass. An unchanged
                                    // name or a non-element node ends the loop, so every pass
                                    // either moves the reader forward or stops.
                                    if (refEle.Equals(ElementStripAndUpper(xA.Name)) || xA.NodeType != XmlNodeType.Element)
                                    {
                                        r4 = false;
                                    }

                                }
                                break;
                            default:
                                Unknown4Debug(xA.Name);
                                ManifestDebugToLog(11, "AppXManifest:ApplicationCapabilities.Reference Unknown element=" + xA.Name);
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
                        Unknown4DebugType(xA.NodeType.ToString());
                        break;
                }
            }
            return rs;
        }
        /// <summary>
        /// Sorts each Capabilities and CapabilitiesWow64 child into its own list on acg. Both go
        /// through ParseAnACCapabilities, which passes over either wrapper name, so the two kinds
        /// share one format.
        /// </summary>
        private ApplicationCapabilitiesGroup ParseAnACCapabilityGroup(XmlReader xA)
        {
            ApplicationCapabilitiesGroup acg = new ApplicationCapabilitiesGroup();
            while (xA.Read())
            {
                switch (xA.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xA.Name))
                        {
                            // CapabilityGroup is the subtree root.
                            case "CAPABILITYGROUP":
                                break;
                            case "CAPABILITIES":
                                try
                                {
                                    ApplicationCapability apcapNow = ParseAnACCapabilities(xA.ReadSubtree());
                                    // Each Capabilities element adds one entry, so several are
                                    // kept in document order. If ParseAnACCapabilities throws,
                                    // that entry is dropped and the error is logged.
                                    acg.capabilitieslist.Add(apcapNow);
                                }
                                catch (Exception eE)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:ApplicationCapabilities.Capabilities.Name ERR=" + eE.Message);
                                }
                                break;
                            case "CAPABILITIESWOW64":
                                try
                                {
                                    // Same parser as for Capabilities; only the target list,
                                    // capabilitieslistWow64, differs.
                                    ApplicationCapability apcapNow = ParseAnACCapabilities(xA.ReadSubtree());
                                    acg.capabilitieslistWow64.Add(apcapNow);
                                }
                                catch (Exception eE)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:ApplicationCapabilities.Capabilities.Name ERR=" + eE.Message);
                                }
                                break;
                            default:
                                Unknown4Debug(xA.Name);
                                ManifestDebugToLog(11, "AppXManifest:ApplicationCapabilities Unknown element=" + xA.Name);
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
                        Unknown4DebugType(xA.NodeType.ToString());
                        break;
                }
            }
            return acg;
        }
        private ApplicationCapability ParseAnACCapabilities(XmlReader xA)
        {
            // A fresh ApplicationCapability; its three association lists are only appended to
            // below, so the constructor has to create them.
            ApplicationCapability apcap = new ApplicationCapability();
            while (xA.Read())
            {
                switch (xA.NodeType)
                {
                    case XmlNodeType.Element:
                        string apcapEle;
                        switch (ElementStripAndUpper(xA.Name))
                        {
                            // Either wrapper name can be the subtree root, since
                            // ParseAnACCapabilityGroup sends both Capabilities and
                            // CapabilitiesWow64 here.
                            case "CAPABILITIES":
                                break;
                            case "CAPABILITIESWOW64":
                                break;
                            case "NAME":
                            case "DESCRIPTION":
                            case "EMAILSOFTWARECLIENT":
                            case "FILEASSOCIATIONLIST":
                            case "MIMEASSOCIATIONLIST":
                            case "HIDDEN":
                            case "URLASSOCIATIONLIST":
                                bool ap4 = true;
                                // Text reads can leave the reader on an adjacent sibling, and this
                                // loop handles it in place. For the association lists the subtree
                                // reader leaves this reader on the list's end tag, so the name
                                // check stops the loop.
                                while (ap4)
                                {
                                    apcapEle = ElementStripAndUpper(xA.Name);
                                    switch (apcapEle)
                                    {
                                        case "NAME":
                                            try
                                            {
                                                apcap.name = xA.ReadElementContentAsString();
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:ApplicationCapabilities.Capabilities.Name ERR=" + eE.Message);
                                            }
                                            break;
                                        case "DESCRIPTION":
                                            try
                                            {
                                                apcap.description = xA.ReadElementContentAsString();
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:ApplicationCapabilities.Capabilities.Description ERR=" + eE.Message);
                                            }
                                            break;
                                        case "EMAILSOFTWARECLIENT":
                                            try
                                            {
                                                apcap.emailsoftwareclient = xA.ReadElementContentAsString();
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:ApplicationCapabilities.Capabilities.EmailSoftwareClient ERR=" + eE.Message);
                                            }
                                            break;
                                        case "HIDDEN":
                                            try
                                            {
                                                // Hidden is kept as its raw text; no boolean
                                                // conversion happens here.
                                                apcap.hidden = xA.ReadElementContentAsString();
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:ApplicationCapabilities.Capabilities.Hidden ERR=" + eE.Message);
                                            }
                                            break;
                                        case "FILEASSOCIATIONLIST":
                                            try
                                            {
                                                // Entries are copied one by one into the existing
                                                // list, so a second FileAssociationList in the same
                                                // block adds to the first instead of replacing it.
                                                // If the helper throws, none of that list's entries
                                                // are added.
                                                List<ACFileAssociation> Fa4 = ParseACFileAssociationList(xA.ReadSubtree());
                                                foreach (ACFileAssociation ft in Fa4)
                                                {
                                                    apcap.FileAssociationList.Add(ft);
                                                }
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:ApplicationCapabilities.Capabilities.FileAssociationList ERR=" + eE.Message);
                                            }
                                            break;
                                        case "MIMEASSOCIATIONLIST":
                                            try
                                            {
                                                // Same merge as for file associations: MIME entries
                                                // from every MimeAssociationList in the block end up
                                                // in one list, in document order.
                                                List<ACMimeAssociation> Ma5 = ParseACMimeAssociationList(xA.ReadSubtree());
                                                foreach (ACMimeAssociation mt in Ma5)
                                                {
                                                    apcap.MimeAssociationList.Add(mt);
                                                }
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:ApplicationCapabilities.Capabilities.MimeAssociationList ERR=" + eE.Message);
                                            }
                                            break;
                                        case "URLASSOCIATIONLIST":
                                            try
                                            {
                                                // URL associations from every UrlAssociationList in
                                                // the block are merged into apcap.UrlAssociationList
                                                // in document order.
                                                List<ACUrlAssociation> Ua4 = ParseACUrlAssociationList(xA.ReadSubtree());
                                                foreach (ACUrlAssociation ut in Ua4)
                                                {
                                                    apcap.UrlAssociationList.Add(ut);
                                                }
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:ApplicationCapabilities.Capabilities.UrlAssociationList ERR=" + eE.Message);
                                            }
                                            break;
                                        default:
                                            Unknown4Debug(xA.Name);
                                            ManifestDebugToLog(11, "AppXManifest:ApplicationCapabilities.Capabilities Unknown element=" + xA.Name);
                                            break;
                                    }
                                    // An unchanged name (no move) or a non-element node ends the
                                    // loop; a move onto a different element runs the switch again
                                    // for that element.
                                    if (apcapEle.Equals(ElementStripAndUpper(xA.Name)) || xA.NodeType != XmlNodeType.Element)
                                    {
                                        ap4 = false;
                                    }

                                }
                                break;
                            default:
                                Unknown4Debug(xA.Name);
                                ManifestDebugToLog(11, "AppXManifest:ApplicationCapabilities.Capabilities Unknown element=" + xA.Name);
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
                        Unknown4DebugType(xA.NodeType.ToString());
                        break;
                }
            }
            return apcap;
        }

        /// <summary>
        /// Returns one ACFileAssociation per FileAssociation element, in document order. The list
        /// is empty, not null, when there are none.
        /// </summary>
        private List<ACFileAssociation> ParseACFileAssociationList(XmlReader xA)
        {
            List<ACFileAssociation> fal = new List<ACFileAssociation>();
            while (xA.Read())
            {
                switch (xA.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xA.Name))
                        {
                            // FileAssociationList is the subtree root and only groups the entries.
                            case "FILEASSOCIATIONLIST":
                                break;
                            case "FILEASSOCIATION":
                                try
                                {
                                    ACFileAssociation fa4 = new ACFileAssociation();
                                    try
                                    {
                                        // GetAttribute returns null when Extension is absent; the
                                        // entry is then still added, with extension null.
                                        fa4.extension = xA.GetAttribute("Extension");
                                    }
                                    catch (Exception eE)
                                    {
                                        ManifestDebugToLog(10, "AppXManifest:FTA extension ERR=" + eE.Message);
                                    }
                                    try
                                    {
                                        // The attribute name is matched exactly as ProgID. Any
                                        // other spelling leaves progid null.
                                        fa4.progid = xA.GetAttribute("ProgID");
                                    }
                                    catch (Exception eE)
                                    {
                                        ManifestDebugToLog(10, "AppXManifest:FTA ProgId ERR=" + eE.Message);
                                    }
                                    // The entry is added even if either attribute read failed, so
                                    // the count matches the number of FileAssociation elements
                                    // seen.
                                    fal.Add(fa4);
                                }
                                catch (Exception eE)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:ApplicationCapabilities.FileAssociation ERR=" + eE.Message);
                                }
                                break;
                            default:
                                Unknown4Debug(xA.Name);
                                ManifestDebugToLog(11, "AppXManifest:ApplicationCapabilities.FileAssociations Unknown element=" + xA.Name);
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
                        Unknown4DebugType(xA.NodeType.ToString());
                        break;
                }
            }
            return fal;
        }
        /// <summary>
        /// Returns one ACMimeAssociation per MimeAssociation element, in document order, or an
        /// empty list when there are none.
        /// </summary>
        private List<ACMimeAssociation> ParseACMimeAssociationList(XmlReader xA)
        {
            List<ACMimeAssociation> mal = new List<ACMimeAssociation>();
            while (xA.Read())
            {
                switch (xA.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xA.Name))
                        {
                            // MimeAssociationList is the subtree root and only groups the entries.
                            case "MIMEASSOCIATIONLIST":
                                break;
                            case "MIMEASSOCIATION":
                                try
                                {
                                    ACMimeAssociation ma5 = new ACMimeAssociation();
                                    try
                                    {
                                        // Type is taken as written; a missing attribute gives
                                        // null, and the entry is kept.
                                        ma5.type  = xA.GetAttribute("Type");
                                    }
                                    catch (Exception eE)
                                    {
                                        ManifestDebugToLog(10, "AppXManifest:MimeAssociation type ERR=" + eE.Message);
                                    }
                                    try
                                    {
                                        ma5.progid = xA.GetAttribute("ProgID");
                                    }
                                    catch (Exception eE)
                                    {
                                        ManifestDebugToLog(10, "AppXManifest:MimeAssociation progid ERR=" + eE.Message);
                                    }
                                    // Each MimeAssociation element yields exactly one entry,
                                    // whatever its attributes held.
                                    mal.Add(ma5);
                                }
                                catch (Exception eE)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:ApplicationCapabilities.MimeAssociation ERR=" + eE.Message);
                                }
                                break;
                            default:
                                Unknown4Debug(xA.Name);
                                ManifestDebugToLog(11, "AppXManifest:ApplicationCapabilities.MimeAssociations Unknown element=" + xA.Name);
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
                        Unknown4DebugType(xA.NodeType.ToString());
                        break;
                }
            }
            return mal;
        }
        /// <summary>
        /// Returns one ACUrlAssociation per UrlAssociation element, in document order, or an empty
        /// list when there are none.
        /// </summary>
        private List<ACUrlAssociation> ParseACUrlAssociationList(XmlReader xA)
        {
            List<ACUrlAssociation> ual = new List<ACUrlAssociation>();
            while (xA.Read())
            {
                switch (xA.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xA.Name))
                        {
                            // UrlAssociationList is the subtree root and only groups the entries.
                            case "URLASSOCIATIONLIST":
                                break;
                            case "URLASSOCIATION":
                                try
                                {
                                    ACUrlAssociation ua4 = new ACUrlAssociation();
                                    try
                                    {
                                        // Scheme is stored as written; a missing attribute gives
                                        // null, and the entry is still added.
                                        ua4.scheme = xA.GetAttribute("Scheme");
                                    }
                                    catch (Exception eE)
                                    {
                                        ManifestDebugToLog(10, "AppXManifest:UrlAssociation Scheme ERR=" + eE.Message);
                                    }
                                    try
                                    {
                                        ua4.progid = xA.GetAttribute("ProgID");
                                    }
                                    catch (Exception eE)
                                    {
                                        ManifestDebugToLog(10, "AppXManifest:UrlAssociation Progid ERR=" + eE.Message);
                                    }
                                    // Attribute reads do not move the reader, so the next Read
                                    // continues with the following sibling.
                                    ual.Add(ua4);
                                }
                                catch (Exception eE)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:ApplicationCapabilities.UrlAssociation ERR=" + eE.Message);
                                }
                                break;
                            default:
                                Unknown4Debug(xA.Name);
                                ManifestDebugToLog(11, "AppXManifest:ApplicationCapabilities.UrlAssociations Unknown element=" + xA.Name);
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
                        Unknown4DebugType(xA.NodeType.ToString());
                        break;
                }
            }
            return ual;
        }



        /// <summary>
        /// Builds one FileTypeAssociation from its subtree and appends it to
        /// manifest.extensions.FileTypeAssociationList. The FileExtension and ProgId children go to
        /// ParseAnFtaExtension and ParseAnFtaProgId, which fill this same fta in place instead of
        /// returning a value.
        /// </summary>
        private void ParseAnFileTypeAssociation(XmlReader xF)
        {
            FileTypeAssociation fta = new FileTypeAssociation();
            while (xF.Read())
            {
                switch (xF.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xF.Name))
                        {
                            // Extension and FileTypeAssociation are both wrappers; whichever
                            // appears is passed over so the next Read reaches the children.
                            case "EXTENSION":
                                break;
                            case "FILETYPEASSOCIATION":
                                break;
                            case "FILEEXTENSION":
                                try
                                {
                                    // The child reader takes the whole FileExtension subtree. A
                                    // ProgId nested inside FileExtension is therefore read there
                                    // into fileextension.progrid, and only a ProgId at this level
                                    // reaches ParseAnFtaProgId.
                                    ParseAnFtaExtension(xF.ReadSubtree(), fta);
                                }
                                catch (Exception eE)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:FileTypeAssociation.FileExtension ERR=" + eE.Message);
                                }
                                break;
                            case "PROGID":
                                try
                                {
                                    // Writes straight into fta.progid. After the child reader
                                    // ends, this reader sits on the ProgId end tag, and the next
                                    // Read moves past it.
                                    ParseAnFtaProgId(xF.ReadSubtree(), fta);
                                }
                                catch (Exception eE)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:FileTypeAssociation.ProgId ERR=" + eE.Message);
                                }
                                break;
                            default:
                                Unknown4Debug(xF.Name);
                                ManifestDebugToLog(11, "AppXManifest:FileTypeAssociations Unknown element=" + xF.Name);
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
                        Unknown4DebugType(xF.NodeType.ToString());
                        break;
                }
            }
            // Appended after the loop even if one of the child methods threw and was logged, so a
            // partly filled association is still kept.
            manifest.extensions.FileTypeAssociationList.Add(fta);
        }
        /// <summary>
        /// Fills fta.fileextension, fta.shellnew and fta.progidshellnew from a FileExtension
        /// subtree. fta.fileextension and its previewHandler are written through directly, so both
        /// must already exist on the object passed in.
        /// </summary>
        private void ParseAnFtaExtension(XmlReader xF, FileTypeAssociation fta)
        {
            while (xF.Read())
            {
                switch (xF.NodeType)
                {
                    case XmlNodeType.Attribute:
                        switch (ElementStripAndUpper(xF.Name))
                        {
                            case "MIMEASSOCIATION":
                                try
                                {
                                    fta.fileextension.mimeassociation = xF.GetAttribute("MimeAssociation");
                                }
                                catch (Exception eE)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:FTA MimeAssociation ERR=" + eE.Message);
                                }
                                break;
                            default:
                                Unknown4Debug(xF.Name);
                                ManifestDebugToLog(11, "AppXManifest:FileTypeAssociation.FileExtension Unknown attribute=" + xF.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.Element:
                        string ftaEle;
                        switch (ElementStripAndUpper(xF.Name))
                        {
                            // FileExtension is the subtree root. Its MimeAssociation attribute is
                            // read here, giving null when absent, and the next Read enters the
                            // children.
                            case "FILEEXTENSION":
                                try
                                {
                                    fta.fileextension.mimeassociation = xF.GetAttribute("MimeAssociation");
                                }
                                catch (Exception eE)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:FTA MimeAssociation ERR=" + eE.Message);
                                }
                                break;
                            case "PERCEIVEDTYPE":
                            case "NAME":
                            case "PROGID":
                            case "CONTENTTYPE":
                            case "PREVIEWHANDLER":
                            case "PROGIDSHELLNEW":
                            case "CLASSID":
                            case "OPENWITHPROGIDS":
                            case "OPENWITHLIST":
                            case "SHELLNEW":
                                bool fte4 = true;
                                // Same stay-in-place loop as elsewhere: a text read moves the
                                // reader onto the next node, and any listed sibling it lands on is
                                // handled in the next pass without another Read.
                                while (fte4)
                                {
                                    ftaEle = ElementStripAndUpper(xF.Name);
                                    switch (ftaEle)
                                    {
                                        case "NAME":
                                            try
                                            {
                                                // Name is the extension's own name text, stored on
                                                // fileextension and not on the ProgId.
                                                fta.fileextension.name = xF.ReadElementContentAsString();
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:FileTypeAssociation.Ext.Name ERR=" + eE.Message);
                                            }
                                            break;
                                        case "PROGID":
                                            try
                                            {
                                                // The text of a ProgId inside FileExtension goes to
                                                // fileextension.progrid. This is separate from
                                                // fta.progid, which ParseAnFtaProgId fills.
                                                fta.fileextension.progrid = xF.ReadElementContentAsString();
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:FileTypeAssociation.Ext.ProgId ERR=" + eE.Message);
                                            }
                                            break;
                                        case "CONTENTTYPE":
                                            try
                                            {
                                                fta.fileextension.contenttype = xF.ReadElementContentAsString();
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:FileTypeAssociation.Ext.ContentType ERR=" + eE.Message);
                                            }
                                            break;
                                        case "PERCEIVEDTYPE":
                                            try
                                            {
                                                fta.fileextension.perceivedtype = xF.ReadElementContentAsString();
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:FileTypeAssociation.Ext.PerceivedType ERR=" + eE.Message);
                                            }
                                            break;
                                        case "PREVIEWHANDLER":
                                            // PreviewHandler is only a wrapper. The loop ends with
                                            // the reader still on it, the outer Read steps inside,
                                            // and its ClassId child comes back through the CLASSID
                                            // case. Example:
                                            // <PreviewHandler><ClassId>X</ClassId></PreviewHandler>
                                            // sets fileextension.previewHandler.classid to X.
                                            fte4 = false;
                                            break;
                                        case "CLASSID":
                                            try
                                            {
                                                // Any ClassId in the FileExtension subtree, whether
                                                // or not it sits inside PreviewHandler, is stored in
                                                // this one field, and a later one overwrites an
                                                // earlier one.
                                                fta.fileextension.previewHandler.classid = xF.ReadElementContentAsString();
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:FileTypeAssociation.Ext.PreviewHandler.ClassId ERR=" + eE.Message);
                                            }
                                            break;
                                        case "OPENWITHPROGIDS":
                                            try
                                            {
                                                // ParseOpenWithProgId gets its own subtree reader.
                                                // Afterwards this reader sits on the OpenWithProgIds
                                                // end tag, which the name check treats as no move.
                                                fta.fileextension.openwithProgId = ParseOpenWithProgId(xF.ReadSubtree());
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:FileTypeAssociation.Ext.OpenWithProgId ERR=" + eE.Message);
                                            }
                                            break;
                                        case "OPENWITHLIST":
                                            try
                                            {
                                                // The subtree is handed off and the loop ends right
                                                // after. If the call throws, fte4 stays true and the
                                                // name check below decides whether to go on.
                                                ParseOpenWithList(xF.ReadSubtree());
                                                fte4 = false;
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:FileTypeAssociation.Ext.ParseOpenWithList ERR=" + eE.Message);
                                            }
                                            break;
                                        case "SHELLNEW":
                                            try
                                            {
                                                ShellNewFtaStyle snNow = new ShellNewFtaStyle();
                                                // ReadInnerXml returns everything between the
                                                // ShellNew tags as one string, child tags included,
                                                // and moves the reader past the end tag. That string
                                                // is stored as NullFile without further parsing.
                                                snNow.NullFile = xF.ReadInnerXml();
                                                // Stored on fta itself, not on fileextension; a
                                                // later ShellNew in the same subtree replaces it.
                                                fta.shellnew = snNow;
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:FTA Shellnew ERR=" + eE.Message);
                                            }
                                            break;
                                        case "PROGIDSHELLNEW":
                                            try
                                            {
                                                ProgIdShellNewFtaStyle snNow = new ProgIdShellNewFtaStyle();
                                                // Same raw inner-XML capture as ShellNew, kept on
                                                // fta.progidshellnew.
                                                snNow.NullFile = xF.ReadInnerXml();
                                                fta.progidshellnew = snNow;
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:FTA ProgidShellnew ERR=" + eE.Message);
                                            }
                                            break;

                                        default:
                                            Unknown4Debug(xF.Name);
                                            ManifestDebugToLog(11, "AppXManifest:FileTypeAssociation.FileExtension Unknown element=" + xF.Name);
                                            break;
                                    }
                                    // Stops when the name did not change or the reader left
                                    // element nodes. Because ReadInnerXml and the text reads move
                                    // past end tags, the loop can chain through several adjacent
                                    // siblings.
                                    if (ftaEle.Equals(ElementStripAndUpper(xF.Name)) || xF.NodeType != XmlNodeType.Element)
                                    {
                                        fte4 = false;
                                    }

                                }
                                break;
                            default:
                                // Elements not listed above, such as children of an unknown
                                // wrapper, are logged at level 11 and walked through by the outer
                                // Read.
                                Unknown4Debug(xF.Name);
                                ManifestDebugToLog(11, "AppXManifest:FileTypeAssociation.FileExtension Unknown element=" + xF.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.EndElement:
                        break;
                    default:
                        Unknown4DebugType(xF.NodeType.ToString());
                        break;
                }
            }
        }


        /// <summary>
        /// Fills fta.progid from a ProgId subtree. Every field is written through fta.progid, so
        /// that object must exist before the call; otherwise the exception surfaces in
        /// ParseAnFileTypeAssociation's catch.
        /// </summary>
        private void ParseAnFtaProgId(XmlReader xF, FileTypeAssociation fta)
        {
            while (xF.Read())
            {
                switch (xF.NodeType)
                {
                    case XmlNodeType.Element:
                        string ftaEle;
                        switch (ElementStripAndUpper(xF.Name))
                        {
                            // ProgId is the subtree root and carries nothing read here.
                            case "PROGID":
                                break;
                            case "NAME":
                            case "DESCRIPTION":
                            case "DEFAULTICON":
                            case "SHELLCOMMANDS":
                            case "EDITFLAGS":
                            case "FRIENDLYTYPENAME":
                            case "CURRENTVERSIONPROGID":
                            case "APPUSERMODELID":
                            case "INFOTIP":
                            case "BROWSERFLAGS":
                                bool pE4 = true;
                                // Same stay-in-place loop as in ParseAnFtaExtension: text reads
                                // can leave the reader on an adjacent listed element, which the
                                // next pass handles without another Read.
                                while (pE4)
                                {
                                    ftaEle = ElementStripAndUpper(xF.Name);
                                    switch (ftaEle)
                                    {
                                        case "NAME":
                                            try
                                            {
                                                // Name here is the ProgId's name, separate from
                                                // fileextension.progrid that ParseAnFtaExtension
                                                // fills.
                                                fta.progid.name = xF.ReadElementContentAsString();
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:FileTypeAssociation.ProgId.Name ERR=" + eE.Message);
                                            }
                                            break;
                                        case "DESCRIPTION":
                                            try
                                            {
                                                fta.progid.description = xF.ReadElementContentAsString();
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:FileTypeAssociation.ProgId.Description ERR=" + eE.Message);
                                            }
                                            break;
                                        case "DEFAULTICON":
                                            try
                                            {
                                                // DefaultIcon is stored as its raw text; nothing
                                                // here parses or checks it.
                                                fta.progid.defaulticon = xF.ReadElementContentAsString();
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:FileTypeAssociation.ProgId.DefaultIcon ERR=" + eE.Message);
                                            }
                                            break;
                                        case "SHELLCOMMANDS":
                                            try
                                            {
                                                // ShellCommands is nested, so it goes to
                                                // ParseShellCommandsFtaStyle through its own subtree
                                                // reader. This reader then sits on the ShellCommands
                                                // end tag, and the name check ends the loop.
                                                fta.progid.shellcommandsHolder = ParseShellCommandsFtaStyle(xF.ReadSubtree());
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:FileTypeAssociation.ProgId.ShellCommands ERR=" + eE.Message);
                                            }
                                            break;
                                        case "EDITFLAGS":
                                            try
                                            {
                                                // EditFlags is kept as text; no number is parsed
                                                // here.
                                                fta.progid.editflags = xF.ReadElementContentAsString();
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:FileTypeAssociation.ProgId.EditFlags ERR=" + eE.Message);
                                            }
                                            break;
                                        case "FRIENDLYTYPENAME":
                                            try
                                            {
                                                fta.progid.friendlytypename = xF.ReadElementContentAsString();
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:FileTypeAssociation.ProgId.FriendlyTypeName ERR=" + eE.Message);
                                            }
                                            break;
                                        case "CURRENTVERSIONPROGID":
                                            try
                                            {
                                                // Stored as written. A CurrentVersionProgID holding
                                                // child elements makes the read throw, which is
                                                // logged while the remaining fields are still read.
                                                fta.progid.currentversionprogid = xF.ReadElementContentAsString();
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:FileTypeAssociation.ProgId.CurrentVersionProgID ERR=" + eE.Message);
                                            }
                                            break;
                                        case "APPUSERMODELID":
                                            try
                                            {
                                                fta.progid.appusermodelid = xF.ReadElementContentAsString();
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:FileTypeAssociation.ProgId.AppUserModelId ERR=" + eE.Message);
                                            }
                                            break;
                                        case "INFOTIP":
                                            try
                                            {
                                                fta.progid.infotip = xF.ReadElementContentAsString();
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:FileTypeAssociation.ProgId.InfoTip ERR=" + eE.Message);
                                            }
                                            break;
                                        case "BROWSERFLAGS":
                                            try
                                            {
                                                // BrowserFlags is kept as text, like EditFlags.
                                                fta.progid.browserflags = xF.ReadElementContentAsString();
                                            }
                                            catch (Exception eE)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:FileTypeAssociation.ProgId.BrowserFlags ERR=" + eE.Message);
                                            }
                                            break;
                                        default:
                                            Unknown4Debug(xF.Name);
                                            ManifestDebugToLog(11, "AppXManifest:FileTypeAssociation.ProgId Unknown element=" + xF.Name);
                                            break;
                                    }
                                    // An unchanged name (no move, or a failed read that left the
                                    // reader in place) or a non-element node ends the loop; every
                                    // other pass has moved the reader forward.
                                    if (ftaEle.Equals(ElementStripAndUpper(xF.Name)) || xF.NodeType != XmlNodeType.Element)
                                    {
                                        pE4 = false;
                                    }

                                }
                                break;
                            default:
                                // Other elements inside ProgId are logged at level 11, and their
                                // children pass through the outer Read.
                                Unknown4Debug(xF.Name);
                                ManifestDebugToLog(11, "AppXManifest:FileTypeAssociation.ProgId Unknown element=" + xF.Name);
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
                        Unknown4DebugType(xF.NodeType.ToString());
                        break;
                }
            }
        }
    }
}
