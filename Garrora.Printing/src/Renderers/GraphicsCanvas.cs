using Garrora.Printing.Shared.Components;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Garrora.Printing.Renderers
{
    /// <summary>
    /// Each output target implements this same contract, so a layout draws through one set of calls
    /// whether on screen or in a PDF.
    /// </summary>
    public abstract class GraphicsCanvas
    {
        /// <summary>
        /// Stays null until SetRenderer is called, so derived canvases must not use it before then.
        /// </summary>
        protected MEGARenderer RendererInstance { get; private set; }
        public void SetRenderer(MEGARenderer RenderInstance)
        {
            RendererInstance = RenderInstance;
        }

        /// <summary>
        /// Get the underlying graphics object
        /// </summary>
        /// <returns></returns>
        public abstract object GetGraphics();

        public abstract double DpiX { get; }
        public abstract double DpiY { get; }

        /// <summary>
        /// Measure the area of a string with a certain format
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="style"></param>
        /// <param name="Area"></param>
        /// <param name="charsFitted"></param>
        /// <param name="lines"></param>
        /// <returns></returns>
        public abstract SizeD MeasureString(string Text, StyleComponent style, SizeD Area, out int charsFitted, out int lines);
        /// <summary>
        /// Drive sizeD MeasureString
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="style"></param>
        /// <param name="Area"></param>
        /// <returns></returns>
        public abstract SizeD MeasureString(string Text, StyleComponent style, SizeD Area);
        /// <summary>
        /// Drive sizeD MeasureString
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="style"></param>
        /// <returns></returns>
        public abstract SizeD MeasureString(string Text, StyleComponent style);
        /// <summary>
        /// Drive sizeD MeasureString
        /// </summary>
        /// <param name="fontname"></param>
        /// <param name="fontsize"></param>
        /// <param name="fs"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        public abstract SizeD MeasureString(string fontname, double fontsize, FontStyle fs, string text);
        /// <summary>
        /// Drive sizeD MeasureString
        /// </summary>
        /// <param name="fontname"></param>
        /// <param name="fontsize"></param>
        /// <param name="fs"></param>
        /// <param name="text"></param>
        /// <param name="area"></param>
        /// <returns></returns>
        public abstract SizeD MeasureString(string fontname, double fontsize, FontStyle fs, string text, SizeD area);


        /// <summary>
        /// Drive void DrawString
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="style"></param>
        /// <param name="Area"></param>
        /// <param name="format"></param>
        public abstract void DrawString(string Text, StyleComponent style, RectangleD Area, StringFormat format);
        /// <summary>
        /// Drive void DrawString
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="style"></param>
        /// <param name="Area"></param>
        public abstract void DrawString(string Text, StyleComponent style, RectangleD Area);
        /// <summary>
        /// Drive void DrawString
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="style"></param>
        /// <param name="Location"></param>
        public abstract void DrawString(string Text, StyleComponent style, PointD Location);
        /// <summary>
        /// Drive void DrawString
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="style"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public abstract void DrawString(string Text, StyleComponent style, double x, double y);
        /// <summary>
        /// Drive void DrawString
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="c"></param>
        /// <param name="fontname"></param>
        /// <param name="fontsize"></param>
        /// <param name="fs"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public abstract void DrawString(string Text, Color c, string fontname, double fontsize, FontStyle fs, double x, double y);
        /// <summary>
        /// Drive void DrawRectangle
        /// </summary>
        /// <param name="style"></param>
        /// <param name="Area"></param>
        public abstract void DrawRectangle(StyleComponent style, RectangleD Area);
        /// <summary>
        /// Drive void DrawRectangle
        /// </summary>
        /// <param name="style"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public abstract void DrawRectangle(StyleComponent style, double x, double y, double width, double height);
        public abstract void DrawRectangle(System.Drawing.Color colour, double thickness, double x, double y, double width, double height);
        /// <summary>
        /// Drive void DrawImage
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="Location"></param>
        public abstract void DrawImage(System.Drawing.Bitmap bitmap, PointD Location);
        /// <summary>
        /// Drive void DrawImage
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public abstract void DrawImage(Bitmap bitmap, double x, double y, double width, double height);
        /// <summary>
        /// Drive void DrawLine
        /// </summary>
        /// <param name="style"></param>
        /// <param name="Start"></param>
        /// <param name="End"></param>
        public abstract void DrawLine(StyleComponent style, PointD Start, PointD End);
        /// <summary>
        /// Drive void DrawLine
        /// </summary>
        /// <param name="style"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="x2"></param>
        /// <param name="y2"></param>
        public abstract void DrawLine(StyleComponent style, double x, double y, double x2, double y2);
        /// <summary>
        /// Drive void DrawLine
        /// </summary>
        /// <param name="color"></param>
        /// <param name="thickeness"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="x2"></param>
        /// <param name="y2"></param>
        public abstract void DrawLine(Color color, double thickeness, double x, double y, double x2, double y2);
        /// <summary>
        /// Drive void DrawLine
        /// </summary>
        /// <param name="color"></param>
        /// <param name="thickeness"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="x2"></param>
        /// <param name="y2"></param>
        public abstract void DrawLine(Color color, double thickeness, DashStyle style, float[] pattern, double x, double y, double x2, double y2);
        /// <summary>
        /// Drive void DrawBezier
        /// </summary>
        /// <param name="style"></param>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="p3"></param>
        /// <param name="p4"></param>
        public abstract void DrawBezier(StyleComponent style, PointD p1, PointD p2, PointD p3, PointD p4);
        /// <summary>
        /// Drive void FillRectangle
        /// </summary>
        /// <param name="style"></param>
        /// <param name="Area"></param>
        public abstract void FillRectangle(StyleComponent style, RectangleD Area);
        /// <summary>
        /// Drive void FillRectangle
        /// </summary>
        /// <param name="color"></param>
        /// <param name="Area"></param>
        public abstract void FillRectangle(Color color, RectangleD Area);
        /// <summary>
        /// Drive void DrawPath
        /// </summary>
        /// <param name="style"></param>
        /// <param name="path"></param>
        public abstract void DrawPath(StyleComponent style, AbstractPath path);
        /// <summary>
        /// Drive void FillPath
        /// </summary>
        /// <param name="style"></param>
        /// <param name="path"></param>
        public abstract void FillPath(StyleComponent style, AbstractPath path);

        /// <summary>
        /// Drive void FillEllipse
        /// </summary>
        /// <param name="color"></param>
        /// <param name="area"></param>
        public abstract void FillEllipse(Color color, RectangleD area);

        /// <summary>
        /// Drive void SetClip
        /// </summary>
        /// <param name="rect"></param>
        public abstract void SetClip(RectangleD rect);
        /// <summary>
        /// Drive void ResetClip
        /// </summary>
        public abstract void ResetClip();
        /// <summary>
        /// Drive void ResetTransform
        /// </summary>
        public abstract void ResetTransform();
        /// <summary>
        /// Drive void ScaleTransform
        /// </summary>
        /// <param name="xscale"></param>
        /// <param name="yscale"></param>
        public abstract void ScaleTransform(double xscale, double yscale);
        /// <summary>
        /// Drive void TranslateTransform
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public abstract void TranslateTransform(double x, double y);
        /// <summary>
        /// Drive void RotateTransform
        /// </summary>
        /// <param name="rotation"></param>
        public abstract void RotateTransform(double rotation);
        /// <summary>
        /// Drive void RotateTransform
        /// </summary>
        /// <param name="rotation"></param>
        /// <param name="prepend"></param>
        public abstract void RotateTransform(double rotation, bool prepend = false);
        /// <summary>
        /// Drive void Save
        /// </summary>
        /// <returns></returns>
        public abstract object Save();
        /// <summary>
        /// Drive void Restore
        /// </summary>
        /// <param name="state"></param>
        public abstract void Restore(object state);
        /// <summary>
        /// Drive PointD Center
        /// </summary>
        /// <returns></returns>
        public abstract PointD Center();

        /// <summary>
        /// Drive void Clear
        /// </summary>
        /// <param name="c"></param>
        public abstract void Clear(Color c);
    }
}
