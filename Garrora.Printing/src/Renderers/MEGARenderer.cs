using Garrora.Printing.Binding;
using Garrora.Printing.Core;
using Garrora.Printing.Core.Containers;
using Garrora.Printing.Interfaces;
using Garrora.Printing.Parse;
using Garrora.Printing.Shared;
using Garrora.Printing.Shared.Components;
using Garrora.Printing.Shared.Document;
using Garrora.Printing.Shared.Entities;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using static Garrora.Printing.Shared.Entities.TableEntity;
using static Garrora.Printing.Shared.Entity;
using Font = System.Drawing.Font;

namespace Garrora.Printing.Renderers
{
    /// <summary>
    /// One instance draws onto one canvas and keeps that canvas, the render options and the render
    /// mode for its lifetime; every draw method changes that canvas's transform and clip state and
    /// relies on Save and Restore to undo it.
    /// </summary>
    public class MEGARenderer : BaseRenderer, IRenderer, IDisposable
    {
        /// <summary>
        /// The single drawing target; several methods branch on whether it is a GdiGraphicsCanvas
        /// or a PdfGraphicsCanvas because the two compose transforms differently.
        /// </summary>
        private GraphicsCanvas Canvas;
        /// <summary>
        /// Read through PrintMode below, which falls back to Print when this is null; the draw
        /// methods that read RenderOptions.PrintMode directly expect it to be set.
        /// </summary>
        private RenderOptions RenderOptions { get; set; }

        /// <summary>
        /// Outline style for the editor-only frame that DrawFlowContainer draws around a flow
        /// container; only ForeColor is set.
        /// </summary>
        StyleComponent scFlowContainer = new StyleComponent
        {
            ForeColor = System.Drawing.Color.Gray,

        };

        /// <summary>
        /// Used only as a sentinel "previous group" value for the first table row, so that row 0
        /// always compares unequal to its own group value and draws a group header.
        /// </summary>
        internal const string SPEED_OF_LIGHT = "299 792 458 m s−1";

        /// <summary>
        /// Disposal is left entirely to the base class.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// RenderMode defaults to FinalOutput, the mode in which text, formatted text and tables
        /// issue wrap requests and record row breaks for the next page.
        /// </summary>
        public MEGARenderer(GraphicsCanvas g, RenderOptions renderOptions, DocumentOutline document, eRenderMode RenderMode = eRenderMode.FinalOutput) : base(document, g)
        {
            this.RenderOptions = renderOptions;
            Canvas = g;
            // The document scale is read once here and reapplied by ResetTransform before each
            // draw.
            RenderScale = document.DocumentScale;
            this.Document = document;
            this.RenderMode = RenderMode;

            // Hands the canvas a reference back to this renderer, after all fields have been
            // assigned.
            Canvas.SetRenderer(this);
        }

        public override IRenderer GetRenderer()
        {
            return this;
        }

        /// <summary>
        /// Width and Height are in inches; the clip starts at the canvas origin and is converted to
        /// device pixels, so 8.5 × 11 at 300 DPI gives 2550 × 3300.
        /// </summary>
        public void SetClip(float Width, float Height)
        {
            Canvas.SetClip(new RectangleD(0, 0, Width * DPIX, Height * DPIY));
        }

        /// <summary>
        /// Device resolution of the canvas; inch values in entities are multiplied by these to get
        /// pixels, and pixel results are divided by them to get inches back.
        /// </summary>
        public override float DPIX => (float) Canvas.DpiX;
        public override float DPIY => (float) Canvas.DpiY;
        /// <summary>
        /// Returns Print when no options were given.
        /// </summary>
        public ePrintMode PrintMode => RenderOptions != null ? RenderOptions.PrintMode : ePrintMode.Print;

        /// <summary>
        /// Every public draw method calls this so each entity starts from the plain document scale
        /// instead of whatever rotation or translation the previous entity left on the canvas.
        /// </summary>
        private void ResetTransform()
        {
            Canvas.ResetTransform();
            Canvas.ScaleTransform(RenderScale, RenderScale);
        }

        /// <summary>
        /// Maps an entity alignment to a GDI string alignment; any value outside Near, Center and
        /// Far, such as FullJustify, comes back as Near.
        /// </summary>
        StringAlignment GetAlignment(Garrora.Printing.Shared.Entity.eAlignment alignment)
        {
            switch (alignment)
            {
                case Entity.eAlignment.Near:
                    {
                        return StringAlignment.Near;
                    }
                case Entity.eAlignment.Center:
                    {
                        return StringAlignment.Center;
                    }
                case Entity.eAlignment.Far:
                    {
                        return StringAlignment.Far;
                    }
            }
            return StringAlignment.Near;
        }

        /// <summary>
        /// Vertical counterpart of the mapping above, with the same Near fallback for values not
        /// listed.
        /// </summary>
        StringAlignment GetVerticalAlignment(Garrora.Printing.Shared.Entity.eVAlignment alignment)
        {
            switch (alignment)
            {
                case Entity.eVAlignment.Near:
                    {
                        return StringAlignment.Near;
                    }
                case Entity.eVAlignment.Center:
                    {
                        return StringAlignment.Center;
                    }
                case Entity.eVAlignment.Far:
                    {
                        return StringAlignment.Far;
                    }
            }
            return StringAlignment.Near;
        }

        /// <summary>
        /// type 0 reads the item's horizontal alignment and any other value reads its vertical
        /// alignment; both fall back to Near.
        /// </summary>
        System.Drawing.StringAlignment GetAlignment(IText text, int type)
        {
            if (type == 0)
            {
                switch (text.HorizontalAlignment)
                {
                    case Entity.eAlignment.Near:
                        {
                            return StringAlignment.Near;
                        }
                    case Entity.eAlignment.Center:
                        {
                            return StringAlignment.Center;
                        }
                    case Entity.eAlignment.Far:
                        {
                            return StringAlignment.Far;
                        }
                }
            }
            else
            {
                switch (text.VerticalAlignment)
                {
                    case Entity.eVAlignment.Near:
                        {
                            return StringAlignment.Near;
                        }
                    case Entity.eVAlignment.Center:
                        {
                            return StringAlignment.Center;
                        }
                    case Entity.eVAlignment.Far:
                        {
                            return StringAlignment.Far;
                        }
                }
            }
            return StringAlignment.Near;
        }


        /// <summary>
        /// Splits a string's measured height into ascent and descent in the ratio of the font
        /// family's design-unit cell ascent and descent. For example, a measured height of 20px
        /// with cell ascent 1600 and descent 400 gives AScale 0.01, Ascent 16 and Descent 4.
        /// </summary>
        public static TextMetrics GlobalMeasureText(Graphics graphics, string text, Font font)
        {
            // Measuring with a pixel-unit copy makes the size independent of the caller font's
            // unit; the copy is disposed once the metrics are built and the caller's font is left
            // alone.
            using (Font pixelFont = new Font(font.Name, font.Size, font.Style, GraphicsUnit.Pixel))
            {
                SizeF stringSize = graphics.MeasureString(text, pixelFont);

                GraphicsUnit units = graphics.PageUnit;

                int cellAscent = pixelFont.FontFamily.GetCellAscent(pixelFont.Style);
                int cellDescent = pixelFont.FontFamily.GetCellDescent(pixelFont.Style);

                // Pixels per font design unit; this factor turns the integer cell metrics into
                // pixels.
                float ascentScale = stringSize.Height / (cellAscent + cellDescent);

                var metrics = new TextMetrics
                {
                    Width = stringSize.Width,
                    Ascent = cellAscent * ascentScale,
                    Descent = cellDescent * ascentScale,
                    AScale = ascentScale,
                    MesauredSize = stringSize
                };

                return metrics;
            }
        }

        /// <summary>
        /// Result holder for GlobalMeasureText: Width is the measured width, Ascent and Descent
        /// split the measured height, and AScale is the pixels-per-design-unit factor behind that
        /// split.
        /// </summary>
        public class TextMetrics
        {
            public float Width { get; set; }
            public float Ascent { get; set; }
            public float Descent { get; set; }
            public float AScale { get; set; }
            public SizeF MesauredSize { get; set; }
        }

        #region Formatted Text
        /// <summary>
        /// Lays out and draws markdown-style formatted text with the flipper renderer, starting at
        /// the entity's RenderBlockIndexStart so that a continuation page picks up at the right
        /// block. It stores RenderedSize in inches for a flow parent to advance by. Any exception
        /// ends the draw quietly, and the canvas state is restored either way.
        /// </summary>
        public void DrawFormattedString(FormattedTextEntity FormattedTextItem)
        {
            // Resetting before Save means the state Restore returns to is the plain document
            // scale.
            ResetTransform();
            var restore = Canvas.Save();

            try
            {
                // The base font family lives only for this draw and is disposed afterwards.
                using (var baseFamily = new FontFamily(FormattedTextItem.FontName))
                {
                    // Transform gives the entity's device-pixel placement; only its translation is
                    // used, as the top-left of the layout box.
                    var xTransform = Transform(FormattedTextItem);
                    FlowContainerEntity flowContainerParent = null;
                    float flowY = 0f;
                    // By default the layout box is the entity's own resolved size.
                    var absSizeContainer = SizeComponent.ResolveSize(FormattedTextItem);

                    // A flow-container parent supplies the box size instead, and its FlowOffset.Y,
                    // in inches, is how much of that box earlier siblings have filled.
                    if(FormattedTextItem.Parent is FlowContainerEntity)
                    {
                        absSizeContainer = SizeComponent.ResolveSize((FlowContainerEntity)FormattedTextItem.Parent);
                        flowY = ((FlowContainerEntity)FormattedTextItem.Parent).FlowOffset.Y;
                        flowContainerParent = ((FlowContainerEntity)FormattedTextItem.Parent);
                    }

                    float width = absSizeContainer.Size.GetWidth(DPIX);
                    // Inside a flow container, the height available is the container's height
                    // minus the vertical offset already used by earlier siblings.
                    float height = absSizeContainer.Size.GetHeight(DPIY) - flowY*DPIY;


                    var xStart = xTransform.Translation.X;
                    var yStart = xTransform.Translation.Y;


                    var sti = FormattedTextItem.RenderBlockIndexStart;
                    var stl = -1;

                    MEGAFlipperRenderer renderer = new MEGAFlipperRenderer(new FlipperRendererOptions()
                    {
                        BaseFont = FormattedTextItem.FontName,
                        BaseFontSize = FormattedTextItem.FontSize,
                    }, MEGAFlipperRenderer.eRenderContext.Print);

                    // The text is parsed again on every draw, before Layout reads the blocks, so
                    // the blocks always match the current FormattedText.
                    FormattedTextItem.parser.Parse(FormattedTextItem.FormattedText);

                    // Layout and Render get the same box: Layout positions the blocks and Render
                    // draws from block sti, reporting in drawInfo how far it got.
                    renderer.Layout(Canvas, new RectangleD(xStart, yStart, width, height), FormattedTextItem.parser, FormattedTextItem.parser.GetBlocks(), baseFamily, StringFormat.GenericTypographic, default);


                    var drawInfo = renderer.Render(Canvas, FormattedTextItem.parser, new RectangleD(xStart, yStart, width, height), default, sti, stl);

                    // Both pixel dimensions are divided by DPIX to get inches; DrawFlowContainer
                    // adds this height to its flow offset in final output.
                    FormattedTextItem.RenderedSize = new SizeComponent()
                    {
                        Height = Convert.ToSingle(drawInfo.RenderedSize.Height / DPIX),
                        Width = Convert.ToSingle(drawInfo.RenderedSize.Width / DPIX),
                    };

                    // Only final output splits across pages. The resume index is the first block
                    // not drawn, and it is handed to the flow parent when one exists so the whole
                    // container continues.
                    if (drawInfo.Finished == false && RenderMode == eRenderMode.FinalOutput)
                    {
                        if (flowContainerParent != null)
                        {
                            // Example: starting at block 4 and drawing 6 blocks resumes at block
                            // 10.
                            ProcessWrapRequest(flowContainerParent, drawInfo.Startindex + drawInfo.LengthDrawn);
                        }
                        else
                        {
                            ProcessWrapRequest(FormattedTextItem, drawInfo.Startindex + drawInfo.LengthDrawn);
                        }
                    }
                }
            }
            catch (Exception)
            {


                // Any failure while parsing, laying out or rendering drops this item silently; the
                // finally block still restores the canvas.
                return;
            }
            finally
            {
                Canvas.Restore(restore);
            }
        }

        /// <summary>
        /// Breaks paragraphs into rows that fit area.Width, measuring with style f on the canvas,
        /// and returns the rows of all paragraphs in order. Every word keeps a trailing space, so
        /// row lengths include those spaces. An empty paragraph still yields one row holding a
        /// single space.
        /// </summary>
        private List<string> SplitText(string[] text, SizeD area, Garrora.Printing.Shared.Components.StyleComponent f)
        {
            // The mode is shared across paragraphs; Char mode lasts for one word and then returns
            // to Word.
            eWordMode mode = eWordMode.Word;

            List<string> result = new List<string>();


            foreach (var paragraph in text)
            {


                // Words are packed greedily onto lines and measured after each addition. When a
                // single word is wider than the area, the mode switches to per-character breaking
                // for that word.
                var words = paragraph.Split(' ', '\r', '\n');
                // Splitting on ' ', '\r' and '\n' turns runs of separators into empty words, and
                // each of these still adds one space to a row.
                var wordPtr = 0;

                StringBuilder line = new StringBuilder();

                do
                {


                    var word = words[wordPtr];


                    // The first word of a paragraph is placed without being measured; only the
                    // words after it are checked against the width.
                    line.Append(words[wordPtr] + " ");
                    var startPtr = wordPtr + 1;

                    // One pass of this loop can emit several rows, because after an overflow the
                    // word is appended again to the freshly cleared line on the next iteration.
                    while (startPtr < words.Length)
                    {
                        var newWord = words[startPtr] + " ";

                        if (mode == eWordMode.Word)
                        {

                            // Example: with width 100, "aa bb " at 60 and "aa bb cc " at 90 fit,
                            // but adding "dd " reaches 120, so "aa bb cc " is emitted and "dd "
                            // starts the next row.
                            line.Append(newWord);
                            var lineArea = Canvas.MeasureString(line.ToString(), f);

                            if (lineArea.Width > area.Width)
                            {

                                line.Remove(line.Length - newWord.Length, newWord.Length);
                                result.Add(line.ToString());

                                // The word that overflowed is moved back so the next line starts
                                // with it.
                                startPtr--;

                                // The line can only be empty here when a word on its own was wider
                                // than the area; an empty string row has just been added for it,
                                // and the word is then redone character by character.
                                if (line.Length == 0)
                                {
                                    mode = eWordMode.Char;
                                }
                                line.Clear();
                            }
                            startPtr++;

                        }
                        else
                        {
                            // Characters, the word's trailing space included, are appended one at
                            // a time; on overflow the last one is taken back, the row is emitted,
                            // and i-- retries that character on a new row.
                            for (int i = 0; i < newWord.Length; i++)
                            {
                                var c = newWord[i];
                                line.Append(c);
                                var lineArea = Canvas.MeasureString(line.ToString(), f);

                                // A line is always kept at one character or more, so a glyph wider
                                // than the area still makes progress instead of looping.
                                if (lineArea.Width > area.Width && line.Length > 1)
                                {
                                    line.Remove(line.Length - 1, 1);
                                    result.Add(line.ToString());
                                    line.Clear();
                                    i--;
                                }
                            }

                            // The part of a broken word that did not fill a row stays in line and
                            // becomes the start of the next row.
                            mode = eWordMode.Word;

                            startPtr++;

                        }


                    }
                    // The inner loop always runs until startPtr reaches words.Length, so the
                    // do-while runs once per paragraph.
                    wordPtr = startPtr;

                    // The unfinished last row of the paragraph is emitted here; rows emitted
                    // earlier were cleared from line, so nothing is added twice.
                    if (line.Length > 0)
                    {
                        result.Add(line.ToString());

                    }


                } while (wordPtr != words.Length);
            }

            return result;
        }

        private enum eWordMode
        {
            Word,
            Char
        }



        /// <summary>
        /// Draws wrapped rows from the top of area until the characters already drawn reach
        /// info.LengthDrawn, and returns info with TotalLength replaced by the summed row lengths.
        /// info.Startindex is not used to skip rows.
        /// </summary>
        DrawInfo DrawString(string text, RectangleD area, StyleComponent sc, DrawInfo info)
        {
            try
            {
                
                // Paragraphs are split only on "\r\n"; a lone '\n' is left for SplitText, which
                // treats it as a word separator.
                var paragraphs = text.Split(new string[] { "\r\n" }, int.MaxValue, StringSplitOptions.None);
                var rows = SplitText(paragraphs, new SizeD(area.Width, area.Height), sc);


                var srows = rows.ToArray();

                // This total counts SplitText's row strings, trailing spaces included, so it can
                // differ from text.Length.
                info.TotalLength = srows.Sum(o => o.Length);

                double startX = area.X;
                double startY = area.Y;
                int lengthCaret = 0;

                SizeD measured = null;

                foreach (var row in srows)
                {
                    // Blank rows are measured as "X" so they still take one line of height instead
                    // of collapsing.
                    if (!string.IsNullOrWhiteSpace(row))
                    {
                        measured = Canvas.MeasureString(row, sc, new SizeD(area.Width, area.Height));
                    }
                    else
                    {
                        measured = Canvas.MeasureString("X", sc);
                    }
                    // The check comes before drawing, so a row that starts below LengthDrawn is
                    // drawn whole: with LengthDrawn 10 and rows of 6 characters, two rows are
                    // drawn (caret 0 and 6) and the third stops.
                    if (lengthCaret >= info.LengthDrawn)
                    {
                        break;
                    }

                    Canvas.DrawString(row, sc, new RectangleD(startX, startY, area.Width, measured.Height));
                    startY += measured.Height;

                    lengthCaret += (row.Length);

                }
            }
            catch (ArgumentOutOfRangeException aoor)
            {
                // An out-of-range index while splitting or measuring ends the drawing; info is
                // still returned with whatever was set.
                Console.WriteLine(aoor.ToString());
            }

            return info;
        }

        /// <summary>
        /// Draws the wrapped rows of text from character startIndex, stopping before a row would
        /// cross area.Bottom, for cells that continue across pages. The returned DrawInfo carries
        /// the start, the characters drawn, the total row length and the row count, which
        /// InternalDrawSimpleCell uses to decide whether the cell is complete.
        /// </summary>
        private DrawInfo DrawString(string text, RectangleD area, StyleComponent sc, int startIndex)
        {
            DrawInfo drawInfo = new DrawInfo() { TotalLength = text.Length, Startindex = startIndex };

            try
            {


                var paragraphs = text.Split(new string[] { "\r\n" }, int.MaxValue, StringSplitOptions.None);
                var rows = SplitText(paragraphs, new SizeD(area.Width, area.Height), sc);


                var srows = rows.ToArray();

                // As in the other overload, the total is the sum of row lengths, trailing spaces
                // included.
                drawInfo.TotalLength = srows.Sum(o => o.Length);

                var t = text.Length - startIndex;
                string work = string.Empty;


                // A start index at or past the end of the text means nothing is left to draw; the
                // result is reported as finished over the full length.
                if (startIndex < text.Length && t >= 0)
                {
                    work = text.Substring(startIndex, text.Length - startIndex);
                }
                else
                {
                    drawInfo.LengthDrawn = text.Length;
                    drawInfo.Startindex = 0;
                    drawInfo.Finished = true;
                    return drawInfo;
                }

                double startX = area.X;
                double startY = area.Y;
                int lengthCaret = 0;

                SizeD measured = null;
                int skipped = 0;

                // Skipping works in whole rows: with rows of 10 characters and startIndex 15, rows
                // one and two are skipped (0 and 10 are below 15) and drawing resumes at the third
                // row, character 20.
                foreach (var row in srows)
                {
                    if (skipped < startIndex)
                    {
                        skipped += row.Length;
                        continue;
                    }

                    // Blank rows are measured as "X" to keep one line of height; unlike the other
                    // overload, rows are measured here without a layout area.
                    if (!string.IsNullOrWhiteSpace(row))
                    {
                        measured = Canvas.MeasureString(row, sc);
                    }
                    else
                    {
                        measured = Canvas.MeasureString("X", sc);
                    }
                    // The first row after the skip is always drawn, even if it is taller than the
                    // area, since the bottom test comes after drawing.
                    Canvas.DrawString(row, sc, new RectangleD(startX, startY, area.Width, measured.Height));
                    startY += measured.Height;

                    lengthCaret += (row.Length);

                    // Stops before a row would cross the bottom edge. The LengthDrawn that follows
                    // is the resume point for the next page.
                    if (startY + measured.Height > area.Bottom)
                    {
                        break;
                    }

                }

                // Rows is the row count of the whole text, not of this page;
                // InternalDrawSimpleCell reads Rows > 1 as multi-line.
                drawInfo.Rows = srows.Count();
                drawInfo.LengthDrawn = lengthCaret;



            }
            catch (ArgumentOutOfRangeException aoor)
            {
                Console.WriteLine(aoor.ToString());
            }

            return drawInfo;
        }


        #endregion


        #region Normal Text
        /// <summary>
        /// Draws a plain text entity in one of three ways: multi-line with GDI-style wrapping,
        /// multi-line full justification done row by row, or a single line. In final output each
        /// path can hand text that did not fit to the next page through ProcessWrapRequest, using
        /// the flow-container parent when there is one. Border, prefix and suffix are drawn last.
        /// </summary>
        public void DrawString(IText TextItem)
        {
            ResetTransform();
            var restore = Canvas.Save();
            // The style is looked up by class name; a null style draws nothing, and the finally
            // block still restores the canvas.
            StyleComponent currentFont = ResolveStyle(TextItem.ClassName);

            FlowContainerEntity flowContainerParent = null;

            try
            {
                if (currentFont != null)
                {
                    // An invalid font name or size returns before any drawing.
                    if (!currentFont.ValidFontNameAndSize)
                    {
                        return;
                    }

                    var xTransform = Transform(TextItem);
                    var fontFamily = ResolveFont(currentFont);
                    // The text is formatted by its FormatType before any measuring, so wrap
                    // indexes refer to the formatted string.
                    var renderText = GetFormattedValue(TextItem.FormatType, TextItem.Text);

                    /*In designer show designer text instead of underlying property value*/
                    if(TextItem is UDFEntity)
                    {
                        if(RenderOptions.PrintMode == ePrintMode.Editor)
                        {
                            renderText = ((UDFEntity)TextItem).DisplayText;
                        }
                    }

                    try
                    {
                        // When the font family lacks the requested style, nothing is drawn for the
                        // entity.
                        if (fontFamily.IsStyleAvailable(currentFont.FontStyleEnum))
                        {
                            // This font is scaled by the transform scale and is used only for its
                            // line height in the minimum-box check below; drawing goes through
                            // currentFont.
                            using (var f = new Font(fontFamily, currentFont.FontSize * xTransform.Scale, currentFont.FontStyleEnum))
                            {
                                using (var brush = new SolidBrush(currentFont.ForeColor))
                                {
                                    var absSizeContainer = SizeComponent.ResolveSize(TextItem);
                                    

                                    // A flow-container parent supplies the box size and also the
                                    // wrap index to resume from.
                                    if (TextItem.Parent is FlowContainerEntity)
                                    {
                                        flowContainerParent = ((FlowContainerEntity)TextItem.Parent);
                                        absSizeContainer = SizeComponent.ResolveSize((FlowContainerEntity)TextItem.Parent);
                                    }


                                    float width = absSizeContainer.Size.GetWidth(DPIX);
                                    float height = absSizeContainer.Size.GetHeight(DPIY);


                                    var xStart = xTransform.Translation.X;
                                    var yStart = xTransform.Translation.Y;

                                    string str = renderText;
                                    var size = new SizeF(width, height);
                                    var rect = new RectangleF(xStart, yStart, width, height);

                                    // The background is filled only for a colour that is not
                                    // Transparent, not Empty and has non-zero alpha.
                                    if (currentFont.BackColour != System.Drawing.Color.Transparent && currentFont.BackColour != System.Drawing.Color.Empty)
                                    {
                                        if(currentFont.BackColour.A != 0)
                                        {
                                            Canvas.FillRectangle(currentFont, rect.FromRectF());
                                        }
                                    }


                                    if (TextItem.IsMultiLine)
                                    {
                                        if(TextItem.HorizontalAlignment != eAlignment.FullJustify)
                                        {
                                            // NoClip lets glyphs that overhang the box still be
                                            // drawn; Trimming.Word keeps cut-off text at a word
                                            // boundary.
                                            using (var sf = new StringFormat(StringFormat.GenericTypographic)
                                            {
                                                FormatFlags = StringFormatFlags.NoClip,
                                            })
                                            {
                                                bool shouldRender = true;
                                                sf.Alignment = GetAlignment(TextItem.HorizontalAlignment);
                                                sf.LineAlignment = GetAlignment(TextItem, 1);
                                                sf.Trimming = StringTrimming.Word;

                                                string text = str;

                                                if (RenderMode == eRenderMode.FinalOutput)
                                                {
                                                    if (flowContainerParent != null)
                                                    {
                                                        // For example, a wrap index of 200 on a
                                                        // 500-character string leaves 300 characters. An
                                                        // index past the end throws
                                                        // ArgumentOutOfRangeException, which the outer
                                                        // ArgumentException handler catches, so the entity
                                                        // is not drawn.
                                                        var castIndex = flowContainerParent.WrapComponent.WrapItemIndex;
                                                        // In a flow container the text resumes at the
                                                        // parent's wrap index from the previous page.
                                                        text = str.Substring(castIndex, str.Length - castIndex);
                                                    }

                                                    int fc = 0, ll = 0;


                                                    try
                                                    {
                                                        // The box is kept at least one line tall, so
                                                        // measuring always fits a line and the wrap index
                                                        // moves forward.
                                                        if (size.Height < f.Height)
                                                        {
                                                            size.Height = f.Height;
                                                        }

                                                        // fc and ll receive the characters and lines that
                                                        // fit in the box, and they decide the wrap below.
                                                        var result = Canvas.MeasureString(text, currentFont, size.FromSizeF(), out fc, out ll);

                                                        // A wrap is requested only when some but not all of
                                                        // the text fitted. Zero fitted characters would give
                                                        // a wrap index of -1 and make no progress.
                                                        if (fc != text.Length && fc > 0 && ll > 0)
                                                        {
                                                            if (flowContainerParent != null)
                                                            {
                                                                // The index is relative to the full string, since
                                                                // str.Length - text.Length is the starting offset: a
                                                                // start of 200 with 120 characters fitted gives 200
                                                                // + 120 - 1 = 319.
                                                                ProcessWrapRequest(flowContainerParent, str.Length - text.Length + fc - 1);
                                                            }
                                                            else
                                                            {
                                                                // Without a flow parent, text equals str, so fc - 1
                                                                // is already an index into the whole string.
                                                                ProcessWrapRequest(TextItem as Shared.Entity, fc - 1);
                                                            }

                                                        }

                                                        if (flowContainerParent != null)
                                                        {
                                                            // Only a flow child reports its height, in inches,
                                                            // for DrawFlowContainer to advance by.
                                                            TextItem.RenderedSize = new SizeComponent();
                                                            TextItem.RenderedSize.Height = Convert.ToSingle(result.Height / DPIY);
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Any measuring failure skips drawing this item, but
                                                        // the border, prefix and suffix code after it still
                                                        // runs.
                                                        Console.Write("");
                                                        shouldRender = false;


                                                    }


                                                }


                                                try
                                                {
                                                    if (shouldRender)
                                                    {
                                                        // A fixed-size item draws into its box; an
                                                        // auto-sized one is measured without limits and
                                                        // drawn at its natural size from the same top-left.
                                                        if (!TextItem.AutoSize)
                                                        {
                                                            Canvas.DrawString(text, currentFont, rect.FromRectF(), sf);

                                                        }
                                                        else
                                                        {
                                                            if (shouldRender && TextItem.AutoSize)
                                                            {
                                                                var result = Canvas.MeasureString(text, currentFont);
                                                                Canvas.DrawString(text, currentFont, new RectangleD(rect.X, rect.Y, result.Width, result.Height), sf);
                                                            }
                                                        }
                                                    }
                                                }
                                                catch (Exception e)
                                                {

                                                }


                                            }
                                        }
                                        else
                                        {
                                            // Full justification: words split on spaces and line
                                            // feeds are packed greedily into rows measured against
                                            // the box width. Every row but the last is stretched
                                            // by DrawJustifiedLine, and drawing stops with a wrap
                                            // request once a row would overflow the box height.
                                            double startY = xTransform.Translation.Y;
                                            var thussfar = 0.0;

                                            var srows = renderText.Split(' ', '\n');
                                            var rowPtr = 0;

                                            var lastHeight = 0;

                                            var subspace = " ";

                                            do
                                            {
                                                var s = srows[rowPtr];
                                                var innerRowPtr = rowPtr + 1;
                                                var add = false;

                                                // Example: with words A B C D where "A B C" is too
                                                // wide, the index of C is stepped back to B, and
                                                // rowPtr = innerRowPtr + 1 starts the next row at C.
                                                while (innerRowPtr < srows.Length)
                                                {
                                                    var work = s + subspace + srows[innerRowPtr];
                                                    var work2 = Canvas.MeasureString(work, currentFont).Width;
                                                    if (work2 > size.Width)
                                                    {
                                                        innerRowPtr--;
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        s += " " + srows[innerRowPtr];
                                                        innerRowPtr++;
                                                        if (innerRowPtr == srows.Length)
                                                        {
                                                            // add marks that the row took in the last word, so
                                                            // it is the final row; a final row made of a single
                                                            // leftover word never enters this loop and goes
                                                            // through DrawJustifiedLine instead.
                                                            add = true;
                                                        }
                                                    }
                                                }

                                                // Row height is measured without a width limit, so
                                                // it is one line's height for this row.
                                                var rowHeight = Canvas.MeasureString(s, currentFont).Height;



                                                // Justified text is wrapped when the next row would
                                                // overflow. lastHeight actually holds the number of
                                                // characters drawn so far, with the separator after
                                                // each row, and that count is passed as the resume
                                                // index.
                                                if (thussfar + rowHeight > rect.Height)
                                                {
                                                    if (RenderMode == eRenderMode.FinalOutput)
                                                    {
                                                        ProcessWrapRequest(TextItem as Shared.Entity, lastHeight);
                                                    }
                                                    break;
                                                }

                                                lastHeight += s.Length + 1;

                                                // The final row of justified text is drawn ragged;
                                                // only full rows are stretched.
                                                if (add)
                                                {
                                                    Canvas.DrawString(s.TrimEnd(), currentFont, new RectangleD(xTransform.Translation.X, startY, rect.Width, rowHeight));
                                                }
                                                else
                                                {
                                                    DrawJustifiedLine(new RectangleF(xTransform.Translation.X, (float)startY, rect.Width, (float)rowHeight), currentFont, s.TrimEnd());
                                                }
                                                startY += rowHeight;
                                                thussfar += rowHeight;
                                                rowPtr = innerRowPtr + 1;


                                            } while (rowPtr < srows.Length);

                                        }


                                    }
                                    else
                                    {
                                        // Single-line text: measuring inside the box reports how
                                        // many characters fit, which drives the wrap request
                                        // below.
                                        int charactersFitted = 0;
                                        int linesFitted = 0;
                                        var result = Canvas.MeasureString(str, currentFont, size.FromSizeF(), out  charactersFitted, out linesFitted);

                                        if (TextItem.AutoSize)
                                        {
                                            // An auto-sized item is measured again without bounds;
                                            // this unbounded size is only used when the item is
                                            // rotated.
                                            result = Canvas.MeasureString(str, currentFont);
                                        }
                                        else if (charactersFitted != str.Length && RenderMode == eRenderMode.FinalOutput && PrintEngine.ShouldWrap(TextItem as Shared.Entity))
                                        {
                                            // Here the resume index is charactersFitted itself,
                                            // the first character that did not fit, and
                                            // PrintEngine.ShouldWrap must also agree for the item.
                                            ProcessWrapRequest(TextItem as Shared.Entity, charactersFitted);
                                        }
                                        // FitBlackBox lets glyph overhang pass the layout box and
                                        // MeasureTrailingSpaces counts trailing spaces in the
                                        // width, so aligned text matches the measured size.
                                        using (var sf = new StringFormat(StringFormat.GenericTypographic)
                                        {
                                            FormatFlags = StringFormatFlags.FitBlackBox | StringFormatFlags.MeasureTrailingSpaces,
                                        })
                                        {
                                            if (!TextItem.AutoSize)
                                            {
                                                sf.Alignment = this.GetAlignment(TextItem.HorizontalAlignment);
                                                sf.LineAlignment = this.GetVerticalAlignment(TextItem.VerticalAlignment);
                                                Canvas.DrawString(str, currentFont, rect.FromRectF(), sf);
                                            }
                                            else
                                            {
                                                // A rotated auto-sized item uses its measured size
                                                // rounded up; an unrotated one uses the box size
                                                // rounded up.
                                                if (TextItem.Transform.Rotation != 0)
                                                {
                                                    Canvas.DrawString(str, currentFont, new RectangleD(rect.X, rect.Y, Math.Ceiling(result.Width), Math.Ceiling(result.Height)), sf);
                                                }
                                                else
                                                {
                                                    Canvas.DrawString(str, currentFont, new RectangleD(rect.X, rect.Y, Math.Ceiling(rect.Width), Math.Ceiling(rect.Height)), sf);
                                                }

                                            }
                                        }
                                    }

                                    // Borders are drawn after the text, so they sit on top of it,
                                    // and they are sized to the full box.
                                    ApplyBorder(xTransform, size, currentFont);

                                    // The prefix is drawn just left of the box, ending at its left
                                    // edge, at its measured width; a prefix made only of
                                    // whitespace is measured but not drawn.
                                    if(!string.IsNullOrEmpty(currentFont.Prefix))
                                    {
                                        var rr = Canvas.MeasureString(currentFont.Prefix, currentFont);
                                        if(!string.IsNullOrWhiteSpace(currentFont.Prefix))
                                        {
                                            Canvas.DrawString(currentFont.Prefix, currentFont, new RectangleD(rect.X - rr.Width, rect.Y, rr.Width, rect.Height));
                                        }
                                    }

                                    // The suffix is drawn just right of the box, starting at its
                                    // right edge.
                                    if (!string.IsNullOrWhiteSpace(currentFont.Suffix))
                                    {
                                        var rr = Canvas.MeasureString(currentFont.Suffix, currentFont);
                                        if (!string.IsNullOrWhiteSpace(currentFont.Suffix))
                                        {
                                            Canvas.DrawString(currentFont.Suffix, currentFont, new RectangleD(rect.X + rect.Width, rect.Y, rr.Width, rect.Height));
                                        }
                                    }
                                }
                            }
                        }
                        return;
                    }
                    catch (ArgumentException ae)
                    {
                        // An ArgumentException from font creation or from the wrap-index substring
                        // ends this item's draw; because it is caught here, the caller can go on
                        // to other entities.
                        Console.WriteLine(ae.ToString());
                        return;
                    }
                }
            }
            finally
            {
                Canvas.Restore(restore);
            }
        }

        /// <summary>
        /// Draws one row of justified text: words are measured one by one, the width left over is
        /// shared between the gaps, and each word is drawn at its running x. Underline and
        /// strikeout are drawn by hand across the whole row from WPF typeface metrics, so the line
        /// does not break between words.
        /// </summary>
        private void DrawJustifiedLine(RectangleF rect, StyleComponent style, string text)
        {
            // The typeface is built from the font name alone, so its metrics are those of the
            // normal style and weight.
            var typeface = new System.Windows.Media.Typeface(style.FontName);
            double underlineThickness = typeface.UnderlineThickness;
            double underlinePosition = typeface.UnderlinePosition;
            double strikethroughThickness = typeface.StrikethroughThickness;
            double strikethroughPositon = typeface.StrikethroughPosition;

            // Splitting on single spaces means double spaces give empty words of zero width, and
            // each of these still counts as a gap.
            var srows = text.Split(' ');
            var rWidth = new double[srows.Length];

            double totalLineWidth = 0;
            double maxLineHeight = 0;



            // Each word's width is kept in rWidth for positioning, and their sum is what the row
            // width is compared against.
            for (int i = 0; i < srows.Length; i++)
            {
                var measured = this.Canvas.MeasureString(srows[i], style);
                rWidth[i] = measured.Width;
                totalLineWidth += rWidth[i];
                if (measured.Height > maxLineHeight)
                {
                    maxLineHeight = measured.Height;
                }
            }

            // The baseline and the underline or strikethrough metrics are WPF em-relative values,
            // scaled by font size divided by 0.25.
            var baseline = rect.Top + style.FontSize * (float)typeface.FontFamily.Baseline / 0.25f;
            var isUnderline = style.FontStyleEnum.HasFlag(FontStyle.Underline);
            var isStrikeout = style.FontStyleEnum.HasFlag(FontStyle.Strikeout);
            var font = style.FontStyleEnum;

            if (!isUnderline)
            {
                font = font & ~FontStyle.Underline;
            }

            if (!isStrikeout)
            {
                font = font & ~FontStyle.Strikeout;
            }

            if (isUnderline)
            {
                var strokeWidth = style.FontSize * underlineThickness / 0.25;
                var vOffset = style.FontSize * Math.Abs(underlinePosition) / 0.25;
                // The underline sits below the baseline by the absolute underline position, scaled
                // the same way as the baseline.
                var yPoint = baseline + vOffset;

                this.Canvas.DrawLine(style.ForeColor, strokeWidth, rect.Left, yPoint, rect.Right, yPoint);
            }

            if (isStrikeout)
            {
                var strokeWidth = style.FontSize * (double)strikethroughThickness / 0.25;
                var vOffset = style.FontSize * (double)Math.Abs(strikethroughPositon) / 0.25;
                // The strikethrough sits above the baseline by the absolute strikethrough
                // position.
                var yPoint = baseline - vOffset;

                this.Canvas.DrawLine(style.ForeColor, strokeWidth, rect.Left, yPoint, rect.Right, yPoint);
            }

            // The width left over is spread evenly over the gaps between words. For example, 3
            // words of total width 240 in a 300px row give gaps of (300-240)/2 = 30px.
            var spaceLength = rect.Width - totalLineWidth;
            var str = Canvas is GdiGraphicsCanvas ? " " : " ";
            var ssize = this.Canvas.MeasureString(str, style);

            var maxv = srows.Length - 1;

            // With one word the leftover is not divided, so the lone word's box reaches the right
            // edge and the word is drawn at the left.
            if (srows.Length > 1)
            {
                spaceLength = spaceLength / maxv;
            }

            double startX = rect.Left;
            double startY = rect.Top;

            // The style is cloned so that setting the font style flags does not change the shared
            // style returned by ResolveStyle.
            var cCaretFont = (StyleComponent)style.Clone();
            cCaretFont.FontStyleEnum = font;

            for (int i = 0; i < srows.Length; i++)
            {
                // Each word's box is its own width plus one gap, so the last word starts at the
                // row width minus its own width and ends flush right: widths 80, 80, 80 in 300
                // start at 0, 110 and 220.
                var layoutRectangle = new RectangleD(startX, startY, rWidth[i] + spaceLength, rect.Height);
                this.Canvas.DrawString(srows[i], cCaretFont, layoutRectangle, StringFormat.GenericTypographic);
                startX += rWidth[i] + spaceLength;
            }
        }

        /// <summary>
        /// Draws a standalone line in one of two modes chosen by ExplicitEnd; the style's ForeColor
        /// and LineWidth decide the stroke through the canvas.
        /// </summary>
        public void DrawLine(ILine Line)
        {
            ResetTransform();
            var restore = Canvas.Save();
            try
            {
                var start = System.Drawing.PointF.Empty;
                var end = System.Drawing.PointF.Empty;



                //CONVENTION: IF EXPLITICT END IS SET THEN IT TREATS THIS AS A START END OTHERWISE IS MIGHT BE A TABLE BINDING DEFINITION. REALLY DIFFERENT THINGS!
                if (Line.ExplicitEnd == false)
                {
                    /*This means its part of a template or table row list, and its simply a row indicator. Line bridges the columns in the design time*/
                    var sc = SizeComponent.ResolveSize(Line);
                    var xTransform = Transform(Line);


                    // The translation is multiplied by the scale again here, and the line runs
                    // horizontally for the resolved width, which is also scaled.
                    start.X = xTransform.Translation.X * xTransform.Scale;
                    start.Y = xTransform.Translation.Y * xTransform.Scale;

                    end.X = start.X + (sc.Size.GetWidth(DPIX) * xTransform.Scale);
                    end.Y = start.Y;
                }
                else
                {
                    // With an explicit end, Transform holds the start and Size holds the end
                    // point, both in inches and both absolute: Size 3 × 1 at 100 DPI ends at (300,
                    // 100).
                    start.X = Line.Transform.X * DPIX;
                    start.Y = Line.Transform.Y * DPIY;
                    end.X = Line.Size.Width * DPIX;
                    end.Y = Line.Size.Height * DPIY;
                }

                var style = ResolveStyle(Line.ClassName);

                using (var pen = new Pen(style.ForeColor, style.LineWidth * (DPIX / 100.0f)))
                {
                    Canvas.DrawLine(style, start.FromPointF(), end.FromPointF());
                    return;
                }
            }
            finally
            {
                Canvas.Restore(restore);
            }

        }

        /// <summary>
        /// Each of the four points is converted from inches with its own Scale and passed to the
        /// canvas in order Point1 to Point4, with the style giving colour and width.
        /// </summary>
        public void DrawBezier(IBezier LineItem)
        {
            ResetTransform();
            var restore = Canvas.Save();
            try
            {
                var start = System.Drawing.PointF.Empty;
                var end = System.Drawing.PointF.Empty;
                var end2 = System.Drawing.PointF.Empty;
                var end3 = System.Drawing.PointF.Empty;


                start.X = LineItem.Point1.GetX(DPIX) * LineItem.Point1.Scale;
                start.Y = LineItem.Point1.GetY(DPIY) * LineItem.Point1.Scale;

                end.X = LineItem.Point2.GetX(DPIX) * LineItem.Point2.Scale;
                end.Y = LineItem.Point2.GetY(DPIY) * LineItem.Point2.Scale;

                end2.X = LineItem.Point3.GetX(DPIX) * LineItem.Point3.Scale;
                end2.Y = LineItem.Point3.GetY(DPIY) * LineItem.Point3.Scale;


                end3.X = LineItem.Point4.GetX(DPIX) * LineItem.Point4.Scale;
                end3.Y = LineItem.Point4.GetY(DPIY) * LineItem.Point4.Scale;

                var style = ResolveStyle(LineItem.ClassName);

                using (var pen = new Pen(style.ForeColor, style.LineWidth * (DPIX / 100.0f)))
                {
                    Canvas.DrawBezier(style, start.FromPointF(), end.FromPointF(), end2.FromPointF(), end3.FromPointF());
                    return;
                }
            }
            finally
            {
                Canvas.Restore(restore);
            }

        }
        #endregion

        #region Outlines and rendering...
        /// <summary>
        /// Draws each enabled border side as a separate line along the edge of the box at (X, Y).
        /// Width is multiplied by DPIX / 100, so a width of 2 at 300 DPI strokes 6 pixels. A style
        /// can list more than one border for the same side, and each is drawn.
        /// </summary>
        internal void ApplyBorder(float X, float Y, System.Drawing.SizeF size, StyleComponent style)
        {
            // The Any check only avoids the loop when no border is enabled.
            if (style.Border.Any(o => o.Enabled))
            {
                foreach (var b in style.Border)
                {
                    if(b.Enabled)
                    {
                        switch (b.Location)
                        {
                            case Border.eBorderLocation.Top:
                                Canvas.DrawLine(b.Colour, b.Width * (DPIX / 100.0f), b.DashStyle, b.CustomDashPattern, X, Y, X + size.Width, Y);
                                break;
                            case Border.eBorderLocation.Left:
                                Canvas.DrawLine(b.Colour, b.Width * (DPIX / 100.0f), b.DashStyle, b.CustomDashPattern, X, Y, X, Y + size.Height);
                                break;
                            case Border.eBorderLocation.Right:
                                Canvas.DrawLine(b.Colour, b.Width * (DPIX / 100.0f), b.DashStyle, b.CustomDashPattern, X + size.Width, Y, X + size.Width, Y + size.Height);
                                break;
                            case Border.eBorderLocation.Bottom:
                                Canvas.DrawLine(b.Colour, b.Width * (DPIX / 100.0f), b.DashStyle, b.CustomDashPattern, X, Y + size.Height, X + size.Width, Y + size.Height);
                                break;
                        }
                    }
                    
                }
            }
        }

        internal void ApplyBorder(Garrora.Printing.Shared.Transform transform, SizeF size, StyleComponent style)
        {
            ApplyBorder(transform.Translation.X, transform.Translation.Y, size, style);
        }

        /// <summary>
        /// Builds the outline of bounds with corners of the given radius in device pixels. Each arc
        /// box is a square of side 2 × radius set in a corner: for radius 10 on a box from x 0 to
        /// 100, the top-right arc box starts at x 80.
        /// </summary>
        private AbstractPath RoundedRect(RectangleD bounds, double radius)
        {
            double diameter = radius * 2.0;
            SizeD size = new SizeD(diameter, diameter);
            RectangleD arc = new RectangleD(bounds.X, bounds.Y, size.Width, size.Height);
            AbstractPath path = new AbstractPath();

            // A zero radius gives a plain rectangle. Otherwise four quarter arcs are added
            // clockwise from the top-left, and the path joins them with straight edges.
            if (radius == 0.0)
            {
                path.AddRectangle(bounds);
                return path;
            }

            // top left arc  
            path.AddArc(arc, 180, 90);

            // top right arc  
            arc.X = bounds.Right - diameter;
            // Angles follow the GDI convention of degrees clockwise from the positive x axis, so
            // 270 to 360 is the top-right quarter and 180 to 270 the top-left.
            path.AddArc(arc, 270, 90);

            // bottom right arc  
            arc.Y = bounds.Bottom - diameter;
            path.AddArc(arc, 0, 90);

            // bottom left arc 
            arc.X = bounds.Left;
            path.AddArc(arc, 90, 90);

            return path;
        }

        /// <summary>
        /// Draws a rectangle entity. Rounded corners are filled and stroked as one path, while
        /// square corners get an optional fill, an optional outline and the style's borders. Sizes
        /// come from the resolved size scaled by the transform.
        /// </summary>
        public void DrawRectangle(IRectangle RectangleItem)
        {
            ResetTransform();
            var restore = Canvas.Save();
            try
            {
                var xTransform = Transform(RectangleItem);
                var cExplicitSize = SizeComponent.ResolveSize(RectangleItem);

                var style = ResolveStyle(RectangleItem.ClassName);

                using (var pen = new Pen(style.ForeColor, style.LineWidth * (DPIX / 100.0f)))
                {
                    // Border[0] is read without a count check, so the style must hold at least one
                    // border entry.
                    if(style.Border[0].Enabled)
                    {
                        pen.DashStyle = style.Border[0].DashStyle;
                    }

                    var width = cExplicitSize.Size.GetWidth(DPIX);
                    var height = cExplicitSize.Size.GetHeight(DPIY);

                    var startX = xTransform.Translation.X;
                    var startY = xTransform.Translation.Y;


                    if (RectangleItem.CornerRadius > 0)
                    {
                        // CornerRadius is in inches and is converted with DPIX; the rounded path
                        // gets no separate border pass.
                        var path = RoundedRect(new RectangleD(startX, startY, width * xTransform.Scale, height * xTransform.Scale), RectangleItem.CornerRadius * DPIX);
                        Canvas.FillPath(style, path);
                        Canvas.DrawPath(style, path);

                    }
                    else
                    {
                        // A fill needs a back colour given in hex with non-zero alpha that is
                        // neither Transparent nor Empty.
                        if(!string.IsNullOrEmpty(style.BackColourHex))
                        {
                            if(style.BackColour.A != 0)
                            {
                                using (var b = new SolidBrush(!String.IsNullOrEmpty(style.BackColourHex) ? style.BackColour : System.Drawing.Color.Transparent))
                                {
                                    if (b.Color != System.Drawing.Color.Transparent && b.Color != System.Drawing.Color.Empty)
                                    {
                                        Canvas.FillRectangle(style, new System.Drawing.RectangleF(startX, startY, width * xTransform.Scale, height * xTransform.Scale).FromRectF());

                                    }

                                }
                            }
                        }

                        // The outline needs a fore colour given in hex with non-zero alpha that is
                        // neither Transparent nor Empty.
                        if(!string.IsNullOrEmpty(style.ForeColourHex) && style.ForeColor != System.Drawing.Color.Transparent  && style.ForeColor != System.Drawing.Color.Empty)
                        {
                            if(style.ForeColor.A != 0)
                            {
                                Canvas.DrawRectangle(style, new System.Drawing.RectangleF(startX, startY, width * xTransform.Scale, height * xTransform.Scale).FromRectF());
                            }
                        }
                        

                        ApplyBorder(xTransform, new SizeF(width * xTransform.Scale, height * xTransform.Scale), style);

                    }
                }
            }
            finally
            {
                Canvas.Restore(restore);
            }
        }


        /// <summary>
        /// Works out the size a row template needs for row Index. The template is deep-copied so
        /// that binding values into its tags never changes the shared template, and Index -1 skips
        /// binding. The bound copy is returned through activeRow so the caller draws exactly what
        /// was measured.
        /// </summary>
        private SizeD CalculateRowTemaplteHeight(TableEntity table, ComponentTemplate rowTemplate, TemplateListBinder Binder, int Index, float DefaultRowHeight, out ComponentTemplate activeRow, out System.Drawing.RectangleF bounds)
        {
            var activeTemplate = ObjctCopy.Copy(rowTemplate);
            if (Index > -1)
            {
                PrintEngine.ReplaceTags(activeTemplate.Entities, Binder, Index, RenderMode);
            }

            // Bounds come back in design units and are converted with DPIX on both axes.
            bounds = BaseRenderer.GetBounds(activeTemplate.Entities);

            System.Drawing.RectangleF rcbounds = new System.Drawing.RectangleF(TransformComponent.ToPixel(bounds.X, DPIX), TransformComponent.ToPixel(bounds.Y, DPIX), TransformComponent.ToPixel(bounds.Width, DPIX), TransformComponent.ToPixel(bounds.Height, DPIX));
            var ocostartx = bounds.X;

            var startX = bounds.X;

            activeRow = activeTemplate;
            /*Calculate height requirements checking for text*/
            double accumulatedRowHgt = rcbounds.Height;

            foreach (var s in activeTemplate.Entities)
            {
                if (s is IHasTransform hasTx)
                {
                    // cX and cY are the item's offsets in pixels from the template's top-left
                    // corner.
                    var cX = TransformComponent.ToPixel(hasTx.Transform.X, DPIX) - rcbounds.X;
                    var cY = TransformComponent.ToPixel(hasTx.Transform.Y, DPIX) - rcbounds.Y;

                    if (s is TextEntity text)
                    {
                        var cStyle = ResolveStyle(text.ClassName);
                        

                        using (var brush = new SolidBrush(cStyle.ForeColor))
                        {
                            var sf = new StringFormat();
                            sf.LineAlignment = StringAlignment.Near;
                            sf.Alignment = StringAlignment.Near;


                            // The text is first measured without bounds, then measured again
                            // inside that size to get the height it occupies there.
                            var rect = Canvas.MeasureString(text.Text, cStyle);

                            var drawArea = new System.Drawing.RectangleF(cX, cY, (float)rect.Width, (float)rect.Height);
                            int chatactersFitted, linesFitted;

                            var drawRectEx = Canvas.MeasureString(text.Text, cStyle, new System.Drawing.SizeF(drawArea.Width, drawArea.Height).FromSizeF(), out chatactersFitted,  out linesFitted);

                            // A text item whose measured bottom passes the template bounds makes
                            // the row taller, so it can grow to fit wrapped text.
                            if (drawArea.Y + drawRectEx.Height > TransformComponent.ToPixel(bounds.Bottom, DPIX))
                            {
                                accumulatedRowHgt = drawArea.Y + drawRectEx.Height;
                            }

                        }

                    }

                }
            }


            // Width is the template's bounds width in pixels; height is the grown row height in
            // pixels.
            return new SizeD(bounds.Width * DPIX, accumulatedRowHgt);
        }


        /// <summary>
        /// Returns the height in pixels that row Index needs: the tallest of DefaultRowHeight and
        /// every column's measured content plus row and cell padding. Formatted text is measured by
        /// the flipper renderer, and converted strings and plain values by the canvas; images from
        /// converters do not count.
        /// </summary>
        private double CalculateMaxRowHeight(TableEntity table, TemplateListBinder Binder, int Index, StyleComponent currentFont, float DefaultRowHeight)
        {
            double maxHeight = DefaultRowHeight;

            var rowStyle = ResolveStyle(table.RowClass);

            
            // Row-level padding plus border offsets, added to each cell's measured height.
            var padding = rowStyle.GetCombinedPaddingBorderOffsets(DPIX);


            var cPadding = new Padding();
            foreach(var column in table.Columns)
            {
                if (!string.IsNullOrEmpty(column.CellClass))
                {
                    var cellStyle = ResolveStyle(column.CellClass);
                    if(cellStyle != null)
                    {
                        cPadding = cellStyle.GetCombinedPaddingBorderOffsets(DPIX);
                    }
                }

                Console.WriteLine($"{ cPadding.Left} { cPadding.Top} { cPadding.Right} { cPadding.Bottom}");


                // The value is read through the binder by property name for this row, with the
                // table passed along.
                var value = Binder.GetValue(column.PropertyName, Index, table);


                var hasParser = false;
                
                // Columns declared as FormattedText are always measured with the flipper renderer.
                if(column.FormatType == PrintEngine.eFormatType.FormattedText)
                {
                    hasParser = true;
                }

                // A column ending in "_Formatted" falls back to the matching "_PlainText" property
                // when empty. That value is then measured as formatted text.
                if(column.PropertyName.EndsWith("_Formatted"))
                {
                    if(string.IsNullOrEmpty(value?.ToString()) == true)
                    {
                        value = table.TableBinder.GetValue(column.PropertyName.Replace("_Formatted", "_PlainText"), Index, table);
                        hasParser = true;
                    }
                }

                if (hasParser)
                {
                    if (value != null)
                    {
                        var renderer = new MEGAFlipperRenderer(new FlipperRendererOptions()
                        {
                            BaseFont = rowStyle.FontName,
                            BaseFontSize = rowStyle.FontSize,
                        }, MEGAFlipperRenderer.eRenderContext.Print);

                        var parser = new MarkdownParser();
                        parser.Parse(value.ToString());

                        // Formatted cells are measured by the same flipper renderer that draws
                        // them, at the column's width rounded down. Cell and row padding are
                        // added, so the height reserved matches the height drawn.
                        var renderedHeight = renderer.CalculateSize(Canvas, parser, (int)Math.Floor(column.CalculatedWidth)) + cPadding.Top + cPadding.Bottom + padding.Top + padding.Bottom;

                        if (renderedHeight > maxHeight)
                        {
                            maxHeight = renderedHeight;
                        }
                    }
                }
                else
                {
                    // The row's bound object is passed to the value converter alongside the value.
                    var t = Binder.GetObject(Index);
                    SizeF area = new SizeF(column.CalculatedWidth, DefaultRowHeight);

                    var charactersFitted = 0;
                    var linesFitted = 0;

                    if (value != null)
                    {
                        if(column.ValueConvert != null)
                        {
                            // A converter can turn the value into a string, which is measured in
                            // the column width, or into a bitmap, which is skipped; any other
                            // converted type also adds nothing.
                            var cValue = column.ValueConvert.GetConvertedValue(value, t, Document);

                            if(cValue is string)
                            {
                                var bounds = Canvas.MeasureString(cValue.ToString(), currentFont, area.FromSizeF(), out charactersFitted, out linesFitted);

                                var areaneeded = new SizeD(bounds.Width, bounds.Height + cPadding.Top + cPadding.Bottom + padding.Top + padding.Bottom);
                                if (areaneeded.Height > maxHeight)
                                {
                                    // For example, with DefaultRowHeight 20, three fitted lines
                                    // and 8 pixels of padding, the height is at least 68.
                                    maxHeight = Math.Max(areaneeded.Height, DefaultRowHeight * linesFitted + cPadding.Top + cPadding.Bottom + padding.Top + padding.Bottom);
                                }
                            }
                            else if (cValue is System.Drawing.Bitmap)
                            {
                                continue;
                            }

                            continue;
                        }

                        var svalue = GetFormattedValue(column.FormatType, value);

                        if (!string.IsNullOrWhiteSpace(svalue))
                        {
                            // The row's horizontal padding is taken off the column width before
                            // wrapping, so the rows split here match the narrower drawing area.
                            var testRect = new SizeD(area.Width - padding.Horizontal, area.Height);


                            var paragraphs = svalue.Split(new string[] { "\r\n" }, int.MaxValue, StringSplitOptions.None);
                            var rows = SplitText(paragraphs, testRect, currentFont);


                            double szLong = 0;
                            // Multi-line text gets line spacing × row count, because a single GDI
                            // measurement of wrapped text can differ from how SplitText broke the
                            // lines.
                            if (rows.Count > 1)
                            {
                                var checkIsFirstRowEmpty = string.IsNullOrWhiteSpace(rows[0]) == true;

                                var font = ResolveFont(currentFont);
                                var lineSpacing = font.GetLineSpacing(currentFont.FontStyleEnum);
                                var emsize = font.GetEmHeight(currentFont.FontStyleEnum);

                                float dpitopt = 72;
                                // Converts design line spacing (font units) into device pixels:
                                // spacing × pointSize / 72 / emHeight × DPI. For example, spacing
                                // 2355, em 2048, 10pt and 96 DPI give about 15.3px per line.
                                var lineSpacingInPixels = lineSpacing * (currentFont.FontSize / dpitopt / emsize) * DPIX;

                                szLong = lineSpacingInPixels * rows.Count;
                            }
                            else
                            {
                                // A single row is measured once inside the test area.
                                szLong = Canvas.MeasureString(svalue, currentFont, testRect).Height;
                            }

                            

                            // Vertical cell and row padding are both added on top of the text
                            // height.
                            var renderedHeightCartesian = cPadding.Vertical + padding.Vertical;
                            SizeD cartesian = new SizeD(area.Width, szLong + renderedHeightCartesian);

                            if (cartesian.Height > maxHeight)
                            {
                                maxHeight = cartesian.Height;
                            }

                        }
                    }
                }

            }
            return maxHeight;
        }

        /// <summary>
        /// Draws the container's background, editor outline and border, then renders its children
        /// one after another along FlowOffset. It advances FlowOffset by each child's height in
        /// vertical flow or width in horizontal flow. The children's own draw methods read that
        /// same FlowOffset and the container's wrap index, so the offset, FlowIndex and Parent are
        /// set before each child renders. Overflow hands the remaining children to the next page.
        /// </summary>
        public void DrawFlowContainer(FlowContainerEntity FlowContainer)
        {
            // The container's own drawing sits between Save and Restore before any child is drawn;
            // each child's draw method then resets the transform for itself.
            var restore = Canvas.Save();
            ResetTransform();
            var xTransform = Transform(FlowContainer);
            var currentFont = ResolveStyle(FlowContainer.ClassName);
            var cExplicitSize = SizeComponent.ResolveSize(FlowContainer);

            try
            {
                using (var pen = new Pen(currentFont.ForeColor, currentFont.LineWidth * (DPIX / 100.0f)))
                {
                    // Here only Transparent skips the fill; an Empty back colour is still filled.
                    if (currentFont.BackColour != System.Drawing.Color.Transparent)
                    {
                        using (var b = new SolidBrush(!String.IsNullOrEmpty(currentFont.BackColourHex) ? currentFont.BackColour : System.Drawing.Color.Transparent))
                        {
                            Canvas.FillRectangle(currentFont, new System.Drawing.RectangleF(xTransform.Translation.X, xTransform.Translation.Y, cExplicitSize.Size.GetWidth(DPIX) * xTransform.Scale, cExplicitSize.Size.GetHeight(DPIY) * xTransform.Scale).FromRectF());
                        }
                    }

                    // The gray editor outline shows the container's extent when designing.
                    if(RenderOptions.PrintMode == ePrintMode.Editor)
                    {
                        Canvas.DrawRectangle(scFlowContainer, new RectangleD(xTransform.Translation.X, xTransform.Translation.Y, cExplicitSize.Size.GetWidth(DPIX) * xTransform.Scale, cExplicitSize.Size.GetHeight(DPIY) * xTransform.Scale));
                    }

                    ApplyBorder(xTransform, new SizeF(cExplicitSize.Size.GetWidth(DPIX) * xTransform.Scale, cExplicitSize.Size.GetHeight(DPIY) * xTransform.Scale), currentFont);
                }
            }
            finally
            {
                Canvas.Restore(restore);
            }

            // counter counts every child handled, visible or not, and becomes the wrap index for
            // the next page.
            var counter = 0;
            bool isLast = false;
            foreach (var c in FlowContainer.Children)
            {
                // IndexOf is used to decide the last child, so this loop is quadratic in the
                // number of children.
                isLast = FlowContainer.Children.IndexOf(c) == FlowContainer.Children.Count-1;
                if (c is IHasTransform hasTransform)
                {
                    // Children are laid out relative to the running flow offset, and their
                    // translation then follows the parent. The last child may be pinned instead to
                    // the container's bottom edge, measured with its own height.
                    hasTransform.Transform.X = FlowContainer.FlowOffset.X + hasTransform.Transform.X;
                    // Y is replaced by the running offset, while the X line above adds the offset
                    // to the child's own X in place.
                    hasTransform.Transform.Y = FlowContainer.FlowOffset.Y;
                    hasTransform.Transform.TranslationUseage = eTransformUseage.UseParent;

                    if (isLast && FlowContainer.PushLastItemToExtent)
                    {
                        // Example: a container at Y 1 that is 9 inches tall, with a 0.5-inch
                        // child, pins the child at 9.5.
                        hasTransform.Transform.Y = FlowContainer.Transform.Y + FlowContainer.Size.Height - SizeComponent.ResolveSize(c).Size.Height;
                        hasTransform.Transform.TranslationUseage = eTransformUseage.Explicit;
                    }

                }

                // FlowIndex records the position of the child about to be drawn.
                FlowContainer.FlowIndex = FlowContainer.Children.IndexOf(c);

                // Parent is set before rendering because DrawString, DrawFormattedString and
                // DrawTable check for a flow-container parent to pick their box and resume index.
                c.Parent = FlowContainer;




                if (c.Visible)
                {
                    // Nested children are drawn after the child by RenderFlowChildren and do not
                    // move the flow offset.
                    c.Render(this);

                    foreach(var dd in c.Children)
                    {
                        RenderFlowChildren(dd);
                    }

                    if (c is IHasSize hasSize)
                    {
                        // Vertical flow moves down by each child's rendered height in final
                        // output, falling back to its design height when none was rendered. The
                        // editor uses design heights because no layout with data has been done
                        // there.
                        if (FlowContainer.Direction == FlowContainerEntity.eFlowDirection.Vertical)
                        {
                            if(c is TableEntity)
                            {
                                if(this.RenderOptions.PrintMode == ePrintMode.Editor)
                                {
                                    FlowContainer.FlowOffset.Y += ((TableEntity)c).HeaderHeight + ((TableEntity)c).DefaultRowHeight + FlowContainer.ItemSpacing;
                                }
                                else
                                {
                                    // In print, DrawTable has set RenderedSize to the header plus
                                    // the rows actually drawn on this page, in inches.
                                    FlowContainer.FlowOffset.Y += ((TableEntity)c).RenderedSize.Height + FlowContainer.ItemSpacing;
                                }
                                
                            }
                            else
                            {
                                if (c is TextEntity)
                                {
                                    if(this.RenderOptions.PrintMode == ePrintMode.Editor)
                                    {
                                        FlowContainer.FlowOffset.Y += hasSize.Size.Height + FlowContainer.ItemSpacing;
                                    }
                                    else
                                    {
                                        // A text child with no RenderedSize advances by its design
                                        // height instead.
                                        if(((TextEntity)c).RenderedSize != null)
                                        {
                                            FlowContainer.FlowOffset.Y += ((TextEntity)c).RenderedSize.Height + FlowContainer.ItemSpacing;
                                        }
                                        else
                                        {
                                            FlowContainer.FlowOffset.Y += hasSize.Size.Height + FlowContainer.ItemSpacing;
                                        }
                                       
                                    }

                                }
                                else
                                {
                                    if(c is FormattedTextEntity)
                                    {
                                        if (this.RenderOptions.PrintMode == ePrintMode.Editor)
                                        {
                                            FlowContainer.FlowOffset.Y += hasSize.Size.Height + FlowContainer.ItemSpacing;
                                        }
                                        else
                                        {
                                            if (((FormattedTextEntity)c).RenderedSize != null)
                                            {
                                                FlowContainer.FlowOffset.Y += ((FormattedTextEntity)c).RenderedSize.Height + FlowContainer.ItemSpacing;
                                            }
                                            else
                                            {
                                                FlowContainer.FlowOffset.Y += hasSize.Size.Height + FlowContainer.ItemSpacing;
                                            }

                                        }
                                    }
                                    else
                                    {
                                        // Any other sized child advances by its design height plus
                                        // spacing.
                                        FlowContainer.FlowOffset.Y += hasSize.Size.Height + FlowContainer.ItemSpacing;
                                    }
                                }
                                
                            }
                           

                        }
                        else
                        {
                            // Horizontal flow wraps to a new line when the next item would pass
                            // the width. When the new line would pass the height, the rest is sent
                            // to the next page, resuming at the following child.
                            FlowContainer.FlowOffset.X += hasSize.Size.Width + FlowContainer.ItemSpacingHorizontal;

                            // Example: width 6, item width 2 and spacing 0.5. After the first item
                            // X is 2.5 and 2.5 + 2.5 fits; after the second X is 5 and 5 + 2.5
                            // passes 6, so the flow wraps. The current child's width stands in for
                            // the next one's.
                            if (FlowContainer.FlowOffset.X + hasSize.Size.Width + FlowContainer.ItemSpacingHorizontal > cExplicitSize.Size.Width)
                            {
                                FlowContainer.FlowOffset.X = 0;
                                FlowContainer.FlowOffset.Y += hasSize.Size.Height + FlowContainer.ItemSpacing;

                                if (FlowContainer.FlowOffset.Y + hasSize.Size.Height > cExplicitSize.Size.Height)
                                {
                                    FlowContainer.FlowOffset.X = 0;
                                    // The index passed is the child after this one; returning
                                    // skips counter++ and the rest of the children.
                                    ProcessWrapRequest(FlowContainer, counter + 1);
                                    return;
                                }

                            }

                        }
                    }

                }
                counter++;

                // Once the offset passes the container height and children remain, a wrap is
                // requested at the next child index so they continue on the next page.
                if (FlowContainer.FlowOffset.Y > cExplicitSize.Size.Height)
                {
                    if (FlowContainer.Finished == false)
                    {
                        if(!isLast)
                        {
                            /*There is stuff to print to the next page*/
                            FlowContainer.FlowIndex = counter;
                            ProcessWrapRequest(FlowContainer, counter);
                        }
                    }
                }

                if (FlowContainer.Finished)
                {
                    return;
                }
            }

        }

        /// <summary>
        /// Depth-first: each entity is drawn before its children.
        /// </summary>
        private void RenderFlowChildren(Shared.Entity current)
        {
            current.Render(this);
            foreach (var sc in current.Children)
            {
                RenderFlowChildren(sc);
            }
        }

        /// <summary>
        /// Returns an empty string for any table and column.
        /// </summary>
        public string SummaryFormatter(TableEntity table, TableColumnDefinition col)
        {
            return ("");
        }

       

        /// <summary>
        /// Draws one summary row at CurrentRowY for the given group and moves CurrentRowY and
        /// RowHeightAccumulator down by its height. Values come from table.CalculatedSummaryItems,
        /// and the row is one line of the summary style tall plus padding.
        /// </summary>
        private void DrawSummary(TableEntity table, int rowIndex, float XStart, ref double CurrentRowY, ref double RowHeightAccumulator, SizeContainer sizeContainer, Garrora.Printing.Shared.Transform transform, string group)
        {
            var sc = ResolveStyle(table.SummaryRowClass);
            var p = sc.GetCombinedPaddingBorderOffsets(DPIX);

            var pl = p.Left;
            var pt = p.Top;
            var pr = p.Right;
            var pb = p.Bottom;

            var testsize = Canvas.MeasureString("X", sc);
            // Example: "X" 14 pixels tall with 3 pixels of padding top and bottom gives a 20-pixel
            // row, and tx = Y + 10 - 7 = Y + 3.
            var rowHeight = testsize.Height + pt + pb;
            var tx = CurrentRowY + (rowHeight / 2.0) - testsize.Height / 2.0;

            #region ROW BORDERS
            if (table.HasSummary)
            {
                // Background and border are drawn only when HasSummary is set; the values below
                // are drawn regardless for columns that have a summary type.
                var rect = new RectangleF(XStart, (float)CurrentRowY, (float)sizeContainer.Size.GetWidth(DPIX) * transform.Scale, (float)rowHeight * transform.Scale);
                if (sc.BackColour != System.Drawing.Color.Empty)
                {
                    using (var bb = new SolidBrush(sc.BackColour))
                    {
                        Canvas.FillRectangle(sc, rect.FromRectF());
                    }
                }

                ApplyBorder(XStart, (float)CurrentRowY, new SizeF(rect.Width, (float)rowHeight), sc);
            }
            #endregion

            foreach (var col in table.Columns)
            {


                if (col.SummaryType != TableColumnDefinition.eSummaryType.None)
                {
                    // Items are matched by property name and group, so each group's totals are
                    // drawn under that group.
                    var cSummItem = table.CalculatedSummaryItems.Find(o => o.PropertyName == col.PropertyName && o.Group == group);

                    if (cSummItem != null)
                    {
                        var sr = new RectangleD(col.CalculatedLeft, tx, col.CalculatedWidth, rowHeight);

                        using (var sf = new StringFormat(StringFormat.GenericTypographic)
                        {
                        })
                        {
                            sf.Alignment = GetAlignment(col.CellHorizontalAlignment);
                            sf.LineAlignment = GetVerticalAlignment(col.CellVerticalAlignment);

                            string outString = cSummItem.SummaryValue;

                            // For plain-text columns with a mask, the stored value is parsed as a
                            // decimal and formatted through the mask; if parsing fails, the stored
                            // text is drawn as it is.
                            if (col.FormatType == PrintEngine.eFormatType.PlainText && col.FormatMask != null)
                            {
                                decimal result;
                                if (decimal.TryParse(cSummItem.SummaryValue, out result))
                                {
                                    IFormattable formattableResult = result;
                                    outString = col.FormatMask.GetFormattedValue(formattableResult);
                                }

                            }

                            Canvas.DrawString(outString, sc, sr, sf);
                        }
                    }
                }
            }

            CurrentRowY += rowHeight;
            RowHeightAccumulator += rowHeight;
        }

        /// <summary>
        /// OK lets the caller go on with the row; Break tells it to stop filling this page.
        /// </summary>
        private enum eDrawRowResultState
        {
            OK,
            Break
        }

        /// <summary>
        /// When grouping is on and row rowIndex starts a new group, this closes the old group's
        /// summary and draws a group row holding the new value. currentGroup returns the row's
        /// group value as text, and didDrawGroupRow tells DrawTable whether to repeat the header.
        /// </summary>
        private eDrawRowResultState DrawGroupRow(TableEntity table, double tabledataHeight, int rowIndex, float XStart, ref double CurrentRowY, ref double RowHeightAccumulator, SizeContainer sizeContainer, Garrora.Printing.Shared.Transform transform, out string currentGroup, out bool didDrawGroupRow)
        {
            currentGroup = "";
            didDrawGroupRow = false;
            if (table.HasGroup == true)
            {
                // The previous row's group value decides whether a new group starts. For row 0
                // there is no previous row, so a constant sentinel string is used instead; it
                // differs from any real group value, which makes the first row always open a
                // group.
                var t = rowIndex > 0 ? table.TableBinder.GetValue(table.GroupByPropertyName, rowIndex - 1, null) : MEGARenderer.SPEED_OF_LIGHT;
                var t2 = table.TableBinder.GetValue(table.GroupByPropertyName, rowIndex, null);

                // A null group value on either row skips grouping for this row and leaves
                // currentGroup empty.
                if (t2 != null && t != null)
                {
                    currentGroup = t2.ToString();
                    if (t2.ToString() != t.ToString())
                    {
                        var sc = ResolveStyle(table.GroupRowClass);
                        var p = sc.GetCombinedPaddingBorderOffsets(DPIX);

                        var pl = p.Left;
                        var pt = p.Top;
                        var pr = p.Right;
                        var pb = p.Bottom;

                        var testsize = Canvas.MeasureString("X", sc);
                        // The group row is one line of the group style tall plus vertical padding.
                        var rowHeight = testsize.Height + pt + pb;

                        var maxV = Math.Ceiling(tabledataHeight);
                        var actualAvail = maxV - RowHeightAccumulator;

                        // The header allowance counts whenever ShowHeader is set, in device
                        // pixels.
                        var hdrSize = table.ShowHeader == true ? table.HeaderHeight * DPIY : 0;

                        // The group row plus a repeated header must both fit in what is left of
                        // the data area. If they do not, Break is returned before anything is
                        // drawn, so the group starts on the next page together with its header.
                        if (rowHeight + hdrSize > actualAvail)
                        {
                            return eDrawRowResultState.Break;
                        }

                        // Summaries are drawn when a group ends, which is when the next group
                        // begins. They are tagged with the previous row's group value. The final
                        // group's summary is drawn by DrawTable once all rows are consumed.
                        if (rowIndex > 0 && table.HasSummary == true)
                        {
                            DrawSummary(table, rowIndex, XStart, ref CurrentRowY, ref RowHeightAccumulator, sizeContainer, transform, t.ToString());
                        }

                        didDrawGroupRow = true;

                        var rect = new RectangleF(XStart, (float)CurrentRowY, (float)sizeContainer.Size.GetWidth(DPIX) * transform.Scale, (float)rowHeight * transform.Scale);
                        if (sc.BackColour != System.Drawing.Color.Empty)
                        {
                            using (var bb = new SolidBrush(sc.BackColour))
                            {
                                Canvas.FillRectangle(sc, rect.FromRectF());
                            }
                        }

                        using (var brush = new SolidBrush(sc.ForeColor))
                        {
                            var startY = rowHeight / 2.0 - testsize.Height / 2.0;

                            
                            using (var sf = new StringFormat(StringFormat.GenericTypographic)
                            {
                            })
                            {
                                sf.LineAlignment = StringAlignment.Center;
                                // The group value is drawn vertically centred in the row
                                // rectangle.
                                Canvas.DrawString(t2.ToString(), sc, rect.FromRectF(), sf);
                            }
                            
                        }

                        ApplyBorder(XStart, (float)CurrentRowY, new SizeF(rect.Width, (float)rowHeight), sc);

                        // Both the row position and the height used on the page grow by the group
                        // row's height.
                        CurrentRowY += (float)rowHeight;
                        RowHeightAccumulator += (float)rowHeight;
                    }
                }
            }
            return eDrawRowResultState.OK;
        }

        /// <summary>
        /// Draws one row-template entity at the row's position, then its children with the same
        /// offsets. x adds the table's translation, the entity's own X in pixels, the X of the
        /// transform it resolves to when that belongs to another entity, and CurrentX for
        /// horizontal row flow. y adds the entity's own Y to CurrentRowY.
        /// </summary>
        private void RenderComponent(Shared.Entity e, Garrora.Printing.Shared.Transform transform, double CurrentRowY, double CurrentX)
        {
            if (e is IHasTransform)
            {
                var hasTransform = (IHasTransform)e;
                var ptr = TransformComponent.ResolveTranform(hasTransform);

                var compOffset = TransformComponent.ToPixel(hasTransform.Transform.X, DPIX);

                // Only X gets the resolved transform's offset; Y uses the entity's own value.
                if (ptr.TransformFrom != e)
                {
                    compOffset += TransformComponent.ToPixel(ptr.Transform.X, DPIX);
                }

                var xStart = transform.Translation.X + compOffset + (float)CurrentX;
                var yStart = (float)CurrentRowY + TransformComponent.ToPixel(hasTransform.Transform.Y, DPIX);


                if (e is TextEntity)
                {
                    TextEntity textEntity = (TextEntity)e;
                    var sc = ResolveStyle(textEntity.ClassName);


                    var size = SizeComponent.ResolveSize(textEntity);

                    var width = size.Size.GetWidth(DPIX);
                    var height = size.Size.GetHeight(DPIY);

                    var rc = new System.Drawing.RectangleF(xStart, yStart, width, height);

                    if (!sc.BackColour.IsEmpty && sc.BackColour != System.Drawing.Color.Transparent)
                    {
                        Canvas.FillRectangle(sc, rc.FromRectF());
                    }


                    using (var brush = new SolidBrush(sc.ForeColor))
                    {
                        if (textEntity.IsMultiLine)
                        {
                            // The line break is appended to the entity's own Text and stays there,
                            // so later draws of the same object find it already ending in "\r\n".
                            if (!textEntity.Text.EndsWith("\r\n"))
                            {
                                textEntity.Text += "\r\n";
                            }

                            if (textEntity.HorizontalAlignment != eAlignment.FullJustify)
                            {
                                using (var sf = new StringFormat(StringFormat.GenericTypographic)
                                {
                                })
                                {
                                    bool shouldRender = true;
                                    sf.Alignment = GetAlignment(textEntity, 0);
                                    sf.LineAlignment = GetAlignment(textEntity, 1);

                                    sf.Trimming = StringTrimming.Word;

                                    // LineLimit shows only whole lines that fit; NoClip lets their
                                    // glyphs overhang the box.
                                    sf.FormatFlags = StringFormatFlags.LineLimit | StringFormatFlags.NoClip;

                                    try
                                    {

                                        if (shouldRender)
                                        {
                                            Canvas.DrawString(textEntity.Text, sc, rc.FromRectF(), sf);
                                        }
                                    }
                                    catch (Exception e2)
                                    {

                                    }
                                }
                            }
                            else
                            {
                                // Same greedy row packing as in DrawString(IText), but with no
                                // height limit and no wrap request, so all rows are drawn.
                                var startY = yStart;
                                var thussfar = 0.0;

                                var srows = textEntity.Text.Split(' ', '\n');
                                var rowPtr = 0;

                                var lastHeight = 0;

                                do
                                {
                                    var s = srows[rowPtr];
                                    var innerRowPtr = rowPtr + 1;
                                    var add = false;

                                    while(innerRowPtr < srows.Length)
                                    {
                                        var work = s + " " + srows[innerRowPtr];
                                        var work2 = Canvas.MeasureString(work, sc).Width;
                                        if (work2 > rc.Width)
                                        {
                                            innerRowPtr--;
                                            break;
                                        }
                                        else
                                        {
                                            s = s + " " + srows[innerRowPtr];
                                            innerRowPtr++;
                                            if(innerRowPtr == srows.Length)
                                            {
                                                add = true;
                                            }
                                        }
                                    }

                                    var height2 = (float)Canvas.MeasureString(s, sc).Height;

                                    lastHeight += s.Length;

                                    if(add)
                                    {
                                        // The final row is drawn at a point, without a box, so it
                                        // is not stretched.
                                        Canvas.DrawString(s.TrimEnd(), sc, xStart, startY);
                                    }
                                    else
                                    {
                                        DrawJustifiedLine(new RectangleF(xStart, startY, rc.Width, height2), sc, s.TrimEnd());
                                    }

                                    startY += height2;
                                    thussfar += height2;

                                    rowPtr = innerRowPtr + 1;

                                } while (rowPtr < srows.Length);
                            }


                        }
                        else
                        {
                            using (var sf = new StringFormat(StringFormat.GenericTypographic)
                            {
                            })
                            {
                                sf.Alignment = GetAlignment(textEntity, 0);
                                sf.LineAlignment = GetAlignment(textEntity, 1);
                                // NoWrap keeps single-line text on one line even when it is wider
                                // than the box.
                                sf.FormatFlags |= StringFormatFlags.NoWrap;

                                using (var f = new Font(sc.FontName, sc.FontSize, sc.FontStyleEnum))
                                {
                                    if (textEntity.AutoSize)
                                    {
                                        var size2 = Canvas.MeasureString(textEntity.Text, sc);
                                        var rc2 = new System.Drawing.RectangleF(xStart, yStart, (float)size2.Width, (float)size2.Height);
                                        Canvas.DrawString(textEntity.Text, sc, rc2.FromRectF(), sf);

                                    }
                                    else
                                    {
                                        Canvas.DrawString(textEntity.Text, sc, rc.FromRectF(), sf);
                                    }
                                }
                            }

                        }

                        // Every text template item gets the style's borders around its design box.
                        ApplyBorder(xStart, yStart, new SizeF(width, height), sc);
                    }
                }
                else if (e is FormattedTextEntity)
                {
                    FormattedTextEntity formattedTextEntity = (FormattedTextEntity)e;
                    DrawRowTemplateFormattedString(xStart, yStart, formattedTextEntity);
                }
                else if (e is RectangleEntity)
                {
                    RectangleEntity rectangleEntity = (RectangleEntity)e;
                    DrawRowTemplateRectangle(xStart, yStart, rectangleEntity);
                }
                else if (e is ImageEntity)
                {
                    ImageEntity imageEntity = (ImageEntity)e;

                    // An image with a reference or inline data is drawn; an empty one only shows a
                    // placeholder, and only in the editor.
                    if (!string.IsNullOrEmpty(imageEntity.ImageRef) || imageEntity.ImageData != null)
                    {
                        DrawRowTemplateImage(xStart, yStart, imageEntity);
                    }
                    else
                    {
                        if (this.RenderOptions.PrintMode == ePrintMode.Editor)
                        {
                            var cExplicitSize = SizeComponent.ResolveSize(imageEntity);

                            Canvas.DrawRectangle(System.Drawing.Color.Gray, 1, xStart, yStart, cExplicitSize.Size.GetWidth(DPIX), cExplicitSize.Size.GetHeight(DPIY));

                            // The placeholder text is the bound property name, or "Unbound" when
                            // there is none.
                            var displayText = string.IsNullOrWhiteSpace(imageEntity.PropertyName) ? "Unbound" : imageEntity.PropertyName;

                            Canvas.DrawString(displayText, System.Drawing.Color.Gray, "Arial", 8, FontStyle.Regular, xStart, yStart);

                        }
                    }
                }
                else if (e is LineEntity)
                {
                    LineEntity lineEntity = (LineEntity)e;
                    DrawRowTemplateLine(lineEntity, new System.Drawing.PointF(xStart, yStart));
                }
                else if (e is GridEntity)
                {
                    GridEntity gridEntity = (GridEntity)e;
                    DrawRowTemplateGrid(gridEntity, new System.Drawing.PointF(xStart, yStart));
                }

            }

            (from b in e.Children select b).ToList().ForEach(o =>
            {
                // The child list is copied before iterating, and each child is drawn with the
                // parent's row offsets.
                RenderComponent(o, transform, CurrentRowY, CurrentX);
            });
        }

        /// <summary>
        /// Row-template version of DrawFormattedString: it draws at the given point in the entity's
        /// own size and sets RenderedSize in inches, but has no flow parent, requests no wrap and
        /// catches no exceptions.
        /// </summary>
        private void DrawRowTemplateFormattedString(float renderX, float renderY, FormattedTextEntity FormattedTextItem)
        {

            var restore = Canvas.Save();
            try
            {
                using (var baseFamily = new FontFamily(FormattedTextItem.FontName))
                {

                    float width = SizeComponent.ResolveSize(FormattedTextItem).Size.GetWidth(DPIX);
                    float height = SizeComponent.ResolveSize(FormattedTextItem).Size.GetHeight(DPIY);


                    var sti = FormattedTextItem.RenderBlockIndexStart;
                    var stl = -1;

                    MEGAFlipperRenderer renderer = new MEGAFlipperRenderer(new FlipperRendererOptions()
                    {
                        BaseFont = FormattedTextItem.FontName,
                        BaseFontSize = FormattedTextItem.FontSize,
                    }, MEGAFlipperRenderer.eRenderContext.Print);

                    FormattedTextItem.parser.Parse(FormattedTextItem.FormattedText);

                    renderer.Layout(Canvas, new RectangleD(renderX, renderY, width, height), FormattedTextItem.parser, FormattedTextItem.parser.GetBlocks(), baseFamily, StringFormat.GenericTypographic, default);


                    var drawInfo = renderer.Render(Canvas, FormattedTextItem.parser, new RectangleD(renderX, renderY, width, height), default, sti, stl);

                    FormattedTextItem.RenderedSize = new SizeComponent()
                    {
                        Height = Convert.ToSingle(drawInfo.RenderedSize.Height / DPIX),
                        Width = Convert.ToSingle(drawInfo.RenderedSize.Width / DPIX),
                    };
                }
            }
            finally
            {
                Canvas.Restore(restore);
            }

        }

        /// <summary>
        /// Draws the header when ShowHeader is set and records every column's CalculatedLeft and
        /// CalculatedWidth for the rows. Each column block takes a share of the table width, each
        /// band level inside it is drawn as a strip, and each band's columns are drawn under it
        /// with their labels. CurrentRowY then moves down by the full header height. With
        /// ShowHeader off nothing is drawn and column positions keep their previous values.
        /// </summary>
        private void DrawTableHeaderRow(TableEntity table, float colX, ref double CurrentRowY, float overallTableWidth, float tableColumnHeaderHeightDC, Garrora.Printing.Shared.Transform transform, StyleComponent Style)
        {
            if (table.ShowHeader == true)
            {
                foreach (var block in table.ColumnBlocks)
                {
                    // Block widths are percentages of the table width, and band widths are
                    // percentages of their block. For example, a 50% block of an 800px table with
                    // a 25% band gives a 100px band.
                    var cw = overallTableWidth / 100.0f * block.Width;
                    var blockstartY = (float)CurrentRowY;

                    if (block.Bands.Count > 0)
                    {
                        float startY = blockstartY;

                        for (var bandLevel = 0; bandLevel < block.Bands.Count; bandLevel++)
                        {
                            var startX = colX;

                            
                            // bi keeps 25 pixels when a level has no bands, so startY still moves
                            // down by that amount for the level.
                            var bi = 25.0f;

                            var bands = block.GetBandsByLevel(bandLevel);

                            foreach (var b in bands)
                            {
                                var bw = cw / 100.0f * b.Width;

                                // Band height is a percentage of the header height in inches,
                                // converted to device pixels.
                                bi = ((float)table.HeaderHeight / 100.0f * b.Height * DPIY);

                                var bstyle = ResolveStyle(b.Class);
                                // A band without a class that resolves uses the table's style.
                                if (bstyle == null) { bstyle = Style; }


                                using (var font = new Font(ResolveFont(bstyle), bstyle.FontSize * transform.Scale, bstyle.FontStyleEnum))
                                {
                                    using (var brush = new SolidBrush(bstyle.ForeColor))
                                    {

                                        if (bstyle.BackColour != System.Drawing.Color.Transparent)
                                        {
                                            if (!bstyle.BackColour.IsEmpty)
                                            {
                                                if(bstyle.BackColour.A != 0)
                                                {
                                                    using (var bb = new SolidBrush(bstyle.BackColour))
                                                    {
                                                        Canvas.FillRectangle(bstyle, new System.Drawing.RectangleF(startX, startY, bw * transform.Scale, bi).FromRectF());
                                                    }
                                                }
                                                
                                            }
                                        }


                                        ApplyBorder(new Garrora.Printing.Shared.Transform() { Translation = new Core.Vector2f(startX, startY) }, new SizeF(bw * transform.Scale, bi), bstyle);



                                        StringFormat sf = new StringFormat(StringFormat.GenericTypographic);
                                        if (b.HAlignment == eAlignment.Center)
                                        {
                                            sf.Alignment = StringAlignment.Center;
                                        }
                                        else if (b.HAlignment == eAlignment.Far)
                                        {
                                            sf.Alignment = StringAlignment.Far;
                                        }

                                        if (b.VAlignment == eAlignment.Center)
                                        {
                                            sf.LineAlignment = StringAlignment.Center;
                                        }
                                        else if (b.VAlignment == eAlignment.Far)
                                        {
                                            sf.LineAlignment = StringAlignment.Far;
                                        }

                                        var hRect = new System.Drawing.RectangleF(startX, startY, bw * transform.Scale, bi);
                                        // The caption is clipped to its band so long text cannot
                                        // spill into neighbouring bands.
                                        Canvas.SetClip(hRect.FromRectF());
                                        Canvas.DrawString(b.Caption, bstyle, hRect.FromRectF(), sf);
                                        Canvas.ResetClip();

                                    }


                                }

                                var bStartX = startX;
                                startX += bw;

                                // thussfar is the bottom of the band, where the header cells of
                                // its columns begin.
                                var thussfar = startY + bi;

                                if (b.Columns.Count > 0)
                                {
                                    foreach (var h in b.Columns)
                                    {
                                        // Column widths are percentages of their band's width.
                                        var hw = bw / 100 * h.Width;
                                        var style = ResolveStyle(h.Class);
                                        if (style == null)
                                        {
                                            style = Style;
                                        }

                                        using (var font = new Font(ResolveFont(style), style.FontSize * transform.Scale, style.FontStyleEnum))
                                        {
                                            using (var brush = new SolidBrush(style.ForeColor))
                                            {
                                                // Column labels fill the header space left below the
                                                // bands of this block.
                                                var headerHeight = blockstartY + tableColumnHeaderHeightDC - thussfar;

                                                if (style.BackColour != System.Drawing.Color.Transparent)
                                                {
                                                    if (!style.BackColour.IsEmpty)
                                                    {
                                                        if (style.BackColour.A != 0)
                                                        {
                                                            using (var bb = new SolidBrush(style.BackColour))
                                                            {

                                                                Canvas.FillRectangle(style, new System.Drawing.RectangleF(bStartX, thussfar, hw * transform.Scale, headerHeight).FromRectF());
                                                            }
                                                        }
                                                        
                                                    }
                                                }

                                                ApplyBorder(new Garrora.Printing.Shared.Transform() { Translation = new Core.Vector2f(bStartX, thussfar) }, new SizeF(hw * transform.Scale, headerHeight), style);

                                                if (RenderOptions.PrintMode == ePrintMode.Editor)
                                                {
                                                    if (h == table.EditorSelectedColumn)
                                                    {
                                                        Canvas.FillRectangle(scTableHeaderHightlights, new RectangleD(bStartX, thussfar, hw * transform.Scale, headerHeight));
                                                    }
                                                }

                                                foreach (var label in h.Labels)
                                                {

                                                    var text = label.Text;

                                                    // A label written as a tag is resolved through the
                                                    // table's binder with row index -1; if that gives
                                                    // null, the tag text itself is shown.
                                                    if (PrintEngine.IsTag(label.Text))
                                                    {
                                                        if (table.TableBinder != null)
                                                        {
                                                            text = table.TableBinder.GetValue(text, -1, table)?.ToString() ?? text;
                                                        }
                                                    }


                                                    using (StringFormat sf = new StringFormat(StringFormat.GenericTypographic))
                                                    {
                                                        if (label.HorizontalAlignment == eAlignment.Center)
                                                        {
                                                            sf.Alignment = StringAlignment.Center;
                                                        }
                                                        else if (label.HorizontalAlignment == eAlignment.Far)
                                                        {
                                                            sf.Alignment = StringAlignment.Far;
                                                        }

                                                        if (label.VerticalAlignment == eVAlignment.Center)
                                                        {
                                                            sf.LineAlignment = StringAlignment.Center;
                                                        }
                                                        else if (label.VerticalAlignment == eVAlignment.Far)
                                                        {
                                                            sf.LineAlignment = StringAlignment.Far;
                                                        }


                                                        var rect = new System.Drawing.RectangleF(bStartX, thussfar, headerHeight, hw);
                                                        var xCenter = bStartX + (rect.Width / 2.0f);
                                                        var yCenter = thussfar + (rect.Height / 2.0f);





                                                        // xNCenter and yNCenter are the centre of the
                                                        // column's header cell, the pivot for rotated
                                                        // labels.
                                                        var xNCenter = bStartX + (hw / 2.0f);
                                                        var yNCenter = thussfar + (headerHeight / 2.0f);

                                                        var tp = style.GetCombinedPaddingBorderOffsets(DPIX);
                                                        var pl = tp.Left;
                                                        var pt = tp.Top;
                                                        var pr = tp.Right;
                                                        var pb = tp.Bottom;


                                                        var xTextCenter = Canvas.MeasureString(text, style).Width / 2.0f;
                                                        var yTextCenter = Canvas.MeasureString(text, style).Height / 2.0f;

                                                        var offset = 5f * (DPIX / 100f);

                                                        // The state is saved before any rotation, so each
                                                        // label starts from the same transform and one
                                                        // label's rotation does not carry over to the next.
                                                        var cmemnto = Canvas.Save();
                                                        if (label.Transform.Rotation != 0)
                                                        {
                                                            var debugMode = false;

                                                            if (Canvas is GdiGraphicsCanvas canvas)
                                                            {

                                                                if (debugMode)
                                                                {
                                                                    Canvas.FillEllipse(Color.Red, new RectangleD(xNCenter, yNCenter, offset, offset));
                                                                }
                                                                // GDI and PDF rotate about the label's centre in
                                                                // opposite translate orders and with different
                                                                // rectangle mappings. The two branches are kept
                                                                // separate for that reason.
                                                                Canvas.TranslateTransform(-xNCenter, -yNCenter);
                                                                if (debugMode)
                                                                {
                                                                    Canvas.FillEllipse(Color.Blue, new RectangleD(xNCenter, yNCenter, offset, offset));
                                                                }
                                                                Canvas.RotateTransform((float)label.Transform.Rotation, true);
                                                                Canvas.TranslateTransform(xNCenter, yNCenter);

                                                                // Width and height are swapped so the label runs
                                                                // along the rotated cell; the origin is given in the
                                                                // rotated coordinates that follow from the
                                                                // translate-rotate-translate sequence.
                                                                var xxc = new RectangleD(-yNCenter - headerHeight / 2, xNCenter - hw / 2.0f, headerHeight, hw);

                                                                Canvas.DrawString(text, style, xxc, sf);
                                                                if (debugMode)
                                                                {
                                                                    Canvas.DrawRectangle(Color.Red, 1, xxc.X, xxc.Y, xxc.Width, xxc.Height);
                                                                }
                                                            }
                                                            else if (Canvas is PdfGraphicsCanvas canvas2)
                                                            {
                                                                // For PDF the box is centred on the cell centre with
                                                                // width and height swapped, and the rotation is
                                                                // applied about that centre.
                                                                var xc = new RectangleD(xNCenter - headerHeight / 2, yNCenter - hw / 2.0f, headerHeight, hw);

                                                                Canvas.TranslateTransform(xNCenter, yNCenter);
                                                                Canvas.RotateTransform((float)label.Transform.Rotation, false);
                                                                Canvas.TranslateTransform(-xNCenter, -yNCenter);

                                                                Canvas.DrawString(text, style, xc, sf);
                                                                if (debugMode)
                                                                {
                                                                    Canvas.DrawRectangle(Color.Red, 1, xc.X, xc.Y, xc.Width, xc.Height);
                                                                }
                                                            }


                                                        }
                                                        else
                                                        {
                                                            // Unrotated labels are drawn inside the cell minus
                                                            // the style's padding on every side.
                                                            var xx = bStartX + pl;
                                                            var yy = thussfar + pt;
                                                            var cw2 = hw - pl - pr;
                                                            var ch2 = headerHeight - pt - pb;

                                                            var rect2 = new System.Drawing.RectangleF(xx, yy, cw2, ch2);

                                                            Canvas.DrawString(text, style, rect2.FromRectF(), sf);

                                                        }

                                                        // ResetTransform followed by Restore brings the
                                                        // canvas back to the state saved before the label.
                                                        Canvas.ResetTransform();
                                                        Canvas.Restore(cmemnto);
                                                    }

                                                }

                                                
                                            }

                                        }

                                        // Each header pass records column positions and widths.
                                        // Rows use them afterwards, so the header must be laid out
                                        // before any row is drawn.
                                        h.CalculatedLeft = bStartX;
                                        // CalculatedLeft is the running pixel position and
                                        // CalculatedWidth is scaled by the transform, and rows lay
                                        // out cells from these directly.
                                        h.CalculatedWidth = hw * transform.Scale;
                                        bStartX += hw * transform.Scale;
                                    }
                                }
                            }

                            startY = startY + bi;
                        }
                    }

                    colX += cw;

                }

                // The header always takes its full height here, whatever the bands and columns add
                // up to.
                CurrentRowY += tableColumnHeaderHeightDC;
            }
        }

        /// <summary>
        /// Draws a table: background, header, then rows from the binder until the data area is
        /// full, followed by summaries, post-render callbacks and a wrap request for rows that
        /// remain. In the editor it draws a template preview, bound rows or a demo row instead. It
        /// sets RenderedSize for a flow parent and keeps each page's row range in
        /// Document.TableIndexes.
        /// </summary>
        public void DrawTable(TableEntity table)
        {
            ResetTransform();
            var restore = Canvas.Save();

            try
            {
                FlowContainerEntity flowParent = null;

                var xTransform = Transform(table);
                var currentFont = ResolveStyle(table.ClassName);

                using (var pen = new Pen(currentFont.ForeColor, currentFont.LineWidth * (DPIX / 100.0f)))
                {
                    var sizeContainer = SizeComponent.ResolveSize(table);


                    // Inside a flow container the table's height comes from the parent in print,
                    // or from one header plus one default row in the editor, while its width stays
                    // its own.
                    if (table.Parent is FlowContainerEntity)
                    {
                        flowParent = (FlowContainerEntity)table.Parent;
                        var actualSizeFromParent = SizeComponent.ResolveSize((FlowContainerEntity)table.Parent);

                        if (this.RenderOptions.PrintMode == ePrintMode.Editor)
                        {
                            /*Do some extra things to size container to show presentation content*/

                            sizeContainer = new SizeContainer() { Size = new SizeComponent() { Height = table.HeaderHeight + table.DefaultRowHeight, Width = sizeContainer.Size.Width } };
                        }
                        else
                        {
                            sizeContainer = new SizeContainer() { Size = new SizeComponent() { Height = actualSizeFromParent.Size.Height, Width = sizeContainer.Size.Width } };
                        }

                    }


                    // RenderedSize is reset on every call, so a flow parent never reads a height
                    // from an earlier page.
                    table.RenderedSize = new SizeComponent();

                    if (this.RenderOptions.PrintMode == ePrintMode.Print)
                    {
                        // A table set to hide, with no binder or no rows, returns before drawing
                        // anything and leaves RenderedSize as a fresh SizeComponent.
                        if (table.HideWhenNotDataPresent == true)
                        {
                            if (table.TableBinder == null)
                            {
                                return;
                            }

                            if (table.TableBinder.TotalRows == 0)
                            {
                                return;
                            }
                        }
                    }

                    // The background is filled only for a colour that is not Transparent, not
                    // Empty and has non-zero alpha.
                    if (currentFont.BackColour != System.Drawing.Color.Transparent)
                    {
                        if (!currentFont.BackColour.IsEmpty)
                        {
                            if(currentFont.BackColour.A != 0)
                            {
                                using (var b = new SolidBrush(!String.IsNullOrEmpty(currentFont.BackColourHex) ? currentFont.BackColour : System.Drawing.Color.Transparent))
                                {
                                    Canvas.FillRectangle(currentFont, new System.Drawing.RectangleF(xTransform.Translation.X, xTransform.Translation.Y, sizeContainer.Size.GetWidth(DPIX) * xTransform.Scale, sizeContainer.Size.GetHeight(DPIY) * xTransform.Scale).FromRectF());
                                }
                            }
                            
                        }
                    }

                    if (this.RenderOptions.PrintMode == ePrintMode.Editor)
                    {
                        // In the editor the table reports its full design size.
                        table.RenderedSize = new SizeComponent(sizeContainer.Size);
                    }

                    var xStart = xTransform.Translation.X;
                    var areaWidth = sizeContainer.Size.GetWidth(DPIX) * xTransform.Scale;

                    var tableColumnHeaderHeightDC = table.HeaderHeight * DPIY;

                    // CurrentRowY is the running device-pixel y of the next thing drawn; the
                    // header, group rows, rows and summaries all advance it.
                    double CurrentRowY = xTransform.Translation.Y;

                    // With groups that repeat their header, the header is drawn per group inside
                    // the row loop instead of once here. The editor always draws a single header.
                    if (!table.HasGroup || PrintMode == ePrintMode.Editor || !table.RepeatHeaderForEachGroup)
                    {
                        DrawTableHeaderRow(table, xStart, ref CurrentRowY, areaWidth, tableColumnHeaderHeightDC, xTransform, currentFont);
                    }

                    // Row heights and the header height are in device pixels from here on.
                    var DEFUALT_ROW_HEIGHT = table.DefaultRowHeight * DPIY;

                    // Height used on this page by group rows, data rows and summaries, which is
                    // compared against TableDataHeight.
                    var RowHeightAccumulator = 0.0;

                    if (!table.ShowHeader)
                    {
                        CurrentRowY = xTransform.Translation.Y;
                    }

                    double CurrentX = 0;


                    // Example: a 4-inch table at 100 DPI with a 0.5-inch header leaves 400 - 50 =
                    // 350 pixels for rows.
                    var TableDataHeight = ((sizeContainer.Size.GetHeight(DPIY) * xTransform.Scale) - tableColumnHeaderHeightDC);

                    // Inside a flow container, the height already used by earlier siblings is
                    // taken off the space left for rows. For example, a 1000px parent with a flow
                    // offset of 300px and a 50px header leaves 650px for data.
                    if(flowParent != null)
                    {
                        var flowExplicitSize = ((sizeContainer.Size.GetHeight(DPIY) * xTransform.Scale));
                        var footerrSize = TransformComponent.ToPixel(flowParent.FlowOffset.Y, DPIY);

                        TableDataHeight = flowExplicitSize - footerrSize - tableColumnHeaderHeightDC;
                    }

                    var DisplayableRows = Math.Floor(TableDataHeight / DEFUALT_ROW_HEIGHT);

                    var CurrentFont = ResolveStyle(table.RowClass);
                    var actualFont = ResolveFont(CurrentFont);

                    if (RenderOptions.PrintMode == ePrintMode.Print && table.TableBinder != null)
                    {
                        // The first row drawn is the table's CurrentRenderRowIndex.
                        var cachedRowIndex2 = table.CurrentRenderRowIndex;
                        var rPage = table.Root;

                        var indexKey = string.Format("{0}|{1}", rPage.uniquePageIDSetWhilstPrinting, table.PropertyName);

                        // The first pass over a table on a page records its starting row under a
                        // "page|property" key. Later passes only update the second tuple item, the
                        // row to continue from, so the original start row is kept.
                        if (!Document.TableIndexes.ContainsKey(indexKey))
                        {
                            Document.TableIndexes.Add(indexKey, new Tuple<int, int>(cachedRowIndex2,table.TableBinder.TotalRows));
                        }

                        var currentGroupName = string.Empty;

                        // startLogicalRow is kept so the post-render callbacks can be told how
                        // many rows this page consumed.
                        var startLogicalRow = table.CurrentRenderRowIndex;
                        // Rows are drawn until the accumulated height passes the data area or the
                        // binder runs out. EndRow is called in finally, so it runs for every
                        // iteration, including filtered rows and rows that break.
                        while (RowHeightAccumulator <= TableDataHeight && cachedRowIndex2 < table.TableBinder.TotalRows)
                        {
                            var customRowCounter = false;
                            try
                            {
                                // Rows rejected by the filter are skipped without using height;
                                // EndRow still runs for them.
                                if (table.TableBinder.IncludeRow(cachedRowIndex2, table.DataFilterProperty, table.DataFilterValue))
                                {
                                    var didDrawGroupRow = false;
                                    // When the group row and its header do not fit, this row is
                                    // left undrawn for the next page.
                                    if (DrawGroupRow(table, TableDataHeight, cachedRowIndex2, xStart, ref CurrentRowY, ref RowHeightAccumulator, sizeContainer, xTransform, out currentGroupName, out didDrawGroupRow) == eDrawRowResultState.Break)
                                    {
                                        break;
                                    }


                                    // A repeated header follows its group row directly.
                                    if(didDrawGroupRow && table.RepeatHeaderForEachGroup)
                                    {
                                        DrawTableHeaderRow(table, xStart, ref CurrentRowY, areaWidth, tableColumnHeaderHeightDC, xTransform, currentFont);
                                    }

                                    var preCounter = cachedRowIndex2;
                                    // DrawTableRow advances the row index by itself when the row
                                    // completes. When the index has not moved, the row broke and
                                    // will be repeated on the next page.
                                    var result = DrawTableRow(table, (float)TableDataHeight, ref cachedRowIndex2, DEFUALT_ROW_HEIGHT, ref RowHeightAccumulator, xTransform, ref CurrentRowY, ref CurrentX, CurrentFont);

                                    if (preCounter != cachedRowIndex2)
                                    {
                                        customRowCounter = true;
                                    }

                                    if (result == eDrawRowResultState.Break)
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    cachedRowIndex2++;
                                }
                            }
                            finally
                            {
                                table.TableBinder.EndRow();
                            }

                            // DrawnRows counts only rows whose index actually moved on, not rows
                            // that broke.
                            if(customRowCounter)
                            {
                                /*At this point we process the custom accumulator for things where rows are printed inside otherwise if a table is expecting 120 rows and it's only pulling 50 on that first pass; remaining 70 might be hidden. The UDF makes this possibla*/
                                table.TableBinder.DrawnRows++;
                            }
                           


                        }


                        // A table whose rows are all consumed but which drew nothing still reports
                        // one default row of height. Without this the flow parent would add zero
                        // height for an empty table.
                        if (cachedRowIndex2 == table.TableBinder.TotalRows && RowHeightAccumulator == 0.0)
                        {
                            RowHeightAccumulator = DEFUALT_ROW_HEIGHT;
                        }


                        // Once every row is consumed, the final summary is drawn with the last
                        // group value seen, or an empty group when grouping is off.
                        if (cachedRowIndex2 == table.TableBinder.TotalRows)
                        {
                            if (table.HasSummary == true)
                            {
                                DrawSummary(table, cachedRowIndex2, xStart, ref CurrentRowY, ref RowHeightAccumulator, sizeContainer, xTransform, currentGroupName);
                            }

                        }

                        if (flowParent != null)
                        {

                            if (RenderOptions.PrintMode == ePrintMode.Print)
                            {
                                table.RenderedSize = new SizeComponent();

                                // Height in inches of the rows drawn plus the header: 300 pixels
                                // of rows and a 50-pixel header at 100 DPI give 3.5.
                                table.RenderedSize.Height = (float)(RowHeightAccumulator / DPIY) + tableColumnHeaderHeightDC / DPIY;
                            }
                            else
                            {
                                table.RenderedSize = new SizeComponent(sizeContainer.Size);
                            }
                        }
                        else
                        {
                            table.RenderedSize = new SizeComponent(sizeContainer.Size);
                        }

                        // Each callback gets the table, its page root, the binder, the first row
                        // index and the number of rows consumed here; rows 40 to 74 give a count
                        // of 35.
                        foreach (var process in table.PostRenderProcess)
                        {
                            process.Invoke(table, rPage, table.TableBinder, startLogicalRow, cachedRowIndex2 - startLogicalRow);
                        }

                        // When rows remain in final output, the resume row is stored next to the
                        // original start row in TableIndexes and a wrap is requested at it,
                        // through the flow parent when there is one. The return skips the outer
                        // border.
                        if (cachedRowIndex2 < table.TableBinder.TotalRows && RenderMode == eRenderMode.FinalOutput)
                        {
                            var be = cachedRowIndex2;


                            var rowRange = Document.TableIndexes[indexKey];
                            Document.TableIndexes[indexKey] = new Tuple<int, int>(rowRange.Item1, be);

                            if(flowParent != null)
                            {
                                ProcessWrapRequest(flowParent, be);
                            }
                            else
                            {
                                ProcessWrapRequest(table, be);
                            }
                            return;
                        }
                        else if (cachedRowIndex2 < table.TableBinder.TotalRows && RenderMode == eRenderMode.FinalOutput)
                        {
                            var rowRange = Document.TableIndexes[indexKey];
                            Document.TableIndexes[indexKey] = new Tuple<int, int>(rowRange.Item1, cachedRowIndex2);
                        }


                    }
                    else
                    {

                        /*Editor default render*/
                        if (this.RenderOptions.PrintMode == ePrintMode.Editor)
                        {
                            // Editor with a row template: one unbound template row is drawn as a
                            // preview.
                            ComponentTemplate rowTemplate = null;

                            if (!string.IsNullOrEmpty(table.RowTemplateName))
                            {
                                rowTemplate = Document.ComponentTemplates.Find(o => o.Name == table.RowTemplateName);
                            }

                            if (rowTemplate != null)
                            {
                                ComponentTemplate activeRowTemplate = null;
                                System.Drawing.RectangleF bounds = System.Drawing.RectangleF.Empty;

                                double templateHeight = CalculateRowTemplateHeight(table, rowTemplate, table.TableBinder, -1, DEFUALT_ROW_HEIGHT, out activeRowTemplate, out bounds, MeasureString, MeasureStringWithFormat);

                                // The template's height is written back to DefaultRowHeight in
                                // inches, which DrawFlowContainer uses in the editor.
                                table.DefaultRowHeight = TransformComponent.ToInch((float)templateHeight, DPIX);

                                if (activeRowTemplate != null)
                                {
                                    foreach (var ce in activeRowTemplate.Entities)
                                    {
                                        RenderComponent(ce, xTransform, CurrentRowY, 0);
                                    }
                                }
                            }
                            else
                            {
                                if (table.TableBinder != null)
                                {
                                    // In the editor with a binder, rows start at the flow parent's
                                    // wrap index, or at 0, and DrawnRows starts from zero.
                                    table.TableBinder.DrawnRows = 0;

                                    var actualIndex = 0;
                                    
                                    if (flowParent != null)
                                    {
                                        actualIndex = flowParent.WrapComponent.WrapItemIndex;
                                    }

                                    while (RowHeightAccumulator <= TableDataHeight && actualIndex < table.TableBinder.TotalRows)
                                    {


                                        /*Render Rows*/
                                        var renderResult = DrawTableRow(table, (float)TableDataHeight, ref actualIndex, DEFUALT_ROW_HEIGHT, ref RowHeightAccumulator, xTransform, ref CurrentRowY, ref CurrentX, CurrentFont);
                                        if (renderResult == eDrawRowResultState.Break)
                                        {
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // Without a binder in the editor, a placeholder row is drawn
                                    // and the reported height is at least the header plus that
                                    // row, both converted with DpiX.
                                    var eHeight = DrawTableRow_DEFAULT_EDITOR_ROW(table, (float)TableDataHeight, DEFUALT_ROW_HEIGHT, xTransform, ref CurrentRowY, CurrentFont);

                                    table.RenderedSize = new SizeComponent(sizeContainer.Size);

                                    float pHeightWithoutRows = (float)tableColumnHeaderHeightDC / (float)Canvas.DpiX;
                                    float renderHeight = pHeightWithoutRows + (float)eHeight / (float)Canvas.DpiX;
                                    if (table.RenderedSize.Height < renderHeight)
                                    {
                                        table.RenderedSize.Height = renderHeight;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // In print without a binder, only the header height is reported.
                            table.RenderedSize = new SizeComponent(sizeContainer.Size);

                            var heightWithoutRows = (float)((float)tableColumnHeaderHeightDC / (float)Canvas.DpiY);
                            table.RenderedSize.Height = heightWithoutRows;
                        }

                    }

                    // The outer border uses the reported height, so it encloses the header and the
                    // rows drawn on this page.
                    ApplyBorder(xTransform, new System.Drawing.SizeF(sizeContainer.Size.GetWidth(DPIX) * xTransform.Scale, table.RenderedSize.GetHeight(DPIY) * xTransform.Scale), currentFont);
                    return;
                }
            }
            finally
            {
                Canvas.Restore(restore);
            }
        }

        /// <summary>
        /// Row-template version of DrawRectangle at a given point: rounded corners are filled and
        /// stroked as a path, while square ones are filled, outlined and bordered through the
        /// style.
        /// </summary>
        private void DrawRowTemplateRectangle(float renderX, float renderY, IRectangle rectangle)
        {
            var currentFont = ResolveStyle(rectangle.ClassName);

            var area = new System.Drawing.RectangleF(renderX, renderY, rectangle.Size.GetWidth(DPIX) * rectangle.Transform.Scale, rectangle.Size.GetHeight(DPIY) * rectangle.Transform.Scale);

            var width = area.Width;
            var height = area.Height;

            // The border height is the unscaled design height, while the fill and outline use the
            // scaled one.
            var startSize = new System.Drawing.SizeF(width, rectangle.Size.GetHeight(DPIY));


            using (var pen = new Pen(currentFont.ForeColor, currentFont.LineWidth * (DPIX / 100.0f)))
            {
                // As in DrawRectangle, style.Border must hold at least one entry.
                if (currentFont.Border[0].Enabled)
                {
                    pen.DashStyle = currentFont.Border[0].DashStyle;
                }

                if (rectangle.CornerRadius > 0)
                {
                    var path = RoundedRect(new RectangleD(renderX, renderY, area.Width, area.Height), rectangle.CornerRadius * DPIX);
                    Canvas.FillPath(currentFont, path);
                    Canvas.DrawPath(currentFont, path);
                }
                else
                {
                    using (var b = new SolidBrush(!String.IsNullOrEmpty(currentFont.BackColourHex) ? currentFont.BackColour : System.Drawing.Color.Transparent))
                    {
                        Canvas.FillRectangle(currentFont, area.FromRectF());
                    }

                    Canvas.DrawRectangle(currentFont, renderX, renderY, width, height);

                    ApplyBorder(renderX, renderY, startSize, currentFont);
                }


            }
        }

        /// <summary>
        /// Draws one plain-text cell of row i. In final output it resumes from any pointer stored
        /// for this cell in RowBreaks, draws as much as fits with the page-splitting DrawString,
        /// and records in breakInfo whether the cell finished. In any other mode it redraws the
        /// slice recorded for this row on this page, or the whole text clipped when nothing was
        /// recorded.
        /// </summary>
        void InternalDrawSimpleCell(StyleComponent cellStyle, string renderText, TableEntity table, RectangleD cellRect, ref TableRowBreakInformation breakInfo, int cellIndex, int i, StringAlignment LineAlign, StringAlignment Align)
        {
            var cFont = ResolveFont(cellStyle);

            if (RenderMode == eRenderMode.FinalOutput)
            {
                int internalPointer = 0;

                // The last break recorded for this row index is used; the search does not filter
                // by table print id or page.
                int currentRowIndex = i;
                /*Actually draw the cell, check if it has already been rendered*/
                var previousRow = table.RowBreaks.LastOrDefault(o => o.RowIndex == currentRowIndex);
                if (previousRow != null)
                {
                    var breakInfoCol = previousRow.IndexOfIncompleteCompleteColumns.Find(o => o.ColumnIndex == cellIndex);

                    if (breakInfoCol != null)
                    {
                        internalPointer = breakInfoCol.InternalPointerIndex;
                    }


                }

                var result = DrawString(renderText, cellRect, cellStyle, internalPointer);
                var bo = new TableColumnBreakinfo() { ColumnIndex = cellIndex, Complete = true };
                bo.IsMultiLine = result.Rows > 1;

                // Completeness is decided by character counts: start plus length drawn equal to
                // the total length means the whole cell fitted. Anything short of that is marked
                // incomplete, which forces the row to be repeated on the next page.
                if (result.Startindex + result.LengthDrawn != result.TotalLength)
                {
                    /*incomplete*/
                    bo.Complete = false;
                    // Example: 300 characters drawn from 0 to 120 give pointer 120 and an
                    // incomplete cell; the next page starts at 120 and draws 180 more, which
                    // reaches 300 and completes the cell.
                    bo.InternalPointerIndex = (result.Startindex + result.LengthDrawn);
                    bo.Start = result.Startindex;
                    bo.Length = result.LengthDrawn;
                    breakInfo.IndexOfIncompleteCompleteColumns.Add(bo);
                }
                else if (result.Startindex + result.LengthDrawn == result.TotalLength)
                {
                    /*Complete*/
                    bo.Complete = true;
                    bo.InternalPointerIndex = (result.Startindex + result.LengthDrawn);
                    bo.Start = result.Startindex;
                    bo.Length = result.LengthDrawn;
                    // Complete cells are recorded too, so every cell drawn this way has an entry
                    // the other render mode can look up.
                    breakInfo.IndexOfIncompleteCompleteColumns.Add(bo);
                }

                Canvas.ResetClip();

            }
            else
            {
                // Here the record must match the row, this table's print id and the current page.
                var currentRowIndex = i;
                /*Actually draw the cell, check if it has already been rendered*/
                var previousRow = table.RowBreaks.LastOrDefault(o => o.RowIndex == currentRowIndex && o.TablePrintID == table.PrintID && o.PageId == table.Root.uniquePageIDSetWhilstPrinting);
                if (previousRow != null)
                {
                    var breakInfoCol = previousRow.IndexOfIncompleteCompleteColumns.Find(o => o.ColumnIndex == cellIndex);

                    if (breakInfoCol != null)
                    {
                        /*Do actual draw*/
                        
                        Canvas.SetClip(cellRect);
                        var sf = new StringFormat(StringFormat.GenericTypographic)
                        {
                            FormatFlags = StringFormatFlags.FitBlackBox | StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoClip,
                        };

                        using (sf)
                        {
                            try
                            { 

                                sf.Alignment = Align;
                                sf.LineAlignment = LineAlign;

                                // A slice inside the text: a later slice (Start > 0) is drawn
                                // top-aligned from Start for Length characters, and the first
                                // slice goes through the DrawInfo overload, which draws rows until
                                // Length characters are covered.
                                if (breakInfoCol.Start + breakInfoCol.Length <= renderText.Length)
                                {
                                    if (breakInfoCol.Start > 0)
                                    {
                                        sf.LineAlignment = StringAlignment.Near;
                                        Canvas.DrawString(renderText.Substring(breakInfoCol.Start, breakInfoCol.Length), cellStyle, cellRect, sf);
                                    }
                                    else
                                    {
                                        DrawString(renderText, cellRect, cellStyle, new DrawInfo() { Startindex = cellIndex, LengthDrawn = breakInfoCol.Length });
                                    }

                                }
                                else
                                {
                                    // A slice running past the end is drawn from Start to the end,
                                    // top-aligned when the cell was multi-line.
                                    if (breakInfoCol.IsMultiLine == true)
                                    {
                                        sf.LineAlignment = StringAlignment.Near;
                                    }

                                    Canvas.DrawString(renderText.Substring(breakInfoCol.Start, renderText.Length - breakInfoCol.Start), cellStyle, cellRect, sf);
                                }
                            }
                            catch(ArgumentOutOfRangeException aoor)
                            {
                                Console.WriteLine(aoor.ToString());
                            }
                        }


                        Canvas.ResetClip();

                    }


                }
                else
                {
                    // With no record for this row, the whole text is drawn clipped to the cell.
                    Canvas.SetClip(cellRect);

                    Canvas.DrawString(renderText, cellStyle, cellRect);
                    Canvas.ResetClip();

                }




            }
        }

        /// <summary>
        /// Formatted-text counterpart of InternalDrawSimpleCell: the text is parsed with a fresh
        /// MarkdownParser and drawn by the flipper renderer. In final output, completeness comes
        /// from the renderer's Finished flag; otherwise the recorded block slice is redrawn.
        /// </summary>
        void InternalDrawFormattedCell(StyleComponent cellStyle, string renderText, TableEntity table, RectangleD cellRect, ref TableRowBreakInformation breakInfo, int cellIndex, int i, StringAlignment LineAlign)
        {
            MEGAFlipperRenderer renderer = new MEGAFlipperRenderer(new FlipperRendererOptions()
            {
                BaseFont = cellStyle.FontName,
                BaseFontSize = cellStyle.FontSize,
            }, MEGAFlipperRenderer.eRenderContext.Print);

            var parser = new MarkdownParser();
            parser.Parse(renderText);

            if (RenderMode == eRenderMode.FinalOutput)
            {
                int internalPointer = 0;

                // The record must match the row and this table's print id, but not the page.
                int currentRowIndex = i;
                /*Actually draw the cell, check if it has already been rendered*/
                var previousRow = table.RowBreaks.LastOrDefault(o => o.RowIndex == currentRowIndex && o.TablePrintID == table.PrintID);
                if (previousRow != null)
                {
                    var breakInfoCol = previousRow.IndexOfIncompleteCompleteColumns.Find(o => o.ColumnIndex == cellIndex);

                    if (breakInfoCol != null)
                    {
                        internalPointer = breakInfoCol.InternalPointerIndex;
                    }


                }

                var result = renderer.Render(Canvas, parser, cellRect, default, internalPointer, -1);
                var bo = new TableColumnBreakinfo() { ColumnIndex = cellIndex, Complete = true };

                if (result.Finished == false)
                {
                    /*incomplete*/
                    bo.Complete = false;
                    // Start plus LengthDrawn is where the next page's Render call begins.
                    bo.InternalPointerIndex = (result.Startindex + result.LengthDrawn);
                    bo.Start = result.Startindex;
                    bo.Length = result.LengthDrawn;
                    breakInfo.IndexOfIncompleteCompleteColumns.Add(bo);
                }
                else
                {
                    /*Complete*/
                    bo.Complete = true;
                    bo.InternalPointerIndex = (result.Startindex + result.LengthDrawn);
                    bo.Start = result.Startindex;
                    bo.Length = result.LengthDrawn;
                    breakInfo.IndexOfIncompleteCompleteColumns.Add(bo);
                }

                Canvas.ResetClip();

            }
            else
            {
                var currentRowIndex = i;
                /*Actually draw the cell, check if it has already been rendered*/
                var previousRow = table.RowBreaks.LastOrDefault(o => o.RowIndex == currentRowIndex && o.TablePrintID == table.PrintID && o.PageId == table.Root.uniquePageIDSetWhilstPrinting);
                if (previousRow != null)
                {
                    var breakInfoCol = previousRow.IndexOfIncompleteCompleteColumns.Find(o => o.ColumnIndex == cellIndex);

                    if (breakInfoCol != null)
                    {
                        /*Do actual draw*/
                        var startIndex = breakInfoCol.InternalPointerIndex;
                        Canvas.SetClip(cellRect);

                        var f = 0.0;
                        // Any line alignment other than Near, Far included, centres the content: a
                        // 100-pixel cell with 40 pixels of content gets an offset of 30.
                        if(LineAlign != StringAlignment.Near)
                        {
                            var size = renderer.CalculateSize(Canvas, parser, (int)cellRect.Width);
                            f = cellRect.Height / 2 - size / 2;
                        }

                        renderer.Render(Canvas, parser, cellRect, new System.Drawing.Point(0, (int)f), breakInfoCol.Start, breakInfoCol.Length);
                        Canvas.ResetClip();

                    }


                }
                else
                {
                    Canvas.SetClip(cellRect);
                    renderer.Render(Canvas, parser, cellRect, default(System.Drawing.Point));

                    Canvas.ResetClip();

                }




            }
        }

        /// <summary>
        /// Draws row i and moves CurrentRowY and RowHeightAccumulator down. With a row template it
        /// renders the bound template, and in horizontal flow it places templates across the width.
        /// Otherwise it sizes the row with CalculateMaxRowHeight and draws each column's cell. A
        /// returned Break means the row must be tried again on the next page.
        /// </summary>
        private eDrawRowResultState DrawTableRow(TableEntity table, float TableDataHeight, ref int i, float DEFUALT_ROW_HEIGHT, ref double RowHeightAccumulator, Garrora.Printing.Shared.Transform transform, ref double CurrentRowY, ref double CurrentX, StyleComponent rowStyle)
        {
            // Row padding plus border offsets, used to inset cells; a cell class with its own
            // padding replaces these values.
            var pAccu = rowStyle.GetCombinedPaddingBorderOffsets(DPIX);

            var pl = pAccu.Left;
            var pt = pAccu.Top;
            var pr = pAccu.Right;
            var pb = pAccu.Bottom;

            ComponentTemplate rowTemplate = null;

            if (!string.IsNullOrEmpty(table.RowTemplateName))
            {
                rowTemplate = Document.ComponentTemplates.Find(o => o.Name == table.RowTemplateName);
            }

            if (rowTemplate != null)
            {
                ComponentTemplate activeRowTemplate = null;
                System.Drawing.RectangleF bounds = System.Drawing.RectangleF.Empty;
                var size = CalculateRowTemaplteHeight(table, rowTemplate, table.TableBinder, i, DEFUALT_ROW_HEIGHT, out activeRowTemplate, out bounds);

                double maxHeight = size.Height;
                var available = Math.Ceiling(TableDataHeight);
                var xFlowLoc = CurrentX;

                // A template taller than the whole data area also breaks, unlike plain rows below,
                // which are clipped.
                if (maxHeight > available)
                {
                    return eDrawRowResultState.Break;
                }

                if (RowHeightAccumulator + maxHeight > available)
                {
                    return eDrawRowResultState.Break;
                }



                var willFitHorz = false;
                if (table.RowTemplateFlow == eRowFlowDirection.Horizontal)
                {
                    // Horizontal row templates place cells side by side until the next one would
                    // pass the table width, then move down one template height.
                    if (xFlowLoc + (float)size.Width < table.Size.GetWidth(DPIX))
                    {
                        willFitHorz = true;
                    }

                }
                else
                {
                    willFitHorz = true;
                }

                // Example for horizontal flow: in a table 600 wide with a 250-wide template, rows
                // go at x 0 and 250. At x 500 the third does not fit, so it is not drawn, x resets
                // to 0 and y moves down, and the same row is drawn at the start of the next line.
                if (willFitHorz)
                {
                    if (activeRowTemplate != null)
                    {
                        foreach (var ce in activeRowTemplate.Entities)
                        {
                            RenderComponent(ce, transform, CurrentRowY, xFlowLoc);
                        }
                    }

                    i++;
                }

                if (table.RowTemplateFlow == eRowFlowDirection.Vertical)
                {
                    CurrentRowY += (float)maxHeight;
                    RowHeightAccumulator += maxHeight;
                }
                else
                {

                    if (xFlowLoc + (float)size.Width < table.Size.GetWidth(DPIX))
                    {
                        xFlowLoc += (float)size.Width;
                    }
                    else
                    {
                        xFlowLoc = 0;
                        CurrentRowY += (float)maxHeight;
                        RowHeightAccumulator += maxHeight;
                    }

                    CurrentX = xFlowLoc;
                }

                if (i == table.TableBinder.TotalRows - 1)
                {
                    RowHeightAccumulator += maxHeight;
                }

                return eDrawRowResultState.OK;
            }
            else
            {
                var r = table.TableBinder.GetValue("Item", i, table);
                var maxHeight = CalculateMaxRowHeight(table, table.TableBinder, i, rowStyle, DEFUALT_ROW_HEIGHT);
                var maxV = Math.Ceiling(TableDataHeight);
                var actualAvail = maxV - RowHeightAccumulator;

                // A single row taller than the whole data area can never fit on any page. It is
                // clipped to the space that remains rather than returning Break, which would
                // repeat forever on every new page.
                if (maxHeight > maxV)
                {
                    /*If there is a massive detail row that wouldn't ever print on a page - row might be cut out or shouldn't be ther in first placde (reports designer can only be so smart). In this case rather than throwing an infinite loop ...RowHeight might be maxHeight at the end of the day if we cross the margin but it will at least print out*/
                    maxHeight = actualAvail;
                }
                else if (RowHeightAccumulator + maxHeight > maxV)
                {
                    /*Nothing should be printed 100% fine here*/
                    return eDrawRowResultState.Break;
                }

                // The break record identifies the row by table print id, page id and row index.
                var colBreakInfo = new TableRowBreakInformation() { TablePrintID = table.PrintID, PageId = table.Root.uniquePageIDSetWhilstPrinting, RowIndex = i };
                // The row's height is counted before its cells are drawn.
                RowHeightAccumulator += maxHeight;

                int colindex = 0;

                foreach (var col in table.Columns)
                {
                    var cPadding = new Padding();


                    var cellStyle = rowStyle;

                    if (!string.IsNullOrEmpty(col.CellClass))
                    {
                        var cellStyleTest = ResolveStyle(col.CellClass);

                        if (cellStyleTest != null)
                        {
                            cellStyle = cellStyleTest;

                            var pAccuTest = cellStyle.GetCombinedPaddingBorderOffsets(DPIX);

                            pl = pAccuTest.Left;
                            pt = pAccuTest.Top;
                            pr = pAccuTest.Right;
                            pb = pAccuTest.Bottom;

                            cPadding = pAccuTest.Combine(pAccu);

                        }
                    }


                    // Cells are inset by the padding: left and top move in, and width and height
                    // shrink by both sides.
                    var cellRect = new RectangleD(col.CalculatedLeft + pl, CurrentRowY + pt, col.CalculatedWidth - (pl + pr), maxHeight - (pt + pb));

                    using (var pen = new Pen(cellStyle.ForeColor))
                    {
                        // The border uses the full cell box, before padding.
                        ApplyBorder(new Garrora.Printing.Shared.Transform() { Translation = new Core.Vector2f(col.CalculatedLeft, (float)CurrentRowY) }, new System.Drawing.SizeF(col.CalculatedWidth, (float)maxHeight), cellStyle);
                    }

                    if (table.TableBinder != null)
                    {
                        var value = table.TableBinder.GetValue(col.PropertyName, i, table);
                        if (col.PropertyName == "#AUTO_NUMBER#")
                        {
                            // Auto-numbered columns show the 1-based row index, so row 0 shows
                            // "1".
                            value = (i + 1).ToString();
                        }

                        // As in CalculateMaxRowHeight, an empty "_Formatted" column falls back to
                        // its "_PlainText" sibling, so the measured value and the drawn value
                        // match.
                        if(col.PropertyName.EndsWith("_Formatted"))
                        {
                            if(string.IsNullOrEmpty(value?.ToString()) == true)
                            {
                                value = table.TableBinder.GetValue(col.PropertyName.Replace("_Formatted", "_PlainText"), i, table);
                            }
                        }

                        var vObj = table.TableBinder.GetObject(i);

                        if (value != null)
                        {
                            StringAlignment vert = GetVerticalAlignment(col.CellVerticalAlignment);
                            StringAlignment horz = GetAlignment(col.CellHorizontalAlignment);

                            if (col.ValueConvert != null)
                            {
                                var convertedValue = col.ValueConvert.GetConvertedValue(value, vObj, Document);

                                // A string from the converter is drawn once, clipped to the cell,
                                // without page splitting.
                                if (convertedValue is string == true)
                                {
                                    using (var textBrush = new SolidBrush(Color.Black))
                                    {
                                        Canvas.SetClip(cellRect);

                                        var sf = new StringFormat(StringFormat.GenericTypographic);
                                        sf.LineAlignment = vert;
                                        sf.Alignment = horz;

                                        using (sf)
                                        {
                                            Canvas.DrawString(convertedValue.ToString(), cellStyle, cellRect, sf);
                                        }

                                        Canvas.ResetClip();
                                        
                                    }
                                }
                                else if (convertedValue is byte[])
                                {
                                    // byte[] values are decoded as images and fitted into the
                                    // cell.
                                    DrawByteIfImage(col, cellRect.ToRectF(), convertedValue, cPadding);
                                }
                                else if (convertedValue is Bitmap)
                                {
                                    var iImage = convertedValue as Bitmap;
                                    iImage.NormalizeOrientation();

                                    // Image sizes assume 96 DPI source pixels and are converted to
                                    // device pixels. For example, a 192px image at 300 DPI comes
                                    // out 600px wide.
                                    var viewPortWidthDP = iImage.Width / 96.0f;

                                    viewPortWidthDP = viewPortWidthDP * DPIX;

                                    var viewPortHeightDP = iImage.Height / 96.0f;

                                    viewPortHeightDP = viewPortHeightDP * DPIY;


                                    var startX = cellRect.X + cellRect.Width / 2.0 - viewPortWidthDP / 2.0;
                                    var startY = cellRect.Y + cellRect.Height / 2.0 - viewPortHeightDP / 2.0;

                                    // The converted bitmap is drawn at a point without a target
                                    // size; its 96-DPI size is used only to centre it on the cell.
                                    Canvas.DrawImage(iImage, new PointD(startX, startY));

                                }
                            }
                            else if (value is byte[])
                            {
                                DrawByteIfImage(col, cellRect.ToRectF(), value, cPadding);
                            }
                            else
                            {
                                var svalue = value.ToString() ?? string.Empty;

                                // Blank text draws nothing for this column.
                                if (string.IsNullOrWhiteSpace(svalue))
                                {
                                    continue;
                                }




                                if (col.FormatType == PrintEngine.eFormatType.PlainText)
                                {
                                     // With a mask, plain values that are IFormattable go through
                                     // it; other values keep their ToString text.
                                     if (col.FormatMask != null)
                                    {
                                        IFormattable formattableResult = value as IFormattable;
                                        if (formattableResult != null)
                                        {
                                            svalue = col.FormatMask.GetFormattedValue(formattableResult);
                                        }
                                    }
                                }
                                else
                                {
                                    svalue = GetFormattedValue(col.FormatType, value);
                                }  
                                
                                if(col.FormatType == PrintEngine.eFormatType.FormattedText)
                                {
                                    InternalDrawFormattedCell(cellStyle, svalue, table, cellRect, ref colBreakInfo, colindex, i, vert);
                                }
                                else
                                {
                                    InternalDrawSimpleCell(cellStyle, svalue, table, cellRect, ref colBreakInfo, colindex, i, vert, horz);
                                }
                            }
                        }
                    }

                    colindex++;
                }




                /*Row eith some incomplete statements... need to repeat this row on another page*/
                CurrentRowY += maxHeight;

                // In final output, a row with any cell text left over is recorded in RowBreaks and
                // returns Break without advancing i. The same row is then drawn again on the next
                // page, and each cell resumes from its stored InternalPointerIndex.
                if (RenderMode == eRenderMode.FinalOutput)
                {
                    if (colBreakInfo.IndexOfIncompleteCompleteColumns.FindAll(o => o.Complete == false).Count > 0)
                    {
                        table.RowBreaks.Add(colBreakInfo);
                        return eDrawRowResultState.Break;
                    }
                    else
                    {
                        // Completed rows with text cells are stored too, so the other render mode
                        // can redraw them from RowBreaks.
                        if (colBreakInfo.IndexOfIncompleteCompleteColumns.FindAll(o => o.Complete == true).Count > 0)
                        {
                            if (!table.RowBreaks.Contains(colBreakInfo))
                            {
                                table.RowBreaks.Add(colBreakInfo);
                            }
                        }
                    }
                }

                i++;
                return eDrawRowResultState.OK;
            }
        }

        /// <summary>
        /// Draws one placeholder row of "Demo Data" cells for the editor when no data source is
        /// bound. It returns the row height in pixels: the default row height, raised by the
        /// largest vertical padding seen so far.
        /// </summary>
        private double DrawTableRow_DEFAULT_EDITOR_ROW(TableEntity table, float TableDataHeight, float DEFUALT_ROW_HEIGHT, Garrora.Printing.Shared.Transform transform, ref double CurrentRowY, StyleComponent rowStyle)
        {
            var pAccu = rowStyle.GetCombinedPaddingBorderOffsets(DPIX);

            var pl = pAccu.Left;
            var pt = pAccu.Top;
            var pr = pAccu.Right;
            var pb = pAccu.Bottom;

            double maxHeight = DEFUALT_ROW_HEIGHT;


            int colindex = 0;

            foreach (var col in table.Columns)
            {
                var cPadding = new Padding();
                var cellStyle = rowStyle;

                if (!string.IsNullOrEmpty(col.CellClass))
                {
                    var cellStyleTest = ResolveStyle(col.CellClass);

                    if (cellStyleTest != null)
                    {
                        cellStyle = cellStyleTest;

                        var pAccuTest = cellStyle.GetCombinedPaddingBorderOffsets(DPIX);

                        pl = pAccuTest.Left;
                        pt = pAccuTest.Top;
                        pr = pAccuTest.Right;
                        pb = pAccuTest.Bottom;

                        cPadding = pAccuTest.Combine(pAccu);
                    }
                }

                var thisMaxHeight = DEFUALT_ROW_HEIGHT + (cPadding.Combine(pAccu)).Vertical;
                if (thisMaxHeight > maxHeight)
                {
                    maxHeight = thisMaxHeight;
                }


                var cellRect = new RectangleD(col.CalculatedLeft + pl, CurrentRowY + pt, col.CalculatedWidth - pl - pr, maxHeight - pt - pb);

                using (var pen = new Pen(cellStyle.ForeColor))
                {
                    ApplyBorder(new Garrora.Printing.Shared.Transform() { Translation = new Core.Vector2f(col.CalculatedLeft, (float)CurrentRowY) }, new System.Drawing.SizeF(col.CalculatedWidth, (float)maxHeight), cellStyle);
                }

                /*This is flag that we're just looking at a table structure and there is no actual data source*/
                using (StringFormat sf = new StringFormat(StringFormat.GenericTypographic)
                {
                })
                {
                    
                    sf.Alignment = GetAlignment(col.CellHorizontalAlignment);
                    sf.LineAlignment = GetVerticalAlignment(col.CellVerticalAlignment);
                    // The same placeholder text is used for every column, with the column's cell
                    // alignment.
                    Canvas.DrawString("Demo Data", cellStyle, cellRect,sf);
                }

                colindex++;
            }


            return maxHeight;
        }

        /// <summary>
        /// Decodes v as an image and draws it in the cell. Sizes treat the image's pixels as 96
        /// DPI, and an image that is too large is shrunk to fit the cell minus padding. It is
        /// aligned horizontally by the column and centred vertically. Data that does not decode as
        /// an image draws nothing.
        /// </summary>
        private void DrawByteIfImage(TableColumnDefinition column, System.Drawing.RectangleF cellRect, object v, Garrora.Printing.Shared.Components.Padding padding)
        {
            using (var ms = new MemoryStream((byte[])v))
            {
                try
                {
                    using (var bitmap = (System.Drawing.Bitmap)System.Drawing.Image.FromStream(ms))
                    {

                        bitmap.NormalizeOrientation();

                        var viewPortWidthDP = bitmap.Width / 96.0f;

                        viewPortWidthDP = viewPortWidthDP * DPIX;

                        var viewPortHeightDP = bitmap.Height / 96.0f;

                        viewPortHeightDP = viewPortHeightDP * DPIY;

                        var imageSize = new SizeF(viewPortWidthDP, viewPortHeightDP);


                        // Images are shrunk to fit the cell minus its padding, but never enlarged.
                        if (viewPortWidthDP > cellRect.Width || viewPortHeightDP > cellRect.Height)
                        {
                            // FitToBounds gets the cell size minus padding as its limit; images
                            // that already fit keep their converted size.
                            imageSize = BaseRenderer.FitToBounds(new System.Drawing.SizeF(viewPortWidthDP, viewPortHeightDP), new System.Drawing.SizeF(cellRect.Width - padding.Horizontal, cellRect.Height - padding.Vertical));
                        }


                        var startX = cellRect.X + (cellRect.Width / 2) - (imageSize.Width / 2);
                        if(column.CellHorizontalAlignment == eAlignment.Near)
                        {
                            startX = cellRect.X;
                        }
                        else if(column.CellHorizontalAlignment == eAlignment.Far)
                        {
                            startX = cellRect.X + cellRect.Width - imageSize.Width;
                        }

                        var startY = cellRect.Y + (cellRect.Height / 2) - (imageSize.Height / 2);

                        Canvas.DrawImage(bitmap, startX, startY, imageSize.Width, imageSize.Height);
                    }
                }
                catch(ArgumentException ae)
                {
                    // Image.FromStream throws ArgumentException for data it cannot read as an
                    // image, and the cell is then left empty.
                    return;
                }
            }
        }

        /// <summary>
        /// Row-template image at a given point: it centres against the parent's size when asked,
        /// then draws either a document image resource found by key or inline image data, stretched
        /// to the entity's size. Any error is ignored, and the border is still drawn.
        /// </summary>
        public void DrawRowTemplateImage(float x, float y, IImage ImageItem)
        {
            var cExplicitSize = SizeComponent.ResolveSize(ImageItem);
            var explicitStyle =  ResolveStyle(ImageItem.ClassName);

            var width = cExplicitSize.Size.GetWidth(DPIX);
            var height = cExplicitSize.Size.GetHeight(DPIY);

            try
            {
                if(ImageItem.Parent != null)
                {
                    if (ImageItem.HorizontalAlignment == eAlignment.Center || ImageItem.VerticalAlignment == eVAlignment.Center)
                    {
                        var parentSize = SizeComponent.ResolveSize(ImageItem.Parent);

                        if(ImageItem.HorizontalAlignment == eAlignment.Center)
                        {
                            // Example: a 4-inch parent and a 1-inch image at 100 DPI and scale 1
                            // move x by 200 - 50 = 150 pixels.
                            var x2 = (parentSize.Size.GetWidth(DPIX)/2) - ((width*ImageItem.Transform.Scale) / 2);
                            x += x2;
                        }

                        if (ImageItem.VerticalAlignment == eVAlignment.Center)
                        {
                            var y2 = (parentSize.Size.GetHeight(DPIX) / 2) - ((height * ImageItem.Transform.Scale) / 2);
                            y += y2;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(ImageItem.ImageRef))
                {
                    var can_print = true;

                    var imageResource = Document.ImageResources.Find(o => o.Key == ImageItem.ImageRef);
                    if (imageResource == null)
                    {
                        can_print = false;
                    }

                    // can_print is checked first, so a missing resource never has its Data read.
                    if (can_print && (imageResource.Data != null && imageResource.Data.Length > 0))
                    {
                        using (var ms = new MemoryStream(imageResource.Data))
                        {
                            using (var bitmap = (System.Drawing.Bitmap)System.Drawing.Image.FromStream(ms))
                            {
                                Canvas.DrawImage(bitmap, x, y, width, height);
                            }
                        }
                    }
                }
                else if (ImageItem.ImageData != null && ImageItem.ImageData.Length > 0)
                {
                    // Inline ImageData is used only when there is no ImageRef.
                    using (var ms = new MemoryStream(ImageItem.ImageData))
                    {
                        using (var bitmap = (System.Drawing.Bitmap)System.Drawing.Image.FromStream(ms))
                        {
                            Canvas.DrawImage(bitmap, x, y, width, height);
                        }
                    }
                }
            }
            catch
            {
            }

            var sv = new SizeF(width, height);
            ApplyBorder(x, y, sv, explicitStyle);

        }




        /// <summary>
        /// Draws an image entity at its transformed position and scaled size, from a resource or
        /// from inline data as in DrawRowTemplateImage. In the editor an unbound image shows a gray
        /// box with its property name.
        /// </summary>
        public void DrawImage(IImage ImageItem)
        {
            ResetTransform();
            var restore = Canvas.Save();

            try
            {
                var xTransform = Transform(ImageItem);
                var cExplicitSize = SizeComponent.ResolveSize(ImageItem);
                var cStyle = ResolveStyle(ImageItem.ClassName);

                var xStart = xTransform.Translation.X;
                var yStart = xTransform.Translation.Y;

                var width = cExplicitSize.Size.GetWidth(DPIX) * xTransform.Scale;
                var height = cExplicitSize.Size.GetHeight(DPIY) * xTransform.Scale;

                 try
                {
                    if(ImageItem.Parent != null)
                    {
                        if (ImageItem.HorizontalAlignment == eAlignment.Center || ImageItem.VerticalAlignment == eVAlignment.Center)
                        {
                            var parentSize = SizeComponent.ResolveSize(ImageItem.Parent);

                            if (ImageItem.HorizontalAlignment == eAlignment.Center)
                            {
                                // Here the parent's size is also multiplied by the transform scale
                                // before centring.
                                var x2 = (parentSize.Size.GetWidth(DPIX) * xTransform.Scale / 2) - (width / 2);
                                xStart += x2;
                            }

                            if (ImageItem.VerticalAlignment == eVAlignment.Center)
                            {
                                var y2 = (parentSize.Size.GetHeight(DPIX) * xTransform.Scale / 2) - (height / 2);
                                yStart += y2;
                            }
                        }
                    }
                    


                    if (!string.IsNullOrEmpty(ImageItem.ImageRef))
                    {
                        var can_print = true;

                        var imageResource = Document.ImageResources.Find(o => o.Key == ImageItem.ImageRef);
                        if (imageResource == null)
                        {
                            can_print = false;
                        }

                        if (can_print && (imageResource.Data != null && imageResource.Data.Length > 0))
                        {
                            using (var ms = new MemoryStream(imageResource.Data))
                            {
                                using (var bitmap = (System.Drawing.Bitmap)System.Drawing.Image.FromStream(ms))
                                {
                                    Canvas.DrawImage(bitmap, xStart, yStart, width, height);
                                }
                            }
                        }
                    }
                    else if (ImageItem.ImageData != null && ImageItem.ImageData.Length > 0)
                    {
                        
                        using (var ms = new MemoryStream(ImageItem.ImageData))
                        {
                            using (var bitmap = (System.Drawing.Bitmap)System.Drawing.Image.FromStream(ms))
                            {
                                Canvas.DrawImage(bitmap, xStart, yStart, width, height);
                            }
                        }
                    }
                    else
                    {
                        if(RenderOptions.PrintMode == ePrintMode.Editor)
                        {
                            Canvas.DrawString("Bound: " + ImageItem.PropertyName, Color.Black, "Arial", 8, FontStyle.Bold, xStart, yStart);
                            Canvas.DrawRectangle(Color.Gray, 1, xStart, yStart, width, height);

                        }
                    }
                }
                catch
                {
                }

                // The border is drawn even when the image failed or was missing.
                ApplyBorder(xTransform, new System.Drawing.SizeF(cExplicitSize.Size.GetWidth(DPIX) * xTransform.Scale, cExplicitSize.Size.GetHeight(DPIY) * xTransform.Scale), cStyle);
            }
            finally
            {
                Canvas.Restore(restore);
            }
        }
        #endregion

        /// <summary>
        /// Does nothing.
        /// </summary>
        public void DrawDebugRectangle(System.Drawing.RectangleF rect)
        {
        }

        /// <summary>
        /// Draws the editor selection for an entity: a gray outline and each hit square, filled
        /// with the selection colour when active and white otherwise and outlined in black. Any
        /// adorner options are drawn last, which needs a System.Drawing.Graphics from the canvas.
        /// </summary>
        public void DrawAdorner(EntityAdorner adorner)
        {
            ResetTransform();
            var restore = Canvas.Save();
            try
            {

                // Local copy of DPIX; both width and height below use it.
                float DPIX = this.DPIX;

                var xTransform = Transform(adorner.Entity);
                var cExplicitSize = SizeComponent.ResolveSize(adorner.Entity);

                var width = cExplicitSize.Size.GetWidth(DPIX);
                var height = cExplicitSize.Size.GetHeight(DPIX);

                var xStart = xTransform.Translation.X;
                var yStart = xTransform.Translation.Y;

                DrawSelectionRect(xTransform.Translation.X, xTransform.Translation.Y, cExplicitSize.Size.GetWidth(DPIX), cExplicitSize.Size.GetHeight(DPIX));

                var outputSquareHlight = DPIX / 100.0f;

                foreach (var h in adorner.HitSquares)
                {
                    // Hit-square bounds are used as given, in the canvas's current coordinates.
                    Canvas.FillRectangle(h.Active == true ? BaseRenderer.SELECTION_COLOUR : Color.White, new RectangleD(h.Bounds.Left, h.Bounds.Top, h.Bounds.Width, h.Bounds.Height));
                    Canvas.DrawRectangle(Color.Black, 1, h.Bounds.Left, h.Bounds.Top, h.Bounds.Width, h.Bounds.Height);
                }

                if (adorner.Options != null)
                {
                    // When the canvas gives no System.Drawing.Graphics, the options are not drawn.
                    var g = Canvas.GetGraphics() as System.Drawing.Graphics;

                    if(g != null)
                    {
                        adorner.Options.Draw(g, new System.Drawing.RectangleF(xStart, yStart, width, height));
                    }
                }
            }
            finally
            {
                Canvas.Restore(restore);
            }
        }

        /// <summary>
        /// A dark gray outline one hundredth of an inch wide, which is 3 pixels at 300 DPI.
        /// </summary>
        private void DrawSelectionRect(float x, float y, float width, float height)
        {
            Canvas.DrawRectangle(Color.DarkGray, 1 * (DPIX / 100.0f), x, y, width, height);
        }

        /// <summary>
        /// GDI takes the rotations before the translation and the PDF canvas takes them after. The
        /// order differs because each canvas composes transforms in a different order.
        /// </summary>
        protected override void DoRotation(PointF Rotation, Stack<TransformComponent> TransformStack)
        {
            /*Might not be compatible with pdf, no matrix to use*/
            if(Canvas is GdiGraphicsCanvas g)
            {
                // Stack<T> enumerates from the most recently pushed entry, so rotations are
                // applied in that order.
                foreach (var t in TransformStack)
                {
                    Canvas.RotateTransform(t.Rotation);
                }

                // The Rotation point is used as a translation and scaled by RenderScale like other
                // coordinates.
                Canvas.TranslateTransform(Rotation.X * RenderScale, Rotation.Y * RenderScale);
            }
            else
            {
                Canvas.TranslateTransform(Rotation.X * RenderScale, Rotation.Y * RenderScale);

                foreach (var t in TransformStack)
                {
                    Canvas.RotateTransform(t.Rotation);
                }
            }



        }

        /// <summary>
        /// Empty; no state is set when an entity starts.
        /// </summary>
        public void BeginEntity(IEntity entity)
        {
            
        }

        /// <summary>
        /// Empty; no state is cleared when an entity ends.
        /// </summary>
        public void EndEntity(IEntity entity)
        {
           
        }

        /// <summary>
        /// Row-template counterpart of DrawLine. The non-explicit mode draws a horizontal line from
        /// the given location for the resolved width, both multiplied by the line's scale. The
        /// explicit mode converts the location and the end point held in Size by DPI.
        /// </summary>
        private void DrawRowTemplateLine(ILine Line, System.Drawing.PointF location)
        {
            var start = System.Drawing.PointF.Empty;
            var end = System.Drawing.PointF.Empty;



            //CONVENTION: IF EXPLITICT END IS SET THEN IT TREATS THIS AS A START END OTHERWISE IS MIGHT BE A TABLE BINDING DEFINITION. REALLY DIFFERENT THINGS!
            if (Line.ExplicitEnd == false)
            {
                /*This means its part of a template or table row list, and its simply a row indicator. Line bridges the columns in the design time*/
                var sc = SizeComponent.ResolveSize(Line);


                start.X = location.X * Line.Transform.Scale;
                start.Y = location.Y * Line.Transform.Scale;

                end.X = start.X + (sc.Size.GetWidth(DPIX) * Line.Transform.Scale);
                end.Y = start.Y;
            }
            else
            {
                start.X = location.X * DPIX;
                start.Y = location.Y * DPIY;
                end.X = Line.Size.Width * DPIX;
                end.Y = Line.Size.Height * DPIY;
            }

            var style = ResolveStyle(Line.ClassName);

            using (var pen = new Pen(style.ForeColor, style.LineWidth * (DPIX / 100.0f)))
            {
                Canvas.DrawLine(style, start.FromPointF(), end.FromPointF());

            }
        }

        /// <summary>
        /// Editor-only marker for a spacer, drawn only on a GDI canvas: pink side lines, a middle
        /// line and a label with the spacer's length along its flow direction.
        /// </summary>
        public void DrawSpacer(SpacerEntity spacer)
        {
            if(this.RenderOptions.PrintMode == ePrintMode.Editor)
            {

                ResetTransform();
                var xTransform = Transform(spacer);

                if (Canvas is GdiGraphicsCanvas)
                {
                    var cExplicitSize = SizeComponent.ResolveSize(spacer);

                    var width = cExplicitSize.Size.GetWidth(DPIX);
                    var height = cExplicitSize.Size.GetHeight(DPIY);

                    var xStart = xTransform.Translation.X;
                    var yStart = xTransform.Translation.Y;

                    Canvas.DrawLine(System.Drawing.Color.HotPink, 1 * (DPIX / 100.0f), xStart, yStart, xStart, yStart + height);
                    Canvas.DrawLine(System.Drawing.Color.HotPink, 1 * (DPIX / 100.0f), xStart + width, yStart, xStart + width, yStart + height);

                    Canvas.DrawLine(System.Drawing.Color.HotPink, 1 * (DPIX / 100.0f), xStart, yStart + height / 2, xStart + width, yStart + height / 2);

                    // In a horizontal flow the label shows the spacer's width, otherwise its
                    // height, in design units.
                    var size = spacer.Size.Height;

                    if(spacer.Parent is FlowContainerEntity)
                    {
                        if(((FlowContainerEntity)spacer.Parent).Direction == FlowContainerEntity.eFlowDirection.Horizontal)
                        {
                            size = spacer.Size.Width;
                        }
                        else
                        {
                            size = spacer.Size.Height;
                        }
                    }

                    Canvas.DrawString($"Flow Spacer {size}", System.Drawing.Color.HotPink, "Arial", 8, FontStyle.Regular, xStart, yStart + height / 2);



                }

            }
        }

        /// <summary>
        /// Shared highlight fill for the header cell of the column selected in the editor.
        /// </summary>
        private static StyleComponent scTableHeaderHightlights = new StyleComponent
        {
            BackColour = Color.FromArgb(0xFF, 0xCD, 0xE8, 0xFF),
        };

        /// <summary>
        /// Draws the grid's outer rectangle through DrawRectangle, then one horizontal line per row
        /// and one vertical line per column at even spacing. Example: 2 inches tall with 4 rows at
        /// 100 DPI puts row lines at 0, 50, 100 and 150 pixels, and the bottom edge comes from the
        /// rectangle.
        /// </summary>
        public void DrawGrid(GridEntity Grid)
        {
            ResetTransform();
            var restore = Canvas.Save();
            try
            {
                var currentFont = ResolveStyle(Grid.ClassName);

                DrawRectangle(Grid);
                // DrawRectangle restores its own saved state, so the transform is reset again
                // before placing lines from the grid's position.
                ResetTransform();


                var xTransform = Transform(Grid);

                float dx_d = 0f;


                float y_d = xTransform.Translation.Y;

                // With no rows or columns the step stays zero, and the matching loop does not run.
                if (Grid.Rows.Count > 0)
                {
                    // Rows are spread evenly down the grid height, which is converted from inches
                    // to pixels for each step.
                    dx_d = (float)Grid.Size.Height / Grid.Rows.Count;
                }

                using (var pen = new Pen(currentFont.ForeColor, currentFont.LineWidth * (DPIX / 100.0f)))
                {
                    foreach (var row in Grid.Rows)
                    {
                        var start = new System.Drawing.PointF(xTransform.Translation.X, y_d);
                        var end = new System.Drawing.PointF(xTransform.Translation.X + (Grid.Size.GetWidth(DPIX)), y_d);

                        Canvas.DrawLine(currentFont, start.FromPointF(), end.FromPointF());

                        y_d += dx_d * DPIY;

                    }

                    float dy_d = 0f;
                    float x_d = xTransform.Translation.X;

                    if (Grid.Columns.Count > 0)
                    {
                        dy_d = (float)Grid.Size.Width / Grid.Columns.Count;
                    }

                    foreach (var col in Grid.Columns)
                    {
                        var start = new System.Drawing.PointF(x_d, xTransform.Translation.Y);
                        var end = new System.Drawing.PointF(x_d, xTransform.Translation.Y + Grid.Size.GetHeight(DPIY));
                        Canvas.DrawLine(currentFont, start.FromPointF(), end.FromPointF());

                        x_d += dy_d * DPIX;
                    }
                }
            }
            finally
            {
                Canvas.Restore(restore);
            }
        }

        /// <summary>
        /// Row-template grid at a given point: the same row and column lines as DrawGrid, with the
        /// outline from DrawRowTemplateRectangle.
        /// </summary>
        public void DrawRowTemplateGrid(GridEntity Grid, System.Drawing.PointF Location)
        {
            var currentFont = ResolveStyle(Grid.ClassName);

            DrawRowTemplateRectangle(Location.X, Location.Y, Grid);

            float dx_d = 0f;


            float y_d = Location.Y;

            if (Grid.Rows.Count > 0)
            {
                dx_d = (float)Grid.Size.Height / Grid.Rows.Count;
            }

            using (var pen = new Pen(currentFont.ForeColor, currentFont.LineWidth * (DPIX / 100.0f)))
            {
                foreach (var row in Grid.Rows)
                {
                    var start = new System.Drawing.PointF(Location.X, y_d);
                    var end = new System.Drawing.PointF(Location.X + (Grid.Size.GetWidth(DPIX)), y_d);

                    Canvas.DrawLine(currentFont, start.FromPointF(), end.FromPointF());

                    y_d += dx_d * DPIY;

                }

                float dy_d = 0f;
                float x_d = Location.X;

                if (Grid.Columns.Count > 0)
                {
                    dy_d = (float)Grid.Size.Width / Grid.Columns.Count;

                }

                foreach (var col in Grid.Columns)
                {
                    var start = new System.Drawing.PointF(x_d, Location.Y);
                    var end = new System.Drawing.PointF(x_d, Location.Y + Grid.Size.GetHeight(DPIY));
                    Canvas.DrawLine(currentFont, start.FromPointF(), end.FromPointF());

                    x_d += dy_d * DPIX;
                }
            }
        }

        /// <summary>
        /// Measures text through the canvas by the font's name, size and style.
        /// </summary>
        public SizeD MeasureString(string text, System.Drawing.Font f)
        {
            return (Canvas.MeasureString(f.Name, f.Size, f.Style, text));
        }

        /// <summary>
        /// Measures the same way as MeasureString; area does not take part.
        /// </summary>
        public SizeD MeasureStringWithFormat(string text, System.Drawing.Font f, SizeD area)
        {
            return (Canvas.MeasureString(f.Name, f.Size, f.Style, text));
        }
    }
}
