/*
 * Draws the printing model's images, lines, Bézier curves, rectangles, text and data-bound tables
 * onto one PDF page through PDFsharp's XGraphics, in units of 72 per inch. The constructor binds
 * the page canvas and applies the document scale plus an origin offset. Each Draw method saves the
 * canvas state, places its output from the entity's transform and resolved size, draws, then
 * restores the state so transforms set for one entity are undone before the next. Decoded images
 * are shared across instances in a static cache that Reset empties. Text and table cells use
 * measuring helpers that wrap text to a width, and when a text or table overflows in wrap mode the
 * rest is handed to ProcessWrapRequest.
 */
using Garrora.Printing.Binding;
using Garrora.Printing.Core;
using Garrora.Printing.Core.Containers;
using Garrora.Printing.Interfaces;
using Garrora.Printing.Shared;
using Garrora.Printing.Shared.Components;
using Garrora.Printing.Shared.Document;
using Garrora.Printing.Shared.Entities;
using static Garrora.Printing.Shared.Entity;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Garrora.Printing.Renderers {

    /// <summary>
    /// Renderer using the open source library PDFsharp.
    /// </summary>
    public class PDFRenderer : BaseRenderer, IRenderer {
        #region Fields

        /// <summary>
        /// Page graphics created once in the constructor. Every PDFsharp drawing call and every
        /// XGraphics text measurement in this class goes through it, so they all see the scale and
        /// offset set up in the constructor.
        /// </summary>
        private XGraphics Canvas;

        /// <summary>
        /// Static, so it is shared by every PDFRenderer in the process and keeps entries across
        /// pages and documents until Reset is called. The key is derived only from the raw image
        /// bytes, so identical bytes under different resource keys reuse one decoded XImage.
        /// </summary>
        private static Dictionary<string, XImage> XImageCache = new Dictionary<string, XImage>();

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets the dpi x.
        /// </summary>
        /// <value>
        /// The dpi x.
        /// </value>
        public override float DPIX {
            // PDF user space has 72 units per inch by default, so multiplying a value by DPIX (as
            // the explicit-end branch of DrawLine does) turns 1 into 72 units.
            get { return 72; }
        }

        /// <summary>
        /// Gets the dpi y.
        /// </summary>
        /// <value>
        /// The dpi y.
        /// </value>
        public override float DPIY {
            // Same 72 units per inch as DPIX, so horizontal and vertical conversions match.
            get { return 72; }
        }

        #endregion Properties

        /// <summary>
        /// When true, DrawTable prints exactly the row range stored for this page in
        /// Document.TableIndexes instead of filling rows until the table height runs out, and no
        /// wrap request is raised.
        /// </summary>
        private bool ReplicateFormPrint { get; set; }

        /// <summary>
        /// Supplies the image resources looked up by DrawImage and the row ranges used in replicate
        /// mode, and is passed to column value converters in PrintRow.
        /// </summary>
        private DocumentOutline Document { get; set; }

        /// <summary>
        /// The renderer is its own IRenderer, so this returns the same instance.
        /// </summary>
        public override IRenderer GetRenderer() {
            return this;
        }

        #region Constructors

        /// <summary>
        /// The order matters: the canvas must exist before the transforms are applied, and the
        /// scale is set before the translation.
        /// </summary>
        public PDFRenderer(PdfPage Page, DocumentOutline doc, bool replicateFromPrinter = false) : base(doc) {
            this.Canvas = XGraphics.FromPdfPage(Page);
            this.Document = doc;
            this.ReplicateFormPrint = replicateFromPrinter;

            // RenderScale is set from the document before it is applied to the canvas, so the
            // stored value and the canvas scale stay the same.
            this.RenderScale = doc.DocumentScale;
            this.Canvas.ScaleTransform(this.RenderScale);
            // PDFsharp prepends transforms by default, so this 0.15 × 72 = 10.8 unit offset is
            // scaled too. With DocumentScale 2 the origin ends up 21.6 points in from the page's
            // top-left corner.
            this.Canvas.TranslateTransform(0.15f * this.DPIX, 0.15f * this.DPIY);
        }

        #endregion Constructors

        #region Methods

        #region Helpers

        /// <summary>
        /// Returns the 16-byte MD5 of the image data as an ASCII-decoded string. It is used only as
        /// a key for XImageCache.
        /// </summary>
        private string GetImagehash(byte[] imageData) {
            using (var md5 = MD5.Create()) {
                var hash = md5.ComputeHash(imageData);
                return Encoding.ASCII.GetString(hash);
            }
        }
        /// <summary>
        /// Places the image at the entity's translation. Only its width and height are multiplied
        /// by transform.Scale. The image can be centred inside its parent, and its bytes come from
        /// a document resource or from inline data.
        /// </summary>
        public void DrawImage(IImage ImageItem) {
            
            var state = this.Canvas.Save();
            
            // Transform supplies the resolved translation and scale. Here the translation is used
            // as is, and only the size is scaled.
            var transform = Transform(ImageItem);

            var size = SizeComponent.ResolveSize(ImageItem);
            

            float x = transform.Translation.X;
            float y = transform.Translation.Y;
            // Example: if GetWidth(DPIX) returns 144 and Scale is 0.5, the image is drawn 72 units
            // wide.
            float width = (size.Size.GetWidth(DPIX) * transform.Scale);
            float height = (size.Size.GetHeight(DPIY) * transform.Scale);


            // Centring needs a parent, because the offset is computed from the parent's resolved
            // size. Any alignment other than Center leaves the image at its translation on that
            // axis.
            if (ImageItem.Parent != null) {
                if (ImageItem.HorizontalAlignment == eAlignment.Center || ImageItem.VerticalAlignment == eVAlignment.Center) {
                    var container = SizeComponent.ResolveSize(ImageItem.Parent);
                    if (ImageItem.HorizontalAlignment == eAlignment.Center) {
                        // Example: parent width 200, image width 50, scale 1 gives x_diff = 100 −
                        // 25 = 75, so the image's centre meets the parent's centre.
                        var x_diff = ((container.Size.GetWidth(DPIX) * transform.Scale) / 2) - (width / 2);
                        x += x_diff;
                    }

                    if (ImageItem.VerticalAlignment == eVAlignment.Center) {
                        var y_diff = ((container.Size.GetHeight(DPIX) * transform.Scale) / 2) - (height / 2);
                        y += y_diff;
                    }
                   
                }
            }



            // A non-empty ImageRef takes priority. Inline ImageData is then ignored even when no
            // resource has that key, and a missing resource or empty resource data draws nothing.
            if (!string.IsNullOrEmpty(ImageItem.ImageRef)) {
                bool hasImage = true;
                var image = Document.ImageResources.Find(new Predicate<ImageResource>(o => o.Key == ImageItem.ImageRef));
                if (image == null) {
                    hasImage = false;
                }
                if (hasImage && image.Data != null && image.Data.Length > 0) {
                    string imageHash =  GetImagehash(image.Data);
                    // On a cache hit the decoded XImage is reused. On a miss the bytes are
                    // decoded, drawn, and then stored under their hash for later calls.
                    if (XImageCache.ContainsKey(imageHash)) {
                        var xImage = XImageCache[imageHash];
                        Canvas.DrawImage(xImage, new XRect(x, y, width, height));
                    } else {
                        // Add runs only after ContainsKey returned false on this path, so a
                        // duplicate key is not added here.
                        using (MemoryStream memStrIN = new MemoryStream(image.Data)) {
                            var xImage = XImage.FromStream(memStrIN);
                            Canvas.DrawImage(xImage, new XRect(x, y, width, height));
                            XImageCache.Add(imageHash, xImage);
                        }
                    }
                }
            } else if (ImageItem.ImageData != null && ImageItem.ImageData.Length > 0) {
                string bytehash = GetImagehash(ImageItem.ImageData);
                if (XImageCache.ContainsKey(bytehash)) {
                    var xImage = XImageCache[bytehash];
                    Canvas.DrawImage(xImage, new XRect(x, y, width, height));
                } else {
                    using (MemoryStream memStrIN = new MemoryStream(ImageItem.ImageData)) {
                        var xImage = XImage.FromStream(memStrIN);
                        Canvas.DrawImage(xImage, new XRect(x, y, width, height));
                        XImageCache.Add(bytehash, xImage);
                    }
                }
            }

            // The selection outline uses the undecentred translation and the unscaled-for-centring
            // size. For a centred image it therefore marks the entity's own box, not the drawn
            // image.
            if (ImageItem.Selected) {
                DrawSelectionRect(transform.Translation.X, transform.Translation.Y, size.Size.GetWidth(DPIX) * transform.Scale, size.Size.GetHeight(DPIY) * transform.Scale);
            }
            this.Canvas.Restore(state);
        }

        /// <summary>
        /// Each of the four control points is converted with its own Scale. No entity Transform is
        /// involved, so the points are placed only through the constructor's canvas transform.
        /// </summary>
        public void DrawBezier(IBezier LineItem) {
            var state = this.Canvas.Save();

            XPoint point1 = new XPoint();
            XPoint point2 = new XPoint();
            XPoint point3 = new XPoint();
            XPoint point4 = new XPoint();

            // Example: GetX(DPIX) returning 72 with Scale 2 puts the point at X = 144.
            point1.X = LineItem.Point1.GetX(DPIX) * LineItem.Point1.Scale;
            point1.Y = LineItem.Point1.GetY(DPIY) * LineItem.Point1.Scale;

            point2.X = LineItem.Point2.GetX(DPIX) * LineItem.Point2.Scale;
            point2.Y = LineItem.Point2.GetY(DPIY) * LineItem.Point2.Scale;

            point3.X = LineItem.Point3.GetX(DPIX) * LineItem.Point3.Scale;
            point3.Y = LineItem.Point3.GetY(DPIY) * LineItem.Point3.Scale;

            point4.X = LineItem.Point4.GetX(DPIX) * LineItem.Point4.Scale;
            point4.Y = LineItem.Point4.GetY(DPIY) * LineItem.Point4.Scale;

            var style = ResolveStyle(LineItem.ClassName);

            // Pen width is LineWidth × 0.72, for example 0.72 units for LineWidth 1 and 72 units
            // for LineWidth 100. DrawLine, DrawRectangle and DrawTable use the same rule.
            var pen = new XPen(XColor.FromArgb(style.ForeColor.ToArgb()), style.LineWidth * (this.DPIX / 100f));
            this.Canvas.DrawBezier(pen, point1, point2, point3, point4);

            this.Canvas.Restore(state);
        }

        /// <summary>
        /// Draws either a horizontal line derived from the entity's transform and width, or a
        /// segment between explicit coordinates.
        /// </summary>
        public void DrawLine(ILine LineItem) {
            var state = this.Canvas.Save();
            PointF start = PointF.Empty;
            PointF end = PointF.Empty;
            // Implied line: it starts at translation × scale and runs its scaled width to the
            // right at the same Y. Example: translation (10,20), scale 2, width 50 gives (20,40)
            // to (120,40).
            if (LineItem.ExplicitEnd == false) {
                SizeContainer OutputSize = SizeComponent.ResolveSize(LineItem);
                Transform transform = Transform(LineItem);
                start.X = transform.Translation.X * transform.Scale;
                start.Y = transform.Translation.Y * transform.Scale;

                end.X = start.X + (OutputSize.Size.GetWidth(DPIX) * transform.Scale);
                end.Y = start.Y;
            } else {
                start.X = LineItem.Transform.X * DPIX;
                start.Y = LineItem.Transform.Y * DPIY;
                end.X = LineItem.Size.Width * DPIX;
                end.Y = LineItem.Size.Height * DPIY;
            }
            var style = ResolveStyle(LineItem.ClassName);
            // Width rule as in DrawBezier, converted to double for the XPen constructor.
            var pen = new XPen(XColor.FromArgb(style.ForeColor.ToArgb()), Convert.ToDouble(style.LineWidth * (this.DPIX / 100f)));
            this.Canvas.DrawLine(pen, new XPoint(start.X, start.Y), new XPoint(end.X, end.Y));
            this.Canvas.Restore(state);
        }
        /// <summary>
        /// Returns false when the colour being checked (BackColour if bg, ForeColor otherwise)
        /// equals Color.Transparent. System.Drawing Color equality also compares known-colour
        /// identity, so only a match with Color.Transparent itself returns false.
        /// </summary>
        private bool DrawPDFRect(StyleComponent style, bool bg) {
            if (bg) {
                if(style.BackColour == Color.Transparent) {
                    return false;
                }
            } else {
                if(style.ForeColor == Color.Transparent) {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Drawing order is fill, then outline, then per-side borders, so each later layer is
        /// painted over the earlier ones.
        /// </summary>
        public void DrawRectangle(IRectangle RectangleItem) {
            var state = this.Canvas.Save();
            Transform transform = Transform(RectangleItem);

            StyleComponent style = ResolveStyle(RectangleItem.ClassName);
            var pen = new XPen(XColor.FromArgb(style.ForeColor.ToArgb()), style.LineWidth * (this.DPIX / 100f));
            // The outline dash style is taken from the first border entry, and only when that
            // entry is enabled. This requires Border to have at least one entry.
            if (style.Border[0].Enabled) {
                pen.DashStyle = ConvertGDIDashStyle(style.Border[0].DashStyle);
            }
            SizeContainer container = SizeComponent.ResolveSize(RectangleItem);
            // The fill is drawn only when BackColourHex has non-blank text and BackColour is not
            // Color.Transparent. A blank hex writes a console message instead.
            if (!string.IsNullOrWhiteSpace(style.BackColourHex)) {
                if (DrawPDFRect(style,true)) {
                    var brush = new XSolidBrush(XColor.FromArgb(style.BackColour.ToArgb()));
                    this.Canvas.DrawRectangle(brush, new XRect(transform.Translation.X, transform.Translation.Y, container.Size.GetWidth(DPIX) * transform.Scale, container.Size.GetHeight(DPIY) * transform.Scale));
                }
            } else {
                Console.WriteLine("skipping background because its transparent");
            }
            // The outline follows the same two checks, using ForeColourHex and ForeColor.
            if (!string.IsNullOrWhiteSpace(style.ForeColourHex)) {
                if (DrawPDFRect(style, false)) {
                    this.Canvas.DrawRectangle(pen, transform.Translation.X, transform.Translation.Y, container.Size.GetWidth(DPIX) * transform.Scale, container.Size.GetHeight(DPIY) * transform.Scale);
                }
            }
            // Borders use the same scaled rectangle as the fill and outline, so they line up with
            // its edges.
            this.ApplyBorder(transform, new SizeF(container.Size.GetWidth(DPIX) * transform.Scale, container.Size.GetHeight(DPIY) * transform.Scale), style);
            this.Canvas.Restore(state);
        }
        /// <summary>
        /// Maps to XStringAlignment for cell text drawn by XGraphics.DrawString. Any value without
        /// its own case, such as FullJustify, becomes Near.
        /// </summary>
        private XStringAlignment GetHAlignment(eAlignment alignment) {
            switch (alignment) {
                case eAlignment.Near:
                    return XStringAlignment.Near;
                case eAlignment.Center:
                    return XStringAlignment.Center;
                case eAlignment.Far:
                    return XStringAlignment.Far;
                default:
                    return XStringAlignment.Near;
            }
        }
        /// <summary>
        /// Maps to XTextFormatter paragraph alignment. Values without their own case fall back to
        /// Left.
        /// </summary>
        private XParagraphAlignment GetAlignment(eAlignment alignment) {
            switch (alignment) {
                case eAlignment.Near:
                    return XParagraphAlignment.Left;
                case eAlignment.Center:
                    return XParagraphAlignment.Center;
                case eAlignment.Far:
                    return XParagraphAlignment.Right;
                default:
                    return XParagraphAlignment.Left;
            }
        }
        /// <summary>
        /// Same mapping as the overload above, read from the text entity's HorizontalAlignment.
        /// </summary>
        private XParagraphAlignment GetAlignment(IText text) {
            switch (text.HorizontalAlignment) {
                case eAlignment.Near:
                    return XParagraphAlignment.Left;
                case eAlignment.Center:
                    return XParagraphAlignment.Center;
                case eAlignment.Far:
                    return XParagraphAlignment.Right;
                default:
                    return XParagraphAlignment.Left;
            }
        }
        /// <summary>
        /// Maps vertical alignment to XLineAlignment. Values without their own case become Near.
        /// </summary>
        private XLineAlignment GetVStringAlignment(IText text) {
            switch (text.VerticalAlignment) {
                case eVAlignment.Near:
                    return XLineAlignment.Near;
                case eVAlignment.Center:
                    return XLineAlignment.Center;
                case eVAlignment.Far:
                    return XLineAlignment.Far;
                default:
                    return XLineAlignment.Near;
            }
        }
        /// <summary>
        /// Maps the text's horizontal alignment to XStringAlignment. Values without their own case
        /// become Near.
        /// </summary>
        private XStringAlignment GetHStringAlignment(IText text) {
            switch (text.HorizontalAlignment) {
                case eAlignment.Near:
                    return XStringAlignment.Near;
                case eAlignment.Center:
                    return XStringAlignment.Center;
                case eAlignment.Far:
                    return XStringAlignment.Far;
                default:
                    return XStringAlignment.Near;
            }
        }
        /// <summary>
        /// Draws a text entity in one of three layouts, then draws its border and any prefix and
        /// suffix from the resolved style.
        /// </summary>
        public void DrawString(IText TextItem) {
            var graphicsState = this.Canvas.Save();
            // The finally block restores the canvas even on the early return for an invalid font.
            try {
                StyleComponent style = ResolveStyle(TextItem.ClassName);
                var family = ResolveFont(style);
                // A null style draws nothing for this entity.
                if (style != null) {
                    // With an invalid font name or size nothing is drawn at all, not even the
                    // border, prefix or suffix.
                    if (!style.ValidFontNameAndSize) {
                        return;
                    }
                    String text = GetFormattedValue(TextItem.FormatType, TextItem.Text);
                    Transform transform = Transform(TextItem);

                    double fontSize = style.FontSize;
                    
                    // An XFont is built at the style size times the scale only to read back its
                    // Size. Example: FontSize 10 and Scale 1.5 give 15.
                    fontSize = new XFont(family.Name, style.FontSize * transform.Scale, XStyleFromGDI(style.FontStyleEnum)).Size;
                    var font = new XFont(family, fontSize, XStyleFromGDI(style.FontStyleEnum));
                    XBrush brush = new XSolidBrush(XColor.FromArgb(style.ForeColor.ToArgb()));

                    // The box comes from the entity's own GetSize. Unlike the font, it is not
                    // multiplied by transform.Scale.
                    SizeF fSize = new SizeF(TextItem.GetSize(this).Width, TextItem.GetSize(this).Height);
                    XRect textRect = new XRect(transform.Translation.X, transform.Translation.Y, TextItem.GetSize(this).Width, TextItem.GetSize(this).Height);
                    
                    // Multi-line text is laid out by XTextFormatter, or by the manual justify loop
                    // for FullJustify. Single-line text goes through XTextFormatter with its
                    // alignment.
                    if (TextItem.IsMultiLine) {
                        if (TextItem.HorizontalAlignment != eAlignment.FullJustify) {
                            var tf = new XTextFormatter(Canvas) {
                                Alignment = GetAlignment(TextItem), Font = font, Text = text
                            };
                            // XTextFormatter only accepts the top-left format, so vertical
                            // alignment has no effect on this path.
                            tf.DrawString(text, font, brush, textRect, XStringFormats.TopLeft);
                        } else {
                            // Y is the top of the next line on the canvas, and ExemptedHeight is
                            // the height used so far inside textRect.
                            double Y = transform.Translation.Y;
                            double ExemptedHeight = 0;
                            // This splits the raw Text, not the formatted text. Newlines become
                            // ordinary word gaps: "a b\nc" gives ["a","b","c"], and doubled spaces
                            // give empty words.
                            var words = TextItem.Text.Split(new char[] { ' ', '\n' });
                            int i = 0;
                            int currentAbsoluteIndex = 0;
                            // Do-while, so at least one line is attempted even for empty text,
                            // which splits into a single empty word.
                            do {

                                var line = words[i];

                                // Greedy fill: words are appended while the measured line still
                                // fits textRect.Width. Example: width 100 with words 40 wide: two
                                // words (about 85) fit, and the third would reach about 130, so
                                // the line ends after two words.
                                int j = i + 1;
                                var isLast = false;
                                while (j < words.Length) {
                                    var addedLine = line + " " + words[j];
                                    if (this.Canvas.MeasureString(addedLine, font).Width > (textRect.Width)) {
                                        // Steps j back to the last word that fit, so the next line
                                        // starts at j + 1 with the word that overflowed.
                                        j--;

                                        break;
                                    } else {
                                        line = addedLine;
                                        j++;
                                        if (j == words.Length) {
                                            isLast = true;
                                        }
                                    }
                                }
                                var lineHeightSize = this.Canvas.MeasureString(line, font).Height;
                                // Each line advances by the font's own line height, whatever the
                                // measured height of the line text is.
                                lineHeightSize = font.GetHeight();
                                // Drawing stops at the first line that would pass the bottom of
                                // textRect. In WRAP mode the characters consumed so far are passed
                                // on so the rest can continue elsewhere.
                                if (ExemptedHeight + lineHeightSize > textRect.Height) {
                                    if ((int)RenderMode == (int)eMetricType.WRAP) {
                                        // if wrap, render whole word to next page.
                                        int offset = currentAbsoluteIndex;

                                        // Example: if "aa bb" and "cc" were drawn, the offset is 5
                                        // + 1 + 2 + 1 = 9.
                                        this.ProcessWrapRequest(TextItem as Entity, offset);
                                    }

                                    break;
                                }

                                var preSplitSize = this.Canvas.MeasureString(TextItem.Text, font);

                                // The baseline goes lineHeight minus lineHeight × descent /
                                // lineSpacing below Y. Example: height 12, descent 200, spacing
                                // 1200 give an offset of 2, so the baseline is at Y + 10.
                                var lineHeight = font.GetHeight();
                                var ascent = font.FontFamily.GetLineSpacing(font.Style);
                                var descent = font.FontFamily.GetCellDescent(font.Style);
                                double lineAscenderOffset = (lineHeight * descent) / ascent; // get % of descent in ascent, use this value to ignore descent buffer

                                // The offset counts the characters of each drawn line, including
                                // the joining spaces and the separator after the line.
                                currentAbsoluteIndex += line.Length + 1;
                                // isLast is set only when every remaining word fit, so the final
                                // line is left-aligned instead of stretched. A final word that
                                // starts its own line still goes through DrawJustifiedLine, which
                                // puts a lone word at the left edge.
                                if (isLast) {
                                    this.Canvas.DrawString(line.TrimEnd(), font, brush, transform.Translation.X, Y + (lineHeight - lineAscenderOffset));
                                } else {
                                    // The passed rect supplies only the left, top and width. Its
                                    // top is used as the baseline, the same way as the point in
                                    // the branch above.
                                    DrawJustifiedLine(this.Canvas, new XRect(transform.Translation.X, Y + (lineHeight - lineAscenderOffset), textRect.Width, 20), font, brush, line.TrimEnd());
                                }
                                // Y and ExemptedHeight advance together, so the overflow check
                                // compares against the space actually used.
                                Y += lineHeightSize;
                                ExemptedHeight += lineHeightSize;
                                // Skips past the last word included in this line.
                                i = j + 1;
                            } while (i < words.Length);
                            Y += font.GetHeight();
                        }
                    } else {
                        // The single-line path trims the formatted text and lets XTextFormatter
                        // apply the paragraph alignment inside textRect.
                        var tf = new XTextFormatter(Canvas) { Alignment = GetAlignment(TextItem), Font = font, Text = text, LayoutRectangle = textRect };
                        tf.DrawString(text.Trim(), font, brush, textRect);
                    }

                    // The border is drawn after the text, around the unscaled entity size at the
                    // translation.
                    this.ApplyBorder(transform, fSize, style);


                    // The prefix box's right edge meets the text box's left edge. Example: prefix
                    // width 12 and textRect.X 100 give a box from 88 to 100.
                    if (!string.IsNullOrWhiteSpace(style.Prefix)) {
                        var PrefixHeight = this.Canvas.MeasureString(style.Prefix, font).Height;
                        var PrefixWidth = this.Canvas.MeasureString(style.Prefix, font).Width;


                        XRect r2 = new XRect(new XPoint(textRect.X - PrefixWidth, textRect.Y), new XSize(PrefixWidth, PrefixHeight));
                        var tf = new XTextFormatter(Canvas) { Font = font, Text = style.Prefix, LayoutRectangle = r2 };
                        tf.DrawString(style.Prefix.Trim(), font, brush, r2);
                    }

                    // The suffix box starts at the text box's right edge and is as wide as the
                    // text box.
                    if (!string.IsNullOrWhiteSpace(style.Suffix)) {
                        var SuffixHeight = this.Canvas.MeasureString(style.Suffix, font).Height;
                        XRect r2 = new XRect(new XPoint(textRect.X + textRect.Width, textRect.Y), new XSize(textRect.Width, SuffixHeight));
                        var tf = new XTextFormatter(Canvas) { Font = font, Text = style.Suffix, LayoutRectangle = r2 };
                        tf.DrawString(style.Suffix.Trim(), font, brush, r2);
                    }
                }
            } finally {
                this.Canvas.Restore(graphicsState);
            }
        }

        /// <summary>
        /// Static, so clearing the cache affects every renderer instance. Images are decoded again
        /// on their next use.
        /// </summary>
        internal static void Reset() {
            XImageCache.Clear();
        }

        /// <summary>
        /// Spreads the space left over after the words evenly across the gaps between them. Each
        /// word is drawn with its left end at a point whose Y is the rect's top.
        /// </summary>
        private void DrawJustifiedLine(XGraphics gr, XRect rect, XFont font, XBrush brush, string text) {
            string[] words = text.Split(' ');
            double[] wordWidths = new double[words.Length];
            double totalWordWidth = 0;
            for (int i = 0; i < words.Length; i++) {
                XSize wordSize = gr.MeasureString(words[i], font);
                wordWidths[i] = wordSize.Width;
                totalWordWidth += wordWidths[i];
            }

            // Example: rect width 100 and words 20, 30 and 10 wide leave 40, which gives 20 per
            // gap, so the words start at 0, 40 and 90.
            double remainingSpace = rect.Width - totalWordWidth;
            var spaceWidth = gr.MeasureString(" ", font).Width;

            // With one word there are no gaps. The undivided space is only added after that word,
            // so it stays at the left edge.
            int count = words.Length - 1;
            if (words.Length > 1) {
                remainingSpace /= count;
            }

            double X = rect.Left;
            double Y = rect.Top;

            // If the words are wider than the rect, the gap becomes negative and the words
            // overlap.
            for (int i = 0; i < words.Length; i++) {
                gr.DrawString(words[i], font, brush, X, Y);
                X += wordWidths[i] + remainingSpace;
            }
        }
        /// <summary>
        /// Maps each System.Drawing dash style to the PDFsharp style of the same name. Unknown
        /// values become Solid. For Custom the pattern itself is set by ApplyBorder.
        /// </summary>
        private XDashStyle ConvertGDIDashStyle(System.Drawing.Drawing2D.DashStyle dash) {
            switch (dash) {
                case System.Drawing.Drawing2D.DashStyle.Dash:
                    return PdfSharp.Drawing.XDashStyle.Dash;
                case System.Drawing.Drawing2D.DashStyle.DashDot:
                    return PdfSharp.Drawing.XDashStyle.DashDot;
                case System.Drawing.Drawing2D.DashStyle.DashDotDot:
                    return PdfSharp.Drawing.XDashStyle.DashDotDot;
                case System.Drawing.Drawing2D.DashStyle.Dot:
                    return PdfSharp.Drawing.XDashStyle.Dot;
                case System.Drawing.Drawing2D.DashStyle.Solid:
                    return PdfSharp.Drawing.XDashStyle.Solid;
                case System.Drawing.Drawing2D.DashStyle.Custom:
                    return PdfSharp.Drawing.XDashStyle.Custom;
               
                default:
                    return XDashStyle.Solid;
            }
        }

        /// <summary>
        /// Each enabled border draws one line along its side of the box at the translation. The
        /// size is used as given, so callers pass widths and heights already multiplied by the
        /// scale. Locations without a case draw nothing.
        /// </summary>
        internal void ApplyBorder(Transform transform, SizeF size, StyleComponent style) {
            if (style.Border.Any(o => o.Enabled)) {
                foreach (var border in style.Border) {
                    if (border.Enabled) {
                        var loc = border.Location;
                        switch (loc) {
                            case Border.eBorderLocation.Top: {
                                    // Border pen width is Width × 0.72, the same rule as the style
                                    // line widths.
                                    var pen = new XPen(XColor.FromArgb(border.Colour.ToArgb()), border.Width * (this.DPIX / 100f));
                                    pen.DashStyle = ConvertGDIDashStyle(border.DashStyle);
                                    // A custom pattern is applied only when DashPatternValid
                                    // accepts it, and then only its first two entries are used.
                                    if (pen.DashStyle == XDashStyle.Custom && DashPatternValid(border.CustomDashPattern)) {
                                        pen.DashPattern = new double[] { border.CustomDashPattern[0], border.CustomDashPattern[1] };
                                    }
                                    this.Canvas.DrawLine(pen, transform.Translation.X, transform.Translation.Y, transform.Translation.X + size.Width, transform.Translation.Y);
                                    break;
                                }
                            case Border.eBorderLocation.Right: {
                                    var pen = new XPen(XColor.FromArgb(border.Colour.ToArgb()), border.Width * (this.DPIX / 100f));
                                    pen.DashStyle = ConvertGDIDashStyle(border.DashStyle);
                                    if (pen.DashStyle == XDashStyle.Custom && DashPatternValid(border.CustomDashPattern)) {
                                        pen.DashPattern = new double[] { border.CustomDashPattern[0], border.CustomDashPattern[1] };
                                    }
                                    this.Canvas.DrawLine(pen, transform.Translation.X + size.Width, transform.Translation.Y, transform.Translation.X + size.Width, transform.Translation.Y + size.Height);
                                    break;
                                }
                            case Border.eBorderLocation.Bottom: {
                                    var pen = new XPen(XColor.FromArgb(border.Colour.ToArgb()), border.Width * (this.DPIX / 100f));
                                    pen.DashStyle = ConvertGDIDashStyle(border.DashStyle);
                                    if (pen.DashStyle == XDashStyle.Custom && DashPatternValid(border.CustomDashPattern)) {
                                        pen.DashPattern = new double[] { border.CustomDashPattern[0], border.CustomDashPattern[1] };
                                    }
                                    this.Canvas.DrawLine(pen, transform.Translation.X, transform.Translation.Y + size.Height, transform.Translation.X + size.Width, transform.Translation.Y + size.Height);
                                    break;
                                }
                            case Border.eBorderLocation.Left: {
                                    var pen = new XPen(XColor.FromArgb(border.Colour.ToArgb()), border.Width * (this.DPIX / 100f));
                                    pen.DashStyle = ConvertGDIDashStyle(border.DashStyle);
                                    if (pen.DashStyle == XDashStyle.Custom && DashPatternValid(border.CustomDashPattern)) {
                                        pen.DashPattern = new double[] { border.CustomDashPattern[0], border.CustomDashPattern[1] };
                                    }
                                    this.Canvas.DrawLine(pen, transform.Translation.X, transform.Translation.Y, transform.Translation.X, transform.Translation.Y + size.Height);
                                    break;
                                }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts a System.Drawing font to an XFont with the same family name, size in points and
        /// style flags, and measures with the PDF canvas.
        /// </summary>
        public SizeF MeasureString(string text, Font f) {
            var testSize = Canvas.MeasureString(text, new XFont(f.FontFamily.Name, f.SizeInPoints, XStyleFromGDI(f.Style)));
            var size = new SizeF((float)testSize.Width, (float)testSize.Height);
            return size;
        }

        /// <summary>
        /// Selection marker: a dashed outline 1 unit wide in SELECTION_COLOUR.
        /// </summary>
        private void DrawSelectionRect(float x, float y, float width, float height) {
            var pen = new XPen(XColor.FromArgb(SELECTION_COLOUR.ToArgb()), 1);
            pen.DashStyle = XDashStyle.Dash;
            this.Canvas.DrawRectangle(pen, x, y, width, height);
        }

        /// <summary>
        /// The translation is appended, so it applies outside the current scaled transform. Each
        /// rotation in the stack is then added in degrees, starting from the top of the stack.
        /// </summary>
        protected override void DoRotation(System.Drawing.PointF Rotation, Stack<TransformComponent> TransformStack) {
            this.Canvas.TranslateTransform(Rotation.X, Rotation.Y, XMatrixOrder.Append);
            foreach (var item in TransformStack) {
                this.Canvas.RotateTransform(item.Rotation);
            }
        }

        #endregion Helpers

        #region External

        /// <summary>
        /// Starts from Regular and ORs in each GDI flag that is set. Example: Bold | Underline
        /// becomes XFontStyle.Bold | XFontStyle.Underline.
        /// </summary>
        private XFontStyle XStyleFromGDI(FontStyle fs) {
            var val = XFontStyle.Regular;
            if (fs.HasFlag(System.Drawing.FontStyle.Bold)) {
                val = val | XFontStyle.Bold;
            }
            if (fs.HasFlag(System.Drawing.FontStyle.Italic)) {
                val = val | XFontStyle.Italic;
            }
            if (fs.HasFlag(System.Drawing.FontStyle.Strikeout)) {
                val = val | XFontStyle.Strikeout;
            }
            if (fs.HasFlag(System.Drawing.FontStyle.Underline)) {
                val = val | XFontStyle.Underline;
            }
            return val;
        }

        #endregion External

        /// <summary>
        /// Nothing is grouped per entity in the PDF output, so entering an entity does nothing.
        /// </summary>
        public void BeginEntity(IEntity entity) {
            return;
        }

        /// <summary>
        /// Matching no-op for leaving an entity.
        /// </summary>
        public void EndEntity(IEntity entity) {
            return;
        }

        /// <summary>
        /// Renders a table element.
        /// </summary>
        /// <param name="table">The table.</param>
        public void DrawTable(TableEntity table) {
            // Draws the table box, the header bands and column captions, which fixes the column
            // positions, and then as many bound rows as fit or as replicate mode lists.
            var graphicsState = this.Canvas.Save();
            try {
                Transform transform = Transform(table);
                StyleComponent style = ResolveStyle(table.ClassName);
                var pen = new XPen(XColor.FromArgb(style.ForeColor.ToArgb()), style.LineWidth * (this.DPIX / 100f));
                SizeContainer container = SizeComponent.ResolveSize(table);
                var brush = new XSolidBrush(XColor.FromArgb(style.BackColour.ToArgb()));

                // White and Transparent backgrounds are both left unfilled.
                if (style.BackColour != Color.White && style.BackColour != Color.Transparent) {
                    this.Canvas.DrawRectangle(brush, new XRect(transform.Translation.X, transform.Translation.Y, container.Size.GetWidth(DPIX) * transform.Scale, container.Size.GetHeight(DPIY) * transform.Scale));
                }

                // The outline in ForeColor appears only while the table is selected.
                if (table.Selected) {
                    this.Canvas.DrawRectangle(pen, transform.Translation.X, transform.Translation.Y, container.Size.GetWidth(DPIX) * transform.Scale, container.Size.GetHeight(DPIY) * transform.Scale);
                }
                // This first border pass uses the table's own GetSize. The pass at the end uses
                // the scaled container size.
                ApplyBorder(transform, table.GetSize(this), style);

                // X moves across the column blocks. Each block gets a percentage of the scaled
                // table width: width 500 and block Width 40 give 200.
                float X = transform.Translation.X;
                float tableWidth = container.Size.GetWidth(DPIX) * transform.Scale;
                // The header height is HeaderHeight × 72, without transform.Scale.
                float headerHeight = table.HeaderHeight * DPIY;

                // Shared centre-aligned formatter used for every column caption label below.
                var tf = new XTextFormatter(Canvas) { Alignment = XParagraphAlignment.Center };

                // Each block starts again at the table's top edge, so blocks sit side by side.
                for (int i = 0; i < table.ColumnBlocks.Count; i++) {
                    ColumnBlock block = table.ColumnBlocks[i];
                    var blockWidth = (tableWidth / 100) * block.Width;
                    float Y = transform.Translation.Y;

                    // Bands are drawn level by level, from Level 0 up to Bands.Count − 1. After
                    // each level, startY moves down by the row height of that level's last band,
                    // or by 25 if the level has no band.
                    if (block.Bands.Count > 0) {
                        float startY = Y;

                        // Draw Column Header
                        for (int j = 0; j < block.Bands.Count; j++) {
                            float startX = X;
                            float rowHeight = 25f;

                            // Bands with the same Level share one header row and are laid out left
                            // to right.
                            var bands = block.Bands.FindAll(o => o.Level == j);

                            foreach (var collevel in bands) {
                                // Each band's width is a percentage of its block's width.
                                float columnWidth = (blockWidth / 100) * collevel.Width;

                                // Row height is the band's percentage of the header height.
                                // Example: HeaderHeight 1 and band Height 50 give 0.5 × 72 = 36.
                                rowHeight = (table.HeaderHeight / 100) * collevel.Height * DPIY;

                                // A band without its own resolved style uses the table's style.
                                var colStyle = ResolveStyle(collevel.Class);
                                if (colStyle == null) {
                                    colStyle = style;
                                }

                                var font = new XFont(ResolveFont(colStyle), colStyle.FontSize * transform.Scale, XStyleFromGDI(colStyle.FontStyleEnum));

                                var fontBrush = new XSolidBrush(XColor.FromArgb(colStyle.ForeColor.ToArgb()));

                                var fontBgBrush = new XSolidBrush(XColor.FromArgb(colStyle.BackColour.ToArgb()));

                                // The band background is painted first, then its border, then its
                                // caption on top.
                                this.Canvas.DrawRectangle(fontBgBrush, startX, startY, columnWidth * transform.Scale, rowHeight);
                               
                                ApplyBorder(new Transform() { Translation = new Vector2f(startX, startY) }, new SizeF(columnWidth * transform.Scale, rowHeight), colStyle);
                                var fontFormat = new XStringFormat();
                                // The horizontal choice here is left Near unless it is Center or
                                // Far. Only the vertical part of this format affects the caption,
                                // through the offset below.
                                if (collevel.HAlignment == eAlignment.Center) {
                                    fontFormat.Alignment = XStringAlignment.Center;
                                } else if (collevel.HAlignment == eAlignment.Far) {
                                    fontFormat.Alignment = XStringAlignment.Far;
                                }

                                // Band vertical alignment uses the eAlignment enum, so Center and
                                // Far are compared against its members.
                                if (collevel.VAlignment == eAlignment.Center) {
                                    fontFormat.LineAlignment = XLineAlignment.Center;
                                } else if (collevel.VAlignment == eAlignment.Far) {
                                    fontFormat.LineAlignment = XLineAlignment.Far;
                                }
                                // Example of the offset that follows: row height 36 and caption
                                // height 12 move the box down 12 for centre and 24 for far.
                                var layoutSize = new XRect(startX, startY, columnWidth * transform.Scale, rowHeight);
                                // XTextFormatter draws from the top of the rectangle only, so it is
                                // moved down by the slack for centre and far line alignment.
                                if (fontFormat.LineAlignment != XLineAlignment.Near)
                                    layoutSize.Y += (rowHeight - MeasureStringExactReal(collevel.Caption, font, layoutSize.Width).Height) / (fontFormat.LineAlignment == XLineAlignment.Center ? 2 : 1);
                                // The caption's horizontal position comes from the formatter's
                                // paragraph alignment.
                                new XTextFormatter(Canvas) { Alignment = GetAlignment(collevel.HAlignment) }.DrawString(collevel.Caption, font, fontBrush, layoutSize);
                                // increment by width
                                var tmpStart = startX;
                                // After this, startX is the next band's left edge, while tmpStart
                                // keeps this band's left edge for its columns.
                                startX += columnWidth;
                                // increment by height
                                float startYCaption = startY + rowHeight;
                                // print all columns
                                if (collevel.Columns.Count > 0) {
                                    // Each column gets a percentage of its band's width. Its
                                    // caption cell runs from below the band row to the bottom of
                                    // the header area.
                                    foreach (var tableColDefinition in collevel.Columns) {
                                        float columnCaptionWidth = (columnWidth / 100) *
                                                                   tableColDefinition.Width;

                                        var colCaptionStyle = ResolveStyle(tableColDefinition.Class);
                                        if (colCaptionStyle == null) {
                                            colCaptionStyle = style;
                                        }

                                        var fontCaption = new XFont(ResolveFont(colCaptionStyle), colCaptionStyle.FontSize * transform.Scale, XStyleFromGDI(colCaptionStyle.FontStyleEnum));
                                        var fontBrushCaption = new XSolidBrush(XColor.FromArgb(colCaptionStyle.ForeColor.ToArgb()));
                                        // Example: Y 0, header height 72 and band row bottom 36
                                        // give a caption cell 36 high.
                                        var columnCaptionHeight = Y + headerHeight - startYCaption;

                                        var fontBgBrushCaption = new XSolidBrush(XColor.FromArgb(colCaptionStyle.BackColour.ToArgb()));
                                        this.Canvas.DrawRectangle(fontBgBrushCaption, tmpStart, startYCaption, columnCaptionWidth * transform.Scale, columnCaptionHeight);

                                        ApplyBorder(new Transform() { Translation = new Vector2f(tmpStart, startYCaption) }, new SizeF(columnCaptionWidth * transform.Scale, columnCaptionHeight), colCaptionStyle);

                                        // Each label gets its own save and restore, so a rotation
                                        // applies to that label only.
                                        tableColDefinition.Labels.ForEach(label => {
                                            var FontFormatCaption = new XStringFormat();
                                            if (label.HorizontalAlignment == Entity.eAlignment.Center) {
                                                FontFormatCaption.Alignment = XStringAlignment.Center;
                                            } else if (label.HorizontalAlignment == Entity.eAlignment.Far) {
                                                FontFormatCaption.Alignment = XStringAlignment.Far;
                                            }

                                            if (label.VerticalAlignment == eVAlignment.Center) {
                                                FontFormatCaption.LineAlignment = XLineAlignment.Center;
                                            } else if (label.VerticalAlignment == eVAlignment.Far) {
                                                FontFormatCaption.LineAlignment = XLineAlignment.Far;
                                            }


                                            // Saving here undoes the rotation transforms before
                                            // the next label.
                                            var state = this.Canvas.Save();

                                            var xOff = tmpStart + this.Canvas.MeasureString(label.Text, fontCaption).Width / 2;
                                            var yOff = startYCaption + this.Canvas.MeasureString(label.Text, fontCaption).Height / 2;


                                            var xOff1 = tmpStart + columnCaptionWidth / 2;
                                            var yOff1 = startYCaption + columnCaptionHeight / 2;

                                            // xOff + xOffDiff equals xOff1 (and the same holds for
                                            // y), so the rotation pivot is the centre of the
                                            // caption cell.
                                            var xOffDiff = xOff1 - xOff;
                                            var yOffDiff = yOff1 - yOff;

                                            double hh = (MeasureStringExact(label.Text, fontCaption, columnCaptionHeight).Width / 2);
                                            double vh = (MeasureStringExact(label.Text, fontCaption, columnCaptionWidth).Width / 2);


                                            // Measured against the cell height, because a rotated
                                            // label's line runs along the cell's height.
                                            var textSize = MeasureStringExact(label.Text, fontCaption, columnCaptionHeight);

                                            // The label rect swaps width and height and is centred
                                            // on the pivot before rotation. Example: a cell 20
                                            // wide and 100 tall gets a 100 × 20 rect that a 90°
                                            // turn stands upright inside the cell.
                                            if (label.Transform.Rotation != 0) {

                                                this.Canvas.TranslateTransform(xOff + xOffDiff, yOff + yOffDiff);
                                                this.Canvas.RotateTransform(label.Transform.Rotation);
                                                this.Canvas.TranslateTransform(-(xOff + xOffDiff), -(yOff + yOffDiff));
                                                XRect outputSize = new XRect(xOff1 - columnCaptionHeight / 2, yOff1 - textSize.Height / 2, columnCaptionHeight, columnCaptionWidth);
                                                tf.DrawString(label.Text, fontCaption, fontBrushCaption, outputSize);

                                            } else {
                                                // The formatter draws from the top, so centre and
                                                // far vertical alignment are applied by moving textY
                                                // down. Example: cell 36 and text 12 give +12 or
                                                // +24. Horizontally the label is always centred by
                                                // tf.
                                                double textY = startYCaption;
                                                if (label.VerticalAlignment == eVAlignment.Center) {
                                                    textY = startYCaption + columnCaptionHeight / 2 - MeasureStringExactReal(label.Text, fontCaption, columnCaptionWidth).Height / 2;
                                                } else if (label.VerticalAlignment == eVAlignment.Far) {
                                                    textY = startYCaption + columnCaptionHeight - MeasureStringExactReal(label.Text, fontCaption, columnCaptionWidth).Height;
                                                }
                                                var outputSize = new XRect(tmpStart, textY, columnCaptionWidth, columnCaptionHeight);
                                                tf.DrawString(label.Text, fontCaption, fontBrushCaption, outputSize);
                                            }
                                            this.Canvas.Restore(state);
                                        });

                                        // PrintRow positions body cells from these values, so the
                                        // header pass must run before any rows. Columns that get
                                        // no header pass keep their earlier values.
                                        tableColDefinition.CalculatedWidth = columnCaptionWidth * transform.Scale;
                                        tableColDefinition.CalculatedLeft = tmpStart;
                                        tmpStart += columnCaptionWidth * transform.Scale;
                                    }
                                }
                            }

                            startY += rowHeight;
                        }
                    }

                    X += blockWidth;
                }

                // Minimum row height: DefaultRowHeight × 72.
                float rowY = table.DefaultRowHeight * DPIY;

                var rowYStart = transform.Translation.Y + headerHeight;

                float rowX = transform.Translation.X;
                // Rows may use the scaled box height minus the header height.
                float availableHeight = (container.Size.GetHeight(DPIY) * transform.Scale) - headerHeight;
                int rowsPerPage = (int)Math.Floor(availableHeight / rowY);

                // The row style and font are resolved once and used for every body cell and for
                // the row height measurements.
                var rowStyle = ResolveStyle(table.RowClass);
                var rowFontFamily = ResolveFont(rowStyle);

                float totalRowHeights = 0;

                var currentAscentCompensation = (rowStyle.FontSize / 72);
                var currentFont = new XFont(rowFontFamily, rowStyle.FontSize * transform.Scale, XStyleFromGDI(rowStyle.FontStyleEnum));

                // Without a binder, only the header and borders are drawn.
                if (table.TableBinder != null) {
                    int i = table.TableBinder.StartIndex;

                    // The key combines the page id set during printing with the table's property
                    // name. If it is missing, no rows are printed.
                    if (this.ReplicateFormPrint) {
                        PageEntity root = table.Root;
                        string tableKey = string.Format("{0}|{1}", root.uniquePageIDSetWhilstPrinting, table.PropertyName);
                        if (Document.TableIndexes.ContainsKey(tableKey)) {
                            Tuple<int, int> ix = Document.TableIndexes[tableKey];
                            // Prints rows from Item1 up to, but not including, Item2, with no
                            // height limit and no filter. Example: (10, 25) prints 15 rows.
                            for (int fk = ix.Item1, fv = ix.Item2; fk < fv; fk++) {
                                float rh = (float)CalculateMaxRowHeight(table, table.TableBinder, fk, currentFont, rowY, this);
                                totalRowHeights += rh;

                                PrintRow(rh,rowYStart, table, rowStyle, currentFont, fk, rowY);
                                rowYStart += rh;
                            }
                        }

                    } else {
                        // Prints rows from StartIndex while the used height stays within
                        // availableHeight and rows remain.
                        while (totalRowHeights <= availableHeight && i < table.TableBinder.TotalRows) {
                            // Rows rejected by the filter are skipped but still advance the index.
                            if (table.TableBinder.IncludeRow(i,table.DataFilterProperty, table.DataFilterValue)) {
                                float rowHeight = (float)CalculateMaxRowHeight(table, table.TableBinder, i, currentFont, rowY, this);
                                
                                var rowOffset = 0f;
                                
                                // Example: availableHeight 300.4 rounds up to 301. With 40-unit
                                // rows, 7 rows use 280, and the 8th would reach 320, so the loop
                                // stops.
                                var remains = Math.Ceiling(availableHeight);
                                if (totalRowHeights + rowHeight - rowOffset > remains) {
                                    break;
                                }

                                totalRowHeights += (rowHeight);

                                PrintRow(rowHeight,rowYStart, table, rowStyle, currentFont, i, rowY);

                                rowYStart += rowHeight;
                                
                                i++;

                            } else {
                                i++;
                            }
                        }

                        // In WRAP mode the first unprinted row index is handed on. The return
                        // skips the final border pass.
                        if (i < table.TableBinder.TotalRows && RenderMode == eMetricType.WRAP) {
                            var pageBreakPoint = i;
                            this.ProcessWrapRequest(table, pageBreakPoint);
                            return;
                        }
                    }


                }
                // Borders are drawn again after the rows so they sit on top of the cell content.
                this.ApplyBorder(transform, new SizeF(container.Size.GetWidth(DPIX) * transform.Scale, container.Size.GetHeight(DPIY) * transform.Scale), style);
            } finally {
                this.Canvas.Restore(graphicsState);
            }
        }

        /// <summary>
        /// Draws one body row. Each column's cell comes from the CalculatedLeft and CalculatedWidth
        /// set by the header pass. It gets the row style's borders and then its value.
        /// </summary>
        private void PrintRow(float ActualRowHeight,float CurrentRowY, TableEntity table, StyleComponent rowStyle, XFont f, int i, float defaultRowHeight) {
            foreach (TableColumnDefinition col in table.Columns) {
                // The cell rect spans the column's computed width and the row height measured for
                // this row.
                XRect rect = new XRect(col.CalculatedLeft, CurrentRowY, col.CalculatedWidth, ActualRowHeight);
                using (Pen p = new Pen(rowStyle.ForeColor)) {
                    ApplyBorder(new Transform() { Translation = new Vector2f(col.CalculatedLeft, CurrentRowY) }, new SizeF(col.CalculatedWidth, ActualRowHeight), rowStyle);

                }
                if (table.TableBinder != null) {
                    var val = table.TableBinder.GetValue(col.PropertyName, i);
                    // A null value leaves the cell with only its borders.
                    if (val != null) {
                        XLineAlignment VerticalAlignment = XLineAlignment.Center;
                        XStringAlignment alignment = GetHAlignment(col.CellHorizontalAlignment);
                        // A converter may return a string, image bytes or a Bitmap. Any other type
                        // draws nothing.
                        if (col.ValueConvert != null) {
                            var dataValue = col.ValueConvert.GetConvertedValue(val, Document);
                            // Converted text is black, centred vertically, and uses the column's
                            // horizontal alignment.
                            if (dataValue is string) {
                                var brush = new XSolidBrush(XColors.Black);
                                this.Canvas.DrawString(dataValue.ToString(), f, brush, rect, new XStringFormat() { LineAlignment = VerticalAlignment, Alignment = alignment });
                            } else if (dataValue is byte[]) {
                                using (MemoryStream memStrIN = new MemoryStream(dataValue as byte[])) {
                                    using (var realImage = (Bitmap)Bitmap.FromStream(memStrIN)) {
                                        // Pixels are taken as 96 per inch and converted to 72
                                        // units per inch. Example: 192 × 96 pixels become 144 ×
                                        // 72.
                                        float imgWidth = realImage.Width / 96f;
                                        imgWidth *= DPIX;

                                        float imgHeight = realImage.Height / 96f;
                                        imgHeight *= DPIY;

                                        SizeF ImageSize = new SizeF(imgWidth, imgHeight);

                                        if (imgWidth > rect.Width || imgHeight > rect.Height) {
                                            // An image larger than the cell is resized by
                                            // FitToBounds against a square of the default row
                                            // height.
                                            ImageSize = FitToBounds(new SizeF(imgWidth, imgHeight), new SizeF(defaultRowHeight, defaultRowHeight));
                                        }
                                        var calcX = (rect.X + rect.Width / 2) - (ImageSize.Width / 2);
                                        var calcY = (rect.Y + rect.Height / 2) - ((ImageSize.Height ) / 2);
                                        // Bitmap.FromStream has advanced the stream, so it must be
                                        // rewound before XImage reads it.
                                        memStrIN.Position = 0;
                                        this.Canvas.DrawImage(XImage.FromStream(memStrIN), calcX, calcY, ImageSize.Width, ImageSize.Height);
                                    }
                                }
                            } else if (dataValue is Bitmap) {
                                var originalImage = dataValue as Bitmap;

                                // Uses the same 96-to-72 conversion as the byte branch.
                                float imgWidth = originalImage.Width / 96f;
                                imgWidth *= DPIX;

                                float imgHeight = originalImage.Height / 96f;
                                imgHeight *= DPIY;


                                double x = (rect.X + rect.Width / 2) - (imgWidth / 2);
                                double y = (rect.Y + rect.Height / 2) - (imgHeight / 2);

                                // The bitmap is written to a PNG stream because XImage is built
                                // from a stream here.
                                using (MemoryStream streamin = new MemoryStream()) {
                                    ((Bitmap)dataValue).Save(streamin, ImageFormat.Png);
                                    streamin.Position = 0;
                                    this.Canvas.DrawImage(XImage.FromStream(streamin), new XPoint(x, y));
                                }
                            }

                        } else {
                            // Text without a converter is formatted by FormatType and drawn in
                            // black.
                            var brush = new XSolidBrush(XColors.Black);

                            var tf = new XTextFormatter(Canvas);
                            tf.Font = f;
                            tf.Text = GetFormattedValue(col.FormatType, val);

                            tf.Alignment = GetAlignment(col.CellHorizontalAlignment);


                            var fontFormat = new XStringFormat();
                            fontFormat.Alignment = XStringAlignment.Near;
                            fontFormat.LineAlignment = XLineAlignment.Near;

                            XRect textRect = new XRect(rect.X, rect.Y, rect.Width, rect.Height);
                           
                            // Long single words are broken into lines first, so the formatter can
                            // wrap them inside the column.
                            var str = GetFormattedValue(col.FormatType, val);
                            str = GetPDFText(str, f, textRect.Width);

                            // Blank text is not drawn.
                            if (!string.IsNullOrWhiteSpace(str)) {
                                tf.DrawString(str, f, brush, textRect, fontFormat);
                            } 
                        }
                    }

                }
            }
        }


        /// <summary>
        /// Only blank text or text containing a space is returned unchanged. Other text is broken
        /// into characters that fit maxwidth and joined with '\n', skipping blank pieces. Example:
        /// "ABCDEFGH" with room for three characters becomes "ABC\nDEF\nGH".
        /// </summary>
        public string GetPDFText(string text, XFont f, double maxwidth) {
            var str = text;
            // Text with spaces is left for the formatter, which can wrap at the spaces.
            if (text.IndexOf(' ') == -1 && !string.IsNullOrWhiteSpace(text)) {
                // check if word is longer than a text line - in which case, force line breaks into the word.
                var breakingPoints = new List<string>(GetSplittedLine(text, f, maxwidth));
                // A word that already fits is one piece and is returned as it was.
                if (breakingPoints.Count > 1) {
                    var sb = new StringBuilder();
                    for (int i = 0; i < breakingPoints.Count; i++) {
                        if (!string.IsNullOrWhiteSpace(breakingPoints[i])) {
                            sb.Append(breakingPoints[i]);

                            if (i < breakingPoints.Count - 1) {
                                sb.Append('\n');
                            }
                        }
                    }
                    str = sb.ToString();
                }
            }

            return str;
        }


        /// <summary>
        /// Calculates the row height needed to fit the values of a row,
        /// never less than the default row height.
        /// </summary>
        /// <param name="table">The table.</param>
        /// <param name="Binder">The binder.</param>
        /// <param name="Index">The index.</param>
        /// <param name="currentFont">The row font.</param>
        /// <param name="DefaultRowHeight">The default row height.</param>
        /// <param name="renderer">The renderer.</param>
        /// <returns></returns>
        private double CalculateMaxRowHeight(TableEntity table, TemplateListBinder Binder, int Index, XFont currentFont, float DefaultRowHeight, IRenderer renderer) {
            // Starts at the default row height and raises it to the tallest measured cell value in
            // the row.
            double RowHeight = DefaultRowHeight;
            float tableWidth = table.GetSize(renderer).Width;
            // Column widths follow the same block, band and column percentages as the header,
            // starting from the table's GetSize width.
            foreach (ColumnBlock block in table.ColumnBlocks) {
                var blockWidth = (tableWidth / 100) * block.Width;

                foreach (var band in block.Bands) {
                    var bandWidth = (blockWidth / 100) * band.Width;

                    foreach (var col in band.Columns) {
                        object val = Binder.GetValue(col.PropertyName, Index);

                        // Example: band width 200 and column Width 25 give a 50-unit column.
                        float colWidth = bandWidth * ((float)col.Width / 100f);
                        SizeF availableSize = new SizeF(colWidth, DefaultRowHeight);
                        // Null or blank values cannot raise the row height.
                        if (val == null || string.IsNullOrWhiteSpace(val.ToString()))
                            continue;

                        // Converted strings are measured directly. Bitmaps and other converted
                        // types leave the height as it is.
                        if (col.ValueConvert != null) {
                            var dataValue = col.ValueConvert.GetConvertedValue(val, Document);

                            if (dataValue is string) {
                                var sValue = MeasureStringExact(dataValue.ToString(), currentFont, availableSize.Width);
                                if (sValue.Height > RowHeight)
                                    RowHeight = (float)sValue.Height;
                            } else if (dataValue is Bitmap) {
                            }
                        } else {
                            // Unconverted values are formatted and broken the same way PrintRow
                            // draws them, so the measured height matches what is drawn.
                            var formattedValue = GetFormattedValue(col.FormatType, val);

                            var newSize = getGDIPadding(currentFont, (float)currentFont.Size, availableSize.Width, formattedValue, new XSize(availableSize.Width, availableSize.Height));
                            var tRect = new XRect(0, 0, availableSize.Width, availableSize.Height);

                            // pdfsharp calculation
                            var textmy = GetPDFText(formattedValue, currentFont, tRect.Width);
                            // Measured with the wrapped line count, so a value that needs three
                            // lines at a 12-unit font height asks for 36.
                            var testSize = MeasureStringExact(textmy, currentFont, tRect.Width);
                            if (testSize.Height > RowHeight)
                                RowHeight = testSize.Height;
                        }
                    }
                }
            }
            // Returned as a double but rounded through float, which is the type DrawTable converts
            // it to.
            return Convert.ToSingle(RowHeight);
        }
        /// <summary>
        /// Measures the text with GDI+ and returns, for each axis, how far MeasureString's size
        /// differs from the tight bounds of the text's outline path.
        /// </summary>
        public SizeF getGDIPadding(XFont rowFont,float fontSize, double maxWidth, string text, XSize pdfSize ) {
            float width = 0;
            float height = 0;
            // A 50 × 50 bitmap only provides a Graphics to measure with. Nothing is drawn onto it.
            using (Bitmap b = new Bitmap(50, 50)) {
                using (Graphics g = Graphics.FromImage(b)) {
                    var family = ResolveFont(rowFont.FontFamily.Name, fontSize);
                    var test = family.IsStyleAvailable(FontStyle.Regular);


                    // If the family has no Regular style, nothing is measured and an empty size is
                    // returned.
                    if (test) {
                        using (System.Drawing.Font f = new System.Drawing.Font(family, fontSize)) {
                            var size2 = g.MeasureString(text, f, (int)maxWidth);
                            using (GraphicsPath path = new GraphicsPath()) {
                                path.AddString(text, family, (int)f.Style, fontSize, new RectangleF(0, 0, (float)maxWidth, float.MaxValue), StringFormat.GenericDefault);
                                var bounds = path.GetBounds();

                                // Absolute values keep both differences non-negative whichever
                                // measurement is larger.
                                width = Math.Abs(bounds.Width - size2.Width);
                                height = Math.Abs(bounds.Height - size2.Height);
                            }
                        }
                    }
                }
            }
            return new SizeF(width, height);
        }
        /// <summary>
        /// Passes straight through to MeasureStringExactReal.
        /// </summary>
        public XSize MeasureStringExact(string content, XFont font, double maxWidth) {
            return MeasureStringExactReal(content, font, maxWidth);
        }

        /// <summary>
        /// Splits on line breaks and measures each line at one font height. Lines wider than
        /// maxWidth are counted as several word-wrapped lines. Returns the widest line's width and
        /// the total height.
        /// </summary>
        public XSize MeasureStringExactReal(string content, XFont font, double maxWidth) {
            // Splitting on "\r\n" as well as "\n" means Windows line breaks produce no extra empty
            // lines.
            var stringsAvailable = content.Split(new List<string> { "\n", "\r\n" }.ToArray(), StringSplitOptions.None);

            Func<string, XFont, XSize> measPdfSharp = (string line, XFont ff) => {
                XSize retmp = this.Canvas.MeasureString(line, ff);

                // These values are overridden by the font height set below.
                var lineHeight = font.GetHeight();
                var ascent = font.FontFamily.GetLineSpacing(ff.Style);
                var ascentMinusDescent = ascent - font.FontFamily.GetCellAscent(ff.Style) - font.FontFamily.GetCellDescent(ff.Style);
                double lineAscenderOffset = (lineHeight * ascentMinusDescent) / ascent; // get % of descent in ascent, use this value to ignore descent buffer

                retmp.Height += lineAscenderOffset; // add margin
                retmp.Height = font.Height; // reset height to actual height, for some reason the pdflib can't handle its own inconsistencies.

                // An overlong line counts as its wrapped lines and is capped at maxWidth. Example:
                // font height 12 and three wrapped lines give 36.
                if (retmp.Width > maxWidth) {
                    var lines = GetSplittedLineCount(line, ff, maxWidth);    // force text to wrap inside of size
                    retmp.Height = lines * font.Height;
                    retmp.Width = maxWidth;
                }
                return retmp;
            };
            // Example: two lines, where the second wraps into three, at font height 12 give a
            // height of (1 + 3) × 12 = 48.
            var test = stringsAvailable.Select(o => measPdfSharp(o, font));
            var maxw = test.Max(o => o.Width);
            var maxh = test.Sum(o => o.Height);

            return new XSize(maxw, maxh);
        }

        /// <summary>
        /// Counts the lines a greedy word wrap needs. It splits on single spaces and appends each
        /// word to the last line while "last word" still fits maxWidth, otherwise it starts a new
        /// line.
        /// </summary>
        private int GetSplittedLineCount(string content, XFont font, double maxWidth) {
            var listFor = new Func<string, IList<string>>((val) => {
                return new List<string> { val };
            });

            Func<string, bool> isNullEmptyOrWhiteSpace = (str) => string.IsNullOrEmpty(str);

            var safe = new Func<string, string>((str) => {
                return isNullEmptyOrWhiteSpace(str) ? " " : str;
            });

            // Builds the candidate line: the word alone when the last line is empty, otherwise
            // "last" + " " + word. An empty word is measured as a single space.
            var canFitText = new Func<string, string, bool>((t1, t2) => {
                return Canvas.MeasureString((isNullEmptyOrWhiteSpace(t1) ? "" : t1 + " ") + safe(t2), font).Width <= maxWidth;
            });

            var appendtoLast = new Func<IList<string>, string, IList<string>>((list, val) => {
                return list.Take(list.Count - 1).Concat(listFor((isNullEmptyOrWhiteSpace(list.Last()) ? "" : list.Last() + " ") + safe(val))).ToList();
            });
            // The fold starts with one empty line, and its final function returns the number of
            // lines. Example: 40-wide words with a 100 limit put two words per line, so three
            // words take 2 lines.
            return content.Split(' ').Aggregate(listFor(""),
                (lfeed, next) => {
                    // A word that does not fit starts a new line, even if it is itself wider than
                    // maxWidth.
                    if (!canFitText(lfeed.Last(), next))
                        return lfeed.Concat(listFor(next)).ToList();
                    else
                        return appendtoLast(lfeed, next);

                }, (list) => list.Count());
        }

        /// <summary>
        /// Wraps by characters. Each '\n' ends a line, and a character that would push the line
        /// past maxWidth starts the next one. It leaves the canvas smoothing mode set to
        /// anti-alias.
        /// </summary>
        public List<string> GetSplittedLine(string content, XFont font, double maxWidth) {
            int start = 0;
            var lines = new List<string>();
            var sb = new StringBuilder();

            var addToLines = new Action<string>((str) => {
                lines.Add(str);
                sb.Clear();
            });

            while(start < content.Length ) {
                // An explicit newline always closes the current line, so consecutive newlines
                // produce empty lines.
                if(content[start] == '\n') {
                    addToLines(sb.ToString());
                    start++;
                } else {
                    this.Canvas.SmoothingMode = XSmoothingMode.AntiAlias;
                    // The overflowing character is not dropped: after the current line is emitted,
                    // it begins the next line.
                    if (this.Canvas.MeasureString(sb.ToString() + content[start].ToString(), font).Width > maxWidth) {
                        addToLines(sb.ToString());
                        sb.Append(content[start]);
                        start++;
                    } else {
                        sb.Append(content[start]);
                        start++;
                    }
                }
                
            }
            // The last partial line is flushed. "AB\n" gives only ["AB"], and empty content gives
            // an empty list.
            if(sb.Length > 0) {
                addToLines(sb.ToString());
            }
            return lines;
        }

        #endregion Methods
    }
}
