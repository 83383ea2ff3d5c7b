/*
 * Reads parts of a package manifest with forward-only XmlReader loops and copies the values into
 * the shared manifest object that this partial class holds. Each Parse method walks its reader
 * node by node. It compares element names, after ElementStripAndUpper, against upper-case labels,
 * then sets fields or appends list entries on manifest.prerequisites, manifest.AssetIntelligence,
 * manifest.Applications or manifest.extensions. Nested elements are passed to helper parsers
 * through ReadSubtree, so a helper sees only that element and its descendants. Most failures on a
 * single value are caught and logged so the rest of the section still loads, and unrecognised
 * names are passed to Unknown4Debug.
 */
using System;
using System.Linq;
using System.Xml;

namespace AppV_Manage
{
    public partial class AppXManifest
    {
        /// <summary>
        /// Records one target-OS string from the prerequisites section by setting the matching flag
        /// on targetsX86 or targetsX64. Every recognised value also clears AllOsAreOK, so listing
        /// even one known OS turns that flag off for the whole manifest. An unrecognised value
        /// changes neither. Repeated calls add flags, one per listed OS, and never clear a flag set
        /// earlier.
        /// </summary>
        private void ParseThisOS(string val)
        {
            // The list is created on the first call and reused afterwards, so flags from earlier
            // calls survive. A null val still gets the list created, then throws at ToUpper before
            // any flag is set.
            if (manifest.prerequisites.targetOsList == null) manifest.prerequisites.targetOsList = new AppVManifest.TargetOsList();
            // Matching uses the upper-cased text, so 'WindowsClient_6.1_x64' and
            // 'WINDOWSCLIENT_6.1_X64' both set the x64 Windows7 flag. The x86 side has fewer
            // labels than the x64 side, so a string such as a server 6.1 x86 entry falls to the
            // default branch.
            switch (val.ToUpper())
            {
                // Each case sets exactly one flag besides AllOsAreOK. The 6.0 server and client
                // strings set separate flags, Server2008 and Vista, even though they share a
                // version number.
                case "WINDOWSSERVER_6.0_X86":
                    manifest.prerequisites.AllOsAreOK = false;
                    manifest.prerequisites.targetOsList.targetsX86.Server2008 = true;
                    break;
                case "WINDOWSCLIENT_6.0_X86":
                    manifest.prerequisites.AllOsAreOK = false;
                    manifest.prerequisites.targetOsList.targetsX86.Vista = true;
                    break;
                case "WINDOWSCLIENT_6.1_X86":
                    manifest.prerequisites.AllOsAreOK = false;
                    manifest.prerequisites.targetOsList.targetsX86.Windows7 = true;
                    break;
                case "WINDOWSCLIENT_6.2_X86":
                    manifest.prerequisites.AllOsAreOK = false;
                    manifest.prerequisites.targetOsList.targetsX86.Windows8 = true;
                    break;
                case "WINDOWSCLIENT_6.3_X86":
                    manifest.prerequisites.AllOsAreOK = false;
                    manifest.prerequisites.targetOsList.targetsX86.Windows81 = true;
                    break;
                // The x64 group mirrors the x86 one and adds server-only flags for 6.1, 6.2 and
                // 6.3: Server2008R2, Server2012 and Server2012R2.
                case "WINDOWSSERVER_6.0_X64":
                    manifest.prerequisites.AllOsAreOK = false;
                    manifest.prerequisites.targetOsList.targetsX64.Server2008 = true;
                    break;
                case "WINDOWSCLIENT_6.0_X64":
                    manifest.prerequisites.AllOsAreOK = false;
                    manifest.prerequisites.targetOsList.targetsX64.Vista = true;
                    break;
                case "WINDOWSSERVER_6.1_X64":
                    manifest.prerequisites.AllOsAreOK = false;
                    manifest.prerequisites.targetOsList.targetsX64.Server2008R2 = true;
                    break;
                case "WINDOWSCLIENT_6.1_X64":
                    manifest.prerequisites.AllOsAreOK = false;
                    manifest.prerequisites.targetOsList.targetsX64.Windows7 = true;
                    break;
                case "WINDOWSSERVER_6.2_X64":
                    manifest.prerequisites.AllOsAreOK = false;
                    manifest.prerequisites.targetOsList.targetsX64.Server2012 = true;
                    break;
                case "WINDOWSSERVER_6.3_X64":
                    manifest.prerequisites.AllOsAreOK = false;
                    manifest.prerequisites.targetOsList.targetsX64.Server2012R2 = true;
                    break;
                case "WINDOWSCLIENT_6.2_X64":
                    manifest.prerequisites.AllOsAreOK = false;
                    manifest.prerequisites.targetOsList.targetsX64.Windows8 = true;
                    break;
                case "WINDOWSCLIENT_6.3_X64":
                    manifest.prerequisites.AllOsAreOK = false;
                    manifest.prerequisites.targetOsList.targetsX64.Windows81 = true;
                    break;
                // The 10.0 entries are matched here. The x64 ones set a flag that is shared
                // between the client and server kinds of that version.
                case "WINDOWSCLIENT_10.0_X86":
                    manifest.prerequisites.AllOsAreOK = false;
                    manifest.prerequisites.targetOsList.targetsX86.Windows10 = true;
                    break;
                case "WINDOWSCLIENT_10.0_X64":
                case "WINDOWSSERVER_10.0_X64":
                    manifest.prerequisites.AllOsAreOK = false;
                    manifest.prerequisites.targetOsList.targetsX64.Windows10Server2016 = true;
                    break;
                // Unknown strings leave AllOsAreOK and every flag untouched. They are only passed
                // to Unknown4Debug and logged, using the raw value as given rather than the
                // upper-cased one.
                default:
                    Unknown4Debug(val);
                    ManifestDebugToLog(11, "AppXManifest:Prerequisites Unknown OS=" + val);
                    break;
            }
        }


        /// <summary>
        /// Fills a new AssetIntelligenceProperties from the reader. The object is created before
        /// any reading, so values from an earlier call are discarded, and fields absent from the
        /// XML keep the initial values of the new object. The loop consumes the reader to its end.
        /// If the reader is not limited to this section, later elements are also seen here and
        /// reported as unknown.
        /// </summary>
        private void ParseAssetIntelligenceProperties(XmlReader xA)
        {  
            manifest.AssetIntelligence = new AssetIntelligenceProperties();
            while (xA.Read())
            {
                switch (xA.NodeType)
                {
                    case XmlNodeType.Element:
                        // The sixteen known child names all enter the shared reading loop below,
                        // and any other name is reported as unknown.
                        switch (ElementStripAndUpper(xA.Name))
                        {
                            // When the reader covers just this element, its first Read lands on
                            // the container's own start tag, which carries nothing to store and is
                            // passed over.
                            case "ASSETINTELLIGENCEPROPERTIES":
                                break;

                            case "SOFTWARECODE":
                            case "VERSIONMAJOR":
                            case "VERSIONMINOR":
                            case "PRODUCTNAME":
                            case "CHANNELCODE":
                            case "INSTALLDATE":
                            case "SERVICEPACK":
                            case "UPGRADECODE":
                            case "OSCOMPONENT":
                            case "PRODUCTVERSION":
                            case "REGISTEREDUSER":
                            case "PUBLISHER":
                            case "PRODUCTID":
                            case "LANGUAGE":
                            case "CM_DSLID":
                            case "INSTALLEDLOCATION":
                                // ReadElementContentAsString leaves the reader on the node after
                                // the end tag. If that node is already the next child element,
                                // with nothing between them, a Read in the outer loop would step
                                // past it unseen. This loop therefore handles that element
                                // directly.
                                bool keepReading = true;
                                while (keepReading)
                                {
                                    // current records which element is being read, so the exit
                                    // test below can tell whether the reader has moved on to a
                                    // different element.
                                    string current = ElementStripAndUpper(xA.Name);
                                    switch (current)
                                    {
                                        case "SOFTWARECODE":
                                            try
                                            {
                                                // Each field takes the element's whole text content.
                                                // An element that has child elements makes
                                                // ReadElementContentAsString throw; the error is
                                                // logged and the assignment never happens, so the
                                                // field keeps its earlier value.
                                                manifest.AssetIntelligence.SoftwareCode = xA.ReadElementContentAsString();
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:SOFTWARECODE ERR=" + ex.Message);
                                            }
                                            break;

                                        case "PRODUCTNAME":
                                            try
                                            {
                                                manifest.AssetIntelligence.ProductName = xA.ReadElementContentAsString();
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:PRODUCTNAME ERR=" + ex.Message);
                                            }
                                            break;

                                        case "PRODUCTVERSION":
                                            try
                                            {
                                                manifest.AssetIntelligence.ProductVersion = xA.ReadElementContentAsString();
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:PRODUCTVERSION ERR=" + ex.Message);
                                            }
                                            break;

                                        case "PUBLISHER":
                                            try
                                            {
                                                manifest.AssetIntelligence.Publisher = xA.ReadElementContentAsString();
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:PUBLISHER ERR=" + ex.Message);
                                            }
                                            break;

                                        case "PRODUCTID":
                                            try
                                            {
                                                manifest.AssetIntelligence.ProductID = xA.ReadElementContentAsString();
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:PRODUCTID ERR=" + ex.Message);
                                            }
                                            break;

                                        case "LANGUAGE":
                                            try
                                            {
                                                manifest.AssetIntelligence.Language = xA.ReadElementContentAsString();
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:LANGUAGE ERR=" + ex.Message);
                                            }
                                            break;

                                        case "CHANNELCODE":
                                            try
                                            {
                                                manifest.AssetIntelligence.ChannelCode = xA.ReadElementContentAsString();
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:CHANNELCODE ERR=" + ex.Message);
                                            }
                                            break;

                                        case "INSTALLDATE":
                                            try
                                            {
                                                manifest.AssetIntelligence.InstallDate = xA.ReadElementContentAsString();
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:INSTALLDATE ERR=" + ex.Message);
                                            }
                                            break;

                                        case "REGISTEREDUSER":
                                            try
                                            {
                                                manifest.AssetIntelligence.RegisteredUser = xA.ReadElementContentAsString();
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:REGISTEREDUSER ERR=" + ex.Message);
                                            }
                                            break;

                                        case "INSTALLEDLOCATION":
                                            try
                                            {
                                                manifest.AssetIntelligence.InstalledLocation = xA.ReadElementContentAsString();
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:INSTALLEDLOCATION ERR=" + ex.Message);
                                            }
                                            break;

                                        case "CM_DSLID":
                                            try
                                            {
                                                manifest.AssetIntelligence.CM_DSLID = xA.ReadElementContentAsString();
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:CM_DSLID ERR=" + ex.Message);
                                            }
                                            break;

                                        case "VERSIONMAJOR":
                                            try
                                            {
                                                manifest.AssetIntelligence.VersionMajor = xA.ReadElementContentAsString();
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:VERSIONMAJOR ERR=" + ex.Message);
                                            }
                                            break;

                                        case "VERSIONMINOR":
                                            try
                                            {
                                                manifest.AssetIntelligence.VersionMinor = xA.ReadElementContentAsString();
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:VERSIONMINOR ERR=" + ex.Message);
                                            }
                                            break;

                                        case "SERVICEPACK":
                                            try
                                            {
                                                manifest.AssetIntelligence.ServicePack = xA.ReadElementContentAsString();
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:SERVICEPACK ERR=" + ex.Message);
                                            }
                                            break;

                                        case "UPGRADECODE":
                                            try
                                            {
                                                manifest.AssetIntelligence.UpgradeCode = xA.ReadElementContentAsString();
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:UPGRADECODE ERR=" + ex.Message);
                                            }
                                            break;

                                        case "OSCOMPONENT":
                                            try
                                            {
                                                manifest.AssetIntelligence.OsComponent = xA.ReadElementContentAsString();
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:OSCOMPONENT ERR=" + ex.Message);
                                            }
                                            break;

                                        // An unexpected name here does not move the reader. The
                                        // exit test below therefore sees the same name and ends
                                        // the loop, and the outer loop's Read continues past it.
                                        default:
                                            Unknown4Debug(xA.Name);
                                            ManifestDebugToLog(11, "AppXManifest:AssetIntelligenceProperties Unknown element=" + xA.Name);
                                            break;
                                    }
                                    // The loop goes on only while the reader sits on a different
                                    // element than before. Example: with
                                    // <Publisher>A</Publisher><Language>en</Language> back to
                                    // back, the first read leaves the reader on Language, so the
                                    // loop runs again with current = LANGUAGE. When a whitespace
                                    // or end-tag node lies between them, the loop stops and the
                                    // outer Read takes over. An unchanged name also stops the
                                    // loop, which keeps the default branch from repeating forever.
                                    if (current.Equals(ElementStripAndUpper(xA.Name)) || xA.NodeType != XmlNodeType.Element) keepReading = false;
                                }
                                break;

                            default:
                                Unknown4Debug(xA.Name);
                                ManifestDebugToLog(11, "AppXManifest:AssetIntelligenceProperties Unknown element=" + xA.Name);
                                break;
                        }
                    break;

                    case XmlNodeType.Attribute:
                    break;

                    case XmlNodeType.Whitespace:
                    break;

                    case XmlNodeType.EndElement:
                        break;

                    // Other node kinds that the element cases did not consume, such as text,
                    // comments or declarations, are reported to Unknown4DebugType by the name of
                    // their kind.
                    default:
                        Unknown4DebugType(xA.NodeType.ToString());
                    break;

                }
            }

        }

        /// <summary>
        /// Collects every APPLICATION element under the reader into manifest.Applications, in
        /// document order. Each one is parsed by ParseAnApplication from a subtree reader, so that
        /// helper sees only the one APPLICATION element and its descendants and cannot consume the
        /// siblings after it. Entries are appended as they come, with no check for an id that is
        /// already present.
        /// </summary>
        private void ParseApplications(XmlReader xA)
        {
            AppVManifest.Application app;
            while (xA.Read())
            {
                switch (xA.NodeType)
                {
                    case XmlNodeType.Element:
                        switch(ElementStripAndUpper(xA.Name))
                        {
                            // The container start tag carries no data and is skipped.
                            case "APPLICATIONS":
                                break;
                            case "APPLICATION":
                                // ReadSubtree is called while the reader sits on the APPLICATION
                                // start tag. That is why the sub-reader begins at this element and
                                // ends with it.
                                app = ParseAnApplication(xA.ReadSubtree());
                                if (app != null)
                                {
                                    manifest.Applications.Add(app);
                                }
                                break;
                            default:
                                Unknown4Debug(xA.Name);
                                ManifestDebugToLog(11, "AppXManifest:Applications Unknown element=" + xA.Name);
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
        }

        /// <summary>
        /// Builds one Application from a reader limited to a single APPLICATION element. The first
        /// Read lands on the APPLICATION start tag itself, where the Id, Origin and TargetInPackage
        /// attributes are taken. The advance flag marks that a content read has already moved the
        /// reader onto the next node, so that node is examined without another Read. The loop ends
        /// when Read returns false at the end of the subtree.
        /// </summary>
        private AppVManifest.Application ParseAnApplication(XmlReader xA)
        {
            AppVManifest.Application app = new AppVManifest.Application();
            // advance is true only right after TARGET was read successfully; every other branch
            // leaves it false.
            bool advance = false;
            string val;
            bool keepReading = true;

            while (keepReading)
            {
                // Skipping Read while advance is set keeps the node that
                // ReadElementContentAsString left current. Reading again would skip that node, for
                // example a VISUALELEMENTS element written directly after </Target>.
                if (!advance) keepReading =  xA.Read();
                if (keepReading)
                {
                    // advance is cleared before the switch, so a failed TARGET read, which never
                    // reaches the assignment to true, falls back to a normal Read on the next
                    // pass.
                    advance = false;
                    switch(xA.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (ElementStripAndUpper(xA.Name))
                            {
                                case "APPLICATION":
                                    // Attributes are looked up only when the element has any, so
                                    // an APPLICATION with none keeps all three fields at their
                                    // initial values.
                                    if (xA.HasAttributes)
                                    {
                                        try
                                        {
                                            // GetAttribute returns null for a missing attribute
                                            // instead of throwing, so an absent Id or Origin is
                                            // stored as null. The catch covers other failures.
                                            app.id = xA.GetAttribute("Id");
                                        }
                                        catch (Exception ex)
                                        {
                                            ManifestDebugToLog(10, "AppXManifest:Application ID ERR=" + ex.Message);
                                        }
                                        try
                                        {
                                            app.origin = xA.GetAttribute("Origin");
                                        }
                                        catch (Exception ex)
                                        {
                                            ManifestDebugToLog(10, "AppXManifest:Application Origin ERR=" + ex.Message);
                                        }
                                        try
                                        {
                                            // A missing TargetInPackage gives null, ToUpper on
                                            // null throws, and the empty catch swallows it.
                                            // Upper-cased values other than TRUE or FALSE, such as
                                            // 'YES', fall through the switch. In both cases
                                            // targetinpackage keeps its initial value. Example:
                                            // 'False' becomes 'FALSE' and sets it to false.
                                            val = xA.GetAttribute("TargetInPackage").ToUpper();
                                            switch (val)
                                            {
                                                case "TRUE":
                                                    app.targetinpackage = true;
                                                    break;
                                                case "FALSE":
                                                    app.targetinpackage = false;
                                                    break;
                                            }
                                        }
                                        catch { }
                                    }
                                    advance = false;
                                    break;
                                case "TARGET":
                                    try
                                    {
                                        // The call takes the element's text and moves past
                                        // </Target>. advance is then set so the loop does not Read
                                        // again and lose the node that is now current.
                                        app.target = xA.ReadElementContentAsString();
                                        advance = true;
                                    }
                                    catch (Exception ex)
                                    {
                                        ManifestDebugToLog(10, "AppXManifest:Application.target ERR=" + ex.Message);
                                    }
                                    break;
                                case "VISUALELEMENTS":
                                    try
                                    {
                                        // A second subtree reader limits the visual-element loop
                                        // to this VISUALELEMENTS element. Its first Read lands on
                                        // VISUALELEMENTS itself, which is why that name is
                                        // accepted without action.
                                        XmlReader xV = xA.ReadSubtree();
                                        while (xV.Read())
                                        {
                                            switch (xV.NodeType)
                                            {
                                                case XmlNodeType.Element:
                                                    switch (ElementStripAndUpper(xV.Name))
                                                    {
                                                        case "VISUALELEMENTS":
                                                            break;
                                                        case "NAME":
                                                        case "VERSION":
                                                        case "ICON":
                                                        case "DESCRIPTION":
                                                            // This follows the same pattern as the
                                                            // asset-intelligence loop. After a content read the
                                                            // reader may already sit on the next sibling, so
                                                            // this inner loop keeps handling elements until the
                                                            // reader stops on a non-element node or on an
                                                            // unchanged name.
                                                            bool keepReading2 = true;
                                                            while (keepReading2)
                                                            {
                                                                string current = ElementStripAndUpper(xV.Name);
                                                                switch (current)
                                                                {
                                                                    case "NAME":
                                                                        try
                                                                        {
                                                                            // Name, version, icon and description are each
                                                                            // stored as plain text from the element content. A
                                                                            // repeated element of the same kind overwrites the
                                                                            // earlier value.
                                                                            app.visualelements.name = xV.ReadElementContentAsString();
                                                                        }
                                                                        catch (Exception ex)
                                                                        {
                                                                            ManifestDebugToLog(10, "AppXManifest:Application.visualelements.name ERR=" + ex.Message);
                                                                        }
                                                                        break;
                                                                    case "VERSION":
                                                                        try
                                                                        {
                                                                            app.visualelements.version = xV.ReadElementContentAsString();
                                                                        }
                                                                        catch (Exception ex)
                                                                        {
                                                                            ManifestDebugToLog(10, "AppXManifest:Application.visualelements.version ERR=" + ex.Message);
                                                                        }
                                                                        break;
                                                                    case "ICON":
                                                                        try
                                                                        {
                                                                            app.visualelements.icon = xV.ReadElementContentAsString();
                                                                        }
                                                                        catch (Exception ex)
                                                                        {
                                                                            ManifestDebugToLog(10, "AppXManifest:Application.visualelements.icon ERR=" + ex.Message);
                                                                        }
                                                                        break;
                                                                    case "DESCRIPTION":
                                                                        try
                                                                        {
                                                                            app.visualelements.description = xV.ReadElementContentAsString();
                                                                        }
                                                                        catch (Exception ex)
                                                                        {
                                                                            ManifestDebugToLog(10, "AppXManifest:Application.visualelements.description ERR=" + ex.Message);
                                                                        }
                                                                        break;
                                                                    // Unknown names inside visual elements go only to
                                                                    // Unknown4Debug and are not logged. The reader stays
                                                                    // in place, so the exit test ends the inner loop.
                                                                    default:
                                                                        Unknown4Debug(xV.Name);
                                                                        break;
                                                                }
                                                                // Example: with <Name>X</Name><Icon>i.ico</Icon>
                                                                // back to back, the first read leaves the reader on
                                                                // Icon, so the loop continues with current = ICON. A
                                                                // node between them, or an unchanged name, stops the
                                                                // loop and xV.Read takes over.
                                                                if (current.Equals(ElementStripAndUpper(xV.Name)) || xV.NodeType != XmlNodeType.Element) 
                                                                    keepReading2 = false;
                                                            }
                                                            break;
                                                        default:
                                                            Unknown4Debug(xV.Name);
                                                            break;
                                                    }
                                                    break;
                                                case XmlNodeType.Whitespace:
                                                    break;
                                                case XmlNodeType.EndElement:
                                                    break;
                                                default:
                                                    Unknown4DebugType(xV.NodeType.ToString());
                                                    break;
                                            }
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        // Any exception here abandons the visual elements not yet
                                        // read. Fields that are already set stay set, and the
                                        // application is still returned.
                                        ManifestDebugToLog(10, "AppXManifest:Application ERR=" + ex.Message);
                                    }
                                    // advance is cleared so the outer loop resumes with a normal
                                    // Read once the visual-element pass is done.
                                    advance = false;
                                    break;
                                default:
                                    Unknown4Debug(xA.Name);
                                    ManifestDebugToLog(11, "AppXManifest:Application Unknown element=" + xA.Name);
                                    // An unknown child element is logged and then skipped by the
                                    // next Read. Any text inside it then reaches the default
                                    // node-kind branch.
                                    advance = false;
                                    break;
                            }
                            break;

                        case XmlNodeType.Attribute:
                            advance = false;
                            break;

                        case XmlNodeType.Whitespace:
                            advance = false;
                            break;

                        case XmlNodeType.EndElement:
                            advance = false;
                            break;

                        default:
                            Unknown4DebugType(xA.NodeType.ToString());
                            advance = false;
                            break;
                    }
                }
            }
            // The object is returned even when every read failed, so each call that completes
            // gives ParseApplications an entry to add.
            return app;
        }

        /// <summary>
        /// Appends one Font to manifest.extensions.FontList for each FONT element, in document
        /// order. The EXTENSION and FONTS wrappers are accepted without action, so the same loop
        /// works whether or not those wrappers are part of what the reader covers.
        /// </summary>
        private void ParseFonts(XmlReader xF)
        {
            AppVManifest.Font font;
            while (xF.Read())
            {
                switch (xF.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xF.Name))
                        {
                            case "EXTENSION":
                                break;
                            case "FONTS":
                                break;
                            case "FONT":
                                try
                                {
                                    // A new Font is created for each FONT element, so values never
                                    // carry over from one font to the next.
                                    font = new AppVManifest.Font();
                                    // A missing Path attribute gives null from GetAttribute, and
                                    // the font is still added with a null path.
                                    font.path = xF.GetAttribute("Path");

                                    try
                                    {
                                        // Convert.ToBoolean turns a missing (null) attribute into
                                        // false and accepts 'true' or 'false' in any case. Other
                                        // text, such as '1' or 'yes', throws FormatException. That
                                        // error is logged, and the font is still added with
                                        // delayload at its initial value.
                                        font.delayload = Convert.ToBoolean(xF.GetAttribute("DelayLoad"));
                                    }
                                    catch (Exception ex)
                                    {
                                        ManifestDebugToLog(10, "AppXManifest:FONT path ERR=" + ex.Message);
                                    }
                                    // The font is added whatever the DelayLoad attempt did. Only a
                                    // failure before this point, while creating the Font or
                                    // reading Path, keeps it out of the list.
                                    if (font != null) manifest.extensions.FontList.Add(font);
                                }

                                catch (Exception ex)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:FONT ERR=" + ex.Message);
                                }
                                break;
                            default:
                                Unknown4Debug(xF.Name);
                                ManifestDebugToLog(11, "AppXManifest:Extensions.Fonts Unknown element=" + xF.Name);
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

        /// <summary>
        /// Builds manifest.extensions.ServiceList from SERVICE elements and attaches each
        /// DEPENDENTSERVICE to the service added most recently. That attachment depends on document
        /// order: a dependent-service element must come after the SERVICE it belongs to and before
        /// the next SERVICE. The EXTENSION and DEPENDENTSERVICES wrappers carry no data here and
        /// are skipped.
        /// </summary>
        private void ParseServices(XmlReader xS)
        {
            AppVManifest.Service aService;
            AppVManifest.DependentService dependent;
            while (xS.Read())
            {
                switch (xS.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xS.Name))
                        {
                            case "EXTENSION":
                                break;
                            case "DEPENDENTSERVICES":
                                break;
                            case "SERVICE":
                                // aService is reset for each SERVICE element, so nothing carries
                                // over from the previous one. When the element has no attributes
                                // it stays null and is added to the list as null below.
                                aService = null;
                                try
                                {
                                    if (xS.HasAttributes)
                                    {
                                        aService = new AppVManifest.Service();

                                        try
                                        {
                                            // GetAttribute gives null for an absent attribute. The
                                            // '[Missing]' placeholder is used only when the call
                                            // throws, so a service with no Name attribute ends up
                                            // with a null name, not the placeholder.
                                            aService.name = xS.GetAttribute("Name");
                                        }
                                        catch { aService.name = "[Missing]"; }
                                        try
                                        {
                                            aService.displayname = xS.GetAttribute("DisplayName");
                                        }
                                        catch { aService.displayname = "[Missing]"; }
                                        try
                                        {
                                            aService.description = xS.GetAttribute("Description");
                                        }
                                        catch { aService.description = "[Missing]"; }
                                        try
                                        {
                                            aService.imagepath = xS.GetAttribute("ImagePath");
                                        }
                                        catch { aService.imagepath = "[Missing]"; }
                                        try
                                        {
                                            aService.starttype = xS.GetAttribute("StartType");
                                        }
                                        catch { aService.starttype = "[Missing]"; }
                                        try
                                        {
                                            aService.servicetype = xS.GetAttribute("ServiceType");
                                        }
                                        catch { aService.servicetype = "[Missing]"; }
                                        try
                                        {
                                            aService.objectname = xS.GetAttribute("ObjectName");
                                        }
                                        catch { aService.objectname = "[Missing]"; }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:Service ERR=" + ex.Message);
                                }
                                // The add sits outside the try, so it runs even when filling the
                                // object stopped part way. A SERVICE with no attributes therefore
                                // becomes a null entry, and that null is what a following
                                // DEPENDENTSERVICE finds at the end of the list.
                                manifest.extensions.ServiceList.Add(aService);
                                break;
                            case "DEPENDENTSERVICE":
                                if (xS.HasAttributes)
                                {
                                    // A DEPENDENTSERVICE without attributes is ignored entirely.
                                    dependent = new AppVManifest.DependentService();
                                    try
                                    {
                                        dependent.name = xS.GetAttribute("Name");
                                        // The dependent attaches to the last entry in the list.
                                        // Example: SERVICE A, DEPENDENTSERVICE X, SERVICE B,
                                        // DEPENDENTSERVICE Y gives A with X and B with Y. If no
                                        // service has been added yet the index is -1, and if the
                                        // last entry is null there is no object to add to. Either
                                        // failure lands in the empty catch, and the dependent is
                                        // dropped without a log entry.
                                        manifest.extensions.ServiceList[manifest.extensions.ServiceList.Count()-1].dependentServiceList.Add(dependent);
                                    }
                                    catch { }
                                }
                                break;
                            default:
                                Unknown4Debug(xS.Name);
                                ManifestDebugToLog(11, "AppXManifest:Extensions.Service Unknown element=" + xS.Name);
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
                        Unknown4DebugType(xS.NodeType.ToString());
                        break;

                }
            }
        }

        /// <summary>
        /// Reads the objects extension. The IsolateLegacyListOfObjects attribute of OBJECTS goes
        /// onto manifest.extensions.ObjectsExtension, and each NOTISOLATE element is parsed by
        /// ParseANoIsolateObjects from its own subtree. Each NOTISOLATE result replaces the
        /// NoIsolate value from an earlier one, so only the last one remains.
        /// </summary>
        void ParseObjects(XmlReader xO)
        {
            while (xO.Read())
            {
                switch (xO.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xO.Name))
                        {
                            case "EXTENSION":
                                break;
                            case "OBJECTS":
                                // An OBJECTS element without attributes leaves
                                // IsolateLegacyListOfObjects as it was.
                                if (xO.HasAttributes)
                                {
                                    try
                                    {
                                        string val = "";
                                        // The attribute text is stored as is, without parsing.
                                        // When the attribute is absent, GetAttribute returns null
                                        // and null replaces any earlier value.
                                        val = xO.GetAttribute("IsolateLegacyListOfObjects");
                                        manifest.extensions.ObjectsExtension.IsolateLegacyListOfObjects = val;
                                    }
                                    catch (Exception ex)
                                    {
                                        ManifestDebugToLog(10, "AppXManifest:OBJECTS ERR=" + ex.Message);
                                    }
                                }
                                break;
                            case "NOTISOLATE":
                                try
                                {
                                    // The subtree reader starts on this NOTISOLATE element, so the
                                    // helper can read its attribute as well as its OBJECT
                                    // children. If the helper throws, NoIsolate keeps its earlier
                                    // value and the error is logged.
                                    manifest.extensions.ObjectsExtension.NoIsolate = ParseANoIsolateObjects(xO.ReadSubtree());
                                }
                                catch (Exception ex)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:NotIsolate ERR=" + ex.Message);
                                }
                                break;
                            default:
                                Unknown4Debug(xO.Name);
                                ManifestDebugToLog(11, "AppXManifest:Extensions.Objects Unknown element=" + xO.Name);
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
                        Unknown4DebugType(xO.NodeType.ToString());
                        break;

                }
            }
        }

        /// <summary>
        /// Builds a NotIsolateObject from a reader limited to one NOTISOLATE element. It takes the
        /// element's own IsolateLegacyListOfObjects attribute and the Name of every OBJECT child,
        /// kept in document order. A new object is returned on each call; its names list gets
        /// nothing added if there are no OBJECT children.
        /// </summary>
        private AppVManifest.NotIsolateObject ParseANoIsolateObjects(XmlReader xO)
        {
            AppVManifest.NotIsolateObject ni = new AppVManifest.NotIsolateObject();

            while (xO.Read())
            {
                switch (xO.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xO.Name))
                        {
                            // The first Read of the subtree reader lands on NOTISOLATE itself,
                            // which is where its attribute is read.
                            case "NOTISOLATE":
                                try
                                {
                                    // val starts as an empty string, but a missing attribute makes
                                    // GetAttribute return null, so null is stored in that case.
                                    // The empty string remains only if GetAttribute throws.
                                    string val = "";
                                    try
                                    {
                                        val = xO.GetAttribute("IsolateLegacyListOfObjects");
                                    }
                                    catch (Exception ex)
                                    {
                                        ManifestDebugToLog(10, "AppXManifest:Objects NOTISOLATE att ERR=" + ex.Message);
                                    }
                                    ni.IsolateLegacyListOfObjects = val;
                                }
                                catch (Exception ex)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:Objects NOTISOLATE ERR=" + ex.Message);
                                }
                                break;
                            case "OBJECT":
                                try
                                {
                                    // Names are appended as found, including duplicates. An OBJECT
                                    // without a Name attribute adds null to the list.
                                    string val = xO.GetAttribute("Name");
                                    ni.names.Add(val);
                                }
                                catch (Exception ex)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:Objects Object ERR=" + ex.Message);
                                }
                                break;
                            default:
                                Unknown4Debug(xO.Name);
                                ManifestDebugToLog(11, "AppXManifest:Extensions.Objects.NOTISOLATE Unknown element=" + xO.Name);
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
                        Unknown4DebugType(xO.NodeType.ToString());
                        break;

                }
            }
            return ni;
        }

        /// <summary>
        /// Parses one shell-extension group and appends a single ShellExtension to
        /// manifest.extensions.ShellExtensions once the reader is exhausted. The Subcategory
        /// attribute on SHELLEXTENSION decides which handler parser gets a subtree reader of that
        /// element, and which of SE's handler lists receives the result.
        /// </summary>
        private void ParseAShellExtension(XmlReader xS)
        {
            // If the reader covers several SHELLEXTENSION elements, all their handlers collect in
            // this one SE, each in the list chosen by its own Subcategory.
            AppVManifest.ShellExtension SE = new AppVManifest.ShellExtension();
   
            while (xS.Read())
            {
                switch (xS.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xS.Name))
                        {
                            case "EXTENSION":
                                break;
                            case "SHELLEXTENSION":
                                if (xS.HasAttributes)
                                {
                                    // Subcategory is kept exactly as written in SE.subcategory,
                                    // while the switch compares its ElementStripAndUpper form, so
                                    // 'ContextMenuHandler' and 'CONTEXTMENUHANDLER' pick the same
                                    // parser. A SHELLEXTENSION element with no attributes is
                                    // skipped and adds nothing to SE.
                                    string val = xS.GetAttribute("Subcategory");
                                    SE.subcategory = val;

                                    switch (ElementStripAndUpper(val))
                                    {
                                        case "COLUMNHANDLER":
                                            try
                                            {
                                                AppVManifest.ShellExtension_ColumnHandler ch;
                                                // Each handler parser gets ReadSubtree of the
                                                // SHELLEXTENSION element itself, because the reader
                                                // is still on that element, so the parser sees the
                                                // whole element and its children. An exception from
                                                // a parser drops only that handler; SE and its other
                                                // lists are not affected.
                                                ch = ParseAColumnHandler(xS.ReadSubtree());
                                                SE.columnhandlers.Add(ch);
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(11, "AppXManifest:ShellExtension.DragAndDropHandler ERR=" + ex.Message);
                                            }
                                            break;
                                        case "CONTEXTMENUHANDLER":
                                            try
                                            {
                                                AppVManifest.ShellExtension_ContextMenuHandler ctx;
                                                ctx = ParseAContextMenuHandler(xS.ReadSubtree());
                                                SE.contextmenuhandlers.Add(ctx);
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(11, "AppXManifest:ShellExtension.ContextMenuHandler ERR=" + ex.Message);
                                            }
                                            break;
                                        case "COPYHOOKHANDLER":
                                            try
                                            {
                                                AppVManifest.ShellExtension_CopyHookHandler ch;
                                                ch = ParseACopyHookHandler(xS.ReadSubtree());
                                                SE.copyhookhandlers.Add(ch);
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(11, "AppXManifest:ShellExtension.CopyHookHandler ERR=" + ex.Message);
                                            }
                                            break;
                                        case "DATAOBJECTHANDLER":
                                            try
                                            {
                                                AppVManifest.ShellExtension_DataObjectHandler dO;
                                                dO = ParseADataObjectHandler(xS.ReadSubtree());
                                                SE.dataobjecthandlers.Add(dO);
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(11, "AppXManifest:ShellExtension.DragAndDropHandler ERR=" + ex.Message);
                                            }
                                            break;
                                        case "DRAGANDDROPHANDLER":
                                            try
                                            {
                                                AppVManifest.ShellExtension_DragAndDropHandler DD;
                                                DD = ParseADragAndDropHandler(xS.ReadSubtree());
                                                SE.draganddrophandlers.Add(DD);
                                            }
                                            catch(Exception ex)
                                            {
                                                ManifestDebugToLog(11, "AppXManifest:ShellExtension.DragAndDropHandler ERR=" + ex.Message);
                                            }
                                            break;
                                        case "DROPTARGETHANDLER":
                                            try
                                            {
                                                AppVManifest.ShellExtension_DropTargetHandler dTHandler;
                                                dTHandler = ParseADropTargetHandler(xS.ReadSubtree());
                                                SE.droptargethandlers.Add(dTHandler);
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(11, "AppXManifest:ShellExtension.DropTargetHandler ERR=" + ex.Message);
                                            }
                                            break;
                                        case "ICONHANDLER":
                                            try
                                            {
                                                AppVManifest.ShellExtension_IconHandler icnHandler;
                                                icnHandler = ParseAnIconHandler(xS.ReadSubtree());
                                                SE.iconhandlers.Add(icnHandler);
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(11, "AppXManifest:ShellExtension.IconHandler ERR=" + ex.Message);
                                            }
                                            break;
                                        case "ICONOVERLAYHANDLER":
                                            try
                                            {
                                                AppVManifest.ShellExtension_IconOverlayHandler iOHandler;
                                                iOHandler = ParseAnIconOverlayHandler(xS.ReadSubtree());
                                                SE.iconoverlayhandlers.Add(iOHandler);
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(11, "AppXManifest:ShellExtension ERR=" + ex.Message);
                                            }
                                            break;
                                        case "IMAGEHANDLER":
                                            try
                                            {
                                                AppVManifest.ShellExtension_ImageHandler iHandler;
                                                iHandler = ParseAnImageHandler(xS.ReadSubtree());
                                                SE.imagehandlers.Add(iHandler);
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(11, "AppXManifest:ShellExtension.ImageHandler ERR=" + ex.Message);
                                            }
                                            break;
                                        case "INFOTIPHANDLER":
                                            try
                                            {
                                                AppVManifest.ShellExtension_InfoTipHandler tipHandler;
                                                tipHandler = ParseAInfoTipHandler(xS.ReadSubtree());
                                                SE.infotiphandlers.Add(tipHandler);
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(11, "AppXManifest:ShellExtension ERR=" + ex.Message);
                                            }
                                            break;
                                        case "PROPERTYSHEETHANDLER":
                                            try
                                            {
                                                AppVManifest.ShellExtension_PropertySheetHandler pHandler;
                                                pHandler = ParseAPropertySheetHandler(xS.ReadSubtree());
                                                SE.propertysheethandlers.Add(pHandler);
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(11, "AppXManifest:ShellExtension ERR=" + ex.Message);
                                            }
                                            break;
                                        case "THUMBNAILIMAGEHANDLER":
                                            try
                                            {
                                                AppVManifest.ShellExtension_ThumbNailImageHandler tnIHandler;
                                                tnIHandler = ParseAThumbNailImageHandler(xS.ReadSubtree());
                                                SE.thumbnailimagehandlers.Add(tnIHandler);
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(11, "AppXManifest:ShellExtension ERR=" + ex.Message);
                                            }
                                            break;
                                        case "SHELLLINKANSIHANDLER":
                                            try
                                            {
                                                AppVManifest.ShellExtension_ShellLinkAnsiHandler shHandler;
                                                shHandler = ParseAShellLinkAnsiHandler(xS.ReadSubtree());
                                                SE.shelllinkansihandlers.Add(shHandler);
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(11, "AppXManifest:ShellExtension.ShellLinkAnsiHandler ERR=" + ex.Message);
                                            }
                                            break;
                                        case "SHELLLINKHANDLER":
                                            try
                                            {
                                                AppVManifest.ShellExtension_ShellLinkHandler shlHandler;
                                                shlHandler = ParseAShellLinkHandler(xS.ReadSubtree());
                                                SE.shelllinkhandlers.Add(shlHandler);
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(11, "AppXManifest:ShellExtension.ShellLinkHandler ERR=" + ex.Message);
                                            }
                                            break;
                                        default:
                                            // An unrecognised subcategory is kept rather than
                                            // lost. ReadInnerXml stores the element's inner markup
                                            // as raw text in unknowntypehandlers and also moves
                                            // the reader past the element's end tag.
                                            Unknown4Debug(val);
                                            try
                                            {
                                                string invalue = xS.ReadInnerXml();
                                                SE.unknowntypehandlers.Add(invalue);

                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(11, "AppXManifest:ShellExtension.UnknownType ERR=" + ex.Message);
                                            }
                                            break;

                                    }
                                }
                                break;
                            default:
                                Unknown4Debug(xS.Name);
                                ManifestDebugToLog(11, "AppXManifest:Extensions.ShellExtension Unknown element=" + xS.Name);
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
                        Unknown4DebugType(xS.NodeType.ToString());
                        break;

                }
            }
            // The add comes after the loop, once per call, so a ShellExtension is appended even
            // when no SHELLEXTENSION was recognised and every handler list is empty.
            manifest.extensions.ShellExtensions.Add(SE);
        }

    }
}
