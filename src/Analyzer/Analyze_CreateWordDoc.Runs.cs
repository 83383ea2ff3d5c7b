/*
 * Builds WordprocessingML pieces for a generated report: bulleted paragraphs, text runs with or
 * without a character style or colour, space-padded plain and hyperlink runs, and inline picture
 * drawings. Each helper returns a new, unattached element, and the caller inserts it into the body
 * or into a paragraph. The bullet helper reuses the styled-run overload for its text. The
 * hyperlink helper shares the main part's relationship list across calls, and the drawing helper
 * depends on an image relationship id that already exists.
 */
using System;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DrawingWP = DocumentFormat.OpenXml.Drawing.Wordprocessing;

namespace AppV_Manage.Analyzer
{
    partial class Analyze_CreateWordDoc
    {
        /// <summary>
        /// Returns a list paragraph at numbering level 0 of numbering instance 1, so the document's
        /// numbering part must define a num with id 1 or Word shows no bullet. With PageBreakFirst
        /// set, the item starts on a new page.
        /// </summary>
        Paragraph Doc_NewBulletedItem(string rStyleName, string rText, bool PageBreakFirst = false)
        {
            Paragraph rBullet = new Paragraph();

            if (rBullet.ParagraphProperties == null)
            {
                rBullet.ParagraphProperties = new ParagraphProperties();
            }
            if (PageBreakFirst)
            {
                rBullet.ParagraphProperties.PageBreakBefore = new PageBreakBefore();
            }
            // Level 0 is the outermost indent of the list; a value of 1 would nest the item one
            // step deeper within the same numbering instance.
            rBullet.ParagraphProperties.NumberingProperties = new NumberingProperties(new OpenXmlElement[]
            {
	            new NumberingLevelReference()
		            { Val = 0 },  //this specifies the ListParagraph level.
	            new NumberingId()
	                { Val = 1 }  //this specifies the ListParagraph ID.
            });

            // The same style name is used twice: here as the paragraph style, and below as the
            // run's character style.
            rBullet.ParagraphProperties.ParagraphStyleId = new ParagraphStyleId() { Val = rStyleName };
            Run run1 = Doc_CreateRun(rStyleName, rText);
            rBullet.Append(run1);

            return rBullet;
        }
        /// <summary>
        /// The Color passed in becomes a child of the new RunProperties. An OpenXml element that
        /// already has a parent cannot be appended again, so callers need a fresh Color for each
        /// run.
        /// </summary>
        Run Doc_CreateRun(string rStyleName, Color color1, string rText)
        {
            Run Run = new Run();
            RunProperties runProperties1 = new RunProperties();
            runProperties1.Append(color1);
            Text t = new Text(rText);

            // RunProperties is appended before the Text because WordprocessingML requires the
            // properties to be a run's first child.
            Run.Append(runProperties1);
            Run.Append(t);

            return Run;
        }

        /// <summary>
        /// The style is applied as a character (run) style, which overrides the paragraph style
        /// only for this run's text.
        /// </summary>
        Run Doc_CreateRun(string rStyleName, string rText)
        {
            Run Run = new Run();
            RunProperties runProperties1 = new RunProperties();
            runProperties1.RunStyle = new RunStyle() { Val = rStyleName };
            Text t = new Text(rText);
            
            Run.Append(runProperties1);
            Run.Append(t);

            return Run;
        }
        /// <summary>
        /// Takes a prepared Text, which lets the caller set options such as space preservation;
        /// that Text must not already belong to another run.
        /// </summary>
        Run Doc_CreateRun(string rStyleName, Text rText)
        {
            Run Run = new Run();
            RunProperties runProperties1 = new RunProperties();
            runProperties1.RunStyle = new RunStyle() { Val = rStyleName };

            Run.Append(runProperties1);
            Run.Append(rText);

            return Run;
        }        
        /// <summary>
        /// The run has no properties, so its text takes its formatting from the paragraph's style.
        /// </summary>
        Run Doc_CreateRun(string rText)
        {
            Run run1 = new Run();
            run1.Append(new Text(rText));
            return run1;
        }
        /// <summary>
        /// Pads the text with one space on each side, so "abc" becomes " abc ". Preserve is needed
        /// because without it the leading and trailing spaces are dropped when the document is
        /// read.
        /// </summary>
        Run Doc_CreateRunKS(string rText)
        {
            Run run1 = new Run();
            run1.Append(new Text(" " + rText + " ") { Space = SpaceProcessingModeValues.Preserve });
            return run1;
        }
        /// <summary>
        /// NoProof keeps spelling and grammar marks off the drawing. Properties go in before the
        /// Drawing to keep the required child order.
        /// </summary>
        Run Doc_CreateRun(string rStyleName, Drawing rDwg)
        {
            Run Run = new Run();
            RunProperties runProperties1 = new RunProperties();
            runProperties1.RunStyle = new RunStyle() { Val = rStyleName };
            NoProof noProof1 = new NoProof();

            runProperties1.Append(noProof1);
            Run.Append(runProperties1);

            Run.Append(rDwg);
            return Run;
        }
        /// <summary>
        /// Creates an external hyperlink. new Uri throws on relative or malformed strings, so rUrl
        /// must be an absolute URL.
        /// </summary>
        Hyperlink Doc_CreateHyperlinkRun(MainDocumentPart mainPart, string rText, string rUrl)
        {
            HyperlinkRelationship relation = null;
            Uri thisUrl = new Uri(rUrl);
            bool isExisting = false;

            // Looks for a relationship with an equal Uri in the main part, so several links to the
            // same address share one relationship id instead of adding one per call.
            foreach (var item in mainPart.HyperlinkRelationships)
            {
                if (item.Uri == thisUrl)
                {
                    isExisting = true;
                    relation = item;
                    break;
                }
            }
            if (isExisting == false)
            {
                // The true argument marks the target as external to the package.
                relation = mainPart.AddHyperlinkRelationship(thisUrl, true);
            }
            // The Id ties the hyperlink element to the relationship found or added above. History
            // = true asks Word to record the link as visited once it is followed.
            Hyperlink hyperlink1 = new Hyperlink() { History = OnOffValue.FromBoolean(true), Id = relation.Id };

            Run run1 = new Run();

            RunProperties runProperties1 = new RunProperties();
            runProperties1.RunStyle = new RunStyle() { Val = "Hyperlink" };
            runProperties1.Underline = new Underline() { Val = UnderlineValues.Single };
            // The explicit 0000FF is a fallback blue, and ThemeColor points Word at the theme's
            // hyperlink colour when one is present.
            runProperties1.Color = new Color() { Val = "0000FF", ThemeColor = ThemeColorValues.Hyperlink };

            run1.Append(runProperties1);
            // The same one-space padding and Preserve setting as in Doc_CreateRunKS, so the link
            // text does not run into the words around it.
            run1.Append(new Text(" " + rText + " ") { Space = SpaceProcessingModeValues.Preserve });

            hyperlink1.Append(run1);

            return hyperlink1;
        }

        Run Doc_CreateStyledRun(string rStyleName, string rText)
        {
            Run run = new Run();

            // Define the properties for the Run and set the text style
            RunProperties runProperties = new RunProperties();
            if (runProperties.RunStyle == null)
            {
                runProperties.RunStyle = new RunStyle();
            }
            runProperties.RunStyle.Val = rStyleName;
            // PrependChild places the properties ahead of any existing children, keeping
            // RunProperties first in the run.
            run.PrependChild<RunProperties>(runProperties);

            // Create the actual text within the Run
            run.AppendChild<Text>(new Text(rText));

            return run;
        }

        /// <summary>
        /// Builds an inline picture 304800 × 304800 EMU. At 914400 EMU per inch this is one third
        /// of an inch square, or 24 points per side. relationshipId must be the id of an image part
        /// related to the main document part; otherwise the Blip embeds nothing.
        /// </summary>
        Drawing MakeImageForBody(WordprocessingDocument wordDocument, string relationshipId, Int32 inx, string name)
        {
            // The same inx sets both the drawing's docPr Id and the picture's non-visual Id.
            // Drawing object ids should be unique within a document, so each image needs its own
            // inx. Convert.ToUInt32 throws OverflowException if inx is negative.
            var element =
                 new Drawing(
                     new DrawingWP.Inline(
                         new DrawingWP.Extent() { Cx = 304800L, Cy = 304800L },
                         new DrawingWP.EffectExtent()
                         {
                             LeftEdge = 0L,
                             TopEdge = 0L,
                             RightEdge = 0L,
                             BottomEdge = 0L
                         },
                         new DrawingWP.DocProperties()
                         {
                             Id = (UInt32Value)Convert.ToUInt32(inx),
                             Name = "Picture " + inx.ToString()
                         },
                         new DrawingWP.NonVisualGraphicFrameDrawingProperties(
                             new DocumentFormat.OpenXml.Drawing.GraphicFrameLocks() { NoChangeAspect = true }
                             ) { },
                         new DocumentFormat.OpenXml.Drawing.Graphic(
                             new DocumentFormat.OpenXml.Drawing.GraphicData(
                                 new DocumentFormat.OpenXml.Drawing.Pictures.Picture(
                                     new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureProperties(
                                         new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualDrawingProperties()
                                         {
                                             Id = Convert.ToUInt32(inx),
                                             Name = "Picture " + inx.ToString()
                                         },
                                         new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureDrawingProperties()
                                         { }
                                     ) { },
                                     new DocumentFormat.OpenXml.Drawing.Pictures.BlipFill(
                                         new DocumentFormat.OpenXml.Drawing.Blip(
                                             new DocumentFormat.OpenXml.Drawing.BlipExtensionList(
                                                 new DocumentFormat.OpenXml.Drawing.BlipExtension(
                                                     new DocumentFormat.OpenXml.Office2010.Drawing.UseLocalDpi() { Val = false }
                                                 )
                                                 {
                                                     Uri = "{28A0092B-C50C-407E-A947-70E740481C1C}"
                                                 }
                                             )
                                         )
                                         {
                                             // Embed links the picture fill to the image part's
                                             // binary data through the relationship id.
                                             Embed = relationshipId,
                                         }
                                     ) { },
                                     new DocumentFormat.OpenXml.Drawing.Stretch(
                                         new DocumentFormat.OpenXml.Drawing.FillRectangle()
                                     ),
                                     new DocumentFormat.OpenXml.Drawing.Pictures.ShapeProperties(
                                         new DocumentFormat.OpenXml.Drawing.Transform2D(
                                             new DocumentFormat.OpenXml.Drawing.Offset()
                                             {
                                                 X = 0L,
                                                 Y = 0L
                                             },
                                             new DocumentFormat.OpenXml.Drawing.Extents()
                                             {
                                                 Cx = 304800L,
                                                 Cy = 304800L
                                             }
                                         ),
                                         new DocumentFormat.OpenXml.Drawing.PresetGeometry(
                                             new DocumentFormat.OpenXml.Drawing.AdjustValueList()
                                         )
                                         {
                                             Preset = DocumentFormat.OpenXml.Drawing.ShapeTypeValues.Rectangle
                                         }
                                     ) { }
                                 )
                                 { }
                             )
                             {
                                 // This URI is the DrawingML picture namespace. It tells consumers
                                 // that the GraphicData holds a pic:pic element.
                                 Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture"
                             }
                         )
                         { }
                     )
                     {
                         // Zero distances leave no extra gap between the inline image and the text
                         // on the same line.
                         DistanceFromTop = (UInt32Value)0U,
                         DistanceFromBottom = (UInt32Value)0U,
                         DistanceFromLeft = (UInt32Value)0U,
                         DistanceFromRight = (UInt32Value)0U
                     });

            return element;
        }
    }
}
