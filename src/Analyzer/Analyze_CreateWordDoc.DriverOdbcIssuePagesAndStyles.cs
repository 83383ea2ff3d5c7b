/*
 * Builds three pages of a package analysis report in a Word document (drivers, ODBC, and an issues
 * summary) and defines the paragraph styles those pages refer to by ID. Each page method appends a
 * heading, intro paragraphs and tables to the given body, reading its data from the shared _Stats
 * analysis results. The issues page also reads from an issue tracker passed in. Each table is
 * built from a list of column widths, then a header row, then one row per item, with a placeholder
 * row when its source list is empty. When EndWithNewPage is true, a page ends with an empty
 * paragraph carrying a page break. Doc_CreateStyles replaces the document's style part with the
 * set of styles these pages name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace AppV_Manage.Analyzer
{
    partial class Analyze_CreateWordDoc
    {
        #region Word Doc Generation Functions (basic building block functions)
        /// <summary>
        /// Writes three single-column tables, one each for device, UDMF and print driver names from
        /// _Stats.analyzed_drivers, then a closing warning paragraph if any of the three lists had
        /// entries.
        /// </summary>
        private void Doc_AddDriverPage(DocumentFormat.OpenXml.Wordprocessing.Body body, PkgItem p, bool EndWithNewPage)
        {
            // Set by whichever of the three non-empty branches runs; it only controls whether the
            // closing paragraph about native installation is written.
            bool DriversDetected = false;
            // The heading uses LorroTiaHeader1, which Doc_CreateStyles must define for the heading
            // to be styled.
            body.AppendChild(Doc_NewParagraph("LorroTiaHeader1", "Device Driver Information", false));
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Information any Drivers in the package.", false));
            // One grid column of width 5000, reused by all three tables; the same list is passed
            // to each row so the cell widths match the table grid.
            List<int> GridSpans = new List<int>() { 5000 };
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Device Drivers in the package:", false));
            Table table = Doc_NewTable(GridSpans);            
            table.Append(Doc_InfoTable_NewHeaderRow(new List<string>() { "Name" }, GridSpans, "LorroTiaTableHeaderRow"));
            // An empty list still produces a table, with a single "No ... Detected" row under the
            // header rather than a header with nothing beneath it.
            if (_Stats.analyzed_drivers.DeviceDriverNames.Count > 0)
            {
                // Rows follow the order of the name list, one row per entry.
                foreach (var driver in _Stats.analyzed_drivers.DeviceDriverNames)
                {
                    table.Append(Doc_InfoTable_NewRow(new List<string>() { driver }, GridSpans, "LorroTiaNormal"));
                }                
                DriversDetected = true;
            }
            else
            {
                table.Append(Doc_InfoTable_NewRow(new List<string>() { "No Device Drivers Detected" }, GridSpans, "LorroTiaNormal"));
            }
            // The table is appended only after its rows are filled, so it sits directly below its
            // caption paragraph in the body.
            body.Append(table);

            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "User Mode Management Framework (UDMF) Drivers in the package:", false));            
            Table table2 = Doc_NewTable(GridSpans);
            table2.Append(Doc_InfoTable_NewHeaderRow(new List<string>() { "Name" }, GridSpans, "LorroTiaTableHeaderRow"));            
            if (_Stats.analyzed_drivers.UDMFDriverNames.Count > 0)
            {
                foreach (var driver in _Stats.analyzed_drivers.UDMFDriverNames)
                {
                    table2.Append(Doc_InfoTable_NewRow(new List<string>() { driver }, GridSpans, "LorroTiaNormal"));
                }                
                DriversDetected = true;
            }
            else
            {
                table2.Append(Doc_InfoTable_NewRow(new List<string>() { "No UDMF Drivers Detected" }, GridSpans, "LorroTiaNormal"));
            }
            body.Append(table2);

            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Printer Drivers in the package:", false));            
            Table table3 = Doc_NewTable(GridSpans);
            table3.Append(Doc_InfoTable_NewHeaderRow(new List<string>() { "Name" }, GridSpans, "LorroTiaTableHeaderRow"));            
            if (_Stats.analyzed_drivers.PrintDriverNames.Count > 0)
            {
                foreach (var driver in _Stats.analyzed_drivers.PrintDriverNames)
                {
                    table3.Append(Doc_InfoTable_NewRow(new List<string>() { driver }, GridSpans, "LorroTiaNormal"));
                }                
                DriversDetected = true;
            }
            else
            {
                table3.Append(Doc_InfoTable_NewRow(new List<string>() { "No Print Drivers Detected" }, GridSpans, "LorroTiaNormal"));
            }
            body.Append(table3);
            if (DriversDetected)
            {
                // The figure comes from DriverCount, not from counting the rows above; N0 adds
                // group separators, so 1234 is written as "1,234" in an en-US culture.
                body.AppendChild(Doc_NewParagraph("LorroTiaNormal", _Stats.analyzed_drivers.DriverCount.ToString("N0") + " Driver files/references were detected.  These cannot be virtualized. If the functionality of this driver is required, you must extract it and install the driver natively.", false));
            }

            if (EndWithNewPage)
            {
                // The empty paragraph exists only to carry the page break, so the next page starts
                // on a fresh page.
                body.AppendChild(DOC_AddNewPageToParagraph(Doc_NewParagraph("LorroTiaNormal", "", false)));
            }
        }

        /// <summary>
        /// Writes up to three two-column tables (override, deletion and plain ODBC registry keys
        /// from _Stats.analyzedODBC), each only when its list has entries, or one placeholder table
        /// when all three are empty.
        /// </summary>
        private void Doc_AddOdbcPage(DocumentFormat.OpenXml.Wordprocessing.Body body, PkgItem p, bool EndWithNewPage)
        {
            body.AppendChild(Doc_NewParagraph("LorroTiaHeader1", "ODBC Information", false));
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Information any ODBC keys in the package.", false));
            // If any one list is non-empty, the placeholder is skipped and each empty list is
            // simply omitted, with no "none" row of its own.
            if (_Stats.analyzedODBC.overrides.Count > 0 || _Stats.analyzedODBC.deletions.Count > 0 || _Stats.analyzedODBC.keys.Count > 0)
            {
                if (_Stats.analyzedODBC.overrides.Count > 0)
                {
                    // A blank paragraph separates this section from whatever precedes it on the
                    // page.
                    body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "", false));
                    body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Registry Override keys that will block local ODBC Connector entries.", false));
                    // Index and name columns of 500 and 4500, which total the 5000 width used by
                    // the single-column tables elsewhere in the report.
                    List<int> GridSpans = new List<int>() { 500, 4500 };
                    Table table = Doc_NewTable(GridSpans);                    
                    table.Append(Doc_InfoTable_NewHeaderRow(new List<string>() { "Index", "Name" }, GridSpans, "LorroTiaTableHeaderRow"));                    
                    // The index counts from 1 and is formatted with N0, so the third key shows "3"
                    // and the thousandth "1,000".
                    int i = 1;
                    foreach (string reg in _Stats.analyzedODBC.overrides)
                    {                        
                        table.Append(Doc_InfoTable_NewRow(new List<string>() { i.ToString("N0"), reg }, GridSpans, "LorroTiaNormal"));                        
                        i++;
                    }
                    body.Append(table);
                }

                // Same layout as the overrides table; only the caption and source list differ.
                if (_Stats.analyzedODBC.deletions.Count > 0)
                {
                    body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "", false));
                    body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Registry Deletion keys that will block local ODBC entries.", false));
                    List<int> GridSpans = new List<int>() { 500, 4500 };
                    Table table = Doc_NewTable(GridSpans);                    
                    table.Append(Doc_InfoTable_NewHeaderRow(new List<string>() { "Index", "Name" }, GridSpans, "LorroTiaTableHeaderRow"));                    
                    int i = 1;
                    foreach (string reg in _Stats.analyzedODBC.deletions)
                    {                        
                        table.Append(Doc_InfoTable_NewRow(new List<string>() { i.ToString("N0"), reg }, GridSpans, "LorroTiaNormal"));                        
                        i++;
                    }
                    body.Append(table);
                }

                // Same layout again, with a caption noting these keys matter only when distributed
                // outside the package.
                if (_Stats.analyzedODBC.keys.Count > 0)
                {
                    body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "", false));
                    body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "List of registry keys that indicate potential ODBC Connections inside the package.  These are only a problem if you intend to distribute them external to the package.", false));                    
                    List<int> GridSpans = new List<int>() { 500, 4500 };
                    Table table = Doc_NewTable(GridSpans);
                    table.Append(Doc_InfoTable_NewHeaderRow(new List<string>() { "Index", "Name" }, GridSpans, "LorroTiaTableHeaderRow"));                    
                    int i = 1;
                    foreach (string reg in _Stats.analyzedODBC.keys)
                    {
                        table.Append(Doc_InfoTable_NewRow(new List<string>() { i.ToString("N0"), reg }, GridSpans, "LorroTiaNormal"));                        
                        i++;
                    }
                    body.Append(table);
                }
            }
            else
            {                
                // The table is created before the note paragraph, but body order follows the
                // Append calls, so the note still appears above the table.
                List<int> GridSpans = new List<int>() { 500, 4500 };
                Table table = Doc_NewTable(GridSpans);
                body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "No ODBC detected.", false));                
                table.Append(Doc_InfoTable_NewHeaderRow(new List<string>() { "Index", "Name" }, GridSpans, "LorroTiaTableHeaderRow"));
                // The empty second cell keeps the placeholder row at two cells, matching the
                // two-column grid and header.
                table.Append(Doc_InfoTable_NewRow(new List<string>() { "No ODBC detected.", "" }, GridSpans, "LorroTiaNormal"));
                body.Append(table);
            }
            if (EndWithNewPage)
            {
                body.AppendChild(DOC_AddNewPageToParagraph(Doc_NewParagraph("LorroTiaNormal", "", false)));
            }
        }

        /// <summary>
        /// Writes issue, warning and info tables, each listing the text that
        /// IssueTrack.GetIssueText returns for every integer key in the matching list, and then a
        /// table of common application integration flags from _Stats.
        /// </summary>
        private void Doc_AddIssuesSummaryPage(DocumentFormat.OpenXml.Wordprocessing.Body body, Analyze_IssueTracking IssueTrack, bool EndWithNewPage)
        {
            body.AppendChild(Doc_NewParagraph("LorroTiaHeader1", "Potential Issues Summary Page", false));
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Summary of potential package issues for this package.", false));
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "", false));
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Primary issues in the package.", false));
            List<int> GridSpans = new List<int>() { 5000 };
            Table table = Doc_NewTable(GridSpans);           
            table.Append(Doc_InfoTable_NewHeaderRow(new List<string>() { "Issue" }, GridSpans, "LorroTiaTableHeaderRow"));            
            // Each entry in the list produces one row, so a key that appears twice in the list
            // appears twice in the table.
            foreach (int key in IssueTrack.IssuesList)
            {
                table.Append(Doc_InfoTable_NewRow(new List<string>() { IssueTrack.GetIssueText(key) }, GridSpans, "LorroTiaNormal"));
            }
            // Checked after the loop; the "None." row is added only when the loop added no rows.
            if (IssueTrack.IssuesList.Count == 0)
            {
                table.Append(Doc_InfoTable_NewRow(new List<string>() { "None." }, GridSpans, "LorroTiaNormal"));
            }
            body.Append(table);


            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "", false));
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Primary warnings in the package.", false));
            // Reuses the single 5000-wide column list from the issues table.
            Table wTable = Doc_NewTable(GridSpans);            
            wTable.Append(Doc_InfoTable_NewHeaderRow(new List<string>() { "Warning" }, GridSpans, "LorroTiaTableHeaderRow"));            
            foreach (int key in IssueTrack.WarningsList)
            {
                wTable.Append(Doc_InfoTable_NewRow(new List<string>() { IssueTrack.GetIssueText(key) }, GridSpans, "LorroTiaNormal"));
            }
            if (IssueTrack.WarningsList.Count == 0)
            {
                wTable.Append(Doc_InfoTable_NewRow(new List<string>() { "None." }, GridSpans, "LorroTiaNormal"));
            }
            body.Append(wTable);


            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "", false));
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Other important information about the package.", false));
            Table iTable = Doc_NewTable(GridSpans);            
            iTable.Append(Doc_InfoTable_NewHeaderRow(new List<string>() { "Item" }, GridSpans, "LorroTiaTableHeaderRow"));            
            foreach (int key in IssueTrack.InfosList)
            {
                iTable.Append(Doc_InfoTable_NewRow(new List<string>() { IssueTrack.GetIssueText(key) }, GridSpans, "LorroTiaNormal"));
            }
            if (IssueTrack.InfosList.Count == 0)
            {
                iTable.Append(Doc_InfoTable_NewRow(new List<string>() { "None." }, GridSpans, "LorroTiaNormal"));
            }
            body.Append(iTable);
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "", false));
    
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Common Application Integrations.", false));
            // Two columns of 3000 and 2000, which again total 5000.
            List<int> CommonAppIgrGridSpans = new List<int>() { 3000, 2000 };
            Table wCommonAppTable = Doc_NewTable(CommonAppIgrGridSpans);            
            wCommonAppTable.Append(Doc_InfoTable_NewHeaderRow(new List<string>() { "Common Application", "Integration Present?" }, CommonAppIgrGridSpans, "LorroTiaTableHeaderRow"));            
            // Each cell shows the flag's ToString text as is; for a bool that would be "True" or
            // "False".
            wCommonAppTable.Append(Doc_InfoTable_NewRow(new List<string>() { "Windows Explorer", _Stats.analyzed_commonappintegrations.Explorer.ToString() }, CommonAppIgrGridSpans, "LorroTiaNormal"));            
            wCommonAppTable.Append(Doc_InfoTable_NewRow(new List<string>() { "Internet Explorer", _Stats.analyzed_commonappintegrations.InternetExplorer.ToString() }, CommonAppIgrGridSpans, "LorroTiaNormal"));            
            wCommonAppTable.Append(Doc_InfoTable_NewRow(new List<string>() { "Office", _Stats.analyzed_commonappintegrations.Office.ToString() }, CommonAppIgrGridSpans, "LorroTiaNormal"));
            body.Append(wCommonAppTable);
           
            // Same page-break paragraph as the other pages, so this page can be followed by
            // another.
            if (EndWithNewPage)
            { 
                body.AppendChild(DOC_AddNewPageToParagraph(Doc_NewParagraph("LorroTiaNormal", "", false)));
            }

        }
        /// <summary>
        /// Generates the styles definitions.
        /// </summary>
        /// <param name="wordDocument">A <see cref="WordprocessingDocument"/> instance.</param>
        /// <param name="mainPart">A <see cref="MainDocumentPart"/> instance.</param>
        private void Doc_CreateStyles(WordprocessingDocument wordDocument, MainDocumentPart mainPart)
        {
            // Reuses the document's style part when one exists and creates it otherwise, so
            // calling this on a fresh document works.
            StyleDefinitionsPart styleDefinitionsPart = mainPart.StyleDefinitionsPart;
            if (styleDefinitionsPart == null)
            {
                styleDefinitionsPart = mainPart.AddNewPart<StyleDefinitionsPart>();
            }

            // Assigning a new Styles object discards any styles already in the part, so only the
            // styles appended below exist afterwards. Every style ID passed to Doc_NewParagraph or
            // the table helpers ("LorroTiaNormal", "LorroTiaHeader1", "LorroTiaTableHeaderRow" and
            // the others) must be among them.
            styleDefinitionsPart.Styles = new Styles();
            // Normal is appended first, then the custom paragraph styles, then the three table
            // styles from the Gen* helpers.
            styleDefinitionsPart.Styles.Append(Doc_CreateStyle_Normal());
            styleDefinitionsPart.Styles.Append(Doc_CreateStyle_LorroTiaNormal());
            styleDefinitionsPart.Styles.Append(Doc_CreateStyle_LorroTiaNormalBold());
            styleDefinitionsPart.Styles.Append(Doc_CreateStyle_LorroTiaTableHeaderRow());
            styleDefinitionsPart.Styles.Append(Doc_CreateStyle_LorroTiaTitle());
            styleDefinitionsPart.Styles.Append(Doc_CreateStyle_LorroTiaSubTitle());
            styleDefinitionsPart.Styles.Append(Doc_CreateStyle_LorroTiaHeader1());
            styleDefinitionsPart.Styles.Append(GenTableNormalStyle());
            styleDefinitionsPart.Styles.Append(GenTableStyle44());
            styleDefinitionsPart.Styles.Append(GenTableStyle45());
           
            // Writes the new Styles tree into the part's stream.
            styleDefinitionsPart.Styles.Save(styleDefinitionsPart);
        }
        /// <summary>
        /// Builds a minimal Normal paragraph style with only a display name and the primary-style
        /// flag, and no font or spacing settings of its own.
        /// </summary>
        private DocumentFormat.OpenXml.Wordprocessing.Style Doc_CreateStyle_Normal()
        {
            // Default = true makes this the paragraph style used by any paragraph that names no
            // style. LorroTiaNormal is based on it, so its ID must remain "Normal".
            var style = new DocumentFormat.OpenXml.Wordprocessing.Style()
            {
                Type = StyleValues.Paragraph,
                StyleId = "Normal",
                Default = true,
            };
            
            var name = new StyleName() { Val = "Normal" };
            // PrimaryStyle is the qFormat element, which marks the style for Word's quick style
            // gallery.
            var primaryStyle = new PrimaryStyle();

            style.Append(name);
            style.Append(primaryStyle);
            return style;
        }
        /// <summary>
        /// Builds the custom LorroTiaNormal paragraph style, based on Normal, that the page methods
        /// use for body text and table cells: Tahoma, size 20 half-points, dark text color, and
        /// fixed spacing rules.
        /// </summary>
        private DocumentFormat.OpenXml.Wordprocessing.Style Doc_CreateStyle_LorroTiaNormal()
        {
            var style = new DocumentFormat.OpenXml.Wordprocessing.Style()
            {
                Type = StyleValues.Paragraph,
                StyleId = "LorroTiaNormal",
                CustomStyle = true
            };
            var name = new StyleName() { Val = "LorroTia Normal" };
            // The basedOn link inherits from Normal, so any setting not given here comes from that
            // style.
            var basedOn = new BasedOn() { Val = "Normal" };
            
            var paragraphProperties = new StyleParagraphProperties();
            var spacingBetweenLines1 = new SpacingBetweenLines()
            {
                Before = "100",
                BeforeAutoSpacing = true,
                After = "100",
                AfterAutoSpacing = true,
                Line = "220",
                LineRule = LineSpacingRuleValues.Auto
            };
            paragraphProperties.Append(spacingBetweenLines1);

            var style1StyleRunProperties1 = new DocumentFormat.OpenXml.Wordprocessing.StyleRunProperties();
            // All four font slots are set so ASCII, high-ANSI, East Asian and complex-script text
            // all render in Tahoma.
            var runFonts1 = new RunFonts()
            {
                Ascii = "Tahoma",
                HighAnsi = "Tahoma",
                EastAsia = "Tahoma",
                ComplexScript = "Tahoma",

            };

            // Both an explicit hex color and the Text1 theme color are given; where the theme
            // color is honoured it takes precedence over Val.
            var color = new DocumentFormat.OpenXml.Wordprocessing.Color()
            {
                Val = "101010",
                ThemeColor = ThemeColorValues.Text1
            };

            // FontSize is measured in half-points, so "20" gives 10 pt text.
            var fontSize = new FontSize
            {
                Val = "20"
            };
            
            
            style1StyleRunProperties1.Append(runFonts1);
            style1StyleRunProperties1.Append(color);
            style1StyleRunProperties1.Append(fontSize);

            // Children are appended in the order the w:style schema expects: name, basedOn,
            // paragraph properties, then run properties.
            style.Append(name);
            style.Append(basedOn);
            style.Append(paragraphProperties);
            style.Append(style1StyleRunProperties1);

            return style;
        }
        #endregion
    }
}
