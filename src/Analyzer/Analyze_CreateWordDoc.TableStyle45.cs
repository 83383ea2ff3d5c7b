/*
 * Builds an Open XML table style element for Word, with the style id "GridTable4-Accent5",
 * entirely in memory and returns it without adding it to any document part. The method creates
 * every leaf element first, nests them into border, shading and run-property containers, and then
 * appends the containers to the root style in the order the WordprocessingML schema expects.
 * Table-wide settings come first, followed by conditional overrides for the header row, total row,
 * first and last columns, and odd row and column bands.
 */
using System;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Math;
using DocumentFormat.OpenXml.Bibliography;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Office.CustomUI;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DocumentFormat.OpenXml.Office2016.Excel;
using DocumentFormat.OpenXml.Office2021.DocumentTasks;
using DocumentFormat.OpenXml.Vml.Wordprocessing;
using Word = DocumentFormat.OpenXml.Wordprocessing;
using A = DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Drawing.Pictures;
using DocumentFormat.OpenXml.Office2013.Word;
using DocumentFormat.OpenXml.Wordprocessing;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Diagnostics.Tracing.Parsers.Kernel;
using static System.Collections.Specialized.BitVector32;
using Table = DocumentFormat.OpenXml.Wordprocessing.Table;
using TableCell = DocumentFormat.OpenXml.Wordprocessing.TableCell;
using TableProperties = DocumentFormat.OpenXml.Wordprocessing.TableProperties;
using Underline = DocumentFormat.OpenXml.Wordprocessing.Underline;

namespace AppV_Manage.Analyzer
{
    internal partial class Analyze_CreateWordDoc
    {

        #region ============= TASK ============================
        /// <summary>
        /// Each call returns a new, unparented Style tree, so the caller can attach it to a styles
        /// part. A table uses it by naming the same StyleId in its table style property.
        /// </summary>
        private DocumentFormat.OpenXml.Wordprocessing.Style GenTableStyle45()
        {
            // Five separate Color instances are needed because an Open XML element can have only
            // one parent, and appending one already attached elsewhere throws. With ThemeColor
            // set, Word resolves the color from the document theme and Val serves as the fallback.
            Word.Color itemColor0 = new Word.Color() { Val = "FFFFFF", ThemeColor = Word.ThemeColorValues.Background1 };
            Word.Color itemColor1 = new Word.Color() { Val = "000000", ThemeColor = Word.ThemeColorValues.Text1 };
            Word.Color itemColor2 = new Word.Color() { Val = "000000", ThemeColor = Word.ThemeColorValues.Text1 };
            Word.Color itemColor3 = new Word.Color() { Val = "000000", ThemeColor = Word.ThemeColorValues.Text1 };
            Word.Color itemColor4 = new Word.Color() { Val = "000000", ThemeColor = Word.ThemeColorValues.Text1 };
            // StyleValues.Table makes the conditional formatting blocks below valid children. The
            // StyleId is the key that tables reference, while StyleName is only the display label.
            Word.Style s_0 = new Word.Style() { Type = DocumentFormat.OpenXml.Wordprocessing.StyleValues.Table, StyleId = "GridTable4-Accent5" };
            Word.StyleName s_1 = new Word.StyleName() { Val = "Grid Table 4 Accent 5" };
            // Properties not set here are inherited from the "TableNormal" style, so only the
            // differences are defined below.
            Word.BasedOn s_2 = new Word.BasedOn() { Val = "TableNormal" };
            // UIPriority affects only the order in which Word lists the style in its galleries,
            // and has no effect on formatting.
            Word.UIPriority s_3 = new Word.UIPriority() { Val = 49 };

            Word.StyleParagraphProperties s_4 = new Word.StyleParagraphProperties();
            // LineRule Auto measures Line in 240ths of a line, so 240 gives single spacing. After
            // is in twentieths of a point, so "0" removes the space after each paragraph in cells.
            Word.SpacingBetweenLines s_5 = new Word.SpacingBetweenLines() { After = "0", Line = "240", LineRule = Word.LineSpacingRuleValues.Auto };
            s_4.Append(s_5);

            Word.StyleTableProperties s_6 = new Word.StyleTableProperties();
            // Band sizes of 1 make each band one row or column wide. Banding therefore alternates
            // on every row and column, which the Band1 overrides further down depend on.
            Word.TableStyleRowBandSize s_7 = new Word.TableStyleRowBandSize() { Val = 1 };
            Word.TableStyleColumnBandSize s_8 = new Word.TableStyleColumnBandSize() { Val = 1 };
            Word.TableBorders s_9 = new Word.TableBorders();
            // Border Size is in eighths of a point, so 4 draws a half-point line. ThemeTint
            // lightens the Accent5 theme color for these table-wide grid lines.
            Word.TopBorder s_10 = new Word.TopBorder() { Val = DocumentFormat.OpenXml.Wordprocessing.BorderValues.Single, Color = "8EAADB", ThemeColor = Word.ThemeColorValues.Accent5, ThemeTint = "99", Size = (UInt32Value)4U, Space = (UInt32Value)0U };
            Word.LeftBorder s_11 = new Word.LeftBorder() { Val = DocumentFormat.OpenXml.Wordprocessing.BorderValues.Single, Color = "8EAADB", ThemeColor = Word.ThemeColorValues.Accent5, ThemeTint = "99", Size = (UInt32Value)4U, Space = (UInt32Value)0U };
            Word.BottomBorder s_12 = new Word.BottomBorder() { Val = DocumentFormat.OpenXml.Wordprocessing.BorderValues.Single, Color = "8EAADB", ThemeColor = Word.ThemeColorValues.Accent5, ThemeTint = "99", Size = (UInt32Value)4U, Space = (UInt32Value)0U };
            Word.RightBorder s_13 = new Word.RightBorder() { Val = DocumentFormat.OpenXml.Wordprocessing.BorderValues.Single, Color = "8EAADB", ThemeColor = Word.ThemeColorValues.Accent5, ThemeTint = "99", Size = (UInt32Value)4U, Space = (UInt32Value)0U };
            Word.InsideHorizontalBorder s_14 = new Word.InsideHorizontalBorder() { Val = DocumentFormat.OpenXml.Wordprocessing.BorderValues.Single, Color = "8EAADB", ThemeColor = Word.ThemeColorValues.Accent5, ThemeTint = "99", Size = (UInt32Value)4U, Space = (UInt32Value)0U };
            Word.InsideVerticalBorder s_15 = new Word.InsideVerticalBorder() { Val = DocumentFormat.OpenXml.Wordprocessing.BorderValues.Single, Color = "8EAADB", ThemeColor = Word.ThemeColorValues.Accent5, ThemeTint = "99", Size = (UInt32Value)4U, Space = (UInt32Value)0U };

            // Borders are appended in the schema's sequence of top, left, bottom, right, then the
            // inside borders. A different order can produce a document that Word reports as
            // invalid.
            s_9.Append(s_10);
            s_9.Append(s_11);
            s_9.Append(s_12);
            s_9.Append(s_13);
            s_9.Append(s_14);
            s_9.Append(s_15);

            s_6.Append(s_7);
            s_6.Append(s_8);
            s_6.Append(s_9);

            // FirstRow formatting applies only to the header row, and only when the table's look
            // settings enable the first-row option.
            Word.TableStyleProperties s_16 = new Word.TableStyleProperties() { Type = DocumentFormat.OpenXml.Wordprocessing.TableStyleOverrideValues.FirstRow };

            Word.RunPropertiesBaseStyle s_17 = new Word.RunPropertiesBaseStyle();
            Word.Bold s_18 = new Word.Bold();

            // The header text uses the theme's background color. Combined with the Accent5 fill
            // below, this gives light text on the accent color.
            s_17.Append(itemColor0);
            s_17.Bold = s_18;
            // BoldComplexScript extends bold to complex-script text, which ignores the plain Bold
            // flag.
            Word.BoldComplexScript boldComplexScript1 = new Word.BoldComplexScript();
            s_17.BoldComplexScript = boldComplexScript1;

            Word.TableStyleConditionalFormattingTableProperties s_19 = new Word.TableStyleConditionalFormattingTableProperties();

            Word.TableStyleConditionalFormattingTableCellProperties s_20 = new Word.TableStyleConditionalFormattingTableCellProperties();

            Word.TableCellBorders s_21 = new Word.TableCellBorders();
            // The header's outer borders use the untinted Accent5 color, so the heading edge
            // matches its fill rather than the lighter grid.
            Word.TopBorder s_22 = new Word.TopBorder() { Val = DocumentFormat.OpenXml.Wordprocessing.BorderValues.Single, Color = "4472C4", ThemeColor = Word.ThemeColorValues.Accent5, Size = (UInt32Value)4U, Space = (UInt32Value)0U };
            Word.LeftBorder s_23 = new Word.LeftBorder() { Val = DocumentFormat.OpenXml.Wordprocessing.BorderValues.Single, Color = "4472C4", ThemeColor = Word.ThemeColorValues.Accent5, Size = (UInt32Value)4U, Space = (UInt32Value)0U };
            Word.BottomBorder s_24 = new Word.BottomBorder() { Val = DocumentFormat.OpenXml.Wordprocessing.BorderValues.Single, Color = "4472C4", ThemeColor = Word.ThemeColorValues.Accent5, Size = (UInt32Value)4U, Space = (UInt32Value)0U };
            Word.RightBorder s_25 = new Word.RightBorder() { Val = DocumentFormat.OpenXml.Wordprocessing.BorderValues.Single, Color = "4472C4", ThemeColor = Word.ThemeColorValues.Accent5, Size = (UInt32Value)4U, Space = (UInt32Value)0U };
            // Nil removes the inside borders within the header row, so the header cells read as
            // one solid band instead of showing the table-wide grid.
            Word.InsideHorizontalBorder s_26 = new Word.InsideHorizontalBorder() { Val = DocumentFormat.OpenXml.Wordprocessing.BorderValues.Nil };
            Word.InsideVerticalBorder s_27 = new Word.InsideVerticalBorder() { Val = DocumentFormat.OpenXml.Wordprocessing.BorderValues.Nil };

            s_21.Append(s_22);
            s_21.Append(s_23);
            s_21.Append(s_24);
            s_21.Append(s_25);
            s_21.Append(s_26);
            s_21.Append(s_27);
            // With the Clear pattern only Fill is visible, and Color "auto" does not affect the
            // result. ThemeFill makes the cells follow the theme's Accent5 color.
            Word.Shading s_28 = new Word.Shading() { Val = DocumentFormat.OpenXml.Wordprocessing.ShadingPatternValues.Clear, Color = "auto", Fill = "4472C4", ThemeFill = Word.ThemeColorValues.Accent5 };

            s_20.Append(s_21);
            s_20.Append(s_28);

            s_16.Append(s_17);
            s_16.Append(s_19);
            s_16.Append(s_20);

            // The LastRow override keeps dark text and replaces only the top border. The total row
            // is therefore marked off by a line rather than by shading.
            Word.TableStyleProperties s_29 = new Word.TableStyleProperties() { Type = DocumentFormat.OpenXml.Wordprocessing.TableStyleOverrideValues.LastRow };

            Word.RunPropertiesBaseStyle s_30 = new Word.RunPropertiesBaseStyle();
            s_30.Append(itemColor1);

            Word.TableStyleConditionalFormattingTableProperties s_43 = new Word.TableStyleConditionalFormattingTableProperties();

            Word.TableStyleConditionalFormattingTableCellProperties s_44 = new Word.TableStyleConditionalFormattingTableCellProperties();

            Word.TableCellBorders s_45 = new Word.TableCellBorders();
            // Double gives the total row a double rule on its top edge. Its other cell borders are
            // not set here, so they fall back to the table-wide borders.
            Word.TopBorder s_46 = new Word.TopBorder() { Val = DocumentFormat.OpenXml.Wordprocessing.BorderValues.Double, Color = "4472C4", ThemeColor = Word.ThemeColorValues.Accent5, Size = (UInt32Value)4U, Space = (UInt32Value)0U };

            s_45.Append(s_46);

            s_44.Append(s_45);

            s_29.Append(s_30);
            s_29.Append(s_43);
            s_29.Append(s_44);

            // FirstColumn and LastColumn set only the text color to Text1. They add no bold and no
            // shading, so those columns look like body cells apart from their color.
            Word.TableStyleProperties s_31 = new Word.TableStyleProperties() { Type = DocumentFormat.OpenXml.Wordprocessing.TableStyleOverrideValues.FirstColumn };

            Word.RunPropertiesBaseStyle s_32 = new Word.RunPropertiesBaseStyle();
            s_32.Append(itemColor2);

            s_31.Append(s_32);

            Word.TableStyleProperties s_33 = new Word.TableStyleProperties() { Type = DocumentFormat.OpenXml.Wordprocessing.TableStyleOverrideValues.LastColumn };

            Word.RunPropertiesBaseStyle s_34 = new Word.RunPropertiesBaseStyle();
            s_34.Append(itemColor3);

            s_33.Append(s_34);

            // Band1Vertical shades odd columns with a tinted Accent5. Even columns have no Band2
            // override, so they keep the unshaded base appearance.
            Word.TableStyleProperties s_35 = new Word.TableStyleProperties() { Type = DocumentFormat.OpenXml.Wordprocessing.TableStyleOverrideValues.Band1Vertical };

            Word.TableStyleConditionalFormattingTableProperties s_36 = new Word.TableStyleConditionalFormattingTableProperties();

            Word.TableStyleConditionalFormattingTableCellProperties s_37 = new Word.TableStyleConditionalFormattingTableCellProperties();
            // ThemeFillTint lightens the Accent5 fill for the banded cells, keeping them paler
            // than the solid header.
            Word.Shading s_38 = new Word.Shading() { Val = DocumentFormat.OpenXml.Wordprocessing.ShadingPatternValues.Clear, Color = "auto", Fill = "D9E2F3", ThemeFill = Word.ThemeColorValues.Accent5, ThemeFillTint = "33" };

            s_37.Append(s_38);

            s_35.Append(s_36);
            s_35.Append(s_37);

            // Band1Horizontal applies the same tint to odd rows. Where row and column banding both
            // apply, Word's fixed conditional-format precedence decides the result, not the order
            // of these blocks.
            Word.TableStyleProperties s_39 = new Word.TableStyleProperties() { Type = DocumentFormat.OpenXml.Wordprocessing.TableStyleOverrideValues.Band1Horizontal };

            Word.TableStyleConditionalFormattingTableProperties s_40 = new Word.TableStyleConditionalFormattingTableProperties();

            Word.TableStyleConditionalFormattingTableCellProperties s_41 = new Word.TableStyleConditionalFormattingTableCellProperties();
            Word.Shading s_42 = new Word.Shading() { Val = DocumentFormat.OpenXml.Wordprocessing.ShadingPatternValues.Clear, Color = "auto", Fill = "D9E2F3", ThemeFill = Word.ThemeColorValues.Accent5, ThemeFillTint = "33" };

            s_41.Append(s_42);

            s_39.Append(s_40);
            s_39.Append(s_41);

            // The root children must follow the schema's sequence: name, basedOn, uiPriority,
            // paragraph properties, table properties, and then the conditional blocks.
            s_0.Append(s_1);
            s_0.Append(s_2);
            s_0.Append(s_3);
            s_0.Append(s_4);
            s_0.Append(s_6);
            s_0.Append(s_16);
            s_0.Append(s_29);
            s_0.Append(s_31);
            s_0.Append(s_33);
            s_0.Append(s_35);
            s_0.Append(s_39);

            // The returned element is detached from any part, so it can be appended to a Styles
            // collection exactly once.
            return s_0;
        }

        #endregion
    }
}
