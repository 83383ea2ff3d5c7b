/*
 * Appends the extension-detail sections of a Word report to a document body. Each method writes
 * the same shape of section: a heading in the "LorroTiaHeader1" style, an intro paragraph, then
 * one or more tables. Each table is built with Doc_NewTable and filled by the class's
 * Doc_InfoTable_* row helpers, and a placeholder row is added when its source list is empty. Most
 * inputs come from the shared _Stats analysis results; the COM page instead takes its rows as a
 * parameter. The URL page also adds icon image parts to the main part and advances the class-level
 * imagecount. When EndWithNewPage is true, each method adds an empty paragraph carrying a page
 * break.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Office2013.Word;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using DocumentFormat.OpenXml.Packaging;
using System.Management.Automation;

namespace AppV_Manage.Analyzer
{
    partial class Analyze_CreateWordDoc
    {


        /// <summary>
        /// Writes the URL protocol table with one row per analyzed URL; wordDocument and mainPart
        /// are needed only to embed each handler's icon.
        /// </summary>
        private void Doc_AddURLsPage(WordprocessingDocument wordDocument, MainDocumentPart mainPart, Body body, PkgItem p,  bool EndWithNewPage)
        {
            body.AppendChild(Doc_NewParagraph("LorroTiaHeader1", "Extensions: URL Protocol Association Detail", false));
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Information about the identified URL Handlers.", false));

            List<int> mywidths = new List<int> { 500, 2500,3100 };
            Table table = Doc_NewTable(mywidths);

            // The header names six columns (URL, friendly name, icon, description, capabilities
            // flag, shell commands), matching the argument order of each Doc_InfoTable_NewRow132
            // call below.
            table.Append(Doc_InfoTable_NewHeaderRow132(new List<string> { "URL", "FriendlyName", "Icon", "Description", "Capabilities", "ShellCmds" }, mywidths, "LorroTiaTableHeaderRow"));

            // Each URL yields exactly one row, whether or not it has an icon.
            foreach (AnalyzedURL t in _Stats.analyzed_urls.urllist)
            {
                string name = t.urlname;
                string fn = "";
                string desc = "";

                // Null friendly names and descriptions become empty strings, so the row helper
                // always gets text.
                if (t.friendlyname != null) { fn = t.friendlyname; }
                if (t.description != null) { desc = t.description; }

                // A non-null byteme holds the icon bytes. They go into a new image part, and the
                // row's icon cell holds a drawing that references that part.
                if (t.byteme != null)
                {
                    // Each icon gets its own image part. Two handlers with identical bytes still
                    // produce two parts.
                    ImagePart imagePart = mainPart.AddImagePart(ImagePartType.Icon);

                    using (MemoryStream ms = new MemoryStream(t.byteme))
                    {
                        // FeedData copies the stream into the part; the using block disposes the
                        // MemoryStream once the copy is done.
                        imagePart.FeedData(ms);
                    }

                    // GetIdOfPart returns the relationship id the drawing must point at.
                    // imagecount is read and then incremented, so a URL handler that gets the
                    // value 3 leaves 4 for the next image in the document. The alt text is the URL
                    // name plus " icon".
                    DocumentFormat.OpenXml.Wordprocessing.Drawing mydrawing = MakeImageForBody(wordDocument, mainPart.GetIdOfPart(imagePart), imagecount++, name + " icon");

                    // The Capabilities column shows the bool as "True" or "False" from ToString.
                    table.Append(Doc_InfoTable_NewRow132(name, fn, mydrawing, desc, t.isOptionalViaAppCapabilities.ToString(), t.Commands, mywidths, "LorroTiaNormal"));
                }
                else
                {
                    // Without icon bytes the same row helper is given an empty string for the icon
                    // cell.
                    table.Append(Doc_InfoTable_NewRow132(name, fn, "", desc, t.isOptionalViaAppCapabilities.ToString(), t.Commands, mywidths, "LorroTiaNormal"));
                }
            }

            // An empty URL list still produces a visible row reading "None" under the header.
            if (_Stats.analyzed_urls.urllist.Count == 0)
            {
                table.Append(Doc_InfoTable_NewRow(new List<string> { "None", " ", " " }, mywidths, "LorroTiaNormal"));
            }
            body.Append(table);


            // Here the page break comes before the closing note, so the note begins the next page;
            // the other methods put the break last.
            if (EndWithNewPage) { body.AppendChild(DOC_AddNewPageToParagraph(Doc_NewParagraph("LorroTiaNormal", "", false))); }

            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "URL Handlers may imply browser integration, but often this is not the case.", false));

        }


        /// <summary>
        /// Writes three subsections in a fixed order: browser extensions, a one-row context-menu
        /// summary, and explorer bars. Each subsection has its own table and a note after it.
        /// </summary>
        private void Doc_AddBrowserAddOnsPage(Body body, PkgItem p, bool EndWithNewPage)
        {
            body.AppendChild(Doc_NewParagraph("LorroTiaHeader1", "Extensions: Browser Add-Ons Detail", false));
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Information about the identified Browser Add-ons (Extensions, Context Menu Items, Explorer Bars, and Browser Helper Objects).", false));
            

            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Browser Extensions (Menu Items, ToolBar Icons, and Page Filters", false));

            // The same width list goes to the table and to every row, so header and data cells
            // line up.
            List<int> mywidths = new List<int> { 1000, 500, 4600 };
            Table table = Doc_NewTable(mywidths);
            table.Append(Doc_InfoTable_NewHeaderRow121("Name", "InternalBasis", "Isx64", "Details" , mywidths, "LorroTiaTableHeaderRow"));

            // Each extension becomes one row. The Details cell is a list of lines built in a fixed
            // order: menu, toolbar, code behind, script, then component.
            foreach (VRegistryBrowserExtension t in _Stats.analyzed_browserExtensions.VRegistryBrowserExtensionList)
            {
                string wher;
                List<string> details = new List<string>();
                // Null and empty menu text both count as "NO".
                if (t.menutext != null && t.menutext.Length > 0)
                {
                    details.Add("Adds item to Tool Menu: YES, Text=\"" + t.menutext + "\"");
                }
                else
                {
                    details.Add("Adds item to Tool Menu: NO");
                }
                if (t.icon != null && t.icon.Length > 0)
                {
                    // Only the icon's presence is checked; buttontext is appended as is, and C#
                    // concatenation turns a null into an empty string.
                    details.Add("Adds icon to Tool Toolbar: YES, ButtonText=\"" + t.buttontext + "\"");
                }
                else
                {
                    details.Add("Adds icon to Tool Toolbar: NO");
                }
                // A COM CLSID takes priority. When clsidextension is set, exec is not reported
                // even if it also has a value.
                if (t.clsidextension != null && t.clsidextension.Length > 0)
                {
                    details.Add("Code behind is COM Object: CLSID=" + t.clsidextension);
                }
                else if (t.exec != null && t.exec.Length > 0)
                {
                    details.Add("Code behind executes cmd: " + t.exec);
                }
                // The script line is independent of the CLSID/exec choice, so an extension can
                // report both.
                if (t.script != null && t.script.Length > 0)
                {
                    details.Add("Code behind executes script: " + t.script);
                }
                // When CLSID equals the literal, the toolbar-specific line is added and then the
                // general component line as well, giving two lines. Any other non-empty CLSID
                // gives only the general line.
                if (t.CLSID != null && t.CLSID.Length > 0)
                {
                    if (t.CLSID.Equals("{1FBA04EE-3024-11D2-8F1F-0000F87ABD16}"))
                    {
                        details.Add("This extension plugs into std IE 'Tool' Toolbar Component: " + t.CLSID);
                    }
                    details.Add("This extension plugs into IE Component: " + t.CLSID);
                }

                // The InternalBasis column shows "HKLM" for machine-based extensions and "HKCU"
                // for all others.
                if (t.islocalmachinebased)
                {
                    wher = "HKLM";
                }
                else
                {
                    wher = "HKCU";
                }


                // RegKey fills the Name column, and isX64 is shown as "True" or "False".
                table.Append(Doc_InfoTable_NewRow121(t.RegKey, wher, t.isX64.ToString(), details, mywidths, "LorroTiaNormal"));
            }

            if (_Stats.analyzed_browserExtensions.VRegistryBrowserExtensionList.Count == 0)
            {
                table.Append(Doc_InfoTable_NewRow(new List<string> { "None", " ", " " }, mywidths, "LorroTiaNormal"));
            }

            body.Append(table);
            // The publishing advice paragraph is added after the table whether or not extensions
            // were found.
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Browser Extensions that are HKLM based should be published globally to prevent double exposure; similarly HKCU based should be published to Users.", false));





            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Browser Context Menus.", false));

            // The context-menu table has a narrower last column (3500) than the extension table
            // (4600).
            List<int> mywidthsa = new List<int> { 1000, 500, 3500 };
            Table tablea = Doc_NewTable(mywidthsa);
            tablea.Append(Doc_InfoTable_NewHeaderRow121("Name", "InternalBasis", "Isx64", "Details", mywidthsa, "LorroTiaTableHeaderRow"));
            // Context menus are summarized in a single row, not one row per item. The first cell
            // holds the count of menus, and the details cell holds notes driven by the override
            // and deletion counters.
            string contextmenu_details = "";
            if (_Stats.analyzed_browserContextMenus.Count_KeyOverrides > 0)
            {
                // If both counters are non-zero, the two sentences are joined back to back with no
                // separator.
                contextmenu_details += "Extension key is marked OverrideLocal; will hide native extensions.";
            }
            if (_Stats.analyzed_browserContextMenus.Count_KeyDeletions > 0)
            {
                contextmenu_details += "Extension key is marked DELETED; will hide native extensions.";
            }
            // This summary row is always written, so a package with no context menus shows "0"
            // rather than "None".
            tablea.Append(Doc_InfoTable_NewRow(new List<string> { _Stats.analyzed_browserContextMenus.Count_BrowserContextMenus.ToString(), " ", contextmenu_details }, mywidthsa, "LorroTiaNormal"));
            body.Append(tablea);

            
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Browser Context Menus are invoked by right-clicking on a web-page, similar to a shell extension context menu.", false));






            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Browser Explorer Bars.", false));

            List<int> mywidthsb = new List<int> { 1000, 500, 3500 };
            Table tableb = Doc_NewTable(mywidthsb);
            tableb.Append(Doc_InfoTable_NewHeaderRow121("Name", "InternalBasis", "Isx64", "Details", mywidthsb, "LorroTiaTableHeaderRow"));
            // One row per explorer bar, keyed by its guid, with internalislm and isx64 shown as
            // "True" or "False".
            foreach (AnalyzeBrowserExplorerBar e in _Stats.analyzed_browserExplorerBars.ExplorerBarList)
            {
                List<string> db = new List<string>();
                // A null barsize still adds one empty line, so the details list passed to the row
                // helper is never empty.
                if (e.barsize != null)
                {
                    db.Add("BarSize: " + e.barsize);
                }
                else
                {
                    db.Add("");
                }
                tableb.Append(Doc_InfoTable_NewRow121(e.guid, e.internalislm.ToString(), e.isx64.ToString(), db, mywidthsb, "LorroTiaNormal"));
            }

            // This placeholder row uses an empty string rather than a space in its last cell.
            if (_Stats.analyzed_browserExplorerBars.ExplorerBarList.Count == 0)
            {
                tableb.Append(Doc_InfoTable_NewRow(new List<string> { "None", " ", "" }, mywidthsb, "LorroTiaNormal"));
            }

            

            body.Append(tableb);
            // The explanatory note is appended after the table whether or not bars were found.
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Browser Explorer Bars are horizontal or vertical bands placed inside the document window.  These are not externally published and are not subject to JitV.", false));



            if (EndWithNewPage) { body.AppendChild(DOC_AddNewPageToParagraph(Doc_NewParagraph("LorroTiaNormal", "", false))); }

        }




        /// <summary>
        /// Writes the ActiveX table. One display row can produce up to four table rows: x86
        /// registration, x64 registration, COM x86 and COM x64.
        /// </summary>
        private void Doc_AddAXsPage(Body body, PkgItem p, bool EndWithNewPage)
        {
            body.AppendChild(Doc_NewParagraph("LorroTiaHeader1", "Extensions: ActiveX Detail", false));

            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Information about the identified ActiveX components.", false));

            List<int> mywidths = new List<int> { 1000, 500, 4600 };
            Table table = Doc_NewTable(mywidths);
            // The Bit column receives the literal "x86" or "x64" for each row written below.
            table.Append(Doc_InfoTable_NewHeaderRow(new List<string> { "ID", "Bit", "Details" }, mywidths, "LorroTiaTableHeaderRow"));

            // Each row is tested against four independent conditions, so none of them excludes the
            // others.
            foreach (Anal_DisplayAxRow t in _Stats.Anal_DisplayAxRow)
            {
                // The check is an exact, case-sensitive match on the display text "x86: YES"; any
                // other text means no x86 row.
                if (t.x86_present.Equals("x86: YES"))
                {
                    // The details start with four pre-formatted status strings. Then each file
                    // extension adds six lines in a fixed order; for example, two extensions make
                    // 4 + 12 = 16 lines.
                    List<string> details = new List<string>();
                    details.Add(t.x86_preapproved);
                    details.Add(t.x86_has_mimedatabase);
                    details.Add(t.x86_has_internetexplorer);
                    details.Add(t.x86_has_fileextensions);
                    foreach (var x in t.x86_fileextensions)
                    {
                        details.Add(x.name);
                        details.Add(x.progid);
                        details.Add(x.contenttype);
                        details.Add(x.perceivedtype);
                        details.Add(x.mimeassociation);
                        details.Add(x.has_previewhandler);
                    }
                    // The same applicationId appears in the ID column of every row this display
                    // row produces.
                    table.Append(Doc_InfoTable_NewRow111(t.applicationId, "x86", details, mywidths, "LorroTiaNormal"));
                }
                // The x64 branch mirrors the x86 one, reading the x64_* fields instead.
                if (t.x64_present.Equals("x64: YES"))
                {
                    List<string> details = new List<string>();
                    details.Add(t.x64_preapproved);
                    details.Add(t.x64_has_mimedatabase);
                    details.Add(t.x64_has_internetexplorer);
                    details.Add(t.x64_has_fileextensions);
                    foreach (var x in t.x64_fileextensions)
                    {
                        details.Add(x.name);
                        details.Add(x.progid);
                        details.Add(x.contenttype);
                        details.Add(x.perceivedtype);
                        details.Add(x.mimeassociation);
                        details.Add(x.has_previewhandler);
                    }
                    table.Append(Doc_InfoTable_NewRow111(t.applicationId, "x64", details, mywidths, "LorroTiaNormal"));
                }
                // COM rows are written only when bHasCom is true, and then separately for each
                // bitness flag.
                if (t.bHasCom == true)
                {
                    if (t.bComHasx86 == true)
                    {
                        // The details open with the hasCom text. Each non-empty list (ProgIds,
                        // type libraries, AppIds) then adds a label line and its items, each
                        // indented by three spaces.
                        List<string> comdetails = new List<string>();
                        comdetails.Add(t.hasCom);
                        if (t.ComProgIds.Count > 0)
                        {
                            comdetails.Add("ProgIds:");
                            foreach(var x in t.ComProgIds)
                            {
                                comdetails.Add("   " + x);
                            }
                        }
                        if (t.ComTypeLibraries.Count > 0)
                        {
                            comdetails.Add("TypeLibraries:");
                            foreach (var x in t.ComTypeLibraries)
                            {
                                comdetails.Add("   " + x);
                            }
                        }
                        if (t.ComAppIds.Count > 0)
                        {
                            comdetails.Add("AppIds:");
                            foreach (var x in t.ComAppIds)
                            {
                                comdetails.Add("   " + x);
                            }
                        }
                        table.Append(Doc_InfoTable_NewRow111(t.applicationId, "x86", comdetails, mywidths, "LorroTiaNormal"));
                    }
                    if (t.bComHasx64 == true)
                    {
                        // This reads the same ComProgIds, ComTypeLibraries and ComAppIds lists as
                        // the x86 branch, so the two COM rows differ only in the Bit column.
                        List<string> comdetails = new List<string>();
                        comdetails.Add(t.hasCom);
                        if (t.ComProgIds.Count > 0)
                        {
                            comdetails.Add("ProgIds:");
                            foreach (var x in t.ComProgIds)
                            {
                                comdetails.Add("   " + x);
                            }
                        }
                        if (t.ComTypeLibraries.Count > 0)
                        {
                            comdetails.Add("TypeLibraries:");
                            foreach (var x in t.ComTypeLibraries)
                            {
                                comdetails.Add("   " + x);
                            }
                        }
                        if (t.ComAppIds.Count > 0)
                        {
                            comdetails.Add("AppIds:");
                            foreach (var x in t.ComAppIds)
                            {
                                comdetails.Add("   " + x);
                            }
                        }
                        table.Append(Doc_InfoTable_NewRow111(t.applicationId, "x64", comdetails, mywidths, "LorroTiaNormal"));
                    }
                }
            }

            // "None" is written only when the display list is empty. If rows exist but none of the
            // four conditions holds, the table keeps just its header.
            if (_Stats.Anal_DisplayAxRow.Count == 0)
            {
                table.Append(Doc_InfoTable_NewRow(new List<string> { "None", " ", " " }, mywidths, "LorroTiaNormal"));
            }
            body.Append(table);
            // The closing note is added after the table whether or not any ActiveX rows were
            // written.
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "ActiveX may integrate with explorer or iexplorer.", false));





            if (EndWithNewPage) { body.AppendChild(DOC_AddNewPageToParagraph(Doc_NewParagraph("LorroTiaNormal", "", false))); }

        }




        /// <summary>
        /// Writes a two-column shell extension table with one row per detected module, based on
        /// _Stats.analyzed_shellextensions.sexts.
        /// </summary>
        private void Doc_AddShellextionsPage(Body body, PkgItem p, bool EndWithNewPage)
        {
            body.AppendChild(Doc_NewParagraph("LorroTiaHeader1", "Extensions: Shell Extension modules detail", false));

            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Information about the detected Shell Extension modules used by explorer.exe.", false));

            List<int> mywidths = new List<int> { 2000, 3100 };
            Table table = Doc_NewTable(mywidths);
            table.Append(Doc_InfoTable_NewHeaderRow( new List<string> { "Module", "Details" }, mywidths, "LorroTiaTableHeaderRow"));

            foreach (Anal_DisplaySextRow t in _Stats.analyzed_shellextensions.sexts)
            {
                // The Module cell holds category, subcategory and clsid, one per line; the Details
                // cell holds the module's additional detail lines.
                List<string> Source = new List<string>();
                List<string> furtherDetails = new List<string>();
                Source.Add(t.category);
                Source.Add(t.subcategory);
                Source.Add(t.clsid);
                    
                // A null AdditionalDetails leaves the Details cell with no lines instead of
                // failing.
                if (t.AdditionalDetails != null)
                {
                    foreach (var x in t.AdditionalDetails)
                    {
                        furtherDetails.Add(x.stuff);
                    }
                }

                // Doc_InfoTable_NewRow11 takes a list for each cell, so every string in Source and
                // furtherDetails becomes its own line.
                table.Append(Doc_InfoTable_NewRow11(Source, furtherDetails, mywidths, "LorroTiaNormal"));
            }


            // With no modules, the table shows "None" in the Module column and an empty Details
            // cell.
            if (_Stats.analyzed_shellextensions.sexts.Count == 0)
            {
                table.Append(Doc_InfoTable_NewRow(new List<string> { "None", "" }, mywidths, "LorroTiaNormal"));
            }
            body.Append(table);






            if (EndWithNewPage) { body.AppendChild(DOC_AddNewPageToParagraph(Doc_NewParagraph("LorroTiaNormal", "", false))); }

        }



        /// <summary>
        /// Writes the COM objects table from the caller's dispcomrow collection rather than _Stats,
        /// using one row per entry.
        /// </summary>
        private void Doc_AddCOMsPage(Body body, PkgItem p, ObservableCollection<Anal_DisplayComRow> dispcomrow, bool EndWithNewPage)
        {
            body.AppendChild(Doc_NewParagraph("LorroTiaHeader1", "Extensions: COM Objects Detail", false));

            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Information about the COM objects in the package.", false));

            List<int> mywidths = new List<int> { 3000, 6100 };
            Table table = Doc_NewTable(mywidths);
            table.Append(Doc_InfoTable_NewHeaderRow(new List<string> { "Object", "Details" }, mywidths, "LorroTiaTableHeaderRow"));

            foreach (Anal_DisplayComRow t in dispcomrow)
            {
                // The Object cell lists EntryType, SubType, ClassIdOrEquiv and Name, one per line.
                List<string> Source = new List<string>();
                List<string> furtherDetails = new List<string>();
                Source.Add(t.EntryType);
                Source.Add(t.SubType);
                Source.Add(t.ClassIdOrEquiv);
                Source.Add(t.Name);
                // detail1, detail2, detail3 and Usage are read without null checks, so each must
                // be non-null; empty ones are left out.
                if (t.detail1.Length > 0)
                {
                    furtherDetails.Add(t.detail1);
                }
                if (t.detail2.Length > 0)
                {
                    furtherDetails.Add(t.detail2);
                }
                if (t.detail3.Length > 0)
                {
                    furtherDetails.Add(t.detail3);
                }
                if (t.Usage.Length > 0)
                {
                    furtherDetails.Add(t.Usage);
                }
                // Each extra-detail node adds its RootTitle. Up to three indented blocks follow
                // it: ProgIDs, implemented categories and AppIDs.
                foreach (Anal_DisplayComExDetails detail in t.ExDetailTreeSource)
                {
                    furtherDetails.Add(detail.RootTitle);
                    // A block is written only when its first group has entries; otherwise the
                    // whole block is skipped, including any later groups. Inside the block the
                    // label has two spaces of indent, names have four and their attributes have
                    // six.
                    if (detail.ProgIDs != null && detail.ProgIDs.Count > 0 && detail.ProgIDs[0].ProgIDs.Count > 0)
                    {
                        furtherDetails.Add("  ProgIDS:");
                        foreach (Anal_DisplayComExDetails_ProgIds progid in detail.ProgIDs)
                        {
                            foreach (Anal_DisplayComExDetails_ProgId prid in progid.ProgIDs)
                            {
                                // Each ProgID field is written only when non-null and non-empty,
                                // so an entry may add between zero and four lines.
                                if (prid.Name != null && prid.Name.Length > 0)
                                {
                                    furtherDetails.Add("    " + prid.Name);
                                }
                                if (prid.Description != null && prid.Description.Length > 0)
                                {
                                    furtherDetails.Add("      " + prid.Description);
                                }
                                if (prid.ClassId != null && prid.ClassId.Length > 0)
                                {
                                    furtherDetails.Add("      " + prid.ClassId);
                                }
                                if (prid.CurrentVersionProgId != null && prid.CurrentVersionProgId.Length > 0)
                                {
                                    furtherDetails.Add("      " + prid.CurrentVersionProgId);
                                }
                            }
                        }
                    }
                    // Implemented categories follow the same first-group test and indentation,
                    // adding up to two lines (Name, Id) per implementation.
                    if (detail.ImplCategories != null && detail.ImplCategories.Count > 0 && detail.ImplCategories[0].Implementations.Count > 0)
                    {
                        furtherDetails.Add("  Implemented Categories:");
                        foreach (Anal_DisplayComExDetail_Implementations impl in detail.ImplCategories)
                        {
                            foreach (Anal_DisplayComExDetail_Implementation prid in impl.Implementations)
                            {
                                if (prid.Name != null && prid.Name.Length > 0)
                                {
                                    furtherDetails.Add("    " + prid.Name);
                                }
                                if (prid.Id != null && prid.Id.Length > 0)
                                {
                                    furtherDetails.Add("      " + prid.Id);
                                }
                            }
                        }
                    }
                    // AppIDs follow the same pattern, adding up to three lines per AppID: Name, Id
                    // and RunAs.
                    if (detail.AppIDs != null && detail.AppIDs.Count > 0 && detail.AppIDs[0].AppIds.Count > 0)
                    {
                        furtherDetails.Add("  AppIDs:");
                        foreach (Anal_DisplayComExDetail_AppIds appid in detail.AppIDs)
                        {
                            foreach (Anal_DisplayComExDetail_AppId prid in appid.AppIds)
                            {
                                if (prid.Name != null && prid.Name.Length > 0)
                                {
                                    furtherDetails.Add("    " + prid.Name);
                                }
                                if (prid.Id != null && prid.Id.Length > 0)
                                {
                                    furtherDetails.Add("      " + prid.Id);
                                }
                                if (prid.RunAs != null && prid.RunAs.Length > 0)
                                {
                                    furtherDetails.Add("      " + prid.RunAs);
                                }
                            }
                        }
                    }

                }

                // All gathered lines for one COM entry go into a single table row.
                table.Append(Doc_InfoTable_NewRow11(Source, furtherDetails, mywidths, "LorroTiaNormal"));
            }


            // An empty collection produces a "None" row, so the section always has at least one
            // data row.
            if (dispcomrow.Count == 0)
            {
                table.Append(Doc_InfoTable_NewRow(new List<string> { "None", "" }, mywidths, "LorroTiaNormal"));
            }
            body.Append(table);




            // The page-break paragraph is the last thing added, so whatever section comes next
            // begins on a new page.
            if (EndWithNewPage) { body.AppendChild(DOC_AddNewPageToParagraph(Doc_NewParagraph("LorroTiaNormal", "", false))); }

        }
    }
}
