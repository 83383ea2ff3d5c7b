/*
 * Builds WordprocessingML table rows and styled paragraphs for the Word document the analyzer
 * creates. The row builders make one cell per column, with a width in dxa (twentieths of a point).
 * Each cell is filled with a single paragraph from the helpers below, so several values in one
 * cell appear as lines split by Break elements rather than as separate paragraphs. Each
 * Doc_NewParagraph helper follows the same steps: create paragraph properties, optionally set
 * PageBreakBefore, append a ParagraphStyleId, then build one run. The run's first piece comes from
 * Doc_CreateRun with the same style name, and any later pieces are appended to it as Break plus
 * Text or Drawing. Only DOC_AddNewPageToParagraph changes an element it is given; the other
 * methods return new elements that the caller must attach to the body or a table.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Collections.Generic;
using System.Drawing;
using Color = DocumentFormat.OpenXml.Wordprocessing.Color;


namespace AppV_Manage.Analyzer
{
    partial class Analyze_CreateWordDoc
    {
        #region ==== Word Table/Paragraph etc ====

        /// <summary>
        /// Builds a three-cell row. colwidths must hold at least three entries, because indexes 0
        /// to 2 are read, and col6 must not be null, because it is enumerated. Cell one holds col1.
        /// Cell two holds col2 and col3, plus col4 only when col4 is neither null nor empty. Cell
        /// three holds col5 with each entry of col6 on its own line. Example: col5 "Files" with
        /// col6 ["a.exe","b.dll"] gives three lines in the last cell.
        /// </summary>
        private TableRow Doc_InfoTable_NewRow132(string col1,string col2,string col3,string col4,string col5,
            List<string>col6,List<int> colwidths, string style)
        {
            TableRow tr = new TableRow();

            // Empty row properties are appended before any cell, which is where WordprocessingML
            // places trPr; nothing is set in them here.
            TableRowProperties trp = new TableRowProperties();
            tr.Append(trp);
            // The width is the int converted to text with the Dxa unit, so 2000 is 2000 twentieths
            // of a point, about 1.39 inches.
            TableCell tc1 = new TableCell(new TableCellProperties(new TableCellWidth { Width = colwidths[0].ToString(), Type = TableWidthUnitValues.Dxa }));
            tc1.Append(Doc_NewParagraph(style, col1));
            tr.Append(tc1);

            TableCell tc2 = new TableCell(new TableCellProperties(new TableCellWidth { Width = colwidths[1].ToString(), Type = TableWidthUnitValues.Dxa }));
            // Doc_NewParagraph3 always adds a break and col3 after col2, so an empty col3 still
            // leaves a blank second line.
            tc2.Append(Doc_NewParagraph3(style, col2, col3, col4));
            tr.Append(tc2);

            TableCell tc3 = new TableCell(new TableCellProperties(new TableCellWidth { Width = colwidths[2].ToString(), Type = TableWidthUnitValues.Dxa }));
            // An empty col6 leaves cell three with col5 alone.
            tc3.Append(Doc_NewParagraph2(style, col5, col6));
            tr.Append(tc3);

            return tr;
        }

        /// <summary>
        /// Same layout as the text-only overload, except that the middle cell stacks col2, the
        /// picture col3 and col4. col2 and col4 must not be null.
        /// </summary>
        private TableRow Doc_InfoTable_NewRow132(string col1, string col2, Drawing col3, string col4, string col5,
            List<string> col6, List<int> colwidths, string style)
        {
            TableRow tr = new TableRow();

            TableRowProperties trp = new TableRowProperties();
            tr.Append(trp);
            TableCell tc1 = new TableCell(new TableCellProperties(new TableCellWidth { Width = colwidths[0].ToString(), Type = TableWidthUnitValues.Dxa }));
            tc1.Append(Doc_NewParagraph(style, col1));
            tr.Append(tc1);

            TableCell tc2 = new TableCell(new TableCellProperties(new TableCellWidth { Width = colwidths[1].ToString(), Type = TableWidthUnitValues.Dxa }));
            // Resolves to the Drawing overload of Doc_NewParagraph3. An empty col2 puts the
            // picture first with no blank line above it, and an empty col4 adds nothing after the
            // picture.
            tc2.Append(Doc_NewParagraph3(style, col2, col3, col4));
            tr.Append(tc2);

            TableCell tc3 = new TableCell(new TableCellProperties(new TableCellWidth { Width = colwidths[2].ToString(), Type = TableWidthUnitValues.Dxa }));
            tc3.Append(Doc_NewParagraph2(style, col5, col6));
            tr.Append(tc3);

            return tr;
        }

        /// <summary>
        /// Builds a four-cell row matching Doc_InfoTable_NewHeaderRow1322. colwidths needs at least
        /// four entries. The cells hold col1; col2, col3 and col4 stacked (col4 only when neither
        /// null nor empty); col5 above the entries of col6; col7 above the entries of col8.
        /// </summary>
        private TableRow Doc_InfoTable_NewRow1322(string col1, string col2, string col3, string col4, string col5,
            List<string> col6, string col7, List<string> col8, List<int> colwidths, string style)
        {
            TableRow tr = new TableRow();

            TableRowProperties trp = new TableRowProperties();
            tr.Append(trp);
            TableCell tc1 = new TableCell(new TableCellProperties(new TableCellWidth { Width = colwidths[0].ToString(), Type = TableWidthUnitValues.Dxa }));
            tc1.Append(Doc_NewParagraph(style, col1));
            tr.Append(tc1);

            TableCell tc2 = new TableCell(new TableCellProperties(new TableCellWidth { Width = colwidths[1].ToString(), Type = TableWidthUnitValues.Dxa }));
            tc2.Append(Doc_NewParagraph3(style, col2, col3, col4));
            tr.Append(tc2);

            TableCell tc3 = new TableCell(new TableCellProperties(new TableCellWidth { Width = colwidths[2].ToString(), Type = TableWidthUnitValues.Dxa }));
            tc3.Append(Doc_NewParagraph2(style, col5, col6));
            tr.Append(tc3);

            // The fourth cell reads colwidths[3], so a list sized for the three-cell row throws
            // ArgumentOutOfRangeException here.
            TableCell tc4 = new TableCell(new TableCellProperties(new TableCellWidth { Width = colwidths[3].ToString(), Type = TableWidthUnitValues.Dxa }));
            // Same pattern as cell three: col7 first, then one line per entry of col8, which must
            // not be null.
            tc4.Append(Doc_NewParagraph2(style, col7, col8));
            tr.Append(tc4);

            return tr;
        }

        /// <summary>
        /// Same layout as the text-only overload, except that the second cell stacks col2, the
        /// picture col3 and col4. col2 and col4 must not be null.
        /// </summary>
        private TableRow Doc_InfoTable_NewRow1322(string col1, string col2, Drawing col3, string col4, string col5,
            List<string> col6, string col7, List<string> col8, List<int> colwidths, string style)
        {
            TableRow tr = new TableRow();

            TableRowProperties trp = new TableRowProperties();
            tr.Append(trp);
            TableCell tc1 = new TableCell(new TableCellProperties(new TableCellWidth { Width = colwidths[0].ToString(), Type = TableWidthUnitValues.Dxa }));
            tc1.Append(Doc_NewParagraph(style, col1));
            tr.Append(tc1);

            TableCell tc2 = new TableCell(new TableCellProperties(new TableCellWidth { Width = colwidths[1].ToString(), Type = TableWidthUnitValues.Dxa }));
            // The picture overload of Doc_NewParagraph3 reads the Length of col2 and col4, so null
            // values throw NullReferenceException.
            tc2.Append(Doc_NewParagraph3(style, col2, col3, col4));
            tr.Append(tc2);

            TableCell tc3 = new TableCell(new TableCellProperties(new TableCellWidth { Width = colwidths[2].ToString(), Type = TableWidthUnitValues.Dxa }));
            tc3.Append(Doc_NewParagraph2(style, col5, col6));
            tr.Append(tc3);

            TableCell tc4 = new TableCell(new TableCellProperties(new TableCellWidth { Width = colwidths[3].ToString(), Type = TableWidthUnitValues.Dxa }));
            tc4.Append(Doc_NewParagraph2(style, col7, col8));
            tr.Append(tc4);

            return tr;
        }

        /// <summary>
        /// Inserts a page break at the given paragraph
        /// </summary>
        private Paragraph DOC_AddNewPageToParagraph(Paragraph par)
        {
            // The break goes in its own run appended after the paragraph's existing runs, so the
            // paragraph's content stays on the current page and whatever follows starts on a new
            // one. The same instance is returned so the call can be nested.
            Run r = new Run();
            Break br = new Break() { Type = BreakValues.Page };
            r.Append(br);
            par.Append(r);
            return par;
        }

        /// <summary>
        /// Single-line text paragraph. rStyleName is used both as the paragraph style id and as the
        /// style argument to Doc_CreateRun.
        /// </summary>
        private Paragraph Doc_NewParagraph(string rStyleName, string rText, bool PageBreakFirst = false)
        {
            Paragraph p = new Paragraph();
            // A freshly constructed Paragraph has no properties, so this branch always runs; it
            // guarantees the property accesses below are not on null.
            if(p.ParagraphProperties==null)
            {
                p.ParagraphProperties = new ParagraphProperties();
            }
            // PageBreakBefore is a paragraph property. Unlike DOC_AddNewPageToParagraph, it starts
            // the whole paragraph on a new page.
            if (PageBreakFirst)
            {
                p.ParagraphProperties.PageBreakBefore = new PageBreakBefore();
            }
            // The style id must match a style defined in the document's styles part for the
            // formatting to apply.
            ParagraphStyleId pId  = new ParagraphStyleId() { Val = rStyleName };

            ParagraphStyleId ppid = pId;
            p.ParagraphProperties.Append(ppid);
            Run r = Doc_CreateRun(rStyleName, rText);
            p.Append(r);
            return p;
        }
        /// <summary>
        /// Same setup as the text overload; color1 is only passed through to the Doc_CreateRun
        /// overload that takes a Color.
        /// </summary>
        private Paragraph Doc_NewParagraph(string rStyleName, Color color1,string rText, bool PageBreakFirst = false)
        {
            Paragraph p = new Paragraph();
            if (p.ParagraphProperties == null)
            {
                p.ParagraphProperties = new ParagraphProperties();
            }
            if (PageBreakFirst)
            {
                p.ParagraphProperties.PageBreakBefore = new PageBreakBefore();
            }
            ParagraphStyleId pId = new ParagraphStyleId() { Val = rStyleName };

            ParagraphStyleId ppid = pId;
            p.ParagraphProperties.Append(ppid);
            Run r = Doc_CreateRun(rStyleName,color1, rText);
            p.Append(r);
            return p;
        }
        /// <summary>
        /// Paragraph whose only run is built by Doc_CreateRun from a Drawing. The Drawing element
        /// becomes part of this paragraph's tree, so the same instance is not meant to be placed in
        /// a second paragraph.
        /// </summary>
        private Paragraph Doc_NewParagraph(string rStyleName, Drawing rDwg, bool PageBreakFirst = false)
        {
            Paragraph p = new Paragraph();
            if (p.ParagraphProperties == null)
            {
                p.ParagraphProperties = new ParagraphProperties();
            }
            if (PageBreakFirst)
            {
                p.ParagraphProperties.PageBreakBefore = new PageBreakBefore();
            }
            ParagraphStyleId pId = new ParagraphStyleId() { Val = rStyleName };

            ParagraphStyleId ppid = pId;
            p.ParagraphProperties.Append(ppid);
            Run r = Doc_CreateRun(rStyleName, rDwg);
            p.Append(r);
            return p;
        }

        /// <summary>
        /// Joins all entries into one run separated by line breaks. Only the first entry goes
        /// through Doc_CreateRun; later entries are plain Text elements in that same run, so they
        /// share its run formatting.
        /// </summary>
        private Paragraph Doc_NewParagraph(string rStyleName, List<string> rTexts1, bool PageBreakFirst = false)
        {
            Paragraph p = new Paragraph();
            if (p.ParagraphProperties == null)
            {
                p.ParagraphProperties = new ParagraphProperties();
            }
            if (PageBreakFirst)
            {
                p.ParagraphProperties.PageBreakBefore = new PageBreakBefore();
            }

            ParagraphStyleId pId = new ParagraphStyleId() { Val = rStyleName };

            ParagraphStyleId ppid = pId;
            p.ParagraphProperties.Append(ppid);
            // r stays null until the first entry is seen, and that is what separates the first
            // line from the rest.
            Run r = null;
            // Example: ["A","B","C"] gives Doc_CreateRun("A"), then Break, "B", Break, "C", which
            // shows as three lines in one paragraph.
            foreach (string str in rTexts1)
            {
                if (r == null)
                {
                    r = Doc_CreateRun(rStyleName, str);
                }
                else
                {
                    r.Append(new Break());
                    r.Append(new Text(str));
                }
            }
            p.Append(r);
            return p;
        }


        /// <summary>
        /// Two-line paragraph. The break and rText2 are added even when rText2 is empty, which
        /// leaves an empty second line.
        /// </summary>
        private Paragraph Doc_NewParagraph2(string rStyleName, string rText1, string rText2, bool PageBreakFirst=false)
        {
            Paragraph p = new Paragraph();
            if (p.ParagraphProperties == null)
            {
                p.ParagraphProperties = new ParagraphProperties();
            }
            if(PageBreakFirst)
            {
                p.ParagraphProperties.PageBreakBefore = new PageBreakBefore();
            }

            ParagraphStyleId pId = new ParagraphStyleId() { Val = rStyleName };

            ParagraphStyleId ppid = pId;
            p.ParagraphProperties.Append(ppid);
            Run r = Doc_CreateRun(rStyleName, rText1);
            r.Append(new Break());
            r.Append(new Text(rText2));
                p.Append(r);
            return p;
        }
        /// <summary>
        /// Picture on the first line, then rText2 on the next line only when it has characters.
        /// rText2 must not be null, because its Length is read.
        /// </summary>
        private Paragraph Doc_NewParagraph2(string rStyleName, Drawing rDwg, string rText2, bool PageBreakFirst = false)
        {
            Paragraph p = new Paragraph();
            if (p.ParagraphProperties == null)
            {
                p.ParagraphProperties = new ParagraphProperties();
            }
            if (PageBreakFirst)
            {
                p.ParagraphProperties.PageBreakBefore = new PageBreakBefore();
            }

            ParagraphStyleId pId = new ParagraphStyleId() { Val = rStyleName };

            ParagraphStyleId ppid = pId;
            p.ParagraphProperties.Append(ppid);
            Run r = Doc_CreateRun(rStyleName, rDwg);
            if (rText2.Length > 0)
            {
                r.Append(new Break());
                r.Append(new Text(rText2));
            }
            p.Append(r);
            return p;
        }
        /// <summary>
        /// Text above a picture. An empty rText1 makes the picture the first thing in the run,
        /// avoiding a blank line above it. rText1 must not be null.
        /// </summary>
        private Paragraph Doc_NewParagraph2(string rStyleName, string rText1, Drawing rDwg, bool PageBreakFirst = false)
        {
            Paragraph p = new Paragraph();
            if (p.ParagraphProperties == null)
            {
                p.ParagraphProperties = new ParagraphProperties();
            }
            if (PageBreakFirst)
            {
                p.ParagraphProperties.PageBreakBefore = new PageBreakBefore();
            }

            ParagraphStyleId pId = new ParagraphStyleId() { Val = rStyleName };

            ParagraphStyleId ppid = pId;
            p.ParagraphProperties.Append(ppid);
            Run r;
            // Example: rText1 "Icon" gives "Icon", Break, picture; rText1 "" gives just the
            // picture run.
            if (rText1.Length > 0)
            {
                r = Doc_CreateRun(rStyleName, rText1);
                r.Append(new Break());
                r.Append(rDwg);
            }
            else
            {
                r = Doc_CreateRun(rStyleName, rDwg);
            }
            p.Append(r);
            return p;
        }

        /// <summary>
        /// First line rText1, then one line per entry of rTexts2. An empty list gives a single-line
        /// paragraph, and a null list throws when enumerated.
        /// </summary>
        private Paragraph Doc_NewParagraph2(string rStyleName, string rText1, List<string> rTexts2, bool PageBreakFirst = false)
        {
            Paragraph p = new Paragraph();
            if (p.ParagraphProperties == null)
            {
                p.ParagraphProperties = new ParagraphProperties();
            }
            if (PageBreakFirst)
            {
                p.ParagraphProperties.PageBreakBefore = new PageBreakBefore();
            }

            ParagraphStyleId pId = new ParagraphStyleId() { Val = rStyleName };

            ParagraphStyleId ppid = pId;
            p.ParagraphProperties.Append(ppid);
            Run r = Doc_CreateRun(rStyleName, rText1);
            foreach (string str in rTexts2)
            { 
                r.Append(new Break());
                r.Append(new Text(str));
            }


            p.Append(r);
            return p;
        }
        /// <summary>
        /// Up to three lines. rText1 and rText2 are always written with a break between them, while
        /// rText3 is added only when it is non-null and non-empty. Example: ("a","b","") gives two
        /// lines, and ("a","b","c") gives three.
        /// </summary>
        private Paragraph Doc_NewParagraph3(string rStyleName, string rText1, string rText2, string rText3, bool PageBreakFirst = false)
        {
            Paragraph p = new Paragraph();
            if (p.ParagraphProperties == null)
            {
                p.ParagraphProperties = new ParagraphProperties();
            }
            if (PageBreakFirst)
            {
                p.ParagraphProperties.PageBreakBefore = new PageBreakBefore();
            }

            ParagraphStyleId pId = new ParagraphStyleId() { Val = rStyleName };

            ParagraphStyleId ppid = pId;
            p.ParagraphProperties.Append(ppid);
            Run r = Doc_CreateRun(rStyleName, rText1);
            r.Append(new Break());
            r.Append(new Text(rText2));
            if (rText3!=null&&rText3.Length>0)
            {
                r.Append(new Break());
                r.Append(new Text(rText3));
            }
            p.Append(r);
            return p;
        }
        /// <summary>
        /// Text, picture, text. Both texts are optional when empty, but each must be non-null
        /// because its Length is read. Example: ("", dwg, "caption") gives the picture, a break,
        /// then "caption".
        /// </summary>
        private Paragraph Doc_NewParagraph3(string rStyleName, string rText1, Drawing rDwg, string rText3, bool PageBreakFirst = false)
        {
            Paragraph p = new Paragraph();
            if (p.ParagraphProperties == null)
            {
                p.ParagraphProperties = new ParagraphProperties();
            }
            if (PageBreakFirst)
            {
                p.ParagraphProperties.PageBreakBefore = new PageBreakBefore();
            }

            ParagraphStyleId pId = new ParagraphStyleId() { Val = rStyleName };

            ParagraphStyleId ppid = pId;
            p.ParagraphProperties.Append(ppid);
            Run r;
            if (rText1.Length > 0)
            {
                r = Doc_CreateRun(rStyleName, rText1);
                r.Append(new Break());
                r.Append(rDwg);
            }
            else
            {
                r = Doc_CreateRun(rStyleName, rDwg);
            }

            // This check runs after either branch, so the caption follows the picture whether or
            // not a leading text line was written.
            if (rText3.Length > 0)
            {
                r.Append(new Break());
                r.Append(new Text(rText3));
            }
            p.Append(r);
            return p;
        }

        /// <summary>
        /// Paragraph to preserve spaces
        /// </summary>
        private Paragraph Doc_NewParagraphKS(string rStyleName, List<string> rTexts1, bool PageBreakFirst = false)
        {
            Paragraph p = new Paragraph();
            if (p.ParagraphProperties == null)
            {
                p.ParagraphProperties = new ParagraphProperties();
            }
            if (PageBreakFirst)
            {
                p.ParagraphProperties.PageBreakBefore = new PageBreakBefore();
            }

            ParagraphStyleId pId = new ParagraphStyleId() { Val = rStyleName };

            ParagraphStyleId ppid = pId;
            p.ParagraphProperties.Append(ppid);
            Run r = null;
            foreach (string str in rTexts1)
            {
                if (r == null)
                {
                    // The preserving Text is built here and handed to the Doc_CreateRun overload
                    // that takes a Text, so the first line keeps its spaces too.
                    r = Doc_CreateRun(rStyleName, new Text(str) { Space = SpaceProcessingModeValues.Preserve });
                }
                else
                {
                    r.Append(new Break());
                    r.Append(new Text(str) { Space = SpaceProcessingModeValues.Preserve });
                }
            }
            p.Append(r);
            return p;
        }
        #endregion
    }
}
