/*
 * Turns the COM-related parts of a package manifest into AppVManifest objects by walking an
 * XmlReader node by node. It covers in-process and local servers, conversion formats, interfaces,
 * ProgIds, AppIds, type libraries and their versions. Every parser uses the same pattern: an outer
 * Read loop dispatches on the upper-cased element name, and an inner loop reads leaf values with
 * ReadElementContentAsString, which already advances the reader, so adjacent sibling leaves are
 * handled without another Read. Collection parsers hand each repeated child to a single-item
 * parser through ReadSubtree, so the chain runs from interfaces to type libraries to versions, and
 * from ProgIds to a file-editing protocol parser. A failed value read is caught and logged through
 * ManifestDebugToLog and leaves that field as it was, while unknown names go to Unknown4Debug and
 * the log.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace AppV_Manage
{
    /// <summary>
    /// AppxManifest.xml parsing class
    /// </summary>
    public partial class AppXManifest
    {
        /// <summary>
        /// Parse out details for a AppV_Manage.AppVManifest.ComInprocServer object
        /// </summary>
        public AppV_Manage.AppVManifest.ComInprocServer ParseAComXInprocServer(XmlReader xI)
        {
            // Fills one ComInprocServer by reading xI until Read returns false, so every node left
            // in xI is consumed. The wrapping InProcServer element only passes through; its
            // Library, ThreadingModel, Class, Assembly and RuntimeVersion children are taken as
            // text, and a repeated child overwrites the value read before it. Fields whose element
            // is absent keep whatever the new object starts with. Exceptions thrown by Read
            // itself, such as XmlException on malformed input, are not caught here and reach the
            // caller.
            AppV_Manage.AppVManifest.ComInprocServer ip = new AppV_Manage.AppVManifest.ComInprocServer();

            // Read returns false once the input is exhausted, which is the only way this loop
            // ends.
            while (xI.Read())
            {
                switch (xI.NodeType)
                {
                    case XmlNodeType.Element:
                        // The name is passed through ElementStripAndUpper and then compared with
                        // upper-case literals, so the cases match the result of that call, not the
                        // raw xI.Name.
                        switch (ElementStripAndUpper(xI.Name))
                        {
                            // The wrapping element carries no value itself; its children arrive on
                            // later passes of the outer loop.
                            case ("INPROCSERVER"):
                                break;

                            case ("LIBRARY"):
                            case ("THREADINGMODEL"):
                            case ("CLASS"):
                            case ("ASSEMBLY"):
                            case ("RUNTIMEVERSION"):
                                {
                                    // Any of the five leaf names starts this inner loop, which
                                    // keeps handling leaves for as long as the reader lands on
                                    // them.
                                    bool InLibrary = true;
                                    // ReadElementContentAsString leaves the reader on the node
                                    // after the end tag. When that node is the next sibling
                                    // element, this loop handles it at once, so the outer Read
                                    // does not step over it. Example: for
                                    // <Library>a.dll</Library><ThreadingModel>Both</ThreadingModel>
                                    // with no whitespace between them, reading Library lands
                                    // directly on ThreadingModel, and the next pass reads it.
                                    while (InLibrary)
                                    {
                                        // The name is captured before the read so that the exit
                                        // check below can tell whether the reader has moved to a
                                        // different element.
                                        string E1Name = ElementStripAndUpper(xI.Name);
                                        switch (E1Name)
                                        {
                                            case ("LIBRARY"):
                                                try
                                                {
                                                    // Throws if the element holds child elements or the
                                                    // reader is not on an element; the catch logs the
                                                    // message and library keeps its earlier value.
                                                    ip.library = xI.ReadElementContentAsString();
                                                }
                                                catch (Exception e)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:COM.X.InprocServer.Library ERR=" + e.Message);
                                                }
                                                break;

                                            case ("THREADINGMODEL"):
                                                try
                                                {
                                                    // The threading model is stored as the raw text,
                                                    // with no check against a set of allowed values.
                                                    ip.threadingmodel = xI.ReadElementContentAsString();
                                                }
                                                catch (Exception e)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:COM.X.InprocServer.ThreadingModel ERR=" + e.Message);
                                                }
                                                break;

                                            case ("CLASS"):
                                                try
                                                {
                                                    // Stored in class_string as the text of the Class
                                                    // element.
                                                    ip.class_string = xI.ReadElementContentAsString();
                                                }
                                                catch (Exception e)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:COM.X.InprocServer.Class ERR=" + e.Message);
                                                }
                                                break;

                                            case ("ASSEMBLY"):
                                                try
                                                {
                                                    // An empty <Assembly/> element gives an empty string
                                                    // here rather than an error.
                                                    ip.assembly = xI.ReadElementContentAsString();
                                                }
                                                catch (Exception e)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:COM.X.InprocServer.Assembly ERR=" + e.Message);
                                                }
                                                break;

                                            case ("RUNTIMEVERSION"):
                                                try
                                                {
                                                    // The runtime version is kept as a string; it is not
                                                    // parsed into a version number.
                                                    ip.runtimeversion = xI.ReadElementContentAsString();
                                                }
                                                catch (Exception e)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:COM.X.InprocServer.RuntimeVersion ERR=" + e.Message);
                                                }
                                                break;

                                            default:
                                                // Inside the inner loop an unknown name is only
                                                // reported and the reader does not move, so the name
                                                // check below ends the loop instead of spinning.
                                                Unknown4Debug(xI.Name);
                                                ManifestDebugToLog(11, "AppXManifest:COM.X.InprocServer Unknown element=" + xI.Name);
                                                break;
                                        }
                                        // The loop stops when the reader is on a non-element node
                                        // (whitespace, an end tag, or the end of the input), or
                                        // when it still sits on an element with the same
                                        // upper-cased name as the one just handled. The second
                                        // case is what ends the loop after the default branch,
                                        // where the reader is not moved.
                                        if ((E1Name.Equals(ElementStripAndUpper(xI.Name))) || (xI.NodeType != XmlNodeType.Element))
                                        {
                                            InLibrary = false;
                                        }
                                    }
                                }
                                break;

                            default:
                                // An unknown element at the outer level is reported, and the next
                                // Read walks into its contents, so its own children are also seen
                                // and reported one by one.
                                Unknown4Debug(xI.Name);
                                ManifestDebugToLog(11, "AppXManifest:COM.X.InprocServer Unknown element=" + xI.Name);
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
                        // Any other node kind that reaches this point, such as text, a comment or
                        // CDATA, is passed by its XmlNodeType name to Unknown4DebugType and then
                        // skipped.
                        Unknown4DebugType(xI.NodeType.ToString());
                        break;
                }
            }

            // The object created at the start is returned even if no known element was found, so
            // the result is never null.
            return ip;
        }

        /// <summary>
        /// Parse out details for a AppV_Manage.AppVManifest.ComLocalServer object
        /// </summary>
        public AppV_Manage.AppVManifest.ComLocalServer ParseAComXLocalServer(XmlReader xI)
        {
            // Follows the same scheme as the in-process server parser, for a LocalServer element
            // with CommandLine and ServerExecutable children. Both are kept as plain strings, with
            // no splitting of arguments and no path checks. xLS is not used; xI is read until Read
            // returns false.
            AppV_Manage.AppVManifest.ComLocalServer ls = new AppVManifest.ComLocalServer();

            while (xI.Read())
            {
                switch (xI.NodeType)
                {
                    case XmlNodeType.Element:
                        // The element name is upper-cased through ElementStripAndUpper before the
                        // comparison, as in the other parsers.
                        switch (ElementStripAndUpper(xI.Name))
                        {
                            case ("LOCALSERVER"):
                                break;

                            case ("COMMANDLINE"):
                            case ("SERVEREXECUTABLE"):
                                {
                                    // As with the in-process server, this loop lets adjacent
                                    // CommandLine and ServerExecutable siblings be read one after
                                    // the other, because each ReadElementContentAsString already
                                    // leaves the reader on the following node.
                                    bool InLocalServer = true;
                                    while (InLocalServer)
                                    {
                                        string E1Name = ElementStripAndUpper(xI.Name);
                                        switch (E1Name)
                                        {
                                            case ("COMMANDLINE"):
                                                try
                                                {
                                                    // The content is stored exactly as read; the reader
                                                    // expands entity references, and an empty element
                                                    // yields an empty string.
                                                    ls.commandline = xI.ReadElementContentAsString();
                                                }
                                                catch (Exception e)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:COM.X.Local.CommandLine ERR=" + e.Message);
                                                }
                                                break;

                                            case ("SERVEREXECUTABLE"):
                                                try
                                                {
                                                    // A repeated ServerExecutable element replaces the
                                                    // earlier value; only the last one read is kept.
                                                    ls.serverexecutable = xI.ReadElementContentAsString();
                                                }
                                                catch (Exception e)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:COM.X.Local.ServerExecutable ERR=" + e.Message);
                                                }
                                                break;

                                            default:
                                                Unknown4Debug(xI.Name);
                                                // An unknown name does not move the reader, so the
                                                // exit check that follows ends the loop.
                                                ManifestDebugToLog(11, "AppXManifest:COM.X.LocalServer Unknown element=" + xI.Name);
                                                break;
                                        }
                                        // The loop ends on a non-element node, or when the reader
                                        // has not moved off the element with the same name.
                                        if ((E1Name.Equals(ElementStripAndUpper(xI.Name))) || (xI.NodeType != XmlNodeType.Element))
                                        {
                                            InLocalServer = false;
                                        }
                                    }
                                }
                                break;

                            default:
                                // Elements other than LocalServer and its two known children are
                                // reported with their raw, not upper-cased, name.
                                Unknown4Debug(xI.Name);
                                ManifestDebugToLog(11, "AppXManifest:COM.X.LocalServer Unknown element=" + xI.Name);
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
                        // Node kinds that are not handled, such as text or comments, are reported
                        // by type name and otherwise skipped.
                        Unknown4DebugType(xI.NodeType.ToString());
                        break;
                }
            }
            // Returned even when empty, so callers always get an object.
            return ls;
        }

        /// <summary>
        /// Get Conversion parameters
        /// </summary>
        public AppV_Manage.AppVManifest.ComConversion ParseAComXConversion(XmlReader xC)
        {
            // Collects the Readable and ReadWritable values of a Conversion element into one
            // ComConversion. Each value is a single string, so a repeated Readable element
            // replaces the earlier value rather than adding to it. The reader is consumed until
            // Read returns false.
            AppV_Manage.AppVManifest.ComConversion cv = new AppVManifest.ComConversion();

            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xC.Name))
                        {
                            // The Conversion wrapper carries no value; reading continues into its
                            // children.
                            case ("CONVERSION"):
                                break;

                            case ("READABLE"):
                            case ("READWRITABLE"):
                                {
                                    // Handles Readable and ReadWritable back to back when they are
                                    // adjacent, since each read already advances past the end tag.
                                    bool InConversion = true;
                                    while (InConversion)
                                    {
                                        string E1Name = ElementStripAndUpper(xC.Name);
                                        switch (E1Name)
                                        {
                                            case ("READABLE"):
                                                try
                                                {
                                                    // If Readable contains child elements, the read
                                                    // throws; the error is logged and Readable keeps its
                                                    // earlier value.
                                                    cv.Readable = xC.ReadElementContentAsString();
                                                }
                                                catch (Exception e)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:COM.X.Conversion.Readable ERR=" + e.Message);
                                                }
                                                break;

                                            case ("READWRITABLE"):
                                                try
                                                {
                                                    // Stored as the raw text content of ReadWritable.
                                                    cv.ReadWritable = xC.ReadElementContentAsString();
                                                }
                                                catch (Exception e)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:COM.X.Conversion.ReadWritable ERR=" + e.Message);
                                                }
                                                break;

                                            default:
                                                // The reader stays on the unknown element, so the
                                                // name comparison below ends the inner loop.
                                                Unknown4Debug(xC.Name);
                                                ManifestDebugToLog(11, "AppXManifest:COM.X.Conversion Unknown element=" + xC.Name);
                                                break;
                                        }
                                        // The exit check compares the name captured before the
                                        // read with the name the reader now rests on.
                                        if ((E1Name.Equals(ElementStripAndUpper(xC.Name))) || (xC.NodeType != XmlNodeType.Element))
                                        {
                                            InConversion = false;
                                        }
                                    }
                                }
                                break;

                            default:
                                Unknown4Debug(xC.Name);
                                // Unknown children of Conversion are logged, and their contents
                                // are visited by the following Reads.
                                ManifestDebugToLog(11, "AppXManifest:COM.X.Conversion Unknown element=" + xC.Name);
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
            // The object is returned even if neither value was found.
            return cv;
        }

        /// <summary>
        /// Get a list of AppVManifest.ComInterface objects
        /// </summary>
        private List<AppVManifest.ComInterface> ParseAComXInterfaces(XmlReader xC)
        {
            // Builds the list of interfaces under an Interfaces element, one entry for each
            // Interface child, in document order. The list is created up front and returned even
            // when it is empty, so callers get an empty list, not null, when there are no
            // Interface elements.
            List<AppVManifest.ComInterface> it = new List<AppVManifest.ComInterface>();

            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case XmlNodeType.Element:
                        string ElName1 = ElementStripAndUpper(xC.Name);
                        switch (ElName1)
                        {
                            // The Interfaces wrapper only passes through; each Interface inside it
                            // is handled by the next case.
                            case ("INTERFACES"):
                                break;

                            case ("INTERFACE"):
                                try
                                {
                                    AppVManifest.ComInterface il = new AppVManifest.ComInterface();
                                    // ReadSubtree gives ParseAComXInterface a reader limited to
                                    // this Interface element, so that parser's read-to-end loop
                                    // stops at the element's end tag instead of running into the
                                    // siblings. The outer reader should not be used while the
                                    // subtree reader is being read.
                                    il = ParseAComXInterface(xC.ReadSubtree());
                                    if (il != null)
                                    {
                                        // Entries are appended, so several Interface elements give
                                        // several entries in the order they appear.
                                        it.Add(il);
                                    }
                                }
                                catch (Exception e)
                                {
                                    // An exception from parsing one interface, including malformed
                                    // XML inside it, is logged, that interface is left out of the
                                    // list, and the loop goes on reading.
                                    ManifestDebugToLog(10, "AppXManifest:COM.X.Class.Interface ERR=" + e.Message);
                                }
                                break;

                            default:
                                Unknown4Debug(xC.Name);
                                // Any name other than Interfaces or Interface is reported as
                                // unknown.
                                ManifestDebugToLog(11, "AppXManifest:COM.X.Class.Interfaces Unknown element=" + xC.Name);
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
            // Always returns a list, possibly empty.
            return it;
        }

        /// <summary>
        /// Get a AppVManifest.ComInterface object
        /// </summary>
        private AppVManifest.ComInterface ParseAComXInterface(XmlReader xC)
        {
            // Reads one Interface element into a ComInterface. The identifier, description, method
            // count, proxy-stub class id and base interface are read as values, and any
            // TypeLibrary element is turned into list entries through ParseATypeLibraries. Fields
            // whose children are absent keep the values the new object starts with.
            AppVManifest.ComInterface it = new AppVManifest.ComInterface();

            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case XmlNodeType.Element:
                        string ElName = ElementStripAndUpper(xC.Name);
                        switch (ElName)
                        {
                            // The Interface element itself is the first node of the subtree and
                            // carries no value.
                            case ("INTERFACE"):
                                break;

                            case ("INTERFACEID"):
                            case ("DESCRIPTION"):
                            case ("TYPELIBRARY"):
                            case ("NUMMETHODS"):
                            case ("PROXYSTUBCLASSID"):
                            case ("BASEINTERFACE"):
                                {
                                    // The inner loop covers runs of adjacent leaf children,
                                    // including a TypeLibrary that follows another leaf directly.
                                    bool Working = true;
                                    while (Working)
                                    {
                                        // Captured before the read so that the exit check can see
                                        // whether the reader moved on to a new element.
                                        string ElementName = ElementStripAndUpper(xC.Name);
                                        switch (ElementName)
                                        {
                                            case ("INTERFACEID"):
                                                try
                                                {
                                                    // The interface id is kept as text exactly as
                                                    // written, with no format check.
                                                    it.interfaceid = xC.ReadElementContentAsString();
                                                }
                                                catch (Exception e)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:COM.X.Class.Interface.InterfaceId ERR=" + e.Message);
                                                }
                                                break;

                                            case ("DESCRIPTION"):
                                                try
                                                {
                                                    // An empty Description element yields an empty
                                                    // string.
                                                    it.description = xC.ReadElementContentAsString();
                                                }
                                                catch (Exception e)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:COM.X.Class.Interface.Description ERR=" + e.Message);
                                                }
                                                break;

                                            case ("NUMMETHODS"):
                                                try
                                                {
                                                    // ReadElementContentAsInt parses the content as an
                                                    // XML integer, so <NumMethods>7</NumMethods> gives
                                                    // 7. Non-numeric text or a value outside the int
                                                    // range throws, the error is logged, and nummethods
                                                    // keeps its earlier value.
                                                    it.nummethods = xC.ReadElementContentAsInt();
                                                }
                                                catch (Exception e)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:COM.X.Class.Interface.NumMethods ERR=" + e.Message);
                                                }
                                                break;

                                            case ("PROXYSTUBCLASSID"):
                                                try
                                                {
                                                    // The proxy-stub class id is stored as text without
                                                    // being parsed into a Guid.
                                                    it.proxystubclassid = xC.ReadElementContentAsString();
                                                }
                                                catch (Exception e)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:COM.X.Class.Interface.ProxyStubClassId ERR=" + e.Message);
                                                }
                                                break;

                                            case ("TYPELIBRARY"):
                                                try
                                                {
                                                    // The subtree starts on this TypeLibrary element.
                                                    // Example: for
                                                    // <TypeLibrary><TypeLibraryId>X</TypeLibraryId></TypeLibrary>,
                                                    // ParseATypeLibraries lands first on TypeLibrary
                                                    // itself and hands it to ParseAnComTypeLibrary,
                                                    // which gives a one-entry list with TypeLibraryId X.
                                                    List<AppV_Manage.AppVManifest.ComTypeLibrary> it1 = ParseATypeLibraries(xC.ReadSubtree());

                                                    // The interface's list is created only when
                                                    // something was parsed. An interface with no parsed
                                                    // type library keeps TypeLibraryList as it was,
                                                    // which may be null, while later TypeLibrary
                                                    // elements append to the same list.
                                                    if (it1.Count > 0)
                                                    {
                                                        if (it.TypeLibraryList == null)
                                                        {
                                                            it.TypeLibraryList = new List<AppV_Manage.AppVManifest.ComTypeLibrary>();
                                                        }
                                                    }
                                                    // Entries are copied into the interface's list in
                                                    // the order ParseATypeLibraries returned them.
                                                    foreach (AppV_Manage.AppVManifest.ComTypeLibrary tl in it1)
                                                    {
                                                        it.TypeLibraryList.Add(tl);
                                                    }
                                                }
                                                catch (Exception e)
                                                {
                                                    // A failure anywhere in the type library subtree is
                                                    // logged, and any entries appended before it remain
                                                    // in the list.
                                                    ManifestDebugToLog(10, "AppXManifest:COM.X.TypeLibraries.TypeLibrary ERR=" + e.Message);
                                                }
                                                break;

                                            case ("BASEINTERFACE"):
                                                try
                                                {
                                                    // The base interface is stored as raw text.
                                                    it.baseinterface = xC.ReadElementContentAsString();
                                                }
                                                catch (Exception e)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:COM.X.Class.Interface.BaseInterface ERR=" + e.Message);
                                                }
                                                break;

                                            default:
                                                Unknown4Debug(xC.Name);
                                                // An unknown name inside the loop leaves the reader
                                                // where it is, so the name check ends the loop.
                                                ManifestDebugToLog(11, "AppXManifest:COM.X.Class.Interface Unknown element=" + xC.Name);
                                                break;
                                        }
                                        // The loop stops once the reader is on a non-element node
                                        // or has not moved off the element it just handled.
                                        if ((ElementName.Equals(ElementStripAndUpper(xC.Name))) || (xC.NodeType != XmlNodeType.Element))
                                        {
                                            Working = false;
                                        }
                                    }
                                }
                                break;

                            default:
                                // Unknown elements directly under Interface are reported, and
                                // their descendants are visited by the following Reads.
                                Unknown4Debug(xC.Name);
                                ManifestDebugToLog(11, "AppXManifest:COM.X.Class.Interface Unknown element=" + xC.Name);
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
                        // Text and other node kinds that are not handled are reported by type
                        // name.
                        Unknown4DebugType(xC.NodeType.ToString());
                        break;
                }
            }

            // Returns the filled object; this method has no path that returns null.
            return it;
        }

        /// <summary>
        /// Get a list of AppVManifest.ComProgId objects
        /// </summary>
        private List<AppVManifest.ComProgId> ParseComProgIds(XmlReader xC)
        {
            // Builds the list of ProgIds under a ProgIds element, one entry for each ProgId child,
            // in document order. The list is returned even when it is empty.
            List<AppVManifest.ComProgId> pg = new List<AppVManifest.ComProgId>();

            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case XmlNodeType.Element:
                        string ElName1 = ElementStripAndUpper(xC.Name);
                        switch (ElName1)
                        {
                            // The ProgIds wrapper only passes through.
                            case ("PROGIDS"):
                                break;

                            case ("PROGID"):
                                try
                                {
                                    AppVManifest.ComProgId pr = new AppVManifest.ComProgId();
                                    // The subtree reader confines ParseAComProgId to this one
                                    // ProgId element, so its read-to-end loop does not run into
                                    // later siblings.
                                    pr = ParseAComProgId(xC.ReadSubtree());
                                    if (pr != null)
                                    {
                                        // Each parsed ProgId is appended; duplicates are not
                                        // detected, so repeated identical ProgId elements give
                                        // repeated entries.
                                        pg.Add(pr);
                                    }
                                }
                                catch (Exception e)
                                {
                                    // A failure in one ProgId is logged and that entry is left
                                    // out, and the loop continues reading.
                                    ManifestDebugToLog(10, "AppXManifest:COM.X.ProgId ERR=" + e.Message);
                                }
                                break;

                            default:
                                Unknown4Debug(xC.Name);
                                // Any other element name is reported as unknown.
                                ManifestDebugToLog(11, "AppXManifest:COM.X.ProgIds Unknown element=" + xC.Name);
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
            // Always a list, possibly empty, never null.
            return pg;
        }

        /// <summary>
        /// Get a AppVManifest.ComProgId object
        /// </summary>
        private AppVManifest.ComProgId ParseAComProgId(XmlReader xC)
        {
            // Reads one ProgId element into a ComProgId. Name, Description, ClassId,
            // CurrentVersionProgId and InsertableObject are kept as text, while
            // StdFileEditingProtocol is passed as its own subtree to
            // ParseComStdFileEditingProtocol and the result is stored as returned.
            AppVManifest.ComProgId pi = new AppVManifest.ComProgId();

            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case XmlNodeType.Element:
                        string ElName = ElementStripAndUpper(xC.Name);
                        switch (ElName)
                        {
                            // The ProgId element itself is the first node the subtree reader
                            // yields and carries no value.
                            case ("PROGID"):
                                break;

                            case ("NAME"):
                            case ("DESCRIPTION"):
                            case ("CLASSID"):
                            case ("CURRENTVERSIONPROGID"):
                            case ("INSERTABLEOBJECT"):
                            case ("STDFILEEDITINGPROTOCOL"):
                                {
                                    // Handles the six known children one after the other when they
                                    // are adjacent, without letting the outer Read skip any of
                                    // them.
                                    bool Working = true;
                                    while (Working)
                                    {
                                        // The name before the read is compared afterwards with the
                                        // name of the node the reader moved to.
                                        string ElementName = ElementStripAndUpper(xC.Name);
                                        switch (ElementName)
                                        {
                                            case ("NAME"):
                                                try
                                                {
                                                    // A repeated Name element replaces the earlier name.
                                                    pi.name = xC.ReadElementContentAsString();
                                                }
                                                catch (Exception e)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:COM.ProgId.Name ERR=" + e.Message);
                                                }
                                                break;

                                            case ("DESCRIPTION"):
                                                try
                                                {
                                                    pi.description = xC.ReadElementContentAsString();
                                                }
                                                catch (Exception e)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:COM.ProgId.Description ERR=" + e.Message);
                                                }
                                                break;

                                            case ("CLASSID"):
                                                try
                                                {
                                                    // The class id is kept as text, so no link to a
                                                    // class entry is checked here.
                                                    pi.classid = xC.ReadElementContentAsString();
                                                }
                                                catch (Exception e)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:COM.ProgId.ClassId ERR=" + e.Message);
                                                }
                                                break;

                                            case ("CURRENTVERSIONPROGID"):
                                                try
                                                {
                                                    // The current-version ProgId is stored as written,
                                                    // with no lookup of the ProgId it names.
                                                    pi.currentversionprogid = xC.ReadElementContentAsString();
                                                }
                                                catch (Exception e)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:COM.ProgId.CurrentVersionProgid ERR=" + e.Message);
                                                }
                                                break;

                                            case ("INSERTABLEOBJECT"):
                                                try
                                                {
                                                    // Kept as raw text; no conversion to a flag happens
                                                    // here.
                                                    pi.insertableobject = xC.ReadElementContentAsString();
                                                }
                                                catch (Exception e)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:COM.ProgId.InsertableObject ERR=" + e.Message);
                                                }
                                                break;

                                            case ("STDFILEEDITINGPROTOCOL"):
                                                try
                                                {
                                                    // The subtree reader confines the protocol parser to
                                                    // the StdFileEditingProtocol element. An exception
                                                    // from it is logged and leaves
                                                    // StdFileEditingProtocol at its earlier value.
                                                    pi.StdFileEditingProtocol = ParseComStdFileEditingProtocol(xC.ReadSubtree());
                                                }
                                                catch (Exception e)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:COM.ProgId.StdFileEditingProtocol ERR=" + e.Message);
                                                }
                                                break;

                                            default:
                                                Unknown4Debug(xC.Name);
                                                // The reader does not move on an unknown name, which
                                                // lets the exit check below end the loop.
                                                ManifestDebugToLog(11, "AppXManifest:COM.X.ProgId Unknown element=" + xC.Name);
                                                break;
                                        }
                                        // The loop exits on a non-element node or when the reader
                                        // has not moved off the same-named element.
                                        if ((ElementName.Equals(ElementStripAndUpper(xC.Name))) || (xC.NodeType != XmlNodeType.Element))
                                        {
                                            Working = false;
                                        }
                                    }
                                }
                                break;

                            default:
                                // Unknown elements under ProgId are reported with their raw name.
                                Unknown4Debug(xC.Name);
                                ManifestDebugToLog(11, "AppXManifest:COM.X.ProgId Unknown element=" + xC.Name);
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

            // The object is returned whether or not any child was recognized.
            return pi;
        }

        /// <summary>
        /// Get a list of AppVManifest.ComAppId objects
        /// </summary>
        private List<AppVManifest.ComAppId> ParseComAppIds(XmlReader xC)
        {
            // Builds the list of AppIds under an AppIds element, one entry for each AppId child,
            // in document order, and returns an empty list when there are none.
            List<AppVManifest.ComAppId> id = new List<AppVManifest.ComAppId>();

            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case XmlNodeType.Element:
                        string ElName1 = ElementStripAndUpper(xC.Name);
                        switch (ElName1)
                        {
                            // The AppIds wrapper only passes through.
                            case ("APPIDS"):
                                break;

                            case ("APPID"):
                                try
                                {
                                    AppVManifest.ComAppId ai = new AppVManifest.ComAppId();
                                    // Parsing through a subtree keeps the text-and-children
                                    // handling in ParseAComAppId limited to this one AppId
                                    // element.
                                    ai = ParseAComAppId(xC.ReadSubtree());
                                    if (ai != null)
                                    {
                                        id.Add(ai);
                                    }
                                }
                                catch (Exception e)
                                {
                                    // An AppId that fails to parse is logged and left out of the
                                    // list.
                                    ManifestDebugToLog(10, "AppXManifest:COM.X.AppId ERR=" + e.Message);
                                }
                                break;

                            default:
                                Unknown4Debug(xC.Name);
                                // Names other than AppIds and AppId are reported as unknown.
                                ManifestDebugToLog(11, "AppXManifest:COM.X.AppIds Unknown element=" + xC.Name);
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
            // Always a list, possibly empty.
            return id;
        }

        /// <summary>
        /// Get a AppVManifest.ComAppID object
        /// </summary>
        private AppVManifest.ComAppId ParseAComAppId(XmlReader xC)
        {
            // Reads one AppId element into a ComAppId. Unlike the other single-item parsers, it
            // also takes text that sits directly inside AppId as the appid value, alongside the
            // Name and RunAs children.
            AppVManifest.ComAppId id = new AppVManifest.ComAppId();

            // Set when the reader already rests on an element that still has to be handled.
            bool Stay = false;
            // Read is skipped on a pass where Stay is true, so the element that the text read
            // stopped on becomes the current node; Stay is cleared at once, so every later pass
            // reads again.
            while (Stay || xC.Read())
            {
                Stay = false;
                switch (xC.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xC.Name))
                        {
                            // The AppId element itself carries no value; text directly inside it
                            // is picked up by the Text case below.
                            case ("APPID"):
                                break;

                            case ("NAME"):
                            case ("RUNAS"):
                                {
                                    // Reads Name and RunAs back to back when they are adjacent
                                    // elements.
                                    bool Working = true;
                                    while (Working)
                                    {
                                        string ElementName = ElementStripAndUpper(xC.Name);
                                        switch (ElementName)
                                        {
                                            case ("NAME"):
                                                try
                                                {
                                                    // A repeated Name element replaces the earlier
                                                    // value.
                                                    id.name = xC.ReadElementContentAsString();
                                                }
                                                catch (Exception e)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:COM.AppId.Name ERR=" + e.Message);
                                                }
                                                break;

                                            case ("RUNAS"):
                                                try
                                                {
                                                    // The RunAs value is stored as raw text, without
                                                    // interpretation.
                                                    id.runas = xC.ReadElementContentAsString();
                                                }
                                                catch (Exception e)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:COM.AppId.RunAs ERR=" + e.Message);
                                                }
                                                break;

                                            default:
                                                Unknown4Debug(xC.Name);
                                                // An unknown name does not move the reader, so the
                                                // check below ends the loop.
                                                ManifestDebugToLog(11, "AppXManifest:COM.X.AppId Unknown element=" + xC.Name);
                                                break;
                                        }
                                        // The loop ends on a non-element node or when the reader
                                        // is still on the element with the same name.
                                        if ((ElementName.Equals(ElementStripAndUpper(xC.Name))) || (xC.NodeType != XmlNodeType.Element))
                                        {
                                            Working = false;
                                        }
                                    }
                                }
                                break;

                            default:
                                Unknown4Debug(xC.Name);
                                // Unknown children of AppId are reported, and the outer loop then
                                // reads into their contents.
                                ManifestDebugToLog(11, "AppXManifest:COM.X.AppId Unknown element=" + xC.Name);
                                break;
                        }
                        break;

                    case XmlNodeType.Text:
                        try
                        {
                            // ReadContentAsString joins adjacent text, CDATA and whitespace
                            // content, skips comments and processing instructions, and stops at
                            // the first node of another kind, such as a child element or an end
                            // tag. Example: for <AppId>ABC<Name>N</Name></AppId>, appid becomes
                            // ABC and the reader is left on Name.
                            id.appid = xC.ReadContentAsString();
                            // A child element right after the text is handled without another Read.
                            Stay = (xC.NodeType == XmlNodeType.Element);
                        }
                        catch (Exception e)
                        {
                            // If the read throws, appid keeps its earlier value and Stay remains
                            // false, so the next pass calls Read as usual.
                            ManifestDebugToLog(10, "AppXManifest:ComAppId text case ERR=" + e.Message);
                        }
                        break;

                    case XmlNodeType.Attribute:
                        break;

                    case XmlNodeType.Whitespace:
                        break;

                    case XmlNodeType.EndElement:
                        break;

                    default:
                        // Other node kinds, such as comments, are reported by type name and
                        // skipped.
                        Unknown4DebugType(xC.NodeType.ToString());
                        break;
                }
            }

            // Returns the filled object; its fields stay as created when the matching content is
            // absent.
            return id;
        }

        /// <summary>
        /// Get a list of TypeLibraries objects
        /// </summary>
        private List<AppV_Manage.AppVManifest.ComTypeLibrary> ParseATypeLibraries(XmlReader xC)
        {
            // Gathers ComTypeLibrary objects from a reader. Interface and TypeLibraries elements
            // only pass through, and each TypeLibrary element that is reached is parsed from its
            // own subtree by ParseAnComTypeLibrary. When it is called from ParseAComXInterface,
            // the reader starts on a TypeLibrary element, so the first element pass already parses
            // it.
            List<AppV_Manage.AppVManifest.ComTypeLibrary> tll = new List<AppV_Manage.AppVManifest.ComTypeLibrary>();

            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case XmlNodeType.Element:
                        string ElName1 = ElementStripAndUpper(xC.Name);
                        switch (ElName1)
                        {
                            // Interface and TypeLibraries are wrapper names here and only let the
                            // loop continue into their children.
                            case ("INTERFACE"):
                            case ("TYPELIBRARIES"):
                                break;

                            case ("TYPELIBRARY"):
                                try
                                {
                                    // ParseAnComTypeLibrary as written always returns a new
                                    // object, so each TypeLibrary element reached here adds one
                                    // entry unless an exception is thrown.
                                    AppV_Manage.AppVManifest.ComTypeLibrary it = ParseAnComTypeLibrary(xC.ReadSubtree());
                                    if (it != null)
                                    {
                                        tll.Add(it);
                                    }
                                }
                                catch (Exception e)
                                {
                                    // A failure in one type library is logged, and that library is
                                    // left out of the list.
                                    ManifestDebugToLog(10, "AppXManifest:COM.X.TypeLibraries.TypeLibrary ERR=" + e.Message);
                                }
                                break;

                            default:
                                Unknown4Debug(xC.Name);
                                // Any other element name at this level is reported as unknown.
                                ManifestDebugToLog(11, "AppXManifest:COM.X.TypeLibraries Unknown element=" + xC.Name);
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
            // Always a list, possibly empty, never null.
            return tll;
        }

        /// <summary>
        /// Get a TypeLibraries object
        /// </summary>
        private AppV_Manage.AppVManifest.ComTypeLibrary ParseAnComTypeLibrary(XmlReader xC)
        {
            // Reads one TypeLibrary element into a ComTypeLibrary. TypeLibraryId and VersionNumber
            // are read as text, and Versions becomes a list built by ParseAComTypeLibraryVersions.
            // Versions from several Versions elements are appended to one list.
            AppV_Manage.AppVManifest.ComTypeLibrary tli = new AppV_Manage.AppVManifest.ComTypeLibrary();

            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xC.Name))
                        {
                            // The TypeLibrary element itself is the first node of the subtree and
                            // carries no value.
                            case ("TYPELIBRARY"):
                                break;

                            case ("TYPELIBRARYID"):
                            case ("VERSIONS"):
                            case ("VERSIONNUMBER"):
                                {
                                    // Handles TypeLibraryId, Versions and VersionNumber one after
                                    // the other when they are adjacent, so none of them is skipped
                                    // by the outer Read.
                                    bool InTypeLibrary = true;
                                    while (InTypeLibrary)
                                    {
                                        string E1Name = ElementStripAndUpper(xC.Name);
                                        switch (E1Name)
                                        {
                                            case ("TYPELIBRARYID"):
                                                try
                                                {
                                                    // The type library id is kept as text without a
                                                    // format check.
                                                    tli.TypeLibraryId = xC.ReadElementContentAsString();
                                                }
                                                catch (Exception e)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:COM.X.TypeLibraries.TypeLibraryId ERR=" + e.Message);
                                                }
                                                break;

                                            case ("VERSIONS"):
                                                try
                                                {
                                                    // The Versions subtree starts on Versions itself,
                                                    // which ParseAComTypeLibraryVersions passes over
                                                    // before collecting each Version child.
                                                    List<AppV_Manage.AppVManifest.ComTypeLibraryVersion> tVL = ParseAComTypeLibraryVersions(xC.ReadSubtree());
                                                    // versions is created only when at least one version
                                                    // was parsed, so a type library with an empty
                                                    // Versions element keeps versions as the new object
                                                    // had it.
                                                    if (tVL.Count > 0)
                                                    {
                                                        if (tli.versions == null)
                                                        {
                                                            tli.versions = new List<AppVManifest.ComTypeLibraryVersion>();
                                                        }
                                                    }
                                                    // Parsed versions are appended in document order
                                                    // after any versions already collected.
                                                    foreach (AppVManifest.ComTypeLibraryVersion tl in tVL)
                                                    {
                                                        tli.versions.Add(tl);
                                                    }
                                                }
                                                catch (Exception e)
                                                {
                                                    // A failure while reading the Versions subtree is
                                                    // logged, and any versions appended before it
                                                    // remain.
                                                    ManifestDebugToLog(10, "AppXManifest:COM.X.TypeLibraries.Versions ERR=" + e.Message);
                                                }
                                                break;

                                            case ("VERSIONNUMBER"):
                                                try
                                                {
                                                    // VersionNumber is stored as text, separate from the
                                                    // versions list, and is not parsed into numbers.
                                                    tli.versionnumber = xC.ReadElementContentAsString();
                                                }
                                                catch (Exception e)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:COM.X.TypeLibraries.Version ERR=" + e.Message);
                                                }
                                                break;

                                            default:
                                                Unknown4Debug(xC.Name);
                                                // An unknown name leaves the reader in place, so the
                                                // exit check ends the inner loop.
                                                ManifestDebugToLog(11, "AppXManifest:COM.X.TypeLibraries.Library Unknown element=" + xC.Name);
                                                break;
                                        }
                                        // The loop stops on a non-element node or when the reader
                                        // has not moved off the element it just handled.
                                        if ((E1Name.Equals(ElementStripAndUpper(xC.Name))) || (xC.NodeType != XmlNodeType.Element))
                                        {
                                            InTypeLibrary = false;
                                        }
                                    }
                                }
                                break;

                            default:
                                // Unknown children of TypeLibrary are reported, and their
                                // descendants are visited by the following Reads.
                                Unknown4Debug(xC.Name);
                                ManifestDebugToLog(11, "AppXManifest:COM.X.TypeLibraries.Library Unknown element=" + xC.Name);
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
            // Returns the filled object even if no child element was recognized.
            return tli;
        }

        /// <summary>
        /// Get a list of AppV_Manage.AppVManifest.ComTypeLibraryVersion objects
        /// </summary>
        private List<AppVManifest.ComTypeLibraryVersion> ParseAComTypeLibraryVersions(XmlReader xC)
        {
            // Collects the Version children of a Versions element in document order. Each child is
            // parsed from its own subtree by ParseAnComTypeLibraryVersion and added when the
            // result is not null. An element with no Version children gives an empty list.
            List<AppV_Manage.AppVManifest.ComTypeLibraryVersion> tl = new List<AppV_Manage.AppVManifest.ComTypeLibraryVersion>();

            while (xC.Read())
            {
                switch (xC.NodeType)
                {
                    case XmlNodeType.Element:
                        string ElName1 = ElementStripAndUpper(xC.Name);
                        switch (ElName1)
                        {
                            // The Versions wrapper is the first node of the subtree and only
                            // passes through.
                            case ("VERSIONS"):
                                break;

                            case ("VERSION"):
                                try
                                {
                                    // The subtree reader limits ParseAnComTypeLibraryVersion to
                                    // this one Version element.
                                    AppV_Manage.AppVManifest.ComTypeLibraryVersion vs = ParseAnComTypeLibraryVersion(xC.ReadSubtree());
                                    if (vs != null)
                                    {
                                        tl.Add(vs);
                                    }
                                }
                                catch (Exception e)
                                {
                                    // A failure in one Version is logged and that version is left
                                    // out of the list.
                                    ManifestDebugToLog(10, "AppXManifest:COM.TypeLibrary.Version ERR=" + e.Message);
                                }
                                break;

                            default:
                                Unknown4Debug(xC.Name);
                                // Names other than Versions and Version are reported as unknown.
                                ManifestDebugToLog(11, "AppXManifest:COM.TypeLibrary.Versions Unknown element=" + xC.Name);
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
            // Always a list, possibly empty, never null.
            return tl;
        }
    }
}
