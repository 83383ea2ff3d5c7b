/*
 * Builds the extension and font sections of a Word report for an analyzed package. Each method
 * appends headings, explanatory paragraphs and tables to the supplied body in the order a reader
 * will see them. The methods do no analysis: they read results already collected in the shared
 * _Stats object, and the services page also reads the manifest service list through p. Each table
 * is created from a list of column widths, gets a header row, then one row per item, or a single
 * None row when the source list is empty. When EndWithNewPage is true, a method ends with an empty
 * paragraph that carries a page break, so the next section starts on a new page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using w = DocumentFormat.OpenXml.Wordprocessing;
using AppV_Manage.AppVManifest;

namespace AppV_Manage.Analyzer
{
    partial class Analyze_CreateWordDoc
    {
        /// <summary>
        /// Writes three two-column tables from _Stats.analyzed_appcapabilities: file extensions,
        /// URL schemes and MIME types, each after its own intro paragraph. The second column shows
        /// the item's is64bit flag as True or False through bool.ToString, under the IsWow heading.
        /// </summary>
        private void Doc_AddApplicationCapabilitiesPage(w.Body body, PkgItem p, bool EndWithNewPage)
        {
            body.AppendChild(Doc_NewParagraph("LorroTiaHeader1", "Extensions: Application Capabilities Detail", false));
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Information about the FTAs listed in Application Capabilities", false));

            // The same width list goes to the table, its header row and every data row, so the
            // cells line up with the declared columns.
            List<int> ColGrid = new List<int> { 3000, 2000 };
            w.Table table = Doc_NewTable(ColGrid);
            table.Append(Doc_InfoTable_NewHeaderRow(new List<string> { "Ext", "IsWow" }, ColGrid, "LorroTiaTableHeaderRow")
                         );

            // An empty list still gives a table, holding one None row with a blank second cell, so
            // the header never stands alone.
            if (_Stats.analyzed_appcapabilities.ftas.Count > 0)
            {
                foreach (AnalyzedAC_FileAssociation e in _Stats.analyzed_appcapabilities.ftas)
                {
                    table.Append(
                         Doc_InfoTable_NewRow(new List<string> { e.extension, e.is64bit.ToString() }, ColGrid, "LorroTiaNormal")
                        );
                }
            }
            else
            {
                table.Append(
                             Doc_InfoTable_NewRow(new List<string> { "None", "" }, ColGrid, "LorroTiaNormal")
                            );
            }
            body.Append(table);

            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Information about the URLs listed in Application Capabilities", false));

            // Each table gets its own width list, although the widths match the first table.
            List<int> ColGrid2 = new List<int> { 3000, 2000 };
            w.Table table2 = Doc_NewTable(ColGrid2);
            table2.Append(Doc_InfoTable_NewHeaderRow(new List<string> { "Scheme", "IsWow" }, ColGrid2, "LorroTiaTableHeaderRow")
                         );

            if (_Stats.analyzed_appcapabilities.urls.Count > 0)
            {
                foreach (AnalyzedAC_UrlAssociation e in _Stats.analyzed_appcapabilities.urls)
                {
                    table2.Append(
                         Doc_InfoTable_NewRow(new List<string> { e.scheme, e.is64bit.ToString() }, ColGrid2, "LorroTiaNormal")
                        );
                }
            }
            else
            {
                table2.Append(
                             Doc_InfoTable_NewRow(new List<string> { "None", "" }, ColGrid2, "LorroTiaNormal")
                            );
            }
            body.Append(table2);

            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Information about the Mime Associations listed in Application Capabilities", false));

            List<int> ColGrid3 = new List<int> { 3000, 2000 };
            w.Table table3 = Doc_NewTable(ColGrid3);
            table3.Append(Doc_InfoTable_NewHeaderRow(new List<string> { "Mime Type", "IsWow" }, ColGrid3, "LorroTiaTableHeaderRow")
                         );

            if (_Stats.analyzed_appcapabilities.mimes.Count > 0)
            {
                foreach (AnalyzedAC_MimeAssociation e in _Stats.analyzed_appcapabilities.mimes)
                {
                    table3.Append(
                         Doc_InfoTable_NewRow(new List<string> { e.type, e.is64bit.ToString() }, ColGrid3, "LorroTiaNormal")
                        );
                }
            }
            else
            {
                table3.Append(
                             Doc_InfoTable_NewRow(new List<string> { "None", "" }, ColGrid3, "LorroTiaNormal")
                            );
            }
            body.Append(table3);
            if (EndWithNewPage)
                body.AppendChild(DOC_AddNewPageToParagraph(Doc_NewParagraph("LorroTiaNormal", "", false)));
        }

        /// <summary>
        /// Lists each App Path with its name in the narrow first column and a multi-line details
        /// cell built from its default program and its path list.
        /// </summary>
        private void Doc_AddAppPathsPage(w.Body body, PkgItem p, bool EndWithNewPage)
        {
            body.AppendChild(Doc_NewParagraph("LorroTiaHeader1", "Extensions: App Paths Detail", false));
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Information about the AppPaths listed in the package.", false));

            List<int> ColGrid = new List<int> { 1000, 5100 };
            w.Table table = Doc_NewTable(ColGrid);
            table.Append(Doc_InfoTable_NewHeaderRow(new List<string> { "Program", "Details" }, ColGrid, "LorroTiaTableHeaderRow")
                         );

            if (_Stats.analyzed_apppaths.AppPathList.Count > 0)
            {
                foreach (AppPath e in _Stats.analyzed_apppaths.AppPathList)
                {
                    List<string> details = new List<string>();
                    // A null default and an empty default are both skipped, so a row can show only
                    // the path list, or nothing at all under Details.
                    if (e.Default != null && e.Default.Length > 0)
                        details.Add("Program: " + e.Default);
                    // Paths is checked only for null, so an empty string still adds the Path
                    // Pre-pend List heading with no entries under it.
                    if (e.Paths != null)
                    {
                        details.Add("Path Pre-pend List:");
                        // Splitting on semicolons keeps empty pieces; for example "C:\a;;C:\b;"
                        // gives four pieces, and the length check drops the two empty ones,
                        // leaving two indented lines.
                        string[] s = e.Paths.Split(new char[] { ';' });
                        foreach (string k in s)
                        {
                            if (k.Length > 0)
                                details.Add("   " + k);
                        }
                    }
                    // The first cell gets a one-item list holding the name, and the collected
                    // details list goes to the wider second column.
                    table.Append(
                            Doc_InfoTable_NewRow11(new List<string> { e.Name}, details, ColGrid, "LorroTiaNormal")
                         );

                }
            }
            else
            {
                table.Append(
                             Doc_InfoTable_NewRow(new List<string> { "None", "" }, ColGrid, "LorroTiaNormal")
                            );
            }
            // These two notes are appended before the table, even though the table was built
            // first, so in the document they appear above it.
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "AppPaths affect explorer search for programs, such as in the start/run box or Windows 8+ start screen.", false));
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "When an AppPath has Search Path list, the list is pre-pended to the path search list when the app is running.", false));
            body.Append(table);
            if (EndWithNewPage)
                body.AppendChild(DOC_AddNewPageToParagraph(Doc_NewParagraph("LorroTiaNormal", "", false)));
        }

        /// <summary>
        /// Writes one row per software client registration, showing its type and the details list
        /// that the analysis already stored on each entry.
        /// </summary>
        private void Doc_AddSoftwareClientsPage(w.Body body, PkgItem p, bool EndWithNewPage)
        {
            body.AppendChild(Doc_NewParagraph("LorroTiaHeader1", "Extensions: Software Clients Detail", false));
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Information about the Software Client Registrations in the package.", false));

            List<int> ColGrid = new List<int> { 1000, 5100 };
            w.Table table = Doc_NewTable(ColGrid);
            table.Append(Doc_InfoTable_NewHeaderRow(new List<string> { "Type", "Details" }, ColGrid, "LorroTiaTableHeaderRow")
                         );

            if (_Stats.analyzed_softwareclients.SoftwareClientList.Count > 0)
            {
                foreach (AnalyzeSoftwareClient e in _Stats.analyzed_softwareclients.SoftwareClientList)
                {
                    // e.details is passed through as it stands; this method does not filter or
                    // format its lines.
                    table.Append(
                            Doc_InfoTable_NewRow11(new List<string> { e.type }, e.details, ColGrid, "LorroTiaNormal")
                         );

                }
            }
            else
            {
                table.Append(
                             Doc_InfoTable_NewRow(new List<string> { "None", "" }, ColGrid, "LorroTiaNormal")
                            );
            }
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "SoftwareClients replace certain OS supplied functionality.", false));
            body.Append(table);
            if (EndWithNewPage)
                body.AppendChild(DOC_AddNewPageToParagraph(Doc_NewParagraph("LorroTiaNormal", "", false)));
        }

        /// <summary>
        /// Describes each side-by-side assembly as one row, with its identity attributes on the
        /// left and its payload file names on the right. The table is followed by notes and two
        /// hyperlinks.
        /// </summary>
        private void Doc_AddSxSsPage(w.Body body, PkgItem p, bool EndWithNewPage)
        {
            body.AppendChild(Doc_NewParagraph("LorroTiaHeader1", "Extensions: Side By Side modules detail", false));
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Information about the detected SxS modules that will be natively deployed upon publishing.", false));

            List<int> ColGrid = new List<int> { 1000, 5100 };
            w.Table table = Doc_NewTable(ColGrid);
            table.Append(Doc_InfoTable_NewHeaderRow(new List<string> { "Sxs Group", "Files" }, ColGrid, "LorroTiaTableHeaderRow")
                         );


            if (_Stats.analyzed_sxss.sxsList.Count > 0)
            {
                foreach (Extension_SxSAssembly e in _Stats.analyzed_sxss.sxsList)
                {
                        List<string> details = new List<string>();
                        List<string> files = new List<string>();
                        // Each identity field is added only when it is non-null and non-empty, so
                        // the first cell lists only the attributes the assembly has, in Name,
                        // Type, Language, architecture, Version order.
                        if (e.Name != null && e.Name.Length > 0)
                            details.Add("Name: " + e.Name);
                        if (e.Type != null && e.Type.Length > 0)
                            details.Add("Type: " + e.Type);
                        if (e.Language != null && e.Language.Length > 0)
                            details.Add("Language: " + e.Language);
                        if (e.ProcessorArchitecture != null && e.ProcessorArchitecture.Length > 0)
                            details.Add("Processor Architecture: " + e.ProcessorArchitecture);
                        if (e.Version != null && e.Version.Length > 0)
                            details.Add("Version: " + e.Version);
                        // A null payload list leaves the Files cell empty rather than throwing.
                        if (e.payloadfiles != null)
                        {
                            foreach (SxS_PayloadFile pl in e.payloadfiles)
                            {
                                files.Add(pl.File);
                            }
                        }

                        // Unlike the other pages, both cells here take multi-line lists: details
                        // on the left, files on the right.
                        table.Append(
                                Doc_InfoTable_NewRow11(details, files, ColGrid, "LorroTiaNormal")
                             );

                }
            }
            else
            {
                table.Append(
                             Doc_InfoTable_NewRow(new List<string> { "None", "" }, ColGrid, "LorroTiaNormal")
                            );
            }
            body.Append(table);
            // This note is appended after the table, so it reads as a footnote to it.
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Certain VC++ RunTime and Msxml files are incompatible with App-V, so the sequencer will detect these and deploy them natively to the client machine when the package is published. This will slow down publishing (even when already present), and may create a security risk.", false));
            
            // The paragraph is built from mixed runs: the intro text comes from Doc_NewParagraph,
            // then a hyperlink run, a plain text run and a second hyperlink run. Both links are
            // created with mainPart passed in.
            w.Paragraph para = Doc_NewParagraph("LorroTiaNormal", "Use this link to map version strings above to installers for", false);
            para.Append(Doc_CreateHyperlinkRun(mainPart, "VC++ Runtimes", "https://www.lorrotia.com/appv/index.php/resources/tools/167-visual-studio-runtime-versions-chart"));
            para.Append(Doc_CreateRunKS(" Use this link to map version strings above to installers for"));
            para.Append(Doc_CreateHyperlinkRun(mainPart, "Msxml Runtimes", "https://www.lorrotia.com/appv/index.php/resources/tools/168-msxml-runtime-versions-chart"));
            body.AppendChild(para);

            if (EndWithNewPage)
                body.AppendChild(DOC_AddNewPageToParagraph(Doc_NewParagraph("LorroTiaNormal", "", false)));
        }

        /// <summary>
        /// Writes a summary table of service counts, then up to two detail tables: services found
        /// in the manifest, and services ignored because of their logon account.
        /// </summary>
        private void Doc_AddServicesPage(w.Body body, PkgItem p, bool EndWithNewPage)
        {
            body.AppendChild(Doc_NewParagraph("LorroTiaHeader1", "Extensions: Services Details", false));
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Information any Virtual Services in the package.", false));

            // Summary counts are formatted with N0, which adds group separators for the current
            // culture; for example, 1234 prints as 1,234 under en-US.
            List<int> ColGrid = new List<int> { 750, 500, 4850 };
            w.Table table = Doc_NewTable(ColGrid);
            table.Append(Doc_InfoTable_NewHeaderRow(new List<string> { "Category", "Count", "Information" }, ColGrid, "LorroTiaTableHeaderRow")
                         );

            table.Append(
                    Doc_InfoTable_NewRow(new List<string> { "Total", _Stats.analyzedServices.VRegistryServiceList.Count.ToString("N0"), "Services detected by sequencer and/or analyzer." }, ColGrid, "LorroTiaNormal")
                );
            // The Detected count comes from the package manifest through p, not from _Stats, so it
            // can differ from Total.
            table.Append(
                    Doc_InfoTable_NewRow(new List<string> { "Detected", p.PkgAppxManifest.manifest.extensions.ServiceList.Count.ToString("N0"), "Services detected by sequencer only." }, ColGrid, "LorroTiaNormal")
                );
            table.Append(
                    Doc_InfoTable_NewRow(new List<string> { "Ignored", _Stats.analyzedServices.Count_ServicesNotLocalMachine.ToString("N0"), "Virtual Services that are ignored due to service account." }, ColGrid, "LorroTiaNormal")
                );
            table.Append(
                    Doc_InfoTable_NewRow(new List<string> { "AutoStart", _Stats.analyzedServices.autostart.ToString("N0"), "Virtual Services that will autostart with the virtual environment." }, ColGrid, "LorroTiaNormal")
                );
            table.Append(
                Doc_InfoTable_NewRow(new List<string> { "Manual", _Stats.analyzedServices.manual.ToString("N0"), "Virtual Services that will start if requested by the app." }, ColGrid, "LorroTiaNormal")
            );
            table.Append(
                Doc_InfoTable_NewRow(new List<string> { "Disabled", _Stats.analyzedServices.disabled.ToString("N0"), "Virtual Services that are disabled." }, ColGrid, "LorroTiaNormal")
            );

            body.Append(table);

            // The detail table is written only when Total minus Ignored is positive. For example,
            // 5 services with 2 ignored gives 3, so the table appears. Its rows, however, are
            // chosen by FoundInManifest and not by the ignore count.
            if ((_Stats.analyzedServices.VRegistryServiceList.Count - _Stats.analyzedServices.Count_ServicesNotLocalMachine) > 0)
            {
                body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "", false));
                body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Details on supported Services Extensions in the package.", false));

                List<int> ColGrid2 = new List<int> { 500, 750, 4850 };
                w.Table table2 = Doc_NewTable(ColGrid2);
                table2.Append(Doc_InfoTable_NewHeaderRow122(new List<string> { "Index", "Name", "Start", "Path", "Type" }, ColGrid2, "LorroTiaTableHeaderRow")
                     );


                // i counts only the rows actually written, so indexes stay consecutive when
                // services are skipped. For example, with services A, B and C where B is not found
                // in the manifest, A shows as 1 and C as 2 here, and B shows as 1 in the ignored
                // table.
                int i = 1;
                foreach (VRegistryService vr in _Stats.analyzedServices.VRegistryServiceList)
                {
                    if (vr.FoundInManifest)
                    {
                        string ste = "";
                        // Start is mapped to a label, and any value outside 0 to 4 prints as
                        // other. Value 2 splits on DelayedAutoStart being exactly 1. Value 3
                        // splits on whether any triggers were counted; for example, Start 3 with
                        // CountTriggers 2 gives Manual (Triggered).
                        switch (vr.Start)
                        {
                            case 0:
                                ste = "Boot";
                                break;
                            case 1:
                                ste = "System";
                                break;
                            case 2:
                                if (vr.DelayedAutoStart == 1)
                                    ste = "Automatic (Delayed)";
                                else
                                    ste = "Automatic";
                                break;
                            case 3:
                                if (vr.CountTriggers > 0)
                                    ste = "Manual (Triggered)";
                                else
                                    ste = "Manual";
                                break;
                            case 4:
                                ste = "Disabled";
                                break;
                            default:
                                ste = "other";
                                break;
                        }

                        string typ = "";
                        // Type is matched as a whole value, not as separate bit flags. Any
                        // combination other than 272 (16 plus 256) falls to the default and leaves
                        // the Type cell blank.
                        switch (vr.Type)
                        {
                            case 1:
                                typ = "Device Driver";
                                break;
                            case 2:
                                typ = "File System driver";
                                break;
                            case 4:
                                typ = "Adapter";
                                break;
                            case 16:
                                typ = "Service (exe)";
                                break;
                            case 32:
                                typ = "Service (dll)";
                                break;
                            case 272:
                                typ = "Service (exe)+";
                                break;
                            default:
                                typ = "";
                                break;
                        }

                        string ea = "";
                        // A null ImagePath becomes an empty string, so the Path cell gets text
                        // instead of null.
                        if (vr.ImagePath != null)
                            ea = vr.ImagePath;

                        // The row helper takes the five values by position, in the same order as
                        // the header list: Index, Name, Start, Path, Type.
                        table2.Append(
                            Doc_InfoTable_NewRow122(i.ToString("N0"), vr.DisplayName, ste, ea, typ, ColGrid2, "LorroTiaNormal")
                        );
                        // The counter only advances inside the FoundInManifest branch, so skipped
                        // services use up no index.
                        i++;
                    }
                }

                body.Append(table2);
            }


            // This table appears whenever the ignore count is positive, and lists every service
            // not found in the manifest, with its own index starting again at 1.
            if (_Stats.analyzedServices.Count_ServicesNotLocalMachine > 0)
            {
                body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "", false));
                body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Details on Services ignored due to service logon account.", false));

                // Two columns are enough here because only the index and the display name are
                // shown.
                List<int> ColGrid2 = new List<int> { 750, 4250 };
                w.Table table2 = Doc_NewTable(ColGrid2);
                table2.Append(Doc_InfoTable_NewHeaderRow(new List<string> { "Index", "Name" }, "LorroTiaTableHeaderRow")
                     );


                int i = 1;
                foreach (VRegistryService vr in _Stats.analyzedServices.VRegistryServiceList)
                {
                    if (!vr.FoundInManifest)
                    {
                        table2.Append(
                            Doc_InfoTable_NewRow(new List<string> { i.ToString("N0"), vr.DisplayName}, ColGrid2, "LorroTiaNormal")
                        );
                        i++;
                    }
                }

                body.Append(table2);
            }
            if (EndWithNewPage)
                body.AppendChild(DOC_AddNewPageToParagraph(Doc_NewParagraph("LorroTiaNormal", "", false)));
        }

        /// <summary>
        /// Writes installed fonts and, when there are any, fonts that were not installed, as two
        /// separate tables with the same columns.
        /// </summary>
        private void Doc_AddFontsPage(w.Body body, PkgItem p, bool EndWithNewPage)
        {
            // The whole section, page break included, is skipped when both counts are zero.
            if (_Stats.analyzed_Fonts.CountInstalled > 0 || _Stats.analyzed_Fonts.CountNotInstalled > 0)
            {
                body.AppendChild(Doc_NewParagraph("LorroTiaHeader1", "Fonts", false));
                body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Information on virtual Fonts usable by the application for display.", false));

                List<int> ColGrid = new List<int> { 1000, 5100 };
                w.Table table = Doc_NewTable(ColGrid);
                table.Append(Doc_InfoTable_NewHeaderRow(new List<string> { "DelayLoad", "Path" }, ColGrid, "LorroTiaTableHeaderRow")
                         );
                // The font list is walked twice, once per table, and split on NotInstalled;
                // DelayLoad prints through ToString as True or False.
                foreach (AnalyzedFont afont in _Stats.analyzed_Fonts.analyzedfontlist)
                {
                    if (!afont.NotInstalled)
                        table.Append(
                            Doc_InfoTable_NewRow(new List<string> { afont.DelayLoad.ToString(), afont.Path }, ColGrid, "LorroTiaNormal")
                        );
                }
                // The None row depends on CountInstalled rather than on how many rows the loop
                // added.
                if (_Stats.analyzed_Fonts.CountInstalled == 0)
                {
                    table.Append(
                            Doc_InfoTable_NewRow(new List<string> { "None", "" }, ColGrid, "LorroTiaNormal")
                        );
                }
                body.Append(table);

                // The second table reuses ColGrid and is written only when CountNotInstalled is
                // positive. A note follows it on why these fonts can still matter to the
                // application.
                if (_Stats.analyzed_Fonts.CountNotInstalled > 0)
                {
                    body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Information on virtual fonts that were not installed into Windows.", false));

                    w.Table table2 = Doc_NewTable(ColGrid);
                    table2.Append(Doc_InfoTable_NewHeaderRow(new List<string> { "DelayLoad", "Path" }, ColGrid, "LorroTiaTableHeaderRow")
                             );
                    foreach (AnalyzedFont afont in _Stats.analyzed_Fonts.analyzedfontlist)
                    {
                        if (afont.NotInstalled)
                            table2.Append(
                                Doc_InfoTable_NewRow(new List<string> { afont.DelayLoad.ToString(), afont.Path }, ColGrid, "LorroTiaNormal")
                            );
                    }

                    body.Append(table2);
                    body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "These fonts may be used by the virtual application for purposes such as to embed into a document, but are not available for display.", false));
                }
                // This closing note is written whenever the section appears, whichever of the two
                // tables were shown.
                body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Virtual fonts slow first time launches of the virtual environment.", false));
                if (EndWithNewPage)
                    body.AppendChild(DOC_AddNewPageToParagraph(Doc_NewParagraph("LorroTiaNormal", "", false)));
            }
        }
    }
}
