/*
 * Parses a package manifest from a stream into one Manifest object, in a single forward-only
 * XmlReader pass run by the constructor. Element names are compared after ElementStripAndUpper
 * drops any prefix and upper-cases them, so matching ignores both prefix and case. When the main
 * loop reaches a section element, it hands a ReadSubtree reader to that section's Parse method.
 * That method walks the section, writes into the shared manifest field, and may pass nested parts
 * on to further parsers. Most failures are caught where they occur and written to the text log, so
 * a bad part leaves its fields unset while parsing goes on.
 */
using AppV_Manage.AppVManifest;
using Gat.Controls;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.IO.Compression;
namespace AppV_Manage
{
    public partial class AppXManifest
    {

        #region VARIABLES

        /// <summary>
        /// The one result object that every parse method below fills in; callers read it after the
        /// constructor returns. It is created with the instance, so it exists even when parsing
        /// stops early. The code here writes into its identity, properties, resources,
        /// prerequisites, extensions and extensionsconfiguration members without creating them
        /// first, so it relies on Manifest to provide them.
        /// </summary>
        public Manifest manifest = new Manifest();

        #endregion VARIABLES

        /// <summary>
        /// Sends every message from the parsers to MainWindow.DumpToTextLog at the given level. The
        /// code here passes 10 for most caught exceptions. It passes 11 for unknown element names
        /// or categories and for failures inside a single Extension entry.
        /// </summary>
        public void ManifestDebugToLog(int level, string msg)
        {
            MainWindow.DumpToTextLog(level, msg);
        }
        /// <summary>
        /// Normalises an element name for the switch statements. It returns null for null;
        /// otherwise it drops everything up to and including the first colon and upper-cases the
        /// rest. Examples: "appv:Identity" gives "IDENTITY", "Package" gives "PACKAGE", and "a:b:c"
        /// gives "B:C", since only the first colon counts.
        /// </summary>
        public string ElementStripAndUpper(string name)
        {
            string retStr = null;
            if (name != null)
            {
                retStr = name;
                if (name.Contains(':'))
                {
                    retStr = name.Substring(name.IndexOf(':') + 1);
                }
                // Upper-casing makes the later comparisons case-insensitive: "identity" and
                // "Identity" both become "IDENTITY".
                retStr = retStr.ToUpper();
            }
            return retStr;
        }

        /// <summary>
        /// Parses the whole manifest from fs during construction; there is no separate load call.
        /// Fields are filled in document order as their elements are met. Any exception that
        /// escapes a section handler is caught at the end and logged, leaving what was parsed so
        /// far in manifest and the rest unset.
        /// </summary>
        public AppXManifest(Stream fs)
        {
            try
            {
                // XmlReader.Create with a Stream and no settings does not close that stream when
                // the reader is disposed, so fs stays open and remains the caller's to close.
                using (XmlReader xR = XmlReader.Create(fs))
                {
                    // Each Read moves to the next node in document order and enters children too.
                    // Elements with no case of their own are therefore passed through, and their
                    // children are still seen here.
                    while (xR.Read())
                    {
                        switch (xR.NodeType)
                        {
                            case XmlNodeType.Element:
                                // Switching on the stripped, upper-cased name lets prefixed and
                                // unprefixed spellings of an element match the same case.
                                switch (ElementStripAndUpper(xR.Name))
                                {
                                    // These elements need no action here. Breaking lets the next
                                    // Read step into their children, which is how the sections
                                    // nested inside Package reach the cases below.
                                    case "PACKAGE":
                                        break;
                                    case "ADDPACKAGE":
                                        break;
                                    case "ARGUMENTS":
                                        break;
                                    case "REMOVEPACKAGE":
                                        break;
                                    case "ASSETINTELLIGENCE":
                                        break;
                                    case "PUBLISHPACKAGE":
                                        break;
                                    case "UNPUBLISHPACKAGE":
                                        break;
                                    case "PATH":
                                        break;
                                    case "WAIT":
                                        break;

                                    // Identity carries its data in attributes only, so everything
                                    // is read while the reader is on the start tag. Each attribute
                                    // has its own try, so one failure does not stop the others.
                                    case "IDENTITY":
                                        if (xR.HasAttributes)
                                        {
                                            try
                                            {
                                                // GetAttribute returns null when the attribute is
                                                // absent, so a missing Name, Publisher or Version
                                                // leaves null in the field rather than raising.
                                                manifest.identity.Name = xR.GetAttribute("Name");
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:Identity.Name ERR=" + ex.Message);
                                            }

                                            try
                                            {
                                                manifest.identity.Publisher = xR.GetAttribute("Publisher");
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:Identity.Publisher ERR=" + ex.Message);
                                            }

                                            try
                                            {
                                                manifest.identity.Version = xR.GetAttribute("Version");
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:Identity.Version ERR=" + ex.Message);
                                            }

                                            try
                                            {
                                                // This overload matches the qualified name as
                                                // written, prefix included. It therefore finds the
                                                // attribute only when the document writes it with
                                                // the appv prefix.
                                                manifest.identity.PackageId = xR.GetAttribute("appv:PackageId");
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:Identity.PackageId ERR=" + ex.Message);
                                            }
                                            // A null or empty result triggers a second lookup
                                            // under the auto-ns1 prefix. For example, a document
                                            // with appv:PackageId is satisfied by the first
                                            // lookup, while one with auto-ns1:PackageId is found
                                            // here. If neither exists, the field stays null.
                                            if (manifest.identity.PackageId == null || manifest.identity.PackageId.Length == 0)
                                            {
                                                try
                                                {
                                                    manifest.identity.PackageId = xR.GetAttribute("auto-ns1:PackageId");
                                                }
                                                catch (Exception ex)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:Identity.PackageId ERR=" + ex.Message);
                                                }
                                            }

                                            try
                                            {
                                                // VersionId uses the same two-prefix lookup as
                                                // PackageId above, and likewise ends up null when
                                                // neither spelling is present.
                                                manifest.identity.VersionId = xR.GetAttribute("appv:VersionId");
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:Identiry.VersionId ERR=" + ex.Message);
                                            }
                                            if (manifest.identity.VersionId == null || manifest.identity.VersionId.Length == 0)
                                            {
                                                try
                                                {
                                                    manifest.identity.VersionId = xR.GetAttribute("auto-ns1:VersionId");
                                                }
                                                catch (Exception ex)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:Identiry.VersionId ERR=" + ex.Message);
                                                }
                                            }
                                        }
                                        break;

                                    // Each section element below goes to its own parser as a
                                    // ReadSubtree reader, which begins just before that element.
                                    // That is why every parser has a case for its own root name
                                    // that only breaks. The subtree reader moves the underlying
                                    // reader, so nodes read inside the section are not met again
                                    // by this loop.
                                    case "PROPERTIES":
                                        try
                                        {
                                            // A failure inside ParseProperties is caught and
                                            // logged here, and the main loop then carries on from
                                            // wherever the reader was left.
                                            ParseProperties(xR.ReadSubtree());
                                        }
                                        catch (Exception ex)
                                        {
                                            ManifestDebugToLog(10, "AppXManifest:Properties ERR=" + ex.Message);
                                        }
                                        break;
                                    case "RESOURCES":
                                        try
                                        {
                                            ParseResources(xR.ReadSubtree());
                                        }
                                        catch (Exception ex)
                                        {
                                            ManifestDebugToLog(10, "AppXManifest:Resources ERR=" + ex.Message);
                                        }
                                        break;
                                    case "PREREQUISITES":
                                        try
                                        {
                                            ParsePrerequisites(xR.ReadSubtree());
                                        }
                                        catch (Exception ex)
                                        {
                                            ManifestDebugToLog(10, "AppXManifest:Prerequisites ERR=" + ex.Message);
                                        }
                                        break;
                                    case "APPLICATIONS":
                                        try
                                        {
                                            ParseApplications(xR.ReadSubtree());
                                        }
                                        catch (Exception ex)
                                        {
                                            ManifestDebugToLog(10, "AppXManifest:Applications ERR=" + ex.Message);
                                        }
                                        break;
                                    case "EXTENSIONS":
                                        try
                                        {
                                            ParseExtensions(xR.ReadSubtree());
                                        }
                                        catch (Exception ex)
                                        {
                                            ManifestDebugToLog(10, "AppXManifest:Extensions ERR=" + ex.Message);
                                        }
                                        break;
                                    case "EXTENSIONSCONFIGURATION":
                                        try
                                        {
                                            ParseExtensionsConfiguration(xR.ReadSubtree());
                                        }
                                        catch (Exception ex)
                                        {
                                            ManifestDebugToLog(10, "AppXManifest:ExtensionsConfiguration ERR=" + ex.Message);
                                        }
                                        break;
                                    case "ASSETINTELLIGENCEPROPERTIES":
                                        try
                                        {
                                            ParseAssetIntelligenceProperties(xR.ReadSubtree());
                                        }
                                        catch (Exception ex)
                                        {
                                            ManifestDebugToLog(10, "AppXManifest:AssetIntelligence ERR=" + ex.Message);
                                        }
                                        break;
                                    case "USERSCRIPTS":
                                        try
                                        {
                                            ParseUserScripts(xR.ReadSubtree());
                                        }
                                        catch (Exception ex)
                                        {
                                            ManifestDebugToLog(10, "AppXManifest:UserScripts ERR=" + ex.Message);
                                        }
                                        break;
                                    case "MACHINESCRIPTS":
                                        try
                                        {
                                            ParseMachineScripts(xR.ReadSubtree());
                                        }
                                        catch (Exception ex)
                                        {
                                            ManifestDebugToLog(10, "AppXManifest:MachineScripts ERR=" + ex.Message);
                                        }
                                        break;

                                    // Any other element name is logged at level 11 and otherwise
                                    // ignored. Its children are still read by the following Reads
                                    // and may match cases above.
                                    default:
                                        Unknown4Debug(xR.Name);
                                        ManifestDebugToLog(11, "AppXManifest: Unknown element=" + xR.Name);
                                        break;
                                }
                                break;
                            // Non-element nodes carry nothing this parser uses, so they are
                            // skipped.
                            case XmlNodeType.Attribute:
                                break;
                            case XmlNodeType.Text:
                                break;
                            case XmlNodeType.ProcessingInstruction:
                                break;
                            case XmlNodeType.Whitespace:
                                break;
                            case XmlNodeType.EndElement:
                                break;
                            case XmlNodeType.XmlDeclaration:
                                break;
                            // Other node types, such as comments or CDATA, are passed by type name
                            // to Unknown4DebugType and otherwise skipped.
                            default:
                                Unknown4DebugType(xR.NodeType.ToString());
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when an exception escapes the loop, for example an XmlException from
                // Read on malformed XML. Parsing stops, and manifest keeps only what was filled in
                // before the error.
                ManifestDebugToLog(10, "AppXManifest:main stream ERR=" + ex.Message);
            }
        }

        private void Unknown4Debug(string value)
        {
        }
        private void Unknown4DebugType(string value)
        {
        }

        /// <summary>
        /// Walks the Extensions section and dispatches each Extension element, by its Category
        /// attribute, to the parser for that kind. For the COM, ActiveX, browser plugin and SxS
        /// assembly kinds, the parser returns an object that is appended to the matching list. A
        /// Has flag on manifest.extensions is set for the kind, in most cases only after the entry
        /// parsed without throwing. Each entry has its own try, so a bad entry is logged and the
        /// loop moves on to the next.
        /// </summary>
        private void ParseExtensions(XmlReader xR)
        {
            try
            {
                while (xR.Read())
                {
                    switch (xR.NodeType)
                    {
                        case XmlNodeType.Element:
                            {
                                string node = ElementStripAndUpper(xR.Name);
                                switch (node)
                                {
                                    // This is the section root itself, the first element this
                                    // subtree reader returns; nothing needs doing.
                                    case "EXTENSIONS":
                                        break;
                                    case "EXTENSION":
                                        {
                                            if (xR.HasAttributes)
                                            {
                                                // Category decides the kind of extension. It is
                                                // compared upper-cased, so "AppV.Shortcut" and
                                                // "APPV.SHORTCUT" both match the APPV.SHORTCUT case.
                                                string Category = xR.GetAttribute("Category");
                                                // When an Extension has no Category, GetAttribute
                                                // returns null and ToUpper throws. The per-entry
                                                // catches do not cover this line, so the outer catch
                                                // logs it and this method returns. Later Extension
                                                // entries are then left to the constructor's loop,
                                                // which has no case for them.
                                                switch (Category.ToUpper())
                                                {
                                                    // Here HasAppPaths is set before parsing, so it
                                                    // stays true even if ParseAnAppPath throws. In the
                                                    // other cases, the flag is set only after the parser
                                                    // returns normally.
                                                    case "APPV.APPPATH":
                                                        try
                                                        {
                                                            manifest.extensions.HasAppPaths = true;
                                                            ParseAnAppPath(xR.ReadSubtree());
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            ManifestDebugToLog(11, "AppXManifest:Extensions ERR=" + ex.Message);
                                                        }
                                                        break;

                                                    case "APPV.SHORTCUT":
                                                        try
                                                        {
                                                            ParseAShortcut(xR.ReadSubtree());
                                                            manifest.extensions.HasShortcuts = true;
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            ManifestDebugToLog(11, "AppXManifest:Extensions ERR=" + ex.Message);
                                                        }
                                                        break;

                                                    // File type associations, URL protocols,
                                                    // capabilities, software clients, fonts, services,
                                                    // objects, environment variables and shell
                                                    // extensions go to parsers that return nothing. What
                                                    // they record is up to those methods; the code here
                                                    // only sets the matching flag.
                                                    case "APPV.FILETYPEASSOCIATION":
                                                        try
                                                        {
                                                            ParseAnFileTypeAssociation(xR.ReadSubtree());
                                                            manifest.extensions.HasFileTypeAssociations = true;
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            ManifestDebugToLog(11, "AppXManifest:Extensions ERR=" + ex.Message);
                                                        }
                                                        break;

                                                    // ParseAComObject returns the parsed entry, which is
                                                    // added to ComObjectlist before the flag is set. An
                                                    // exception in the parser skips both, so the list
                                                    // holds only entries that parsed.
                                                    case "APPV.COM":
                                                        try
                                                        {
                                                            ComObject comObject = ParseAComObject(xR.ReadSubtree());
                                                            manifest.extensions.ComObjectlist.Add(comObject);
                                                            manifest.extensions.HasComObjects = true;
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            ManifestDebugToLog(11, "AppXManifest:Extensions ERR=" + ex.Message);
                                                        }
                                                        break;

                                                    case "APPV.URLPROTOCOL":
                                                        try
                                                        {
                                                            ParseAnUrlProtocol(xR.ReadSubtree());
                                                            manifest.extensions.HasUrlProtocols = true;
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            ManifestDebugToLog(11, "AppXManifest:Extensions ERR=" + ex.Message);
                                                        }
                                                        break;

                                                    case "APPV.APPLICATIONCAPABILITIES":
                                                        try
                                                        {
                                                            ParseAnApplicationCapabilities(xR.ReadSubtree());
                                                            manifest.extensions.HasApplicationCapabilities = true;
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            ManifestDebugToLog(11, "AppXManifest:Extensions ERR=" + ex.Message);
                                                        }
                                                        break;

                                                    case "APPV.SOFTWARECLIENT":
                                                        try
                                                        {
                                                            ParseASoftwareClient(xR.ReadSubtree());
                                                            manifest.extensions.HasSoftwareClients = true;
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            ManifestDebugToLog(11, "AppXManifest:Extensions ERR=" + ex.Message);
                                                        }
                                                        break;

                                                    case "APPV.FONTS":
                                                        try
                                                        {
                                                            ParseFonts(xR.ReadSubtree());
                                                            manifest.extensions.HasFonts = true;
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            ManifestDebugToLog(11, "AppXManifest:Extensions ERR=" + ex.Message);
                                                        }
                                                        break;

                                                    case "APPV.SERVICE":
                                                        try
                                                        {
                                                            ParseServices(xR.ReadSubtree());
                                                            manifest.extensions.HasServices = true;
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            ManifestDebugToLog(11, "AppXManifest:Extensions ERR=" + ex.Message);
                                                        }
                                                        break;

                                                    case "APPV.OBJECTS":
                                                        try
                                                        {
                                                            ParseObjects(xR.ReadSubtree());
                                                            manifest.extensions.HasObjects = true;
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            ManifestDebugToLog(11, "AppXManifest:Extensions ERR=" + ex.Message);
                                                        }
                                                        break;

                                                    case "APPV.ENVIRONMENTVARIABLES":
                                                        try
                                                        {
                                                            ParseEnvironmentVariables(xR.ReadSubtree());
                                                            manifest.extensions.HasEnvironmentVariables = true;
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            ManifestDebugToLog(11, "AppXManifest:Extensions ERR=" + ex.Message);
                                                        }
                                                        break;

                                                    case "APPV.SHELLEXTENSION":
                                                        try
                                                        {
                                                            ParseAShellExtension(xR.ReadSubtree());
                                                            manifest.extensions.HasShellExtensions = true;
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            ManifestDebugToLog(11, "AppXManifest:ShellExtension ERR=" + ex.Message);
                                                        }
                                                        break;

                                                    // ActiveX, browser plugin and SxS assembly entries
                                                    // follow the COM pattern: the returned object is
                                                    // appended to its list, and then the flag is set.
                                                    case "APPV.ACTIVEX":
                                                        try
                                                        {
                                                            Extension_ActiveX activeX = ParseAnActiveXObject(xR.ReadSubtree());
                                                            manifest.extensions.ActiveXs.Add(activeX);
                                                            manifest.extensions.HasActiveXs = true;
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            ManifestDebugToLog(11, "AppXManifest:ActiveX ERR=" + ex.Message);
                                                        }
                                                        break;

                                                    case "APPV.BROWSERPLUGIN":
                                                        try
                                                        {
                                                            Extension_BrowserPlugin browserPlugin = ParseABrowserPlugin(xR.ReadSubtree());
                                                            manifest.extensions.BrowserPlugins.Add(browserPlugin);
                                                            manifest.extensions.HasBrowserPlugins = true;
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            ManifestDebugToLog(11, "AppXManifest:BHO ERR=" + ex.Message);
                                                        }
                                                        break;

                                                    case "APPV.SXSASSEMBLY":
                                                        try
                                                        {
                                                            Extension_SxSAssembly sxsAssembly = ParseASxsAssembly(xR.ReadSubtree());
                                                            manifest.extensions.SxSAssemblies.Add(sxsAssembly);
                                                            manifest.extensions.HasSxsAssemblies = true;
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            ManifestDebugToLog(11, "AppXManifest:SxSAss ERR=" + ex.Message);
                                                        }
                                                        break;

                                                    // Unrecognised categories are logged at level 11 in
                                                    // their original spelling. The entry's contents are
                                                    // then walked by the following Reads, where its
                                                    // elements fall to the default case below.
                                                    default:
                                                        Unknown4Debug(Category);
                                                        ManifestDebugToLog(11, "AppXManifest:Extensions Unknown attribute=" + Category);
                                                        break;
                                                }
                                            }
                                            break;
                                        }
                                    // Elements other than Extensions and Extension are passed over
                                    // without logging. This includes children of entries that were
                                    // not handed to a parser.
                                    default:
                                        Unknown4Debug(xR.Name);
                                        break;
                                }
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
            }
            catch (Exception ex)
            {
                // Catches what the per-entry handlers do not, such as a missing Category or a
                // reader error, and ends this method. The constructor's loop then resumes from the
                // reader's current position.
                ManifestDebugToLog(10, "AppXManifest:EXTENSION ERR=" + ex.Message);
            }
        }

        /// <summary>
        /// Walks the ExtensionsConfiguration section and passes its COM, SoftwareClients and
        /// Objects parts to their own parsers. There is no try here, so an exception from any of
        /// them ends this walk and is logged by the constructor's catch for this section.
        /// </summary>
        private void ParseExtensionsConfiguration(XmlReader xP)
        {
            while (xP.Read())
            {
                switch (xP.NodeType)
                {
                    case XmlNodeType.Element:
                        string node = ElementStripAndUpper(xP.Name);
                        switch (node)
                        {
                            case "EXTENSIONSCONFIGURATION":
                                break;

                            // ReadSubtree starts just before the COM element, so
                            // ParseExtensionsConfigurationCOM sees COM as its own first element
                            // and reads Mode from it.
                            case "COM":
                                ParseExtensionsConfigurationCOM(xP.ReadSubtree());
                                break;

                            case "SOFTWARECLIENTS":
                                ParseExtensionsConfigurationSoftwareClients(xP.ReadSubtree());
                                break;

                            case "OBJECTS":
                                ParseExtensionsConfigurationObjects(xP.ReadSubtree());
                                break;

                            default:
                                Unknown4Debug(node);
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
                        Unknown4DebugType(xP.NodeType.ToString());
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the COM mode and the integrated COM switches into
        /// manifest.extensionsconfiguration. Values are compared upper-cased, so "Isolated" and
        /// "isolated" give the same result.
        /// </summary>
        private void ParseExtensionsConfigurationCOM(XmlReader xP)
        {
            while (xP.Read())
            {
                switch (xP.NodeType)
                {
                    case XmlNodeType.Element:
                        string node = ElementStripAndUpper(xP.Name);
                        switch (node)
                        {
                            case "COM":
                                {
                                    // A COM element without Mode yields null here, and the ToUpper
                                    // call below then throws. Nothing in this method catches that,
                                    // so it ends the whole ExtensionsConfiguration walk through
                                    // the caller chain.
                                    string Mode = xP.GetAttribute("Mode");
                                    // Example: Mode="Isolated" upper-cases to "ISOLATED" and
                                    // selects COMMode.Isolated. Any value other than the three
                                    // listed, such as an empty string, falls through to
                                    // COMMode.Default.
                                    if (Mode.ToUpper().Equals("INTEGRATED"))
                                    {
                                        manifest.extensionsconfiguration.com_mode = COMMode.Integrated;
                                    }
                                    else if (Mode.ToUpper().Equals("ISOLATED"))
                                    {
                                        manifest.extensionsconfiguration.com_mode = COMMode.Isolated;
                                    }
                                    else if (Mode.ToUpper().Equals("OFF"))
                                    {
                                        manifest.extensionsconfiguration.com_mode = COMMode.Off;
                                    }
                                    else
                                    {
                                        manifest.extensionsconfiguration.com_mode = COMMode.Default;
                                    }
                                }
                                break;

                            // Both attributes are read inside one try. If InProcessEnabled is
                            // missing, its ToUpper throws and OutOfProcessEnabled is never read. A
                            // value other than true or false, in any letter case, leaves that
                            // field as it was.
                            case "INTEGRATEDCOMATTRIBUTES":
                                try
                                {
                                    switch (xP.GetAttribute("InProcessEnabled").ToUpper())
                                    {
                                        case "TRUE":
                                            manifest.extensionsconfiguration.inprocessenabled = true;
                                            break;
                                        case "FALSE":
                                            manifest.extensionsconfiguration.inprocessenabled = false;
                                            break;
                                        default:
                                            break;
                                    }
                                    switch (xP.GetAttribute("OutOfProcessEnabled").ToUpper())
                                    {
                                        case "TRUE":
                                            manifest.extensionsconfiguration.outofprocessenabled = true;
                                            break;
                                        case "FALSE":
                                            manifest.extensionsconfiguration.outofprocessenabled = false;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:ConfigurationCOM ERR=" + ex.Message);
                                }
                                break;

                            default:
                                Unknown4Debug(node);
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
                        Unknown4DebugType(xP.NodeType.ToString());
                        break;
                }
            }
        }

        /// <summary>
        /// Replaces ecsoftwareclients with a fresh object before reading, so a second
        /// SoftwareClients block discards what the first one set. Attribute values are kept as raw
        /// strings, and a missing attribute stores null.
        /// </summary>
        private void ParseExtensionsConfigurationSoftwareClients(XmlReader xP)
        {
            manifest.extensionsconfiguration.ecsoftwareclients = new EC_SoftwareClients();

            while (xP.Read())
            {
                switch (xP.NodeType)
                {
                    case XmlNodeType.Element:
                        string node = ElementStripAndUpper(xP.Name);
                        switch (node)
                        {
                            case "SOFTWARECLIENTS":
                                {
                                    try
                                    {
                                        manifest.extensionsconfiguration.ecsoftwareclients.enabled = xP.GetAttribute("Enabled");
                                    }
                                    catch (Exception ex)
                                    {
                                        ManifestDebugToLog(10, "AppXManifest:SoftwareClients ERR=" + ex.Message);
                                    }
                                }
                                break;

                            case "CLIENTCONFIGURATION":
                                // Each ClientConfiguration element gets a new object, so when
                                // there are several, only the last one's EmailEnabled remains.
                                manifest.extensionsconfiguration.ecsoftwareclients.clientconfiguration = new ECSC_ClientConfiguration();
                                try
                                {
                                    manifest.extensionsconfiguration.ecsoftwareclients.clientconfiguration.emailenabled = xP.GetAttribute("EmailEnabled");
                                }
                                catch (Exception ex)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:ClientConfiguration ERR=" + ex.Message);
                                }
                                break;

                            default:
                                Unknown4Debug(node);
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
                        Unknown4DebugType(xP.NodeType.ToString());
                        break;
                }
            }
        }

        /// <summary>
        /// Like the SoftwareClients parser, this starts from a new EC_Objects. It then stores the
        /// raw Enabled string of the Objects element, or null when the attribute is absent.
        /// </summary>
        private void ParseExtensionsConfigurationObjects(XmlReader xP)
        {
            manifest.extensionsconfiguration.ecobjects = new EC_Objects();

            while (xP.Read())
            {
                switch (xP.NodeType)
                {
                    case XmlNodeType.Element:
                        string node = ElementStripAndUpper(xP.Name);
                        switch (node)
                        {
                            case "OBJECTS":
                                {
                                    try
                                    {
                                        manifest.extensionsconfiguration.ecobjects.enabled = xP.GetAttribute("Enabled");
                                    }
                                    catch (Exception ex)
                                    {
                                        ManifestDebugToLog(10, "AppXManifest:Objects ERR=" + ex.Message);
                                    }
                                }
                                break;

                            default:
                                Unknown4Debug(node);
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
                        Unknown4DebugType(xP.NodeType.ToString());
                        break;
                }
            }
        }

        /// <summary>
        /// Copies the text of known Properties child elements into manifest.properties as strings.
        /// ReadElementContentAsString leaves the reader on the node after the element's end tag.
        /// When the next element follows with no whitespace between, the outer Read would step over
        /// it, so the inner loop reads such runs of adjacent elements in one go.
        /// </summary>
        private void ParseProperties(XmlReader xP)
        {
            while (xP.Read())
            {
                switch (xP.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            // more keeps the inner loop running while, after each read, the reader
                            // sits on another element with a different name.
                            bool more;
                            string node = ElementStripAndUpper(xP.Name);
                            switch (node)
                            {
                                case "PROPERTIES":
                                    break;
                                // Any of these known names enters the inner loop, which reads that
                                // element and possibly the ones directly after it.
                                case "DISPLAYNAME":
                                case "DESCRIPTION":
                                case "PUBLISHERDISPLAYNAME":
                                case "LOGO":
                                case "APPVPACKAGEDESCRIPTION":
                                case "FULLVFSWRITEMODE":
                                case "APPVINPROCEXT":
                                    more = true;
                                    while (more)
                                    {
                                        // node is recomputed on each pass because the reader has
                                        // moved on. A name not in the list below matches no case
                                        // and leaves the reader where it is.
                                        node = ElementStripAndUpper(xP.Name);
                                        switch (node)
                                        {
                                            case "DISPLAYNAME":
                                                try
                                                {
                                                    // Reads the element's text and moves past its end
                                                    // tag. If the element contains child elements, this
                                                    // throws; the error is logged and the field keeps
                                                    // its previous value.
                                                    manifest.properties.DisplayName = xP.ReadElementContentAsString();
                                                }
                                                catch (Exception ex)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:Properties.DisplayName ERR=" + ex.Message);
                                                }
                                                break;

                                            case "PUBLISHERDISPLAYNAME":
                                                try
                                                {
                                                    manifest.properties.PublisherDisplayName = xP.ReadElementContentAsString();
                                                }
                                                catch (Exception ex)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:Properties.PublisherDisplayName ERR=" + ex.Message);
                                                }
                                                break;

                                            case "DESCRIPTION":
                                                try
                                                {
                                                    manifest.properties.Description = xP.ReadElementContentAsString();
                                                }
                                                catch (Exception ex)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:Properties.Description ERR=" + ex.Message);
                                                }
                                                break;

                                            case "LOGO":
                                                try
                                                {
                                                    manifest.properties.Logo = xP.ReadElementContentAsString();
                                                }
                                                catch (Exception ex)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:Properties.Logo ERR=" + ex.Message);
                                                }
                                                break;

                                            case "APPVPACKAGEDESCRIPTION":
                                                try
                                                {
                                                    manifest.properties.AppVPackageDescription = xP.ReadElementContentAsString();
                                                }
                                                catch (Exception ex)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:Properties.PackageDescription ERR=" + ex.Message);
                                                }
                                                break;

                                            case "FULLVFSWRITEMODE":
                                                try
                                                {
                                                    manifest.properties.FullVFSWriteMode = xP.ReadElementContentAsString();
                                                }
                                                catch (Exception ex)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:Properties.FullVFSWriteMode ERR=" + ex.Message);
                                                }
                                                break;

                                            case "APPVINPROCEXT":
                                                try
                                                {
                                                    manifest.properties.AppVInProcExt = xP.ReadElementContentAsString();
                                                }
                                                catch (Exception ex)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:Properties.AppVInProcExt ERR=" + ex.Message);
                                                }
                                                break;
                                        }

                                        // Stops when the reader is not on an element, or is on one
                                        // whose name equals node, as happens after an unlisted
                                        // name matched no case. Example:
                                        // <DisplayName>A</DisplayName><Description>B</Description>
                                        // with no whitespace between is read fully here. With a
                                        // line break between them, the reader lands on whitespace,
                                        // the loop ends, and the outer loop finds Description on a
                                        // later Read.
                                        if (node.Equals(ElementStripAndUpper(xP.Name)) || xP.NodeType != XmlNodeType.Element)
                                        {
                                            more = false;
                                        }
                                    }
                                    break;

                                // Unknown Properties children are logged at level 11. The reader
                                // is left on them, so their own children are read by the loop.
                                default:
                                    Unknown4Debug(xP.Name);
                                    ManifestDebugToLog(11, "AppXManifest:Properties Unknown element=" + xP.Name);
                                    break;
                            }
                        }
                        break;
                    case XmlNodeType.Attribute:
                        break;
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.EndElement:
                        break;
                    default:
                        Unknown4DebugType(xP.NodeType.ToString());
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the Resources section and keeps only the Language attribute of each Resource. Each
        /// Resource overwrites the same field, so the last one wins: Resource elements for en-US
        /// and then de-DE leave de-DE.
        /// </summary>
        private void ParseResources(XmlReader xR)
        {
            while (xR.Read())
            {
                switch (xR.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            string node = ElementStripAndUpper(xR.Name);
                            switch (node)
                            {
                                case "RESOURCES":
                                    break;

                                case "RESOURCE":
                                    {
                                        if (xR.HasAttributes)
                                        {
                                            try
                                            {
                                                manifest.resources.Language = xR.GetAttribute("Language");
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:Resources.Language ERR=" + ex.Message);
                                            }
                                        }
                                    }
                                    break;

                                default:
                                    {
                                        Unknown4Debug(xR.Name);
                                        ManifestDebugToLog(11, "AppXManifest:Resources Unknown element=" + xR.Name);
                                    }
                                    break;
                            }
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
        }

        private void ParsePrerequisites(XmlReader xP)
        {
            while (xP.Read())
            {
                switch (xP.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            bool gory;
                            string node = ElementStripAndUpper(xP.Name);
                            switch (node)
                            {
                                case "PREREQUISITES":
                                    break;

                                // The same adjacent-element loop as in ParseProperties, here for
                                // the two OS version elements and TargetOSes.
                                case "OSMINVERSION":
                                case "OSMAXVERSIONTESTED":
                                case "TARGETOSES":
                                    // gory plays the role of more in ParseProperties: it stays
                                    // true while, after each step, the reader is on another
                                    // element with a different name.
                                    gory = true;
                                    while (gory)
                                    {
                                        node = ElementStripAndUpper(xP.Name);
                                        switch (node)
                                        {
                                            case "OSMINVERSION":
                                                try
                                                {
                                                    manifest.prerequisites.OsMinVersion = xP.ReadElementContentAsString();
                                                }
                                                catch (Exception ex)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:Prerequisites.OsMinVersion ERR=" + ex.Message);
                                                }
                                                break;

                                            case "OSMAXVERSIONTESTED":
                                                try
                                                {
                                                    manifest.prerequisites.OsMaxVersionTested = xP.ReadElementContentAsString();
                                                }
                                                catch (Exception ex)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:Prerequisites.OsMaxVersionTested ERR=" + ex.Message);
                                                }
                                                break;

                                            case "TARGETOSES":
                                                try
                                                {
                                                    if (xP.HasAttributes)
                                                    {
                                                        // This comparison is case-sensitive, so only the
                                                        // exact value "x64" sets SequencedOnX64 here. A
                                                        // missing attribute, or any other value, leaves the
                                                        // flag unchanged.
                                                        string archictecture = xP.GetAttribute("SequencingStationProcessorArchitecture");
                                                        if (archictecture != null && archictecture.Equals("x64"))
                                                        {
                                                            manifest.prerequisites.SequencedOnX64 = true;
                                                        }
                                                    }

                                                    try
                                                    {
                                                        // AllOsAreOK is set true before the OS list is
                                                        // parsed, and the catch below sets it true again. An
                                                        // exception from ParseOses therefore leaves it true.
                                                        manifest.prerequisites.AllOsAreOK = true;
                                                        // ParseOses reads TargetOSes and its children
                                                        // through its own subtree reader, which moves this
                                                        // reader along with it.
                                                        ParseOses(xP.ReadSubtree());

                                                    }
                                                    catch
                                                    {
                                                        manifest.prerequisites.AllOsAreOK = true;
                                                    }

                                                }
                                                catch (Exception ex)
                                                {
                                                    ManifestDebugToLog(10, "AppXManifest:Prerequisites.TargetOses ERR=" + ex.Message);
                                                }
                                                break;
                                        }
                                        // After a version element, this check works as in
                                        // ParseProperties: the loop continues only onto a directly
                                        // following element with a different name.
                                        if (node.Equals(ElementStripAndUpper(xP.Name)) || xP.NodeType != XmlNodeType.Element)
                                        {
                                            gory = false;
                                            break;
                                        }
                                    }
                                    break;

                                // Unknown Prerequisites children are logged at level 11 and
                                // otherwise ignored.
                                default:
                                    Unknown4Debug(xP.Name);
                                    ManifestDebugToLog(11, "AppXManifest:Prerequisites Unknown element=" + xP.Name);
                                    break;
                            }
                        }
                        break;
                    case XmlNodeType.Attribute:
                        break;
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.EndElement:
                        break;
                    default:
                        Unknown4DebugType(xP.NodeType.ToString());
                        break;
                }
            }
        }

        /// <summary>
        /// Walks the TargetOSes element and passes each OS string it finds to ParseThisOS. Strings
        /// can come from TargetOS elements or from text met directly during the walk.
        /// </summary>
        private void ParseOses(XmlReader xP)
        {
            while (xP.Read())
            {
                switch (xP.NodeType)
                {
                    case XmlNodeType.Attribute:
                        {
                            string p = xP.GetAttribute("SequencingStationProcessorArchitecture");
                            if (p.ToUpper().Equals("X64"))
                            {
                                manifest.prerequisites.SequencedOnX64 = true;
                            }
                            else if (p.ToUpper().Equals("X86"))
                            {
                                manifest.prerequisites.SequencedOnX64 = false;
                            }
                        }
                        break;

                    // Text met by Read is passed to ParseThisOS as one string; ReadContentAsString
                    // also moves the reader past it.
                    case XmlNodeType.Text:
                        {
                            string p = xP.ReadContentAsString();
                            ParseThisOS(p);
                        }
                        break;

                    case XmlNodeType.Element:
                        {
                            string node = ElementStripAndUpper(xP.Name);
                            switch (node)
                            {
                                // The subtree's first element is TargetOSes itself; its
                                // architecture attribute was already handled by
                                // ParsePrerequisites.
                                case "TARGETOSES":
                                    break;

                                case "TARGETOS":
                                    {
                                        try
                                        {
                                            // Moves past the TargetOS element. A TargetOS that
                                            // follows directly is read here too, because the next
                                            // Read would step over it.
                                            do
                                            {
                                                // ReadElementContentAsString returns the element's
                                                // text and leaves the reader on the node after the
                                                // end tag. It throws if a TargetOS holds child
                                                // elements; the catch below logs that, which also
                                                // ends this do-while.
                                                string p = xP.ReadElementContentAsString();
                                                ParseThisOS(p);
                                            } while (xP.NodeType == XmlNodeType.Element && ElementStripAndUpper(xP.Name) == "TARGETOS");
                                        }
                                        catch (Exception ex)
                                        {
                                            ManifestDebugToLog(10, "AppXManifest:Prerequisites.TargetOS ERR=" + ex.Message);
                                        }
                                    }
                                    break;

                                // Other elements inside TargetOSes are logged at level 11 and
                                // otherwise skipped.
                                default:
                                    Unknown4Debug(xP.Name);
                                    ManifestDebugToLog(11, "AppXManifest:Prerequisites.TargetOses Unknown element=" + xP.Name);

                                    break;
                            }
                        }
                        break;
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.EndElement:
                        break;
                    default:
                        Unknown4DebugType(xP.NodeType.ToString());
                        break;
                }
            }
        }
    }
}
