/*
 * Draws document entities (text, lines, Bézier curves, rectangles, tables, images and selection
 * adorners) onto a GDI+ Graphics surface supplied at construction. Each public Draw method first
 * resets the canvas transform to a fixed margin offset plus the document scale. It then resolves
 * the entity's style, position and size through base-class helpers and issues GDI+ calls. In
 * Calculation mode, text and table drawing also measure how much content fits and pass the
 * overflow point to ProcessWrapRequest. Table drawing records per-page start and stop row indexes
 * in Document.TableIndexes, which persists across calls. The shared gdiDefaultFormat is changed
 * for each text item and disposed with the renderer.
 */
using Garrora.Printing.Binding;
using Garrora.Printing.Core.Containers;
using Garrora.Printing.Interfaces;
using Garrora.Printing.Shared;
using Garrora.Printing.Shared.Components;
using Garrora.Printing.Shared.Entities;
using Garrora.Printing.Shared.Document;
using Newtonsoft.Json;
using PdfSharp.Pdf.Content;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using static Garrora.Printing.Shared.Entity;

namespace Garrora.Printing.Renderers
{
    /// <summary>
    /// GDI+ renderer
    /// </summary>
    public class GDIPlusRenderer : BaseRenderer, IRenderer
    {
        /// <summary>
        /// Surface that every measure and draw call in this class targets. Its DpiX and DpiY feed
        /// DPIX and DPIY, and its world transform is rebuilt by ResetTransform and extended by
        /// DoRotation.
        /// </summary>
        private Graphics Canvas;
        /// <summary>
        /// Shared format for single-line text. DrawString overwrites its Alignment and
        /// LineAlignment for each item and ORs in NoWrap for single-line items. That flag is only
        /// ever added, so once set it stays on for every later call on this renderer.
        /// </summary>
        private StringFormat gdiDefaultFormat;

        /// <summary>
        /// Releases the shared string format before the base class disposes its own resources.
        /// </summary>
        public override void Dispose()
        {
            gdiDefaultFormat.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// May be null; DrawRectangle checks for null before reading DebugRectangles.
        /// </summary>
        RenderOptions RenderOptions { get; set; }
        /// <summary>
        /// Source of ImageResources for DrawImage and of the TableIndexes dictionary that DrawTable
        /// reads and writes across pages.
        /// </summary>
        DocumentOutline Document { get; set; }

        /// <summary>
        /// RenderScale is copied from document.DocumentScale and is later applied by ResetTransform
        /// and DoRotation. RenderMode defaults to FinalOutput; Calculation switches on the overflow
        /// measuring that produces wrap requests in DrawString and DrawTable.
        /// </summary>
        public GDIPlusRenderer(Graphics g, RenderOptions renderOptions, DocumentOutline document, eRenderMode RenderMode = eRenderMode.FinalOutput) : base(document)
        {
            RenderOptions = renderOptions;
            Canvas = g;
            RenderScale = document.DocumentScale;
            Document = document;

            this.RenderMode = RenderMode;

            gdiDefaultFormat = new StringFormat();
            // NoClip lets glyphs extend past the layout rectangle, and Trimming None stops GDI+
            // from cutting or ellipsizing text that does not fit.
            gdiDefaultFormat = new StringFormat(StringFormatFlags.NoClip)
            {
                Trimming = StringTrimming.None
            };
        }

        /// <summary>
        /// The renderer is its own IRenderer, so callers of the base-class accessor receive this
        /// same instance.
        /// </summary>
        public override IRenderer GetRenderer()
        {
            return this;
        }

        #region Methods

        /// <summary>
        /// Width and Height are multiplied by the canvas DPI, so they are taken in inches. For
        /// example, 8.5 by 11 at 100 DPI clips to 850 by 1100 units from the origin of the current
        /// world transform.
        /// </summary>
        public void SetClip(float Width, float Height)
        {
            Canvas.SetClip(new RectangleF(0, 0, Width * DPIX, Height * DPIY));
        }

        /// <summary>
        /// Every inch-to-device conversion in this class reads this value, so measurements follow
        /// the resolution of the Graphics the renderer was built with.
        /// </summary>
        public override float DPIX
        {
            get
            {
                return Canvas.DpiX;
            }
        }

        public override float DPIY
        {
            get
            {
                return Canvas.DpiY;
            }
        }

        /// <summary>
        /// Rebuilds the world transform from identity, so transforms left over from a previous
        /// entity do not accumulate. The translation is 0.15 times the DPI; at 96 DPI that is 14.4
        /// units. Because the scale is appended after it, the offset is scaled too: with
        /// RenderScale 0.5 the origin lands at 7.2 units.
        /// </summary>
        private void ResetTransform()
        {
            Canvas.ResetTransform();
            Canvas.TranslateTransform(0.15f * DPIX, 0.15f * DPIY);
            Canvas.ScaleTransform(RenderScale, RenderScale, System.Drawing.Drawing2D.MatrixOrder.Append);
        }
        /// <summary>
        /// Maps the document alignment enum to GDI+; any value other than Near, Center or Far, such
        /// as FullJustify, falls back to Near.
        /// </summary>
        private StringAlignment GetAlignment(eAlignment alignment)
        {
            switch (alignment)
            {
                case eAlignment.Near:
                    return StringAlignment.Near;
                case eAlignment.Center:
                    return StringAlignment.Center;
                case eAlignment.Far:
                    return StringAlignment.Far;
                default:
                    return StringAlignment.Near;
            }
        }

        /// <summary>
        /// Passing type 0 reads HorizontalAlignment; any other value reads VerticalAlignment.
        /// Values with no matching case, such as a horizontal FullJustify, fall through to Near.
        /// </summary>
        private StringAlignment GetAlignment(IText text, int type)
        {
            if (type == 0)
                switch (text.HorizontalAlignment)
                {
                    case eAlignment.Near:
                        return StringAlignment.Near;
                    case eAlignment.Center:
                        return StringAlignment.Center;
                    case eAlignment.Far:
                        return StringAlignment.Far;
                }
            else
                switch (text.VerticalAlignment)
                {
                    case eVAlignment.Near:
                        return StringAlignment.Near;
                    case eVAlignment.Center:
                        return StringAlignment.Center;
                    case eVAlignment.Far:
                        return StringAlignment.Far;
                }
            return StringAlignment.Near;
        }

        /// <summary>
        /// Static format used only to measure table cell text in CalculateMaxRowHeight. NoClip and
        /// no trimming let the measured height reflect the whole value rather than a cut-down part.
        /// </summary>
        static StringFormat sfGridFormatter = new StringFormat()
        {
            Trimming = StringTrimming.None,
            FormatFlags = StringFormatFlags.NoClip
        };

        /// <summary>
        /// Result holder for GlobalMeasureText: the measured width and size, plus ascent and
        /// descent converted from font design units to the same units as the measured height.
        /// </summary>
        public class TextMetrics
        {
            public float Width { get; set; }
            public float Ascent { get; set; }
            public float Descent { get; set; }
            public float AScale { get; set; }
            public SizeF MesauredSize { get; set; }
        }

        /// <summary>
        /// Rebuilds the font in pixel units at the same numeric size, so a 12-point font is
        /// measured as 12 pixels. Ascent and descent are in font design units; ascale rescales them
        /// so their sum equals the measured height. For example, with ascent 1600, descent 400 and
        /// height 20, ascale is 0.01, giving ascent 16 and descent 4.
        /// </summary>
        public static TextMetrics GlobalMeasureText(Graphics graphics, string text, Font font)
        {
            using (Font scaledFont = new Font(font.Name, (float)font.Size, font.Style, GraphicsUnit.Pixel))
            {
                var size = graphics.MeasureString(text, scaledFont);

                var cellAscent = scaledFont.FontFamily.GetCellAscent(scaledFont.Style);
                var cellDescent = scaledFont.FontFamily.GetCellDescent(scaledFont.Style);
                float ascale = size.Height / (cellAscent + cellDescent);

                return new TextMetrics()
                {
                    Width = size.Width,
                    Ascent = cellAscent * ascale,
                    Descent = cellDescent * ascale,
                    AScale = ascale,
                    MesauredSize = size
                };
            }
        }

        /// <summary>
        /// Draws one text entity inside its layout box. Multi-line text is laid out either by GDI+
        /// with word trimming or, for FullJustify, by a manual greedy line breaker. Single-line
        /// text is drawn with the shared no-wrap format. In Calculation mode each path reports the
        /// character offset where text stops fitting through ProcessWrapRequest. Borders, prefix
        /// and suffix are drawn afterwards. A red outline marks a substituted font, and a blue
        /// outline marks a font style the family lacks.
        /// </summary>
        public void DrawString(IText TextItem)
        {
            ResetTransform();

            StyleComponent style = ResolveStyle(TextItem.ClassName);

            // When no style resolves for the class name, nothing at all is drawn for the item.
            if (style != null)
            {
                // Stop drawing it we'll get an exception if font name and size are invalid.
                if (!style.ValidFontNameAndSize)
                    return;

                // Transform supplies the device-unit position in Translation and a multiplier in
                // Scale, which is applied below to font size and sizes.
                Transform transform = Transform(TextItem);

                FontFamily font = ResolveFont(style);

                // Stays true unless GDI+ builds the font under a different name than the style
                // asked for; a false value triggers the red outline after drawing.
                var fontExactMatch = true;

                // Text goes through the entity's FormatType before any measuring, so wrap offsets
                // refer to the formatted string, not the raw Text.
                string text = GetFormattedValue(TextItem.FormatType, TextItem.Text);

                // When the family lacks the requested style, this block is skipped and control
                // reaches the blue outline at the end of the method instead of the text.
                if (font.IsStyleAvailable(style.FontStyleEnum))
                {
                    // Font size is the style size multiplied by the entity scale, in points; for
                    // example, 10 pt at scale 1.5 gives 15 pt.
                    using (Font renderingFont = new Font(font, style.FontSize * transform.Scale, style.FontStyleEnum, GraphicsUnit.Point))
                    {
                        // GDI+ falls back to another family when the requested one is unavailable,
                        // and the font then reports that family's name, so a mismatch means a
                        // substitution occurred.
                        if (renderingFont.Name != style.FontName)
                            fontExactMatch = false;

                        using (Brush b = new SolidBrush(style.ForeColor))
                        {
                            // Layout box size in device units, read through this renderer so that
                            // DPI is taken into account.
                            float w = TextItem.GetSize(this).Width;
                            float h = TextItem.GetSize(this).Height;
                            float x = transform.Translation.X;
                            float y = transform.Translation.Y;

                            // The shared format takes this item's alignments before either path
                            // runs, so single-line drawing uses the current item's settings and
                            // not the previous one's.
                            gdiDefaultFormat.Alignment = GetAlignment(TextItem, 0);
                            gdiDefaultFormat.LineAlignment = GetAlignment(TextItem, 1);


                            // Only single-line items set NoWrap; the multi-line paths use their
                            // own formatting and do not read this flag.
                            if (!TextItem.IsMultiLine)
                                gdiDefaultFormat.FormatFlags |= StringFormatFlags.NoWrap;

                            // procString may gain a trailing CRLF below. procSize is used for
                            // measuring and later as the border size, and procRectF is the drawing
                            // rectangle.
                            var procString = text;
                            var procSize = new SizeF(w, h);
                            var procRectF = new RectangleF(x, y, w, h);

                            if (TextItem.IsMultiLine)
                            {
                                // Ensures the multi-line text ends with a CRLF; the appended two
                                // characters count in procString.Length when it is compared with
                                // charsFitted.
                                if (!procString.EndsWith("\r\n"))
                                    procString += "\r\n";


                                // Every alignment except FullJustify is left to GDI+ layout;
                                // FullJustify goes to the manual line breaker in the else branch.
                                if (TextItem.HorizontalAlignment != eAlignment.FullJustify)
                                {
                                    // A separate format is used here so the shared
                                    // gdiDefaultFormat, with its NoWrap flag, does not affect
                                    // wrapped text.
                                    using (var localStringFormat = new StringFormat())
                                    {
                                        // Becomes false if measuring throws, and in that case the
                                        // draw below is skipped for this item.
                                        var inUse = true;

                                        localStringFormat.Alignment = GetAlignment(TextItem.HorizontalAlignment);
                                        localStringFormat.LineAlignment = GetAlignment(TextItem, 1);
                                        localStringFormat.Trimming = StringTrimming.Word;
                                        // LineLimit makes GDI+ lay out only lines that fit
                                        // completely in the height, so charsFitted ends on a
                                        // whole-line boundary. NoClip still lets those lines draw
                                        // past the rectangle edge.
                                        localStringFormat.FormatFlags = StringFormatFlags.LineLimit | StringFormatFlags.NoClip;

                                        // Measuring for overflow happens only in Calculation mode;
                                        // in FinalOutput the text is drawn without a wrap check.
                                        if (RenderMode == eRenderMode.Calculation)
                                        {

                                            int charsFitted = 0;
                                            int linesFitted = 0;
                                            try
                                            {
                                                // Weird bug i don't fully understand (but is at least causing the following Try/Catch to be necessary).
                                                // It seems that since I upgraded to from .Net 4.6.2 to .Net 4.7.2 on my dev and server boxes I get this error when 
                                                // procSize.Height is less than font.Height in TableCalcs.
                                                // The fix is to check and adjust procSize.Height up to at least font.Height before 
                                                // calling this routine which is done now in DataGeneration, but I'm leaving this here as a fallback.
                                                if (procSize.Height < renderingFont.Height)
                                                {
                                                    // Raising the height to one line of the font
                                                    // guarantees the layout area can hold at least one
                                                    // line before MeasureString is called.
                                                    procSize.Height = renderingFont.Height;
                                                }
                                                Canvas.MeasureString(procString, renderingFont, procSize, localStringFormat, out charsFitted, out linesFitted);
                                            }
                                            catch (Exception)
                                            {
                                                Console.Write("");
                                                inUse = false;
                                            }
                                            // When some but not all characters fit and at least
                                            // one line was laid out, the wrap offset is
                                            // charsFitted - 1. For example, with 120 characters of
                                            // which 80 fit, the wrap request receives index 79.
                                            // When nothing fits, no request is made.
                                            if (charsFitted != procString.Length)
                                            {
                                                // some text remains
                                                if (charsFitted > 0 && linesFitted > 0)
                                                {
                                                    // so do something (add page in this case).
                                                    ProcessWrapRequest(TextItem as Entity, charsFitted - 1);
                                                }
                                            }
                                        }

                                        // A failed draw is replaced by a red outline of the text
                                        // rectangle, so the item still shows where it should be.
                                        try
                                        {
                                            if (inUse)
                                            {
                                                Canvas.DrawString(procString, renderingFont, b, procRectF, localStringFormat);
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            Canvas.DrawRectangle(Pens.Red, procRectF.X, procRectF.Y, procRectF.Width, procRectF.Height);
                                        }
                                    }
                                }
                                else // full justify
                                {
                                    // Full justification breaks lines by hand: words are added
                                    // greedily while the measured width fits, then each line
                                    // except the last is stretched to the full width.
                                    float lineY = transform.Translation.Y;

                                    float currentHeight = 0;

                                    // Splits on spaces and line feeds only, so carriage returns
                                    // stay attached to words and consecutive separators produce
                                    // empty words that still take part in measuring.
                                    var words = text.Split(new char[] { ' ', '\n' });

                                    int index = 0;
                                    int charIndex = 0;

                                    // Each pass builds one line starting at words[index]; p1 is
                                    // the candidate next word.
                                    do
                                    {
                                        var localString = words[index];
                                        var p1 = (index + 1);
                                        var finalLine = false;

                                        // If index is already the last word, this loop does not
                                        // run, finalLine stays false, and the lone word is sent to
                                        // DrawJustifiedLine, which draws it at the left edge.
                                        while (p1 < words.Length)
                                        {
                                            var newString = $"{localString} {words[p1]}";

                                            var measSize = Canvas.MeasureString(newString, renderingFont);

                                            if (measSize.Width > procRectF.Width)
                                            {
                                                // Steps p1 back to the last word that fit, so index
                                                // = p1 + 1 below starts the next line at the word
                                                // that overflowed.
                                                p1--;
                                                break;
                                            }
                                            else
                                            {
                                                localString = newString;
                                                p1++;
                                                // Set only when the loop consumes every remaining
                                                // word, which marks the line to be drawn
                                                // left-aligned without stretching.
                                                if (p1 == words.Length)
                                                    finalLine = true;
                                            }
                                        }

                                        SizeF size2 = Canvas.MeasureString(localString, renderingFont);
                                        float lineHeight = size2.Height;
                                        // The line advance is the font's line spacing on this
                                        // canvas, so every line gets the same height whatever its
                                        // content.
                                        lineHeight = renderingFont.GetHeight(Canvas);

                                        // A line that would pass the bottom of the box ends the
                                        // loop. Outside Calculation mode the rest of the text is
                                        // simply not drawn; in Calculation mode the wrap offset is
                                        // reported first.
                                        if (currentHeight + lineHeight > procRectF.Height)
                                        {
                                            if (RenderMode != eRenderMode.Calculation)
                                                break;

                                            // charIndex counts characters of the lines already
                                            // drawn, including the separator after each line, so
                                            // it is the offset into the text where the next line
                                            // starts.
                                            ProcessWrapRequest(TextItem as Entity, charIndex);

                                            break;
                                        }
                                        else
                                        {
                                            // Counts each drawn line plus one separator. For
                                            // example, lines "The quick" and "brown fox" give 10
                                            // and then 20, which is the offset where the third
                                            // line begins.
                                            charIndex += localString.Length + 1;

                                            // The final line is drawn at its natural width from
                                            // the left edge; the other lines are spread to fill
                                            // procRectF.Width.
                                            if (finalLine)
                                                Canvas.DrawString(localString.TrimEnd(), renderingFont, b, transform.Translation.X, lineY);
                                            else
                                                DrawJustifiedLine(Canvas, new RectangleF(transform.Translation.X, lineY, procRectF.Width, 20), renderingFont, b, localString.TrimEnd());

                                            lineY += lineHeight;
                                            currentHeight += lineHeight;
                                            // When the while loop was skipped because no words
                                            // remained, p1 equals words.Length, so index goes past
                                            // the end and the do loop exits.
                                            index = p1 + 1;
                                        }
                                    } while (index < words.Length);
                                    lineY += renderingFont.GetHeight(Canvas);
                                }
                            }
                            else        // Single line text
                            {
                                // Single-line path: measuring uses the shared format, so NoWrap
                                // applies and charsFitted counts what fits on one line within
                                // procSize.
                                int charsFitted;
                                int linesFitted;

                                var graphics = Canvas;
                                graphics.MeasureString(procString, renderingFont, procSize, gdiDefaultFormat, out charsFitted, out linesFitted);

                                // Unlike the multi-line path, the offset passed here is
                                // charsFitted itself. For example, 30 fitted characters out of 45
                                // gives a wrap at index 30.
                                if (charsFitted != procString.Length)
                                {
                                    if (RenderMode == eRenderMode.Calculation)
                                    {
                                        // some text remains
                                        ProcessWrapRequest(TextItem as Entity, charsFitted);
                                    }
                                }

                                // The clip rectangle grows by 5 × DPIX above and below the text
                                // box, and keeps its width; at 96 DPI that is 480 units on each
                                // side.
                                var testRect = new RectangleF(procRectF.Location, procRectF.Size);
                                testRect.Inflate(0, 5 * DPIX);           // testing fonts show that we are failing to find overflows (i.e. the graphics drawstring runs off the text control) so 
                                                                         // with a bit more height check for / set per drawstring for procSize clip rectangle (nice that we can do this).

                                Canvas.SetClip(testRect);
                                Canvas.DrawString(procString, renderingFont, b, procRectF, gdiDefaultFormat);
                                // Clears the clip so the borders, prefix and suffix drawn next are
                                // not restricted to the text box.
                                Canvas.ResetClip();
                            }

                            // Apply border segments.
                            ApplyBorder(transform, procSize, style);

                            if (!string.IsNullOrWhiteSpace(style.Prefix))
                            {
                                // The prefix is measured with the same rendering font and placed
                                // so that its right edge meets the left edge of the text box.
                                var measuredSize = MeasureString(style.Prefix, renderingFont);
                                var measuredWidth = measuredSize.Width;

                                // Place the Prefix to the left of the text
                                Canvas.DrawString(style.Prefix, renderingFont, b, new PointF(procRectF.X - measuredWidth, procRectF.Y));
                            }

                            // The suffix starts exactly at the right edge of the text box, on the
                            // same top line as the prefix.
                            if (!string.IsNullOrWhiteSpace(style.Suffix))
                            {
                                // Place the Suffix to the right of the text.
                                Canvas.DrawString(style.Suffix, renderingFont, b, new PointF(procRectF.X + procRectF.Width, procRectF.Y));
                            }

                            // Outline drawn over the item when GDI+ substituted the font, so the
                            // mismatch shows on the page.
                            if (!fontExactMatch)
                                Canvas.DrawRectangle(Pens.Red, transform.Translation.X, transform.Translation.Y, TextItem.GetSize(this).Width, TextItem.GetSize(this).Height);

                            // Returning here means the blue outline below appears only when the
                            // font family lacks the requested style.
                            return;
                        }
                    }
                }

                // Marks an item whose font style is unavailable in the resolved family; no text is
                // drawn for it.
                Canvas.DrawRectangle(Pens.Blue, transform.Translation.X, transform.Translation.Y, TextItem.GetSize(this).Width, TextItem.GetSize(this).Height);
            }
        }

        /// <summary>
        /// Stretches one line to rect.Width by measuring each word and sharing the leftover width
        /// equally among the gaps. For example, width 300 and words of 80, 60 and 100 leave 60,
        /// which gives two gaps of 30. Only rect.Left, rect.Top and rect.Width are read, so the
        /// height passed in has no effect.
        /// </summary>
        private void DrawJustifiedLine(Graphics gr, RectangleF rect, Font font, Brush brush, string text)
        {
            string[] split = text.Split(' ');

            float[] wordLenghts = new float[split.Length];

            float sumWordLengths = 0;
            for (int i = 0; i < split.Length; i++)
            {
                var measuredSize = gr.MeasureString(split[i], font);
                wordLenghts[i] = measuredSize.Width;
                sumWordLengths += wordLenghts[i];
            }

            float spaceWidth = rect.Width - sumWordLengths;

            int spaces = split.Length - 1;

            // With a single word there are no gaps, so the division is skipped and the leftover is
            // only added after that word, leaving it at the left edge.
            if (split.Length > 1)
                spaceWidth = spaceWidth / spaces;

            var currentPositionX = rect.Left;
            var currentPositionY = rect.Top;

            for (int w = 0; w < split.Length; w++)
            {
                // Draw each word horizontally with correct spacing
                gr.DrawString(split[w], font, brush, currentPositionX, currentPositionY);

                currentPositionX = currentPositionX + wordLenghts[w] + spaceWidth;
            }
        }

        /// <summary>
        /// In the default mode, the line is horizontal, as long as the entity's resolved width,
        /// starting at its transformed position. That position is multiplied by Scale once more:
        /// translation (100, 50), scale 2 and width 200 give (200, 100) to (600, 100). With
        /// ExplicitEnd, Transform and Size hold the start and end points in inches; (1, 1) and (3,
        /// 2) at 100 DPI give (100, 100) to (300, 200).
        /// </summary>
        public void DrawLine(ILine Line)
        {
            ResetTransform();

            PointF start = PointF.Empty;
            PointF end = PointF.Empty;

            if (!Line.ExplicitEnd)
            {
                SizeContainer size = SizeComponent.ResolveSize(Line);

                Transform transform = Transform(Line);

                start.X = transform.Translation.X * transform.Scale;
                start.Y = transform.Translation.Y * transform.Scale;

                end.X = (start.X + size.Size.GetWidth(DPIX) * transform.Scale);
                end.Y = start.Y;
            }
            else
            {
                start.X = Line.Transform.X * DPIX;
                start.Y = Line.Transform.Y * DPIY;

                end.X = Line.Size.Width * DPIX;
                end.Y = Line.Size.Height * DPIY;
            }

            // The style is used without a null check, so a style must resolve for the line's class
            // name.
            StyleComponent style = ResolveStyle(Line.ClassName);

            // Pen width scales with DPI so that a LineWidth of 100 equals DPIX units; LineWidth 2
            // at 600 DPI gives a 12-unit pen.
            using (Pen p = new Pen(style.ForeColor, style.LineWidth * (DPIX / 100f)))
            {
                Canvas.DrawLine(p, start, end);
            }
        }

        /// <summary>
        /// Each control point is converted to device units through its own GetX and GetY, then
        /// multiplied by its own Scale, so the four points can carry different scales.
        /// </summary>
        public void DrawBezier(IBezier LineItem)
        {
            ResetTransform();

            PointF Point1 = PointF.Empty;
            PointF Point2 = PointF.Empty;
            PointF Point3 = PointF.Empty;
            PointF Point4 = PointF.Empty;

            Point1.X = (LineItem.Point1.GetX(DPIX) * LineItem.Point1.Scale);
            Point1.Y = (LineItem.Point1.GetY(DPIY) * LineItem.Point1.Scale);

            Point2.X = (LineItem.Point2.GetX(DPIX) * LineItem.Point2.Scale);
            Point2.Y = (LineItem.Point2.GetY(DPIY) * LineItem.Point2.Scale);

            Point3.X = (LineItem.Point3.GetX(DPIX) * LineItem.Point3.Scale);
            Point3.Y = (LineItem.Point3.GetY(DPIY) * LineItem.Point3.Scale);

            Point4.X = (LineItem.Point4.GetX(DPIX) * LineItem.Point4.Scale);
            Point4.Y = (LineItem.Point4.GetY(DPIY) * LineItem.Point4.Scale);

            StyleComponent style = ResolveStyle(LineItem.ClassName);

            using (Pen p = new Pen(style.ForeColor, style.LineWidth * (DPIX / 100f)))
            {
                Canvas.DrawBezier(p, Point1, Point2, Point3, Point4);
            }
        }

        /// <summary>
        /// Draws each enabled border entry as a single line along one edge of a box. The box corner
        /// is transform.Translation, and its extent is size. Scale is not read here, so callers
        /// pass a size that is already scaled. Entries with the same location are each drawn. A
        /// Custom dash style keeps the pen's default pattern unless DashPatternValid accepts the
        /// custom one.
        /// </summary>
        internal void ApplyBorder(Transform transform, SizeF size, StyleComponent style)
        {
            // Skips the loop entirely when no entry is enabled.
            if (style.Border.Any(o => o.Enabled))
            {
                foreach(var border in style.Border)
                {
                    if (border.Enabled)
                    {
                        switch (border.Location)
                        {
                            // Top edge: from the box's top-left corner to its top-right corner.
                            case Border.eBorderLocation.Top:
                                using (var pen = new Pen(border.Colour, border.Width * (DPIX / 100f)))
                                {
                                    pen.DashStyle = border.DashStyle;

                                    if (pen.DashStyle == System.Drawing.Drawing2D.DashStyle.Custom && DashPatternValid(border.CustomDashPattern))
                                        pen.DashPattern = border.CustomDashPattern;

                                    Canvas.DrawLine(pen,
                                        transform.Translation.X,
                                        transform.Translation.Y,
                                        transform.Translation.X + size.Width,
                                        transform.Translation.Y);
                                }
                                break;
                            // Right edge: down the right side at x plus width.
                            case Border.eBorderLocation.Right:
                                using (var pen = new Pen(border.Colour, border.Width * (DPIX / 100f)))
                                {
                                    pen.DashStyle = border.DashStyle;

                                    if (pen.DashStyle == System.Drawing.Drawing2D.DashStyle.Custom && DashPatternValid(border.CustomDashPattern))
                                        pen.DashPattern = border.CustomDashPattern;

                                    Canvas.DrawLine(pen,
                                        transform.Translation.X + size.Width,
                                        transform.Translation.Y,
                                        transform.Translation.X + size.Width,
                                        transform.Translation.Y + size.Height);
                                }
                                break;
                            // Bottom edge: along y plus height, from left to right.
                            case Border.eBorderLocation.Bottom:
                                using (var pen = new Pen(border.Colour, border.Width * (DPIX / 100f)))
                                {
                                    pen.DashStyle = border.DashStyle;

                                    if (pen.DashStyle == System.Drawing.Drawing2D.DashStyle.Custom && DashPatternValid(border.CustomDashPattern))
                                        pen.DashPattern = border.CustomDashPattern;

                                    Canvas.DrawLine(pen,
                                        transform.Translation.X,
                                        transform.Translation.Y + size.Height,
                                        transform.Translation.X + size.Width,
                                        transform.Translation.Y + size.Height);
                                }
                                break;
                            // Left edge: down the left side at the box's x.
                            case Border.eBorderLocation.Left:
                                using (var pen = new Pen(border.Colour, border.Width * (DPIX / 100f)))
                                {
                                    pen.DashStyle = border.DashStyle;

                                    if (pen.DashStyle == System.Drawing.Drawing2D.DashStyle.Custom && DashPatternValid(border.CustomDashPattern))
                                        pen.DashPattern = border.CustomDashPattern;

                                    Canvas.DrawLine(pen,
                                        transform.Translation.X,
                                        transform.Translation.Y,
                                        transform.Translation.X,
                                        transform.Translation.Y + size.Height);
                                }
                                break;

                        }
                    }
                }
            }

        }

        /// <summary>
        /// Draws an optional background fill, then the outline in the style's fore colour, then any
        /// border segments over it, and finally a debug outline when RenderOptions asks for one.
        /// </summary>
        public void DrawRectangle(IRectangle RectangleItem)
        {
            ResetTransform();

            Transform transform = Transform(RectangleItem);

            StyleComponent style = ResolveStyle(RectangleItem.ClassName);

            using (Pen p = new Pen(style.ForeColor, style.LineWidth * (DPIX / 100f)))
            {
                // Reads the first border entry, so the style's Border list must not be empty; its
                // dash style is applied to the main outline when that entry is enabled.
                if (style.Border[0].Enabled)
                    p.DashStyle = style.Border[0].DashStyle;

                // NOTE: no need to offset by "- (style.LineWidth / 2)"
                SizeContainer size = SizeComponent.ResolveSize(RectangleItem);

                // Resolved size in device units, before the entity's Scale is applied; every
                // rectangle drawn below multiplies both dimensions by transform.Scale.
                float vWidth = size.Size.GetWidth(DPIX); ;
                float vHeight = size.Size.GetHeight(DPIY);

                float x = transform.Translation.X;
                float y = transform.Translation.Y;

                // A fill happens only when BackColourHex is non-empty and the resulting colour is
                // not Transparent.
                using (SolidBrush sb = new SolidBrush(style.BackColourHex != "" ? style.BackColour : Color.Transparent))
                {
                    if (sb.Color != Color.Transparent)
                        Canvas.FillRectangle(sb, new RectangleF(x, y, vWidth * transform.Scale, vHeight * transform.Scale));
                }

                // The outline is drawn whether or not a border entry is enabled; borders are added
                // on top of it.
                Canvas.DrawRectangle(p, x, y, vWidth * transform.Scale, vHeight * transform.Scale);

                ApplyBorder(transform, new SizeF(vWidth * transform.Scale, vHeight * transform.Scale), style);

                // The debug outline is drawn over the finished shape, so it stays visible above
                // fills and borders.
                if (RenderOptions != null && RenderOptions.DebugRectangles)
                {
                    using (Pen p1 = new Pen(Color.HotPink, 1))
                        Canvas.DrawRectangle(p1, x, y, vWidth * transform.Scale, vHeight * transform.Scale);
                }
            }
        }

        /// <summary>
        /// Returns the height of the tallest cell in one data row, and never less than
        /// DefaultRowHeight. Each cell is measured at the column's CalculatedWidth, which DrawTable
        /// sets while drawing headers, so headers must be laid out first. Converted values that are
        /// not strings, including bitmaps, leave the height unchanged.
        /// </summary>
        private float CalculateMaxRowHeight(TableEntity table, TemplateListBinder Binder, int Index, Font currentFont, float DefaultRowHeight)
        {
            float maxRowHeight = DefaultRowHeight;

            // First measure the height of a multiline text entity in this row (lets assume its only one text entity - still convoluted!)
            foreach (var column in table.Columns)
            {
                // We need to calc this properly for multiples of text entity (like a 
                // panel with more than 1 child) - all to be executed below
                var value = Binder.GetValue(column.PropertyName, Index);               // value might be an image, deal with that below

                // The layout area is one default row high; the measured height is compared with
                // the running maximum below.
                var procSize = new SizeF(column.CalculatedWidth, DefaultRowHeight);

                int charsFitted;
                int linesFitted;

                if (value != null)
                {
                    if (column.ValueConvert != null)
                    {
                        var convertedValue = column.ValueConvert.GetConvertedValue(value, Document);

                        if (convertedValue is string)
                        {
                            // For converted strings, the height becomes the larger of the measured
                            // height and DefaultRowHeight × linesFitted; with default 20, measured
                            // 35 and two lines fitted, the row gets 40.
                            var testSize = Canvas.MeasureString(convertedValue.ToString(), currentFont, procSize, sfGridFormatter, out charsFitted, out linesFitted);

                            if (testSize.Height > maxRowHeight)
                                maxRowHeight = Math.Max(testSize.Height, DefaultRowHeight * linesFitted);
                            continue;
                        }

                        if (convertedValue is Bitmap)
                        {
                            continue;
                        }

                        continue;
                    }

                    // Values without a converter are formatted first, and blank results are not
                    // measured, so empty cells keep the running height.
                    var fvalue = GetFormattedValue(column.FormatType, value);

                    if (!string.IsNullOrWhiteSpace(fvalue))
                    {
                        var testSize = Canvas.MeasureString(fvalue, currentFont, procSize, sfGridFormatter, out charsFitted, out linesFitted);

                        if (testSize.Height > maxRowHeight)
                            maxRowHeight = testSize.Height;
                    }
                }
            }

            return maxRowHeight;
        }

        /// <summary>
        /// Draws a data table in two phases. First it lays out header bands level by level inside
        /// each column block, recording each column's device-unit left position and width. Then it
        /// draws data rows below the header from the binder's start index until space runs out. The
        /// stop index is stored in Document.TableIndexes under a page-and-property key. In
        /// Calculation mode a wrap request is made at the first row that did not fit.
        /// </summary>
        public void DrawTable(TableEntity table)
        {
            ResetTransform();

            var transform = Transform(table);

            var style = ResolveStyle(table.ClassName);

            using (Pen p = new Pen(style.ForeColor, style.LineWidth * (DPIX / 100f)))
            {

                SizeContainer size = SizeComponent.ResolveSize(table);

                using (SolidBrush sb = new SolidBrush(style.BackColourHex != "" ? style.BackColour : Color.Transparent))
                {
                    // The background is filled even when no colour is set; in that case the brush
                    // is transparent.
                    Canvas.FillRectangle(sb, new RectangleF(transform.Translation.X,
                                                            transform.Translation.Y,
                                                            size.Size.GetWidth(DPIX) * transform.Scale,
                                                            size.Size.GetHeight(DPIY) * transform.Scale));
                }

                // The table's outer outline is drawn with the style pen only when the table is
                // selected.
                if (table.Selected)
                {
                    Canvas.DrawRectangle(p, transform.Translation.X,
                                            transform.Translation.Y,
                                            size.Size.GetWidth(DPIX) * transform.Scale,
                                            size.Size.GetHeight(DPIY) * transform.Scale);
                }

                // Apply border segments.
                ApplyBorder(transform, table.GetSize(this), style);

                // First go through the columnblock and its bands to put down the headers
                float xpos = transform.Translation.X;

                // One percent of the scaled table width, because column block widths are
                // percentages; a table 800 wide gives 8, so a block of 25 is 200 wide.
                float widthPerc = ((size.Size.GetWidth(DPIX) * transform.Scale) / 100);
                // Header height is in inches; at 100 DPI a HeaderHeight of 1 reserves 100 units
                // above the rows.
                float height = table.HeaderHeight * DPIY;

                // Column blocks are placed left to right, each starting where the previous one
                // ended.
                foreach (var columnBlock in table.ColumnBlocks)
                {
                    float width = widthPerc * columnBlock.Width;
                    float ypos = transform.Translation.Y;

                    // First the bands
                    if (columnBlock.Bands.Count > 0)
                    {
                        float colBlockYPos = ypos;
                        // Visits levels 0 up to Bands.Count - 1 and draws all bands of the current
                        // level side by side; bands whose Level is Bands.Count or higher are not
                        // visited.
                        for (int i = 0; i < columnBlock.Bands.Count; i++)
                        {
                            var bands = columnBlock.Bands.FindAll(o => o.Level == i);

                            float xbandpos = xpos;
                            // When no band has the current level, this value of 25 is still used
                            // to advance colBlockYPos for that level.
                            float bandheight = 25;
                            foreach (var band in bands)
                            {
                                // Band width is a percentage of the block width, and band height
                                // is a percentage of HeaderHeight converted to device units. For
                                // example, a block of 200 and a band width of 50 give 100; a
                                // header of 1 inch at 100 DPI and a band height of 40 give 40.
                                float bandWidth = width / 100 * band.Width;
                                bandheight = (table.HeaderHeight / 100 * band.Height) * DPIY;

                                // A band with no resolvable class style takes the table's style.
                                StyleComponent localStyle = ResolveStyle(band.Class);
                                // If we didn't get a specific style for this band (or none at all), default back to our parent's style.
                                if (localStyle == null)
                                    localStyle = style;

                                using (var f = new Font(ResolveFont(localStyle), localStyle.FontSize * transform.Scale, localStyle.FontStyleEnum))
                                {
                                    using (Brush fore = new SolidBrush(localStyle.ForeColor))
                                    {
                                        using (SolidBrush back = new SolidBrush(localStyle.BackColour))
                                            Canvas.FillRectangle(back, xbandpos, colBlockYPos, bandWidth * transform.Scale, bandheight);

                                        ApplyBorder(new Transform() { Translation = new Core.Vector2f(xbandpos, colBlockYPos) },
                                            new SizeF(bandWidth * transform.Scale, bandheight), localStyle);

                                        // Alignment defaults to Near on both axes; only Center and
                                        // Far change it.
                                        var sf = new StringFormat();

                                        if (band.HAlignment == eAlignment.Center)
                                            sf.Alignment = StringAlignment.Center;
                                        else if (band.HAlignment == eAlignment.Far)
                                        {
                                            // NOTE - These need to be unified with InDesign report rendering too.
                                            // Nothing specificily wrong with putting it in the Style Attributes, but
                                            // at the moment we have two routes for processing the Style attributes in
                                            // InDesign rather than the one routine it potentially warrants.
                                            sf.Alignment = StringAlignment.Far;
                                        }

                                        if (band.VAlignment == eAlignment.Center)
                                            sf.LineAlignment = StringAlignment.Center;
                                        else if (band.VAlignment == eAlignment.Far)
                                        {
                                            sf.LineAlignment = StringAlignment.Far;
                                        }

                                        // Clipping to the band cell keeps the caption inside its
                                        // own cell.
                                        var rc = new RectangleF(xbandpos, colBlockYPos, bandWidth * transform.Scale, bandheight);
                                        Canvas.SetClip(rc);
                                        Canvas.DrawString(band.Caption, f, fore, rc, sf);
                                        Canvas.ResetClip();
                                    }
                                }

                                // If the band has columns heading, draw these, remember they later define the 
                                // table columns
                                var bandXPos = xbandpos;
                                // The next band at this level starts where this band ends, while
                                // bandXPos keeps this band's start for placing its columns.
                                xbandpos += bandWidth;

                                var bandYPos = colBlockYPos + bandheight;

                                if (band.Columns.Count > 0)
                                {
                                    foreach (var column in band.Columns)
                                    {
                                        // Remember it for later use when putting down the detail.
                                        float columnWidth = bandWidth / 100 * column.Width;

                                        localStyle = ResolveStyle(column.Class);
                                        // If we didn't get a specific style for this column (or none at all), default back to our parent's style.
                                        if (localStyle == null)
                                            localStyle = style;

                                        using (var f = new Font(ResolveFont(localStyle), localStyle.FontSize * transform.Scale, localStyle.FontStyleEnum))
                                        {
                                            using (Brush fore = new SolidBrush(localStyle.ForeColor))
                                            {
                                                // Columns fill from the bottom of their band down to
                                                // the bottom of the header area; with header top 0,
                                                // header height 100 and the band ending at 40, the
                                                // column is 60 high.
                                                float columnHeight = ((ypos + height) - bandYPos);

                                                using (SolidBrush back = new SolidBrush(localStyle.BackColour))
                                                    Canvas.FillRectangle(back, bandXPos, bandYPos, columnWidth * transform.Scale, columnHeight);

                                                ApplyBorder(new Transform() { Translation = new Core.Vector2f(bandXPos, bandYPos) },
                                                    new SizeF(columnWidth * transform.Scale, columnHeight), localStyle);

                                                foreach (var label in column.Labels)
                                                {
                                                    var sf = new StringFormat();

                                                    if (label.HorizontalAlignment == eAlignment.Center)
                                                        sf.Alignment = StringAlignment.Center;
                                                    else if (label.HorizontalAlignment == eAlignment.Far)
                                                    {
                                                        // NOTE - These need to be unified with InDesign report rendering too.
                                                        // Nothing specificily wrong with putting it in the Style Attributes, but
                                                        // at the moment we have two routes for processing the Style attributes in
                                                        // InDesign rather than the one routine it potentially warrants.
                                                        sf.Alignment = StringAlignment.Far;
                                                    }

                                                    if (label.VerticalAlignment == eVAlignment.Center)
                                                        sf.LineAlignment = StringAlignment.Center;
                                                    else if (label.VerticalAlignment == eVAlignment.Far)
                                                    {
                                                        sf.LineAlignment = StringAlignment.Far;
                                                    }

                                                    // These values give the label's centre as measured
                                                    // text and the cell's geometric centre. dx and dy
                                                    // are the shift from one to the other; they are used
                                                    // only for the rotated case.
                                                    float actualWidthOfsetDebug = bandXPos + Canvas.MeasureString(label.Text, f).Width / 2.0f;
                                                    float actualHeightOfsetDebug = bandYPos + Canvas.MeasureString(label.Text, f).Height / 2.0f;

                                                    float pureWidthCenterDebug = bandXPos + columnWidth / 2.0f;
                                                    float pureHeightCenterDebug = bandYPos + columnHeight / 2.0f;

                                                    float dx = pureWidthCenterDebug - actualWidthOfsetDebug;
                                                    float dy = pureHeightCenterDebug - actualHeightOfsetDebug;

                                                    float inCenterLeftOfsetDebug = Canvas.MeasureString(label.Text, f).Width / 2.0f;
                                                    float inCenterTopOfsetDebug = Canvas.MeasureString(label.Text, f).Height / 2.0f;

                                                    // Saves the graphics state so that the rotation
                                                    // applied for this label can be undone before the
                                                    // next label.
                                                    var state = Canvas.Save();

                                                    // Rotated labels turn about the cell centre and are
                                                    // drawn with their centre on it. Unrotated labels
                                                    // are laid out in the cell with the label's
                                                    // alignment.
                                                    if (label.Transform.Rotation != 0)
                                                    {
                                                        Canvas.TranslateTransform(actualWidthOfsetDebug + dx, actualHeightOfsetDebug + dy);
                                                        Canvas.RotateTransform(label.Transform.Rotation);
                                                        Canvas.TranslateTransform(-(actualWidthOfsetDebug + dx), -(actualHeightOfsetDebug + dy));

                                                        Canvas.DrawString(label.Text,
                                                            f,
                                                            fore,
                                                            pureWidthCenterDebug - inCenterLeftOfsetDebug, pureHeightCenterDebug - inCenterTopOfsetDebug);
                                                    }
                                                    else
                                                    {
                                                        var rc = new RectangleF(bandXPos, bandYPos, columnWidth, columnHeight);
                                                        // Unrotated labels are inset by 5 units on every
                                                        // side of the column cell.
                                                        rc.Inflate(-5, -5);

                                                        Canvas.DrawString(label.Text,
                                                            f,
                                                            fore,
                                                            rc, sf);

                                                    }
                                                    Canvas.ResetTransform();
                                                    // Restore brings back the transform and clip saved
                                                    // before the label, which replaces the identity set
                                                    // by ResetTransform on the line before.
                                                    Canvas.Restore(state);

                                                }
                                                // The row drawing and CalculateMaxRowHeight read
                                                // these values. A column that is not reached through
                                                // any band here keeps whatever left and width it had
                                                // before.
                                                column.CalculatedWidth = columnWidth * transform.Scale;
                                                column.CalculatedLeft = bandXPos;
                                            }
                                        }

                                        // Advances by the scaled width, so the next column starts
                                        // at the scaled right edge of this one.
                                        bandXPos += columnWidth * transform.Scale;
                                    }
                                }
                            }
                            colBlockYPos += bandheight;
                        }
                    }

                    xpos += width;
                }

                // Lock where the table detail will start and then draw the table detail/rows.
                float rowHeight = table.DefaultRowHeight * DPIY;

                // Data rows start directly below the header area.
                var yDataTop = transform.Translation.Y + height;

                // Space left for rows: the scaled table height minus the header height.
                float bandHeightRemaining = (float)((size.Size.GetHeight(DPIY) * transform.Scale) - height);

                // The row style is used without a null check, so it must resolve for RowClass.
                var rowStyle = ResolveStyle(table.RowClass);

                var family = ResolveFont(rowStyle);

                // calculate the max top
                float currentTopPosition = 0;
                float fontSize = rowStyle.FontSize;
                // The row font uses FontSize in points as it stands; unlike the header fonts, it
                // is not multiplied by transform.Scale.
                using (Font rowFont = new Font(family, fontSize, rowStyle.FontStyleEnum, GraphicsUnit.Point))
                {
                    if (table.TableBinder != null)
                    {
                        // The binder's StartIndex is where rows for this page begin, so later
                        // pages can continue from an earlier page's stop point.
                        var idx = table.TableBinder.StartIndex;
                        PageEntity thePage = table.Root;
                        // Key combining the page's printing ID with the table property, so the
                        // same table on different pages gets separate entries.
                        string key = $"{thePage.uniquePageIDSetWhilstPrinting}|{table.PropertyName}";
                        // Only the first render of a given key stores the start index; later
                        // renders keep Item1 and update only Item2.
                        if (!Document.TableIndexes.ContainsKey(key))
                        {
                            Document.TableIndexes.Add(key, new Tuple<int, int>(idx, table.TableBinder.TotalRows));
                        }

                        // Stops when the used height exceeds the remaining space or the binder has
                        // no more rows.
                        while (currentTopPosition <= bandHeightRemaining && idx < table.TableBinder.TotalRows)
                        {
                            // if there is a filter on the table and the value does not equal the property of the data
                            // do not include it
                            if (table.TableBinder.IncludeRow(idx, table.DataFilterProperty, table.DataFilterValue))
                            {
                                var thisRowHeight = CalculateMaxRowHeight(table, table.TableBinder, idx, rowFont, rowHeight);

                                // The limit is rounded up and the candidate bottom is rounded to
                                // four decimals, so float drift does not drop a row that fits. For
                                // example, a remaining height of 399.6 becomes 400, and a sum of
                                // 399.99999 rounds to 400 and still fits.
                                var maxBottom = (float)Math.Ceiling(bandHeightRemaining);
                                if (Math.Round(currentTopPosition + thisRowHeight, 4) > maxBottom)
                                    break;

                                Console.WriteLine($"{idx}: Row Height: {thisRowHeight}");

                                currentTopPosition += thisRowHeight;

                                foreach (var column in table.Columns)
                                {
                                    // Cell rectangles use the column positions recorded during
                                    // header drawing and the height computed for this row.
                                    var cellRect = new RectangleF(column.CalculatedLeft, yDataTop, column.CalculatedWidth, thisRowHeight);

                                    using (new Pen(rowStyle.ForeColor))
                                    {
                                        // Each cell gets the row style's border segments, drawn
                                        // around the full cell.
                                        ApplyBorder(new Transform() { Translation = new Core.Vector2f(column.CalculatedLeft, yDataTop) },
                                            new SizeF(column.CalculatedWidth, thisRowHeight), rowStyle);
                                    }

                                    if (table.TableBinder != null)
                                    {
                                        var value = table.TableBinder.GetValue(column.PropertyName, idx);

                                        if (value != null)
                                        {
                                            // Cell text is always centred vertically; horizontal
                                            // placement comes from the column's cell alignment.
                                            StringAlignment lineAlignment = StringAlignment.Center;
                                            StringAlignment alignment = GetAlignment(column.CellHorizontalAlignment);

                                            if (column.ValueConvert != null)
                                            {
                                                var convertedValue = column.ValueConvert.GetConvertedValue(value, Document);

                                                // Converted strings are drawn in black within a
                                                // clip, regardless of the row style's fore colour.
                                                if (convertedValue is string)
                                                {
                                                    using (Brush fore = new SolidBrush(Color.Black))
                                                    {
                                                        Canvas.SetClip(cellRect);

                                                        Canvas.DrawString(convertedValue.ToString(), rowFont, fore, cellRect,
                                                            new StringFormat()
                                                            {
                                                                LineAlignment = lineAlignment,
                                                                Alignment = alignment
                                                            });

                                                        Canvas.ResetClip();
                                                    }
                                                    continue;
                                                }
                                                else if (convertedValue is byte[])
                                                {
                                                    // Byte arrays are decoded as an image. The image
                                                    // size is taken as pixels at 96 per inch and
                                                    // converted to device units, then fitted into a
                                                    // square one default row high, and finally centred
                                                    // in the cell.
                                                    using (var ms = new MemoryStream(convertedValue as byte[]))
                                                    {
                                                        using (var img = (Bitmap)Bitmap.FromStream(ms))
                                                        {
                                                            // Render and scale.
                                                            float targetWidth = img.Width / 96.0f;
                                                            targetWidth *= Canvas.DpiX;
                                                            float targetHeight = img.Height / 96.0f;
                                                            targetHeight *= Canvas.DpiY;

                                                            SizeF scaled = new SizeF(targetWidth, targetHeight);

                                                            // Rescale to fit within bounds.
                                                            scaled = FitToBounds(new SizeF(targetWidth, targetHeight), new SizeF(rowHeight, rowHeight));

                                                            var x = cellRect.X + ((cellRect.Width / 2) - (scaled.Width / 2));
                                                            var y = cellRect.Y + ((cellRect.Height / 2) - (scaled.Height / 2));

                                                            Canvas.DrawImage(img,
                                                                x,
                                                                y,
                                                                scaled.Width, scaled.Height);
                                                        }
                                                    }
                                                    continue;
                                                }
                                                else if (convertedValue is Bitmap)
                                                {
                                                    // Bitmaps are drawn at their DPI-converted size,
                                                    // centred on the cell, with no fitting and no clip.
                                                    var bmp = convertedValue as Bitmap;
                                                    // Render and scale.
                                                    float targetWidth = bmp.Width / 96.0f;
                                                    targetWidth *= Canvas.DpiX;
                                                    float targetHeight = bmp.Height / 96.0f;
                                                    targetHeight *= Canvas.DpiY;

                                                    float x = cellRect.X + ((cellRect.Width / 2) - (targetWidth / 2));
                                                    float y = cellRect.Y + ((cellRect.Height / 2) - (targetHeight / 2));

                                                    Canvas.DrawImage(convertedValue as Bitmap, new PointF(x, y));
                                                }

                                                // A converted value of any other type draws nothing
                                                // in the cell.
                                                continue;
                                            }

                                            using (Brush fore = new SolidBrush(Color.Black))
                                            {
                                                // Values without a converter are formatted with the
                                                // column's FormatType and drawn in black, clipped to
                                                // the cell.
                                                var fvalue = GetFormattedValue(column.FormatType, value);

                                                // Putting back to avoid Arabic/multiple lines issue.
                                                Canvas.SetClip(cellRect);
                                                Canvas.DrawString(fvalue,
                                                    rowFont,
                                                    fore,
                                                    cellRect,
                                                    new StringFormat()
                                                    {
                                                        LineAlignment = lineAlignment,
                                                        Alignment = alignment
                                                    });
                                                Canvas.ResetClip();
                                            }
                                        }
                                    }
                                }

                                // The next row starts at the bottom of the row just drawn.
                                yDataTop += thisRowHeight;

                                idx++;
                            }
                            else
                                idx++;          // item ignored due to filtering

                            // Counts every index visited, filtered or drawn, and is incremented
                            // once per loop pass.
                            table.TableBinder.DrawnRows++;

                        }

                        // In Calculation mode, if rows remain, the stop index replaces Item2 and a
                        // wrap request for that row index is raised. The method returns at once,
                        // so the final outer border is not drawn on this pass.
                        if (idx < table.TableBinder.TotalRows && RenderMode == eRenderMode.Calculation)
                        {
                            var indexes = Document.TableIndexes[key];
                            Document.TableIndexes[key] = new Tuple<int, int>(indexes.Item1, idx);
                            ProcessWrapRequest(table, idx);
                            return;
                        }

                        // In FinalOutput the stop index is recorded the same way, but no wrap
                        // request is made and drawing continues to the outer border.
                        if (idx < table.TableBinder.TotalRows && RenderMode == eRenderMode.FinalOutput)
                        {
                            var indexes = Document.TableIndexes[key];
                            Document.TableIndexes[key] = new Tuple<int, int>(indexes.Item1, idx);
                        }
                    }
                }

                // Apply some final border segments.
                ApplyBorder(transform, new SizeF(size.Size.GetWidth(DPIX) * transform.Scale, size.Size.GetHeight(DPIY) * transform.Scale), style);
            }
        }

        /// <summary>
        /// Intentionally does nothing for this renderer.
        /// </summary>
        public void Dump()
        {
        }

        /// <summary>
        /// Draws an image from a named document resource or from inline bytes, placed at the
        /// entity's position. It can be centred in its parent on either axis, and it is stretched
        /// to the scaled resolved size.
        /// </summary>
        public void DrawImage(IImage ImageItem)
        {
            ResetTransform();

            Transform transform = Transform(ImageItem);

            SizeContainer size = SizeComponent.ResolveSize(ImageItem);

            StyleComponent style = ResolveStyle(ImageItem.ClassName);

            float x = transform.Translation.X;
            float y = transform.Translation.Y;
            float w = size.Size.GetWidth(DPIX) * transform.Scale;
            float h = size.Size.GetHeight(DPIY) * transform.Scale;

            try
            {
                // Override location if centered.
                if (ImageItem.Parent != null)
                {
                    if (ImageItem.HorizontalAlignment == eAlignment.Center ||
                        ImageItem.VerticalAlignment == eVAlignment.Center)
                    {
                        var size2 = SizeComponent.ResolveSize(ImageItem.Parent);

                        if (ImageItem.HorizontalAlignment == eAlignment.Center)
                        {
                            var scaledParentWidth = size2.Size.GetWidth(DPIX) * transform.Scale;

                            x += (scaledParentWidth / 2) - (w / 2);
                        }

                        if (ImageItem.VerticalAlignment == eVAlignment.Center)
                        {
                            var scaledParentHeight = size2.Size.GetHeight(DPIX) * transform.Scale;

                            y += (scaledParentHeight / 2) - (h / 2);
                        }
                    }
                }

                // A non-empty ImageRef takes precedence over ImageData, even when no resource with
                // that key exists; in that case nothing is drawn.
                if (!string.IsNullOrEmpty(ImageItem.ImageRef))
                {
                    var imageFound = true;

                    var imgRes = Document.ImageResources.Find(o => o.Key == ImageItem.ImageRef);
                    if (imgRes == null)
                        imageFound = false;

                    if (imageFound && imgRes.Data != null && imgRes.Data.Length > 0)
                    {
                        using (var imageStream = new MemoryStream(imgRes.Data))
                        {
                            using (var image = (Bitmap)Bitmap.FromStream(imageStream))
                            {
                                Canvas.DrawImage(image, new RectangleF(x, y, w, h));
                            }
                        }
                    }
                }
                else if (ImageItem.ImageData != null && ImageItem.ImageData.Length > 0)
                {
                    using (var imageStream = new MemoryStream(ImageItem.ImageData))
                    {
                        using (var image = (Bitmap)Bitmap.FromStream(imageStream))
                        {
                            Canvas.DrawImage(image, new RectangleF(x, y, w, h));
                        }
                    }
                }
            }
            catch { }

            // Apply border segments.
            ApplyBorder(transform, new SizeF(size.Size.GetWidth(DPIX) * transform.Scale, size.Size.GetHeight(DPIY) * transform.Scale), style);
        }

        /// <summary>
        /// Draws the dashed selection outline at the entity's unscaled resolved size, then fills
        /// each hit square. Active squares use SELECTION_COLOUR and inactive ones red; their bounds
        /// are used as given, under the reset transform.
        /// </summary>
        public void DrawAdorner(EntityAdorner adorner)
        {
            ResetTransform();

            float dpiX = DPIX;

            Transform xform = Transform(adorner.Entity);

            SizeContainer size = SizeComponent.ResolveSize(adorner.Entity);

            DrawSelectionRect(xform.Translation.X, xform.Translation.Y,
                size.Size.GetWidth(dpiX),
                size.Size.GetHeight(dpiX));

            foreach (var hs in adorner.HitSquares)
            {
                using (SolidBrush b = new SolidBrush(hs.Active ? SELECTION_COLOUR : Color.Red))
                {
                    Canvas.FillRectangle(b, hs.Bounds.Left, hs.Bounds.Top, hs.Bounds.Width, hs.Bounds.Height);
                }
            }
        }

        /// <summary>
        /// The pen width is DPIX / 100, so the outline is 0.96 units wide at 96 DPI and 6 at 600
        /// DPI.
        /// </summary>
        private void DrawSelectionRect(float x, float y, float width, float height)
        {
            using (var selPen = new Pen(SELECTION_COLOUR, 1 * (DPIX / 100f)))
            {
                selPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                Canvas.DrawRectangle(selPen, x, y, width, height);
            }
        }

        /// <summary>
        /// Returns the plain Canvas.MeasureString size for every input, including null or empty
        /// text; the graphics path built below does not change the returned value.
        /// </summary>
        public SizeF MeasureString(string text, Font f)
        {
            var currentMeasure = Canvas.MeasureString(text, f);
                
            if (string.IsNullOrEmpty(text))
                return currentMeasure;

            using (var gp2 = new System.Drawing.Drawing2D.GraphicsPath())
            {
                gp2.AddString(text, f.FontFamily, (int)f.Style, f.Size, new PointF(0.0f, 0.0f), StringFormat.GenericTypographic);

                var newSize = new SizeF(gp2.GetBounds().Size);
            }
            return currentMeasure;
        }

        /// <summary>
        /// Number of whole lines of the font that fit in the area height; a height of 100 with a
        /// line height of 18.4 gives 5.
        /// </summary>
        public int GetLineCount(Font f, RectangleF area)
        {
            return (int)Math.Floor(area.Height / f.GetHeight(Canvas));
        }
        #endregion

        /// <summary>
        /// Appends a translation to the rotation point, scaled by RenderScale. Each stacked
        /// rotation is then applied with RotateTransform in its default prepend order, starting
        /// from the top of the stack.
        /// </summary>
        protected override void DoRotation(PointF Rotation, Stack<TransformComponent> TransformStack)
        {
            Canvas.TranslateTransform(Rotation.X * RenderScale, Rotation.Y * RenderScale, System.Drawing.Drawing2D.MatrixOrder.Append);

            foreach (var e in TransformStack)
                Canvas.RotateTransform(e.Rotation);
        }

        /// <summary>
        /// Empty hook: this renderer needs no per-entity setup or teardown.
        /// </summary>
        public void BeginEntity(IEntity entity)
        {
        }

        public void EndEntity(IEntity entity)
        {
        }
    }
}
