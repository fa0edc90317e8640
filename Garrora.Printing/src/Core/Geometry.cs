using PdfSharp.Drawing;
using System;
using System.Drawing;

namespace Garrora.Printing.Renderers
{
    /// <summary>
    /// Rectangle in double precision, the unit a canvas draws in (pixels on GDI+, points on PDF).
    /// </summary>
    public class RectangleD
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public double Left => X;
        public double Top => Y;
        public double Right => X + Width;
        public double Bottom => Y + Height;

        public RectangleD()
        {
        }

        public RectangleD(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public RectangleF ToRectF()
        {
            return new RectangleF((float)X, (float)Y, (float)Width, (float)Height);
        }

        public XRect ToXRect()
        {
            return new XRect(X, Y, Width, Height);
        }
    }

    /// <summary>
    /// Size in double precision, as measured by a canvas.
    /// </summary>
    public class SizeD
    {
        public double Width { get; set; }
        public double Height { get; set; }

        public SizeD()
        {
        }

        public SizeD(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public SizeF ToSizeF()
        {
            return new SizeF((float)Width, (float)Height);
        }
    }
}

namespace Garrora.Printing.Core
{
    public class Vector2f
    {
        public float X { get; set; }
        public float Y { get; set; }

        public Vector2f()
        {
        }

        public Vector2f(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    public class Vector2d
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Vector2d()
        {
        }

        public Vector2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public void Translate(double x, double y)
        {
            X += x;
            Y += y;
        }
    }

    public static class MathsHelper
    {
        /// <summary>
        /// Rotates a point about the origin by the given degrees, then scales it by zoom.
        /// </summary>
        public static Vector2d TransformedPoint(PointF point, float rotation, float zoom)
        {
            double rad = rotation * Math.PI / 180.0;
            double cos = Math.Cos(rad);
            double sin = Math.Sin(rad);
            return new Vector2d((point.X * cos - point.Y * sin) * zoom, (point.X * sin + point.Y * cos) * zoom);
        }

        /// <summary>
        /// True when p lies inside the quadrilateral p1-p2-p3-p4 (corners given in order).
        /// </summary>
        public static bool PointInRectangle(Vector2d p1, Vector2d p2, Vector2d p3, Vector2d p4, Vector2d p)
        {
            double c1 = Cross(p1, p2, p);
            double c2 = Cross(p2, p3, p);
            double c3 = Cross(p3, p4, p);
            double c4 = Cross(p4, p1, p);
            bool allPositive = c1 >= 0 && c2 >= 0 && c3 >= 0 && c4 >= 0;
            bool allNegative = c1 <= 0 && c2 <= 0 && c3 <= 0 && c4 <= 0;
            return allPositive || allNegative;
        }

        private static double Cross(Vector2d a, Vector2d b, Vector2d p)
        {
            return (b.X - a.X) * (p.Y - a.Y) - (b.Y - a.Y) * (p.X - a.X);
        }
    }
}
