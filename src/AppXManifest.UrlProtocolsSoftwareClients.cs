/*
 * Turns the URL-protocol, software-client and open-with parts of an AppX manifest into
 * AppVManifest objects, one XmlReader subtree at a time. Each method loops on Read and compares
 * the name from ElementStripAndUpper with upper-case literals. It hands any nested block to a
 * child method through ReadSubtree, so objects are filled bottom-up and returned to the level
 * above. ParseAnUrlProtocol and ParseASoftwareClient end by appending their result to lists on the
 * shared manifest field; the other methods return a new object or fill the one passed in. Read
 * errors and unknown names go to ManifestDebugToLog and the Unknown4Debug helpers, and parsing
 * then continues.
 */
using System;
using System.Xml;

namespace AppV_Manage
{
    public partial class AppXManifest
    {
        /// <summary>
        /// Builds one OpenWithProgId from an open-with subtree and returns it. The method never
        /// returns null: if nothing matches, the object keeps whatever its constructor set. When a
        /// subtree reader is passed in, its first Read lands on the wrapper element itself, which
        /// the OPENWITHPROGIDS branch lets through so that the following Reads step into the
        /// children.
        /// </summary>
        private AppVManifest.FileTypeAssociation.OpenWithProgId ParseOpenWithProgId(XmlReader xF)
        {
            var f = new AppVManifest.FileTypeAssociation.OpenWithProgId();

            // Read returns false once the reader runs out of nodes. For a reader from ReadSubtree,
            // that happens after the wrapper's end tag, so the loop covers exactly one block.
            while (xF.Read())
            {
                switch (xF.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            // Every branch below compares against upper-case literals, so the name
                            // from ElementStripAndUpper must be in that form for any element to
                            // match.
                            string elementName = ElementStripAndUpper(xF.Name);

                            // The wrapper carries no data of its own. Leaving this branch empty
                            // lets the next Read move into its children.
                            if (elementName == "OPENWITHPROGIDS")
                            {
                            }
                            else if (elementName == "PROGID")
                            {
                                // ReadElementContentAsString returns the element's text and moves
                                // the reader past its end tag. A second PROGID seen by this loop
                                // overwrites the first. If the read throws, only the message is
                                // logged and progid stays unset.
                                try { f.progid = xF.ReadElementContentAsString(); }
                                catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:FileTypeAssociation.Ext.OpenWithProgId.ProgId ERR=" + ex.Message.ToString()); }
                            }
                            else
                            {
                                // The unknown element is only reported, not skipped. Its children
                                // are still visited by the following Reads and reported in turn if
                                // they are unknown too.
                                Unknown4Debug(xF.Name);
                                ManifestDebugToLog(11, "AppXManifest:FileTypeAssociation.Ext.OpenWithProgId Unknown element=" + xF.Name);
                            }

                            break;
                        }

                    // Attribute, whitespace and end-tag nodes carry nothing this parser stores, so
                    // they pass through without any logging.
                    case XmlNodeType.Attribute:
                        break;

                    case XmlNodeType.Whitespace:
                        break;

                    case XmlNodeType.EndElement:
                        break;

                    // Any other node type reaching the outer loop, such as text, comments or
                    // CDATA, is passed to Unknown4DebugType by type name.
                    default:
                        {
                            Unknown4DebugType(xF.NodeType.ToString());
                            break;
                        }
                }
            }
            // The object is built even when every read failed, so callers always get an instance
            // and must check its fields rather than test for null.
            return f;
        }

        /// <summary>
        /// Walks an open-with list subtree with the same loop shape as ParseOpenWithProgId. Each
        /// ApplicationName element is read through to its end tag and its text is not stored, so
        /// the effects visible in this method are the log entries for read errors and unknown
        /// names.
        /// </summary>
        private void ParseOpenWithList(XmlReader xF)
        {
            while (xF.Read())
            {
                switch (xF.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            string elementName = ElementStripAndUpper(xF.Name);

                            // The list wrapper is passed over so that its ApplicationName children
                            // come up on the following Reads.
                            if (elementName == "OPENWITHLIST")
                            {
                            }
                            else if (elementName == "APPLICATIONNAME")
                            {
                                // Reading the content moves the reader past the element's end tag,
                                // so its text node never reaches the outer switch's default
                                // branch.
                                try { xF.ReadElementContentAsString(); }
                                catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:FileTypeAssociation.Ext.OpenWithList.ApplicationName ERR=" + ex.Message.ToString()); }
                            }
                            else
                            {
                                Unknown4Debug(xF.Name);
                                ManifestDebugToLog(11, "AppXManifest:FileTypeAssociation.Ext.OpenWithList Unknown element=" + xF.Name);
                            }

                            break;
                        }

                    case XmlNodeType.Attribute:
                        break;

                    case XmlNodeType.Whitespace:
                        break;

                    case XmlNodeType.EndElement:
                        break;

                    default:
                        {
                            Unknown4DebugType(xF.NodeType.ToString());
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Parses one URL-protocol subtree into a new UrlProtocol and appends it to
        /// manifest.extensions.UrlProtocolList. Exactly one entry is added per call, even when no
        /// child matched and the entry holds only default values.
        /// </summary>
        private void ParseAnUrlProtocol(XmlReader xU)
        {
            // The object is created before reading. It is also passed to
            // ParseAnApplicationUrlProtocol, which writes into it, and it reaches the manifest
            // only at the end of the method.
            var urlp = new AppVManifest.UrlProtocol();

            while (xU.Read())
            {
                switch (xU.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            string elementName = ElementStripAndUpper(xU.Name);

                            // The subtree may start on either the extension wrapper or the
                            // URLPROTOCOL element. Both are passed through so that the Reads that
                            // follow reach NAME and APPLICATIONURLPROTOCOL.
                            if (elementName == "EXTENSION" || elementName == "URLPROTOCOL")
                            {
                            }
                            else if (elementName == "NAME" || elementName == "APPLICATIONURLPROTOCOL")
                            {
                                // Here true means keep going. The inner loop handles runs of
                                // sibling elements without an outer Read, because a Read after
                                // ReadElementContentAsString would move past the sibling's start
                                // tag and into its children.
                                bool isDone = true;

                                while (isDone == true)
                                {
                                    // The name is read again on every pass because the previous
                                    // read may already have moved the reader onto the next
                                    // sibling, which may be a different element.
                                    var checkElementName = ElementStripAndUpper(xU.Name);
                                    switch (checkElementName)
                                    {
                                        case "NAME":
                                            {
                                                // On success the reader ends up on the node after
                                                // the end tag. Example: for <Name>web</Name>
                                                // followed by whitespace, urlp.name becomes "web"
                                                // and the reader sits on the whitespace node.
                                                try { urlp.name = xU.ReadElementContentAsString(); }
                                                catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:UrlProtocol.Name ERR=" + ex.Message.ToString()); }

                                                break;
                                            }

                                        case "APPLICATIONURLPROTOCOL":
                                            {
                                                // The child reader covers only the
                                                // APPLICATIONURLPROTOCOL element.
                                                // ParseAnApplicationUrlProtocol writes straight into
                                                // urlp.applicationurlprotocol instead of returning
                                                // an object.
                                                try { ParseAnApplicationUrlProtocol(xU.ReadSubtree(), urlp); }
                                                catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:UrlProtocol.ApplicationUrlProtocol ERR=" + ex.Message.ToString()); }

                                                break;
                                            }

                                        default:
                                            {
                                                // Cannot be reached on the first pass, because the
                                                // outer test already limits entry to these two
                                                // names. On later passes it catches a sibling with
                                                // some other name that follows with nothing in
                                                // between.
                                                Unknown4Debug(xU.Name);
                                                ManifestDebugToLog(11, "AppXManifest:UrlProtocols Unknown element=" + xU.Name);
                                                break;
                                            }
                                    }

                                    // Stops when the reader is not on a new start tag or is still
                                    // on the element just handled. That covers whitespace or an
                                    // end tag, which the outer Read then moves past, and a subtree
                                    // helper or failed read leaving the reader on the same
                                    // element. Example: <Name>web</Name><ApplicationUrlProtocol>
                                    // with no gap leaves the reader on ApplicationUrlProtocol, so
                                    // the name differs and the next pass parses it.
                                    if (checkElementName.Equals(ElementStripAndUpper(xU.Name)) == true || xU.NodeType != XmlNodeType.Element)
                                        isDone = false;
                                }
                            }
                            else
                            {
                                // Any other element at this level is reported. Its children are
                                // then walked by the outer loop and may be reported too.
                                Unknown4Debug(xU.Name);
                                ManifestDebugToLog(11, "AppXManifest:UrlProtocols Unknown element=" + xU.Name);
                            }

                            break;
                        }

                    case XmlNodeType.Attribute:
                        break;

                    case XmlNodeType.Whitespace:
                        break;

                    case XmlNodeType.EndElement:
                        break;

                    default:
                        {
                            Unknown4DebugType(xU.NodeType.ToString());
                            break;
                        }
                }
            }
            // This Add is outside any try, so manifest.extensions and its UrlProtocolList must
            // already exist; a null there throws to the caller instead of being logged.
            manifest.extensions.UrlProtocolList.Add(urlp);
        }

        /// <summary>
        /// Fills the fields of urlp.applicationurlprotocol from one APPLICATIONURLPROTOCOL subtree.
        /// Every assignment is inside a try, so if that member were null, each field would log an
        /// error and parsing would go on. Only the last value of a repeated child is kept.
        /// </summary>
        private void ParseAnApplicationUrlProtocol(XmlReader xU, AppVManifest.UrlProtocol urlp)
        {
            while (xU.Read())
            {
                switch (xU.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            // Upper-case dispatch. The first Read of the subtree returns the
                            // APPLICATIONURLPROTOCOL element itself, and its children follow.
                            switch (ElementStripAndUpper(xU.Name))
                            {
                                case "APPLICATIONURLPROTOCOL":
                                    {
                                        // Inside the switch, continue goes to the next iteration
                                        // of the while loop. For the wrapper it has the same
                                        // effect as break: the next Read steps into the children.
                                        continue;
                                    }
                                // Only these known child names enter the inner loop. Any other
                                // name is sent to the default branch below without being read, so
                                // the loop never tries to store an unknown element.
                                case "USEORIGINALURLENCODING":
                                case "APPUSERMODELID":
                                case "DESCRIPTION":
                                case "DEFAULTICON":
                                case "SHELLFOLDER":
                                case "FRIENDLYTYPENAME":
                                case "EDITFLAGS":
                                case "SHELLCOMMANDS":
                                case "SOURCEFILTER":
                                    {
                                        // Here too, true means keep going. It lets sibling
                                        // children that follow each other with no whitespace be
                                        // handled one after another without an outer Read skipping
                                        // their start tags.
                                        bool isDone = true;

                                        while (isDone == true)
                                        {
                                            string checkElementName;
                                            // Taken again on every pass because a successful read
                                            // leaves the reader on whatever follows the element
                                            // just consumed.
                                            checkElementName = ElementStripAndUpper(xU.Name);
                                            switch (checkElementName)
                                            {
                                                case "APPUSERMODELID":
                                                    {
                                                        // Each scalar child is stored as raw text, with no
                                                        // conversion. Values such as edit flags or the
                                                        // encoding switch stay strings here.
                                                        try { urlp.applicationurlprotocol.appusermodelid = xU.ReadElementContentAsString(); }
                                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:UrlProtocol.ApplicationUrlProtocol.appusermodelid ERR=" + ex.Message.ToString()); }

                                                        break;
                                                    }

                                                case "DESCRIPTION":
                                                    {
                                                        try { urlp.applicationurlprotocol.description = xU.ReadElementContentAsString(); }
                                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:UrlProtocol.ApplicationUrlProtocol.Description ERR=" + ex.Message.ToString()); }

                                                        break;
                                                    }

                                                case "DEFAULTICON":
                                                    {
                                                        try { urlp.applicationurlprotocol.defaulticon = xU.ReadElementContentAsString(); }
                                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:UrlProtocol.ApplicationUrlProtocol.DefaultIcon ERR=" + ex.Message.ToString()); }

                                                        break;
                                                    }

                                                case "FRIENDLYTYPENAME":
                                                    {
                                                        try { urlp.applicationurlprotocol.friendlytypename = xU.ReadElementContentAsString(); }
                                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:UrlProtocol.ApplicationUrlProtocol.FriendlyTypeName ERR=" + ex.Message.ToString()); }

                                                        break;
                                                    }

                                                case "EDITFLAGS":
                                                    {
                                                        try { urlp.applicationurlprotocol.editflags = xU.ReadElementContentAsString(); }
                                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:UrlProtocol.ApplicationUrlProtocol.EditFlags ERR=" + ex.Message.ToString()); }

                                                        break;
                                                    }

                                                case "SHELLCOMMANDS":
                                                    {
                                                        // Shell commands use ParseShellCommandsFtaStyle
                                                        // rather than ParseScEShellCommands. The result
                                                        // replaces shellcommandsHolder, so a second
                                                        // SHELLCOMMANDS block overwrites the first.
                                                        try { urlp.applicationurlprotocol.shellcommandsHolder = ParseShellCommandsFtaStyle(xU.ReadSubtree()); }
                                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:UrlProtocol.ApplicationUrlProtocol.ShellCommands ERR=" + ex.Message.ToString()); }

                                                        break;
                                                    }

                                                case "SHELLFOLDER":
                                                    {
                                                        try { urlp.applicationurlprotocol.shellfolder = xU.ReadElementContentAsString(); }
                                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:UrlProtocol.ApplicationUrlProtocol.ShellFolder ERR=" + ex.Message.ToString()); }

                                                        break;
                                                    }

                                                case "SOURCEFILTER":
                                                    {
                                                        try { urlp.applicationurlprotocol.sourcefilter = xU.ReadElementContentAsString(); }
                                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:UrlProtocol.ApplicationUrlProtocol.SourceFiter ERR=" + ex.Message.ToString()); }

                                                        break;
                                                    }

                                                case "USEORIGINALURLENCODING":
                                                    {
                                                        // The text is kept as read, so a value like "true"
                                                        // is a string here and is not converted to a
                                                        // boolean.
                                                        try { urlp.applicationurlprotocol.useoriginalurlencoding = xU.ReadElementContentAsString(); }
                                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:UrlProtocol.ApplicationUrlProtocol.UseOriginalUrlEncoding ERR=" + ex.Message.ToString()); }

                                                        break;
                                                    }

                                                // Reached only for a sibling that was not in the
                                                // entry list and that directly follows a known
                                                // child, since the entry test screens the first
                                                // element of each run.
                                                default:
                                                    {
                                                        Unknown4Debug(xU.Name);
                                                        ManifestDebugToLog(11, "AppXManifest:UrlProtocol.ApplicationUrlProtocol Unknown element=" + xU.Name);
                                                        break;
                                                    }
                                            }

                                            // Ends the run when the reader is on whitespace, an
                                            // end tag or anything else that is not a start tag, or
                                            // is still on the same name. Example:
                                            // <Description>d</Description><DefaultIcon>i</DefaultIcon>
                                            // with no gap is handled in two passes, and the
                                            // whitespace after it then ends the loop.
                                            if (checkElementName.Equals(ElementStripAndUpper(xU.Name)) == true || xU.NodeType != XmlNodeType.Element)
                                                isDone = false;
                                        }

                                        break;
                                    }

                                // Unknown names at the child level are only logged. Their contents
                                // are walked by later Reads and fall through this same branch or
                                // the type check.
                                default:
                                    {
                                        Unknown4Debug(xU.Name);
                                        ManifestDebugToLog(11, "AppXManifest:UrlProtocol.ApplicationUrlProtocol Unknown element=" + xU.Name);
                                        break;
                                    }
                            }

                            break;
                        }

                    case XmlNodeType.Attribute:
                        break;

                    case XmlNodeType.Whitespace:
                        break;

                    case XmlNodeType.EndElement:
                        break;

                    default:
                        {
                            Unknown4DebugType(xU.NodeType.ToString());
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Parses one software-client subtree into a new SoftwareClient and appends it to
        /// manifest.extensions.SoftwareClientList. Email and browser blocks go through their own
        /// parsers; media player, instant messaging and Java VM blocks are kept as unparsed inner
        /// XML. One entry is added per call whatever was found.
        /// </summary>
        private void ParseASoftwareClient(XmlReader xS)
        {
            var sc = new AppVManifest.SoftwareClient();
            while (xS.Read())
            {
                switch (xS.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            string elementName = ElementStripAndUpper(xS.Name);

                            switch (elementName)
                            {
                                // The subtree may begin at any of these three wrapper levels.
                                // Passing over all of them lets the reader reach the client-type
                                // elements however deep the caller started.
                                case "EXTENSION":
                                case "SOFTWARECLIENTS":
                                case "SOFTWARECLIENT":
                                    {
                                        break;
                                    }

                                case "EMAIL":
                                    {
                                        // The email parser gets a reader scoped to the EMAIL
                                        // element and returns a new ScEmail. A throw inside it
                                        // leaves sc.Email unset and is only logged.
                                        try { sc.Email = ParseScEmail(xS.ReadSubtree()); }
                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:SoftwareClient.Email ERR=" + ex.Message.ToString()); }

                                        break;
                                    }

                                case "BROWSER":
                                    {
                                        // Same pattern as email. sc.Browser is replaced only if
                                        // ParseScBrowser returns without throwing.
                                        try { sc.Browser = ParseScBrowser(xS.ReadSubtree()); }
                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:SoftwareClient.Browser ERR=" + ex.Message.ToString()); }
                                        break;
                                    }
                                case "MEDIAPLAYER":
                                    {
                                        // The object is created before ReadInnerXml so the raw
                                        // markup has somewhere to go. This call is not inside a
                                        // try, so malformed content here throws out of the whole
                                        // method and no client is added.
                                        sc.MediaPlayer = new AppVManifest.ScMediaPlayer();
                                        // ReadInnerXml returns the child markup as one string,
                                        // without the element's own tags, and moves the reader
                                        // past the end tag.
                                        sc.MediaPlayer.innerxml = xS.ReadInnerXml(); // save for later, if anyone uses it

                                        break;
                                    }
                                case "INSTANTMESSAGING":
                                    {
                                        // Kept as raw inner XML like the media player block, and
                                        // also outside a try, so a read error here propagates to
                                        // the caller.
                                        sc.InstantMessaging = new AppVManifest.ScInstantMessaging();
                                        sc.InstantMessaging.innerxml = xS.ReadInnerXml(); // save for later, if anyone uses it

                                        break;
                                    }
                                case "JAVAVIRTUALMACHINE":
                                    {
                                        // Stored the same way as the other raw blocks.
                                        // ReadInnerXml on an empty element gives an empty string.
                                        sc.JavaVirtualMachine = new AppVManifest.ScJavaVirtualMachine();
                                        sc.JavaVirtualMachine.innerxml = xS.ReadInnerXml(); // save for later, if anyone uses it

                                        break;
                                    }
                                default:
                                    {
                                        Unknown4Debug(xS.Name);
                                        ManifestDebugToLog(11, "AppXManifest:SoftwareClients Unknown element=" + xS.Name);
                                        break;
                                    }
                            }

                            break;
                        }

                    case XmlNodeType.Attribute:
                        break;

                    case XmlNodeType.Whitespace:
                        break;

                    case XmlNodeType.EndElement:
                        break;

                    default:
                        {
                            Unknown4DebugType(xS.NodeType.ToString());
                            break;
                        }
                }
            }
            // Not inside a try. manifest.extensions and SoftwareClientList must be non-null, or
            // the exception leaves this method after the whole subtree has been read.
            manifest.extensions.SoftwareClientList.Add(sc);
        }

        /// <summary>
        /// Builds a ScEmail from an EMAIL subtree and returns it. It reads the MakeDefault
        /// attribute on the root element, stores simple children as strings, and hands installation
        /// information, shell commands and the mail-to protocol to their own parsers through
        /// ReadSubtree. A repeated child overwrites the earlier value.
        /// </summary>
        private AppVManifest.ScEmail ParseScEmail(XmlReader xE)
        {
            var email = new AppVManifest.ScEmail();
            while (xE.Read())
            {
                switch (xE.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            switch (ElementStripAndUpper(xE.Name))
                            {
                                // The first Read of the subtree lands on EMAIL itself, which is
                                // the only point where its attributes can be read before the
                                // reader moves into the children.
                                case "EMAIL":
                                    {
                                        try
                                        {
                                            // GetAttribute matches the attribute name exactly and
                                            // returns null when it is absent. The value is
                                            // compared after ToUpper, so "true" and "True" set
                                            // true; "false" or "1" leave MakeDefault as
                                            // constructed; a missing attribute sets false.
                                            string tmp_makedefault = xE.GetAttribute("MakeDefault");
                                            if (tmp_makedefault != null)
                                            {
                                                if (tmp_makedefault.ToUpper() == "TRUE")
                                                    email.MakeDefault = true;
                                            }
                                            else
                                                email.MakeDefault = false; // fine, because it's expected to not be there
                                        }
                                        catch { email.MakeDefault = false; }
                                        break;
                                    }
                                case "NAME":
                                case "DESCRIPTION":
                                case "DEFAULTICON":
                                case "MAPILIBRARY":
                                case "LOCALIZEDDESCRIPTION":
                                case "INSTALLATIONINFORMATION":
                                case "SHELLCOMMANDS":
                                case "EXTENDEDMAPILIBRARY":
                                case "MAILTOPROTOCOL":
                                    {
                                        // As in the URL-protocol parser, this loop handles a run
                                        // of sibling children directly. After each read it stops
                                        // when the reader is on a non-element node or on the same
                                        // name, and otherwise treats the new start tag on the next
                                        // pass.
                                        bool isDone = true;
                                        while (isDone == true)
                                        {
                                            // Evaluated again on every pass, because after
                                            // ReadElementContentAsString the reader may already
                                            // sit on the next sibling, for example DefaultIcon
                                            // directly after Description.
                                            string walkElementName = ElementStripAndUpper(xE.Name);
                                            switch (walkElementName)
                                            {
                                                case "NAME":
                                                    {
                                                        try { email.name = xE.ReadElementContentAsString(); }
                                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:SoftwareClient.Email.Name ERR=" + ex.Message.ToString()); }
                                                        break;
                                                    }
                                                case "DESCRIPTION":
                                                    {
                                                        try { email.description = xE.ReadElementContentAsString(); }
                                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:SoftwareClient.Email.Description ERR=" + ex.Message.ToString()); }
                                                        break;
                                                    }
                                                case "LOCALIZEDDESCRIPTION":
                                                    {
                                                        try { email.localizeddescription = xE.ReadElementContentAsString(); }
                                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:SoftwareClient.Email.LocalizedDescription ERR=" + ex.Message.ToString()); }
                                                        break;
                                                    }
                                                case "DEFAULTICON":
                                                    {
                                                        try { email.defaulticon = xE.ReadElementContentAsString(); }
                                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:SoftwareClient.Email.DefaultIcon ERR=" + ex.Message.ToString()); }
                                                        break;
                                                    }
                                                case "INSTALLATIONINFORMATION":
                                                    {
                                                        // The same installation-information parser is used
                                                        // for browser clients. It returns a fresh object, so
                                                        // a second block replaces the first.
                                                        try { email.InstallationInformation = ParseScEInstallationInformation(xE.ReadSubtree()); }
                                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:SoftwareClient.Email.InstallationInformation ERR=" + ex.Message.ToString()); }
                                                        break;
                                                    }
                                                case "SHELLCOMMANDS":
                                                    {
                                                        // Shell commands for software clients use
                                                        // ParseScEShellCommands. That parser is also used
                                                        // for the mail-to protocol's own commands below.
                                                        try { email.ShellCommands = ParseScEShellCommands(xE.ReadSubtree()); }
                                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:SoftwareClient.Email.ShellCommands ERR=" + ex.Message.ToString()); }
                                                        break;
                                                    }
                                                case "MAPILIBRARY":
                                                    {
                                                        try { email.mapilibrary = xE.ReadElementContentAsString(); }
                                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:SoftwareClient.Email.MapiLibrary ERR=" + ex.Message.ToString()); }
                                                        break;
                                                    }
                                                case "EXTENDEDMAPILIBRARY":
                                                    {
                                                        try { email.extendedmapilibrary = xE.ReadElementContentAsString(); }
                                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:SoftwareClient.Email.ExtendedMapiLibrary ERR=" + ex.Message.ToString()); }
                                                        break;
                                                    }
                                                case "MAILTOPROTOCOL":
                                                    {
                                                        // The mail-to block has its own parser. On success
                                                        // it replaces email.MailToProtocol, and on a throw
                                                        // the field keeps its earlier value.
                                                        try { email.MailToProtocol = ParseScEMailToProtocol(xE.ReadSubtree()); }
                                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:SoftwareClient.Email.ShellCommands ERR=" + ex.Message.ToString()); }
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        Unknown4Debug(xE.Name);
                                                        ManifestDebugToLog(11, "AppXManifest:SoftwareClients.Email Unknown element=" + xE.Name);
                                                        break;
                                                    }
                                            }

                                            // this should get rid of the self drilldown into levels and in the case of the >/Elm< this will break the while and continue the loop which will move on in the drilling and get the other elements.
                                            if (walkElementName.Equals(ElementStripAndUpper(xE.Name)) == true || xE.NodeType != XmlNodeType.Element)
                                                isDone = false;
                                        }

                                        // Control returns to the outer loop, whose next Read moves
                                        // past the whitespace or end tag that ended the run.
                                        break;
                                    }

                                default:
                                    {
                                        Unknown4Debug(xE.Name);
                                        ManifestDebugToLog(11, "AppXManifest:SoftwareClients.Email Unknown element=" + xE.Name);
                                        break;
                                    }
                            }

                            break;
                        }

                    case XmlNodeType.Attribute:
                        break;

                    case XmlNodeType.Whitespace:
                        break;

                    case XmlNodeType.EndElement:
                        break;

                    default:
                        {
                            Unknown4DebugType(xE.NodeType.ToString());
                            break;
                        }
                }
            }
            // Always returns an instance, even when the subtree was empty or every read failed.
            return email;
        }

        /// <summary>
        /// Builds a ScBrowser from a BROWSER subtree in the same way as ParseScEmail, with fewer
        /// known children. Unlike the email parser, a missing MakeDefault attribute leaves the
        /// field as constructed instead of setting it to false.
        /// </summary>
        private AppVManifest.ScBrowser ParseScBrowser(XmlReader xE)
        {
            var browser = new AppVManifest.ScBrowser();
            while (xE.Read())
            {
                switch (xE.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            switch (ElementStripAndUpper(xE.Name))
                            {
                                case "BROWSER":
                                    {
                                        try
                                        {
                                            // Only a value equal to "TRUE" after ToUpper changes
                                            // anything. Example: MakeDefault="True" sets true,
                                            // while an absent attribute or "no" leaves the
                                            // constructed value.
                                            string tmp_makedefault = xE.GetAttribute("MakeDefault");
                                            if (tmp_makedefault != null)
                                            {
                                                if (tmp_makedefault.ToUpper() == "TRUE")
                                                    browser.MakeDefault = true;
                                            }
                                        }
                                        catch { browser.MakeDefault = false; }
                                        break;
                                    }
                                case "NAME":
                                case "DESCRIPTION":
                                case "DEFAULTICON":
                                case "INSTALLATIONINFORMATION":
                                case "SHELLCOMMANDS":
                                    {
                                        // Run loop for sibling children. Each pass reads one
                                        // element, and the loop ends once the reader is off a new
                                        // start tag or still on the same name.
                                        bool isDone = true;
                                        while (isDone == true)
                                        {
                                            string innerElementName = ElementStripAndUpper(xE.Name);
                                            switch (innerElementName)
                                            {
                                                case "NAME":
                                                    {
                                                        try { browser.name = xE.ReadElementContentAsString(); }
                                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:SoftwareClient.Browser.Name ERR=" + ex.Message.ToString()); }
                                                        break;
                                                    }
                                                case "DESCRIPTION":
                                                    {
                                                        try { browser.description = xE.ReadElementContentAsString(); }
                                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:SoftwareClient.Browser.Description ERR=" + ex.Message.ToString()); }
                                                        break;
                                                    }
                                                case "DEFAULTICON":
                                                    {
                                                        try { browser.defaulticon = xE.ReadElementContentAsString(); }
                                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:SoftwareClient.Browser.DefaultIcon ERR=" + ex.Message.ToString()); }
                                                        break;
                                                    }
                                                case "INSTALLATIONINFORMATION":
                                                    {
                                                        // Shares ParseScEInstallationInformation with email.
                                                        // The result replaces
                                                        // browser.InstallationInformation only if no
                                                        // exception is thrown.
                                                        try { browser.InstallationInformation = ParseScEInstallationInformation(xE.ReadSubtree()); }
                                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:SoftwareClient.Browser.InstallationInformation ERR=" + ex.Message.ToString()); }
                                                        break;
                                                    }
                                                case "SHELLCOMMANDS":
                                                    {
                                                        // The browser's shell commands are parsed with the
                                                        // same method as email's, so both produce
                                                        // ScShellCommands objects.
                                                        try { browser.ShellCommands = ParseScEShellCommands(xE.ReadSubtree()); }
                                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:SoftwareClient.Browser.ShellCommands ERR=" + ex.Message.ToString()); }
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        Unknown4Debug(xE.Name);
                                                        ManifestDebugToLog(11, "AppXManifest:SoctwareClients.Browser Unknown element=" + xE.Name);
                                                        break;
                                                    }
                                            }

                                            // this should get rid of the self drilldown into levels and in the case of the >/Elm< this will break the while and continue the loop which will move on in the drilling and get the other elements.
                                            if (innerElementName.Equals(ElementStripAndUpper(xE.Name)) == true || xE.NodeType != XmlNodeType.Element)
                                                isDone = false;
                                        }

                                        break;
                                    }
                                default:
                                    {
                                        Unknown4Debug(xE.Name);
                                        ManifestDebugToLog(11, "AppXManifest:SoctwareClients.Browser Unknown element=" + xE.Name);
                                        break;
                                    }
                            }

                            break;
                        }

                    case XmlNodeType.Attribute:
                        break;

                    case XmlNodeType.Whitespace:
                        break;

                    case XmlNodeType.EndElement:
                        break;

                    default:
                        {
                            Unknown4DebugType(xE.NodeType.ToString());
                            break;
                        }
                }
            }
            // Returned whether or not any field was set. ParseASoftwareClient assigns it to
            // sc.Browser.
            return browser;
        }

        /// <summary>
        /// Parses an INSTALLATIONINFORMATION subtree for either email or browser clients.
        /// REGISTRATIONCOMMANDS is passed to its own parser; ICONSVISIBLE and OEMSETTINGS are
        /// stored as text through a run loop.
        /// </summary>
        private AppVManifest.ScInstallationInformation ParseScEInstallationInformation(XmlReader xE)
        {
            var ins = new AppVManifest.ScInstallationInformation();
            while (xE.Read())
            {
                switch (xE.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            switch (ElementStripAndUpper(xE.Name))
                            {
                                // The subtree's root element. It is passed over so the following
                                // Reads reach its children.
                                case "INSTALLATIONINFORMATION":
                                    {
                                        break;
                                    }
                                case "REGISTRATIONCOMMANDS":
                                    {
                                        // Registration commands are handled directly, not in the
                                        // run loop. After the child reader is done the outer Read
                                        // moves on, so a sibling that directly follows with no
                                        // whitespace is not seen as a start tag here.
                                        try { ins.RegistrationCommands = ParseScEMailInsInfoRegCmds(xE.ReadSubtree()); }
                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:SoftwareClient.InsInfo.RegCmds ERR=" + ex.Message.ToString()); }
                                        break;
                                    }
                                case "ICONSVISIBLE":
                                case "OEMSETTINGS":
                                    {
                                        bool isDone = true;
                                        // Handles ICONSVISIBLE and OEMSETTINGS when they follow
                                        // each other, reading each one's text and checking after
                                        // each read whether the reader is on another start tag.
                                        while (isDone == true)
                                        {
                                            string innerElementName = ElementStripAndUpper(xE.Name);
                                            switch (innerElementName)
                                            {
                                                case "ICONSVISIBLE":
                                                    {
                                                        // The ICONSVISIBLE text goes into the iconvisible
                                                        // field as a plain string; no boolean or number
                                                        // conversion is done.
                                                        try { ins.iconvisible = xE.ReadElementContentAsString(); }
                                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:SoftwareClient.Email.InsInfo.IconVisible ERR=" + ex.Message.ToString()); }
                                                        break;
                                                    }
                                                case "OEMSETTINGS":
                                                    {
                                                        try { ins.oemsettings = xE.ReadElementContentAsString(); }
                                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:SoftwareClient.Email.InsInfo.OemSettings ERR=" + ex.Message.ToString()); }
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        Unknown4Debug(xE.Name);
                                                        ManifestDebugToLog(11, "AppXManifest:SoftwareClients.Email.InsInfo Unknown element=" + xE.Name);
                                                        break;
                                                    }
                                            }

                                            // this should get rid of the self drilldown into levels and in the case of the >/Elm< this will break the while and continue the loop which will move on in the drilling and get the other elements.
                                            if (innerElementName.Equals(ElementStripAndUpper(xE.Name)) == true || xE.NodeType != XmlNodeType.Element)
                                                isDone = false;
                                        }

                                        break;
                                    }

                                default:
                                    {
                                        Unknown4Debug(xE.Name);
                                        ManifestDebugToLog(11, "AppXManifest:SoftwareClients.Email.InsInfo Unknown element=" + xE.Name);
                                        break;
                                    }
                            }
                            break;
                        }

                    case XmlNodeType.Attribute:
                        break;

                    case XmlNodeType.Whitespace:
                        break;

                    case XmlNodeType.EndElement:
                        break;

                    default:
                        {
                            Unknown4DebugType(xE.NodeType.ToString());
                            break;
                        }
                }
            }
            // Returned to the email or browser parser, which stores it on its own object.
            return ins;
        }

        /// <summary>
        /// Parses a REGISTRATIONCOMMANDS subtree into a new ScRegistrationCommands with three
        /// string fields, REINSTALL, HIDEICONS and SHOWICONS. It uses the same wrapper pass-over
        /// and run loop as the other client parsers.
        /// </summary>
        private AppVManifest.ScRegistrationCommands ParseScEMailInsInfoRegCmds(XmlReader xE)
        {
            var rc = new AppVManifest.ScRegistrationCommands();
            while (xE.Read())
            {
                switch (xE.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            switch (ElementStripAndUpper(xE.Name))
                            {
                                // The root element of the child reader. It holds no data itself.
                                case "REGISTRATIONCOMMANDS":
                                    {
                                        break;
                                    }
                                case "REINSTALL":
                                case "HIDEICONS":
                                case "SHOWICONS":
                                    {
                                        // Runs of these three children are read one after another.
                                        // A command element directly followed by another has its
                                        // successor handled on the next pass instead of by an
                                        // outer Read.
                                        bool isDone = true;
                                        while (isDone == true)
                                        {
                                            string innerElementName = ElementStripAndUpper(xE.Name);
                                            switch (innerElementName)
                                            {
                                                case "REINSTALL":
                                                    {
                                                        // Each command is kept as its text content. A
                                                        // command element with child elements makes
                                                        // ReadElementContentAsString throw, which is logged
                                                        // here and leaves rc.reinstall unset.
                                                        try { rc.reinstall = xE.ReadElementContentAsString(); }
                                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:SoftwareClient.Rc.ReInstall ERR=" + ex.Message.ToString()); }
                                                        break;
                                                    }
                                                case "HIDEICONS":
                                                    {
                                                        try { rc.hideicons = xE.ReadElementContentAsString(); }
                                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:SoftwareClient.Rc.HideIcons ERR=" + ex.Message.ToString()); }
                                                        break;
                                                    }
                                                case "SHOWICONS":
                                                    {
                                                        try { rc.showicons = xE.ReadElementContentAsString(); }
                                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:SoftwareClient.Rc.ShowIcons ERR=" + ex.Message.ToString()); }
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        Unknown4Debug(xE.Name);
                                                        ManifestDebugToLog(11, "AppXManifest:SoctwareClients.RC Unknown element=" + xE.Name);
                                                        break;
                                                    }
                                            }

                                            // this should get rid of the self drilldown into levels and in the case of the >/Elm< this will break the while and continue the loop which will move on in the drilling and get the other elements.
                                            if (innerElementName.Equals(ElementStripAndUpper(xE.Name)) == true || xE.NodeType != XmlNodeType.Element)
                                                isDone = false;
                                        }

                                        break;
                                    }

                                default:
                                    {
                                        Unknown4Debug(xE.Name);
                                        ManifestDebugToLog(11, "AppXManifest:SoctwareClients.RC Unknown element=" + xE.Name);
                                        break;
                                    }
                            }

                            break;
                        }

                    case XmlNodeType.Attribute:
                        break;

                    case XmlNodeType.Whitespace:
                        break;

                    case XmlNodeType.EndElement:
                        break;

                    default:
                        {
                            Unknown4DebugType(xE.NodeType.ToString());
                            break;
                        }
                }
            }
            // Always a new instance. Fields whose elements were missing keep their constructed
            // values.
            return rc;
        }

        /// <summary>
        /// Parses a SHELLCOMMANDS subtree into ScShellCommands with ApplicationId and Open as
        /// strings. It serves email, browser and mail-to blocks alike, and each call returns a
        /// separate object.
        /// </summary>
        private AppVManifest.ScShellCommands ParseScEShellCommands(XmlReader xE)
        {
            var sc = new AppVManifest.ScShellCommands();
            while (xE.Read())
            {
                switch (xE.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            switch (ElementStripAndUpper(xE.Name))
                            {
                                // Root of the child reader, passed over so that APPLICATIONID and
                                // OPEN come up next.
                                case "SHELLCOMMANDS":
                                    {
                                        break;
                                    }
                                case "APPLICATIONID":
                                case "OPEN":
                                    {
                                        // Lets ApplicationId and Open be read in sequence when
                                        // they follow each other, with the stop check after each
                                        // read.
                                        bool isDone = true;
                                        while (isDone == true)
                                        {
                                            string innerElementName = ElementStripAndUpper(xE.Name);
                                            switch (innerElementName)
                                            {
                                                case "APPLICATIONID":
                                                    {
                                                        // A repeated APPLICATIONID within one block
                                                        // overwrites the earlier value.
                                                        try { sc.ApplicationId = xE.ReadElementContentAsString(); }
                                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:SoftwareClient.Sc.ApplicationId ERR=" + ex.Message.ToString()); }
                                                        break;
                                                    }
                                                case "OPEN":
                                                    {
                                                        try { sc.Open = xE.ReadElementContentAsString(); }
                                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:SoftwareClient.Sc.Open ERR=" + ex.Message.ToString()); }
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        Unknown4Debug(xE.Name);
                                                        ManifestDebugToLog(11, "AppXManifest:SoftwareClients.Sc.ApplicationId Unknown element=" + xE.Name);
                                                        break;
                                                    }
                                            }

                                            // this should get rid of the self drilldown into levels and in the case of the >/Elm< this will break the while and continue the loop which will move on in the drilling and get the other elements.
                                            if (innerElementName.Equals(ElementStripAndUpper(xE.Name)) == true || xE.NodeType != XmlNodeType.Element)
                                                isDone = false;
                                        }

                                        break;
                                    }

                                default:
                                    {
                                        Unknown4Debug(xE.Name);
                                        ManifestDebugToLog(11, "AppXManifest:SoftwareClients.Sc.ApplicationId Unknown element=" + xE.Name);
                                        break;
                                    }
                            }

                            break;
                        }

                    case XmlNodeType.Attribute:
                        break;

                    case XmlNodeType.Whitespace:
                        break;

                    case XmlNodeType.EndElement:
                        break;

                    default:
                        {
                            Unknown4DebugType(xE.NodeType.ToString());
                            break;
                        }
                }
            }
            // The caller assigns this to the owning object's shell-commands field.
            return sc;
        }

        /// <summary>
        /// Parses a MAILTOPROTOCOL subtree into a new ScMailToProtocol. It stores description, edit
        /// flags and default icon as text, and hands nested SHELLCOMMANDS to ParseScEShellCommands.
        /// </summary>
        private AppVManifest.ScMailToProtocol ParseScEMailToProtocol(XmlReader xE)
        {
            var mt = new AppVManifest.ScMailToProtocol();
            while (xE.Read())
            {
                switch (xE.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            switch (ElementStripAndUpper(xE.Name))
                            {
                                // Root element of the child reader; passing over it lets the loop
                                // step into its children.
                                case "MAILTOPROTOCOL":
                                    {
                                        break;
                                    }
                                case "DESCRIPTION":
                                case "EDITFLAGS":
                                case "DEFAULTICON":
                                case "SHELLCOMMANDS":
                                    {
                                        // Run loop for the four known children. A nested
                                        // SHELLCOMMANDS goes through ReadSubtree, and afterwards
                                        // the reader is still on that element, so the name check
                                        // ends the run.
                                        bool isDone = true;
                                        while (isDone == true)
                                        {
                                            string innerElementName = ElementStripAndUpper(xE.Name);
                                            switch (innerElementName)
                                            {
                                                case "DESCRIPTION":
                                                    {
                                                        try { mt.description = xE.ReadElementContentAsString(); }
                                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:SoftwareClient.Mt.Description ERR=" + ex.Message.ToString()); }
                                                        break;
                                                    }
                                                case "EDITFLAGS":
                                                    {
                                                        try { mt.editflags = xE.ReadElementContentAsString(); }
                                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:SoftwareClient.Mt.EditFlags ERR=" + ex.Message.ToString()); }
                                                        break;
                                                    }
                                                case "DEFAULTICON":
                                                    {
                                                        try { mt.defaulticon = xE.ReadElementContentAsString(); }
                                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:SoftwareClient.Mt.DefaultIcons ERR=" + ex.Message.ToString()); }
                                                        break;
                                                    }
                                                case "SHELLCOMMANDS":
                                                    {
                                                        // The same shell-commands parser as for email and
                                                        // browser. The result is stored in mt.shellcommands,
                                                        // separate from the email's own ShellCommands.
                                                        try { mt.shellcommands = ParseScEShellCommands(xE.ReadSubtree()); }
                                                        catch (Exception ex) { ManifestDebugToLog(10, "AppXManifest:SoftwareClient.Mt.DefaultIcons ERR=" + ex.Message.ToString()); }
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        Unknown4Debug(xE.Name);
                                                        ManifestDebugToLog(11, "AppXManifest:SoftwareClients.Mt Unknown element=" + xE.Name);
                                                        break;
                                                    }
                                            }

                                            // this should get rid of the self drilldown into levels and in the case of the >/Elm< this will break the while and continue the loop which will move on in the drilling and get the other elements.
                                            if (innerElementName.Equals(ElementStripAndUpper(xE.Name)) == true || xE.NodeType != XmlNodeType.Element)
                                                isDone = false;
                                        }

                                        break;
                                    }

                                default:
                                    {
                                        Unknown4Debug(xE.Name);
                                        ManifestDebugToLog(11, "AppXManifest:SoftwareClients.Mt Unknown element=" + xE.Name);
                                        break;
                                    }
                            }

                            break;
                        }

                    case XmlNodeType.Attribute:
                        break;

                    case XmlNodeType.Whitespace:
                        break;

                    case XmlNodeType.EndElement:
                        break;

                    default:
                        {
                            Unknown4DebugType(xE.NodeType.ToString());
                            break;
                        }
                }
            }
            // Returned to ParseScEmail, which stores it in email.MailToProtocol.
            return mt;
        }
    }
}
