/*
 * Builds the custom paragraph styles for the generated Word report as detached Open XML Style
 * elements, one factory method per style. Each method creates a Style with a fixed id and display
 * name, sets Tahoma in all four font slots, and may link it to a base style and a next style. It
 * then adds paragraph spacing and run formatting and returns the Style without attaching it to any
 * part. The caller must add the returned styles to the document's styles part. Styles that name a
 * base, LorroTiaNormal or Heading1, also need that base present there.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using System;

namespace AppV_Manage.Analyzer
{
    internal partial class Analyze_CreateWordDoc
    {
        /// <summary>
        /// The style is based on "LorroTiaNormal", so a style with that id must be in the same
        /// styles part, or Word falls back to the document defaults. Only the font, colour and bold
        /// are set here; everything else comes from the base style.
        /// </summary>
        private Style Doc_CreateStyle_LorroTiaNormalBold()
        {
            // Type Paragraph lets the style be applied to whole paragraphs. CustomStyle marks it
            // as user-defined rather than one of Word's built-in styles. StyleId is the string
            // that paragraphs reference, and it must match exactly.
            Style style1 = new Style()
            {
                Type = StyleValues.Paragraph,
                StyleId = "LorroTiaNormalBold",
                CustomStyle = (OnOffValue)true
            };
            // Only the label Word shows in its style gallery; no paragraph refers to a style by
            // this name.
            StyleName styleName1 = new StyleName()
            {
                Val = "LorroTia NormalBold"
            };
            BasedOn basedOn = new BasedOn()
            {
                Val = "LorroTiaNormal"
            };
            // Pressing Enter at the end of a bold paragraph starts the next paragraph in
            // LorroTiaNormal, so bold does not carry on.
            NextParagraphStyle nextParagraphStyle = new NextParagraphStyle()
            {
                Val = "LorroTiaNormal"
            };
            StyleRunProperties styleRunProperties = new StyleRunProperties();
            // All four slots are set so that Latin, high-ANSI, East Asian and complex-script text
            // all render in Tahoma, not only ASCII characters.
            RunFonts runFonts = new RunFonts()
            {
                Ascii = "Tahoma",
                HighAnsi = "Tahoma",
                EastAsia = "Tahoma",
                ComplexScript = "Tahoma"
            };
            // When ThemeColor is present, the colour is resolved from the document theme, here
            // Text1, and the hex Val is ignored. Changing only Val may therefore have no visible
            // effect.
            DocumentFormat.OpenXml.Wordprocessing.Color color = new DocumentFormat.OpenXml.Wordprocessing.Color()
            {
                Val = "101010",
                ThemeColor = ThemeColorValues.Text1
            };
            Bold bold = new Bold();
            // Append always adds at the end, so the order of these calls decides the element
            // order; rFonts before color follows the run-properties schema order.
            styleRunProperties.Append(new OpenXmlElement[] { runFonts });
            styleRunProperties.Append(new OpenXmlElement[] { color });
            // Unlike Append, the Bold property places the b element at its schema position, which
            // comes before color, so it can be set last.
            styleRunProperties.Bold = bold;
            // Children go in the schema order name, basedOn, next, pPr, rPr, and the Append calls
            // must keep that order because each one adds at the end.
            style1.Append(new OpenXmlElement[] { styleName1 });
            style1.Append(new OpenXmlElement[] { basedOn });
            style1.Append(new OpenXmlElement[] { nextParagraphStyle });
            style1.Append(new OpenXmlElement[] { styleRunProperties });
            // Each call builds a new element tree, so the returned Style is not shared with any
            // earlier call.
            return style1;
        }

        /// <summary>
        /// Paragraph style for table header cells: bold 12-point Tahoma in the theme's Light1
        /// colour, based on LorroTiaNormal, with a fixed gap after the paragraph.
        /// </summary>
        private Style Doc_CreateStyle_LorroTiaTableHeaderRow()
        {
            Style style1 = new Style()
            {
                Type = StyleValues.Paragraph,
                StyleId = "LorroTiaTableHeaderRow",
                CustomStyle = (OnOffValue)true
            };
            StyleName styleName1 = new StyleName()
            {
                Val = "LorroTia TableHeaderRow"
            };
            BasedOn basedOn = new BasedOn()
            {
                Val = "LorroTiaNormal"
            };
            StyleParagraphProperties styleParagraphProperties = new StyleParagraphProperties();
            SpacingBetweenLines spacingBetweenLines = new SpacingBetweenLines()
            {
                Before = "100",
                BeforeAutoSpacing = (OnOffValue)true,
                After = "100",
                AfterAutoSpacing = (OnOffValue)false,
                Line = "240",
                LineRule = LineSpacingRuleValues.Auto
            };
            styleParagraphProperties.Append(new OpenXmlElement[] { spacingBetweenLines });
            NextParagraphStyle nextParagraphStyle = new NextParagraphStyle()
            {
                Val = "LorroTiaNormal"
            };
            StyleRunProperties styleRunProperties = new StyleRunProperties();
            // Font sizes are in half-points, so 24 gives 12 pt.
            FontSize fontSize = new FontSize()
            {
                Val = "24"
            };
            RunFonts runFonts = new RunFonts()
            {
                Ascii = "Tahoma",
                HighAnsi = "Tahoma",
                EastAsia = "Tahoma",
                ComplexScript = "Tahoma"
            };
            // The Light1 theme colour takes precedence over the hex value, so the header text
            // follows the theme's light colour.
            DocumentFormat.OpenXml.Wordprocessing.Color color = new DocumentFormat.OpenXml.Wordprocessing.Color()
            {
                Val = "E0E0E0",
                ThemeColor = ThemeColorValues.Light1
            };
            Bold bold = new Bold();
            styleRunProperties.Append(new OpenXmlElement[] { runFonts });
            styleRunProperties.Append(new OpenXmlElement[] { color });
            // Appending sz after color keeps schema order; the Bold setter below then slots b into
            // place ahead of both.
            styleRunProperties.Append(new OpenXmlElement[] { fontSize });
            styleRunProperties.Bold = bold;
            style1.Append(new OpenXmlElement[] { styleName1 });
            style1.Append(new OpenXmlElement[] { basedOn });
            style1.Append(new OpenXmlElement[] { nextParagraphStyle });
            // pPr must come before rPr in a style, which is why paragraph properties are appended
            // before run properties.
            style1.Append(new OpenXmlElement[] { styleParagraphProperties });
            style1.Append(new OpenXmlElement[] { styleRunProperties });
            return style1;
        }

        /// <summary>
        /// This style has no basedOn, so everything it does not set is inherited from the document
        /// defaults rather than from LorroTiaNormal.
        /// </summary>
        private Style Doc_CreateStyle_LorroTiaTitle()
        {
            // Title style: 36-point Tahoma in Accent1, not bold. It sets no next style, so a new
            // paragraph after a title keeps the Title style.
            Style style1 = new Style()
            {
                Type = StyleValues.Paragraph,
                StyleId = "LorroTiaTitle",
                CustomStyle = (OnOffValue)true
            };
            StyleName styleName1 = new StyleName()
            {
                Val = "LorroTia Title"
            };
            StyleParagraphProperties styleParagraphProperties = new StyleParagraphProperties();
            // Both auto-spacing flags are on, so Word's automatic spacing replaces the numeric 5
            // pt before and after values in both directions.
            SpacingBetweenLines spacingBetweenLines = new SpacingBetweenLines()
            {
                Before = "100",
                BeforeAutoSpacing = (OnOffValue)true,
                After = "100",
                AfterAutoSpacing = (OnOffValue)true,
                Line = "240",
                LineRule = LineSpacingRuleValues.Auto
            };
            styleParagraphProperties.Append(new OpenXmlElement[] { spacingBetweenLines });
            StyleRunProperties styleRunProperties = new StyleRunProperties();
            RunFonts runFonts = new RunFonts()
            {
                Ascii = "Tahoma",
                HighAnsi = "Tahoma",
                EastAsia = "Tahoma",
                ComplexScript = "Tahoma"
            };
            // Accent1 from the theme is used, not the hex value, so the title colour follows the
            // document theme.
            DocumentFormat.OpenXml.Wordprocessing.Color color = new DocumentFormat.OpenXml.Wordprocessing.Color()
            {
                Val = "806000",
                ThemeColor = ThemeColorValues.Accent1
            };
            // 72 half-points gives 36 pt.
            FontSize fontSize = new FontSize()
            {
                Val = "72"
            };
            styleRunProperties.Append(new OpenXmlElement[] { runFonts });
            styleRunProperties.Append(new OpenXmlElement[] { color });
            styleRunProperties.Append(new OpenXmlElement[] { fontSize });
            style1.Append(new OpenXmlElement[] { styleName1 });
            style1.Append(new OpenXmlElement[] { styleParagraphProperties });
            style1.Append(new OpenXmlElement[] { styleRunProperties });
            return style1;
        }

        /// <summary>
        /// Same layout as the title style. It differs only in colour, Accent2, and in size, 36
        /// half-points or 18 pt. It likewise has no basedOn and no next style.
        /// </summary>
        private Style Doc_CreateStyle_LorroTiaSubTitle()
        {
            Style style1 = new Style()
            {
                Type = StyleValues.Paragraph,
                StyleId = "LorroTiaSubTitle",
                CustomStyle = (OnOffValue)true
            };
            StyleName styleName1 = new StyleName()
            {
                Val = "LorroTia SubTitle"
            };
            StyleParagraphProperties styleParagraphProperties = new StyleParagraphProperties();
            SpacingBetweenLines spacingBetweenLines = new SpacingBetweenLines()
            {
                Before = "100",
                BeforeAutoSpacing = (OnOffValue)true,
                After = "100",
                AfterAutoSpacing = (OnOffValue)true,
                Line = "240",
                LineRule = LineSpacingRuleValues.Auto
            };
            styleParagraphProperties.Append(new OpenXmlElement[] { spacingBetweenLines });
            StyleRunProperties styleRunProperties = new StyleRunProperties();
            RunFonts runFonts = new RunFonts()
            {
                Ascii = "Tahoma",
                HighAnsi = "Tahoma",
                EastAsia = "Tahoma",
                ComplexScript = "Tahoma"
            };
            DocumentFormat.OpenXml.Wordprocessing.Color color = new DocumentFormat.OpenXml.Wordprocessing.Color()
            {
                Val = "ED7D31",
                ThemeColor = ThemeColorValues.Accent2
            };
            FontSize fontSize = new FontSize()
            {
                Val = "36"
            };
            styleRunProperties.Append(new OpenXmlElement[] { runFonts });
            styleRunProperties.Append(new OpenXmlElement[] { color });
            styleRunProperties.Append(new OpenXmlElement[] { fontSize });
            style1.Append(new OpenXmlElement[] { styleName1 });
            style1.Append(new OpenXmlElement[] { styleParagraphProperties });
            style1.Append(new OpenXmlElement[] { styleRunProperties });
            return style1;
        }

        /// <summary>
        /// Level-one heading. It derives from Heading1 rather than LorroTiaNormal, so Heading1 must
        /// exist in the styles part to supply the attributes not set here. It is bold Tahoma at 16
        /// pt (32 half-points) in Accent1.
        /// </summary>
        private Style Doc_CreateStyle_LorroTiaHeader1()
        {
            Style style1 = new Style()
            {
                Type = StyleValues.Paragraph,
                StyleId = "LorroTiaHeader1",
                CustomStyle = (OnOffValue)true
            };
            StyleName styleName1 = new StyleName()
            {
                Val = "LorroTia  Heading 1"
            };
            // Only the id is referenced. If no Heading1 style is present, the unset attributes
            // come from the document defaults instead.
            BasedOn basedOn = new BasedOn()
            {
                Val = "Heading1"
            };
            StyleParagraphProperties styleParagraphProperties = new StyleParagraphProperties();
            SpacingBetweenLines spacingBetweenLines = new SpacingBetweenLines()
            {
                Before = "100",
                BeforeAutoSpacing = (OnOffValue)true,
                After = "100",
                AfterAutoSpacing = (OnOffValue)true,
                Line = "240",
                LineRule = LineSpacingRuleValues.Auto
            };
            styleParagraphProperties.Append(new OpenXmlElement[] { spacingBetweenLines });
            // The outline level makes paragraphs of this style heading-level entries for Word's
            // navigation pane and outline-based tables of contents. This style sets it directly
            // rather than relying on Heading1.
            OutlineLevel outlineLevel = new OutlineLevel()
            {
                Val = 1
            };
            styleParagraphProperties.Append(new OpenXmlElement[] { outlineLevel });
            StyleRunProperties styleRunProperties = new StyleRunProperties();
            RunFonts runFonts = new RunFonts()
            {
                Ascii = "Tahoma",
                HighAnsi = "Tahoma",
                EastAsia = "Tahoma",
                ComplexScript = "Tahoma"
            };
            DocumentFormat.OpenXml.Wordprocessing.Color color = new DocumentFormat.OpenXml.Wordprocessing.Color()
            {
                Val = "1F4E79",
                ThemeColor = ThemeColorValues.Accent1
            };
            FontSize fontSize = new FontSize()
            {
                Val = "32"
            };
            Bold bold = new Bold();
            styleRunProperties.Append(new OpenXmlElement[] { runFonts });
            styleRunProperties.Append(new OpenXmlElement[] { color });
            // Bold is set before the size is appended here. The result matches the other methods,
            // because the property setter puts b at its schema position either way.
            styleRunProperties.Bold = bold;
            styleRunProperties.Append(new OpenXmlElement[] { fontSize });
            style1.Append(new OpenXmlElement[] { styleName1 });
            style1.Append(new OpenXmlElement[] { basedOn });
            style1.Append(new OpenXmlElement[] { styleParagraphProperties });
            style1.Append(new OpenXmlElement[] { styleRunProperties });
            return style1;
        }

        private Style Doc_CreateStyle_LorroTiaHeader2()
        {
            // The id is "LorroTiaHeading2", not "LorroTiaHeader2" like the method name. Callers
            // must apply exactly this string.
            Style style1 = new Style()
            {
                Type = StyleValues.Paragraph,
                StyleId = "LorroTiaHeading2",
                CustomStyle = (OnOffValue)true
            };
            // The display name is used exactly as written, including its spacing, in Word's style
            // gallery.
            StyleName styleName1 = new StyleName()
            {
                Val = "LorroTia  Heading 2"
            };
            // Level-two heading with no basedOn and no next style. It repeats Header1's spacing
            // and colour with outline level 2 and 14 pt (28 half-points).
            StyleParagraphProperties styleParagraphProperties = new StyleParagraphProperties();
            SpacingBetweenLines spacingBetweenLines = new SpacingBetweenLines()
            {
                Before = "100",
                BeforeAutoSpacing = (OnOffValue)true,
                After = "100",
                AfterAutoSpacing = (OnOffValue)true,
                Line = "240",
                LineRule = LineSpacingRuleValues.Auto
            };
            styleParagraphProperties.Append(new OpenXmlElement[] { spacingBetweenLines });
            OutlineLevel outlineLevel = new OutlineLevel()
            {
                Val = 2
            };
            styleParagraphProperties.Append(new OpenXmlElement[] { outlineLevel });
            StyleRunProperties styleRunProperties = new StyleRunProperties();
            RunFonts runFonts = new RunFonts()
            {
                Ascii = "Tahoma",
                HighAnsi = "Tahoma",
                EastAsia = "Tahoma",
                ComplexScript = "Tahoma"
            };
            // Same theme colour as the level-one heading, so both heading levels change together
            // when the theme's Accent1 changes.
            DocumentFormat.OpenXml.Wordprocessing.Color color = new DocumentFormat.OpenXml.Wordprocessing.Color()
            {
                Val = "1F4E79",
                ThemeColor = ThemeColorValues.Accent1
            };
            FontSize fontSize = new FontSize()
            {
                Val = "28"
            };
            Bold bold = new Bold();
            styleRunProperties.Append(new OpenXmlElement[] { runFonts });
            styleRunProperties.Append(new OpenXmlElement[] { color });
            styleRunProperties.Bold = bold;
            styleRunProperties.Append(new OpenXmlElement[] { fontSize });
            // There is no basedOn element here, so the attributes this style does not set come
            // from the document defaults.
            style1.Append(new OpenXmlElement[] { styleName1 });
            style1.Append(new OpenXmlElement[] { styleParagraphProperties });
            style1.Append(new OpenXmlElement[] { styleRunProperties });
            return style1;
        }
    }
}
