/*
 * Turns App-V manifest XML fragments into AppVManifest objects: file-type shell commands with
 * their nested DDE settings, and the user and machine script blocks. The parser works by recursive
 * descent over one forward-only XmlReader. A parent method reads until it reaches a child element
 * it knows, then passes xS.ReadSubtree() to the child's parser, which sees only that element and
 * its descendants. Because the subtree shares its position with the parent reader, the parent
 * resumes after the child's contents. Leaf values are read as text with
 * ReadElementContentAsString. Read errors are logged and parsing goes on, and ParseUserScripts and
 * ParseMachineScripts write their results into the class's manifest field instead of returning
 * them.
 */
using System;
using System.Xml;
using System.Collections.Generic;

namespace AppV_Manage
{
    public partial class AppXManifest
    {
        #region  ParseShellCommandsFtaStyle
        /// <summary>
        /// Builds one ShellCommandsFtaStyle from a reader over the shell-commands block: a
        /// DefaultCommand string plus a list of ShellCommandFtaStyle entries. Element names are
        /// passed through ElementStripAndUpper before they are compared, so the case labels are
        /// upper-case. Unknown elements and node types are reported through Unknown4Debug,
        /// Unknown4DebugType and the log, and are otherwise ignored. Nothing here throws for bad
        /// content, because every leaf and child read is wrapped in try/catch.
        /// </summary>
        private AppVManifest.ShellCommandsFtaStyle ParseShellCommandsFtaStyle(XmlReader xS)
        {
            // Fields that never appear in the XML keep whatever defaults the type gives them, and
            // the object is returned even when no child element was found.
            AppVManifest.ShellCommandsFtaStyle shellCommands = new AppVManifest.ShellCommandsFtaStyle();
            // Runs until xS has no more nodes, which for a subtree reader is the end of the
            // wrapper element.
            while (xS.Read())
            {
                XmlNodeType nType = xS.NodeType;
                switch (nType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xS.Name))
                        {
                            // The wrapper element holds no data of its own. The next Read steps
                            // into its children.
                            case "SHELLCOMMANDS":
                                //do nothing ;  Just flags AppV 
                                break;
                            case "DEFAULTCOMMAND":
                            case "SHELLCOMMAND":
                                // The inner loop is needed because ReadElementContentAsString
                                // leaves the reader on the node after the element's end tag. If
                                // that node is already the next sibling element, going back to the
                                // outer Read would step past it and lose it. The loop therefore
                                // handles elements as long as the reader stays on an element whose
                                // name differs from the one just handled.
                                bool contCond1 = true;
                                while (contCond1) {
                                    // The name is captured before the read moves the reader, so
                                    // the exit test below can compare the node the reader rests on
                                    // now with the element just consumed.
                                    string tname = ElementStripAndUpper(xS.Name);
                                    switch (tname)
                                    {
                                        case "DEFAULTCOMMAND":
                                            try
                                            {
                                                // Reads the element's text and moves past its end
                                                // tag. If DefaultCommand appears more than once, the
                                                // last value wins. An element with child elements
                                                // makes the call throw; that is logged and the
                                                // earlier value stays.
                                                shellCommands.DefaultCommand = xS.ReadElementContentAsString();
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:ShellCommand.DefaultCommand ERR=" + ex.Message);
                                            }
                                            break;
                                        case "SHELLCOMMAND":
                                            try
                                            {
                                                // The list is created only when the first
                                                // ShellCommand is met, so it stays null when the
                                                // block has none.
                                                if (shellCommands.shellcommands == null)
                                                {
                                                    shellCommands.shellcommands = new List<AppVManifest.ShellCommandFtaStyle>();
                                                }
                                                // The subtree reader ends at this ShellCommand's end
                                                // tag, so ParseAnShellCommandFtaStyle cannot run
                                                // into the next sibling.
                                                AppVManifest.ShellCommandFtaStyle temp = ParseAnShellCommandFtaStyle(xS.ReadSubtree());
                                                // An entry is added only after the child parse
                                                // returns. If the call throws, the catch below logs
                                                // the error and nothing is added.
                                                shellCommands.shellcommands.Add(temp);
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:ShellCommand ERR=" + ex.Message);
                                            }
                                            break;
                                        default:
                                            // This branch does not move the reader, so the name
                                            // still equals tname and the exit test ends the loop,
                                            // which keeps it from spinning on an element it cannot
                                            // handle.
                                            Unknown4Debug(xS.Name);
                                            ManifestDebugToLog(11, "AppXManifest:ShellCommands Unknown element=" + xS.Name);
                                            break;
                                    }
                                    // The loop stops when the reader rests on a node that is not
                                    // an element (whitespace or an end tag) or on an element with
                                    // the same name as the one just handled. Example: with
                                    // "<DefaultCommand>a</DefaultCommand><ShellCommand>…" written
                                    // with no whitespace between them, the reader lands on
                                    // ShellCommand. The name differs and the node is an element,
                                    // so the loop runs again and parses it. With a newline in
                                    // between, the reader lands on whitespace and the loop ends.
                                    if (( ElementStripAndUpper(xS.Name).Equals(tname)) ||        //are they still within the array
                                        (xS.NodeType != nType))
                                    {
                                        contCond1 = false;
                                    }
                                }
                                break;
                            default:
                                // At this level, unknown elements are logged. The outer Read then
                                // descends into them, so their children reach this switch as well
                                // and are logged the same way.
                                Unknown4Debug(xS.Name);
                                ManifestDebugToLog(11, "AppXManifest:ShellCommands Unknown element=" + xS.Name);
                                break;
                        }
                        break;

                    // Whitespace and end tags need no action. Their structure is already tracked
                    // by the subtree readers.
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.EndElement:
                        break;
                    default:
                        // Text, comments and any other node kinds at this level are reported by
                        // type only; their content is dropped.
                        Unknown4DebugType(xS.NodeType.ToString());
                        break;
                }
            }
            // Holds DefaultCommand and the shell commands that parsed without error.
            return shellCommands;
        }
        #endregion

        #region  Parse An_ShellCommandFtaStyle
        /// <summary>
        /// Fills one ShellCommandFtaStyle from a reader that covers a single ShellCommand element.
        /// Its children are the text fields ApplicationId, Name, FriendlyName, CommandLine and
        /// Extended, plus a nested DdeExec that is handed to ParseADdeExec. Scanning, the inner
        /// loop and error handling follow the same pattern as ParseShellCommandsFtaStyle.
        /// </summary>
        private AppVManifest.ShellCommandFtaStyle ParseAnShellCommandFtaStyle(XmlReader xS)
        {
            AppVManifest.ShellCommandFtaStyle shellCommand = new AppVManifest.ShellCommandFtaStyle();
            while (xS.Read())
            {
                XmlNodeType nType = xS.NodeType;
                switch (nType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xS.Name))
                        {
                            // The ShellCommand start tag is the first node the subtree reader
                            // returns. It carries nothing to store.
                            case "SHELLCOMMAND":
                                //do nothing ;  Just flags AppV started
                                break;
                            case "FRIENDLYNAME":
                            case "APPLICATIONID":
                            case "NAME":
                            case "COMMANDLINE":
                            case "DDEEXEC":
                            case "EXTENDED":                                    
                                // The inner loop is entered only for the six known child names. It
                                // keeps the reader from skipping a sibling that directly follows a
                                // leaf whose text was just read.
                                bool contCond1 = true;
                                while (contCond1) {
                                    string tname = ElementStripAndUpper(xS.Name);
                                    switch (tname)
                                    {
                                        case "APPLICATIONID":
                                            try
                                            {
                                                // Each text field is read the same way: its content
                                                // is stored and the reader moves past the end tag. A
                                                // repeated element overwrites the earlier value. A
                                                // read failure is logged and leaves the field
                                                // unchanged.
                                                shellCommand.applicationid = xS.ReadElementContentAsString();
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:Shellcommand.ApplciationId ERR=" + ex.Message);
                                            }
                                            break;
                                        case "NAME":
                                            try
                                            {
                                                shellCommand.name = xS.ReadElementContentAsString();
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:Shellcommand.Name ERR=" + ex.Message);
                                            }
                                            break;
                                        case "FRIENDLYNAME":
                                            try
                                            {
                                                shellCommand.friendlyname = xS.ReadElementContentAsString();
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:Shellcommand.FriendlyName ERR=" + ex.Message);
                                            }
                                            break;
                                        case "COMMANDLINE":
                                            try
                                            {
                                                shellCommand.commandline = xS.ReadElementContentAsString();
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:Shellcommand.Commandline ERR=" + ex.Message);
                                            }
                                            break;
                                        case "DDEEXEC":
                                            try
                                            {
                                                // DdeExec has child elements of its own, so it is
                                                // parsed from a subtree instead of as text. If
                                                // parsing throws, the field keeps its previous
                                                // value.
                                                shellCommand.DdeExec = ParseADdeExec(xS.ReadSubtree());
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:Shellcommand.DdeExec ERR=" + ex.Message);
                                            }
                                            break;
                                        case "EXTENDED":
                                            try
                                            {
                                                // Extended is stored as raw text with no conversion,
                                                // so any string in the manifest is kept as it is.
                                                shellCommand.extended = xS.ReadElementContentAsString();
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:Shellcommand.Extended ERR=" + ex.Message);
                                            }
                                            break;
                                        default:
                                            // Only reached when a leaf read left the reader on an
                                            // element not listed here. The reader does not move,
                                            // so the exit test stops the loop on this pass.
                                            Unknown4Debug(xS.Name);
                                            ManifestDebugToLog(11, "AppXManifest:ShellCommand Unknown element=" + xS.Name);
                                            break;
                                    }
                                    // Example: "<Name>n</Name><CommandLine>c</CommandLine>" with
                                    // no whitespace between them. After Name is read, the reader
                                    // is on CommandLine, so the loop runs again. After
                                    // CommandLine, the reader reaches the ShellCommand end tag,
                                    // which is not an element, so the loop ends.
                                    if (( ElementStripAndUpper(xS.Name).Equals(tname)) ||        //are they still within the array
                                        (xS.NodeType != nType))
                                    {
                                        contCond1 = false;
                                    }
                                }
                                break;
                            default:
                                Unknown4Debug(xS.Name);
                                ManifestDebugToLog(11, "AppXManifest:ShellCommand Unknown element=" + xS.Name);
                                break;
                        }
                        break;
                    // Attribute nodes and end tags are passed over along with whitespace, so no
                    // attribute of a ShellCommand is read here.
                    case XmlNodeType.Attribute:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.EndElement:
                        break;
                    default:
                        Unknown4DebugType(xS.NodeType.ToString());
                        break;
                }
            }
            // Returned to ParseShellCommandsFtaStyle, which adds it to the list.
            return shellCommand;
        }
        #endregion

        #region  ParseADdeExec
        /// <summary>
        /// Fills one DdeExec from a reader that covers a single DdeExec element. It stores the
        /// Application, Topic, DdeCommand, IfExec and NoActivateHandler children as strings and
        /// uses the same scan and inner-loop pattern as the shell-command parsers above.
        /// </summary>
        private AppVManifest.DdeExec ParseADdeExec(XmlReader xD)
        {

            // Fields whose elements are missing keep their defaults.
            AppVManifest.DdeExec DdeExec = new AppVManifest.DdeExec();

            while (xD.Read())
            {
                XmlNodeType nType = xD.NodeType;
                switch (nType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xD.Name))
                        {
                            // The DdeExec start tag is the first node of the subtree and holds no
                            // value.
                            case "DDEEXEC":
                                //do nothing ;  Just flags AppV started
                                break;
                            case "APPLICATION":
                            case "TOPIC":
                            case "DDECOMMAND":
                            case "IFEXEC":
                            case "NOACTIVATEHANDLER":                                    
                                // As above, the loop lets an element that directly follows a leaf
                                // be handled without the outer Read stepping past it.
                                bool contCond1 = true;
                                while (contCond1) {
                                    string tname = ElementStripAndUpper(xD.Name);
                                    switch (tname)
                                    {
                                        case "APPLICATION":
                                            try
                                            {
                                                // Application, Topic, DdeCommand and
                                                // NoActivateHandler are each read as plain text. A
                                                // failure is logged and the field is left as it was.
                                                DdeExec.application = xD.ReadElementContentAsString();
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:Shellcommand.DdeExec.Applciation ERR=" + ex.Message);
                                            }
                                            break;
                                        case "TOPIC":
                                            try
                                            {
                                                DdeExec.topic = xD.ReadElementContentAsString();
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:Shellcommand.DdeExec.topic ERR=" + ex.Message);
                                            }
                                            break;
                                        case "DDECOMMAND":
                                            try
                                            {
                                                DdeExec.ddecommand = xD.ReadElementContentAsString();
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:Shellcommand.DdeExec.ddecommand ERR=" + ex.Message);
                                            }
                                            break;
                                        case "IFEXEC":
                                            try
                                            {
                                                // IfExec is the one field with a fallback value
                                                // instead of a log entry.
                                                DdeExec.ifexec = xD.ReadElementContentAsString();
                                            }
                                            catch
                                            {
                                                // When IfExec cannot be read as text, for example
                                                // because it contains child elements, it becomes a
                                                // single space, and no error is logged.
                                                DdeExec.ifexec = " ";
                                            }
                                            break;
                                        case "NOACTIVATEHANDLER":
                                            try
                                            {
                                                DdeExec.noactivatehandler = xD.ReadElementContentAsString();
                                            }
                                            catch (Exception ex)
                                            {
                                                ManifestDebugToLog(10, "AppXManifest:Shellcommand.DdeExec.NoActivateHangler ERR=" + ex.Message);
                                            }
                                            break;
                                        default:
                                            // Reached only after a leaf read left the reader on an
                                            // element not handled here. Since the reader stays
                                            // put, the name check ends the loop.
                                            Unknown4Debug(xD.Name);
                                            ManifestDebugToLog(11, "AppXManifest:ShellCommand.DdeExec Unknown element=" + xD.Name);
                                            break;
                                    }
                                    // The loop ends on a non-element node or on an element named
                                    // like the one just handled.
                                    if (( ElementStripAndUpper(xD.Name).Equals(tname)) ||        //are they still within the array
                                        (xD.NodeType != nType))
                                    {
                                        contCond1 = false;
                                    }
                                }
                                break;
                            default:
                                Unknown4Debug(xD.Name);
                                ManifestDebugToLog(11, "AppXManifest:ShellCommand.DdeExec Unknown element=" + xD.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.Attribute:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.EndElement:
                        break;
                    default:
                        // Text, comments and other node kinds are only reported by type.
                        Unknown4DebugType(xD.NodeType.ToString());
                        break;
                }
            }
            // Returned to ParseAnShellCommandFtaStyle, which stores it on the shell command.
            return DdeExec;
        }
        #endregion
        #region manifest parsing: User Scripts
        /// <summary>
        /// Reads a user-scripts block and stores the result in manifest.UserScripts instead of
        /// returning it. Each known script kind gets its own parser through a subtree reader. These
        /// calls have no try/catch here, so anything a child parser lets through propagates to the
        /// caller of this method.
        /// </summary>
        private void ParseUserScripts(XmlReader xS)
        {
            // A fresh object replaces any earlier UserScripts on every call, so scripts from an
            // earlier call are dropped, not merged.
            manifest.UserScripts = new AppVManifest.UserScriptsElement();
            while (xS.Read())
            {
                XmlNodeType nType = xS.NodeType;
                switch (nType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xS.Name))
                        {
                            case "USERSCRIPTS":
                                //do nothing ;  Just flags AppV started
                                break;
                            case "PUBLISHPACKAGE":
                                // PublishPackage and UnpublishPackage use the same parsers as the
                                // machine-script block, so user and machine publish scripts share
                                // one shape. A repeated element replaces the earlier one.
                                manifest.UserScripts.publish = ParseScriptPublish(xS.ReadSubtree());
                                break;
                            case "UNPUBLISHPACKAGE":
                                manifest.UserScripts.unpublish = ParseScriptUnPublish(xS.ReadSubtree());
                                break;
                            case "STARTVIRTUALENVIRONMENT":
                                // The start and terminate virtual-environment, start-process and
                                // exit-process scripts can appear only in the user block, because
                                // ParseMachineScripts has no case for them.
                                manifest.UserScripts.startvirtualenvironment = ParseScriptStartVirtualEnvironment(xS.ReadSubtree());
                                break;
                            case "TERMINATEVIRTUALENVIRONMENT":
                                manifest.UserScripts.terminatevirtualenvironment = ParseScriptTerminateVirtualEnvironment(xS.ReadSubtree());
                                break;
                            case "STARTPROCESS":
                                manifest.UserScripts.startprocess = ParseScriptStartProcess(xS.ReadSubtree());
                                break;
                            case "EXITPROCESS":
                                manifest.UserScripts.exitprocess = ParseScriptExitProcess(xS.ReadSubtree());
                                break;
                            default:
                                // Unknown script kinds are logged. Their children are then read by
                                // this loop and logged as unknown in turn.
                                Unknown4Debug(xS.Name);
                                ManifestDebugToLog(11, "AppXManifest:UserScripts Unknown element=" + xS.Name);
                                break;
                        }
                        break;
                    // Attribute nodes, whitespace and end tags are skipped, so attributes on the
                    // wrapper element are not read here.
                    case XmlNodeType.Attribute:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.EndElement:
                        break;
                    default:
                        Unknown4DebugType(xS.NodeType.ToString());
                        break;
                }
            }
        }
        #endregion
        #region Machine Scripts
        /// <summary>
        /// Reads a machine-scripts block into manifest.MachineScripts using the same approach as
        /// ParseUserScripts. It accepts AddPackage, RemovePackage, PublishPackage and
        /// UnpublishPackage. As with the user block, exceptions from the child parsers are not
        /// caught here.
        /// </summary>
        private void ParseMachineScripts(XmlReader xS)
        {
            // Replaces any MachineScripts object from an earlier call.
            manifest.MachineScripts = new AppVManifest.MachineScriptsElement();
            while (xS.Read())
            {
                XmlNodeType nType = xS.NodeType;
                switch (nType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xS.Name))
                        {
                            case "MACHINESCRIPTS":
                                //do nothing ;  Just flags AppV started
                                break;
                            case "ADDPACKAGE":
                                // AddPackage and RemovePackage can appear only in the machine
                                // block.
                                manifest.MachineScripts.add = ParseScriptAdd(xS.ReadSubtree());
                                break;
                            case "REMOVEPACKAGE":
                                manifest.MachineScripts.remove = ParseScriptRemove(xS.ReadSubtree());
                                break;
                            case "PUBLISHPACKAGE":
                                // This is the same ParseScriptPublish used for the user block's
                                // PublishPackage.
                                manifest.MachineScripts.publish = ParseScriptPublish(xS.ReadSubtree());
                                break;
                            case "UNPUBLISHPACKAGE":
                                manifest.MachineScripts.unpublish = ParseScriptUnPublish(xS.ReadSubtree());
                                break;
                            default:
                                // Unknown elements are logged, and their children are visited by
                                // this loop.
                                Unknown4Debug(xS.Name);
                                ManifestDebugToLog(11, "AppXManifest:MachineScripts Unknown element=" + xS.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.Attribute:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.EndElement:
                        break;
                    default:
                        Unknown4DebugType(xS.NodeType.ToString());
                        break;
                }
            }
        }
        #endregion

        #region Script Specific Details
        /// <summary>
        /// Parses one PublishPackage script element into Script_Publish.scriptdetails. Path and
        /// Arguments are each passed to a small leaf parser through a subtree reader, and Wait goes
        /// to ParseScriptWait. Unpublish, Add, Remove, TerminateVirtualEnvironment and the two
        /// process parsers below repeat this shape, with extra cases for an attribute or an
        /// ApplicationId.
        /// </summary>
        public AppVManifest.Script_Publish ParseScriptPublish(XmlReader xS)
        {

            // The code writes to scriptdetails members directly and never creates scriptdetails,
            // so it relies on the object the constructor provides.
            AppVManifest.Script_Publish publish = new AppVManifest.Script_Publish();
            while (xS.Read())
            {
                XmlNodeType nType = xS.NodeType;
                switch (nType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xS.Name))
                        {
                            // The PublishPackage start tag carries nothing this method reads. No
                            // attributes are checked here, unlike the StartVirtualEnvironment and
                            // StartProcess elements.
                            case "PUBLISHPACKAGE":
                                //do nothing ;  Just flags AppV started
                                break;
                            case "PATH":
                                try
                                {
                                    // ParseScriptPath sees only this Path element and returns its
                                    // text, or null if it finds none. An exception is logged and
                                    // path keeps its earlier value.
                                    publish.scriptdetails.path = ParseScriptPath(xS.ReadSubtree());
                                }
                                catch (Exception ex)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:ScriptPublish.path ERR=" + ex.Message);
                                }
                                break;
                            case "ARGUMENTS":
                                try
                                {
                                    // Arguments is handled like Path but goes through
                                    // ParseScriptArguments.
                                    publish.scriptdetails.arguments = ParseScriptArguments(xS.ReadSubtree());
                                }
                                catch (Exception ex)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:ScriptPublish.arguments ERR=" + ex.Message);
                                }
                                break;
                            case "WAIT":
                                // Wait is not wrapped in try/catch, unlike Path and Arguments, so
                                // anything ParseScriptWait throws leaves this method and continues
                                // through ParseUserScripts or ParseMachineScripts.
                                publish.scriptdetails.wait = ParseScriptWait(xS.ReadSubtree());
                                break;
                            default:
                                Unknown4Debug(xS.Name);
                                ManifestDebugToLog(11, "AppXManifest:ScriptPublish Unknown element=" + xS.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.Attribute:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.EndElement:
                        break;
                    default:
                        Unknown4DebugType(xS.NodeType.ToString());
                        break;
                }
            }
            // Returned even when the element had no recognised children.
            return publish;
        }

        /// <summary>
        /// Same flow as ParseScriptPublish, for an UnpublishPackage element, filling
        /// Script_UnPublish.scriptdetails with Path, Arguments and Wait.
        /// </summary>
        public AppVManifest.Script_UnPublish ParseScriptUnPublish(XmlReader xS)
        {

            AppVManifest.Script_UnPublish unpublish = new AppVManifest.Script_UnPublish();
            while (xS.Read())
            {
                XmlNodeType nType = xS.NodeType;
                switch (nType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xS.Name))
                        {
                            case "UNPUBLISHPACKAGE":
                                //do nothing ;  Just flags AppV started
                                break;
                            case "PATH":
                                try
                                {
                                    // The Path text is read through its own subtree. A failure is
                                    // logged, and the path is left as it was.
                                    unpublish.scriptdetails.path = ParseScriptPath(xS.ReadSubtree());
                                }
                                catch (Exception ex)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:ScriptUnpublish.path ERR=" + ex.Message);
                                }
                                break;
                            case "ARGUMENTS":
                                try
                                {
                                    unpublish.scriptdetails.arguments = ParseScriptArguments(xS.ReadSubtree());
                                }
                                catch (Exception ex)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:ScriptUnpublish.arguments ERR=" + ex.Message);
                                }
                                break;
                            case "WAIT":
                                // This Wait read is also unguarded, so an exception from
                                // ParseScriptWait propagates.
                                unpublish.scriptdetails.wait = ParseScriptWait(xS.ReadSubtree());
                                break;
                            default:
                                Unknown4Debug(xS.Name);
                                ManifestDebugToLog(11, "AppXManifest:ScriptUnpublish Unknown element=" + xS.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.Attribute:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.EndElement:
                        break;
                    default:
                        Unknown4DebugType(xS.NodeType.ToString());
                        break;
                }
            }
            return unpublish;
        }

        /// <summary>
        /// Same flow as ParseScriptPublish, for an AddPackage element, called only from
        /// ParseMachineScripts.
        /// </summary>
        public AppVManifest.Script_Add ParseScriptAdd(XmlReader xS)
        {

            AppVManifest.Script_Add add = new AppVManifest.Script_Add();
            while (xS.Read())
            {
                XmlNodeType nType = xS.NodeType;
                switch (nType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xS.Name))
                        {
                            case "ADDPACKAGE":
                                //do nothing ;  Just flags AppV started
                                break;
                            case "PATH":
                                try
                                {
                                    // Path and Arguments read failures are logged; the matching
                                    // field is left unchanged.
                                    add.scriptdetails.path = ParseScriptPath(xS.ReadSubtree());
                                }
                                catch (Exception ex)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:ScriptAdd.path ERR=" + ex.Message);
                                }
                                break;
                            case "ARGUMENTS":
                                try
                                {
                                    add.scriptdetails.arguments = ParseScriptArguments(xS.ReadSubtree());
                                }
                                catch (Exception ex)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:ScriptAdd.arguments ERR=" + ex.Message);
                                }
                                break;
                            case "WAIT":
                                // An exception from ParseScriptWait propagates out of this method.
                                add.scriptdetails.wait = ParseScriptWait(xS.ReadSubtree());
                                break;
                            default:
                                Unknown4Debug(xS.Name);
                                ManifestDebugToLog(11, "AppXManifest:ScriptAdd Unknown element=" + xS.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.Attribute:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.EndElement:
                        break;
                    default:
                        Unknown4DebugType(xS.NodeType.ToString());
                        break;
                }
            }
            return add;
        }

        /// <summary>
        /// Same flow as ParseScriptPublish, for a RemovePackage element, called only from
        /// ParseMachineScripts.
        /// </summary>
        public AppVManifest.Script_Remove ParseScriptRemove(XmlReader xS)
        {

            AppVManifest.Script_Remove remove = new AppVManifest.Script_Remove();
            while (xS.Read())
            {
                XmlNodeType nType = xS.NodeType;
                switch (nType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xS.Name))
                        {
                            case "REMOVEPACKAGE":
                                //do nothing ;  Just flags AppV started
                                break;
                            case "PATH":
                                try
                                {
                                    // A failure while reading Path is logged, and the path keeps
                                    // its earlier value.
                                    remove.scriptdetails.path = ParseScriptPath(xS.ReadSubtree());
                                }
                                catch (Exception ex)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:ScriptRemove.path ERR=" + ex.Message);
                                }
                                break;
                            case "ARGUMENTS":
                                try
                                {
                                    remove.scriptdetails.arguments = ParseScriptArguments(xS.ReadSubtree());
                                }
                                catch (Exception ex)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:ScriptRemove.arguments ERR=" + ex.Message);
                                }
                                break;
                            case "WAIT":
                                // The Wait read is unguarded here as in the other script parsers.
                                remove.scriptdetails.wait = ParseScriptWait(xS.ReadSubtree());
                                break;
                            default:
                                Unknown4Debug(xS.Name);
                                ManifestDebugToLog(11, "AppXManifest:ScriptRemove Unknown element=" + xS.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.Attribute:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.EndElement:
                        break;
                    default:
                        Unknown4DebugType(xS.NodeType.ToString());
                        break;
                }
            }
            return remove;
        }

        /// <summary>
        /// Parses a StartVirtualEnvironment element. Besides Path, Arguments and Wait, it reads a
        /// RunInVirtualEnvironment flag from the element's own attributes.
        /// </summary>
        public AppVManifest.Script_StartVirtualEnvironment ParseScriptStartVirtualEnvironment(XmlReader xS)
        {

            AppVManifest.Script_StartVirtualEnvironment startVE = new AppVManifest.Script_StartVirtualEnvironment();
            while (xS.Read())
            {
                XmlNodeType nType = xS.NodeType;
                switch (nType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xS.Name))
                        {
                            case "STARTVIRTUALENVIRONMENT":
                                // The attribute is read while the reader is still on the start
                                // tag. Once Read moves to a child, the element's attributes are
                                // out of reach.
                                if (xS.HasAttributes)
                                {
                                    try
                                    {
                                        // GetAttribute matches the attribute name exactly,
                                        // including case. Convert.ToBoolean accepts "true" or
                                        // "false" in any case and returns false for a missing
                                        // (null) attribute. Example:
                                        // RunInVirtualEnvironment="True" gives true. A value of
                                        // "1" throws FormatException, which the catch below turns
                                        // into false.
                                        startVE.scriptdetails.runinvirtualenvironment = Convert.ToBoolean(xS.GetAttribute("RunInVirtualEnvironment"));
                                    }
                                    catch
                                    {
                                        // Any value that cannot be converted counts as false, and
                                        // nothing is logged.
                                        startVE.scriptdetails.runinvirtualenvironment = false;
                                    }
                                }
                                break;
                            case "PATH":
                                try
                                {
                                    // Path and Arguments are read through subtrees, as in
                                    // ParseScriptPublish.
                                    startVE.scriptdetails.path = ParseScriptPath(xS.ReadSubtree());
                                }
                                catch (Exception ex)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:ScriptStartVirtualEnvironment.path ERR=" + ex.Message);
                                }
                                break;
                            case "ARGUMENTS":
                                try
                                {
                                    startVE.scriptdetails.arguments = ParseScriptArguments(xS.ReadSubtree());
                                }
                                catch (Exception ex)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:ScriptStartVirtualEnvironment.arguments ERR=" + ex.Message);
                                }
                                break;
                            case "WAIT":
                                // An exception from ParseScriptWait propagates out of this method.
                                startVE.scriptdetails.wait = ParseScriptWait(xS.ReadSubtree());
                                break;
                            default:
                                Unknown4Debug(xS.Name);
                                ManifestDebugToLog(11, "AppXManifest:ScriptStartVirtualEnvironment Unknown element=" + xS.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.Attribute:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.EndElement:
                        break;
                    default:
                        Unknown4DebugType(xS.NodeType.ToString());
                        break;
                }
            }
            return startVE;
        }

        /// <summary>
        /// Same flow as ParseScriptPublish, for a TerminateVirtualEnvironment element.
        /// </summary>
        public AppVManifest.Script_TerminateVirtualEnvironment ParseScriptTerminateVirtualEnvironment(XmlReader xS)
        {

            AppVManifest.Script_TerminateVirtualEnvironment tailVE = new AppVManifest.Script_TerminateVirtualEnvironment();
            while (xS.Read())
            {
                XmlNodeType nType = xS.NodeType;
                switch (nType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xS.Name))
                        {
                            // Unlike the start element, this start tag's attributes are not read,
                            // so any RunInVirtualEnvironment attribute here is ignored.
                            case "TERMINATEVIRTUALENVIRONMENT":
                                break;
                            case "PATH":
                                try
                                {
                                    // A failure while reading Path is logged, and the path keeps
                                    // its earlier value.
                                    tailVE.scriptdetails.path = ParseScriptPath(xS.ReadSubtree());
                                }
                                catch (Exception ex)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:ParseScriptTerminateVirtualEnvironment.path ERR=" + ex.Message);
                                }
                                break;
                            case "ARGUMENTS":
                                try
                                {
                                    tailVE.scriptdetails.arguments = ParseScriptArguments(xS.ReadSubtree());
                                }
                                catch (Exception ex)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:ParseScriptTerminateVirtualEnvironment.arguments ERR=" + ex.Message);
                                }
                                break;
                            case "WAIT":
                                // The Wait read has no try/catch here either.
                                tailVE.scriptdetails.wait = ParseScriptWait(xS.ReadSubtree());
                                break;
                            default:
                                Unknown4Debug(xS.Name);
                                ManifestDebugToLog(11, "AppXManifest:ParseScriptTerminateVirtualEnvironment Unknown element=" + xS.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.Attribute:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.EndElement:
                        break;
                    default:
                        Unknown4DebugType(xS.NodeType.ToString());
                        break;
                }
            }
            return tailVE;
        }

        /// <summary>
        /// Parses a StartProcess element. It reads the RunInVirtualEnvironment attribute, Path,
        /// Arguments and Wait like ParseScriptStartVirtualEnvironment, and also reads an
        /// ApplicationId child.
        /// </summary>
        public AppVManifest.Script_StartProcess ParseScriptStartProcess(XmlReader xS)
        {
            AppVManifest.Script_StartProcess startP = new AppVManifest.Script_StartProcess();
            while (xS.Read())
            {
                XmlNodeType nType = xS.NodeType;
                switch (nType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xS.Name))
                        {
                            case "STARTPROCESS":
                                // The flag is taken from the start tag before the loop moves into
                                // the children. Without attributes, the flag keeps its default.
                                if (xS.HasAttributes)
                                {
                                    try
                                    {
                                        // A missing attribute converts to false, "true" and
                                        // "false" are accepted in any case, and any other text
                                        // throws and falls back to false below.
                                        startP.scriptdetails.runinvirtualenvironment = Convert.ToBoolean(xS.GetAttribute("RunInVirtualEnvironment"));
                                    }
                                    catch
                                    {
                                        startP.scriptdetails.runinvirtualenvironment = false;
                                    }
                                }
                                break;
                            case "PATH":
                                try
                                {
                                    startP.scriptdetails.path = ParseScriptPath(xS.ReadSubtree());
                                }
                                catch (Exception ex)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:ScriptStartProcess.path ERR=" + ex.Message);
                                }
                                break;
                            case "ARGUMENTS":
                                try
                                {
                                    startP.scriptdetails.arguments = ParseScriptArguments(xS.ReadSubtree());
                                }
                                catch (Exception ex)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:ScriptStartProcess.arguments ERR=" + ex.Message);
                                }
                                break;
                            case "APPLICATIONID":
                                try
                                {
                                    // ApplicationId is read through its own subtree by
                                    // ParseScriptApplicationId. A failure is logged and the field
                                    // is left unchanged.
                                    startP.scriptdetails.applicationid = ParseScriptApplicationId(xS.ReadSubtree());
                                }
                                catch (Exception ex)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:ScriptStartProcess.applicationid ERR=" + ex.Message);
                                }
                                break;
                            case "WAIT":
                                // An exception from ParseScriptWait propagates out of this method.
                                startP.scriptdetails.wait = ParseScriptWait(xS.ReadSubtree());
                                break;
                            default:
                                Unknown4Debug(xS.Name);
                                ManifestDebugToLog(11, "AppXManifest:ScriptStartProcess Unknown element=" + xS.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.Attribute:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.EndElement:
                        break;
                    default:
                        Unknown4DebugType(xS.NodeType.ToString());
                        break;
                }
            }
            return startP;
        }

        /// <summary>
        /// Parses an ExitProcess element into Path, Arguments, ApplicationId and Wait. Unlike
        /// StartProcess, its attributes are not read.
        /// </summary>
        public AppVManifest.Script_ExitProcess ParseScriptExitProcess(XmlReader xS)
        {

            AppVManifest.Script_ExitProcess endP = new AppVManifest.Script_ExitProcess();
            while (xS.Read())
            {
                XmlNodeType nType = xS.NodeType;
                switch (nType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xS.Name))
                        {
                            // The start tag is only stepped over. A RunInVirtualEnvironment
                            // attribute here is not read.
                            case "EXITPROCESS":
                                //do nothing ;  Just flags state
                                break;
                            case "PATH":
                                try
                                {
                                    endP.scriptdetails.path = ParseScriptPath(xS.ReadSubtree());
                                }
                                catch (Exception ex)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:ParseScriptExitProcess.path ERR=" + ex.Message);
                                }
                                break;
                            case "ARGUMENTS":
                                try
                                {
                                    endP.scriptdetails.arguments = ParseScriptArguments(xS.ReadSubtree());
                                }
                                catch (Exception ex)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:ParseScriptExitProcess.arguments ERR=" + ex.Message);
                                }
                                break;
                            case "APPLICATIONID":
                                try
                                {
                                    // ApplicationId is read through its own subtree, the same way
                                    // as in ParseScriptStartProcess.
                                    endP.scriptdetails.applicationid = ParseScriptApplicationId(xS.ReadSubtree());
                                }
                                catch (Exception ex)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:ScriptStartProcess.applicationid ERR=" + ex.Message);
                                }
                                break;
                            case "WAIT":
                                // The Wait read is unguarded, like in the other script parsers.
                                endP.scriptdetails.wait = ParseScriptWait(xS.ReadSubtree());
                                break;
                            default:
                                Unknown4Debug(xS.Name);
                                ManifestDebugToLog(11, "AppXManifest:ParseScriptExitProcess Unknown element=" + xS.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.Attribute:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.EndElement:
                        break;
                    default:
                        Unknown4DebugType(xS.NodeType.ToString());
                        break;
                }
            }
            return endP;
        }

        /// <summary>
        /// Returns the text of the single Path element that the subtree reader covers. The first
        /// Read lands on the Path start tag itself, which is why the case list includes PATH.
        /// </summary>
        public string ParseScriptPath(XmlReader xS)
        {
            // Stays null when the subtree has no Path element or its content cannot be read as
            // text.
            string temp = null;
            while (xS.Read())
            {
                XmlNodeType nType = xS.NodeType;
                switch (nType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xS.Name))
                        {
                            case "PATH":
                                try
                                {
                                    // Reads the text and moves past the end tag, which is the last
                                    // node of the subtree, so the next Read returns false and the
                                    // loop ends.
                                    temp = xS.ReadElementContentAsString();
                                }
                                catch (Exception ex)
                                {
                                    // Fails when Path contains child elements, for example. The
                                    // failure is logged, and the method then returns null.
                                    ManifestDebugToLog(10, "AppXManifest:Script Path ERR=" + ex.Message);
                                }
                                break;
                            default:
                                // A subtree that starts on another element is logged here. Its
                                // text is not captured.
                                Unknown4Debug(xS.Name);
                                ManifestDebugToLog(11, "AppXManifest:ScriptPath Unknown element=" + xS.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.Attribute:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.EndElement:
                        break;
                    default:
                        Unknown4DebugType(xS.NodeType.ToString());
                        break;
                }
            }
            // The caller stores this value even when it is null.
            return temp;
        }

        /// <summary>
        /// Returns the text of the Arguments element the subtree reader covers, using the same
        /// steps as ParseScriptPath.
        /// </summary>
        public string ParseScriptArguments(XmlReader xS)
        {
            string temp = null;
            while (xS.Read())
            {
                XmlNodeType nType = xS.NodeType;
                switch (nType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xS.Name))
                        {
                            case "ARGUMENTS":
                                try
                                {
                                    // The whole content is stored as one string, with no splitting
                                    // into separate arguments.
                                    temp = xS.ReadElementContentAsString();
                                }
                                catch (Exception ex)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:Script Arguments ERR=" + ex.Message);
                                }
                                break;
                            default:
                                Unknown4Debug(xS.Name);
                                ManifestDebugToLog(11, "AppXManifest:ScriptArguments Unknown element=" + xS.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.Attribute:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.EndElement:
                        break;
                    default:
                        Unknown4DebugType(xS.NodeType.ToString());
                        break;
                }
            }
            // Null when no readable Arguments text was found.
            return temp;
        }

        /// <summary>
        /// Returns the text of the ApplicationId element the subtree reader covers. The same steps
        /// as ParseScriptPath are used; ParseScriptStartProcess and ParseScriptExitProcess are the
        /// callers.
        /// </summary>
        public string ParseScriptApplicationId(XmlReader xS)
        {

            string temp = null;
            while (xS.Read())
            {
                XmlNodeType nType = xS.NodeType;
                switch (nType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xS.Name))
                        {
                            case "APPLICATIONID":
                                try
                                {
                                    // The value is kept as raw text, with no format check.
                                    temp = xS.ReadElementContentAsString();
                                }
                                catch (Exception ex)
                                {
                                    ManifestDebugToLog(10, "AppXManifest:Script ApplicationId ERR=" + ex.Message);
                                }
                                break;
                            default:
                                Unknown4Debug(xS.Name);
                                ManifestDebugToLog(11, "AppXManifest:Script ApplicationId Unknown element=" + xS.Name);
                                break;
                        }
                        break;
                    case XmlNodeType.Attribute:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.EndElement:
                        break;
                    default:
                        Unknown4DebugType(xS.NodeType.ToString());
                        break;
                }
            }
            // Null when the element was missing or its content could not be read as text.
            return temp;
        }
        #endregion

    }
}
