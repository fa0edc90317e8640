/*
 * Defines a small geometry model: shapes that carry an area, a path that collects arcs and
 * rectangles in the order they are added, and a double-precision point that converts to
 * System.Drawing and PdfSharp point types.
 */
using PdfSharp.Drawing;
using System.Collections.Generic;

namespace Garrora.Printing.Renderers
{
    public abstract class Shape
    {
        public RectangleD Area { get; set; }

        protected Shape()
        {
        }
    }

    public class Arc : Shape
    {
        public double Start { get; set; }
        public double Sweep { get; set; }

        public Arc()
        {
        }
    }

    public class PathRect : Shape
    {
        public PathRect()
        {
        }
    }

    public class AbstractPath
    {
        /// <summary>
        /// Starts as an empty list and keeps insertion order; it is null only if something assigns
        /// null through the setter.
        /// </summary>
        public List<Shape> Shapes { get; set; } = new List<Shape>();


        public void AddArc(RectangleD area, double start, double sweep)
        {
            // Copies the area field by field into a new RectangleD before storing it with the
            // start and sweep values.
            Shapes.Add(new Arc() { Area = new RectangleD(area.X, area.Y, area.Width, area.Height), Start=start, Sweep=sweep });
        }

        public void AddRectangle(RectangleD area)
        {
            Shapes.Add(new PathRect() { Area = new RectangleD(area.X, area.Y, area.Width, area.Height), });
        }
    }

    public class PointD
    {
        public double X { get; set; }
        public double Y { get; set; }

        public PointD()
        {
            X = 0f;
            Y = 0f;
        }

        public PointD(double x, double y)
        {
            X = x;
            Y = y;
        }

        public System.Drawing.PointF ToPointF()
        {
            // Casts each coordinate to float, so any precision beyond single precision is lost.
            return new System.Drawing.PointF((float)X, (float)Y);
        }

        public XPoint ToXPoint()
        {
            return new XPoint(X, Y);
        }
    }
}
