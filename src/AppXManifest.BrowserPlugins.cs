/*
 * Parses the browser plugin registration sections of a manifest into AppVManifest.BPL_Registration
 * objects, with one group of parsers for each kind: ExplorerBar, ToolBand, BrowserHelperObject,
 * BrowserExtension and BrowserContextMenu. Each group runs top-down over an XmlReader. The
 * registration parser records the category and Id, then hands the Location element to a location
 * parser through ReadSubtree, and that parser hands each X86 or X64 child to a leaf parser the
 * same way. Every parser loops on Read until its reader is exhausted, matches element names after
 * ElementStripAndUpper against upper-case literals, and ignores whitespace and end tags.
 * Unrecognized element names and node types go to Unknown4Debug, Unknown4DebugType or
 * ManifestDebugToLog, and reading then goes on, so the object built so far is still returned.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Xml;

namespace AppV_Manage
{
	public partial class AppXManifest
	{
		#region CLASS BPLRegistration stuff
		// Process BPL registration details
		private AppVManifest.BPL_Registration ParseABplEb( XmlReader xB )
		{
			// The registration and its empty ExplorerBar holder are created before any reading, so
			// the Id and Location cases can assign into the holder at once; category stays as the
			// constructor left it unless an ExplorerBar element is actually met.
			AppVManifest.BPL_Registration bpl = new AppVManifest.BPL_Registration();
			bpl.ExplorerBar = new AppVManifest.BPL_Reg_ExplorerBar();

			// If the reader starts before the ExplorerBar element, as a fresh ReadSubtree reader
			// does, the first Read lands on that element and sets the category; the loop ends when
			// Read returns false at the end of the given reader.
			while (xB.Read())
			{
				switch ( xB.NodeType )
				{
					case XmlNodeType.Element:
						switch ( ElementStripAndUpper( xB.Name ) )
						{
							case "EXPLORERBAR":
								bpl.category = new AppVManifest.BPL_CATEGORY( "ExplorerBar" );
								break;

							case "ID":
								// ReadElementContentAsString consumes the Id end tag and leaves
								// the reader on the following node. When that node is the Location
								// start tag, with nothing between, it must be parsed here: the
								// loop's next Read would step into Location's children and the
								// LOCATION case would never fire. With whitespace between, the
								// name check fails and the loop reaches Location normally.
								bpl.ExplorerBar.id = xB.ReadElementContentAsString();
								if ( ElementStripAndUpper( xB.Name ).Equals( "LOCATION" ) )
									bpl.ExplorerBar.location = ParseABplEbLocation( xB.ReadSubtree() );
								break;

							case "LOCATION":
								// ReadSubtree gives the location parser a reader bounded to this
								// element and its descendants, so that parser's Read loop stops at
								// Location's end instead of running on through the rest of the
								// outer document.
								bpl.ExplorerBar.location = ParseABplEbLocation( xB.ReadSubtree() );
								break;

							default:
								// An unknown element is logged but not skipped, so the next Read
								// descends into it and its children are still matched against the
								// names above.
								Unknown4Debug( xB.Name );
								ManifestDebugToLog( 11, "AppXManifest:Extensions.BPLExtension.eb Unknown element=" + xB.Name );
								break;
						}
						break;

					case XmlNodeType.Attribute:
						break;

					case XmlNodeType.Whitespace:
						break;

					case XmlNodeType.EndElement:
						break;

					// Text, comments and other node kinds met directly by Read are only reported
					// by type name; element text is taken only through ReadElementContentAsString
					// in the cases above.
					default:
						Unknown4DebugType( xB.NodeType.ToString() );
						break;
				}
			}
			return bpl;
		}

		/// <summary>
		/// Fills a BPL_EB_Location from a Location subtree. The first Read lands on Location
		/// itself, which needs no work, and each X86 or X64 child is passed to its leaf reader as
		/// its own subtree. If an architecture element appears twice, the later one replaces the
		/// earlier; a missing one leaves that field as the constructor set it.
		/// </summary>
		private AppVManifest.BPL_EB_Location ParseABplEbLocation( XmlReader xB )
		{
			AppVManifest.BPL_EB_Location loc = new AppVManifest.BPL_EB_Location();
			while (xB.Read())
			{
				switch ( xB.NodeType )
				{
					case XmlNodeType.Element:
						switch ( ElementStripAndUpper( xB.Name ) )
						{
							case "LOCATION":
								break;

							case "X86":
								loc.x86 = ParseABplEbLocx86( xB.ReadSubtree() );
								break;

							case "X64":
								loc.x64 = ParseABplEbLocx64( xB.ReadSubtree() );
								break;

							default:
								Unknown4Debug( xB.Name );
								ManifestDebugToLog( 11, "AppXManifest:Extensions.BPLExtension.eb.loc Unknown element=" + xB.Name );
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
						Unknown4DebugType( xB.NodeType.ToString() );
						break;
				}
			}
			return loc;
		}
		/// <summary>
		/// Reads one ExplorerBar X86 subtree. The X86 start tag is the first node read, so its
		/// Register attribute is taken there; GetAttribute gives null when the attribute is absent,
		/// and an exception is logged at level 10 and leaves register unset. BarSize text is stored
		/// as a string with no numeric check.
		/// </summary>
		private AppVManifest.BPL_EB_X86 ParseABplEbLocx86( XmlReader xB )
		{
			AppVManifest.BPL_EB_X86 x86 = new AppVManifest.BPL_EB_X86();
			while (xB.Read())
			{
				switch ( xB.NodeType )
				{
					case XmlNodeType.Element:
						switch ( ElementStripAndUpper( xB.Name ) )
						{
							case "X86":
								// HasAttributes guards the lookup, so an X86 tag with no
								// attributes leaves register untouched rather than calling
								// GetAttribute.
								if ( xB.HasAttributes )
								{
									try
									{
										x86.register = xB.GetAttribute( "Register" );
									}
									catch ( Exception e )
									{
										ManifestDebugToLog( 10, "AppXManifest:BplEbLocx86 register ERR=" + e.Message );
									}
								}
								break;

							case "BARSIZE":
								x86.barsize = xB.ReadElementContentAsString();
								break;

							default:
								Unknown4Debug( xB.Name );
								ManifestDebugToLog( 11, "AppXManifest:Extensions.BPLExtension.eb.loc.x86 Unknown element=" + xB.Name );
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
						Unknown4DebugType( xB.NodeType.ToString() );
						break;
				}
			}
			return x86;
		}
		/// <summary>
		/// Same steps as the ExplorerBar X86 reader, writing Register and BarSize into a BPL_EB_X64
		/// and logging a failed Register lookup under its own tag.
		/// </summary>
		private AppVManifest.BPL_EB_X64 ParseABplEbLocx64( XmlReader xB )
		{
			AppVManifest.BPL_EB_X64 x64 = new AppVManifest.BPL_EB_X64();
			while (xB.Read())
			{
				switch ( xB.NodeType )
				{
					case XmlNodeType.Element:
						switch ( ElementStripAndUpper( xB.Name ) )
						{
							case "X64":
								if ( xB.HasAttributes )
								{
									try
									{
										x64.register = xB.GetAttribute( "Register" );
									}
									catch ( Exception e )
									{
										ManifestDebugToLog( 10, "AppXManifest:BplEbLocx64 Register ERR=" + e.Message );
									}
								}
								break;

							case "BARSIZE":
								x64.barsize = xB.ReadElementContentAsString();
								break;

							default:
								Unknown4Debug( xB.Name );
								ManifestDebugToLog( 11, "AppXManifest:Extensions.BPLExtension.eb.loc.x64 Unknown element=" + xB.Name );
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
						Unknown4DebugType( xB.NodeType.ToString() );
						break;
				}
			}
			return x64;
		}

		/// <summary>
		/// ToolBand counterpart of the ExplorerBar registration parser: the same category, Id and
		/// Location handling, but into a BPL_Reg_ToolBand and with its own log tag for unknown
		/// elements.
		/// </summary>
		private AppVManifest.BPL_Registration ParseABplTb( XmlReader xB )
		{
			AppVManifest.BPL_Registration bpl = new AppVManifest.BPL_Registration();
			bpl.ToolBand = new AppVManifest.BPL_Reg_ToolBand();
			while (xB.Read())
			{
				switch ( xB.NodeType )
				{
					case XmlNodeType.Element:
						switch ( ElementStripAndUpper( xB.Name ) )
						{
							case "TOOLBAND":
								bpl.category = new AppVManifest.BPL_CATEGORY( "ToolBand" );
								break;

							case "ID":
								// Same look-ahead as for ExplorerBar: the content read may leave
								// the reader on the Location start tag, which the loop's next Read
								// would otherwise step past.
								bpl.ToolBand.id = xB.ReadElementContentAsString();
								if ( ElementStripAndUpper( xB.Name ).Equals( "LOCATION" ) )
									bpl.ToolBand.location = ParseABplTbLocation( xB.ReadSubtree() );
								break;

							case "LOCATION":
								bpl.ToolBand.location = ParseABplTbLocation( xB.ReadSubtree() );
								break;

							default:
								Unknown4Debug( xB.Name );
								ManifestDebugToLog( 11, "AppXManifest:Extensions.BPLExtension.tb Unknown element=" + xB.Name );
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
						Unknown4DebugType( xB.NodeType.ToString() );
						break;
				}
			}
			return bpl;
		}
		/// <summary>
		/// Same layout as the ExplorerBar location parser: the leading Location node is passed over
		/// and X86 or X64 children go to the ToolBand leaf readers, a repeated one replacing the
		/// earlier.
		/// </summary>
		private AppVManifest.BPL_TB_Location ParseABplTbLocation( XmlReader xB )
		{
			AppVManifest.BPL_TB_Location loc = new AppVManifest.BPL_TB_Location();
			while (xB.Read())
			{
				switch ( xB.NodeType )
				{
					case XmlNodeType.Element:
						switch ( ElementStripAndUpper( xB.Name ) )
						{
							case "LOCATION":
								break;

							case "X86":
								loc.x86 = ParseABplTbLocx86( xB.ReadSubtree() );
								break;

							case "X64":
								loc.x64 = ParseABplTbLocx64( xB.ReadSubtree() );
								break;

							default:
								Unknown4Debug( xB.Name );
								ManifestDebugToLog( 11, "AppXManifest:Extensions.BPLExtension.tb.loc Unknown element=" + xB.Name );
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
						Unknown4DebugType( xB.NodeType.ToString() );
						break;
				}
			}
			return loc;
		}
		/// <summary>
		/// Reads a ToolBand X86 subtree: Register comes from the X86 start tag, Name from its
		/// child's text, and any other child is logged and then read through by the loop.
		/// </summary>
		private AppVManifest.BPL_TB_X86 ParseABplTbLocx86( XmlReader xB )
		{
			AppVManifest.BPL_TB_X86 x86 = new AppVManifest.BPL_TB_X86();
			while (xB.Read())
			{
				switch ( xB.NodeType )
				{
					case XmlNodeType.Element:
						switch ( ElementStripAndUpper( xB.Name ) )
						{
							case "X86":
								if ( xB.HasAttributes )
								{
									try
									{
										x86.register = xB.GetAttribute( "Register" );
									}
									catch ( Exception e )
									{
										ManifestDebugToLog( 10, "AppXManifest:PblTbLocx86Register ERR=" + e.Message );
									}
								}
								break;

							case "NAME":
								x86.name = xB.ReadElementContentAsString();
								break;

							default:
								Unknown4Debug( xB.Name );
								ManifestDebugToLog( 11, "AppXManifest:Extensions.BPLExtension.tb.loc.x86 Unknown element=" + xB.Name );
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
						Unknown4DebugType( xB.NodeType.ToString() );
						break;
				}
			}
			return x86;
		}
		/// <summary>
		/// Same as the ToolBand X86 reader, writing Register and Name into a BPL_TB_X64.
		/// </summary>
		private AppVManifest.BPL_TB_X64 ParseABplTbLocx64( XmlReader xB )
		{
			AppVManifest.BPL_TB_X64 x64 = new AppVManifest.BPL_TB_X64();
			while (xB.Read())
			{
				switch ( xB.NodeType )
				{
					case XmlNodeType.Element:
						switch ( ElementStripAndUpper( xB.Name ) )
						{
							case "X64":
								if ( xB.HasAttributes )
								{
									try
									{
										x64.register = xB.GetAttribute( "Register" );
									}
									catch ( Exception e )
									{
										ManifestDebugToLog( 10, "AppXManifest:BplTbLocx64 Register ERR=" + e.Message );
									}
								}
								break;

							case "NAME":
								x64.name = xB.ReadElementContentAsString();
								break;

							default:
								Unknown4Debug( xB.Name );
								ManifestDebugToLog( 11, "AppXManifest:Extensions.BPLExtension.tb.loc.x64 Unknown element=" + xB.Name );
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
						Unknown4DebugType( xB.NodeType.ToString() );
						break;
				}
			}
			return x64;
		}

		/// <summary>
		/// BrowserHelperObject registration: the same category, Id look-ahead and Location hand-off
		/// as the other registration parsers, filling a BPL_Reg_BHO.
		/// </summary>
		private AppVManifest.BPL_Registration ParseABplBho( XmlReader xB )
		{
			AppVManifest.BPL_Registration bpl = new AppVManifest.BPL_Registration();
			bpl.BrowserHelperObject = new AppVManifest.BPL_Reg_BHO();
			while (xB.Read())
			{
				switch ( xB.NodeType )
				{
					case XmlNodeType.Element:
						switch ( ElementStripAndUpper( xB.Name ) )
						{
							case "BROWSERHELPEROBJECT":
								bpl.category = new AppVManifest.BPL_CATEGORY( "BrowserHelperObject" );
								break;

							case "ID":
								// The Id read can leave the reader directly on Location, so that
								// case is handled here before the loop's Read moves on.
								bpl.BrowserHelperObject.id = xB.ReadElementContentAsString();
								if ( ElementStripAndUpper( xB.Name ).Equals( "LOCATION" ) )
									bpl.BrowserHelperObject.location = ParseABplBhoLocation( xB.ReadSubtree() );
								break;

							case "LOCATION":
								bpl.BrowserHelperObject.location = ParseABplBhoLocation( xB.ReadSubtree() );
								break;

							default:
								Unknown4Debug( xB.Name );
								ManifestDebugToLog( 11, "AppXManifest:Extensions.BPLExtension.bho Unknown element=" + xB.Name );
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
						Unknown4DebugType( xB.NodeType.ToString() );
						break;
				}
			}
			return bpl;
		}
		/// <summary>
		/// BHO location parser; it passes over the Location node itself and sends each X86 or X64
		/// child, as a subtree, to the BHO leaf readers.
		/// </summary>
		private AppVManifest.BPL_BHO_Location ParseABplBhoLocation( XmlReader xB )
		{
			AppVManifest.BPL_BHO_Location loc = new AppVManifest.BPL_BHO_Location();
			while (xB.Read())
			{
				switch ( xB.NodeType )
				{
					case XmlNodeType.Element:
						switch ( ElementStripAndUpper( xB.Name ) )
						{
							case "LOCATION":
								break;

							case "X86":
								loc.x86 = ParseABplBhoLocx86( xB.ReadSubtree() );
								break;

							case "X64":
								loc.x64 = ParseABplBhoLocx64( xB.ReadSubtree() );
								break;

							default:
								Unknown4Debug( xB.Name );
								ManifestDebugToLog( 11, "AppXManifest:Extensions.BPLExtension.bho.loc Unknown element=" + xB.Name );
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
						Unknown4DebugType( xB.NodeType.ToString() );
						break;
				}
			}
			return loc;
		}

		/// <summary>
		/// BHO X86 leaf reader. Register is read from the start tag as in the other leaf readers,
		/// while Name, NoExplorerdString and NoExplorerdWord go through an inner loop that follows
		/// a chain of directly adjacent elements.
		/// </summary>
		private AppVManifest.BPL_BHO_X86 ParseABplBhoLocx86( XmlReader xB )
		{
			AppVManifest.BPL_BHO_X86 x86 = new AppVManifest.BPL_BHO_X86();
			while (xB.Read())
			{
				switch ( xB.NodeType )
				{
					case XmlNodeType.Element:
						switch ( ElementStripAndUpper( xB.Name ) )
						{
							case "X86":
								if ( xB.HasAttributes )
								{
									try
									{
										x86.register = xB.GetAttribute( "Register" );
									}
									catch ( Exception e )
									{
										ManifestDebugToLog( 10, "AppXManifest:BplBhoLocx86 Register ERR=" + e.Message );
									}
								}
								break;

							case "NAME":
							case "NOEXPLORERDSTRING":
							case "NOEXPLORERDWORD":
								// After each ReadElementContentAsString the reader sits on the
								// node after the end tag. If that is another element with a
								// different name, e.g.
								// <Name>a</Name><NoExplorerdWord>1</NoExplorerdWord> with nothing
								// between, the loop runs again and reads it in place; whitespace,
								// an end tag or the same name again ends the loop and the outer
								// Read takes over.
								string apiValue;
								do
								{
									apiValue = ElementStripAndUpper( xB.Name );
									switch ( apiValue )
									{
										case "NAME":
											x86.name = xB.ReadElementContentAsString();
											break;

										case "NOEXPLORERDSTRING":
											x86.noexplorerstring = xB.ReadElementContentAsString();
											break;

										case "NOEXPLORERDWORD":
											x86.noexplorerdword = xB.ReadElementContentAsString();
											break;

										// An unknown name here can only come from an adjacent
										// element reached by the chain; it is logged without being
										// read, so the name stays the same and the loop condition
										// ends the chain.
										default:
											Unknown4Debug( xB.Name );
											ManifestDebugToLog( 11, "AppXManifest:Extensions.BPLExtension.bho.loc.x86 Unknown element=" + xB.Name );
											break;
									}
								} while (!apiValue.Equals(ElementStripAndUpper(xB.Name)) && xB.NodeType == XmlNodeType.Element);
								break;

							default:
								Unknown4Debug( xB.Name );
								ManifestDebugToLog( 11, "AppXManifest:Extensions.BPLExtension.bho.loc.x86 Unknown element=" + xB.Name );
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
						Unknown4DebugType( xB.NodeType.ToString() );
						break;
				}
			}
			return x86;
		}
		/// <summary>
		/// Same as the BHO X86 reader, except that NoExplorerSWord is also accepted and stored in
		/// the same noexplorerdword field as NoExplorerdWord, so whichever of the two is read last
		/// wins.
		/// </summary>
		private AppVManifest.BPL_BHO_X64 ParseABplBhoLocx64( XmlReader xB )
		{
			AppVManifest.BPL_BHO_X64 x64 = new AppVManifest.BPL_BHO_X64();
			while (xB.Read())
			{
				switch ( xB.NodeType )
				{
					case XmlNodeType.Element:
						switch ( ElementStripAndUpper( xB.Name ) )
						{
							case "X64":
								if ( xB.HasAttributes )
								{
									try
									{
										x64.register = xB.GetAttribute( "Register" );
									}
									catch ( Exception e )
									{
										ManifestDebugToLog( 10, "AppXManifest:BplBhoLocx64 Register ERR=" + e.Message );
									}
								}
								break;

							case "NAME":
							case "NOEXPLORERDSTRING":
							case "NOEXPLORERDWORD":
							case "NOEXPLORERSWORD":
								// The chain loop here accepts four names; a NoExplorerSWord
								// element directly after a NoExplorerdWord element counts as a
								// different name, so both are read and the second overwrites the
								// first.
								string apiValue;
								do
								{
									apiValue = ElementStripAndUpper( xB.Name );
									switch ( apiValue )
									{
										case "NAME":
											x64.name = xB.ReadElementContentAsString();
											break;

										case "NOEXPLORERDSTRING":
											x64.noexplorerstring = xB.ReadElementContentAsString();
											break;

										case "NOEXPLORERDWORD":
										case "NOEXPLORERSWORD":
											x64.noexplorerdword = xB.ReadElementContentAsString();
											break;

										default:
											Unknown4Debug( xB.Name );
											ManifestDebugToLog( 11, "AppXManifest:Extensions.BPLExtension.bho.loc.x64 Unknown element=" + xB.Name );
											break;
									}
								} while (!apiValue.Equals(ElementStripAndUpper(xB.Name)) && xB.NodeType == XmlNodeType.Element);
								break;

							default:
								Unknown4Debug( xB.Name );
								ManifestDebugToLog( 11, "AppXManifest:Extensions.BPLExtension.bho.loc.x64 Unknown element=" + xB.Name );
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
						Unknown4DebugType( xB.NodeType.ToString() );
						break;
				}
			}
			return x64;
		}

		/// <summary>
		/// Browser extension registration. Like the ExplorerBar, ToolBand and BHO parsers, Id uses
		/// the Location look-ahead, because the content read leaves the reader on the next node.
		/// </summary>
		private AppVManifest.BPL_Registration ParseABplBe( XmlReader xB )
		{
			// As in the other registration parsers, the BPL_Reg_BExtension holder exists before
			// reading starts so that the Id and Location cases can assign into it directly.
			AppVManifest.BPL_Registration bpl = new AppVManifest.BPL_Registration();
			bpl.BrowserExtension = new AppVManifest.BPL_Reg_BExtension();
			while (xB.Read())
			{
				switch ( xB.NodeType )
				{
					case XmlNodeType.Element:
						switch ( ElementStripAndUpper( xB.Name ) )
						{
							case "BROWSEREXTENSION":
								bpl.category = new AppVManifest.BPL_CATEGORY( "BrowserExtension" );
								break;

							case "ID":
								bpl.BrowserExtension.id = xB.ReadElementContentAsString();
								if ( ElementStripAndUpper( xB.Name ).Equals( "LOCATION" ) )
									bpl.BrowserExtension.location = ParseABplBeLocation( xB.ReadSubtree() );
								break;

							case "LOCATION":
								bpl.BrowserExtension.location = ParseABplBeLocation( xB.ReadSubtree() );
								break;

							default:
								Unknown4Debug( xB.Name );
								ManifestDebugToLog( 11, "AppXManifest:Extensions.BPLExtension.bho Unknown element=" + xB.Name );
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
						Unknown4DebugType( xB.NodeType.ToString() );
						break;
				}
			}
			return bpl;
		}
		/// <summary>
		/// BrowserExtension location parser; it passes over the Location node itself and sends each
		/// X86 or X64 child, as a subtree, to the BrowserExtension leaf readers.
		/// </summary>
		private AppVManifest.BPL_BE_Location ParseABplBeLocation( XmlReader xB )
		{
			AppVManifest.BPL_BE_Location loc = new AppVManifest.BPL_BE_Location();
			while (xB.Read())
			{
				switch ( xB.NodeType )
				{
					case XmlNodeType.Element:
						switch ( ElementStripAndUpper( xB.Name ) )
						{
							case "LOCATION":
								break;

							case "X86":
								loc.x86 = ParseABplBeLocx86( xB.ReadSubtree() );
								break;

							case "X64":
								loc.x64 = ParseABplBeLocx64( xB.ReadSubtree() );
								break;

							default:
								Unknown4Debug( xB.Name );
								ManifestDebugToLog( 11, "AppXManifest:Extensions.BPLExtension.be.loc Unknown element=" + xB.Name );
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
						Unknown4DebugType( xB.NodeType.ToString() );
						break;
				}
			}
			return loc;
		}
		/// <summary>
		/// Reads a BrowserExtension X86 subtree into its string fields. Register comes from the X86
		/// start tag; each of the fourteen child names the outer switch accepts is also handled by
		/// the inner switch, so the chain loop can read any mix of them when they follow one
		/// another without whitespace.
		/// </summary>
		private AppVManifest.BPL_BE_X86 ParseABplBeLocx86( XmlReader xB )
		{
			AppVManifest.BPL_BE_X86 x86 = new AppVManifest.BPL_BE_X86();
			while (xB.Read())
			{
				switch ( xB.NodeType )
				{
					case XmlNodeType.Element:
						switch ( ElementStripAndUpper( xB.Name ) )
						{
							case "X86":
								if ( xB.HasAttributes )
								{
									try
									{
										x86.register = xB.GetAttribute( "Register" );
									}
									catch ( Exception e )
									{
										ManifestDebugToLog( 10, "AppXManifest:BplBeLocx86 Register ERR=" + e.Message );
									}
								}
								break;

							case "NAME":
							case "EXEC":
							case "ICON":
							case "CLASSID":
							case "HOTICON":
							case "TOOLTIP":
							case "CLASSIDEXTENSION":
							case "BANDCLASSID":
							case "SCRIPT":
							case "BUTTONTEXT":
							case "DEFAULTVISIBLE":
							case "MENUTEXT":
							case "MENUSTATUSBAR":
							case "MENUCUSTOMIZE":
								// Example of the chain: <Icon>i</Icon><HotIcon>h</HotIcon></X86>
								// reads Icon, sees HOTICON differ from ICON on an Element node,
								// reads HotIcon, then stops on the X86 end tag. With indentation
								// between children, each pass reads one element and the outer loop
								// finds the next.
								string apiValue;
								do
								{
									apiValue = ElementStripAndUpper( xB.Name );
									switch ( apiValue )
									{
										case "NAME":
											x86.name = xB.ReadElementContentAsString();
											break;

										case "CLASSID":
											x86.classid = xB.ReadElementContentAsString();
											break;

										case "CLASSIDEXTENSION":
											x86.classidextension = xB.ReadElementContentAsString();
											break;

										case "BANDCLASSID":
											x86.bandclassid = xB.ReadElementContentAsString();
											break;

										case "EXEC":
											x86.exec = xB.ReadElementContentAsString();
											break;

										case "SCRIPT":
											x86.script = xB.ReadElementContentAsString();
											break;

										case "BUTTONTEXT":
											x86.buttontext = xB.ReadElementContentAsString();
											break;

										case "DEFAULTVISIBLE":
											x86.defaultvisible = xB.ReadElementContentAsString();
											break;

										case "ICON":
											x86.icon = xB.ReadElementContentAsString();
											break;

										case "HOTICON":
											x86.hoticon = xB.ReadElementContentAsString();
											break;

										case "TOOLTIP":
											x86.tooltip = xB.ReadElementContentAsString();
											break;

										case "MENUTEXT":
											x86.menutext = xB.ReadElementContentAsString();
											break;

										case "MENUSTATUSBAR":
											x86.menustatusbar = xB.ReadElementContentAsString();
											break;

										case "MENUCUSTOMIZE":
											x86.menucustomize = xB.ReadElementContentAsString();
											break;

										// Reached only by an unknown element following a known one
										// with nothing between; it is logged without being read,
										// so the unchanged name ends the chain.
										default:
											Unknown4Debug( xB.Name );
											ManifestDebugToLog( 11, "AppXManifest:Extensions.BPLExtension.be.loc.x86 Unknown element=" + xB.Name );
											break;
									}
								} while (!apiValue.Equals(ElementStripAndUpper(xB.Name)) && xB.NodeType == XmlNodeType.Element);
								break;

							default:
								Unknown4Debug( xB.Name );
								ManifestDebugToLog( 11, "AppXManifest:Extensions.BPLExtension.be.loc.x86 Unknown element=" + xB.Name );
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
						Unknown4DebugType( xB.NodeType.ToString() );
						break;
				}
			}
			return x86;
		}
		/// <summary>
		/// Same as the BrowserExtension X86 reader, filling the matching fields of a BPL_BE_X64
		/// from Register and the same fourteen child names.
		/// </summary>
		private AppVManifest.BPL_BE_X64 ParseABplBeLocx64( XmlReader xB )
		{
			AppVManifest.BPL_BE_X64 x64 = new AppVManifest.BPL_BE_X64();
			while (xB.Read())
			{
				switch ( xB.NodeType )
				{
					case XmlNodeType.Element:
						switch ( ElementStripAndUpper( xB.Name ) )
						{
							case "X64":
								if ( xB.HasAttributes )
								{
									try
									{
										x64.register = xB.GetAttribute( "Register" );
									}
									catch ( Exception e )
									{
										ManifestDebugToLog( 10, "AppXManifest:BplBeLocx64 Register ERR=" + e.Message );
									}
								}
								break;

							case "NAME":
							case "EXEC":
							case "ICON":
							case "CLASSID":
							case "HOTICON":
							case "TOOLTIP":
							case "CLASSIDEXTENSION":
							case "BANDCLASSID":
							case "SCRIPT":
							case "BUTTONTEXT":
							case "DEFAULTVISIBLE":
							case "MENUTEXT":
							case "MENUSTATUSBAR":
							case "MENUCUSTOMIZE":
								// The same chain loop as for X86: it keeps reading while each next
								// node is an element whose name differs from the one just read.
								string apiValue;
								do
								{
									apiValue = ElementStripAndUpper( xB.Name );
									switch ( apiValue )
									{
										case "NAME":
											x64.name = xB.ReadElementContentAsString();
											break;

										case "CLASSID":
											x64.classid = xB.ReadElementContentAsString();
											break;

										case "CLASSIDEXTENSION":
											x64.classidextension = xB.ReadElementContentAsString();
											break;

										case "BANDCLASSID":
											x64.bandclassid = xB.ReadElementContentAsString();
											break;

										case "EXEC":
											x64.exec = xB.ReadElementContentAsString();
											break;

										case "SCRIPT":
											x64.script = xB.ReadElementContentAsString();
											break;

										case "BUTTONTEXT":
											x64.buttontext = xB.ReadElementContentAsString();
											break;

										case "DEFAULTVISIBLE":
											x64.defaultvisible = xB.ReadElementContentAsString();
											break;

										case "ICON":
											x64.icon = xB.ReadElementContentAsString();
											break;

										case "HOTICON":
											x64.hoticon = xB.ReadElementContentAsString();
											break;

										case "TOOLTIP":
											x64.tooltip = xB.ReadElementContentAsString();
											break;

										case "MENUTEXT":
											x64.menutext = xB.ReadElementContentAsString();
											break;

										case "MENUSTATUSBAR":
											x64.menustatusbar = xB.ReadElementContentAsString();
											break;

										case "MENUCUSTOMIZE":
											x64.menucustomize = xB.ReadElementContentAsString();
											break;

										default:
											Unknown4Debug( xB.Name );
											ManifestDebugToLog( 11, "AppXManifest:Extensions.BPLExtension.be.loc.x64 Unknown element=" + xB.Name );
											break;
									}
								} while (!apiValue.Equals(ElementStripAndUpper(xB.Name)) && xB.NodeType == XmlNodeType.Element);
								break;

							default:
								Unknown4Debug( xB.Name );
								ManifestDebugToLog( 11, "AppXManifest:Extensions.BPLExtension.be.loc.x64 Unknown element=" + xB.Name );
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
						Unknown4DebugType( xB.NodeType.ToString() );
						break;
				}
			}
			return x64;
		}

		/// <summary>
		/// BrowserContextMenu registration: the same category, Id look-ahead and Location hand-off
		/// as the other registration parsers, with Location parsed by ParseABplBcmLocation into a
		/// BPL_Reg_BContextMenu.
		/// </summary>
		private AppVManifest.BPL_Registration ParseABplBcm( XmlReader xB )
		{
			AppVManifest.BPL_Registration bpl = new AppVManifest.BPL_Registration();
			bpl.BrowserContextMenu = new AppVManifest.BPL_Reg_BContextMenu();
			while (xB.Read())
			{
				switch ( xB.NodeType )
				{
					case XmlNodeType.Element:
						switch ( ElementStripAndUpper( xB.Name ) )
						{
							case "BROWSERCONTEXTMENU":
								// The category is set from the root element name; if the reader
								// never meets a BrowserContextMenu element, category keeps the
								// constructor's value while Id and Location may still be filled.
								bpl.category = new AppVManifest.BPL_CATEGORY( "BrowserContextMenu" );
								break;

							case "ID":
								// The content read leaves the reader on the next node, so a
								// Location start tag there is handled here.
								bpl.BrowserContextMenu.id = xB.ReadElementContentAsString();
								if ( ElementStripAndUpper( xB.Name ).Equals( "LOCATION" ) )
									bpl.BrowserContextMenu.location = ParseABplBcmLocation( xB.ReadSubtree() );
								break;

							case "LOCATION":
								// The Location subtree reader stops at Location's end, so elements
								// after it are again seen by this loop.
								bpl.BrowserContextMenu.location = ParseABplBcmLocation( xB.ReadSubtree() );
								break;

							default:
								Unknown4Debug( xB.Name );
								ManifestDebugToLog( 11, "AppXManifest:Extensions.BPLExtension.bcm Unknown element=" + xB.Name );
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
						Unknown4DebugType( xB.NodeType.ToString() );
						break;
				}
			}
			return bpl;
		}
		#endregion
	}
}
