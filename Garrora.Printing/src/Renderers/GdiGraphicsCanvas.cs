/*
 * Draws, fills and measures on a GDI+ Graphics passed in at construction, turning the canvas's
 * double-precision points, rectangles and StyleComponent settings into float-based GDI+ calls.
 * Each pen, brush, font, path and StringFormat made here is created inside one call and disposed
 * before it returns, while clip, transform and saved states live on the Graphics itself.
 * Style-based text drawing with a renderer, and every text measurement, resolve the font family
 * through InternalResolveFont, which asks RendererInstance when one is set and otherwise builds a
 * family from the style's font name. Translate, scale and non-prepended rotate calls append to the
 * current matrix, so they compose in the order the caller makes them, and Save and Restore pass
 * GraphicsState objects through as opaque tokens.
 */
using Garrora.Printing.Core;
using Garrora.Printing.Shared.Components;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;

namespace Garrora.Printing.Renderers
{
    /// <summary>
    /// GDI+ implementation of GraphicsCanvas over a caller-supplied Graphics. Its lifetime is left
    /// to the caller.
    /// </summary>
    public class GdiGraphicsCanvas : GraphicsCanvas
    {
        /// <summary>
        /// Every member dereferences this field, and the constructor does not check it, so a null
        /// Graphics only fails at the first draw, measure or DPI read.
        /// </summary>
        Graphics g = null;

        public GdiGraphicsCanvas(Graphics g)
        {
            this.g = g;
        }

        /// <summary>
        /// Holds only the family built by the most recent InternalResolveFont call that had no
        /// renderer; each call clears it first.
        /// </summary>
        List<FontFamily> families = new List<FontFamily>();

        /// <summary>
        /// Used as the multiplier for style line widths in DrawLine, DrawRectangle and DrawPath, so
        /// line thickness follows the target device's resolution.
        /// </summary>
        public override double DpiX
        {
            get
            {
                return g.DpiX;
            }
        }

        public override double DpiY
        {
            get
            {
                return g.DpiY;
            }
        }

        /// <summary>
        /// The pen keeps GDI+'s default width of 1 and ignores style.LineWidth, unlike the
        /// style-based line, rectangle and path methods.
        /// </summary>
        public override void DrawBezier(StyleComponent style, PointD p1, PointD p2, PointD p3, PointD p4)
        {
            using (Pen p = new Pen(style.ForeColor))
            {
                g.DrawBezier(p, p1.ToPointF(), p2.ToPointF(), p3.ToPointF(), p4.ToPointF());
            }
        }

        public override void DrawImage(Bitmap bitmap, PointD Location)
        {
            // The bitmap is normalized in place before drawing, so the caller's bitmap is changed.
            bitmap.NormalizeOrientation();//preprocess
            g.DrawImage(bitmap, Location.ToPointF());
        }

        /// <summary>
        /// The bitmap is stretched to the given width and height; all four values are narrowed to
        /// float.
        /// </summary>
        public override void DrawImage(Bitmap bitmap, double x, double y, double width, double height)
        {
            bitmap.NormalizeOrientation();//preprocess
            g.DrawImage(bitmap, (float)x, (float)y, (float)width, (float)height);
        }

        /// <summary>
        /// Forwards to the coordinate overload so the same DPI-scaled pen width applies.
        /// </summary>
        public override void DrawLine(StyleComponent style, PointD Start, PointD End)
        {
            DrawLine(style, Start.X, Start.Y, End.X, End.Y);
        }

        public override void DrawLine(StyleComponent style, double x, double y, double x2, double y2)
        {
            // Line width is scaled by the device DPI relative to 100. Example: LineWidth 1 at 600
            // dpi gives a 6-pixel pen.
            using (Pen p = new Pen(style.ForeColor, (float)style.LineWidth * ((float)DpiX / 100F)))
            {
                g.DrawLine(p, (float)x, (float)y, (float)x2, (float)y2);
            }
        }

        /// <summary>
        /// Thickness is used as given, in device units, with no DPI scaling.
        /// </summary>
        public override void DrawLine(Color color, double thickeness, double x, double y, double x2, double y2)
        {
            using (Pen p = new Pen(color, (float)thickeness))
            {
                g.DrawLine(p, (float)x, (float)y, (float)x2, (float)y2);
            }
        }

        /// <summary>
        /// Thickness is not DPI-scaled. GDI+ measures dash pattern entries in multiples of the pen
        /// width. Example: thickness 2 with Custom and {3, 1} draws 6-unit dashes and 2-unit gaps,
        /// while {3, 0} fails DashPatternValid and keeps the default pattern.
        /// </summary>
        public override void DrawLine(Color color, double thickeness, DashStyle style, Single[] pattern, double x, double y, double x2, double y2)
        {
            using (Pen p = new Pen(color, (float)thickeness))
            {
                p.DashStyle = style;
                // The pattern is applied only for Custom style. An invalid pattern keeps the pen's
                // default pattern.
                if (p.DashStyle == DashStyle.Custom && BaseRenderer.DashPatternValid(pattern))
                {
                    p.DashPattern = pattern;
                }
                g.DrawLine(p, (float)x, (float)y, (float)x2, (float)y2);
            }
        }

        /// <summary>
        /// Same DPI rule as DrawLine. Example: LineWidth 0.5 at 300 dpi gives a 1.5-pixel pen.
        /// </summary>
        public override void DrawRectangle(StyleComponent style, RectangleD Area)
        {
            using (Pen p = new Pen(style.ForeColor, style.LineWidth * ((float)DpiX / 100F)))
            {
                RectangleF r = Area.ToRectF();
                g.DrawRectangle(p, r.X, r.Y, r.Width, r.Height);
            }
        }

        /// <summary>
        /// Wraps the values in a RectangleD so the DPI-scaled overload does the drawing.
        /// </summary>
        public override void DrawRectangle(StyleComponent style, double x, double y, double width, double height)
        {
            DrawRectangle(style, new RectangleD(x, y, width, height));
        }

        /// <summary>
        /// Thickness is used as given, with no DPI scaling.
        /// </summary>
        public override void DrawRectangle(Color colour, double thickness, double x, double y, double width, double height)
        {
            using (Pen p = new Pen(colour, (float)thickness))
            {
                g.DrawRectangle(p, (float)x, (float)y, (float)width, (float)height);
            }
        }

        /// <summary>
        /// GenericTypographic drops the padding the default StringFormat adds, so the text lays out
        /// like the typographic measurements in MeasureString.
        /// </summary>
        public override void DrawString(string Text, StyleComponent style, RectangleD Area)
        {
            DrawString(Text, style, Area, StringFormat.GenericTypographic);
        }

        /// <summary>
        /// The point overload draws without a layout rectangle, so text wraps only at explicit line
        /// breaks.
        /// </summary>
        public override void DrawString(string Text, StyleComponent style, PointD Location)
        {
            DrawString(Text, style, Location.X, Location.Y);
        }

        /// <summary>
        /// With a renderer, a family that does not resolve skips drawing entirely. Without one,
        /// GDI+ substitutes for unknown names.
        /// </summary>
        public override void DrawString(string Text, StyleComponent style, double x, double y)
        {
            using (SolidBrush b = new SolidBrush(style.ForeColor))
            {
                if (RendererInstance != null)
                {
                    FontFamily ff = InternalResolveFont(style);
                    if (ff != null)
                    {
                        // The size is in points, so the pixel height depends on the DPI of g.
                        using (Font scaledFont = new Font(ff, style.FontSize, style.FontStyleEnum, GraphicsUnit.Point))
                        {
                            g.DrawString(Text, scaledFont, b, (float)x, (float)y);
                        }
                    }
                }
                else
                {
                    // Without a renderer the style's font name goes straight to the Font
                    // constructor.
                    using (Font scaledFont = new Font(style.FontName, style.FontSize, style.FontStyleEnum, GraphicsUnit.Point))
                    {
                        g.DrawString(Text, scaledFont, b, (float)x, (float)y);
                    }
                }
            }
        }

        /// <summary>
        /// Bypasses both the style and the renderer; the font name, size and style are used exactly
        /// as passed.
        /// </summary>
        public override void DrawString(string Text, Color c, string fontname, double fontsize, FontStyle fs, double x, double y)
        {
            using (SolidBrush b = new SolidBrush(c))
            {
                using (Font scaledFont = new Font(fontname, (float)fontsize, fs, GraphicsUnit.Point))
                {
                    g.DrawString(Text, scaledFont, b, (float)x, (float)y);
                }
            }
        }

        /// <summary>
        /// The format controls alignment and wrapping inside Area. As in the coordinate overload, a
        /// renderer that resolves no family means nothing is drawn.
        /// </summary>
        public override void DrawString(string Text, StyleComponent style, RectangleD Area, StringFormat format)
        {
            using (SolidBrush b = new SolidBrush(style.ForeColor))
            {
                if (RendererInstance != null)
                {
                    FontFamily ff = InternalResolveFont(style);
                    if (ff != null)
                    {
                        using (Font scaledFont = new Font(ff, style.FontSize, style.FontStyleEnum, GraphicsUnit.Point))
                        {
                            g.DrawString(Text, scaledFont, b, Area.ToRectF(), format);
                        }
                    }
                }
                else
                {
                    using (Font scaledFont = new Font(style.FontName, style.FontSize, style.FontStyleEnum, GraphicsUnit.Point))
                    {
                        g.DrawString(Text, scaledFont, b, Area.ToRectF(), format);
                    }
                }
            }
        }

        /// <summary>
        /// Only Arc shapes are added to the path; other shape types are skipped.
        /// </summary>
        public override void FillPath(StyleComponent style, AbstractPath path)
        {
            // Each Arc is added in path order; GDI+ joins the end of one arc to the start of the
            // next with a straight segment.
            using (GraphicsPath gp = new GraphicsPath())
            {
                foreach (Shape sp in path.Shapes)
                {
                    if (sp is Arc)
                    {
                        Arc a = sp as Arc;
                        gp.AddArc(a.Area.ToRectF(), (float)a.Start, (float)a.Sweep);
                    }
                }
                // Closing the figure joins the last arc's end back to the first arc's start, so
                // the fill region is bounded.
                gp.CloseFigure();
                // An empty hex string means no fill. Transparent brushes are never drawn.
                using (SolidBrush b = new SolidBrush((style.BackColourHex != "") ? style.BackColour : Color.Transparent))
                {
                    if (b.Color != Color.Transparent)
                    {
                        g.FillPath(b, gp);
                    }
                }
            }
        }

        /// <summary>
        /// Outlines the same arc-only figure that FillPath builds, with the DPI-scaled pen width;
        /// unlike FillPath there is no colour check.
        /// </summary>
        public override void DrawPath(StyleComponent style, AbstractPath path)
        {
            using (GraphicsPath gp = new GraphicsPath())
            {
                foreach (Shape sp in path.Shapes)
                {
                    if (sp is Arc)
                    {
                        Arc a = sp as Arc;
                        gp.AddArc(a.Area.ToRectF(), (float)a.Start, (float)a.Sweep);
                    }
                }
                gp.CloseFigure();
                using (Pen p = new Pen(style.ForeColor, style.LineWidth * ((float)DpiX / 100F)))
                {
                    g.DrawPath(p, gp);
                }
            }
        }

        /// <summary>
        /// Color.Empty means no fill is drawn.
        /// </summary>
        public override void FillRectangle(StyleComponent style, RectangleD Area)
        {
            // The skip test here is on BackColour itself, while FillPath tests BackColourHex for
            // an empty string.
            if (style.BackColour != Color.Empty)
            {
                FillRectangle(style.BackColour, Area);
            }
        }

        /// <summary>
        /// Fills with any colour given, including transparent ones; the Color.Empty check lives
        /// only in the style overload.
        /// </summary>
        public override void FillRectangle(System.Drawing.Color color, RectangleD Area)
        {
            using (SolidBrush b = new SolidBrush(color))
            {
                RectangleF r = Area.ToRectF();
                g.FillRectangle(b, r.X, r.Y, r.Width, r.Height);
            }
        }

        /// <summary>
        /// Hands out the underlying Graphics, so any transform or clip a caller sets on it directly
        /// also affects later canvas calls.
        /// </summary>
        public override object GetGraphics()
        {
            return g;
        }

        /// <summary>
        /// The families list is cleared on each call, so it holds at most the one family made on
        /// this call when there is no renderer.
        /// </summary>
        private FontFamily InternalResolveFont(StyleComponent c)
        {
            families.Clear();//empty cache
            if (RendererInstance != null)
            {
                return RendererInstance.ResolveFont(c);
            }
            else
            {
                // The FontFamily constructor throws ArgumentException for a name that is not
                // installed, so on this path an unknown name surfaces as an exception rather than
                // as the null the callers check for.
                FontFamily ff = new FontFamily(c.FontName);
                families.Add(ff);
                return ff;
            }
        }

        /// <summary>
        /// Width comes from the layout-constrained measure and height from the unconstrained one.
        /// The returned height therefore ignores Area.Height.
        /// </summary>
        public override SizeD MeasureString(string Text, StyleComponent style, SizeD Area, out int charsFitted, out int lines)
        {
            FontFamily ff = InternalResolveFont(style);
            if (ff == null)
            {
                charsFitted = 0;
                lines = 0;
                return new SizeD(0, 0);
            }
            // getFontSize only narrows to float, so FontSize is taken as points unchanged.
            using (Font cFont = new Font(ff, getFontSize(style.FontSize), style.FontStyleEnum, GraphicsUnit.Point))
            {
                using (StringFormat sF = new StringFormat(StringFormat.GenericTypographic))
                {
                    // With int.MaxValue as the width, text breaks only at explicit line breaks, so
                    // this height is that of the unwrapped text.
                    SizeF boundingBox = g.MeasureString(Text, cFont, int.MaxValue, sF);
                    int newCharsFitted = 0;
                    int newLines = 0;
                    // charsFitted and lines come from this area-bound measure. When the text does
                    // not fit Area, charsFitted is smaller than Text.Length.
                    SizeF formatted = g.MeasureString(Text, cFont, new SizeF((float)Area.Width, (float)Area.Height), sF, out newCharsFitted, out newLines);
                    charsFitted = newCharsFitted;
                    lines = newLines;
                    // Example: text with no line breaks that wraps to three lines in Area reports
                    // lines as 3 but returns the one-line height from boundingBox.
                    return new SizeD(formatted.Width, boundingBox.Height);
                }
            }
        }

        public override SizeD MeasureString(string Text, StyleComponent style, SizeD Area)
        {
            // The fit count and line count are discarded.
            int a = 0;
            int b = 0;
            return MeasureString(Text, style, Area, out a, out b);
        }

        public override SizeD MeasureString(string Text, StyleComponent style)
        {
            FontFamily ff = InternalResolveFont(style);
            if (ff == null)
            {
                return new SizeD(0, 0);
            }
            using (Font cFont = new Font(ff, getFontSize(style.FontSize), style.FontStyleEnum, GraphicsUnit.Point))
            {
                // Created outside a using so its flags can be set first; the using below disposes
                // it after measuring.
                StringFormat sF = new StringFormat(StringFormat.GenericTypographic);
                // MeasureTrailingSpaces counts trailing spaces; NoClip and FitBlackBox allow glyph
                // overhang to be included in the measurement.
                sF.FormatFlags =
                    StringFormatFlags.FitBlackBox |
                    StringFormatFlags.MeasureTrailingSpaces |
                    StringFormatFlags.LineLimit |
                    StringFormatFlags.NoClip;

                using (sF)
                {
                    // LineLimit keeps partly visible last lines out of the measure, though with
                    // int.MaxValue width it matters only for tall multi-line text.
                    SizeF BestFit = g.MeasureString(Text, cFont, int.MaxValue, sF);
                    return new SizeD(BestFit.Width, BestFit.Height);
                }
            }
        }

        /// <summary>
        /// The single place font sizes pass through before a Font is built; it returns the value
        /// unchanged.
        /// </summary>
        private float getFontSize(double fsIn)
        {
            return (float)fsIn;

        }

        public override SizeD MeasureString(string fontname, double fontsize, FontStyle fs, string text)
        {
            // Only FontName is set on this temporary style, so resolution sees just the name; size
            // and font style go straight to the Font.
            StyleComponent tt = new StyleComponent();
            tt.FontName = fontname;
            using (Font f = new Font(InternalResolveFont(tt), getFontSize(fontsize), fs, GraphicsUnit.Point))
            {
                StringFormat sF = new StringFormat(StringFormat.GenericTypographic);
                // Unlike the style-based overload, LineLimit is not set here.
                sF.FormatFlags = StringFormatFlags.FitBlackBox |
                    StringFormatFlags.MeasureTrailingSpaces |
                    StringFormatFlags.NoClip;

                using (sF)
                {
                    SizeF size = g.MeasureString(text, f,int.MaxValue, sF);
                    return new SizeD(size.Width, size.Height);
                }
            }
        }

        /// <summary>
        /// Only area.Width is used, as the wrap width; area.Height has no effect.
        /// </summary>
        public override SizeD MeasureString(string fontname, double fontsize, FontStyle fs, string text, SizeD area)
        {
            StyleComponent tt = new StyleComponent();
            tt.FontName = fontname;
            using (Font f = new Font(InternalResolveFont(tt), getFontSize(fontsize), fs, GraphicsUnit.Point))
            {
                StringFormat sF = new StringFormat(StringFormat.GenericTypographic);
                sF.FormatFlags = StringFormatFlags.FitBlackBox |
                    StringFormatFlags.MeasureTrailingSpaces |
                    StringFormatFlags.NoClip;

                using (sF)
                {
                    // Area.Width is truncated to int as the wrap width. Example: 120.9 wraps at
                    // 120.
                    SizeF size = g.MeasureString(text, f,(int)area.Width, sF);
                    return new SizeD(size.Width, size.Height);
                }
            }
        }

        public override void ResetClip()
        {
            g.ResetClip();
        }

        public override void ResetTransform()
        {
            g.ResetTransform();
        }

        /// <summary>
        /// Only a GraphicsState, as returned by Save, is restored; null or any other object is
        /// ignored without error.
        /// </summary>
        public override void Restore(object state)
        {
            GraphicsState gs = state as GraphicsState;
            if (gs != null)
            {
                g.Restore(gs);
            }
        }

        public override void RotateTransform(double rotation)
        {
            RotateTransform(rotation, false);
        }

        /// <summary>
        /// Prepend rotates in the object's own space before the existing transform; Append rotates
        /// the already-transformed result about the surface origin.
        /// </summary>
        public override void RotateTransform(double rotation, bool prepend)
        {
            // A zero rotation is skipped, so the matrix is left untouched.
            if (rotation != 0)
            {
                MatrixOrder order = prepend ? MatrixOrder.Prepend : MatrixOrder.Append;
                g.RotateTransform((float)rotation, order);
            }
        }

        /// <summary>
        /// The returned GraphicsState is the token Restore expects.
        /// </summary>
        public override object Save()
        {
            return g.Save();
        }

        /// <summary>
        /// Appending means the scale also applies to earlier translations. Example:
        /// TranslateTransform(10, 0) then ScaleTransform(2, 2) maps the origin to (20, 0).
        /// </summary>
        public override void ScaleTransform(double xscale, double yscale)
        {
            g.ScaleTransform((float)xscale, (float)yscale, MatrixOrder.Append);
        }

        /// <summary>
        /// Replaces the current clip region rather than intersecting with it.
        /// </summary>
        public override void SetClip(RectangleD rect)
        {
            g.SetClip(rect.ToRectF());
        }

        public override void TranslateTransform(double x, double y)
        {
            g.TranslateTransform((float)x, (float)y, MatrixOrder.Append);
        }

        /// <summary>
        /// Fills the whole drawing surface with the given colour.
        /// </summary>
        public override void Clear(Color c)
        {
            g.Clear(c);
        }

        /// <summary>
        /// Fills only; no outline is drawn.
        /// </summary>
        public override void FillEllipse(Color color, RectangleD area)
        {
            using (SolidBrush b = new SolidBrush(color))
            {
                g.FillEllipse(b, area.ToRectF());
            }
        }

        /// <summary>
        /// Returns the rendering origin (the brush hatch origin), not the centre of the surface.
        /// </summary>
        public override PointD Center()
        {
            return new PointD()
            {
                X = g.RenderingOrigin.X,
                Y = g.RenderingOrigin.Y
            };
        }
    }
}
