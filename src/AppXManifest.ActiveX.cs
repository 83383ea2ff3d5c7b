/*
 * Turns manifest XML fragments into AppVManifest objects: the bcm location block with its x86 and
 * x64 entries, the ActiveX extension with its per-architecture registration data, and the
 * side-by-side assembly extension. Each parser creates an empty result, calls Read until its
 * reader is exhausted, and passes each element name through ElementStripAndUpper before comparing
 * it with upper-case literals. Leaf elements have their text stored in a field, and nested blocks
 * are handed to a child parser through ReadSubtree, so control moves down the tree and each child
 * returns its object to the parent. A subtree reader's first Read lands on the element it was
 * created on, so each child parser also has a case for its own root name. Unknown elements are
 * logged at level 11, attribute errors at level 10, and odd node types through Unknown4DebugType,
 * so parsing continues past anything it does not recognise.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace AppV_Manage
{
    public partial class AppXManifest
    {
        /// <summary>
        /// Builds a BPL_BCM_Location from the reader it is given, filling x86 and x64 from child
        /// parsers. Neither field is set unless its element appears. A repeated X86 or X64 element
        /// is parsed again and replaces the earlier result, so the last one wins.
        /// </summary>
        private AppVManifest.BPL_BCM_Location ParseABplBcmLocation(XmlReader xB)
        {
            AppVManifest.BPL_BCM_Location bMAlLoc = new AppVManifest.BPL_BCM_Location();

            // The loop ends when Read returns false. For a subtree reader that happens after the
            // end tag of the element the subtree was created on.
            while (xB.Read())
            {
                switch (xB.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xB.Name))
                        {
                            // When the reader is a subtree rooted on the Location element, this is
                            // the first node read. It carries nothing to store.
                            case "LOCATION":
                                break;
                            case "X86":
                                // The child gets a reader scoped to the X86 element. Its loop
                                // therefore sees only that element and its descendants. This loop
                                // resumes once the child has read its subtree to the end.
                                bMAlLoc.x86 = ParseABplBcmLocx86(xB.ReadSubtree());
                                break;
                            case "X64":
                                bMAlLoc.x64 = ParseABplBcmLocx64(xB.ReadSubtree());
                                break;
                            // Unrecognised names are logged only. The reader is not advanced here,
                            // so any children of that element are still visited one by one by this
                            // loop.
                            default:
                                Unknown4Debug(xB.Name);
                                ManifestDebugToLog(11, "AppXManifest:Extensions.BPLExtension.bcm.loc Unknown element=" + xB.Name);
                                break;
                        }
                        break;
                    // End tags, whitespace and attribute nodes carry no data for the result and
                    // are skipped without logging.
                    case XmlNodeType.EndElement:
                        break;
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.Attribute:
                        break;
                    // Any other node type is reported, for example text sitting directly under the
                    // Location element.
                    default:
                        Unknown4DebugType(xB.NodeType.ToString());
                        break;
                }
            }
            return bMAlLoc;
        }

        /// <summary>
        /// Parses one x86 entry of the location block. It reads the Register attribute from the X86
        /// element itself, and the Target, Contexts and Flags child elements as plain strings. An
        /// element that never appears leaves its field at the value the new BPL_BCM_X86 starts
        /// with.
        /// </summary>
        private AppVManifest.BPL_BCM_X86 ParseABplBcmLocx86(XmlReader xB)
        {
            AppVManifest.BPL_BCM_X86 x86 = new AppVManifest.BPL_BCM_X86();

            while (xB.Read())
            {
                switch (xB.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xB.Name))
                        {
                            case "X86":
                                // GetAttribute returns null when Register is absent, so register
                                // can be null even when other attributes exist. Any exception is
                                // logged at level 10 and parsing goes on.
                                if (xB.HasAttributes)
                                {
                                    try
                                    {
                                        x86.register = xB.GetAttribute("Register");
                                    }
                                    catch (Exception j)
                                    {
                                        ManifestDebugToLog(10, "AppXManifest:BplBcmLocx86 Register ERR=" + j.Message);
                                    }
                                }
                                break;
                            // The three leaf names share one inner loop because
                            // ReadElementContentAsString leaves the reader on the node after the
                            // end tag, which may already be the next sibling element.
                            case "TARGET":
                            case "CONTEXTS":
                            case "FLAGS":
                                string strUsingName;
                                // The loop continues only while the reader has landed directly on
                                // another element whose name differs from the one just handled.
                                // Example: with <Target>a</Target><Flags>b</Flags> and no
                                // whitespace between them, Target is read and the reader stops on
                                // Flags, so the loop runs again and reads Flags. With whitespace
                                // between them, the reader stops on a whitespace node, the loop
                                // ends, and the outer Read moves on.
                                do
                                {
                                    strUsingName = ElementStripAndUpper(xB.Name);
                                    switch (strUsingName)
                                    {
                                        case "TARGET":
                                            // ReadElementContentAsString returns the decoded text
                                            // content. It throws an XmlException if the element
                                            // holds child elements, and that exception is not
                                            // caught in this method.
                                            x86.target = xB.ReadElementContentAsString();
                                            break;
                                        case "CONTEXTS":
                                            x86.contexts = xB.ReadElementContentAsString();
                                            break;
                                        case "FLAGS":
                                            x86.flags = xB.ReadElementContentAsString();
                                            break;
                                        // This branch is reached when the loop lands on an
                                        // unrecognised sibling element. It does not move the
                                        // reader, so the loop condition then compares that
                                        // element's name with itself and the loop ends.
                                        default:
                                            Unknown4Debug(xB.Name);
                                            ManifestDebugToLog(11, "AppXManifest:Extensions.BPLExtension.bcm.loc.x86 Unknown element=" + xB.Name);
                                            break;
                                    }

                                } while (!strUsingName.Equals(ElementStripAndUpper(xB.Name)) && xB.NodeType == XmlNodeType.Element);
                                break;
                            // Names outside the handled set are logged at level 11. Their children
                            // are still walked by the outer loop.
                            default:
                                Unknown4Debug(xB.Name);
                                ManifestDebugToLog(11, "AppXManifest:Extensions.BPLExtension.bcm.loc.x86 Unknown element=" + xB.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        break;
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.Attribute:
                        break;
                    // Text, comments and other node kinds are reported by type only.
                    default:
                        Unknown4DebugType(xB.NodeType.ToString());
                        break;
                }
            }
            return x86;
        }
        /// <summary>
        /// Parses one x64 entry with the same rules as ParseABplBcmLocx86: the Register attribute
        /// on the X64 element, and Target, Contexts and Flags read through the same
        /// adjacent-sibling loop. The result is a BPL_BCM_X64.
        /// </summary>
        private AppVManifest.BPL_BCM_X64 ParseABplBcmLocx64(XmlReader xB)
        {
            AppVManifest.BPL_BCM_X64 x64 = new AppVManifest.BPL_BCM_X64();

            while (xB.Read())
            {
                switch (xB.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xB.Name))
                        {
                            case "X64":
                                // A missing Register attribute gives null. Exceptions are logged
                                // at level 10 without stopping the parse.
                                if (xB.HasAttributes)
                                {
                                    try
                                    {
                                        x64.register = xB.GetAttribute("Register");
                                    }
                                    catch (Exception j)
                                    {
                                        ManifestDebugToLog(10, "AppXManifest:BolBcmLocx64 Register ERR=" + j.Message);
                                    }
                                }
                                break;
                            case "TARGET":
                            case "CONTEXTS":
                            case "FLAGS":
                                string strUsingName;
                                // The loop repeats while ReadElementContentAsString has left the
                                // reader on a new element with a different name. Example:
                                // <Contexts>c</Contexts><Target>t</Target> is consumed in two
                                // passes. An unknown sibling or a whitespace node ends the loop.
                                do
                                {
                                    strUsingName = ElementStripAndUpper(xB.Name);
                                    switch (strUsingName)
                                    {
                                        case "TARGET":
                                            // The element's text is decoded and the reader is
                                            // moved past its end tag. Child elements inside it
                                            // raise an XmlException that reaches the caller.
                                            x64.target = xB.ReadElementContentAsString();
                                            break;
                                        case "CONTEXTS":
                                            x64.contexts = xB.ReadElementContentAsString();
                                            break;
                                        case "FLAGS":
                                            x64.flags = xB.ReadElementContentAsString();
                                            break;
                                        // The reader stays on the unrecognised element. Its name
                                        // then equals strUsingName, so the loop stops instead of
                                        // spinning.
                                        default:
                                            Unknown4Debug(xB.Name);
                                            ManifestDebugToLog(11, "AppXManifest:Extensions.BPLExtension.bcm.loc.x64 Unknown element=" + xB.Name);
                                            break;
                                    }

                                } while (!strUsingName.Equals(ElementStripAndUpper(xB.Name)) && xB.NodeType == XmlNodeType.Element);
                                break;
                            default:
                                Unknown4Debug(xB.Name);
                                ManifestDebugToLog(11, "AppXManifest:Extensions.BPLExtension.bcm.loc.x86 Unknown element=" + xB.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        break;
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.Attribute:
                        break;
                    // Other node kinds are reported by type.
                    default:
                        Unknown4DebugType(xB.NodeType.ToString());
                        break;
                }
            }
            return x64;
        }

        /// <summary>
        /// Builds an Extension_ActiveX from an extension fragment. Registration and COM data are
        /// handed to their own parsers through ReadSubtree, and applicationId is read as inner XML.
        /// Each repeated element overwrites the earlier value.
        /// </summary>
        public AppVManifest.Extension_ActiveX ParseAnActiveXObject(XmlReader xR)
        {
            AppVManifest.Extension_ActiveX activeX = new AppVManifest.Extension_ActiveX();

            while (xR.Read())
            {
                switch (xR.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xR.Name))
                        {
                            // The reader may start on an enclosing Extension element or on the
                            // ActiveX element. Both are containers with nothing to store, so the
                            // loop just walks into their children.
                            case "EXTENSION":
                                break;
                            case "ACTIVEX":
                                break;
                            case "REGISTRATION":
                                // The registration parser sees only this element's subtree and
                                // returns a new AX_Registration.
                                activeX.registration = ParseAnActiveX_Registration(xR.ReadSubtree());
                                break;
                            case "COM":
                                // The COM block is parsed by ParseAComObject from a subtree reader
                                // scoped to this element.
                                activeX.com = ParseAComObject(xR.ReadSubtree());
                                break;
                            case "APPLICATIONID":
                                // ReadInnerXml returns the element's content as markup. Escaped
                                // characters stay escaped and nested elements appear as text in
                                // the string.
                                activeX.applicationId = xR.ReadInnerXml();
                                break;
                            default:
                                Unknown4Debug(xR.Name);
                                ManifestDebugToLog(11, "AppXManifest:Extensions.ActiveX Unknown element=" + xR.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.Attribute:
                        break;
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.EndElement:
                        break;
                    // Unexpected node kinds such as stray text are reported by type only.
                    default:
                        Unknown4DebugType(xR.NodeType.ToString());
                        break;
                }
            }
            return activeX;
        }
        /// <summary>
        /// Builds an AX_Registration: the classid string plus one architecture block each for X86
        /// and X64. Both blocks are parsed by the same architecture parser through thin wrappers.
        /// </summary>
        public AppVManifest.AX_Registration ParseAnActiveX_Registration(XmlReader xR)
        {
            AppVManifest.AX_Registration reg = new AppVManifest.AX_Registration();

            while (xR.Read())
            {
                switch (xR.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xR.Name))
                        {
                            // This is the subtree root when the method is called from
                            // ParseAnActiveXObject, and it carries nothing to store.
                            case "REGISTRATION":
                                break;
                            case "CLASSID":
                                // The class id is kept as inner markup, not as decoded text.
                                reg.classid = xR.ReadInnerXml();
                                break;
                            case "X86":
                                // The X86 subtree is passed on. Its first node is the X86 element,
                                // where the architecture parser reads PreApproved.
                                reg.x86 = ParseAnActiveX_RegX86(xR.ReadSubtree());
                                break;
                            case "X64":
                                // A repeated X64 element replaces the previous result.
                                reg.x64 = ParseAnActiveX_RegX64(xR.ReadSubtree());
                                break;
                            default:
                                Unknown4Debug(xR.Name);
                                ManifestDebugToLog(11, "AppXManifest:Extensions.ActiveX.Registrations Unknown element=" + xR.Name);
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
                        Unknown4DebugType(xR.NodeType.ToString());
                        break;
                }
            }
            return reg;
        }

        /// <summary>
        /// Delegates to ParseAnActiveXArchitecture, which accepts either architecture element as
        /// its root.
        /// </summary>
        public AppVManifest.AX_ActiveXArchitecture ParseAnActiveX_RegX86(XmlReader xR)
        {
            // they have the exact same elements, so just do the one parser
            return ParseAnActiveXArchitecture(xR);
        }
        /// <summary>
        /// Same delegation as the x86 wrapper. The returned AX_ActiveXArchitecture does not record
        /// which architecture it came from.
        /// </summary>
        public AppVManifest.AX_ActiveXArchitecture ParseAnActiveX_RegX64(XmlReader xR)
        {

            // they have the exact same elements, so just do the one parser
            return ParseAnActiveXArchitecture(xR);
        }

        /// <summary>
        /// Fills one AX_ActiveXArchitecture: the PreApproved attribute, an optional MIME database,
        /// a list of file extensions and Internet Explorer settings. File extensions are collected
        /// in document order into the list created when the FileExtensions container is seen.
        /// </summary>
        public AppVManifest.AX_ActiveXArchitecture ParseAnActiveXArchitecture(XmlReader xR)
        {  
            AppVManifest.AX_ActiveXArchitecture arch = new AppVManifest.AX_ActiveXArchitecture();

            while (xR.Read())
            {
                switch (xR.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xR.Name))
                        {
                            case "X86":
                                // The root element of the subtree carries the PreApproved
                                // attribute. GetAttribute yields null when it is absent.
                                if (xR.HasAttributes)

                                {
                                    try
                                    {
                                        arch.preapproved = xR.GetAttribute("PreApproved");
                                    }
                                    catch (Exception j)
                                    {
                                        // A failure reading the attribute is logged at level 10,
                                        // and the rest of the block is still parsed.
                                        ManifestDebugToLog(10, "AppXManifest:AX.REg.Arch ERR=" + j.Message);
                                    }
                                }
                                break;
                            case "X64":
                                // Same attribute handling when the block is an X64 element. Only
                                // one of the two cases runs for a given subtree root.
                                if (xR.HasAttributes)

                                {
                                    try
                                    {
                                        arch.preapproved = xR.GetAttribute("PreApproved");
                                    }
                                    catch (Exception j)
                                    {
                                        ManifestDebugToLog(10, "AppXManifest:AX.REg.Arch ERR=" + j.Message);
                                    }
                                }
                                break;
                            case "MIMEDATABASE":
                                // The MIME database subtree is parsed separately. A repeated
                                // MimeDatabase element replaces the earlier result.
                                arch.mimedatabase = ParseAnActiveX_RegArchMimeDatabase(xR.ReadSubtree());
                                break;
                            // Seeing the container creates a fresh, empty list. FileExtension
                            // entries read after it are appended to that list. A second
                            // FileExtensions element would start a new list and drop the entries
                            // collected so far.
                            case "FILEEXTENSIONS":
                                arch.fileextensions=new List<AppVManifest.AX_FileExtension>();
                                break;
                            case "FILEEXTENSION":
                                // Each FileExtension is parsed from its own subtree and then
                                // appended. Example: three FileExtension elements under one
                                // FileExtensions container give a list of three in document order.
                                AppVManifest.AX_FileExtension fileX = ParseAnActiveX_RegArchFileExtension(xR.ReadSubtree());
                                if (fileX == null) {  break;  }
                                arch.fileextensions.Add(fileX);
                                break;
                            case "INTERNETEXPLORER":
                                // The Internet Explorer block is parsed into its own object. Only
                                // the last such element is kept.
                                arch.internetexplorer = ParseAnActiveX_RegArchInternetExplorer(xR.ReadSubtree());
                                break;
                            default:
                                Unknown4Debug(xR.Name);
                                ManifestDebugToLog(11, "AppXManifest:Extensions.ActiveX.Registrations.Architecture Unknown element=" + xR.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.Attribute:
                        break;
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.EndElement:
                        break;
                    // Stray text and other node kinds are reported by type.
                    default:
                        Unknown4DebugType(xR.NodeType.ToString());
                        break;
                }
            }
            return arch;

        }
        /// <summary>
        /// Builds an AX_MimeDatabase whose contenttypes list holds one AX_ContentType per
        /// ContentType element, in document order.
        /// </summary>
        public AppVManifest.AX_MimeDatabase ParseAnActiveX_RegArchMimeDatabase(XmlReader xR)
        {
            AppVManifest.AX_MimeDatabase mt_mimedatabase = new AppVManifest.AX_MimeDatabase();

            while (xR.Read())
            {
                switch (xR.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xR.Name))
                        {
                            case "MIMEDATABASE":
                                break;
                            case "CONTENTTYPES":
                                // The list is created when the ContentTypes container is reached.
                                // A repeated container resets the list to empty.
                                mt_mimedatabase.contenttypes = new List<AppVManifest.AX_ContentType>(); // prepare for N ContentType
                                break;
                            case "CONTENTTYPE":
                                // Each ContentType subtree is parsed into a new object and
                                // appended. Duplicates are kept as separate entries.
                                AppVManifest.AX_ContentType contentT = ParseAnActiveX_RegArchMT_ContentType(xR.ReadSubtree());
                                if (contentT == null) { break; }
                                mt_mimedatabase.contenttypes.Add(contentT);
                                break;
                            default:
                                Unknown4Debug(xR.Name);
                                ManifestDebugToLog(11, "AppXManifest:Extensions.ActiveX.Registrations.Architecture.Mimedatabase Unknown element=" + xR.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.Attribute:
                        break;
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.EndElement:
                        break;
                    // Other node kinds are reported, not stored.
                    default:
                        Unknown4DebugType(xR.NodeType.ToString());
                        break;
                }
            }
            return mt_mimedatabase;
        }
        /// <summary>
        /// Reads one content type entry: its name, extension and classid, each taken as inner XML.
        /// A repeated child element overwrites the earlier value.
        /// </summary>
        public AppVManifest.AX_ContentType ParseAnActiveX_RegArchMT_ContentType(XmlReader xR)
        {
            AppVManifest.AX_ContentType mt_ContentType = new AppVManifest.AX_ContentType();

            while (xR.Read())
            {
                switch (xR.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xR.Name))
                        {
                            // When called with a ContentType subtree, this root element is read
                            // first and holds nothing to store.
                            case "CONTENTTYPE":
                                break;
                            case "NAME":
                                // ReadInnerXml returns the content as markup, so an ampersand
                                // written as an entity stays in escaped form in the stored string.
                                mt_ContentType.name = xR.ReadInnerXml();
                                break;
                            case "EXTENSION":
                                mt_ContentType.extension = xR.ReadInnerXml();
                                break;
                            case "CLASSID":
                                mt_ContentType.classid = xR.ReadInnerXml();
                                break;
                            default:
                                Unknown4Debug(xR.Name);
                                ManifestDebugToLog(11, "AppXManifest:Extensions.ActiveX.Registrations.Architecture.Mimedatabase.contenttype Unknown element=" + xR.Name);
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
                        // Unexpected node kinds are reported by type only.
                        Unknown4DebugType(xR.NodeType.ToString());
                        break;
                }
            }
            return mt_ContentType;
        }


        /// <summary>
        /// Builds one AX_FileExtension: the MimeAssociation attribute, several string fields read
        /// as inner XML, and nested objects for shell-new, open-with and preview-handler data. Each
        /// nested object is parsed from its own subtree.
        /// </summary>
        public AppVManifest.AX_FileExtension ParseAnActiveX_RegArchFileExtension(XmlReader xR)
        {
            AppVManifest.AX_FileExtension fe = new AppVManifest.AX_FileExtension();

            while (xR.Read())
            {
                switch (xR.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xR.Name))
                        {
                            case "FILEEXTENSION":
                                // The FileExtension root element carries MimeAssociation.
                                // GetAttribute gives null when the attribute is missing, and any
                                // exception is logged at level 10.
                                if (xR.HasAttributes)
                                {
                                    try
                                    {
                                        fe.mimeassociation = xR.GetAttribute("MimeAssociation");
                                    }
                                    catch (Exception j)
                                    {
                                        ManifestDebugToLog(10, "AppXManifest:AX.REg.Fext ERR=" + j.Message);
                                    }
                                }
                                break;
                            case "NAME":
                                fe.name = xR.ReadInnerXml();
                                break;
                            case "PROGID":
                                fe.progid = xR.ReadInnerXml();
                                break;
                            case "PROGIDSHELLNEW":
                                // ProgIdShellNew and ShellNew have the same child elements. Both
                                // go through ParseAnActiveX_RegArchFE_ShelNew, which accepts
                                // either name as its root, and the results are stored in separate
                                // fields.
                                fe.progidshellnew = ParseAnActiveX_RegArchFE_ShelNew(xR.ReadSubtree());
                                break;
                            case "CONTENTTYPE":
                                fe.contenttype = xR.ReadInnerXml();
                                break;
                            case "PERCEIVEDTYPE":
                                fe.perceivedtype = xR.ReadInnerXml();
                                break;
                            case "OPENWITHLIST":
                                // The open-with list parser creates its list on its own root
                                // element, so the names collected inside this subtree always have
                                // a list to go into.
                                fe.openwithlist = ParseAnActiveX_RegArchFE_OpenWithList(xR.ReadSubtree());
                                break;
                            case "OPENWITHPROGID":
                                // The ProgIds under OpenWithProgId are collected by their own
                                // parser in the same way.
                                fe.openwithprogid = ParseAnActiveX_RegArchFE_OpenWithProgId(xR.ReadSubtree());
                                break;
                            case "SHELLNEW":
                                fe.shellnew = ParseAnActiveX_RegArchFE_ShelNew(xR.ReadSubtree());
                                break;
                            case "PREVIEWHANDLER":
                                // Only the classid of the preview handler is extracted.
                                fe.previewhandler = ParseAnActiveX_RegArchFE_PreviewHandler(xR.ReadSubtree());
                                break;
                            default:
                                Unknown4Debug(xR.Name);
                                ManifestDebugToLog(11, "AppXManifest:Extensions.ActiveX.Registrations.Architecture.fileextension Unknown element=" + xR.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.Attribute:
                        break;
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.EndElement:
                        break;
                    // Other node kinds are reported by type.
                    default:
                        Unknown4DebugType(xR.NodeType.ToString());
                        break;
                }
            }
            return fe;
        }
        /// <summary>
        /// Collects the ApplicationName values under one OpenWithList. The list is created when the
        /// root element is read, which is the first node when the reader is a subtree rooted on
        /// OpenWithList.
        /// </summary>
        public AppVManifest.AX_FE_OPENWITHLIST ParseAnActiveX_RegArchFE_OpenWithList(XmlReader xR)
        {
            AppVManifest.AX_FE_OPENWITHLIST fe_owl = new AppVManifest.AX_FE_OPENWITHLIST();

            while (xR.Read())
            {
                switch (xR.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xR.Name))
                        {
                            case "OPENWITHLIST":
                                // A second OpenWithList element inside the same subtree would
                                // replace the list and lose the names read before it.
                                fe_owl.applicationnames = new List<string>();
                                break;
                            case "APPLICATIONNAME":
                                // Names are appended in document order, and duplicates are kept.
                                // Each value is the element's inner markup.
                                fe_owl.applicationnames.Add(xR.ReadInnerXml());
                                break;
                            default:
                                Unknown4Debug(xR.Name);
                                ManifestDebugToLog(11, "AppXManifest:Extensions.ActiveX.Reg.Arch.fileextension.openwithlist Unknown element=" + xR.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.Attribute:
                        break;
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.EndElement:
                        break;
                    // Non-element node kinds are reported, not stored.
                    default:
                        Unknown4DebugType(xR.NodeType.ToString());
                        break;
                }
            }
            return fe_owl;
        }
        /// <summary>
        /// Collects the ProgId values under one OpenWithProgId. Like the open-with list, the list
        /// is created when the subtree root is read.
        /// </summary>
        public AppVManifest.AX_FE_OPENWITHPROGID ParseAnActiveX_RegArchFE_OpenWithProgId(XmlReader xR)
        {
            AppVManifest.AX_FE_OPENWITHPROGID fe_owp = new AppVManifest.AX_FE_OPENWITHPROGID();

            while (xR.Read())
            {
                switch (xR.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xR.Name))
                        {
                            case "OPENWITHPROGID":
                                fe_owp.progids = new List<string>();
                                break;
                            case "PROGID":
                                // Each ProgId is appended as inner markup, in document order, with
                                // duplicates kept.
                                fe_owp.progids.Add(xR.ReadInnerXml());
                                break;
                            default:
                                Unknown4Debug(xR.Name);
                                ManifestDebugToLog(11, "AppXManifest:Extensions.ActiveX.Reg.Arch.fileextension.openwithprogid Unknown element=" + xR.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.Attribute:
                        break;
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.EndElement:
                        break;
                    // Other node kinds are reported by type.
                    default:
                        Unknown4DebugType(xR.NodeType.ToString());
                        break;
                }
            }
            return fe_owp;
        }
        /// <summary>
        /// Parses a shell-new block that can be rooted on either ProgIdShellNew or ShellNew. Every
        /// recognised child is stored as its inner XML in the field of the same name, and later
        /// duplicates overwrite earlier ones.
        /// </summary>
        public AppVManifest.AX_FE_SHELLNEW ParseAnActiveX_RegArchFE_ShelNew(XmlReader xR)
        {
            AppVManifest.AX_FE_SHELLNEW fe_sn = new AppVManifest.AX_FE_SHELLNEW();

            while (xR.Read())
            {
                switch (xR.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xR.Name))
                        {
                            // Both root names are accepted here because
                            // ParseAnActiveX_RegArchFileExtension sends both kinds of element to
                            // this parser.
                            case "PROGIDSHELLNEW":
                                break;
                            case "SHELLNEW":
                                break;
                            case "COMMAND":
                                fe_sn.command=xR.ReadInnerXml();
                                break;
                            case "DATABINARY" :
                                // Binary data is kept as the raw inner markup string. It is not
                                // converted to bytes.
                                fe_sn.databinary = xR.ReadInnerXml();
                                break;
                            case "DATATEXT" :
                                fe_sn.datatext = xR.ReadInnerXml();
                                break;
                            case "FILENAME" :
                                fe_sn.filename = xR.ReadInnerXml();
                                break;
                            case "NULLFILE" :
                                fe_sn.nullfile = xR.ReadInnerXml();
                                break;
                            case "ITEMNAME" :
                                fe_sn.itemname = xR.ReadInnerXml();
                                break;
                            case "ICONPATH" :
                                fe_sn.iconpath = xR.ReadInnerXml();
                                break;
                            case "MENUTEXT" :
                                fe_sn.menutext =  xR.ReadInnerXml();
                                break;
                            case "HANDLER" :
                                fe_sn.handler = xR.ReadInnerXml();
                                break;
                            // Unknown children are logged at level 11. Their contents are still
                            // walked by this loop.
                            default:
                                Unknown4Debug(xR.Name);
                                ManifestDebugToLog(11, "AppXManifest:Extensions.ActiveX.Reg.Arch.fileextension.(progid)shellnew Unknown element=" + xR.Name);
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
                        Unknown4DebugType(xR.NodeType.ToString());
                        break;
                }
            }
            return fe_sn;
        }
        /// <summary>
        /// Reads the classid of a preview handler. Any other child element is logged and ignored.
        /// </summary>
        public AppVManifest.AX_FE_PREVIEWHANDLER ParseAnActiveX_RegArchFE_PreviewHandler(XmlReader xR)
        {
            AppVManifest.AX_FE_PREVIEWHANDLER fe_ph = new AppVManifest.AX_FE_PREVIEWHANDLER();

            while (xR.Read())
            {
                switch (xR.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xR.Name))
                        {
                            case "PREVIEWHANDLER":
                                break;
                            case "CLASSID":
                                // The value is the inner markup of the ClassId element. If ClassId
                                // appears more than once, the last one is kept.
                                fe_ph.classid = xR.ReadInnerXml();
                                break;
                            default:
                                Unknown4Debug(xR.Name);
                                ManifestDebugToLog(11, "AppXManifest:Extensions.ActiveX.Reg.Arch.fileextension.previewhandler Unknown element=" + xR.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.Attribute:
                        break;
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.EndElement:
                        break;
                    // Stray node kinds are reported by type only.
                    default:
                        Unknown4DebugType(xR.NodeType.ToString());
                        break;
                }
            }
            return fe_ph;
        }




        /// <summary>
        /// Builds an AX_InternetExplorer from an Internet Explorer block. The ActiveX compatibility
        /// data and the low-rights elevation policy are each parsed from their own subtree.
        /// </summary>
        public AppVManifest.AX_InternetExplorer ParseAnActiveX_RegArchInternetExplorer(XmlReader xR)
        {
            AppVManifest.AX_InternetExplorer ie = new AppVManifest.AX_InternetExplorer();
            while (xR.Read())
            {
                switch (xR.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xR.Name))
                        {
                            case "INTERNETEXPLORER":
                                break;
                            case "ACTIVEXCOMPATIBILITY":
                                ie.activexcompatibility = ParseAnActiveX_IE_Compatibility(xR.ReadSubtree());
                                break;
                            case "LOWRIGHTSELEVATIONPOLICY":
                                // The policy subtree result is stored in the field
                                // lowrightselevatinpolicy, under that spelling.
                                ie.lowrightselevatinpolicy = ParseAnActiveX_IE_LREP(xR.ReadSubtree());
                                break;
                            default:
                                Unknown4Debug(xR.Name);
                                ManifestDebugToLog(11, "AppXManifest:Extensions.ActiveX.Reg.Arch.ie Unknown element=" + xR.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.Attribute:
                        break;
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.EndElement:
                        break;
                    // Other node kinds are reported by type.
                    default:
                        Unknown4DebugType(xR.NodeType.ToString());
                        break;
                }
            }
            return ie;
        }
        /// <summary>
        /// Wraps a single compatibility class. cclass is a single field, so when several Class
        /// elements appear only the last parsed one is kept.
        /// </summary>
        public AppVManifest.AX_Compatibility ParseAnActiveX_IE_Compatibility(XmlReader xR)
        {
            AppVManifest.AX_Compatibility ie_compat = new AppVManifest.AX_Compatibility();

            while (xR.Read())
            {
                switch (xR.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xR.Name))
                        {
                            case "ACTIVEXCOMPATIBILITY":
                                break;
                            case "CLASS":
                                // The Class element's subtree is handed to
                                // ParseAnActiveX_IE_CompatClass. Its result replaces any earlier
                                // class.
                                ie_compat.cclass = ParseAnActiveX_IE_CompatClass(xR.ReadSubtree());
                                break;
                            default:
                                Unknown4Debug(xR.Name);
                                ManifestDebugToLog(11, "AppXManifest:Extensions.ActiveX.Reg.Arch.ie.Compatibility Unknown element=" + xR.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.Attribute:
                        break;
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.EndElement:
                        break;
                    // Non-element node kinds are reported, not stored.
                    default:
                        Unknown4DebugType(xR.NodeType.ToString());
                        break;
                }
            }
            return ie_compat;
        }
        /// <summary>
        /// Reads classid, alternateclassid and compatibilityflags from one Class element as
        /// inner-XML strings. The flags value is kept as text, not parsed as a number.
        /// </summary>
        public AppVManifest.AX_CompatibilityClass ParseAnActiveX_IE_CompatClass(XmlReader xR) 
        {
            AppVManifest.AX_CompatibilityClass ie_class = new AppVManifest.AX_CompatibilityClass();

            while (xR.Read())
            {
                switch (xR.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xR.Name))
                        {
                            case "CLASS":
                                break;
                            case "CLASSID":
                                ie_class.classid = xR.ReadInnerXml();
                                break;
                            case "ALTERNATECLASSID":
                                ie_class.alternateclassid = xR.ReadInnerXml();
                                break;
                            case "COMPATIBILITYFLAGS":
                                // A later CompatibilityFlags element overwrites the earlier
                                // string.
                                ie_class.compatibilityflags = xR.ReadInnerXml();
                                break;
                            default:
                                Unknown4Debug(xR.Name);
                                ManifestDebugToLog(11, "AppXManifest:Extensions.ActiveX.Reg.Arch.ie.Compatibility.class Unknown element=" + xR.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.Attribute:
                        break;
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.EndElement:
                        break;
                    // Unexpected node kinds are reported by type.
                    default:
                        Unknown4DebugType(xR.NodeType.ToString());
                        break;
                }
            }
            return ie_class;
        }
        /// <summary>
        /// Reads the four string fields of a low-rights elevation policy, each as inner XML.
        /// Children that are not recognised are logged at level 11.
        /// </summary>
        public AppVManifest.AX_LowRightsElevationPolicy ParseAnActiveX_IE_LREP(XmlReader xR)
        {
            AppVManifest.AX_LowRightsElevationPolicy ie_lrep = new AppVManifest.AX_LowRightsElevationPolicy();

            while (xR.Read())
            {
                switch (xR.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xR.Name))
                        {
                            case "LOWRIGHTSELEVATIONPOLICY":
                                break;
                            case "POLICY":
                                // The policy value is stored as written in the manifest, without
                                // any conversion to a number.
                                ie_lrep.policy = xR.ReadInnerXml();
                                break;
                            case "APPNAME":
                                ie_lrep.appname = xR.ReadInnerXml();
                                break;
                            case "APPPATH":
                                ie_lrep.apppath = xR.ReadInnerXml();
                                break;
                            case "COMCLSID":
                                ie_lrep.comclsid = xR.ReadInnerXml();
                                break;
                            default:
                                Unknown4Debug(xR.Name);
                                ManifestDebugToLog(11, "AppXManifest:Extensions.ActiveX.Reg.Arch.ie.lrep Unknown element=" + xR.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.Attribute:
                        break;
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.EndElement:
                        break;
                    // Other node kinds are reported by type only.
                    default:
                        Unknown4DebugType(xR.NodeType.ToString());
                        break;
                }
            }
            return ie_lrep;
        }

        /// <summary>
        /// Builds an Extension_SxSAssembly from a side-by-side assembly extension fragment. The
        /// assembly identity fields are read as inner XML, and each File element adds one payload
        /// file.
        /// </summary>
        private AppVManifest.Extension_SxSAssembly ParseASxsAssembly(XmlReader xS)
        {
            AppVManifest.Extension_SxSAssembly sxsA = new AppVManifest.Extension_SxSAssembly();

            while (xS.Read())
            {
                switch (xS.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xS.Name))
                        {
                            // Extension, SxSAssembly and PayloadFiles are containers with nothing
                            // to store. The loop walks into them, so File elements are picked up
                            // wherever they sit below the root.
                            case "EXTENSION":
                                break;
                            case "SXSASSEMBLY":
                                break;
                            case "PAYLOADFILES":
                                break;
                            case "FILE":
                                // Add is called here without creating the list, so a new
                                // Extension_SxSAssembly must already hold a payloadfiles list.
                                // Each File's inner markup is wrapped in an SxS_PayloadFile, in
                                // document order.
                                sxsA.payloadfiles.Add(new AppVManifest.SxS_PayloadFile(xS.ReadInnerXml()));
                                break;

                            case "NAME":
                                // From here on each identity field takes the element's inner
                                // markup. A repeated element overwrites the earlier value.
                                sxsA.Name = xS.ReadInnerXml();
                                break;
                            case "TYPE":
                                sxsA.Type = xS.ReadInnerXml();
                                break;
                            case "LANGUAGE":
                                sxsA.Language = xS.ReadInnerXml();
                                break;
                            case "PROCESSORARCHITECTURE":
                                sxsA.ProcessorArchitecture = xS.ReadInnerXml();
                                break;
                            case "VERSION":
                                sxsA.Version = xS.ReadInnerXml();
                                break;
                            case "PUBLICKEYTOKEN":
                                sxsA.PublicKeyToken = xS.ReadInnerXml();
                                break;
                            case "MANIFESTFILE":
                                sxsA.ManifestFile = xS.ReadInnerXml();
                                break;

                            // Unknown elements are logged at level 11 and their children are still
                            // visited.
                            default:
                                Unknown4Debug(xS.Name);
                                ManifestDebugToLog(11, "AppXManifest:Extensions.SxsAssembly Unknown element=" + xS.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.Attribute:
                        break;
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.EndElement:
                        break;
                    // Other node kinds are reported by type.
                    default:
                        Unknown4DebugType(xS.NodeType.ToString());
                        break;
                }
            }
            return sxsA;
        }

    }
}
