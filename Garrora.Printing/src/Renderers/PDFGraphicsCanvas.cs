/*
 * Implements the renderer's drawing canvas on top of a PdfSharp XGraphics. On each call it turns
 * System.Drawing colours, font styles, dash styles and string formats into their PdfSharp
 * equivalents. Every drawing, measuring and transform call goes to the one XGraphics passed to the
 * constructor, and Save and Restore pass its state objects back and forth. Bitmaps are PNG-encoded
 * and kept in a static cache keyed by a digest of their bytes, which every instance shares until
 * ClearCache disposes them. Text measurement goes through MeasureStringExactReal, which splits on
 * newlines and simulates word wrapping, and the aligned DrawString uses it to place text
 * vertically.
 */
using PdfSharp;
using PdfSharp.Drawing.Layout;
using PdfSharp.Drawing;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Garrora.Printing.Shared.Components;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace Garrora.Printing.Renderers
{
    public class PdfGraphicsCanvas : GraphicsCanvas
    {
        /// <summary>
        /// Target of every drawing, measuring and transform call; it is only assigned in the
        /// constructor.
        /// </summary>
        private XGraphics g;

        /// <summary>
        /// Static, so one cache is shared by every PdfGraphicsCanvas; keys come from GetImagehash
        /// and values are disposed only by ClearCache.
        /// </summary>
        internal static Dictionary<string, XImage> XImageCache = new Dictionary<string, XImage>();

        /// <summary>
        /// Each cached XImage is disposed before the dictionary is emptied, so call this only once
        /// no page still needs to draw those images.
        /// </summary>
        public static void ClearCache()
        {
            foreach (KeyValuePair<String, XImage> image in XImageCache)
            {
                image.Value.Dispose();
            }
            XImageCache.Clear();
        }

        /// <summary>
        /// The key is the MD5 digest of the full encoded image bytes, read as an ASCII string, so
        /// identical PNG bytes map to the same cache entry.
        /// </summary>
        private string GetImagehash(byte[] imageData)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(imageData);

                return Encoding.ASCII.GetString(hash);
            }
        }

        public PdfGraphicsCanvas(XGraphics g)
        {
            this.g = g;
        }

        /// <summary>
        /// PDF user space uses 72 units per inch, so both resolutions are fixed at 72, and the
        /// style-based pens below scale LineWidth by 72/100.
        /// </summary>
        public override double DpiX
        {
            get { return 72d; }
        }

        public override double DpiY
        {
            get { return 72d; }
        }

        /// <summary>
        /// Does nothing: the PDF page is never cleared.
        /// </summary>
        public override void Clear(Color c)
        { }

        /// <summary>
        /// The pen keeps PdfSharp's default width, so style.LineWidth is not applied here, unlike
        /// the other style-based methods.
        /// </summary>
        public override void DrawBezier(StyleComponent style, PointD p1, PointD p2, PointD p3, PointD p4)
        {
            XPen p = new XPen(XColor.FromArgb(style.ForeColor.ToArgb()));
            g.DrawBezier(p, p1.ToXPoint(), p2.ToXPoint(), p3.ToXPoint(), p4.ToXPoint());
        }

        /// <summary>
        /// Both DrawImage overloads pass a freshly written PNG stream. A null size draws the image
        /// at its own size at location; otherwise it is stretched to the given box.
        /// </summary>
        private void DrawImageFromMemoryStreamInternal(MemoryStream ms, PointD location, SizeD size)
        {
            string hash = GetImagehash(ms.ToArray());
            // The same image may be drawn many times; instead of creating a new
            // XImage each time, we cache the images and use the cached XImage
            // with the same hash.

            XImage image = null;
            if (XImageCache.ContainsKey(hash))
                image = XImageCache[hash];
            else
            {
                // The stream is read starting from its current position. The callers have just
                // written to it, so it is rewound to the start of the data first.
                ms.Position = 0;
                XImage img = XImage.FromStream(ms);
                XImageCache.Add(hash, img);
                image = img;
            }

            if (size == null)
                g.DrawImage(image, location.ToXPoint());
            else
                g.DrawImage(image, location.X, location.Y, size.Width, size.Height);
        }

        public override void DrawImage(Bitmap bitmap, PointD Location)
        {
            //convert bitmap to memorystream
            using (MemoryStream ms = new MemoryStream())
            {
                // PNG encoding gives a byte stream that XImage.FromStream can read, and those
                // bytes also produce the cache key.
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                DrawImageFromMemoryStreamInternal(ms, Location, null);
            }
        }

        public override void DrawImage(Bitmap bitmap, double x, double y, double width, double height)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                DrawImageFromMemoryStreamInternal(ms, new PointD(x, y), new SizeD(width, height));
            }
        }

        public override void DrawLine(StyleComponent style, PointD Start, PointD End)
        {
            // LineWidth is scaled by DpiX/100 = 0.72, so a LineWidth of 10 gives a 7.2-unit pen.
            XPen p = new XPen(XColor.FromArgb(style.ForeColor.ToArgb()), style.LineWidth * (DpiX / 100d));
            g.DrawLine(p, Start.ToXPoint(), End.ToXPoint());
        }

        public override void DrawLine(StyleComponent style, double x, double y, double x2, double y2)
        {
            XPen p = new XPen(XColor.FromArgb(style.ForeColor.ToArgb()), style.LineWidth * (DpiX / 100d));
            g.DrawLine(p, x, y, x2, y2);
        }

        /// <summary>
        /// Thickness is used as given, without the 0.72 scaling of the style-based overloads.
        /// </summary>
        public override void DrawLine(Color color, double thickeness, double x, double y, double x2, double y2)
        {
            XPen p = new XPen(XColor.FromArgb(color.ToArgb()), thickeness);
            g.DrawLine(p, x, y, x2, y2);
        }

        /// <summary>
        /// Maps each System.Drawing dash style to its PdfSharp counterpart, and any unlisted value
        /// to Solid.
        /// </summary>
        private XDashStyle ConvertGDIDashStyle(DashStyle dash)
        {
            switch(dash)
            {
                case DashStyle.Dash: return XDashStyle.Dash;
                case DashStyle.DashDot: return XDashStyle.DashDot;
                case DashStyle.DashDotDot: return XDashStyle.DashDotDot;
                case DashStyle.Dot: return XDashStyle.Dot;
                case DashStyle.Solid: return XDashStyle.Solid;
                case DashStyle.Custom: return XDashStyle.Custom;
                default: return XDashStyle.Solid;
            }
        }

        public override void DrawLine(Color color, double thickeness, DashStyle style, float[] pattern, double x, double y, double x2, double y2)
        {
            XPen p = new XPen(XColor.FromArgb(color.ToArgb()), thickeness);
            p.DashStyle = ConvertGDIDashStyle(style);
            // A custom pattern is applied only when BaseRenderer.DashPatternValid accepts it, and
            // only its first two entries are copied into the pen.
            if (style == DashStyle.Custom && BaseRenderer.DashPatternValid(pattern))
                p.DashPattern = new double[2] { pattern[0], pattern[1] };
            g.DrawLine(p, x, y, x2, y2);
        }

        public override void DrawPath(StyleComponent style, AbstractPath path)
        {
            XPen p = new XPen(XColor.FromArgb(style.ForeColor.ToArgb()), style.LineWidth * (DpiX / 100d));
            XGraphicsPath xgPath = new XGraphicsPath();
            // Only Arc shapes are added to the path; any other Shape in path.Shapes is skipped.
            foreach (Shape shape in path.Shapes)
            {
                Arc arc = shape as Arc;
                if (arc != null)
                    xgPath.AddArc(arc.Area.ToXRect(), arc.Start, arc.Sweep);
            }
            // Closing the figure joins the end of the last arc back to the start of the first one.
            xgPath.CloseFigure();
            g.DrawPath(p, xgPath);
        }

        public override void DrawRectangle(StyleComponent style, RectangleD Area)
        {
            XPen p = new XPen(XColor.FromArgb(style.ForeColor.ToArgb()), style.LineWidth * (DpiX / 100d));
            g.DrawRectangle(p, Area.ToXRect());
        }

        public override void DrawRectangle(StyleComponent style, double x, double y, double width, double height)
        {
            XPen p = new XPen(XColor.FromArgb(style.ForeColor.ToArgb()), style.LineWidth * (DpiX / 100d));
            g.DrawRectangle(p, x,y, width, height);
        }

        public override void DrawRectangle(Color colour, double thickness, double x, double y, double width, double height)
        {
            XPen p = new XPen(XColor.FromArgb(colour.ToArgb()), thickness);
            g.DrawRectangle(p, x, y, width, height);
        }

        /// <summary>
        /// Starts from Regular and ORs in each GDI flag that is set, so Bold plus Underline gives
        /// Bold | Underline.
        /// </summary>
        private XFontStyleEx XStyleFromGDI(System.Drawing.FontStyle fs)
        {
            XFontStyleEx xfs = XFontStyleEx.Regular;
            if (fs.HasFlag(System.Drawing.FontStyle.Bold))
                xfs |= XFontStyleEx.Bold;
            if (fs.HasFlag(System.Drawing.FontStyle.Italic))
                xfs |= XFontStyleEx.Italic;
            if (fs.HasFlag(System.Drawing.FontStyle.Strikeout))
                xfs |= XFontStyleEx.Strikeout;
            if (fs.HasFlag(System.Drawing.FontStyle.Underline))
                xfs |= XFontStyleEx.Underline;
            return xfs;
        }

        /// <summary>
        /// Horizontal alignment only: Near maps to Left, Far to Right, and any other value to Left.
        /// </summary>
        private XParagraphAlignment FromStringalignement(StringFormat sf)
        {
            switch (sf.Alignment)
            {
                case StringAlignment.Center: return XParagraphAlignment.Center;
                case StringAlignment.Near: return XParagraphAlignment.Left;
                case StringAlignment.Far: return XParagraphAlignment.Right;
                default: return XParagraphAlignment.Left;
            }
        }

        private XLineAlignment FromStringFormate(StringFormat sf)
        {
            switch (sf.LineAlignment)
            {
                case StringAlignment.Center: return XLineAlignment.Center;
                case StringAlignment.Near: return XLineAlignment.Near;
                case StringAlignment.Far: return XLineAlignment.Far;
                default: return XLineAlignment.Near;
            }
        }

        /// <summary>
        /// XTextFormatter aligns only horizontally, so vertical alignment is done by measuring the
        /// wrapped text at the same width the formatter wraps to and moving the rectangle's top
        /// down.
        /// </summary>
        public override void DrawString(string Text, StyleComponent style, RectangleD Area, StringFormat format)
        {
            if (!string.IsNullOrEmpty(Text))
            {
                XTextFormatter xtf = new XTextFormatter(g);
                xtf.Alignment = FromStringalignement(format);

                XRect r = Area.ToXRect();

                XFont font = new XFont(style.FontName, style.FontSize, XStyleFromGDI(style.FontStyleEnum), XPdfFontOptions.UnicodeDefault);
                // Example: in a 100-high area, text measured 30 high moves down by 50 - 15 = 35
                // for Center and by 70 for Far, while Near stays at the top. Text taller than the
                // area gives a negative margin and moves up.
                if (format.LineAlignment == StringAlignment.Center)
                {
                    XSize exactSize = MeasureStringExactReal(Text, font, Area.Width);
                    double margin = (r.Height / 2.0) - (exactSize.Height / 2.0);
                    r.Y += margin;
                }
                else if (format.LineAlignment == StringAlignment.Far)
                {
                    XSize exactSize = MeasureStringExactReal(Text, font, Area.Width);
                    double margin = r.Height - exactSize.Height;
                    r.Y += margin;
                }

                XSolidBrush brush = new XSolidBrush(XColor.FromArgb(style.ForeColor.ToArgb()));
                xtf.DrawString(Text, font, brush, r);
            }
        }

        /// <summary>
        /// Wraps within Area through XTextFormatter with its default alignment, because no
        /// StringFormat is given.
        /// </summary>
        public override void DrawString(string Text, StyleComponent style, RectangleD Area)
        {
            if (!string.IsNullOrEmpty(Text))
            {
                XFont font = new XFont(style.FontName, style.FontSize, XStyleFromGDI(style.FontStyleEnum), XPdfFontOptions.UnicodeDefault);
                XSolidBrush brush = new XSolidBrush(XColor.FromArgb(style.ForeColor.ToArgb()));
                XTextFormatter xtf = new XTextFormatter(g);
                xtf.DrawString(Text, font, brush, Area.ToXRect());
            }
        }

        /// <summary>
        /// The point-based overloads draw one run straight through XGraphics at the point, with no
        /// wrapping.
        /// </summary>
        public override void DrawString(string Text, StyleComponent style, PointD Location)
        {
            if (!string.IsNullOrEmpty(Text))
            {
                XFont font = new XFont(style.FontName, style.FontSize, XStyleFromGDI(style.FontStyleEnum), XPdfFontOptions.UnicodeDefault);
                XSolidBrush brush = new XSolidBrush(XColor.FromArgb(style.ForeColor.ToArgb()));

                g.DrawString(Text, font, brush, Location.ToXPoint());
            }
        }

        public override void DrawString(string Text, StyleComponent style, double x, double y)
        {
            if (!string.IsNullOrEmpty(Text))
            {
                XFont font = new XFont(style.FontName, style.FontSize, XStyleFromGDI(style.FontStyleEnum), XPdfFontOptions.UnicodeDefault);
                XSolidBrush brush = new XSolidBrush(XColor.FromArgb(style.ForeColor.ToArgb()));

                g.DrawString(Text, font, brush, x, y);
            }
        }

        /// <summary>
        /// Takes the colour and font directly instead of from a StyleComponent, but otherwise draws
        /// exactly like the other point-based overloads.
        /// </summary>
        public override void DrawString(string Text, Color c, string fontname, double fontsize, System.Drawing.FontStyle fs, double x, double y)
        {
            if (!string.IsNullOrEmpty(Text))
            {
                XFont font = new XFont(fontname, fontsize, XStyleFromGDI(fs), XPdfFontOptions.UnicodeDefault);
                XSolidBrush brush = new XSolidBrush(XColor.FromArgb(c.ToArgb()));

                g.DrawString(Text, font, brush, x, y);
            }
        }

        /// <summary>
        /// Builds the same closed, arc-only path as DrawPath, but fills it with the style's
        /// BackColour instead of stroking it.
        /// </summary>
        public override void FillPath(StyleComponent style, AbstractPath path)
        {
            XSolidBrush brush = new XSolidBrush(XColor.FromArgb(style.BackColour.ToArgb()));
            XGraphicsPath xgPath = new XGraphicsPath();
            foreach (Shape shape in path.Shapes)
            {
                Arc arc = shape as Arc;
                if (arc != null)
                    xgPath.AddArc(arc.Area.ToXRect(), arc.Start, arc.Sweep);
            }
            xgPath.CloseFigure();
            g.DrawPath(brush, xgPath);
        }

        /// <summary>
        /// Passing a brush rather than a pen to DrawRectangle fills the rectangle.
        /// </summary>
        public override void FillRectangle(StyleComponent style, RectangleD Area)
        {
            XSolidBrush brush = new XSolidBrush(XColor.FromArgb(style.BackColour.ToArgb()));
            g.DrawRectangle(brush, Area.ToXRect());

        }

        public override void FillRectangle(Color color, RectangleD Area)
        {
            XSolidBrush brush = new XSolidBrush(XColor.FromArgb(color.ToArgb()));
            g.DrawRectangle(brush, Area.ToXRect());
        }

        /// <summary>
        /// Gives callers the underlying XGraphics so they can use PdfSharp directly.
        /// </summary>
        public override object GetGraphics()
        {
            return g;
        }

        /// <summary>
        /// Both out values are set to zero; only the size is computed, wrapped at Area.Width.
        /// </summary>
        public override SizeD MeasureString(string Text, StyleComponent style, SizeD Area, out int charsFitted, out int lines)
        {
            double fontsize = style.FontSize;
            XFont font = new XFont(style.FontName, fontsize, XStyleFromGDI(style.FontStyleEnum));
            var sz = MeasureStringExactReal(Text, font, Area.Width);

            charsFitted = 0;
            lines = 0;

            return new SizeD(sz.Width, sz.Height);
        }

        public override SizeD MeasureString(string Text, StyleComponent style, SizeD Area)
        {
            XFont font = new XFont(style.FontName, style.FontSize, XStyleFromGDI(style.FontStyleEnum));
            XSize sz = MeasureStringExactReal(Text, font, Area.Width);

            return new SizeD(sz.Width, sz.Height);
        }

        /// <summary>
        /// Measures with an unbounded width, so only explicit newlines break lines. This overload
        /// builds its font with WinAnsiDefault encoding rather than the UnicodeDefault used for
        /// drawing.
        /// </summary>
        public override SizeD MeasureString(string Text, StyleComponent style)
        {
            double fontsize = style.FontSize;
            XFont font = new XFont(style.FontName, fontsize, XStyleFromGDI(style.FontStyleEnum), XPdfFontOptions.WinAnsiDefault);
            XSize sz = MeasureStringExactReal(Text, font, double.MaxValue);

            return new SizeD(sz.Width, sz.Height);
        }

        /// <summary>
        /// Measures with XGraphics.MeasureString directly, bypassing MeasureStringExactReal, so
        /// there is no newline splitting or wrap simulation.
        /// </summary>
        public override SizeD MeasureString(string fontname, double fontsize, System.Drawing.FontStyle fs, string text)
        {
            XFont font = new XFont(fontname, fontsize, XStyleFromGDI(fs));
            var sz = g.MeasureString(text, font);

            return new SizeD(sz.Width, sz.Height);
        }

        public override SizeD MeasureString(string fontname, double fontsize, System.Drawing.FontStyle fs, string text, SizeD area)
        {
            XFont font = new XFont(fontname, fontsize, XStyleFromGDI(fs));
            XSize sz = MeasureStringExactReal(text, font, area.Width);

            return new SizeD(sz.Width, sz.Height);
        }

        /// <summary>
        /// Clip and transform resets do nothing on this canvas; Save and Restore are the way to
        /// undo transforms here.
        /// </summary>
        public override void ResetClip()
        { }

        public override void ResetTransform()
        { }

        /// <summary>
        /// Accepts only the XGraphicsState returned by Save; any other object, including null, is
        /// ignored.
        /// </summary>
        public override void Restore(object state)
        {
            XGraphicsState gs = state as XGraphicsState;
            if (gs != null)
                g.Restore(gs);
        }

        public override void RotateTransform(double rotation)
        {
            RotateTransform(rotation, false);
        }

        /// <summary>
        /// A zero rotation is skipped. With prepend the rotation goes before the existing
        /// transform; otherwise it goes after it.
        /// </summary>
        public override void RotateTransform(double rotation, bool prepend)
        {
            if (rotation != 0)
            {
                XMatrixOrder m = prepend ? XMatrixOrder.Prepend : XMatrixOrder.Append;
                g.RotateTransform((float)rotation, m);
            }
        }

        public override object Save()
        {
            return g.Save();
        }

        /// <summary>
        /// Scaling and translation always append to the current transform.
        /// </summary>
        public override void ScaleTransform(double xscale, double yscale)
        {
            g.ScaleTransform(xscale, yscale, XMatrixOrder.Append);
        }

        public override void SetClip(RectangleD rect)
        { }

        public override void TranslateTransform(double x, double y)
        {
            g.TranslateTransform(x, y, XMatrixOrder.Append);
        }

        /// <summary>
        /// Gets the exact size of the content as measured in the given font. This is different than MeasureString and takes account of newlines
        /// as well as wrapped widths.
        ///
        /// This method fixes the "missing last line" issue, in which PdfSharp does not provide height for the last line if the last line contains
        /// an explicit newline (\n).
        /// </summary>
        /// <param name="content">Text content to measure</param>
        /// <param name="font">Font style in which content is rendered</param>
        /// <param name="maxWidth">the maximum width in pixels</param>
        /// <returns>returns the actual size of the wrapped text in this font. this method accounts for newline characters as well</returns>
        public XSize MeasureStringExactReal(string content, XFont font, double maxWidth)
        {
            //take account for explicit newlines
            string actualContent = content;
            // content must not be null. Only one trailing CRLF is removed, so "a\r\n" measures as
            // a single line, while a trailing lone "\n" still leaves an empty last line whose
            // measured height is added.
            if (content.EndsWith("\r\n"))
            {
                //get rid of the ending \r\n, otherwise the height will be longer than it should be
                actualContent = content.Substring(0, content.Length - ("\r\n".Length));
            }
            // Splitting on both separators gives one entry per line: "a\r\nb\nc" yields three
            // lines.
            string[] lineArray = actualContent.Split(new List<string> { "\n", "\r\n" }.ToArray(), StringSplitOptions.None);

            //To take care of whitespaces we need split lines into splitted lines, helps us taking care of Height of whole text
            Func<string, XFont, XSize> measPdfSharp = (ct, ft) =>
             {
                 // A line that fits keeps PdfSharp's own measured size; a wider one is corrected
                 // below.
                 XSize lineSize = g.MeasureString(ct, ft);

                 //if the text does not fit to the area (width), PdfSharp simply cuts the content off, whereas GDI splits it into multiple strings.
                 //in order to fix the height issue, we simulate splitting up to get the correct height value
                 if (lineSize.Width > maxWidth)
                 {
                     // The height becomes the word-wrapped line count times font.Height, and the
                     // width is clamped to maxWidth but never below zero. Example: at font.Height
                     // 12, a line that wraps into 3 lines reports a height of 36.
                     int splittedLineCount = GetSplittedLineCount(ct, ft, maxWidth);
                     lineSize.Height = splittedLineCount * font.Height; //store the real H value in here
                     lineSize.Width = Math.Max(maxWidth, 0);
                 }

                 return lineSize;
             };

            // Width is the widest line and height is the sum of the line heights. Example: lines
            // measuring 50x12 and 150x12 with maxWidth 100, where the second wraps into 2, give
            // 100 by 36.
            var pdfSizes = lineArray.Select(c => measPdfSharp(c, font));

            //get the max of W
            double w = pdfSizes.Max(size => size.Width);
            //add up the height
            double h = pdfSizes.Sum(size => size.Height);
            return new XSize(w, h);
        }

        /// <summary>
        /// Counts lines with a greedy word wrap. The text is split on single spaces, and each word
        /// either joins the current last line, with one space between, or starts a new one.
        /// Example: with room for "aa bb" but not "aa bb cc", the text "aa bb cc" gives ["aa bb",
        /// "cc"], a count of 2.
        /// </summary>
        private int GetSplittedLineCount(string content, XFont font, double maxWidth)
        {
            Func<string, IList<string>> listFor = val => new List<string>() { val };

            Func<string, bool> isNullOrEmpty = str => string.IsNullOrEmpty(str);
            // Consecutive spaces produce empty words, which are treated as one space so they still
            // take up width.
            Func<string, string> handleEmpty = str => isNullOrEmpty(str) ? " " : str;//handles empty as blank space character
            // Measures the candidate line as t1 plus a space plus t2, or t2 alone when t1 is
            // empty.
            Func<string, string, bool> canFitText = (t1, t2) => g.MeasureString((isNullOrEmpty(t1) ? "" : t1 + " ") + handleEmpty(t2), font).Width <= maxWidth;
            // Builds a new list whose last line is replaced by itself plus the word; the list
            // passed in is left unchanged.
            Func<IList<string>, string, IList<string>> appendtoLast = (list, val) =>
                list
                .Take(list.Count - 1) //takes exclude the last one since we are going to replace that with "last+newval"
                .Concat(listFor((isNullOrEmpty(list.Last()) ? "" : list.Last() + " ") + handleEmpty(val)))
                .ToList();

            /**
             * Aggregate<string, IList<string>, int> (
             *      IEnumerable< source_list >, 
             *      start_object ,
             *      accumulator_lambda ,
             *      finalized_lambda (result selector which operates on the list after its been crafted)
             *      )
             */

            return Enumerable.Aggregate<string, IList<string>, int>(content.Split(' '),
                    /* choose the the seed*/
                    listFor(""),
                    /*main lambda*/
                    (lfeed, next) =>
                    {
                        // A word that doesn't fit starts a new line even if it is wider than
                        // maxWidth on its own, so single words are never broken.
                        if (!canFitText(lfeed.Last(), next))/*intuitive: start new line with this word*/
                        {
                            return Enumerable.ToList(lfeed.Concat(listFor(next)));
                        }
                        else/*append to this line the word*/
                        {
                            return appendtoLast(lfeed, next);
                        }
                    },
                    /*the finalization lambda*/
                    list => Enumerable.Count(list));
        }

        /// <summary>
        /// Wraps character by character, unlike the word-based count above: characters are added
        /// until the next one would go past maxWidth, and then the line is pushed.
        /// </summary>
        public List<string> GetSplittedLine(string content, XFont font, double maxWidth)
        {
            int start = 0;
            List<string> lines = new List<string>();
            StringBuilder sb = new StringBuilder();
            Action<string> pushCurrentLine = new Action<string>((str) => { lines.Add(str); sb.Clear(); });

            while (start < content.Length)
            {
                // A '\n' ends the current line and is not stored, so two newlines in a row produce
                // an empty line.
                if (content[start] == '\n')
                {
                    pushCurrentLine(sb.ToString());
                    start++;
                }
                else
                {
                    // Sets anti-aliased smoothing on the shared XGraphics, and the setting stays
                    // in effect for later drawing on this canvas.
                    g.SmoothingMode = XSmoothingMode.AntiAlias;

                    if (g.MeasureString(sb.ToString() + content[start].ToString(), font).Width > maxWidth)
                    {
                        // pushCurrentLine clears the builder, so the character that overflowed
                        // becomes the first character of the next line.
                        pushCurrentLine(sb.ToString());
                        sb.Append(content[start]);
                        start++;
                    }
                    else
                    {
                        sb.Append(content[start]);
                        start++;
                    }
                }
            }

            // Keeps the text after the last break. A trailing '\n' adds no empty line, because the
            // builder is already empty then.
            if (sb.Length > 0)
            {
                pushCurrentLine(sb.ToString());
            }

            return lines;
        }

        public override void FillEllipse(Color color, RectangleD area)
        {
            XSolidBrush brush = new XSolidBrush(XColor.FromArgb(color.ToArgb()));
            // The brush fills the ellipse inscribed in area.
            g.DrawEllipse(brush, area.ToXRect());
        }

        /// <summary>
        /// Returns the XGraphics page origin as a point.
        /// </summary>
        public override PointD Center()
        {
            PointD point = new PointD();
            point.X = g.PageOrigin.X;
            point.Y = g.PageOrigin.Y;
            return point;
        }
        }
}
