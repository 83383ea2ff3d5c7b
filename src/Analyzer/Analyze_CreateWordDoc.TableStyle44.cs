/*
 * Builds one Word table style, "Grid Table 4 Accent 4", as an Open XML Style element and returns
 * it without attaching it to any document. Base properties come first: paragraph spacing,
 * single-row and single-column banding, and light accent-4 grid borders. Then six conditional
 * blocks override them for the header row, total row, first and last columns, and odd row and
 * column bands. Each call builds a new element tree, so every returned Style can be given to
 * exactly one parent.
 */
using System;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Office2013.Excel;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Vml;
using DocumentFormat.OpenXml.Vml.Office;
using DocumentFormat.OpenXml.Wordprocessing;
using AppV_Manage.Analyzer;

namespace AppV_Manage.Analyzer
{
    partial class Analyze_CreateWordDoc
    {
        // Generates content of styles.xml.
        private Style GenTableStyle44()
        {
            // Tables reference a style by StyleId rather than by the display name, so table
            // properties must use this exact id string to pick up the style.
            Style style32 = new Style() { Type = StyleValues.Table, StyleId = "GridTable4-Accent4" };
            StyleName styleName32 = new StyleName() { Val = "Grid Table 4 Accent 4" };
            // Inheriting from TableNormal means any property not set here, such as cell margins,
            // comes from that base table style.
            BasedOn basedOn31 = new BasedOn() { Val = "TableNormal" };
            // Sets the style's UI priority in Word's style gallery, where lower numbers sort
            // earlier.
            UIPriority uIPriority32 = new UIPriority() { Val = 49 };

            StyleParagraphProperties styleParagraphProperties32 = new StyleParagraphProperties();
            SpacingBetweenLines spacingBetweenLines2 = new SpacingBetweenLines() { After = "0", Line = "240", LineRule = LineSpacingRuleValues.Auto };

            styleParagraphProperties32.Append(spacingBetweenLines2);

            StyleTableProperties styleTableProperties32 = new StyleTableProperties();
            // A band size of 1 makes each stripe one row or column wide, so rows 1, 3, 5 of the
            // body fall in Band1 and get the shading defined further down.
            TableStyleRowBandSize tableStyleRowBandSize2 = new TableStyleRowBandSize() { Val = 1 };
            TableStyleColumnBandSize tableStyleColumnBandSize2 = new TableStyleColumnBandSize() { Val = 1 };

            TableBorders tableBorders2 = new TableBorders();
            // Size is in eighths of a point, so 4 is a half-point line. ThemeTint 99 is hex for
            // 153 of 255, which lightens the accent 4 colour to about 60 percent strength. Because
            // ThemeColor is set, Word takes the colour from the document theme and treats the RGB
            // Color as a fallback.
            TopBorder topBorder2 = new TopBorder() { Val = BorderValues.Single, Color = "FFD966", ThemeColor = ThemeColorValues.Accent4, ThemeTint = "99", Size = (UInt32Value)4U, Space = (UInt32Value)0U };
            LeftBorder leftBorder2 = new LeftBorder() { Val = BorderValues.Single, Color = "FFD966", ThemeColor = ThemeColorValues.Accent4, ThemeTint = "99", Size = (UInt32Value)4U, Space = (UInt32Value)0U };
            BottomBorder bottomBorder2 = new BottomBorder() { Val = BorderValues.Single, Color = "FFD966", ThemeColor = ThemeColorValues.Accent4, ThemeTint = "99", Size = (UInt32Value)4U, Space = (UInt32Value)0U };
            RightBorder rightBorder2 = new RightBorder() { Val = BorderValues.Single, Color = "FFD966", ThemeColor = ThemeColorValues.Accent4, ThemeTint = "99", Size = (UInt32Value)4U, Space = (UInt32Value)0U };
            // The inside borders draw the grid lines between cells, so the same thin line appears
            // between every pair of rows and columns, not just around the edge.
            InsideHorizontalBorder insideHorizontalBorder2 = new InsideHorizontalBorder() { Val = BorderValues.Single, Color = "FFD966", ThemeColor = ThemeColorValues.Accent4, ThemeTint = "99", Size = (UInt32Value)4U, Space = (UInt32Value)0U };
            InsideVerticalBorder insideVerticalBorder2 = new InsideVerticalBorder() { Val = BorderValues.Single, Color = "FFD966", ThemeColor = ThemeColorValues.Accent4, ThemeTint = "99", Size = (UInt32Value)4U, Space = (UInt32Value)0U };

            tableBorders2.Append(topBorder2);
            tableBorders2.Append(leftBorder2);
            tableBorders2.Append(bottomBorder2);
            tableBorders2.Append(rightBorder2);
            tableBorders2.Append(insideHorizontalBorder2);
            tableBorders2.Append(insideVerticalBorder2);

            // Open XML validates children against a fixed schema sequence, so banding sizes must
            // come before the borders here, and the borders must keep the top, left, bottom,
            // right, inside order used above.
            styleTableProperties32.Append(tableStyleRowBandSize2);
            styleTableProperties32.Append(tableStyleColumnBandSize2);
            styleTableProperties32.Append(tableBorders2);

            // The header row override makes text bold and white and fills the cells with full
            // accent 4. This block has no ThemeTint, so the colour is stronger than the lighter
            // body grid.
            TableStyleProperties tableStyleProperties82 = new TableStyleProperties() { Type = TableStyleOverrideValues.FirstRow };

            RunPropertiesBaseStyle runPropertiesBaseStyle32 = new RunPropertiesBaseStyle();
            Bold bold87 = new Bold();
            BoldComplexScript boldComplexScript32 = new BoldComplexScript();
            // Background1 is the theme's page colour, so header text follows the theme. The RGB
            // white value only applies when no theme is resolved.
            Color color32 = new Color() { Val = "FFFFFF", ThemeColor = ThemeColorValues.Background1 };

            runPropertiesBaseStyle32.Append(bold87);
            runPropertiesBaseStyle32.Append(boldComplexScript32);
            runPropertiesBaseStyle32.Append(color32);

            // This table-level block stays empty; all header formatting in this override sits in
            // the run and cell blocks.
            TableStyleConditionalFormattingTableProperties tableStyleConditionalFormattingTableProperties8 = new TableStyleConditionalFormattingTableProperties();

            TableStyleConditionalFormattingTableCellProperties tableStyleConditionalFormattingTableCellProperties8 = new TableStyleConditionalFormattingTableCellProperties();

            TableCellBorders tableCellBorders2 = new TableCellBorders();
            // Header cell borders use plain accent 4 with no tint, so the header outline is darker
            // than the tinted grid lines of the body.
            TopBorder topBorder3 = new TopBorder() { Val = BorderValues.Single, Color = "FFC000", ThemeColor = ThemeColorValues.Accent4, Size = (UInt32Value)4U, Space = (UInt32Value)0U };
            LeftBorder leftBorder3 = new LeftBorder() { Val = BorderValues.Single, Color = "FFC000", ThemeColor = ThemeColorValues.Accent4, Size = (UInt32Value)4U, Space = (UInt32Value)0U };
            BottomBorder bottomBorder3 = new BottomBorder() { Val = BorderValues.Single, Color = "FFC000", ThemeColor = ThemeColorValues.Accent4, Size = (UInt32Value)4U, Space = (UInt32Value)0U };
            RightBorder rightBorder3 = new RightBorder() { Val = BorderValues.Single, Color = "FFC000", ThemeColor = ThemeColorValues.Accent4, Size = (UInt32Value)4U, Space = (UInt32Value)0U };
            // Nil removes the inside grid lines within the header row, so adjacent header cells
            // read as one solid band instead of the separate cells of the body grid.
            InsideHorizontalBorder insideHorizontalBorder3 = new InsideHorizontalBorder() { Val = BorderValues.Nil };
            InsideVerticalBorder insideVerticalBorder3 = new InsideVerticalBorder() { Val = BorderValues.Nil };

            tableCellBorders2.Append(topBorder3);
            tableCellBorders2.Append(leftBorder3);
            tableCellBorders2.Append(bottomBorder3);
            tableCellBorders2.Append(rightBorder3);
            tableCellBorders2.Append(insideHorizontalBorder3);
            tableCellBorders2.Append(insideVerticalBorder3);
            // Clear pattern with automatic pattern colour means only the Fill shows, and ThemeFill
            // makes that fill follow the theme's accent 4.
            Shading shading31 = new Shading() { Val = ShadingPatternValues.Clear, Color = "auto", Fill = "FFFC00", ThemeFill = ThemeColorValues.Accent4 };

            tableStyleConditionalFormattingTableCellProperties8.Append(tableCellBorders2);
            tableStyleConditionalFormattingTableCellProperties8.Append(shading31);

            tableStyleProperties82.Append(runPropertiesBaseStyle32);
            tableStyleProperties82.Append(tableStyleConditionalFormattingTableProperties8);
            tableStyleProperties82.Append(tableStyleConditionalFormattingTableCellProperties8);

            // The last-row override adds bold text and a double line above the row, setting it
            // apart as a totals row.
            TableStyleProperties tableStyleProperties83 = new TableStyleProperties() { Type = TableStyleOverrideValues.LastRow };

            RunPropertiesBaseStyle runPropertiesBaseStyle33 = new RunPropertiesBaseStyle();
            Bold bold88 = new Bold();
            BoldComplexScript boldComplexScript33 = new BoldComplexScript();

            runPropertiesBaseStyle33.Append(bold88);
            runPropertiesBaseStyle33.Append(boldComplexScript33);

            TableStyleConditionalFormattingTableProperties tableStyleConditionalFormattingTableProperties11 = new TableStyleConditionalFormattingTableProperties();

            TableStyleConditionalFormattingTableCellProperties tableStyleConditionalFormattingTableCellProperties9 = new TableStyleConditionalFormattingTableCellProperties();

            TableCellBorders tableCellBorders3 = new TableCellBorders();

            // Only a top border is set, so the last row keeps the base grid's left, right, bottom
            // and inside borders and changes only the line between it and the body.
            TopBorder topBorder4 = new TopBorder() { Val = BorderValues.Double, Color = "FFFC00", ThemeColor = ThemeColorValues.Accent4, Size = (UInt32Value)4U, Space = (UInt32Value)0U };

            tableCellBorders3.Append(topBorder4);

            tableStyleConditionalFormattingTableCellProperties9.Append(tableCellBorders3);

            tableStyleProperties83.Append(runPropertiesBaseStyle33);
            tableStyleProperties83.Append(tableStyleConditionalFormattingTableProperties11);
            tableStyleProperties83.Append(tableStyleConditionalFormattingTableCellProperties9);

            // The first and last columns only get bold text and keep the base borders and any band
            // shading beneath.
            TableStyleProperties tableStyleProperties84 = new TableStyleProperties() { Type = TableStyleOverrideValues.FirstColumn };

            RunPropertiesBaseStyle runPropertiesBaseStyle34 = new RunPropertiesBaseStyle();
            Bold bold89 = new Bold();
            BoldComplexScript boldComplexScript34 = new BoldComplexScript();

            runPropertiesBaseStyle34.Append(bold89);
            runPropertiesBaseStyle34.Append(boldComplexScript34);

            tableStyleProperties84.Append(runPropertiesBaseStyle34);

            // This matches the first-column override exactly, so a style user who turns on both
            // column options sees both edge columns bolded the same way.
            TableStyleProperties tableStyleProperties85 = new TableStyleProperties() { Type = TableStyleOverrideValues.LastColumn };

            RunPropertiesBaseStyle runPropertiesBaseStyle35 = new RunPropertiesBaseStyle();
            Bold bold90 = new Bold();
            BoldComplexScript boldComplexScript35 = new BoldComplexScript();

            runPropertiesBaseStyle35.Append(bold90);
            runPropertiesBaseStyle35.Append(boldComplexScript35);

            tableStyleProperties85.Append(runPropertiesBaseStyle35);

            // ThemeFillTint 33 is hex for 51 of 255, about 20 percent of accent 4, giving a pale
            // fill for odd-numbered columns.
            TableStyleProperties tableStyleProperties86 = new TableStyleProperties() { Type = TableStyleOverrideValues.Band1Vertical };

            TableStyleConditionalFormattingTableProperties tableStyleConditionalFormattingTableProperties9 = new TableStyleConditionalFormattingTableProperties();

            TableStyleConditionalFormattingTableCellProperties tableStyleConditionalFormattingTableCellProperties10 = new TableStyleConditionalFormattingTableCellProperties();
            // This fill is the same as the row band fill, so a cell in both an odd row and an odd
            // column looks the same as one in only one of them.
            Shading shading32 = new Shading() { Val = ShadingPatternValues.Clear, Color = "auto", Fill = "FFF2CC", ThemeFill = ThemeColorValues.Accent4, ThemeFillTint = "33" };

            tableStyleConditionalFormattingTableCellProperties10.Append(shading32);

            tableStyleProperties86.Append(tableStyleConditionalFormattingTableProperties9);
            tableStyleProperties86.Append(tableStyleConditionalFormattingTableCellProperties10);

            // No Band2 overrides are added, so even rows and columns keep the unshaded base look,
            // which gives the striped effect.
            TableStyleProperties tableStyleProperties87 = new TableStyleProperties() { Type = TableStyleOverrideValues.Band1Horizontal };

            TableStyleConditionalFormattingTableProperties tableStyleConditionalFormattingTableProperties10 = new TableStyleConditionalFormattingTableProperties();

            TableStyleConditionalFormattingTableCellProperties tableStyleConditionalFormattingTableCellProperties11 = new TableStyleConditionalFormattingTableCellProperties();
            Shading shading33 = new Shading() { Val = ShadingPatternValues.Clear, Color = "auto", Fill = "FFF2CC", ThemeFill = ThemeColorValues.Accent4, ThemeFillTint = "33" };

            tableStyleConditionalFormattingTableCellProperties11.Append(shading33);

            tableStyleProperties87.Append(tableStyleConditionalFormattingTableProperties10);
            tableStyleProperties87.Append(tableStyleConditionalFormattingTableCellProperties11);

            // The schema order for a style is name, basedOn, uiPriority, then property blocks,
            // then the conditional overrides; appending out of that order produces XML that Word
            // may reject.
            style32.Append(styleName32);
            style32.Append(basedOn31);
            style32.Append(uIPriority32);

            // Paragraph properties must be added before table properties, and both must come
            // before the tblStylePr overrides that follow.
            style32.Append(styleParagraphProperties32);
            style32.Append(styleTableProperties32);
            style32.Append(tableStyleProperties82);
            style32.Append(tableStyleProperties83);
            style32.Append(tableStyleProperties84);
            style32.Append(tableStyleProperties85);
            style32.Append(tableStyleProperties86);
            style32.Append(tableStyleProperties87);

            // The element is returned unattached; the caller places it in the styles part, where
            // the StyleId must not clash with another style.
            return style32;
        }
    }
}
