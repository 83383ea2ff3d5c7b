/*
 * Turns the shell-extension and browser-plugin parts of a package manifest into AppVManifest
 * objects, using a forward-only XmlReader. Each parser gets a reader over one element's subtree,
 * skips that element when the first Read lands on it, and sends each known child to a nested
 * parser through ReadSubtree. The shell-extension handler parsers all lead into
 * ParseAShellExRegistration, then ParseAShellExRegHandler, then ParseAShellExHandlerClasses. Those
 * parsers catch exceptions, log them and return what they have filled so far. The browser-plugin
 * chain (ParseABrowserPlugin, ParseThisBPL, ProcessABPLRegistration) has no handler of its own, so
 * its exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Media.Effects;

namespace AppV_Manage
{
    public partial class AppXManifest
    {
        /// <summary>
        /// Builds a column handler from a reader over one shell-extension element and sets only its
        /// registration and com fields. Every handler parser below follows this same loop and
        /// differs only in result type and log text. The reader is read node by node until its
        /// subtree ends. Elements are matched by the ElementStripAndUpper result, and known
        /// children go to their own parsers. Unknown elements and unexpected node types are
        /// recorded and skipped over. The result is returned even when nothing matched.
        /// </summary>
        private AppVManifest.ShellExtension_ColumnHandler ParseAColumnHandler(XmlReader xH)
        {
            // Created before the loop so a partly filled or empty handler can still be returned
            // after an exception or when no known child appears.
            AppVManifest.ShellExtension_ColumnHandler columnH = new AppVManifest.ShellExtension_ColumnHandler();

            // One try covers the whole loop. An exception from the reader or from a child parser
            // ends the parse here instead of reaching the caller.
            try
            {
                // Read returns false once the subtree reader passes the end of its root element,
                // and that ends the loop.
                while (xH.Read())
                {
                    switch (xH.NodeType)
                    {
                        case XmlNodeType.Element:
                            // The helper's result is compared with upper-case literals, so a name
                            // reaches a case only if the helper turns it into that exact string.
                            switch (ElementStripAndUpper(xH.Name))
                            {
                                // This is expected to be the subtree's root, met on the first
                                // Read. It carries no data itself, so the loop goes on to its
                                // children.
                                case "SHELLEXTENSION":
                                    break;

                                case "REGISTRATION":
                                    // ReadSubtree gives the child parser a reader limited to this
                                    // Registration element. That parser reads to the end of the
                                    // element, so this loop resumes after it. A second
                                    // Registration would overwrite the first.
                                    columnH.registration = ParseAShellExRegistration(xH.ReadSubtree());
                                    break;
                                case "COM":
                                    // Same pattern for the COM child. Registration and com are
                                    // independent, so either can be missing while the other is
                                    // filled.
                                    columnH.com = ParseAComObject(xH.ReadSubtree());
                                    break;
                                default:
                                    // An unknown element is only recorded, not skipped as a block.
                                    // Its own children are read by this same loop and can be
                                    // logged as unknown too.
                                    Unknown4Debug(xH.Name);
                                    ManifestDebugToLog(11, "AppXManifest:Extensions.ColumnHandler Unknown element=" + xH.Name);
                                    break;
                            }
                            break;

                        case XmlNodeType.Attribute:
                            break;

                        // Whitespace reaches this case only when the reader is set to report it.
                        // It carries nothing to store.
                        case XmlNodeType.Whitespace:
                            break;

                        // End tags close elements whose content is already handled, so they are
                        // passed over.
                        case XmlNodeType.EndElement:
                            break;

                        default:
                            // Text, comments and other node types are recorded by type name only,
                            // with no log line. Text placed directly inside the handler element
                            // ends up here.
                            Unknown4DebugType(xH.NodeType.ToString());
                            break;
                    }
                }
            }
            catch (Exception errmsg)
            {
                // Level 10 is used for caught exceptions and level 11 for unknown elements, as
                // throughout this file. Only the message is logged.
                ManifestDebugToLog(10, "AppXManifest:ColumnHandler ERR=" + errmsg.Message);
            }
            // Returned on both the normal and the exception path.
            return columnH;
        }

        /// <summary>
        /// Same read loop as ParseAColumnHandler, filling a context-menu handler instead.
        /// </summary>
        private AppVManifest.ShellExtension_ContextMenuHandler ParseAContextMenuHandler(XmlReader xH)
        {
            // Fields stay at their type defaults when the element has no Registration or COM
            // child.
            AppVManifest.ShellExtension_ContextMenuHandler contMH = new AppVManifest.ShellExtension_ContextMenuHandler();

            try
            {
                while (xH.Read())
                {
                    switch (xH.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (ElementStripAndUpper(xH.Name))
                            {
                                case "SHELLEXTENSION":
                                    break;

                                case "REGISTRATION":
                                    // The registration chain is shared by all handler kinds, so a
                                    // change in ParseAShellExRegistration affects every one of
                                    // them.
                                    contMH.registration = ParseAShellExRegistration(xH.ReadSubtree());
                                    break;
                                case "COM":
                                    contMH.com = ParseAComObject(xH.ReadSubtree());
                                    break;
                                default:
                                    Unknown4Debug(xH.Name);
                                    ManifestDebugToLog(11, "AppXManifest:Extensions.ContextMenuHandler Unknown element=" + xH.Name);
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
                            Unknown4DebugType(xH.NodeType.ToString());
                            break;
                    }
                }
            }
            catch (Exception errmsg)
            {
                // The log label names the handler kind, which tells which parser failed.
                ManifestDebugToLog(10, "AppXManifest:ContextMenuHandler ERR=" + errmsg.Message);
            }
            return contMH;
        }

        /// <summary>
        /// Same read loop as ParseAColumnHandler, producing a copy-hook handler.
        /// </summary>
        private AppVManifest.ShellExtension_CopyHookHandler ParseACopyHookHandler(XmlReader xH)
        {
            AppVManifest.ShellExtension_CopyHookHandler chookH = new AppVManifest.ShellExtension_CopyHookHandler();

            try
            {
                while (xH.Read())
                {
                    switch (xH.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (ElementStripAndUpper(xH.Name))
                            {
                                case "SHELLEXTENSION":
                                    break;
                                case "REGISTRATION":
                                    // Registration and COM may come in either order, because each
                                    // case assigns its own field.
                                    chookH.registration = ParseAShellExRegistration(xH.ReadSubtree());
                                    break;
                                case "COM":
                                    chookH.com = ParseAComObject(xH.ReadSubtree());
                                    break;
                                default:
                                    Unknown4Debug(xH.Name);
                                    ManifestDebugToLog(11, "AppXManifest:Extensions.CopyHookHandler Unknown element=" + xH.Name);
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
                            Unknown4DebugType(xH.NodeType.ToString());
                            break;
                    }
                }
            }
            catch (Exception errmsg)
            {
                // On failure the handler comes back with whatever was assigned before the
                // exception.
                ManifestDebugToLog(10, "AppXManifest:CopyHookHandler ERR=" + errmsg.Message);
            }
            return chookH;
        }

        /// <summary>
        /// Same read loop as ParseAColumnHandler, producing a data-object handler.
        /// </summary>
        private AppVManifest.ShellExtension_DataObjectHandler ParseADataObjectHandler(XmlReader xH)
        {
            AppVManifest.ShellExtension_DataObjectHandler dobjH = new AppVManifest.ShellExtension_DataObjectHandler();

            try
            {
                while (xH.Read())
                {
                    switch (xH.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (ElementStripAndUpper(xH.Name))
                            {
                                case "SHELLEXTENSION":
                                    break;
                                case "REGISTRATION":
                                    dobjH.registration = ParseAShellExRegistration(xH.ReadSubtree());
                                    break;
                                case "COM":
                                    // If ParseAComObject throws instead of catching, control jumps
                                    // to the catch below and later siblings are not read.
                                    dobjH.com = ParseAComObject(xH.ReadSubtree());
                                    break;
                                default:
                                    Unknown4Debug(xH.Name);
                                    ManifestDebugToLog(11, "AppXManifest:Extensions.DataObjectHandler Unknown element=" + xH.Name);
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
                            Unknown4DebugType(xH.NodeType.ToString());
                            break;
                    }
                }
            }
            catch (Exception errmsg)
            {
                // This log label is spelled DateObjectHandler, so log searches must use that exact
                // text.
                ManifestDebugToLog(10, "AppXManifest:DateObjectHandler ERR=" + errmsg.Message);
            }
            return dobjH;
        }

        /// <summary>
        /// Same read loop as ParseAColumnHandler, producing a drag-and-drop handler.
        /// </summary>
        private AppVManifest.ShellExtension_DragAndDropHandler ParseADragAndDropHandler(XmlReader xH)
        {
            AppVManifest.ShellExtension_DragAndDropHandler ddH = new AppVManifest.ShellExtension_DragAndDropHandler();

            try
            {
                while (xH.Read())
                {
                    switch (xH.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (ElementStripAndUpper(xH.Name))
                            {
                                case "SHELLEXTENSION":
                                    break;
                                case "REGISTRATION":
                                    // The nested parser logs its own failures, so an error inside
                                    // Registration normally appears under ShellExRegistration
                                    // rather than here.
                                    ddH.registration = ParseAShellExRegistration(xH.ReadSubtree());
                                    break;
                                case "COM":
                                    ddH.com = ParseAComObject(xH.ReadSubtree());
                                    break;
                                default:
                                    Unknown4Debug(xH.Name);
                                    ManifestDebugToLog(11, "AppXManifest:Extensions.DragAndDropHandler Unknown element=" + xH.Name);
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
                            Unknown4DebugType(xH.NodeType.ToString());
                            break;
                    }
                }
            }
            catch (Exception errmsg)
            {
                // The log label here is DragDropHandler, shorter than the method name.
                ManifestDebugToLog(10, "AppXManifest:DragDropHandler ERR=" + errmsg.Message);
            }
            return ddH;
        }

        /// <summary>
        /// Same read loop as ParseAColumnHandler, producing a drop-target handler.
        /// </summary>
        private AppVManifest.ShellExtension_DropTargetHandler ParseADropTargetHandler(XmlReader xH)
        {
            AppVManifest.ShellExtension_DropTargetHandler dtgH = new AppVManifest.ShellExtension_DropTargetHandler();

            try
            {
                while (xH.Read())
                {
                    switch (xH.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (ElementStripAndUpper(xH.Name))
                            {
                                case "SHELLEXTENSION":
                                    break;
                                case "REGISTRATION":
                                    // A manifest with two Registration children keeps only the
                                    // last one.
                                    dtgH.registration = ParseAShellExRegistration(xH.ReadSubtree());
                                    break;
                                case "COM":
                                    dtgH.com = ParseAComObject(xH.ReadSubtree());
                                    break;
                                default:
                                    Unknown4Debug(xH.Name);
                                    ManifestDebugToLog(11, "AppXManifest:Extensions.DropTargetHandler Unknown element=" + xH.Name);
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
                            Unknown4DebugType(xH.NodeType.ToString());
                            break;
                    }
                }
            }
            catch (Exception errmsg)
            {
                // Any exception ends the loop early, and the partly filled handler is returned.
                ManifestDebugToLog(10, "AppXManifest:DropTargetHandler ERR=" + errmsg.Message);
            }
            return dtgH;
        }

        /// <summary>
        /// Same read loop as ParseAColumnHandler, producing an icon handler.
        /// </summary>
        private AppVManifest.ShellExtension_IconHandler ParseAnIconHandler(XmlReader xH)
        {
            AppVManifest.ShellExtension_IconHandler ihd = new AppVManifest.ShellExtension_IconHandler();

            try
            {
                while (xH.Read())
                {
                    switch (xH.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (ElementStripAndUpper(xH.Name))
                            {
                                case "SHELLEXTENSION":
                                    break;
                                case "REGISTRATION":
                                    ihd.registration = ParseAShellExRegistration(xH.ReadSubtree());
                                    break;
                                case "COM":
                                    // COM content is parsed by ParseAComObject, shared with every
                                    // other handler kind and with browser plugins.
                                    ihd.com = ParseAComObject(xH.ReadSubtree());
                                    break;
                                default:
                                    Unknown4Debug(xH.Name);
                                    ManifestDebugToLog(11, "AppXManifest:Extensions.IconHandler Unknown element=" + xH.Name);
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
                            Unknown4DebugType(xH.NodeType.ToString());
                            break;
                    }
                }

            }
            catch (Exception errmsg)
            {
                // Logged at level 10 like every caught exception in the shell-extension parsers.
                ManifestDebugToLog(10, "AppXManifest:IconHandler ERR=" + errmsg.Message);
            }
            return ihd;
        }

        /// <summary>
        /// Same read loop as ParseAColumnHandler, producing an icon-overlay handler.
        /// </summary>
        private AppVManifest.ShellExtension_IconOverlayHandler ParseAnIconOverlayHandler(XmlReader xH)
        {
            AppVManifest.ShellExtension_IconOverlayHandler iohd = new AppVManifest.ShellExtension_IconOverlayHandler();

            try
            {
                while (xH.Read())
                {
                    switch (xH.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (ElementStripAndUpper(xH.Name))
                            {
                                case "SHELLEXTENSION":
                                    break;
                                case "REGISTRATION":
                                    // The registration parser skips an IconOverlayHandler child
                                    // without keeping it, so only the ShellExtensionHandler part
                                    // of this registration is stored.
                                    iohd.registration = ParseAShellExRegistration(xH.ReadSubtree());
                                    break;
                                case "COM":
                                    iohd.com = ParseAComObject(xH.ReadSubtree());
                                    break;
                                default:
                                    Unknown4Debug(xH.Name);
                                    ManifestDebugToLog(11, "AppXManifest:Extensions.IconOverlayHandler Unknown element=" + xH.Name);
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
                            Unknown4DebugType(xH.NodeType.ToString());
                            break;
                    }
                }
            }
            catch (Exception errmsg)
            {
                // The message is the only detail kept from the exception.
                ManifestDebugToLog(10, "AppXManifest:IconOverlayHandler ERR=" + errmsg.Message);
            }
            return iohd;
        }

        /// <summary>
        /// Same read loop as ParseAColumnHandler, producing an image handler.
        /// </summary>
        private AppVManifest.ShellExtension_ImageHandler ParseAnImageHandler(XmlReader xH)
        {
            AppVManifest.ShellExtension_ImageHandler imghd = new AppVManifest.ShellExtension_ImageHandler();

            try
            {
                while (xH.Read())
                {
                    switch (xH.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (ElementStripAndUpper(xH.Name))
                            {
                                case "SHELLEXTENSION":
                                    break;
                                case "REGISTRATION":
                                    imghd.registration = ParseAShellExRegistration(xH.ReadSubtree());
                                    break;
                                case "COM":
                                    // Assigned directly, so a second COM element replaces the
                                    // first.
                                    imghd.com = ParseAComObject(xH.ReadSubtree());
                                    break;
                                default:
                                    Unknown4Debug(xH.Name);
                                    ManifestDebugToLog(11, "AppXManifest:Extensions.ImageHandler Unknown element=" + xH.Name);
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
                            Unknown4DebugType(xH.NodeType.ToString());
                            break;
                    }
                }
            }
            catch (Exception errmsg)
            {
                // A failure leaves the handler with whatever was set before it.
                ManifestDebugToLog(10, "AppXManifest:ImageHandler ERR=" + errmsg.Message);
            }
            return imghd;
        }

        /// <summary>
        /// Same read loop as ParseAColumnHandler, producing an info-tip handler.
        /// </summary>
        private AppVManifest.ShellExtension_InfoTipHandler ParseAInfoTipHandler(XmlReader xH)
        {
            AppVManifest.ShellExtension_InfoTipHandler iftipH = new AppVManifest.ShellExtension_InfoTipHandler();

            try
            {
                while (xH.Read())
                {
                    switch (xH.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (ElementStripAndUpper(xH.Name))
                            {
                                case "SHELLEXTENSION":
                                    break;
                                case "REGISTRATION":
                                    iftipH.registration = ParseAShellExRegistration(xH.ReadSubtree());
                                    break;
                                case "COM":
                                    iftipH.com = ParseAComObject(xH.ReadSubtree());
                                    break;
                                default:
                                    Unknown4Debug(xH.Name);
                                    // Logged as InfotipHandler with a lower-case t, unlike the
                                    // method name.
                                    ManifestDebugToLog(11, "AppXManifest:Extensions.InfotipHandler Unknown element=" + xH.Name);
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
                            Unknown4DebugType(xH.NodeType.ToString());
                            break;
                    }
                }
            }
            catch (Exception errmsg)
            {
                // The partly built handler is returned after logging.
                ManifestDebugToLog(10, "AppXManifest:InfoTipHandler ERR=" + errmsg.Message);
            }
            return iftipH;
        }

        /// <summary>
        /// Same read loop as ParseAColumnHandler, producing a property-sheet handler.
        /// </summary>
        private AppVManifest.ShellExtension_PropertySheetHandler ParseAPropertySheetHandler(XmlReader xH)
        {
            AppVManifest.ShellExtension_PropertySheetHandler prpsHD = new AppVManifest.ShellExtension_PropertySheetHandler();

            try
            {
                while (xH.Read())
                {
                    switch (xH.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (ElementStripAndUpper(xH.Name))
                            {
                                case "SHELLEXTENSION":
                                    break;
                                case "REGISTRATION":
                                    // The child parser receives only this Registration subtree, so
                                    // it cannot read past the element.
                                    prpsHD.registration = ParseAShellExRegistration(xH.ReadSubtree());
                                    break;
                                case "COM":
                                    prpsHD.com = ParseAComObject(xH.ReadSubtree());
                                    break;
                                default:
                                    Unknown4Debug(xH.Name);
                                    ManifestDebugToLog(11, "AppXManifest:Extensions.PropertySheetHandler Unknown element=" + xH.Name);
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
                            Unknown4DebugType(xH.NodeType.ToString());
                            break;
                    }
                }
            }
            catch (Exception errmsg)
            {
                // Any reader error inside the subtree ends up here.
                ManifestDebugToLog(10, "AppXManifest:PropertySheetHandler ERR=" + errmsg.Message);
            }
            return prpsHD;
        }

        /// <summary>
        /// Same read loop as ParseAColumnHandler, producing a thumbnail-image handler.
        /// </summary>
        private AppVManifest.ShellExtension_ThumbNailImageHandler ParseAThumbNailImageHandler(XmlReader xH)
        {
            AppVManifest.ShellExtension_ThumbNailImageHandler thumbH = new AppVManifest.ShellExtension_ThumbNailImageHandler();

            try
            {
                while (xH.Read())
                {
                    switch (xH.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (ElementStripAndUpper(xH.Name))
                            {
                                case "SHELLEXTENSION":
                                    break;
                                case "REGISTRATION":
                                    thumbH.registration = ParseAShellExRegistration(xH.ReadSubtree());
                                    break;
                                case "COM":
                                    thumbH.com = ParseAComObject(xH.ReadSubtree());
                                    break;
                                default:
                                    Unknown4Debug(xH.Name);
                                    // Unknown children are logged, and their descendants are read
                                    // by this loop.
                                    ManifestDebugToLog(11, "AppXManifest:Extensions.ThumbNailImageHandler Unknown element=" + xH.Name);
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
                            Unknown4DebugType(xH.NodeType.ToString());
                            break;
                    }
                }
            }
            catch (Exception errmsg)
            {
                // The log label is spelled ThumbnailImageHandler, with a lower-case n.
                ManifestDebugToLog(10, "AppXManifest:ThumbnailImageHandler ERR=" + errmsg.Message);
            }
            return thumbH;
        }

        /// <summary>
        /// Same read loop as ParseAColumnHandler, producing a ShellLinkAnsi handler.
        /// </summary>
        private AppVManifest.ShellExtension_ShellLinkAnsiHandler ParseAShellLinkAnsiHandler(XmlReader xH)
        {
            AppVManifest.ShellExtension_ShellLinkAnsiHandler shllansiH = new AppVManifest.ShellExtension_ShellLinkAnsiHandler();

            try
            {
                while (xH.Read())
                {
                    switch (xH.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (ElementStripAndUpper(xH.Name))
                            {
                                case "SHELLEXTENSION":
                                    break;
                                case "REGISTRATION":
                                    shllansiH.registration = ParseAShellExRegistration(xH.ReadSubtree());
                                    break;
                                case "COM":
                                    // Same COM parsing as the other handler kinds.
                                    shllansiH.com = ParseAComObject(xH.ReadSubtree());
                                    break;
                                default:
                                    Unknown4Debug(xH.Name);
                                    ManifestDebugToLog(11, "AppXManifest:Extensions.ShellLinkAnsiHandler Unknown element=" + xH.Name);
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
                            Unknown4DebugType(xH.NodeType.ToString());
                            break;
                    }
                }
            }
            catch (Exception errmsg)
            {
                ManifestDebugToLog(10, "AppXManifest:ShellLinkAnsiHandler ERR=" + errmsg.Message);
            }
            // Returned whether or not an exception was caught.
            return shllansiH;
        }

        /// <summary>
        /// Same read loop as ParseAColumnHandler, producing a shell-link handler.
        /// </summary>
        private AppVManifest.ShellExtension_ShellLinkHandler ParseAShellLinkHandler(XmlReader xH)
        {
            AppVManifest.ShellExtension_ShellLinkHandler shllH = new AppVManifest.ShellExtension_ShellLinkHandler();

            try
            {
                while (xH.Read())
                {
                    switch (xH.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (ElementStripAndUpper(xH.Name))
                            {
                                case "SHELLEXTENSION":
                                    break;
                                case "REGISTRATION":
                                    // Registration and COM each fill their own field, in any
                                    // order.
                                    shllH.registration = ParseAShellExRegistration(xH.ReadSubtree());
                                    break;
                                case "COM":
                                    shllH.com = ParseAComObject(xH.ReadSubtree());
                                    break;
                                default:
                                    Unknown4Debug(xH.Name);
                                    ManifestDebugToLog(11, "AppXManifest:Extensions.ShellLinkHandler Unknown element=" + xH.Name);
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
                            Unknown4DebugType(xH.NodeType.ToString());
                            break;
                    }
                }
            }
            catch (Exception errmsg)
            {
                ManifestDebugToLog(10, "AppXManifest:ShellLinkHandler ERR=" + errmsg.Message);
            }
            // Returned with default fields if no known child was found.
            return shllH;
        }

        /// <summary>
        /// Reads one Registration element, called by every handler parser above. The only value
        /// kept is the ShellExtensionHandler child, stored in handler. A second one overwrites the
        /// first.
        /// </summary>
        private AppVManifest.ShellExtension_Registration ParseAShellExRegistration(XmlReader xR)
        {
            AppVManifest.ShellExtension_Registration shlExReg = new AppVManifest.ShellExtension_Registration();

            try
            {
                while (xR.Read())
                {
                    switch (xR.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (ElementStripAndUpper(xR.Name))
                            {
                                // This is the subtree root, met on the first Read.
                                case "REGISTRATION":
                                    break;
                                case "SHELLEXTENSIONHANDLER":
                                    // Passes only the ShellExtensionHandler subtree on, so class
                                    // id and classes are parsed separately.
                                    shlExReg.handler = ParseAShellExRegHandler(xR.ReadSubtree());
                                    break;
                                case "ICONOVERLAYHANDLER":
                                    // ReadInnerXml consumes the whole IconOverlayHandler element,
                                    // and the markup it returns is discarded. Nothing of it is
                                    // stored, and its children never reach the unknown-element
                                    // branch.
                                    xR.ReadInnerXml();
                                    break;
                                default:
                                    Unknown4Debug(xR.Name);
                                    ManifestDebugToLog(11, "AppXManifest:Extensions.Registration Unknown element=" + xR.Name);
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
            }
            catch (Exception errmsg)
            {
                // On failure the registration is returned with handler possibly unset.
                ManifestDebugToLog(10, "AppXManifest:ShellExRegistration ERR=" + errmsg.Message);
            }
            return shlExReg;
        }

        /// <summary>
        /// Reads a ShellExtensionHandler element into a class id string and a list of classes.
        /// Either can be missing, and the other is still set.
        /// </summary>
        private AppVManifest.ShellExtension_Handler ParseAShellExRegHandler(XmlReader xR)
        {
            AppVManifest.ShellExtension_Handler shlExH = new AppVManifest.ShellExtension_Handler();

            try
            {
                while (xR.Read())
                {
                    switch (xR.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (ElementStripAndUpper(xR.Name))
                            {
                                // This is the subtree root and carries no data itself.
                                case "SHELLEXTENSIONHANDLER":
                                    break;
                                case "CLASSID":
                                    // ReadElementString returns the text of a text-only ClassId.
                                    // If ClassId has child elements it throws, the catch below
                                    // ends the parse, and classes is set only if Classes came
                                    // earlier.
                                    shlExH.classid = xR.ReadElementString();
                                    break;
                                case "CLASSES":
                                    // A second Classes element would replace the whole list rather
                                    // than add to it.
                                    shlExH.classes = ParseAShellExHandlerClasses(xR.ReadSubtree());
                                    break;
                                default:
                                    Unknown4Debug(xR.Name);
                                    // This log label is the same text used in
                                    // ParseAShellExRegistration, so unknown elements from both
                                    // parsers look alike in the log.
                                    ManifestDebugToLog(11, "AppXManifest:Extensions.Registration Unknown element=" + xR.Name);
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
            }
            catch (Exception errmsg)
            {
                // The handler is returned with whatever was assigned before the exception.
                ManifestDebugToLog(10, "AppXManifest:ShellExRegHandler ERR=" + errmsg.Message);
            }
            return shlExH;
        }

        /// <summary>
        /// Collects every Class child of a Classes element. The list starts empty and is never
        /// null, so the caller gets an empty list when there are no Class children or the reader
        /// fails at once.
        /// </summary>
        private List<AppVManifest.ShellExtension_Class> ParseAShellExHandlerClasses(XmlReader xC)
        {
            List<AppVManifest.ShellExtension_Class> outclasses = new List<AppVManifest.ShellExtension_Class>();

            try
            {
                while (xC.Read())
                {
                    switch (xC.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (ElementStripAndUpper(xC.Name))
                            {
                                // This is the subtree root, met on the first Read.
                                case "CLASSES":
                                    break;
                                case "CLASS":
                                    // Any attribute sends the element into this branch, so a Class
                                    // with only Bitness still takes it and gets a null name.
                                    if (xC.HasAttributes == true)
                                    {
                                        try
                                        {
                                            AppVManifest.ShellExtension_Class tclass = new AppVManifest.ShellExtension_Class();

                                            // GetAttribute returns null when the attribute is
                                            // absent, so name may be null.
                                            tclass.name = xC.GetAttribute("Name");

                                            try
                                            {
                                                string attrib_val = xC.GetAttribute("Value");
                                                if (attrib_val != null)
                                                {
                                                    tclass.value = attrib_val;
                                                }
                                            }
                                            catch
                                            {
                                                // OPTIONAL REFERENCE IS NULL-WE CATCH IT
                                            }

                                            try
                                            {
                                                // Bitness="64" gives 64. With no Bitness attribute
                                                // the next branch uses 32.
                                                string attrib_bit = xC.GetAttribute("Bitness");
                                                if (attrib_bit != null)
                                                {
                                                    tclass.bitness = Convert.ToInt32(attrib_bit);
                                                }
                                                else
                                                {
                                                    tclass.bitness = 32;
                                                }
                                            }
                                            catch
                                            {
                                                // Convert.ToInt32 throws on text such as "x64" or on
                                                // a number beyond Int32 range. Both cases fall back
                                                // to 32 and the class is still kept.
                                                tclass.bitness = 32;
                                            }

                                            // ReadElementString throws if the Class element has
                                            // child elements. The catch then drops this class and
                                            // logs it, and the other classes are still collected.
                                            // The text becomes the value only when no Value attribute
                                            // set one above.
                                            string elemText = xC.ReadElementString();
                                            if (tclass.value == null)
                                            {
                                                tclass.value = elemText;
                                            }
                                            // The class is added only after its text is read, so a
                                            // failed read never leaves a half-built entry in the
                                            // list.
                                            outclasses.Add(tclass);
                                        }
                                        catch (Exception errmsg)
                                        {
                                            // This inner catch keeps one bad Class from ending the
                                            // whole list.
                                            ManifestDebugToLog(10, "AppXManifest:ShellExClassesClass ERR=" + errmsg.Message);
                                        }
                                    }
                                    else
                                    {
                                        try
                                        {
                                            AppVManifest.ShellExtension_Class tclass = new AppVManifest.ShellExtension_Class();
                                            // A Class with no attributes takes its element text as
                                            // value. Name and bitness keep their type defaults,
                                            // because the 32 fallback is set only in the attribute
                                            // branch.
                                            tclass.value = xC.ReadElementString();
                                            outclasses.Add(tclass);
                                        }
                                        catch (Exception errmsg)
                                        {
                                            // This separate message tells apart failures on Class
                                            // elements that have no attributes.
                                            ManifestDebugToLog(10, "AppXManifest:ShellExClasses Class with no name ERR=" + errmsg.Message);
                                        }
                                    }
                                    break;
                                default:
                                    Unknown4Debug(xC.Name);
                                    // Unknown elements inside Classes are logged, and their
                                    // descendants are read by this loop.
                                    ManifestDebugToLog(11, "AppXManifest:Extensions.ShellExtensions.Classes Unknown element=" + xC.Name);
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
            }
            catch (Exception errmsg)
            {
                // Reader failures outside a Class end the loop, and the classes gathered so far
                // are still returned.
                ManifestDebugToLog(10, "AppXManifest:ShellExHandlerClasses ERR=" + errmsg.Message);
            }
            return outclasses;
        }

        /// <summary>
        /// Reads one Extension element whose BrowserPlugin child carries a Subcategory attribute,
        /// and returns a single plugin object. With no try block, exceptions from the reader or
        /// from ParseThisBPL reach the caller. The only exception kept here is the one from reading
        /// an unknown subcategory.
        /// </summary>
        private AppVManifest.Extension_BrowserPlugin ParseABrowserPlugin(XmlReader xB)
        {
            AppVManifest.Extension_BrowserPlugin bpl = new AppVManifest.Extension_BrowserPlugin();

            while (xB.Read())
            {
                switch (xB.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xB.Name))
                        {
                            // This is the subtree root, met on the first Read.
                            case "EXTENSION":
                                break;
                            case "BROWSERPLUGIN":
                                // A BrowserPlugin with no attributes is not parsed here. Its
                                // children then reach this loop's switch as elements.
                                if (xB.HasAttributes == true)
                                {
                                    // GetAttribute returns null when Subcategory is absent.
                                    string subcat = xB.GetAttribute("Subcategory");
                                    // The raw attribute value is stored first. Known kinds then
                                    // overwrite it with a fixed spelling, so any Subcategory value
                                    // the helper maps to TOOLBAND is stored as "ToolBand".
                                    bpl.subcategory = subcat;
                                    switch (ElementStripAndUpper(subcat))
                                    {
                                        // This subcategory keeps its raw value, and ParseThisBPL
                                        // is not called for it.
                                        case "BROWSERPLUGIN":
                                            break;
                                        case "BROWSERHELPEROBJECT":
                                            bpl.subcategory = "BrowserHelperObject";
                                            // ParseThisBPL writes into this same bpl through a
                                            // reader over the BrowserPlugin subtree.
                                            ParseThisBPL(bpl, xB.ReadSubtree());
                                            break;
                                        case "TOOLBAND":
                                            bpl.subcategory = "ToolBand";
                                            ParseThisBPL(bpl, xB.ReadSubtree());
                                            break;
                                        case "EXPLORERBAR":
                                            bpl.subcategory = "ExplorerBar";
                                            ParseThisBPL(bpl, xB.ReadSubtree());
                                            break;
                                        case "BROWSEREXTENSION":
                                            bpl.subcategory = "BrowserExtension";
                                            ParseThisBPL(bpl, xB.ReadSubtree());
                                            // be_comincluded becomes true when either the x64 or
                                            // the x86 location has a classidextension. It is only
                                            // ever set to true here and never cleared.
                                            if (bpl.registration.BrowserExtension.location.x64 != null
                                                    && bpl.registration.BrowserExtension.location.x64.classidextension != null)
                                            {
                                                bpl.registration.BrowserExtension.be_comincluded = true;
                                            }
                                            if (bpl.registration.BrowserExtension.location.x86 != null
                                                    && bpl.registration.BrowserExtension.location.x86.classidextension != null)
                                            {
                                                bpl.registration.BrowserExtension.be_comincluded = true;
                                            }
                                            break;
                                        case "BROWSERCONTEXTMENU":
                                            bpl.subcategory = "BrowserContextMenu";
                                            ParseThisBPL(bpl, xB.ReadSubtree());
                                            break;
                                        default:
                                            // Records the Subcategory value, not the element name.
                                            Unknown4Debug(subcat);
                                            try
                                            {
                                                // ReadInnerXml returns the markup between the
                                                // BrowserPlugin tags, without the tags or their
                                                // attributes, and moves the reader past the element.
                                                // Its children therefore never reach this switch,
                                                // and the raw subcategory is kept only in
                                                // bpl.subcategory.
                                                string unknown = xB.ReadInnerXml();
                                                bpl.unknownsubcaretories.Add(unknown);
                                            }
                                            catch (Exception errmsg)
                                            {
                                                // Unlike the shell-extension parsers, this caught
                                                // exception is logged at level 11.
                                                ManifestDebugToLog(11, "AppXManifest:Extension.BPL.UnknownType ERR=" + errmsg.Message);
                                            }
                                            break;
                                    };
                                }
                                break;
                            default:
                                Unknown4Debug(xB.Name);
                                // This log label is shared with ParseThisBPL.
                                ManifestDebugToLog(11, "AppXManifest:Extensions.BPLExtension Unknown element=" + xB.Name);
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
                        Unknown4DebugType(xB.NodeType.ToString());
                        break;
                }
            }
            // Every BrowserPlugin element found writes into this one object, so a later one
            // overwrites fields set by an earlier one.
            return bpl;
        }

        /// <summary>
        /// Fills the bpl passed in from the children of one BrowserPlugin element and returns
        /// nothing. It has no exception handling, so errors reach ParseABrowserPlugin and then its
        /// caller.
        /// </summary>
        private void ParseThisBPL(AppVManifest.Extension_BrowserPlugin bpl, XmlReader xB)
        {
            while (xB.Read())
            {
                switch (xB.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xB.Name))
                        {
                            // This is the subtree root, met on the first Read.
                            case "BROWSERPLUGIN":
                                break;
                            case "REGISTRATION":
                                // A Registration with no recognised child gives null. The check
                                // keeps any registration set earlier instead of clearing it.
                                AppVManifest.BPL_Registration creg = ProcessABPLRegistration(xB.ReadSubtree());
                                if (creg != null)
                                {
                                    bpl.registration = creg;
                                }
                                break;
                            case "COM":
                                // Assigned directly, so a second COM element replaces the first.
                                bpl.com = ParseAComObject(xB.ReadSubtree());
                                break;
                            case "APPLICATIONID":
                                // ReadElementContentAsString returns the text content and throws
                                // if ApplicationId has child elements. That exception is not
                                // caught anywhere in this file.
                                bpl.applicationid = xB.ReadElementContentAsString();
                                break;
                            default:
                                Unknown4Debug(xB.Name);
                                // Unknown elements are logged, and their children are read by this
                                // loop.
                                ManifestDebugToLog(11, "AppXManifest:Extensions.BPLExtension Unknown element=" + xB.Name);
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
                        Unknown4DebugType(xB.NodeType.ToString());
                        break;
                }
            }
        }

        /// <summary>
        /// Picks the registration parser by the name of the element inside Registration, not by the
        /// Subcategory attribute that ParseABrowserPlugin examined. Returns null when no known kind
        /// is present. If several appear, the last one wins.
        /// </summary>
        private AppVManifest.BPL_Registration ProcessABPLRegistration(XmlReader xB)
        {
            // Starts as null, so ParseThisBPL can tell that no recognised kind was found.
            AppVManifest.BPL_Registration BRn = null;

            while (xB.Read())
            {
                switch (xB.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (ElementStripAndUpper(xB.Name))
                        {
                            // This is the subtree root, met on the first Read.
                            case "REGISTRATION":
                                break;
                            case "TOOLBAND":
                                // Each of these sub-parsers gets only its own element's subtree,
                                // and its result replaces any earlier value of BRn.
                                BRn = ParseABplTb(xB.ReadSubtree());
                                break;
                            case "EXPLORERBAR":
                                BRn = ParseABplEb(xB.ReadSubtree());
                                break;
                            case "BROWSERHELPEROBJECT":
                                BRn = ParseABplBho(xB.ReadSubtree());
                                break;
                            case "BROWSEREXTENSION":
                                BRn = ParseABplBe(xB.ReadSubtree());
                                break;
                            case "BROWSERCONTEXTMENU":
                                BRn = ParseABplBcm(xB.ReadSubtree());
                                break;
                            default:
                                Unknown4Debug(xB.Name);
                                // All registration kinds share the BHOExtension.Registration log
                                // label.
                                ManifestDebugToLog(11, "AppXManifest:Extensions.BHOExtension.Registration Unknown element=" + xB.Name);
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
                        Unknown4DebugType(xB.NodeType.ToString());
                        break;
                }
            }
            // Null when no recognised child was present.
            return BRn;
        }
    }
}
