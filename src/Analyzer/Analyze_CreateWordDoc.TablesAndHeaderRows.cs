/*
 * Builds Open XML Wordprocessing tables for the analyzer's Word report: a styled table with a
 * column grid, plus header rows whose cells each hold a paragraph made by Doc_NewParagraph or
 * Doc_NewParagraph2. The table and rows are returned detached, and the caller appends them where
 * they belong. Explicit widths are given in dxa, twentieths of a point, so 2000 means 100 points.
 * The two-string overloads use automatic cell widths instead. Every row builder puts the same
 * conditional-format value in its row properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml;

namespace AppV_Manage.Analyzer
{
    partial class Analyze_CreateWordDoc
    {
        /// <summary>
        /// Only the number of entries in columnsizes matters. One GridColumn with no width is
        /// appended per entry, so a list of three sizes yields three grid columns. The table itself
        /// is fixed at 11000 dxa, which is 550 points, and its layout is set to autofit.
        /// </summary>
        private Table Doc_NewTable(List<int> columnsizes)
        {
            // Create an empty table.
            Table table = new Table();

            // Create a TableProperties object and specify its style, width and look.
            TableProperties tblProp = new TableProperties(
                new TableStyle { Val = "GridTable4-Accent5" },
                new TableWidth() { Width = "11000", Type = TableWidthUnitValues.Dxa },
                 new TableLook { Val = "0620" }
                  );
            tblProp.TableLayout = new TableLayout() { Type = TableLayoutValues.Autofit };

            // Append the TableProperties object to the empty table.
            table.Append(tblProp);

            // The grid is appended after TableProperties because the Open XML schema requires
            // tblPr ahead of tblGrid inside a table.
            TableGrid tg = new TableGrid();
            foreach (int i in columnsizes)
            {
                GridColumn gc = new GridColumn();
                tg.Append(gc);
            }
            table.Append(tg);
            return table;
        }

        /// <summary>
        /// Builds one cell per entry of cols, and cell i takes colwidths[i] dxa. colwidths needs at
        /// least as many entries as cols, or the indexer throws ArgumentOutOfRangeException. An
        /// empty cols gives a row holding only its properties.
        /// </summary>
        private TableRow Doc_InfoTable_NewHeaderRow(List<String> cols, List<int> colwidths, string style)
        {
            TableRow trspace = new TableRow();
            TableRowProperties trProp = new TableRowProperties(
                new ConditionalFormatStyle { Val = "100000000000" }
                );
            // Row properties go in before any cell, since the schema orders trPr ahead of the
            // row's tc elements.
            trspace.Append(trProp);

            for (int i = 0; i < cols.Count; i++)
            {
                TableCell td1 = new TableCell(
                    new TableCellProperties(
                        new TableCellWidth() { Width = colwidths[i].ToString(), Type = TableWidthUnitValues.Dxa }));
                td1.Append(Doc_NewParagraph(style, cols[i]));
                trspace.Append(td1);
            }
            return trspace;
        }

        /// <summary>
        /// Same row shape as the width-list overload, but every cell width is Auto, so Word sizes
        /// the cells from their content.
        /// </summary>
        private TableRow Doc_InfoTable_NewHeaderRow(List<String> cols, string style)
        {
            TableRow trspace = new TableRow();
            TableRowProperties trProp = new TableRowProperties(
                new ConditionalFormatStyle { Val = "100000000000" }
                );
            trspace.Append(trProp);

            foreach (string col in cols)
            {
                TableCell td1 = new TableCell(
                    new TableCellProperties(
                        new TableCellWidth() { Type = TableWidthUnitValues.Auto }));
                td1.Append(Doc_NewParagraph(style, col));
                trspace.Append(td1);

            }
            return trspace;
        }

        /// <summary>
        /// Wraps the two strings in a list and delegates to the auto-width overload, giving a
        /// two-cell row.
        /// </summary>
        private TableRow Doc_InfoTable_NewHeaderRow(String col1, String col2, string style)
        {
            return Doc_InfoTable_NewHeaderRow(new List<String>() { col1, col2 }, style);
        }
        /// <summary>
        /// Builds three cells: col1 alone, then col2 and col3 together through Doc_NewParagraph2,
        /// then col4. Their widths come from colwidths[0] to colwidths[2], so the list needs at
        /// least three entries.
        /// </summary>
        private TableRow Doc_InfoTable_NewHeaderRow121(String col1, String col2, String col3, String col4, List<int> colwidths, string style)
        {
            TableRow trspace = new TableRow();
            TableRowProperties trProp = new TableRowProperties(
                new ConditionalFormatStyle { Val = "100000000000" }
                );
            trspace.Append(trProp);

            TableCell td1 = new TableCell(
                new TableCellProperties(
                    new TableCellWidth() { Width = colwidths[0].ToString(), Type = TableWidthUnitValues.Dxa }));
            td1.Append(Doc_NewParagraph(style, col1));
            trspace.Append(td1);

            TableCell td2 = new TableCell(
                new TableCellProperties(
                    new TableCellWidth() { Width = colwidths[1].ToString(), Type = TableWidthUnitValues.Dxa }));
            // The middle cell receives the single paragraph that Doc_NewParagraph2 builds from
            // col2 and col3.
            td2.Append(Doc_NewParagraph2(style, col2, col3));
            trspace.Append(td2);

            TableCell td3 = new TableCell(
                new TableCellProperties(
                    new TableCellWidth() { Width = colwidths[2].ToString(), Type = TableWidthUnitValues.Dxa }));
            td3.Append(Doc_NewParagraph(style, col4));
            trspace.Append(td3);


            return trspace;
        }

        /// <summary>
        /// Takes cols[0] alone, then the pairs cols[1] with cols[2] and cols[3] with cols[4], each
        /// pair through Doc_NewParagraph2. It needs five strings and three widths; for example,
        /// widths {2000, 4000, 4000} give cells of 100, 200 and 200 points.
        /// </summary>
        private TableRow Doc_InfoTable_NewHeaderRow122(List<String> cols, List<int> colwidths, string style)
        {
            TableRow trspace = new TableRow();
            TableRowProperties trProp = new TableRowProperties(
                new ConditionalFormatStyle { Val = "100000000000" }
                );
            trspace.Append(trProp);

            TableCell td1 = new TableCell(
                new TableCellProperties(
                    new TableCellWidth() { Width = colwidths[0].ToString(), Type = TableWidthUnitValues.Dxa }));
            td1.Append(Doc_NewParagraph(style, cols[0]));
            trspace.Append(td1);

            TableCell td2 = new TableCell(
                new TableCellProperties(
                    new TableCellWidth() { Width = colwidths[1].ToString(), Type = TableWidthUnitValues.Dxa }));
            td2.Append(Doc_NewParagraph2(style, cols[1], cols[2]));
            trspace.Append(td2);

            TableCell td3 = new TableCell(
                new TableCellProperties(
                    new TableCellWidth() { Width = colwidths[2].ToString(), Type = TableWidthUnitValues.Dxa }));
            td3.Append(Doc_NewParagraph2(style, cols[3], cols[4]));
            trspace.Append(td3);


            return trspace;
        }


        /// <summary>
        /// Uses the same first three cells as the previous builder and adds a fourth cell from
        /// cols[5], so cols needs six entries. Only colwidths[0] to colwidths[2] are read.
        /// </summary>
        private TableRow Doc_InfoTable_NewHeaderRow1221(List<String> cols, List<int> colwidths, string style)
        {
            TableRow trspace = new TableRow();
            TableRowProperties trProp = new TableRowProperties(
                new ConditionalFormatStyle { Val = "100000000000" }
                );
            trspace.Append(trProp);

            TableCell td1 = new TableCell(
                new TableCellProperties(
                    new TableCellWidth() { Width = colwidths[0].ToString(), Type = TableWidthUnitValues.Dxa }));
            td1.Append(Doc_NewParagraph(style, cols[0]));
            trspace.Append(td1);

            TableCell td2 = new TableCell(
                new TableCellProperties(
                    new TableCellWidth() { Width = colwidths[1].ToString(), Type = TableWidthUnitValues.Dxa }));
            td2.Append(Doc_NewParagraph2(style, cols[1], cols[2]));
            trspace.Append(td2);

            TableCell td3 = new TableCell(
                new TableCellProperties(
                    new TableCellWidth() { Width = colwidths[2].ToString(), Type = TableWidthUnitValues.Dxa }));
            td3.Append(Doc_NewParagraph2(style, cols[3], cols[4]));
            trspace.Append(td3);

            // The fourth cell's width is read from colwidths[2], the same entry the third cell
            // uses.
            TableCell td4 = new TableCell(
                new TableCellProperties(
                    new TableCellWidth() { Width = colwidths[2].ToString(), Type = TableWidthUnitValues.Dxa }));
            td4.Append(Doc_NewParagraph(style, cols[5]));
            trspace.Append(td4);

            return trspace;
        }
    }
}
