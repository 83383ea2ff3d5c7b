/*
 * Builds the default table style for a WordprocessingML styles part as an Open XML SDK element
 * tree. GenTableNormalStyle creates each element, nests the indentation and cell margins under the
 * table properties, attaches all of them to the style and returns the style to its caller.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace AppV_Manage.Analyzer;

internal partial class Analyze_CreateWordDoc
{
    private Style GenTableNormalStyle()
    {
        // Default = true makes this the style used by any table that names no style, and Type
        // restricts it to tables.
        Style style = new Style()
        {
            Type = DocumentFormat.OpenXml.Wordprocessing.StyleValues.Table,
            StyleId = "TableNormal",
            Default = true
        };

        StyleName styleName = new StyleName()
        {
            Val = "Normal Table"
        };

        // Priority 99 with SemiHidden and UnhideWhenUsed keeps the style out of the style gallery
        // until a table uses it.
        UIPriority uIPriority = new UIPriority()
        {
            Val = 99
        };

        SemiHidden semiHidden = new SemiHidden();
        UnhideWhenUsed unhideWhenUsed = new UnhideWhenUsed();
        StyleTableProperties styleTableProperties = new StyleTableProperties();
        TableIndentation tableIndentation = new TableIndentation()
        {
            Width = 0,
            Type = DocumentFormat.OpenXml.Wordprocessing.TableWidthUnitValues.Dxa
        };

        TableCellMarginDefault tableCellMarginDefault = new TableCellMarginDefault();
        // Dxa is twentieths of a point; top and bottom Width take strings here, while left and
        // right take numbers.
        TopMargin topMargin = new TopMargin()
        {
            Width = "0",
            Type = DocumentFormat.OpenXml.Wordprocessing.TableWidthUnitValues.Dxa
        };

        // A width of 108 dxa is 108 / 20 = 5.4 pt of padding, used on both left and right.
        TableCellLeftMargin tableCellLeftMargin = new TableCellLeftMargin()
        {
            Width = 108,
            Type = DocumentFormat.OpenXml.Wordprocessing.TableWidthValues.Dxa
        };

        BottomMargin bottomMargin = new BottomMargin()
        {
            Width = "0",
            Type = DocumentFormat.OpenXml.Wordprocessing.TableWidthUnitValues.Dxa
        };

        TableCellRightMargin tableCellRightMargin = new TableCellRightMargin()
        {
            Width = 108,
            Type = DocumentFormat.OpenXml.Wordprocessing.TableWidthValues.Dxa
        };

        // Appends follow the schema's element sequence of top, left, bottom, right, because a
        // different order can yield markup that breaks validation.
        tableCellMarginDefault.Append(new OpenXmlElement[] { topMargin });
        tableCellMarginDefault.Append(new OpenXmlElement[] { tableCellLeftMargin });
        tableCellMarginDefault.Append(new OpenXmlElement[] { bottomMargin });
        tableCellMarginDefault.Append(new OpenXmlElement[] { tableCellRightMargin });
        styleTableProperties.Append(new OpenXmlElement[] { tableIndentation });
        styleTableProperties.Append(new OpenXmlElement[] { tableCellMarginDefault });
        // The style's children likewise keep schema order: name, priority, the hidden flags, then
        // table properties.
        style.Append(new OpenXmlElement[] { styleName });
        style.Append(new OpenXmlElement[] { uIPriority });
        style.Append(new OpenXmlElement[] { semiHidden });
        style.Append(new OpenXmlElement[] { unhideWhenUsed });
        style.Append(new OpenXmlElement[] { styleTableProperties });
        return style;
    }
}
