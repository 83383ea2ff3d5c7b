/*
 * Builds Open XML table rows for the analyzer's information tables, one cell per column, each
 * filled with a paragraph from the Doc_NewParagraph family in the given style. Header variants
 * mark their row for the table style's first-row formatting and stack several values in one cell.
 * The plain variants give each cell either a fixed width or an automatic width. Every method
 * returns a new row without adding it to any table.
 */
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;


namespace AppV_Manage.Analyzer
{
    partial class Analyze_CreateWordDoc
    {
        /// <summary>
        /// Builds a four-cell header row that needs at least eight entries in cols and four in
        /// colwidths. The cells hold one, three, two and two stacked paragraphs. A shorter list
        /// throws ArgumentOutOfRangeException before the row is returned.
        /// </summary>
        private TableRow Doc_InfoTable_NewHeaderRow1322(List<string> cols, List<int> colwidths, string style)
        {
            var tr = new TableRow();

            var trp = new TableRowProperties();
            // In the cnfStyle bitmask the first digit flags the first row, so the table style's
            // header-row formatting applies here; the other eleven flags stay off.
            var cfs = new ConditionalFormatStyle() { Val = "100000000000" };
            trp.Append(cfs);

            tr.Append(trp);

            // Dxa widths are twentieths of a point, so a colwidths entry of 2880 becomes the
            // string "2880" and a cell two inches wide.
            var tc = new TableCell(
                new TableCellProperties(
                    new TableCellWidth() { Type = TableWidthUnitValues.Dxa, Width = colwidths[0].ToString() }));
            tc.Append(Doc_NewParagraph(style, cols[0]));
            tr.Append(tc);

            tc = new TableCell(
                new TableCellProperties(
                    new TableCellWidth() { Type = TableWidthUnitValues.Dxa, Width = colwidths[1].ToString() }));
            tc.Append(Doc_NewParagraph3(style, cols[1], cols[2], cols[3]));
            tr.Append(tc);

            tc = new TableCell(
                 new TableCellProperties(
                    new TableCellWidth() { Type = TableWidthUnitValues.Dxa, Width = colwidths[2].ToString() }));
            tc.Append(Doc_NewParagraph2(style, cols[4], cols[5]));
            tr.Append(tc);

            tc = new TableCell(
                 new TableCellProperties(
                    new TableCellWidth() { Type = TableWidthUnitValues.Dxa, Width = colwidths[3].ToString() }));
            tc.Append(Doc_NewParagraph2(style, cols[6], cols[7]));
            tr.Append(tc);

            return tr;
        }
        /// <summary>
        /// Same layout as Doc_InfoTable_NewHeaderRow1322 without its fourth cell. It reads cols[0]
        /// to cols[5] and colwidths[0] to colwidths[2], and shorter lists throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private TableRow Doc_InfoTable_NewHeaderRow132(List<string> cols, List<int> colwidths, string style)
        {
            var tr = new TableRow();

            var trp = new TableRowProperties();
            var cfs = new ConditionalFormatStyle() { Val = "100000000000" };
            trp.Append(cfs);

            tr.Append(trp);

            var tc = new TableCell(
                new TableCellProperties(
                    new TableCellWidth() { Type = TableWidthUnitValues.Dxa, Width = colwidths[0].ToString() }));
            tc.Append(Doc_NewParagraph(style, cols[0]));
            tr.Append(tc);

            tc = new TableCell(
                new TableCellProperties(
                    new TableCellWidth() { Type = TableWidthUnitValues.Dxa, Width = colwidths[1].ToString() }));
            tc.Append(Doc_NewParagraph3(style, cols[1], cols[2], cols[3]));
            tr.Append(tc);

            tc = new TableCell(
                 new TableCellProperties(
                    new TableCellWidth() { Type = TableWidthUnitValues.Dxa, Width = colwidths[2].ToString() }));
            tc.Append(Doc_NewParagraph2(style, cols[4], cols[5]));
            tr.Append(tc);

            return tr;
        }

        private TableRow Doc_InfoTable_NewRow(List<string> cols, List<int> colwidths, string style)
        {
            var tr = new TableRow();

            var trp = new TableRowProperties();

            tr.Append(trp);
            // The loop runs over cols, so colwidths needs at least cols.Count entries or
            // colwidths[i] throws, and any extra widths are ignored. An empty cols gives a row
            // with only its empty properties and no cells.
            for (int i = 0; i < cols.Count; i++)
            {
                var tc = new TableCell(
                    new TableCellProperties(
                    new TableCellWidth() { Type=TableWidthUnitValues.Dxa ,Width = colwidths[i].ToString() }));
                tc.Append(Doc_NewParagraph(style, cols[i]));
                tr.Append(tc);
            }
            return tr;
        }
        /// <summary>
        /// Same as the width-taking overload, but every cell gets an automatic width, so no width
        /// list is needed and the layout sizes each cell from its content.
        /// </summary>
        private TableRow Doc_InfoTable_NewRow(List<string> cols, string style)
        {
            var tr = new TableRow();

            var trp = new TableRowProperties();

            tr.Append(trp);
            foreach (var i in cols)
            {
                var tc = new TableCell(
                    new TableCellProperties(new TableCellWidth() { Type=TableWidthUnitValues.Auto }));
                tc.Append(Doc_NewParagraph(style, i));
                tr.Append(tc);
            }
            return tr;
        }
        private TableRow Doc_InfoTable_NewRow(string col1, string col2, string style)
        {
            // For example, col1 "A" and col2 "B" give a row of two auto-width cells, A then B.
            return Doc_InfoTable_NewRow(new List<string> { col1, col2 }, style);
        }
        /// <summary>
        /// Two fixed-width cells that need two widths. The first cell passes the whole col1 list to
        /// one Doc_NewParagraph call, and the second passes col2 to Doc_NewParagraphKS, so each
        /// cell's content comes from a list rather than a single string.
        /// </summary>
        private TableRow Doc_InfoTable_NewRow11(List<string> col1, List<string> col2, List<int> colwidths, string style)
        {
            var tr = new TableRow();

            var trp = new TableRowProperties();

            tr.Append(trp);

            var tc = new TableCell(new TableCellProperties(new TableCellWidth() { Type = TableWidthUnitValues.Dxa, Width = colwidths[0].ToString() }));
            tc.Append(Doc_NewParagraph(style, col1));
            tr.Append(tc);

            tc = new TableCell(new TableCellProperties(new TableCellWidth() { Type = TableWidthUnitValues.Dxa, Width = colwidths[1].ToString() }));
            tc.Append(Doc_NewParagraphKS(style, col2));
            tr.Append(tc);

            return tr;
        }
        /// <summary>
        /// Three fixed-width cells sized from colwidths[0] to colwidths[2]. The first two cells
        /// hold single strings, and the third takes the whole col3 list through the list overload
        /// of Doc_NewParagraph.
        /// </summary>
        private TableRow Doc_InfoTable_NewRow111(string col1, string col2, List<string> col3, List<int> colwidths, string style)
        {
            var tr = new TableRow();

            var trp = new TableRowProperties();
            tr.Append(trp);

            {
                // Each brace block scopes its own tc, so the same name is declared again for each
                // of the three cells.
                var tc = new TableCell(new TableCellProperties(new TableCellWidth() { Type = TableWidthUnitValues.Dxa, Width = colwidths[0].ToString() }));
                tc.Append(Doc_NewParagraph(style, col1));
                tr.Append(tc);
            }

            {
                var tc = new TableCell(new TableCellProperties(new TableCellWidth() { Type = TableWidthUnitValues.Dxa, Width= colwidths[1].ToString() }));
                tc.Append(Doc_NewParagraph(style, col2));
                tr.Append(tc);
            }

            {
                var tc = new TableCell(new TableCellProperties(new TableCellWidth() { Type=TableWidthUnitValues.Dxa,Width = colwidths[2].ToString() }));
                tc.Append(Doc_NewParagraph(style, col3));
                tr.Append(tc);
            }

            return tr;
        }
      
    }
}
