/*
 * Wraps the styled text, image and line-break blocks produced by a MarkdownParser into lines and
 * draws them onto a GraphicsCanvas. Layout fixes each block's X position, its size and the line it
 * belongs to, while InternalRender assigns vertical positions as it walks the lines, advancing
 * only at line-break blocks. The public Render overloads fill in a default start line and length
 * and, for on-screen use, paint the area white first. When no fixed length is given, drawing stops
 * at the first line that would cross the bottom of the bounds and reports where to resume.
 * CalculateSize reuses Layout with unlimited height to total the line heights.
 */
#region Using Directives

using Garrora.Printing.Parse;
using Garrora.Printing.Shared.Components;
using Garrora.Printing.Shared.Entities;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Windows.Forms;

#endregion

namespace Garrora.Printing.Renderers
{
    public class MEGAFlipperRenderer
    {
        #region Properties

        /// <summary>
        /// Font name, base size and indent are read again on every layout and render, so a change
        /// takes effect on the next call.
        /// </summary>
        public FlipperRendererOptions Options { get; set; }

        /// <summary>
        /// Decides whether Render paints the bounds white before drawing; only WinForms does, and
        /// Print leaves the target as it is.
        /// </summary>
        private eRenderContext RenderContext { get; set; } = eRenderContext.Print;

        public enum eRenderContext
        {
            WinForms,
            Print
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// A null options argument falls back to a fresh default set (Calibri, 16, indent 40), so
        /// Options starts out non-null.
        /// </summary>
        public MEGAFlipperRenderer(FlipperRendererOptions options, eRenderContext Context = eRenderContext.Print)
        {
            RenderContext = Context;
            Options = options == null ? new FlipperRendererOptions() : options;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Returns the tallest block height on the line, or 0 for a line with no blocks; this
        /// becomes the line's LineHeight and the vertical space it takes.
        /// </summary>
        private float GetMaxRowHeight(Line b)
        {
            float y = 0;
            foreach (var bb in b.Blocks)
                if (bb.LayoutSize.Height > y)
                    y = bb.LayoutSize.Height;
            return y;
        }

        /// <summary>
        /// Measures how tall the parsed content would be in a column colWidth wide. It lays out
        /// with an effectively unlimited height so nothing is cut off, then sums each line's
        /// tallest block. Line breaks form lines of their own, so each adds the height of an X in
        /// the base font. Returns 0 when the parser is null.
        /// </summary>
        public float CalculateSize(GraphicsCanvas g, MarkdownParser p, int colWidth)
        {
            using (var sf = (StringFormat)StringFormat.GenericTypographic.Clone())
            {
                sf.FormatFlags = StringFormatFlags.FitBlackBox | StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoClip;
                float y = 0;
                using (var fontFamily = new FontFamily(Options.BaseFont))
                {
                    if (p != null)
                    {
                        var blocks = p.GetBlocks();
                        // Origin and offset are both zero, so only the column width affects where
                        // lines wrap.
                        var lines = Layout(g, new RectangleD(0, 0, colWidth, int.MaxValue), p, blocks, fontFamily, sf, new PointF(0, 0));

                        foreach (var line in lines)
                            y += GetMaxRowHeight(line);
                    }
                }
                return y;
            }
        }

        /// <summary>
        /// Renders to a Graphics object.
        /// </summary>
        /// <param name="g">The graphics object to render to.</param>
        /// <param name="p">The MarkdownParser that contains the content to display.</param>
        /// <param name="bounds">Bounds of area to render in to.</param>
        /// <param name="offset">how far from the upper left corner to start rendering.</param>
        /// <returns>How much space was used, and if there is left over text that was cut off.</returns>
        public DrawInfo Render(GraphicsCanvas g, MarkdownParser p, Rectangle bounds, Point offset)
        {
            // Converts the integer bounds to RectangleD; the shorter overloads default startIndex
            // to 0 and length to -1.
            return Render(g, p, new RectangleD(bounds.X, bounds.Y, bounds.Width, bounds.Height), offset);
        }

        public DrawInfo Render(GraphicsCanvas g, MarkdownParser p, RectangleD bounds, Point offset)
        {
            return this.Render(g, p, bounds, offset, 0);
        }

        public DrawInfo Render(GraphicsCanvas g, MarkdownParser p, RectangleD bounds, Point offset, int startIndex)
        {
            // A length of -1 means no fixed line count: drawing continues until a line would pass
            // the bottom of the bounds.
            return this.Render(g, p, bounds, offset, startIndex, -1);
        }

        /// <summary>
        /// startIndex is the first laid-out line to draw and length the number of lines, or -1 to
        /// fill the bounds; the returned LengthDrawn lets the next call start at startIndex plus
        /// LengthDrawn.
        /// </summary>
        public DrawInfo Render(GraphicsCanvas g, MarkdownParser p, RectangleD bounds, Point offset, int startIndex, int length)
        {
            // Only on-screen rendering clears the area, so print output is drawn over whatever is
            // already on the target.
            if (RenderContext == eRenderContext.WinForms)
                g.FillRectangle(Color.White, bounds);

            return InternalRender(g, bounds, p, offset, startIndex, length);
        }

        public void Invalidate(GraphicsCanvas g, MarkdownParser parser)
        {
            // Clears the whole canvas to white, not just a rendered area.
            g.Clear(Color.White);
        }

        /// <summary>
        /// Splits the blocks into lines that fit between bounds.X plus offset.X and bounds.Right.
        /// Text blocks are broken at word boundaries into new StateBlocks that copy the source
        /// colours, state and font size; images are placed unchanged; each NewLineBlock closes the
        /// current line and forms a line by itself. Every LayoutLocation.Y is bounds.Y, since
        /// vertical placement is left to InternalRender, and every line's LineHeight ends up as its
        /// tallest block.
        /// </summary>
        public List<Line> Layout(GraphicsCanvas g, RectangleD bounds, MarkdownParser p,
                    List<Block> blocks, FontFamily fontFamily, StringFormat sf, PointF offset)
        {
            // Left edge that each fresh line returns to; layoutTopX is the running X of the next
            // block on the current line.
            var layoutX = bounds.X + offset.X;
            var layOutLines = new List<Line>();
            var layoutTopX = layoutX;
            var layoutTopY = bounds.Y;

            var lin = new Line();
            var baseFontSize = Options.BaseFontSize;

            // Set by a bullet word and cleared by a NewLineBlock, so the wrapped continuation
            // lines of a bulleted item get a hanging indent.
            bool lineIndented = false;

            foreach (var theBlock in blocks)
            {
                var style = FontStyle.Regular;

                // Parser state flags map one to one onto FontStyle flags, so a block can be bold
                // and italic at the same time.
                if (theBlock is StateBlock stateBlock)
                {
                    //convert m_s states in to flags, so we can see work with different types of formatting ...

                    if (stateBlock.State.HasFlag(MarkdownParser.eCurrentState.Bold))
                        style |= FontStyle.Bold;
                    if (stateBlock.State.HasFlag(MarkdownParser.eCurrentState.Italic))
                        style |= FontStyle.Italic;
                    if (stateBlock.State.HasFlag(MarkdownParser.eCurrentState.StrikeThrough))
                        style |= FontStyle.Strikeout;
                    if (stateBlock.State.HasFlag(MarkdownParser.eCurrentState.UnderLine))
                        style |= FontStyle.Underline;

                    // The block's FontSize is an offset added to BaseFontSize, e.g. 16 plus 4
                    // gives a 20-point font.
                    using (var font = new Font(fontFamily, baseFontSize + stateBlock.FontSize, style, GraphicsUnit.Point))
                    {
                        var blockWords = FormattedTextEntity.GetWords(stateBlock.Text);
                        // curPos tracks where the text gathered in sb would end on the line.
                        double curPos = layoutTopX;

                        var sb = new StringBuilder();

                        foreach (var word in blockWords)
                        {
                            var size = g.MeasureString(font.Name, font.Size, style, word);
                            // A word starting with + marks a bullet: the line is pushed right by
                            // LineIndent, given in 96-per-inch units and scaled to the canvas,
                            // e.g. 40 / 96 × 300 = 125 at 300 DPI.
                            if (word.StartsWith("+"))
                            {
                                layoutTopX += (Options.LineIndent / 96f * g.DpiX);
                                lineIndented = true;
                            }

                            // The word fits only if it ends strictly left of bounds.Right when
                            // placed after the current end position.
                            if (curPos + size.Width < bounds.Right)
                            {
                                sb.Append(word);

                                // Remeasuring the whole run, rather than adding word widths, keeps
                                // curPos equal to the width that will actually be drawn.
                                curPos = g.MeasureString(font.Name, font.Size, style, sb.ToString()).Width + layoutTopX;
                            }
                            else
                            {
                                // Overflow: the text gathered so far becomes a block at the
                                // current X and the line is closed, and the word that did not fit
                                // starts the next line. If even the first word is too wide, sb is
                                // empty, so an empty-text block ends the line and the word moves
                                // down on its own.
                                var newBrick = new StateBlock
                                {
                                    BackColour = stateBlock.BackColour,
                                    ForeColour = stateBlock.ForeColour,
                                    State = stateBlock.State,
                                    Text = sb.ToString(),
                                    FontSize = stateBlock.FontSize,
                                    LayoutLocation = new PointF((float)layoutTopX, (float)layoutTopY),
                                    LayoutSize = g.MeasureString(font.Name, font.Size, style, sb.ToString()).ToSizeF()
                                };

                                layoutTopX = layoutX;
                                curPos = 0;
                                sb.Clear();
                                sb.Append(word);
                                lin.Blocks.Add(newBrick);
                                // The line is added to the list before its trailing NewLineBlock,
                                // but it is the same object, so the list still sees the block
                                // added below.
                                layOutLines.Add(lin);

                                // Continuation lines of a bullet start LineIndent plus 12 units
                                // in, e.g. (40 + 12) / 96 × 96 = 52 at 96 DPI.
                                if (lineIndented)
                                {
                                    layoutTopX = layoutX + ((Options.LineIndent + 12f) / 96f * g.DpiX);
                                    curPos = layoutTopX;
                                    lin.Blocks.Add(new NewLineBlock());
                                }
                                else
                                    lin.Blocks.Add(new NewLineBlock());
                                lin = new Line();
                            }
                        }

                        // Text left after the last word stays on the current line, and X advances
                        // by its width so a following block continues right after it.
                        if (sb.Length > 0)
                        {
                            var newBrick = new StateBlock
                            {
                                BackColour = stateBlock.BackColour,
                                ForeColour = stateBlock.ForeColour,
                                State = stateBlock.State,
                                Text = sb.ToString(),
                                FontSize = stateBlock.FontSize,
                                LayoutLocation = new PointF((float)layoutTopX, (float)layoutTopY),
                                LayoutSize = g.MeasureString(font.Name, font.Size, style, sb.ToString()).ToSizeF()
                            };

                            layoutTopX += newBrick.LayoutSize.Width;

                            sb.Clear();
                            lin.Blocks.Add(newBrick);

                            curPos = 0;
                        }
                    }
                }
                else
                if (theBlock is ImageBlock image)
                {
                    // Images are sized from inches at the canvas DPI, e.g. 2 by 1 inch at 300 DPI
                    // gives 600 by 300, and are not checked against bounds.Right.
                    image.LayoutLocation = new PointF((float)layoutTopX, (float)layoutTopY);
                    image.LayoutSize = new SizeF(image.WidthInch * (float)g.DpiX, image.HeightInch * (float)g.DpiY);
                    layoutTopX += (image.WidthInch * g.DpiX);
                    lin.Blocks.Add(image);
                }
                else
                if (theBlock is NewLineBlock newLine)
                {
                    // A line break ends any bullet's hanging indent.
                    lineIndented = false;
                    // The break's height is that of an X in the base font with regular style, so
                    // an empty line still takes one text line of space.
                    var tSize = g.MeasureString(fontFamily.Name, baseFontSize, style, "X");
                    var height = tSize.Height;
                    layoutTopX = layoutX;

                    newLine.LayoutSize = new SizeF((float)layoutX, (float)height);
                    lin.LineHeight = (float)height;
                    // The content gathered so far and the break go into separate lines, so a break
                    // always yields a line of its own.
                    layOutLines.Add(lin);

                    var xx = new Line();
                    xx.Blocks.Add(newLine);
                    layOutLines.Add(xx);
                    lin = new Line();
                }
            }

            // Makes sure the open line is in the list; after a final NewLineBlock this adds an
            // empty line, which gets height 0.
            if (!layOutLines.Contains(lin))
                layOutLines.Add(lin);

            // This final pass sets each line's LineHeight to its tallest block, and InternalRender
            // advances by that value.
            foreach (var lax in layOutLines)
            {
                lax.LineHeight = GetMaxRowHeight(lax);
            }

            return layOutLines;
        }

        /// <summary>
        /// Lays the blocks out again on every call, then draws lines from startIndex onward. Y
        /// starts at bounds.Y plus offset.Y; each block is drawn with its bottom on the current Y
        /// plus its line's height, and Y advances only at NewLineBlocks. Returns how many lines
        /// were drawn, whether every remaining line fit and the area used.
        /// </summary>
        private DrawInfo InternalRender(GraphicsCanvas g, RectangleD bounds, MarkdownParser p, Point offset, int startIndex, int length)
        {
            var returnObj = new DrawInfo();
            // Clears any clip left on the canvas so earlier clipping cannot hide this output.
            g.ResetClip();

            var theBlocks = new List<Block>();

            if (p != null)
            {
                theBlocks = p.GetBlocks();
            }

            using (var sf = (StringFormat)StringFormat.GenericTypographic.Clone())
            {
                sf.FormatFlags = StringFormatFlags.FitBlackBox | StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoClip;

                PointF lastOffset = PointF.Empty;
                using (var fontFamily = new FontFamily(Options.BaseFont))
                {
                    if (p != null)
                    {
                        var layoutTopY = bounds.Y + offset.Y;
                        var layOutLines = Layout(g, bounds, p, theBlocks, fontFamily, sf, new PointF(offset.X, offset.Y));

                        int stop = length == -1 ? layOutLines.Count : startIndex + length;
                        for (var i = startIndex; i < stop; i++)
                        {
                            // With a fixed length, stop can run past the end of the layout; those
                            // indexes are skipped here instead of failing.
                            if (i < layOutLines.Count)
                            {
                                var layOutLine = layOutLines[i];

                                var topY = layoutTopY;
                                var height = (double)layOutLine.LineHeight;

                                // Only the fill-the-bounds mode checks the bottom edge; a fixed
                                // length draws its lines even if they overflow.
                                if (length == -1)
                                {
                                    if ((topY + height) > Convert.ToDouble(bounds.Bottom))
                                    {
                                        Console.WriteLine("******BREAK*****");
                                        returnObj.Startindex = startIndex;
                                        returnObj.LengthDrawn = i - startIndex;
                                        returnObj.Finished = false; ;
                                        returnObj.RenderedSize = new RectangleD(bounds.X, bounds.Y + offset.Y, bounds.Width, topY - (bounds.Y + offset.Y));
                                        return returnObj;
                                    }
                                }

                                foreach (var lblock in layOutLine.Blocks)
                                {
                                    // Each block's reference point is the bottom of its line, so
                                    // blocks of different sizes share a common bottom edge.
                                    PointF tOffSET = new PointF(lblock.LayoutLocation.X, (float)layoutTopY + (float)height);
                                    lastOffset = tOffSET;

                                    var style = FontStyle.Regular;

                                    if (lblock is StateBlock brick)
                                    {
                                        if (brick.State.HasFlag(MarkdownParser.eCurrentState.Bold))
                                            style |= FontStyle.Bold;
                                        if (brick.State.HasFlag(MarkdownParser.eCurrentState.Italic))
                                            style |= FontStyle.Italic;
                                        if (brick.State.HasFlag(MarkdownParser.eCurrentState.StrikeThrough))
                                            style |= FontStyle.Strikeout;
                                        if (brick.State.HasFlag(MarkdownParser.eCurrentState.UnderLine))
                                            style |= FontStyle.Underline;
                                        using (var font = new Font(fontFamily, Options.BaseFontSize + brick.FontSize, style, GraphicsUnit.Point))
                                        {
                                            var size = brick.LayoutSize;

                                            var fgcolor = Color.Black;
                                            var bgcolor = Color.Empty;

                                            if (brick.ForeColour != Color.Empty)
                                                fgcolor = brick.ForeColour;
                                            if (brick.BackColour != Color.Empty)
                                                bgcolor = brick.BackColour;
                                            using (var brush = new SolidBrush(fgcolor))
                                            {
                                                var style1 = new StyleComponent();
                                                style1.ForeColor = fgcolor;
                                                style1.FontName = font.Name;
                                                style1.FontSize = font.Size;
                                                style1.FontStyleEnum = font.Style;

                                                // A bullet block draws a filled dot and then its
                                                // text without the + shifted right by a margin, both
                                                // scaled from 100-per-inch units, e.g. at 300 DPI
                                                // the dot is 18 across and the margin 36. The
                                                // continue skips the background fill and the normal
                                                // drawing.
                                                if (brick.Text.StartsWith("+"))
                                                {
                                                    var rad = 6d * (g.DpiX / 100d);
                                                    var topYY = (tOffSET.Y + size.Height / 2d) - rad / 2d;
                                                    var leftXX = 0d;
                                                    var margin = 12d * (g.DpiX / 100d);

                                                    var bulletDescent = font.FontFamily.GetCellDescent(style);

                                                    // Converts the font's cell descent from design
                                                    // units: size × descent ÷ em height × DPI ÷ 100,
                                                    // e.g. 16 points with a quarter-em descent at 300
                                                    // DPI gives 12. Raising the box by the text height
                                                    // less this value puts the baseline, not the bottom
                                                    // of the descenders, on the line's bottom edge.
                                                    float ascent = (float)font.Size * bulletDescent / font.FontFamily.GetEmHeight(style) * ((float)g.DpiX / 100);
                                                    var textSize = g.MeasureString(brick.Text, style1);
                                                    g.FillEllipse(fgcolor,
                                                      new RectangleD(
                                                          tOffSET.X + leftXX,
                                                          topYY - ((float)textSize.Height - ascent),
                                                          rad, rad));

                                                    g.DrawString(brick.Text.Remove(0, 1), style1,
                                                      new RectangleD(tOffSET.X + leftXX + margin, tOffSET.Y - ((float)textSize.Height - ascent),
                                                          size.Width, size.Height));

                                                    continue;
                                                }

                                                // The size measured here, not the size stored by
                                                // Layout, sets both the background box and the
                                                // drawing rectangle.
                                                var bsize = g.MeasureString(brick.Text, style1);

                                                // The background covers the measured text box, from
                                                // its height above the line's bottom edge down to
                                                // that edge.
                                                if (bgcolor != Color.Empty)
                                                {
                                                    using (var bbbrush = new SolidBrush(bgcolor))
                                                    {
                                                        g.FillRectangle(bgcolor, new RectangleD(tOffSET.X, tOffSET.Y - (float)bsize.Height, (float)bsize.Width, (float)bsize.Height));
                                                    }
                                                }

                                                var fDescent = font.FontFamily.GetCellDescent(style);

                                                // Same descent offset as for bullets, but with the
                                                // size divided by 72 and the DPI by 96; the box is
                                                // then raised by the text height less this value.
                                                float fAscent = font.Size / 72f * fDescent / font.FontFamily.GetEmHeight(style) * ((float)g.DpiX / 96);

                                                g.DrawString(brick.Text, style1,
                                                   new RectangleD(
                                                      tOffSET.X,
                                                      tOffSET.Y - ((float)bsize.Height - fAscent),
                                                      bsize.Width,
                                                      (float)Math.Ceiling(bsize.Height)));
                                            }
                                        }
                                    }
                                    else
                                    if (lblock is ImageBlock imageBlock)
                                    {
                                        // The image file is opened from its Source path on every
                                        // render; any failure to open or decode it is swallowed,
                                        // leaving its laid-out space blank, with the image's
                                        // bottom on the line's bottom edge.
                                        try
                                        {
                                            using (var stream = new System.IO.FileStream(imageBlock.Source, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                                                using (var bitmap = (Bitmap)Image.FromStream(stream))
                                                    g.DrawImage(bitmap, imageBlock.LayoutLocation.X, tOffSET.Y - imageBlock.LayoutSize.Height, (double)imageBlock.LayoutSize.Width, (double)imageBlock.LayoutSize.Height);
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }

                                    // Y moves down only here, by the previous line's height when
                                    // it is positive and otherwise by this line's, e.g. a 30-high
                                    // text line followed by a break line moves Y by 30.
                                    if (lblock is NewLineBlock)
                                    {
                                        var temp = layOutLine.LineHeight;
                                        if (i > 0)
                                        {
                                            var line = layOutLines[i - 1];
                                            if (line.LineHeight > 0)
                                            {
                                                temp = line.LineHeight;
                                            }
                                        }
                                        layoutTopY += temp;
                                    }
                                }
                            }
                        }

                        // Every remaining line was handled, so LengthDrawn counts from startIndex
                        // to the end of the layout, whatever length was passed.
                        returnObj.Startindex = startIndex;
                        returnObj.LengthDrawn = layOutLines.Count - startIndex;
                        returnObj.Finished = true;

                        // The height used runs from the top to the bottom edge of the last block
                        // drawn, clamped at 0; with no blocks it is 0.
                        if (theBlocks.Count > 0)
                            returnObj.RenderedSize = new RectangleD(bounds.X, bounds.Y + offset.Y, bounds.Width, Math.Max(0, lastOffset.Y - (bounds.Y + offset.Y)));
                        else
                            returnObj.RenderedSize = new RectangleD(bounds.X, bounds.Y + offset.Y, bounds.Width, 0);

                        return returnObj;
                    }
                }
            }

            // With a null parser nothing is drawn, and the whole bounds are reported as used.
            returnObj.Startindex = startIndex;
            returnObj.LengthDrawn = 0;
            returnObj.Finished = true;
            returnObj.RenderedSize = bounds;

            return returnObj;
        }

        #endregion Methods
    }
}
