/*
 * Reads a package's file-system metadata XML in one forward pass, recording the virtual root paths
 * and counting directory entries under two sections. The constructor drives the reader. When it
 * reaches an EmptyDirectories or OpaqueDirectories element, it hands a subtree reader to the
 * matching counter method, which adds to a shared count field. Any parse or read failure is
 * swallowed, so the object keeps whatever it had gathered before the failure.
 */
using System;
using System.Xml;
using System.IO;

namespace AppV_Manage
    {
    /// <summary>
    /// Parses package file-system metadata XML once, in the constructor. It keeps the Root and Short
    /// attributes of the FileSystem element and counts the empty and opaque directory entries.
    /// </summary>
    class FileSystemMetadata
        {
            /// <summary>
            /// These stay empty strings when no FileSystem element, or one without attributes, is
            /// found; GetAttribute returns null when the named attribute is absent, so either can
            /// end up null.
            /// </summary>
            public string PVAD_Long = "";
            public string PVAD_Short = "";
            /// <summary>
            /// These count the Entry elements found inside the OpaqueDirectories and
            /// EmptyDirectories sections, and they keep adding up if a section appears more than
            /// once.
            /// </summary>
            public int Opaque_Count = 0;
            public int Empty_Count = 0;


            public FileSystemMetadata(Stream fs)
                {
                try
                    {
                    using (XmlReader reader = XmlReader.Create(fs))
                        {
                        while (reader.Read())
                            {
                            switch (reader.NodeType)
                                {
                                case XmlNodeType.Element:
                                    // Element names are upper-cased so matching ignores case,
                                    // though the attribute names read below are still matched
                                    // exactly.
                                    switch (reader.Name.ToUpper())
                                        {
                                            // Metadata and StaticDependencies need no handling;
                                            // the walk simply continues into their children.
                                            case "METADATA":
                                                break;

                                            case "STATICDEPENDENCIES":
                                                break;

                                            case "FILESYSTEM":
                                                if (reader.HasAttributes)
                                                    {
                                                    PVAD_Long = reader.GetAttribute("Root");
                                                    PVAD_Short = reader.GetAttribute("Short");
                                                    }
                                                break;

                                            case "EMPTYDIRECTORIES":
                                                // ReadSubtree limits the counting reader to this
                                                // element and its descendants, so Entry elements
                                                // elsewhere in the document are not counted here.
                                                Process_EmptyDirectories(reader.ReadSubtree());
                                                break;

                                            case "OPAQUEDIRECTORIES":
                                                Process_OpaqueDirectories(reader.ReadSubtree());
                                                break;
                                        }
                                    break;
                                case XmlNodeType.Attribute: break;
                                case XmlNodeType.Text: break;
                                case XmlNodeType.CDATA: break;
                                case XmlNodeType.EntityReference: break;
                                case XmlNodeType.Entity: break;
                                case XmlNodeType.ProcessingInstruction: break;
                                case XmlNodeType.Whitespace: break;
                                case XmlNodeType.SignificantWhitespace: break;
                                case XmlNodeType.EndElement: break;
                                case XmlNodeType.EndEntity: break;
                                case XmlNodeType.XmlDeclaration: break;
                                }
                            }
                        }
                    }
                catch { }
                }


            private void Process_EmptyDirectories(XmlReader xR)
                {
                // The subtree reader's first Read lands on the section element itself, which the
                // EMPTYDIRECTORIES case skips; every Entry element at any depth below it adds one,
                // so three Entry children give Empty_Count 3.
                while (xR.Read())
                    {
                    switch (xR.NodeType)
                        {
                        case XmlNodeType.Element:
                            switch (xR.Name.ToUpper())
                                {
                                case "EMPTYDIRECTORIES":
                                    break;
                                case "ENTRY":
                                    Empty_Count++;
                                    break;
                                }
                            break;
                        case XmlNodeType.Attribute: break;
                        case XmlNodeType.Whitespace: break;
                        case XmlNodeType.EndElement: break;
                        }
                    }
                }


            private void Process_OpaqueDirectories(XmlReader xR)
                {
                // Mirrors Process_EmptyDirectories, but counts Entry elements into Opaque_Count
                // instead.
                while (xR.Read())
                    {
                    switch (xR.NodeType)
                        {
                        case XmlNodeType.Element:
                            switch (xR.Name.ToUpper())
                                {
                                case "OPAQUEDIRECTORIES":
                                    break;
                                case "ENTRY":
                                    Opaque_Count++;
                                    break;
                                }
                            break;
                        case XmlNodeType.Attribute: break;
                        case XmlNodeType.Whitespace: break;
                        case XmlNodeType.EndElement: break;
                        }
                    }
                }
            }
    }
