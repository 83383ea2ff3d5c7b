/*
 * Builds Open XML table rows of three cells for an information table in a Word document. Each
 * method appends row properties, then three cells whose widths come from colwidths in order, each
 * cell's content handed to the Doc_NewParagraph or Doc_NewParagraph2 helpers along with the shared
 * style name. The Doc_InfoTable_NewRow122 overloads differ only in whether a Drawing stands in the
 * first or second slot of the middle cell, so the caller's static argument types pick the
 * overload. Each row is returned unattached, so the caller must append it to a table.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Media;

using Microsoft.Diagnostics.Tracing;
using Microsoft.Diagnostics.Tracing.Parsers;
using Microsoft.Diagnostics.Tracing.Parsers.AspNet;
using Microsoft.Diagnostics.Tracing.Parsers.Clr;
using Microsoft.Diagnostics.Tracing.Parsers.FrameworkEventSource;
using Microsoft.Diagnostics.Tracing.Parsers.IIS_Trace;
using Microsoft.Diagnostics.Tracing.Parsers.Kernel;
using Microsoft.Diagnostics.Tracing.Parsers.Tpl;
using Microsoft.Diagnostics.Tracing.Session;
using Microsoft.Win32;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;


namespace AppV_Manage.Analyzer
{
    partial class Analyze_CreateWordDoc
    {

        /// <summary>
        /// The middle cell combines col2 and col3 through Doc_NewParagraph2, while the last cell
        /// gets the whole col4 list through the list overload of Doc_NewParagraph. colwidths needs
        /// at least three entries; a shorter list throws ArgumentOutOfRangeException at the first
        /// missing index, and extra entries are ignored.
        /// </summary>
        private TableRow Doc_InfoTable_NewRow121(string col1, string col2, string col3, List<string> col4, List<int> colwidths, string style)
        {
            var row = new TableRow();

            // Row properties are appended before any cell so they come first in the row, as the
            // Wordprocessing schema orders them.
            row.Append(new TableRowProperties());

            var cell1 = new TableCell();

            // With the Pct unit and no percent sign, the number is read in fiftieths of a percent,
            // so a width of 1250 gives 25% and 5000 gives the full table width.
            cell1.Append(new TableCellProperties(new TableCellWidth() { Width = colwidths[0].ToString(), Type = TableWidthUnitValues.Pct }));

            cell1.Append(Doc_NewParagraph(style, col1));

            row.Append(cell1);



            var cell2 = new TableCell();

            cell2.Append(new TableCellProperties(new TableCellWidth() { Width = colwidths[1].ToString(), Type = TableWidthUnitValues.Pct }));
            cell2.Append(Doc_NewParagraph2(style, col2, col3));

            row.Append(cell2);




            // This is the third and last cell of the row, held in a variable named cell4.
            var cell4 = new TableCell();

            cell4.Append(new TableCellProperties(new TableCellWidth() { Width = colwidths[2].ToString(), Type = TableWidthUnitValues.Pct }));

            cell4.Append(Doc_NewParagraph(style, col4));

            row.Append(cell4);


            // The row belongs to no table yet; appending it places it.
            return row;
        }

        /// <summary>
        /// All-text form: the second and third cells each pair two strings through
        /// Doc_NewParagraph2, giving col1 alone and then the pairs (col2, col3) and (col4, col5).
        /// </summary>
        private TableRow Doc_InfoTable_NewRow122(string col1, string col2, string col3, string col4, string col5, List<int> colwidths, string style)
        {
            var row = new TableRow();

            row.Append(new TableRowProperties());

            var cell1 = new TableCell();

            cell1.Append(new TableCellProperties(new TableCellWidth() { Width = colwidths[0].ToString(), Type = TableWidthUnitValues.Pct }));

            cell1.Append(Doc_NewParagraph(style, col1));

            row.Append(cell1);



            var cell2 = new TableCell();

            cell2.Append(new TableCellProperties(new TableCellWidth() { Width = colwidths[1].ToString(), Type = TableWidthUnitValues.Pct }));
            cell2.Append(Doc_NewParagraph2(style, col2, col3));

            row.Append(cell2);


            var cell3 = new TableCell();

            cell3.Append(new TableCellProperties(new TableCellWidth() { Width = colwidths[2].ToString(), Type = TableWidthUnitValues.Pct }));
            
            cell3.Append(Doc_NewParagraph2(style, col4,col5));

            row.Append(cell3);


            return row;
        }

        /// <summary>
        /// Same layout as the all-text overload, except the middle cell's first item is a Drawing,
        /// so Doc_NewParagraph2 is resolved to its overload that takes a Drawing before a string.
        /// </summary>
        private TableRow Doc_InfoTable_NewRow122(string col1, DocumentFormat.OpenXml.Wordprocessing.Drawing col2, string col3,  string col4, string col5, List<int> colwidths, string style)
        {
            var row = new TableRow();

            row.Append(new TableRowProperties());

            var cell1 = new TableCell();

            cell1.Append(new TableCellProperties(new TableCellWidth() { Width = colwidths[0].ToString(), Type = TableWidthUnitValues.Pct }));

            cell1.Append(Doc_NewParagraph(style, col1));

            row.Append(cell1);



            var cell2 = new TableCell();

            cell2.Append(new TableCellProperties(new TableCellWidth() { Width = colwidths[1].ToString(), Type = TableWidthUnitValues.Pct }));
            cell2.Append(Doc_NewParagraph2(style, col2, col3));

            row.Append(cell2);


            var cell3 = new TableCell();

            cell3.Append(new TableCellProperties(new TableCellWidth() { Width = colwidths[2].ToString(), Type = TableWidthUnitValues.Pct }));

            cell3.Append(Doc_NewParagraph2(style, col4, col5));

            row.Append(cell3);


            return row;
        }

        /// <summary>
        /// Same layout again, with the Drawing as the second item of the middle cell after the col2
        /// text.
        /// </summary>
        private TableRow Doc_InfoTable_NewRow122(string col1, string col2, DocumentFormat.OpenXml.Wordprocessing.Drawing col3,string col4, string col5, List<int> colwidths, string style)
        {
            var row = new TableRow();

            row.Append(new TableRowProperties());

            var cell1 = new TableCell();

            cell1.Append(new TableCellProperties(new TableCellWidth() { Width = colwidths[0].ToString(), Type = TableWidthUnitValues.Pct }));

            cell1.Append(Doc_NewParagraph(style, col1));

            row.Append(cell1);



            var cell2 = new TableCell();

            cell2.Append(new TableCellProperties(new TableCellWidth() { Width = colwidths[1].ToString(), Type = TableWidthUnitValues.Pct }));
            cell2.Append(Doc_NewParagraph2(style, col2, col3));

            row.Append(cell2);


            var cell3 = new TableCell();

            cell3.Append(new TableCellProperties(new TableCellWidth() { Width = colwidths[2].ToString(), Type = TableWidthUnitValues.Pct }));

            // The third cell always takes the two strings col4 and col5, whichever slot holds the
            // Drawing.
            cell3.Append(Doc_NewParagraph2(style, col4, col5));

            row.Append(cell3);


            return row;
        }



    }
}
